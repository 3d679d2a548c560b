/*
 * Slide-in HUD panel showing the player's current level line. With no attribute specialisation it
 * shows the unclassified text. Otherwise it fills the localised format with the level-up config's
 * attribute name and level. The panel height follows the measured height of that text, so the
 * string must be built before the panel is sized.
 */
using ZalsaLix;

internal class HudLevelUp : HudElement
{
	private const float	FONT_SIZE = 1.1f;
	private const float HUD_PANEL_BORDER = 0.01f;

	public HudLevelUp()
	{
		Position = new ZalsaLix.Vector2(0.0f, 0.5f);
		Animation.Relative = new ZalsaLix.Vector2(-1.0f, 0.0f);
		Animated = true;
	}

	public override void Render()
	{
		if (!Active)
			return;

		base.Render();

		Vector2 pos = Position;
		pos.x += Animation.X;
		pos.y += Animation.Y;

		/*
		 * Get string to render
		 */
		string s;

		if (App.sPlayerState.AttributeSpecialisation == Attributes.Types.None)
			s = string.Format(App.sLocale.GetText("TEXT_MESSAGE_CURRENT_LEVEL_UNCLASSIFIED"));
		else
			s = string.Format(App.sLocale.GetText("TEXT_MESSAGE_CURRENT_LEVEL"), App.sPlayerState.LevelUpConfig.AttributeName, App.sPlayerState.LevelUpConfig.AttributeLevel);

		/*
		 * Calculate the size of the panel
		 */
		float width;
		float height;
		App.sDrawing.MeasureText(s, FONT_SIZE, out width, out height);

		/*
		 * Render the panel
		 */
		Color col = PanelColour;
		col.a *= FadeAlpha;

		Vector2 render_pos = pos;
		render_pos.x += (ElementWidth/2.0f);
		// Rect is given the panel's centre, half its width and half its height past pos.
		render_pos.y += (height/2.0f);

		App.sDrawing.SetLayer(Drawing.Layers.HudBackground);
		App.sDrawing.Rect((int)ResourceManager.Textures.UISoftCircle, render_pos, ElementWidth, height, HUD_PANEL_BORDER, col);
		// Draws a strip a quarter of the panel height, centred 3/8 of the height from the panel
		// centre. With a height of 0.04 the offset is 0.015 and the strip is 0.01 tall.
		App.sDrawing.Rect((int)ResourceManager.Textures.UISoftCircle, render_pos + new Vector2(0.0f, height / 4.0f * 3.0f / 2.0f), ElementWidth, height / 4.0f, HUD_PANEL_BORDER, col);

		Color fontcol = Color.white;
		fontcol.a = FadeAlpha;

		App.sDrawing.SetLayer(Drawing.Layers.HudText);
		// The text starts at the element's left margin, not at the panel edge.
		pos.x += ElementLeftMargin;
		App.sDrawing.DrawText(s, pos, FONT_SIZE, fontcol);
	}
}
