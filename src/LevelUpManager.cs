/*
 * Builds per-specialisation level-up tables from a config script. While the script loads, the
 * LevelUpPath and LevelUp keyword callbacks set the current path name and the settings root, and
 * each LevelUp under the None path adds one to the level count. InitialiseApp then fills the None
 * list level by level, derives the Energy, Strength and Speed lists from a base list, and stores
 * running totals of terraform energy in each list. GetLevelUpConfigs returns the list indexed by
 * the specialisation's enum value.
 */
using System;
using System.Collections.Generic;

using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.HighLevel.UI;

using ZalsaLix;

public class LevelUpManager
{
	public int LevelUpCount
	{
		get { return m_LevelUpCount; }
	}

	public LevelUpManager()
	{
		TTScript.AddKeywordDelegate("LevelUpPath", LevelUpPathCB);
		TTScript.AddKeywordDelegate("LevelUp", LevelUpCB);
		
		// One list per Attributes.Types value, indexed by that value cast to int.
		m_LevelUpConfigs = new List<LevelUpConfig>[System.Enum.GetValues(typeof(Attributes.Types)).Length];
		for(int i = 0; i < m_LevelUpConfigs.Length; ++i)
			m_LevelUpConfigs[i] = new List<LevelUpConfig>();

		m_CurrentPathName = System.Enum.GetName(typeof(Attributes.Types), Attributes.Types.None);
	}
	
	public void InitialiseApp(bool loadConfig = true)
	{
		if (loadConfig)
		{
			if (App.sDemoMode)
				App.sGlobalParser.Load("/Application/Settings/DemoLevelUp.cfg", false);
			else
				App.sGlobalParser.Load("/Application/Settings/LevelUp.cfg", false);
		}
		else
		{
			// Without a reload, the lists are emptied and rebuilt from whatever TTScript already
			// holds.
			for(int i = 0; i < m_LevelUpConfigs.Length; ++i)
				m_LevelUpConfigs[i].Clear();
		}
			
		TTSetting setting;
		
		{
			Attributes.Types specialisation = Attributes.Types.None;
			int specialisationIndex = (int)specialisation;
			
			TTSetting specialisedConfigs = TTScript.Get("LevelUp." + System.Enum.GetName(typeof(Attributes.Types), specialisation));
			LevelUpConfig config = new LevelUpConfig(0, specialisation);
			m_LevelUpConfigs[specialisationIndex].Add(config);
			
			specialisedConfigs.GetFast("0", out setting);
			TTScript.ReadSettings(config, setting);

			// Each level starts as a copy of the level below and then applies its own entry if one
			// exists. A value set at level 1 therefore carries through every later level until
			// another entry changes it.
			for(int i = 1; i < m_LevelUpCount; ++i)
			{
				config = m_LevelUpConfigs[specialisationIndex][i-1].CloneConfiguration();
				config.m_ID = i;
				
				m_LevelUpConfigs[specialisationIndex].Add(config);
				
				if (specialisedConfigs.GetFast(i.ToString(), out setting))
					TTScript.ReadSettings(config, setting);
			}
		}		
		
		ReadSpecialisation(Attributes.Types.Energy);
		ReadSpecialisation(Attributes.Types.Strength);
		ReadSpecialisation(Attributes.Types.Speed);

		int specialisationCount = System.Enum.GetValues(typeof(Attributes.Types)).Length;
		// Stores a running sum per level: TerraformEnergy values of 10, 20 and 30 give
		// accumulative totals of 10, 30 and 60. Each list must hold at least m_LevelUpCount
		// entries for this loop to index it.
		for(int specialistion = 0; specialistion < specialisationCount; ++specialistion)
		{
			float accumulatedEnergy = 0.0f;
			for(int level = 0; level < m_LevelUpCount; ++level)
			{
				accumulatedEnergy += m_LevelUpConfigs[specialistion][level].TerraformEnergy;
				m_LevelUpConfigs[specialistion][level].m_AccumulativeEnergy = accumulatedEnergy;
			}
		}
	}
	public void ReadSpecialisation(Attributes.Types specialisation)
	{
		TTSetting setting;
		
		int specialisationIndex = 3;
		int newSpecialisationIndex = (int)specialisation;
		
		TTSetting specialisedConfigs = TTScript.Get("LevelUp." + System.Enum.GetName(typeof(Attributes.Types), specialisation));

		// The base list is the one at index 3. Level 0 copies base level 0 and then applies the
		// specialisation's "0" entry if present.
		LevelUpConfig config = m_LevelUpConfigs[specialisationIndex][0].CloneConfiguration();
		config.m_Specialisation = specialisation;
		m_LevelUpConfigs[newSpecialisationIndex].Add(config);
		
		if (specialisedConfigs.GetFast("0", out setting))
			TTScript.ReadSettings(config, setting);
		
		for(int i = 1; i < m_LevelUpCount; ++i)
		{
			config = m_LevelUpConfigs[specialisationIndex][i].CloneConfiguration();
			config.m_Specialisation = specialisation;
			
			m_LevelUpConfigs[newSpecialisationIndex].Add(config);
			
			// Each later level copies the base level and reapplies the specialisation's entries 1
			// to i in order, so overrides build up. With entries "1" and "3", level 2 gets base
			// level 2 plus entry 1, and level 3 gets base level 3 plus entries 1 and 3. Entry "0"
			// affects only level 0.
			for(int j = 1; j <= i; ++j)
			{
				if (specialisedConfigs.GetFast(j.ToString(), out setting))
					TTScript.ReadSettings(config, setting);
			}
		}		
	}

	public List<LevelUpConfig> GetLevelUpConfigs(Attributes.Types specialisation)
	{
		return m_LevelUpConfigs[(int)specialisation];
	}
	
	private void LevelUpPathCB(string [] parameters)
	{
		m_CurrentPathName = parameters[0];		
	}

	private void LevelUpCB(string [] parameters)
	{
		// Only levels under the None path are counted, so m_LevelUpCount equals the number of None
		// levels, and every other path is read up to that count.
		if (m_CurrentPathName == "None")
			++m_LevelUpCount;
		
		// Settings that follow in the script are read under LevelUp.<path>.<level>, for example
		// LevelUp.None.2.
		TTScript.SetRoot("LevelUp." + m_CurrentPathName + "." + parameters[0]);
	}
	
	private string 				m_CurrentPathName;
	private int					m_LevelUpCount;
	private List<LevelUpConfig>[] m_LevelUpConfigs;	
}
