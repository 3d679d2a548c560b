/*
 * Draws the level map panel's level name on the Gui layer, in a panel twice the height of one
 * measured line of text, sliding in from the left with the animation. The name is wrapped to the
 * element width minus both margins and centred vertically by its number of wrapped lines.
 */
using Sce.PlayStation.Core; 
using Sce.PlayStation.HighLevel.UI;

using Tuna;

using Color = ZalsaLix.Color;
using Vec2 = ZalsaLix.Vector2;

internal class HudMapLevelName : HudElement
{
	private const float FONT_SIZE = 0.8f;
	private const float HUD_PANEL_BORDER = 0.010f;

	public HudMapLevelName() : base()
	{
		Position = new Vec2(0.0f, 0.745f);

		Animation.Relative = new Vec2(-1.0f, 0.0f);
		Animated = true;
	}

	public override void Render()
	{
		if (Active == false)
		{
			return;
		}

		base.Render();

		App.sDrawing.SetLayer(Drawing.Layers.Gui);

		Vec2 lPosition = Position;
		lPosition.x += Animation.X;
		lPosition.y += Animation.Y;

		string lName = App.sGame.mLevelMapPanel.StatisticsLevelName;

		float lTextWidth;
		float lTextHeight;
		App.sDrawing.MeasureText(lName, FONT_SIZE, out lTextWidth, out lTextHeight);

		Color lColour = HudElement.PanelColour;
		lColour.a *= FadeAlpha;

		// The panel is two measured lines tall, so a line height of 0.05 gives a panel 0.1 high.
		float lHeight = lTextHeight * 2.0f;

		{
			Vec2 lOffset = lPosition;
			lOffset.x += ElementWidth / 2.0f;
			lOffset.y += lHeight / 2.0f;

			App.sDrawing.Rect((int)ResourceManager.Textures.UISoftCircle, lOffset, ElementWidth, lHeight, HUD_PANEL_BORDER, lColour);

			App.sDrawing.Rect((int)ResourceManager.Textures.UISoftCircle, lOffset + new Vec2(0.0f, lHeight / 4.0f * 3.0f / 2.0f), ElementWidth, lHeight / 4.0f, HUD_PANEL_BORDER, lColour);
		}

		Color lTextColour = Color.white;
		// The text alpha is set to the fade value directly rather than multiplied.
		lTextColour.a = FadeAlpha;

		lPosition.x += ElementLeftMargin;

		// A formatter is created on every Render call so the name can wrap within the width left
		// after both margins.
		TextFormatter lFormatter = new TextFormatter(ResourceManager.sFonts);
		lFormatter.SetText(lName, ElementWidth - (ElementLeftMargin * 2.0f), FONT_SIZE);
		lFormatter.SetColour(lTextColour);

		// For vertical centring, one wrapped line in the two-line panel is offset by half a line
		// and two lines by zero.
		lPosition.y += (lHeight - (lFormatter.NumberOfLines() * lTextHeight)) / 2.0f;

		lFormatter.Draw(lPosition);
	}
}
