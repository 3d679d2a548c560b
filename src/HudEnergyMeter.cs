/// <summary>
/// Bar of the player ship's energy attribute on a fixed 0 to 1 range, refreshed on each Update
/// while Active.
/// </summary>
internal class HudEnergyMeter : HudBarElement
{
	private const float FONT_SIZE = 0.6f;

	public HudEnergyMeter()
	{
		Position = new ZalsaLix.Vector2(0.0f, 0.35f);
		Animation.Relative = new ZalsaLix.Vector2(-1.0f, 0.0f);
		Animated = true;

		BarEnergyMin = 0.0f;
		BarEnergyMax = 0.0f;
		BarEnergyCurrent = 0.0f;
		BarLabel = "TEXT_HUD_ENERGY";
		BarFontSize = FONT_SIZE;
		BarBackgroundColour = new ZalsaLix.Color(1.0f, 1.0f, 0.5f, 0.2f);
		BarOutlineColour = new ZalsaLix.Color(1.0f,1.0f,1.0f, 0.4f);
		BarLevelColour = new ZalsaLix.Color(1.0f, 1.0f, 0.5f, 1.0f);
		BarLabelColour = ZalsaLix.Color.white;
	}

	public override void Update(float time)
	{
		base.Update(time);

		if (!Active)
			return;

		BarEnergyMin = 0.0f;
		BarEnergyMax = 1.0f;
		BarEnergyCurrent = App.sGame.mPlayerShip.mAttributes.energy;
	}
}
