/*
 * Holds child GUI components and forwards destroy, update, render and input to them in list order,
 * shifting input coordinates into panel-local space before passing them on. Children are looked up
 * by integer ID with a linear search, so the radio-group and layout helpers work over inclusive ID
 * ranges and expect each ID in the range to be present. One child at a time can hold focus. Parsed
 * Column12 text can be turned into text, image and sprite children numbered upward from 98.
 */
using System.Collections.Generic;
using System;
using ZalsaLix;

public class GuiPanel : GuiComponent
{
    /// <summary>
    /// List order matters: it is the render order, and for input the first child that handles a
    /// message stops the others from seeing it.
    /// </summary>
    private List<GuiComponent> m_Components = new List<GuiComponent>();
    /// <summary>
    /// The one child currently marked as focused, or null when no child has focus.
    /// </summary>
    private GuiComponent m_CurrentFocus;
    private Color m_BGColour = new Color(0.33333334f, 0.42745098f, 0.54901963f, 1f);
    private bool m_HideControls;

    public Color BGColour
    {
        get { return m_BGColour; }
        set { m_BGColour = value; }
    }

    public bool HideControls
    {
        get { return m_HideControls; }
        set { m_HideControls = value; }
    }

    public GuiPanel(int id) : base(id)
    {
        // The panel fills the unit area, which matches the layout helpers treating 1 as the full
        // extent.
        Rect = new GuiRect(0, 0, 1, 1);
        // The panel starts disabled, so OnMessage ignores all input until Disabled is cleared.
        Disabled = true;
    }
    
    public override void Destroy()
    {
        for (int i = 0; i < m_Components.Count; i++)
        {
            // Children are destroyed before the list is cleared, so later updates or renders never
            // reach a destroyed child.
            m_Components[i].Destroy();
        }
        m_Components.Clear();
        base.Destroy();
    }

    public override void Update(float elapsedTime)
    {
        base.Update(elapsedTime);
        // Only active children are updated; inactive ones keep their state untouched.
        for (int i = 0; i < m_Components.Count; i++)
        {
            if (m_Components[i].IsActive())
            {
                m_Components[i].Update(elapsedTime);
            }
        }
    }

    public override void Render(GuiComponent parent)
    {
        base.Render(parent);
        for (int i = 0; i < m_Components.Count; i++)
        {
            // The layer is set again before every child, so each child starts from the GUI
            // component layer whatever the previous child left set.
            App.sDrawing.SetLayer(Drawing.Layers.GuiComponents);
            if (m_Components[i].IsActive() && m_Components[i].IsVisible())
            {
                // Children render against this panel, matching the panel-local coordinates used
                // for input.
                m_Components[i].Render(this);
            }
        }
    }

    public override bool OnMessage(GuiSystem.MessageType msg, float x, float y, float value)
    {
        if (Disabled)
        {
            return false;
        }

        // Moves the point into panel-local space; for example, a panel at (0.2, 0.1) turns a point
        // at (0.5, 0.3) into (0.3, 0.2).
        x -= Rect.Position.x;
        y -= Rect.Position.y;
        for (int i = 0; i < m_Components.Count; i++)
        {
            if (m_Components[i].IsActive())
            {
                if (m_Components[i].OnMessage(msg, x, y, value))
                {
                    return true;
                }
            }
        }

        // The base class sees the message only if no active child took it, and it receives the
        // already shifted coordinates.
        return base.OnMessage(msg, x, y, value);
    }

    public void Add(GuiComponent component)
    {
        m_Components.Add(component);
    }

    public GuiComponent AddComponent(string type_name, int id, bool active = true, bool visible = true)
    {
        // Passing true makes an unknown type name throw rather than return null, and the type must
        // have a constructor that takes the ID.
        Type t = Type.GetType(type_name, true);
        GuiComponent component = Activator.CreateInstance(t, id) as GuiComponent;
        Add(component);
        component.Active = active;
        component.Visible = visible;
        return component;
    }

    public GuiComponent Find(int id)
    {
        for (int i = 0; i < m_Components.Count; i++)
        {
            if (m_Components[i].ID == id)
            {
                return m_Components[i];
            }
        }
        return null;
    }

    /// <summary>
    /// The old focus is always cleared; if the ID is not found, no child ends up focused and the
    /// field becomes null.
    /// </summary>
    public void SetFocus(int id)
    {
        GuiComponent c = Find(id);
        if (m_CurrentFocus != null)
        {
            m_CurrentFocus.HasFocus = false;
        }
        if (c != null)
        {
            c.HasFocus = true;
        }
        m_CurrentFocus = c;
    }

    public void UpdateRadioGroup(int id, int start_id, int end_id)
    {
        GuiButton button = Find(id) as GuiButton;
        // Only a button that is now down releases the others in the inclusive range; if it was
        // just released, the group is left as it is.
        if (button.IsToggleDown)
        {
            for (int i = start_id; i <= end_id; i++)
            {
                if (i != id)
                {
                    button = Find(i) as GuiButton;
                    button.IsToggleDown = false;
                }
            }
        }
    }

    /// <summary>
    /// Stacks the controls in an ID range top to bottom inside the unit area. Total height is the
    /// sum of the heights plus one gutter between each pair; three controls 0.1 high with a 0.05
    /// gutter give 0.4, and Middle then starts at y = 0.3.
    /// </summary>
    public void LayoutControlsVertically(int start_id, int end_id, Vector2 edges, float gutter, GuiAnchor anchor = GuiAnchor.Centre|GuiAnchor.Middle)
    {
        float height = 0;
        float x = 0;
        float y = 0;
        GuiComponent c;
        for (int i = start_id; i <= end_id; i++)
        {
            c = Find(i);
            height += c.Rect.Height;
        }
        height += gutter * (end_id - start_id);

        // Left keeps the edge offset, Centre drops it, and Right negates it so the offset moves
        // controls inward from the right edge.
        if ((anchor&GuiAnchor.Left) != 0)
        {
            x = 0;
        }
        else if ((anchor&GuiAnchor.Centre) != 0)
        {
            edges.x = 0;
        }
        else if ((anchor&GuiAnchor.Right) != 0)
        {
            edges.x = -edges.x;
        }

        if ((anchor&GuiAnchor.Top) != 0)
        {
            y = 0;
        }
        else if ((anchor&GuiAnchor.Middle) != 0)
        {
            edges.y = 0;
            y = (1-height)/2.0f;
        }
        else if ((anchor&GuiAnchor.Bottom) != 0)
        {
            edges.y = -edges.y;
            y = 1-height;
        }

        for (int i = start_id; i <= end_id; i++)
        {
            c = Find(i);
            // With Centre or Right, x is worked out again for each control from its own width, so
            // controls of different widths still line up on the chosen side.
            if ((anchor&GuiAnchor.Centre) != 0)
            {
                x = 0.5f - (c.Rect.Width/2.0f);
            }
            else if ((anchor&GuiAnchor.Right) != 0)
            {
                x = 1 - c.Rect.Width;
            }
            c.Rect.X = x + edges.x;
            c.Rect.Y = y + edges.y;
            // Animated controls also get the new spot as their target, so their animation does not
            // move them back to the old position.
            if (c.Animated)
            {
                c.TargetPosition = new Vector2(x + edges.x, y + edges.y);
            }
            y += c.Rect.Height + gutter;
        }
    }

    /// <summary>
    /// Works like the vertical layout but places controls left to right inside target_size rather
    /// than the unit area, with the vertical position worked out per control.
    /// </summary>
    public void LayoutControlsHorizontally(int start_id, int end_id, Vector2 edges, float gutter, Vector2 target_size, GuiAnchor anchor = GuiAnchor.Centre|GuiAnchor.Middle)
    {
        float width = 0;
        float x = 0;
        float y = 0;
        GuiComponent c;
        for (int i = start_id; i <= end_id; i++)
        {
            c = Find(i);
            width += c.Rect.Width;
        }
        width += gutter * (end_id - start_id);

        if ((anchor&GuiAnchor.Left) != 0)
        {
            x = 0;
        }
        else if ((anchor&GuiAnchor.Centre) != 0)
        {
            edges.x = 0;
            x = (target_size.x - width)/2.0f;
        }
        else if ((anchor&GuiAnchor.Right) != 0)
        {
            edges.x = -edges.x;
            x = target_size.x - width;
        }

        if ((anchor&GuiAnchor.Top) != 0)
        {
            y = 0;
        }
        else if ((anchor&GuiAnchor.Middle) != 0)
        {
            edges.y = 0;
        }
        else if ((anchor&GuiAnchor.Bottom) != 0)
        {
            edges.y = -edges.y;
        }

        for (int i = start_id; i <= end_id; i++)
        {
            c = Find(i);
            if ((anchor&GuiAnchor.Middle) != 0)
            {
                y = (target_size.y - c.Rect.Height) / 2.0f;
            }
            else if ((anchor&GuiAnchor.Bottom) != 0)
            {
                y = target_size.y - c.Rect.Height;
            }
            c.Rect.X = x + edges.x;
            c.Rect.Y = y + edges.y;
            if (c.Animated)
            {
                c.TargetPosition = new Vector2(x + edges.x, y + edges.y);
            }
            x += c.Rect.Width + gutter;
        }
    }

    /// <summary>
    /// Builds one child per parsed column and returns the total height the parser reports. IDs
    /// start at 98 and go up only for columns of a known type, so other column types leave no gap
    /// in the numbering.
    /// </summary>
    public float Columns12ToControls(string text, bool clipview, float fontscale, float scale_x = 1, float spritescale = 0.025f)
    {
        float total_height;
        List<Column12.Settings> columns = Column12.Parse(text, out total_height, scale_x);
        int id = 98;
        foreach (Column12.Settings c in columns)
        {
            switch(c.m_Type)
            {
                case Column12.Settings.Types.Text:
                    GuiTextScroll text_scroll = AddComponent("GuiTextScroll", id) as GuiTextScroll;
                    text_scroll.Rect = new GuiRect(c.m_X, c.m_Y, c.m_Width, c.m_Height);
                    text_scroll.LabelSize = fontscale;
                    text_scroll.SetText(c.m_Content, c.m_Justify);
                    text_scroll.Colour = c.m_Colour;
                    text_scroll.HasScrollPosition = true;
                    text_scroll.ClipView = clipview;
                    id++;
                    break;
                case Column12.Settings.Types.Image:
                    GuiImage image = AddComponent("GuiImage", id) as GuiImage;
                    image.Rect = new GuiRect(c.m_X, c.m_Y, c.m_Width, c.m_Height);
                    image.SetImage(c.m_Content);
                    id++;
                    break;
                case Column12.Settings.Types.Sprite:
                    GuiSprite sprite = AddComponent("GuiSprite", id) as GuiSprite;
                    sprite.Rect = new GuiRect(c.m_X, c.m_Y, c.m_Width, c.m_Height);
                    sprite.SetSprite(c.m_Content);
                    sprite.SetSpriteScale(spritescale);
                    id++;
                    break;
            }
        }
        return total_height;
    }

    /// <summary>
    /// Starts the In animation on every child, whether or not it is active or visible.
    /// </summary>
    public void In()
    {
        for (int i = 0; i < m_Components.Count; i++)
        {
            m_Components[i].Animation.In();
        }
    }

    /// <summary>
    /// Starts the Out animation on every child in the same way.
    /// </summary>
    public void Out()
    {
        for (int i = 0; i < m_Components.Count; i++)
        {
            m_Components[i].Animation.Out();
        }
    }
}
