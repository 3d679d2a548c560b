/// <summary>
/// Bar of discovered player colonies against the initial hidden player colony count, re-read from
/// the Colony statics on each Update while Active. For example, 3 discovered of 5 sets current 3
/// against maximum 5, with values shown. Before the first active Update the range is zero to zero.
/// </summary>
internal class HudDiscoverProgressMeter : HudBarElement
{
	private const float FONT_SIZE = 0.6f;

	public HudDiscoverProgressMeter()
	{
		Position = new ZalsaLix.Vector2(0.0f, 0.63f);
		Animation.Relative = new ZalsaLix.Vector2(-1.0f, 0.0f);
		Animated = true;

		BarEnergyMin = 0.0f;
		BarEnergyMax = 0.0f;
		BarEnergyCurrent = 0.0f;
		BarLabel = "TEXT_HUD_DISCOVERED";
		BarFontSize = FONT_SIZE;
		BarBackgroundColour = new ZalsaLix.Color(1.0f, 1.0f, 1.0f, 0.4f);
		BarOutlineColour = new ZalsaLix.Color(1.0f, 1.0f, 1.0f, 0.4f);
		BarLevelColour = new ZalsaLix.Color(0.25f, 0.25f, 0.75f, 0.8f);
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
		BarEnergyMax = Colony.sInitialHiddenPlayerColonyCount;
		BarEnergyCurrent = Colony.sDiscoveredPlayerColonyCount;
	}
}
