/*
 * Meter that shows the level map panel's discovered count against its initial count, refreshed on
 * each update while the element is active. It uses the same slide-in and Gui-layer drawing as the
 * other map meters, placed above them.
 */
using Tuna;

using Color = ZalsaLix.Color;
using Vec2 = ZalsaLix.Vector2;

internal class HudMapDiscoverProgressMeter : HudBarElement
{
	private const float FONT_SIZE = 0.6f;

	public HudMapDiscoverProgressMeter() : base()
	{
		Position = new Vec2(0.0f, 0.854f);

		Animation.Relative = new Vec2(-1.0f, 0.0f);				
		Animated = true;

		BarEnergyMin = 0.0f;
		BarEnergyMax = 0.0f;
		BarEnergyCurrent = 0.0f;
		BarLabel = "TEXT_HUD_DISCOVERED";
		BarFontSize = FONT_SIZE;
		BarBackgroundColour = new Color(1.0f, 1.0f, 1.0f, 0.4f);
		BarOutlineColour = new Color(1.0f, 1.0f, 1.0f, 0.4f);
		BarLevelColour = new Color(0.25f, 0.25f, 0.75f, 0.8f);
		BarLabelColour = Color.white;
		ShowValues = true;
		ValueFontSize = 0.7f;
		OverrideLayers = true;
	}

	public override void  Update(float time)
	{
		base.Update(time);

		if (Active == false)
		{
			return;
		}
		
		// Values are read on each update rather than once, so the meter follows changes while it
		// is shown.
		BarEnergyMin = 0;
		BarEnergyMax = App.sGame.mLevelMapPanel.StatisticsDiscoveredInitial; 
		BarEnergyCurrent = App.sGame.mLevelMapPanel.StatisticsDiscoveredCount;
	}

	public override void Render()
	{
		App.sDrawing.SetLayer(Drawing.Layers.Gui);

		base.Render();
	}
}
