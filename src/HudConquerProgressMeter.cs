/// <summary>
/// Bar of conquered colonies against the initial enemy colony count, re-read from the Colony
/// statics on each Update while Active. For example, 2 conquered of 8 sets current 2 against
/// maximum 8, with values shown. Before the first active Update the range is zero to zero.
/// </summary>
class HudConquerProgressMeter : HudBarElement
{
	private const float FONT_SIZE = 0.6f;

	public HudConquerProgressMeter()
	{
		Position = new ZalsaLix.Vector2(0.0f, 0.68f);
		Animation.Relative = new ZalsaLix.Vector2(-1.0f, 0.0f);
		Animated = true;

		BarEnergyMin = 0.0f;
		BarEnergyMax = 0.0f;
		BarEnergyCurrent = 0.0f;
		BarLabel = "TEXT_HUD_CONQUERED";
		BarFontSize = FONT_SIZE;
		BarBackgroundColour = new ZalsaLix.Color(1.0f, 1.0f, 1.0f, 0.4f);
		BarOutlineColour = new ZalsaLix.Color(1.0f, 1.0f, 1.0f, 0.4f);
		BarLevelColour = new ZalsaLix.Color(0.75f, 0.75f, 0.25f, 0.8f);
		BarLabelColour = ZalsaLix.Color.white;

		ShowValues = true;
		ValueFontSize = 0.7f;
	}

	public override void Update(float time)
	{
		base.Update(time);

		if (!Active)
			return;

		BarEnergyMin = 0.0f;
		BarEnergyMax = Colony.sInitialEnemyColonyCount;
		BarEnergyCurrent = Colony.sConqueredColonyCount;
	}
}
