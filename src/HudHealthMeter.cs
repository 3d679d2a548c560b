/// <summary>
/// Bar of the player ship's health from 0 to mHealthMax, refreshed on each Update while Active.
/// </summary>
internal class HudHealthMeter : HudBarElement
{
	private const float FONT_SIZE = 0.6f;

	public HudHealthMeter()
	{
		Position = new ZalsaLix.Vector2(0.0f, 0.3f);
		Animation.Relative = new ZalsaLix.Vector2(-1.0f, 0.0f);
		Animated = true;

		BarEnergyMin = 0.0f;
		BarEnergyMax = 0.0f;
		BarEnergyCurrent = 0.0f;
		BarLabel = "TEXT_HUD_HEALTH";
		BarFontSize = FONT_SIZE;
		BarBackgroundColour = new ZalsaLix.Color(1.0f, 0.0f, 0.0f, 0.2f);
		BarOutlineColour = new ZalsaLix.Color(1.0f,1.0f,1.0f, 0.4f);
		BarLevelColour = new ZalsaLix.Color(1.0f, 0.0f, 0.0f, 1.0f);
		BarLabelColour = ZalsaLix.Color.white;
	}

	public override void Update(float time)
	{
		base.Update(time);

		if (!Active)
			return;

		BarEnergyMin = 0.0f;
		BarEnergyMax = App.sGame.mPlayerShip.mHealthMax;
		BarEnergyCurrent = App.sGame.mPlayerShip.Health;
	}
}
