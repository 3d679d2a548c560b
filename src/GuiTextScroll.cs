/*
 * Shows a block of wrapped text that scrolls vertically, either by dragging or at a steady
 * automatic speed. SetText wraps the text to the rect's width and works out how far it can scroll
 * and where short text sits. Update moves the position by drag distance or auto speed and clamps
 * it. Render draws the lines, optionally clipped to the rect, then a scrollbar thumb. Its touch
 * handling never reports a message as handled.
 */
using Tuna;
using ZalsaLix;

public class GuiTextScroll : GuiComponent
{
    public Color Colour
    {
        set { m_TextColour = value; }
    }

    public float AutoScrollSpeed
    {
        set { m_ScrollAutoSpeed = value; }
    }

    /// <summary>
    /// Stored as given; the next Update clamps it to the text's range.
    /// </summary>
    public float ScrollPosition
    {
        set { m_ScrollPosition = value; }
    }

    /// <summary>
    /// Full wrapped height, line height times line count, as of the last SetText.
    /// </summary>
    public float TextHeight
    {
        get { return m_TextHeight; }
    }

    public bool HasScrollPosition
    {
        get { return m_HasScrollPosition; }
        set { m_HasScrollPosition = value; }
    }


    public bool ClipView
    {
        get { return m_ClipView; }
        set { m_ClipView = value; }
    }

    private string m_Text;
    private TextFormatter m_TextFormatter;
    private Color m_TextColour = Color.white;
    /// <summary>
    /// Scroll range: how much taller the text is than the rect, never below 0.
    /// </summary>
    private float m_MaxHeight;
    private float m_TextHeight;
    private bool m_Scrolling;
    private float m_ScrollTrackingY;
    private float m_ScrollDelta;
    private float m_ScrollPosition;
    /// <summary>
    /// Fixed shift for short Middle or Bottom text, added to the drawing offset in Render.
    /// </summary>
    private float m_ScrollOffset;
    /// <summary>
    /// Added each Update, times elapsedTime, while no drag is held; 0 turns auto scrolling off.
    /// </summary>
    private float m_ScrollAutoSpeed;
    private bool m_HasScrollPosition;
    private bool m_ClipView;

    public GuiTextScroll(int id)
        : base(id)
    {
        // Each component has its own formatter, which holds the wrapped lines between SetText
        // calls.
        m_TextFormatter = new TextFormatter(ResourceManager.sFonts);
    }

    public void SetText(string text, TextFormatter.Justify justify = TextFormatter.Justify.Left | TextFormatter.Justify.Top)
    {
        m_Text = text;
        // Wrapping uses the rect width and LabelSize at this moment, so set both before SetText
        // and call it again after changing them.
        m_TextFormatter.SetText(m_Text, Rect.Width, LabelSize, true, justify, TextFormatter.Anchor.Left | TextFormatter.Anchor.Top);

        float w, h;
        // The height of a single space serves as the line height. With 0.05 per line, 12 lines and
        // a 0.4 high rect, the text is 0.6 tall and can scroll 0.2.
        App.sDrawing.MeasureText(" ", LabelSize, out w, out h);
        m_MaxHeight = (h*m_TextFormatter.NumberOfLines() - Rect.Height);
        m_TextHeight = h*m_TextFormatter.NumberOfLines();
        m_MaxHeight = TTMathf.Max(0.0f, m_MaxHeight);
        float text_height = h*m_TextFormatter.NumberOfLines();
        // Text shorter than the view is shifted by a fixed offset to honour Middle or Bottom. It
        // is reset first, so a later Top-justified or longer text starts with no offset.
        m_ScrollOffset = 0.0f;
        if (text_height < Rect.Height)
        {
            if ((justify & TextFormatter.Justify.Middle) != 0)
            {
                m_ScrollOffset = (Rect.Height-text_height)/2.0f;
            }
            else if ((justify & TextFormatter.Justify.Bottom) != 0)
            {
                m_ScrollOffset = (Rect.Height-text_height);
            }
        }
    }

    public override void Update(float elapsedTime)
    {
        // Drag distance is applied first, and the auto speed only while no drag is held. The clamp
        // then stops auto scrolling at the end of the text instead of wrapping round.
        m_ScrollPosition += m_ScrollDelta;
        m_ScrollDelta = 0.0f;
        if(m_Scrolling == false)
            m_ScrollPosition += m_ScrollAutoSpeed*elapsedTime;
        m_ScrollPosition = TTMathf.Clamp(m_ScrollPosition, 0, m_MaxHeight);
    }

    public override void Render(GuiComponent parent)
    {
        base.Render(parent);

        // Background
        if (HasBackground)
        {
            App.sDrawing.SetLayer(Drawing.Layers.GuiBackground);
            Color back_colour = Color.black;
            back_colour.a *= parent.Alpha * 0.5f;
            App.sDrawing.Rect((int)Drawing.Layers.GuiBackground, parent.Rect.Position + Rect.Position + Rect.Size / 2, Rect.Size.x, Rect.Size.y, 0.025f, back_colour);
        }

        if (HasBorder)
        {
            App.sDrawing.SetLayer(Drawing.Layers.GuiBackground);
            Color border_col = Color.white;
            border_col.a *= parent.Alpha;
            App.sDrawing.Rect((int)Drawing.Layers.GuiText, parent.Rect.Position + Rect.Position + Rect.Size / 2, Rect.Size.x, Rect.Size.y, 0.025f, border_col);
        }

        Color c = m_TextColour;
        c.a *= parent.Alpha;
        App.sDrawing.SetLayer(Drawing.Layers.GuiText);
        m_TextFormatter.SetColour(c);
        if (m_ClipView)
        {
            // The scissor uses parent-offset coordinates, matching where the text is drawn, and is
            // turned off straight after so later drawing is not clipped.
            App.sDrawing.SetScissorNormalised(true, parent.Rect.Position.x + Rect.Left, parent.Rect.Position.y + Rect.Bottom, Rect.Width, Rect.Height);
        }
        // The offset passed is the scroll position negated plus the short-text shift: short text
        // with a shift of 0.1 passes 0.1, and long text scrolled by 0.2 passes -0.2.
        m_TextFormatter.DrawRange(parent.Rect.Position + Rect.Position, -m_ScrollPosition + m_ScrollOffset, Rect.Height, true);
        if (m_ClipView)
        {
            App.sDrawing.SetScissorNormalised(false, 0, 0, 0, 0);
        }

        RenderScrollPosition(parent);
    }

    private void RenderScrollPosition(GuiComponent parent)
    {
        if (!HasScrollPosition)
            return;

        // Hidden when the overflow is at most 1% of the view height.
        if (m_MaxHeight / Rect.Height <= 0.01f)
            return;

        float screen_aspect = App.sDisplaySettings.AspectRatio();
        float scrollbar_width = 0.01f / screen_aspect;

        GuiRect bar_rect = new GuiRect(Rect.X, Rect.Y, Rect.Width, Rect.Height);
        bar_rect.X = bar_rect.Right - scrollbar_width;
        bar_rect.Width = scrollbar_width;

        GuiRect tracking_rect = new GuiRect(bar_rect.X, bar_rect.Y, bar_rect.Width, bar_rect.Height);
        float x_diff = tracking_rect.Width - (tracking_rect.Width * (0.008f / screen_aspect));
        tracking_rect.X += x_diff / 2;
        tracking_rect.Width -= x_diff;

        float y_diff = tracking_rect.Height * 0.008f;
        tracking_rect.Y += y_diff / 2;
        tracking_rect.Height -= y_diff;

        float track_height = tracking_rect.Height;
        // Overflow plus view height equals the whole text height, so the thumb's share of the
        // track matches the visible share of the text.
        float track_ratio = (m_MaxHeight + Rect.Height) / track_height;
        tracking_rect.Height = (track_ratio) <= 0 ? track_height : track_height / track_ratio;

        tracking_rect.Y += m_ScrollPosition / track_ratio;

        App.sDrawing.SetLayer(Drawing.Layers.Gui);

        Color background_col = Color.black;
        background_col.a = 0.3f;
        background_col.a *= parent.Alpha;

        Color tracking_col = Color.white;
        tracking_col.a = 0.5f;
        tracking_col.a *= parent.Alpha;

        App.sDrawing.Rect((int)Drawing.Layers.GuiBackground, parent.Rect.Position + bar_rect.Position + bar_rect.Size / 2, bar_rect.Size.x, bar_rect.Size.y, 0.025f, background_col);
        App.sDrawing.Rect((int)Drawing.Layers.GuiBackground, parent.Rect.Position + tracking_rect.Position + tracking_rect.Size / 2, tracking_rect.Size.x, tracking_rect.Size.y, 0.025f, tracking_col);
    }

    public override bool OnMessage(GuiSystem.MessageType msg, float x, float y, float value)
    {
        if (Disabled == true)
            return false;

        // Returns false in every case, so a drag here still reaches other components and panels.
        if (msg == GuiSystem.MessageType.TouchDown)
        {
            if (Rect.Contains(new Vector2(x, y)))
            {
                m_Scrolling = true;
                m_ScrollTrackingY = y;
                m_ScrollDelta = 0.0f;
            }
        }
        else if (msg == GuiSystem.MessageType.TouchMove)
        {
            if (m_Scrolling == true)
            {
                m_ScrollDelta += m_ScrollTrackingY - y;
                m_ScrollTrackingY = y;
            }
        }
        else if (msg == GuiSystem.MessageType.TouchUp)
        {
            // TouchUp ends a drag even when it lands outside the rect.
            m_Scrolling = false;
        }

        return false;
    }
}
