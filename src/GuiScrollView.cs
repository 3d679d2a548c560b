/*
 * Scrolls a panel's children vertically inside a fixed rect by a dragged offset. The caller sets
 * MaxHeight to the full content height, and Update clamps the offset to the part that does not
 * fit. Render clips to the rect and draws the children shifted by the offset. OnMessage shifts
 * touch y the other way so children hit-test where they appear, and drags the children do not take
 * move the offset.
 */
using Tuna;
using ZalsaLix;

public class GuiScrollView : GuiPanel
{
    public float MaxHeight
    {
        // Total content height, not the overflow; the scroll range is this minus the rect height,
        // or 0 when the content fits.
        set { m_MaxHeight = value; }
    }

    public bool HasScrollPosition
    {
        get { return m_HasScrollPosition; }
        set { m_HasScrollPosition = value; }
    }


    private float m_MaxHeight;
    private bool m_Scrolling;
    private float m_ScrollTrackingY;
    private float m_ScrollDelta;
    private float m_ScrollPosition;
    private bool m_HasScrollPosition;

    public GuiScrollView(int id)
        : base(id)
    {
    }

    public override void Update(float elapsedTime)
    {
        m_ScrollPosition += m_ScrollDelta;
        m_ScrollDelta = 0.0f;
        // Clamped every frame, so a changed MaxHeight or rect pulls an out-of-range position back
        // before the children update.
        m_ScrollPosition = TTMathf.Clamp(m_ScrollPosition, 0, m_MaxHeight > Rect.Height ? m_MaxHeight - Rect.Height : 0);

        base.Update(elapsedTime);
    }

    public override void Render(GuiComponent parent)
    {
        if(HasBackground)
        {
            Color back_colour = Color.black;
            back_colour.a *= parent.Alpha*0.5f;
            // Background and border use the view's own position, with no parent offset added.
            App.sDrawing.Rect((int)Drawing.Layers.GuiBackground, Rect.Position + Rect.Size / 2, Rect.Size.x, Rect.Size.y, 0.025f, back_colour);
        }

        if(HasBorder)
        {
            Color border_col = Color.white;
            border_col.a *= parent.Alpha;
            App.sDrawing.Rect((int)Drawing.Layers.GuiText, Rect.Position + Rect.Size / 2, Rect.Size.x, Rect.Size.y, 0.025f, border_col);
        }

        // Clip before moving scroll position down, otherwise nothing will show up.
        App.sDrawing.SetScissorNormalised(true, Rect.Left, Rect.Bottom, Rect.Width, Rect.Height);
        // Shifting the rect moves every child drawn relative to this view up by the scroll amount.
        // The next lines must undo it, otherwise the view itself and its hit tests would stay
        // shifted.
        Rect.Y += -m_ScrollPosition;
        base.Render(this);
        Rect.Y -= -m_ScrollPosition;
        App.sDrawing.SetScissorNormalised(false, 0, 0, 0, 0);

        RenderScrollPosition(parent);
    }

    private void RenderScrollPosition(GuiComponent parent)
    {
        if (!HasScrollPosition)
            return;

        // Hidden when the overflow is at most 1% of the view height.
        if ((m_MaxHeight - Rect.Height) / Rect.Height <= 0.01f)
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
        // m_MaxHeight already covers all content, so it alone sets the ratio: 2.0 of content in a
        // track of about 0.496 gives a thumb about 0.123 tall.
        float track_ratio = m_MaxHeight / track_height;
        tracking_rect.Height = (track_ratio) <= 0 ? track_height : track_height / track_ratio;

        tracking_rect.Y += m_ScrollPosition / track_ratio;

        App.sDrawing.SetLayer(Drawing.Layers.Gui);

        Color background_col = Color.black;
        background_col.a = 0.3f;
        background_col.a *= parent.Alpha;

        Color tracking_col = Color.white;
        tracking_col.a = 0.5f;
        tracking_col.a *= parent.Alpha;

        App.sDrawing.Rect((int)Drawing.Layers.GuiBackground, bar_rect.Position + bar_rect.Size / 2, bar_rect.Size.x, bar_rect.Size.y, 0.025f, background_col);
        App.sDrawing.Rect((int)Drawing.Layers.GuiBackground, tracking_rect.Position + tracking_rect.Size / 2, tracking_rect.Size.x, tracking_rect.Size.y, 0.025f, tracking_col);
    }

    public override bool OnMessage(GuiSystem.MessageType msg, float x, float y, float value)
    {
        if (Disabled == true)
            return false;

        // Children get the first chance, with y moved into content space; when one handles the
        // message, the view does not start or continue a drag.
        if (base.OnMessage(msg, x, y + m_ScrollPosition, value))
            return true;

        if (msg == GuiSystem.MessageType.TouchDown)
        {
            if (Rect.Contains(new Vector2(x, y)))
            {
                m_Scrolling = true;
                m_ScrollTrackingY = y;
                m_ScrollDelta = 0.0f;
                // Drag messages are reported as handled, so panels lower in the stack do not also
                // receive them.
                return true;
            }
        }
        else if (msg == GuiSystem.MessageType.TouchMove)
        {
            if (m_Scrolling == true)
            {
                m_ScrollDelta += m_ScrollTrackingY - y;
                m_ScrollTrackingY = y;
                return true;
            }
        }
        else if (msg == GuiSystem.MessageType.TouchUp)
        {
            // TouchUp is consumed only when it ends this view's own drag.
            if (m_Scrolling == true)
            {
                m_Scrolling = false;
                return true;
            }
        }
        
        return false;
    }

    public void ScrollToBottom()
    {
        // Jumps straight to the end of the range without waiting for Update; content of 2.0 in a
        // 0.5 view gives 1.5.
        m_ScrollPosition = m_MaxHeight > Rect.Height?m_MaxHeight - Rect.Height:0.0f;
    }


}
