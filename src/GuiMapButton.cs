/*
 * A round map button. It draws a soft circle sprite instead of GuiButton's rounded rect, using the
 * same colour rules and centred label, and can add an outline ring when Highlight is set. Touch
 * handling and toggle state come from GuiButton. Render calls no base Render.
 */
using ZalsaLix;
using Tuna;

public class GuiMapButton : GuiButton
{
    public bool Highlight { get { return m_Highlight; } set { m_Highlight = value; } }

    private bool m_Highlight = false;

	public GuiMapButton(int id) : base(id)
	{
		
	}
	
	public override void Render(GuiComponent parent)
	{
		Color button_colour;
		
		if (IsOver || IsToggleDown)
		{
			button_colour = SelectedColour;
		}
		else
		{
			button_colour = UnselectedColour;
		}
		
		if (Disabled)
		{
			button_colour = DisabledColour;
		}

		button_colour.a *= parent.Alpha;
		// The sprite is sized by width alone, Rect.Size.x.
		App.sDrawing.Sprite((int)ResourceManager.Textures.UISoftCircle, parent.Rect.Position + Rect.Position + Rect.Size / 2.0f, Rect.Size.x, button_colour);

        // The highlight is a full-opacity outline ring at twice the button width, drawn after the
        // button so it sits above it.
        if (m_Highlight)
        {
            Color highlight_colour = new Color(1, 1, 1, 1);
            highlight_colour.a *= parent.Alpha;

            App.sDrawing.Sprite((int)ResourceManager.Textures.UIOutline, parent.Rect.Position + Rect.Position + Rect.Size / 2.0f, Rect.Size.x * 2.0f, highlight_colour);
        }
        
        App.sDrawing.SetLayer(Drawing.Layers.GuiText);
        float w, h;
        App.sDrawing.MeasureText(Label, LabelSize, out w, out h);
        
        Color tc = TextColour;
        
        // Disabled text takes its alpha from the disabled colour, which already includes the
        // parent alpha; otherwise the text alpha is scaled by the parent alpha.
        if (Disabled)
        {
            tc.a = button_colour.a; // Take the alpha from the disbaled colour
        }
        else
        {
            tc.a *= parent.Alpha;
        }
        // The label is centred on the button the same way GuiButton centres it.
        App.sDrawing.DrawText(Label, parent.Rect.Position + Rect.PositionCentre - new Vector2(w / 2.0f, h / 2.0f), LabelSize, tc);
    }
}
