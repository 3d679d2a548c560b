/*
 * Meter that shows the level map panel's collected data cannister count against its total,
 * refreshed on each update while the element is active. It slides in from the left, and
 * OverrideLayers keeps the whole meter on the Gui layer that Render selects before drawing.
 */
using Sce.PlayStation.Core; 
using Sce.PlayStation.HighLevel.UI;

using Tuna;

using Color = ZalsaLix.Color;
using Vec2 = ZalsaLix.Vector2;

internal class HudMapDataCannistersProgressMeter : HudBarElement
{
	private const float FONT_SIZE = 0.6f;

	public HudMapDataCannistersProgressMeter() : base()
	{
		Position = new Vec2(0.0f, 0.95500004f);

		Animation.Relative = new Vec2(-1.0f, 0.0f);			
		Animated = true;

		BarEnergyMin = 0;
		BarEnergyMax = 0;
		BarEnergyCurrent = 0;
		BarLabel = "TEXT_HUD_DATACANNISTERS";
		BarFontSize = FONT_SIZE;
		BarBackgroundColour = new Color(1.0f, 1.0f, 1.0f, 0.4f);
		BarOutlineColour = new Color(1.0f, 1.0f, 1.0f, 0.4f);
		BarLevelColour = new Color(0.25f, 0.75f, 0.25f, 0.8f);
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
		
		// The maximum comes straight from the panel's total, and a total of 0 with a count of 0
		// draws a full bar.
		BarEnergyMin = 0;
		BarEnergyMax = App.sGame.mLevelMapPanel.StatisticsDataCannistersTotal;
		BarEnergyCurrent = App.sGame.mLevelMapPanel.StatisticsDataCannistersCount;
	}

	public override void Render()
	{		
		App.sDrawing.SetLayer(Drawing.Layers.Gui);

		base.Render();
	}
}
