/*
 * Bar of the player's banked energy against the accumulative-energy thresholds of the level-up
 * configs for the current specialisation. LevelUpIndex picks the current config.
 */
using System.Collections.Generic;

internal class HudTerraformMeter : HudBarElement
{
	private const float FONT_SIZE = 0.6f;

	public HudTerraformMeter()
	{
		Position = new ZalsaLix.Vector2(0.0f, 0.58f);
		Animation.Relative = new ZalsaLix.Vector2(-1.0f, 0.0f);
		Animated = true;

		BarEnergyMin = 0.0f;
		BarEnergyMax = 0.0f;
		BarEnergyCurrent = 0.0f;
		BarLabel = "TEXT_HUD_TRANSFORM";
		BarFontSize = FONT_SIZE;
		BarBackgroundColour = new ZalsaLix.Color(1.0f,1.0f,1.0f, 0.4f);
		BarOutlineColour = new ZalsaLix.Color(1.0f,1.0f,1.0f, 0.4f);
		BarLevelColour = new ZalsaLix.Color(0.25f, 1.0f, 0.25f, 0.8f);
		BarLabelColour = ZalsaLix.Color.white;
	}

	public override void Update(float time)
	{
		base.Update(time);

		if (!Active)
			return;

		List<LevelUpConfig> configs = App.sLevelUpManager.GetLevelUpConfigs(App.sPlayerState.AttributeSpecialisation);
		// List indexing throws if LevelUpIndex falls outside the configs for this specialisation.
		LevelUpConfig config = configs[App.sPlayerState.LevelUpIndex];

		BarEnergyMin = 0.0f;
		BarEnergyMax = 0.0f;

		if (App.sPlayerState.LevelUpIndex > 0)
		{
			BarEnergyMin = configs[App.sPlayerState.LevelUpIndex].m_AccumulativeEnergy;
			BarEnergyMax = configs[App.sPlayerState.LevelUpIndex].m_AccumulativeEnergy;
		}

		// The maximum comes from the next config whenever sLevelUpManager.LevelUpCount shows a
		// next level exists. For example, at index 1 with thresholds 0, 100 and 250, the minimum
		// is 100 and the maximum is 250.
		if (App.sPlayerState.LevelUpIndex < App.sLevelUpManager.LevelUpCount-1)
		{
			BarEnergyMax = configs[App.sPlayerState.LevelUpIndex+1].m_AccumulativeEnergy;
		}

		BarEnergyCurrent = App.sPlayerState.BankedEnergy;
	}
}
