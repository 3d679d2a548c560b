/*
 * A vertically scrolling list of text items. Touch drags add to m_ScrollDelta in OnMessage, and
 * Update then applies that delta, handles any one-shot FocusItem request and clamps the scroll
 * offset to the content height. Render places each row through GetNextItemRect, which offsets rows
 * by the scroll position, and colours each row by selection or by a per-item colour. It then draws
 * an optional scroll bar sized from m_MaxHeight. A tap hit-tests the rows and posts
 * ListSelectionChanged.
 */
using System;
using System.Collections.Generic;
using ZalsaLix;
using Tuna;

public class GuiList : GuiComponent
{
	#region Members

    /// <summary>
    /// -1 means no selection; the setter does no range check and posts no message.
    /// </summary>
    public int SelectedItem { get { return m_SelectedItem; } set { m_SelectedItem = value; } }
    /// <summary>
    /// This is a one-shot request: the next Update scrolls to the selected item and then clears the
    /// flag.
    /// </summary>
    public bool FocusItem { set { m_FocusItem = value; } }
    public float ItemHeight { set { m_ItemHeight = value; } }
    /// <summary>
    /// A value set here is clamped into range by the next Update.
    /// </summary>
    public float ScrollPosition { set { m_ScrollPosition = value; } }
    public bool HasScrollPosition { get { return m_HasScrollPosition; } set { m_HasScrollPosition = value; } }
    public bool ClipView { get { return m_ClipView; } set { m_ClipView = value; } }
    
    protected Color m_DisabledColour = new Color(0.25f, 0.25f, 0.25f, 1.0f);
    protected Color m_SelectedColour = new Color(0.0f, 1.0f, 0.0f, 1.0f);
	protected Color m_UnselectedColour = new Color(1.0f, 1.0f, 1.0f, 1.0f);
    /// <summary>
    /// A value of 0 makes the next Update measure a line height from the label font.
    /// </summary>
    private float m_ItemHeight = 0;
    private bool m_Scrolling = false;
	private float m_ScrollTrackingY = 0.0f;
    /// <summary>
    /// This is the drag distance gathered since the last Update. It is positive when the touch
    /// moves toward smaller y.
    /// </summary>
    private float m_ScrollDelta = 0.0f;
    private float m_ScrollPosition = 0;
    /// <summary>
    /// This is the largest allowed scroll offset, and RenderScrollPosition reuses it.
    /// </summary>
    private float m_MaxHeight = 0;
    private bool m_FocusItem = false;
    private bool m_HasScrollPosition = false;
    private bool m_ClipView = false;
	
	private List<String> m_Items = new List<String>();
    /// <summary>
    /// Render indexes this by item whenever it is non-empty, so once any colour is added it needs
    /// one entry per item.
    /// </summary>
    private List<Color> m_ItemColours = new List<Color>();
    private int m_SelectedItem = -1;
	#endregion

    #region Public Methods
	
	public GuiList(int id) : base(id)
    {
	}
	
	public override void Update(float elapsedTime)
	{
		base.Update(elapsedTime);
		
		// The height of a single space at LabelSize serves as the row height. It is measured once
		// and then kept.
		if (m_ItemHeight == 0)
        {
            float w, h;            
            App.sDrawing.MeasureText(" ", LabelSize, out w, out h);
            m_ItemHeight = h;            
        }

        int itemsPerPage, itemCount;
        
        if (m_FocusItem)
        {
            itemsPerPage = (int)TTMathf.Floor(Rect.Height / m_ItemHeight);
            itemCount = m_Items.Count;
            
            if (m_SelectedItem != -1)
            {
                // Example: a view of height 10 with rows of height 1 fits 10 rows, half being 5.
                // With 30 items, selection 2 scrolls to 0. Selection 27 (30-27=3, which is at most
                // 5) scrolls to the last page at 20. Selection 12 scrolls to 7, placing it
                // mid-view.
                if (m_SelectedItem < itemsPerPage / 2 || itemCount <= itemsPerPage)
                {
                    m_ScrollPosition = 0;
                }
                else if (itemCount - m_SelectedItem <= itemsPerPage / 2)
                {
                    m_ScrollPosition = (itemCount - itemsPerPage) * m_ItemHeight;
                }
                else
                {
                    m_ScrollPosition = (m_SelectedItem - itemsPerPage / 2) * m_ItemHeight;
                }
            }
            
            // The request is cleared even when nothing is selected.
            m_FocusItem = false;
        }

        m_ScrollPosition += m_ScrollDelta;
        // Zeroing here means each drag distance is applied exactly once, and moves between frames
        // add up.
        m_ScrollDelta = 0;

        itemCount = m_Items.Count;
        float c = m_ItemHeight * itemCount;
        // Example: 30 rows of height 1 in a view of height 10 give a maximum of 20. Content that
        // fits gives 0.
        float newMax = TTMathf.Max(0, c - Rect.Height);
        
        m_MaxHeight = newMax;
        // This clamp also bounds offsets from FocusItem and from the ScrollPosition setter.
        m_ScrollPosition = TTMathf.Clamp(m_ScrollPosition, 0, newMax);
	}

    public override void Render(GuiComponent parent)
    {
        base.Render(parent);
        float w, h;

        Color button_colour = m_UnselectedColour;

        if (Disabled)
        {
            button_colour = m_DisabledColour;
        }

        button_colour.a *= parent.Alpha;

        if (HasBorder)
        {            
            App.sDrawing.Rect((int)ResourceManager.Textures.UISoftCircle, parent.Rect.Position + Rect.Position + Rect.Size / 2.0f, Rect.Size.x, Rect.Size.y, 0.025f, button_colour);
        }
        
        if(m_ClipView)
        {
            // With the scissor on, partly visible rows are cut at the list edges; without it, the
            // checks below skip those rows entirely.
            App.sDrawing.SetScissorNormalised(true, parent.Rect.Position.x + Rect.Left, parent.Rect.Position.y + Rect.Bottom, Rect.Width, Rect.Height);
        }

        int k = 0;
        GuiRect rect;
        while ((rect = GetNextItemRect(k)) != null)
        {

            // Without clipping, rows scrolled above the top are skipped, and the first row
            // reaching past the bottom by more than 0.001 ends the loop.
            if (!m_ClipView && rect.Top < Rect.Top)
            {
                k++;
                continue;
            }
            
            if (!m_ClipView && (rect.Bottom - Rect.Bottom > 0.001f))
            {
                k++;
                break;
            }
            
            if (!Disabled)
            {
                // The selected row gets the selected colour, and every other row gets the
                // unselected colour.
                if (m_SelectedItem == k)
                {
                    button_colour = m_SelectedColour;
                }
                else
                {
                    button_colour = m_UnselectedColour;
                }
            }

            button_colour.a *= parent.Alpha;
            
            App.sDrawing.MeasureText(m_Items[k], LabelSize, out w, out h);
            
            // Per-item colours replace the selection colours, so selection is instead shown by
            // dimming every other row to 80% alpha.
            if (!Disabled && m_ItemColours.Count>0)
            {
                button_colour = m_ItemColours[k];
                button_colour.a *= parent.Alpha;

                if (m_SelectedItem != k)
                {
                    button_colour.a *= 0.8f;
                }
            }
            
            // The text sits at the row's left edge and is vertically centred by half the spare
            // height, (m_ItemHeight - h) / 2.
            App.sDrawing.DrawText(m_Items[k], new Vector2(parent.Rect.Position.x + rect.Position.x, parent.Rect.Position.y + rect.Position.y + (m_ItemHeight - h) / 2.0f), LabelSize, button_colour);
            
            k++;
        }
        
        if(m_ClipView)
        {
            // Turning the scissor off keeps later drawing from being clipped to the list.
            App.sDrawing.SetScissorNormalised(false, 0,0,0,0);
        }
        
        RenderScrollPosition(parent);
    }

    private void RenderScrollPosition(GuiComponent parent)
    {
        // The bar appears only when HasScrollPosition is set and the hidden content is more than
        // 1% of the view height.
        if (HasScrollPosition && m_MaxHeight / Rect.Height > 0.01f)
        {
            float ar = App.sDisplaySettings.AspectRatio();
            float barWidth = 0.01f / ar;
            GuiRect barContainer = new GuiRect(Rect.X, Rect.Y, Rect.Width, Rect.Height);
            barContainer.X = barContainer.Right - barWidth;
            barContainer.Width = barWidth;

            GuiRect barSlider = new GuiRect(barContainer.X, barContainer.Y, barContainer.Width, barContainer.Height);
            // This shrinks the slider to barWidth × 0.008 / ar wide, centred in the track, and
            // trims 0.8% of its height split between top and bottom.
            float w = barSlider.Width - (barSlider.Width * (0.008f / ar));
            barSlider.X += w / 2;
            barSlider.Width -= w;
            float h = barSlider.Height * 0.008f;
            barSlider.Y += h / 2;
            barSlider.Height -= h;

            float containerHeight = barSlider.Height;
            // Example: with a view of 10 and a maximum of 20, the content is 30 and the track is
            // 9.92. That gives a ratio of about 3.02, a slider about 3.28 tall, and at full scroll
            // a downward offset of about 6.6.
            float visibleRatio = (m_MaxHeight + Rect.Height) / containerHeight;
            barSlider.Height = (visibleRatio <= 0) ? containerHeight : containerHeight / visibleRatio;
            barSlider.Y += m_ScrollPosition / visibleRatio;

            App.sDrawing.SetLayer(Drawing.Layers.Gui);

            Color containerColour = Color.black;
            containerColour.a = 0.3f;
            containerColour.a *= parent.Alpha;

            Color sliderColour = Color.white;
            sliderColour.a = 0.5f;
            sliderColour.a *= parent.Alpha;
            App.sDrawing.Rect((int)ResourceManager.Textures.UISoftCircle, parent.Rect.Position + barContainer.Position + barContainer.Size / 2f, barContainer.Size.x, barContainer.Size.y, 0.025f, containerColour);
            App.sDrawing.Rect((int)ResourceManager.Textures.UISoftCircle, parent.Rect.Position + barSlider.Position + barSlider.Size / 2f, barSlider.Size.x, barSlider.Size.y, 0.025f, sliderColour);
        }
    }
    
    public override bool OnMessage(GuiSystem.MessageType msg, float x, float y, float value)
    {       
        if (Disabled)
        {
            return false;
        }
        
        if (msg == GuiSystem.MessageType.TouchDown)
        {
            if (Rect.Contains(new Vector2(x, y)))
            {
                // A drag only starts when the press lands inside the list, and the starting y
                // becomes the tracking point.
                m_Scrolling = true;
                m_ScrollTrackingY = y;
                m_ScrollDelta = 0;
            }
        }
        else if (msg == GuiSystem.MessageType.TouchMove)
        {
            if (m_Scrolling)
            {
                // Moving toward smaller y adds a positive delta, which raises the scroll offset on
                // the next Update.
                m_ScrollDelta += m_ScrollTrackingY - y;
                m_ScrollTrackingY = y;
            }
        }
        else if (msg == GuiSystem.MessageType.TouchUp)
        {
            // Any TouchUp ends the drag wherever it lands. Drag messages are never reported as
            // handled.
            m_Scrolling = false;
        }
        else if (msg == GuiSystem.MessageType.TouchTap)
        {
            // Rows are hit-tested at their scrolled positions, and the outer check keeps taps
            // outside the list from selecting rows scrolled out of view.
            if (Rect.Contains(new Vector2(x, y)))
            {
                int i = 0;
                GuiRect rect;
                while ((rect = GetNextItemRect(i)) != null)
                {
                    if (rect.Contains(x, y))
                    {
                        SelectedItem = i;
                        // The message is posted on every hit, even when the same item is tapped
                        // again.
                        App.sGuiSystem.PostMessage(GuiSystem.MessageType.ListSelectionChanged, x, y, ID);
                        return true;
                    }
                    i++;
                }
            }
        }
        
        return false;
    }

    protected GuiRect GetNextItemRect(int item_index)
    {
        // The row's y is the list top plus index × row height, minus the scroll offset. For
        // example, index 3 with height 1 and scroll 2 sits 1 below the top. An index outside 0 to
        // count-1 returns null, which ends the callers' loops.
        float pos = -m_ScrollPosition;
        int count = m_Items.Count;
        for (int i = 0; i < count; i++)
        {
            if (i == item_index)
            {
                GuiRect rect = new GuiRect(Rect.Position.x, Rect.Position.y + i * m_ItemHeight + -m_ScrollPosition, Rect.Width, m_ItemHeight);
                return rect;
            }

            pos += m_ItemHeight;
        }
        return null;
    }
    
    public virtual void AddItem(string item)
    {
       // No colour is added here, so only use this while m_ItemColours is empty.
       m_Items.Add(item);
    }

     public virtual void AddItemColour(string item, Color colour)
     {
        m_Items.Add(item);
        m_ItemColours.Add(colour);
     }

     public virtual string GetItem(int index)
    {
        return m_Items[index];    
    }
    
    public int FindItem(string item)
    {
       // Comparison uses string equality, the first match wins, and -1 means not found.
       for(int i = 0; i < m_Items.Count; ++i)
       {
          if(m_Items[i] == item)
          {
             return i;
          }
       }
       
       return -1;
    }
    
	public virtual void ResetItems()
	{
		m_Items.Clear();
        m_ItemColours.Clear();
        // The scroll offset is not reset here, but the next Update clamps it to 0 once the maximum
        // drops to 0.
        m_SelectedItem = -1;
	}
    #endregion
}
