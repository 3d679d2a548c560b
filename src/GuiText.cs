/*
 * Draws a single-line label inside its rect at a place chosen by its justify flags, tinted and
 * faded with its parent, with an optional white border.
 */
using Tuna;
using ZalsaLix;

public class GuiText : GuiComponent
{
    public Color Colour
    {
        set { m_TextColour = value; }
    }

    public GuiJustify Justify
    {
        set { m_Justify = value; }
    }

    private Color m_TextColour = Color.white;
    private GuiJustify m_Justify = GuiJustify.Left|GuiJustify.Top;

    public GuiText(int id)
        : base(id)
    {
    }

    public override void Render(GuiComponent parent)
    {
        base.Render(parent);

        Color c = m_TextColour;
        c.a *= parent.Alpha;

        if(HasBorder)
        {
            Color border_col = Color.white;
            border_col.a *= parent.Alpha;
            App.sDrawing.Rect((int)Drawing.Layers.GuiText, parent.Rect.Position + Rect.Position + Rect.Size / 2, Rect.Size.x, Rect.Size.y, 0.025f, border_col);
        }

        float lenx, leny;
        // Measure the length of the full string using the current size
        App.sDrawing.MeasureText(Label, LabelSize, out lenx, out leny);

        float xoffset;
        // Centre wins over Right, and Middle over Bottom, when both are set; otherwise the text
        // starts at the left or top. A 0.1 wide label in a 0.4 wide rect starts 0.15 in when
        // centred and 0.3 in when right-aligned. A label wider than the rect gets a negative
        // offset.
        if ((m_Justify & GuiJustify.Centre) != 0)
            xoffset = (Rect.Width - lenx) / 2.0f;
        else
        if ((m_Justify & GuiJustify.Right) != 0)
            xoffset = Rect.Width - lenx;
        else
            xoffset = 0.0f;

        float yoffset;
        if ((m_Justify & GuiJustify.Middle) != 0)
            yoffset = (Rect.Height - leny) / 2.0f;
        else
        if ((m_Justify & GuiJustify.Bottom) != 0)
            yoffset = Rect.Height - leny;
        else
            yoffset = 0.0f;

        // Draw text string
        App.sDrawing.DrawText(Label, parent.Rect.Position + Rect.Position + new Vector2(xoffset, yoffset), LabelSize, c);
    }

}
