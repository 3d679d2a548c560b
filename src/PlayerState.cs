/*
 * Holds the player's persistent game progress and settings and mirrors much of it into TTScript
 * "Global.Player.*" values. It also saves and loads that progress and the preferences to files.
 * Artifacts are tracked twice: as name lists, which survive CleanUpLevel and are written to the
 * profile, and as resolved Artifact lists, which InitialisePostPopulate rebuilds from the names.
 * Energy moves from collected to banking through GetEnergy and from banking to banked through
 * BankEnergy, and banked energy is what drives level-ups. Saving first stores everything in a
 * "Progress" script setting, then exports it to a ".new" file with a length header and checksum,
 * and then swaps that file in. Loading parses the file back into the script and unpacks it with
 * RecallProfile.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using Sce.PlayStation.Core.Environment;
using ZalsaLix;
using Tuna;

/// <summary>
/// The name lists must be filled, for example by LoadProgress or GiveArtifact, before
/// InitialisePostPopulate resolves them into Artifact objects through App.sArtifactManager.
/// </summary>
public class PlayerState {

	public const string			PROFILE_FILENAME			= "/Documents/Profile.cfg";
	public const string			PROFILE_NEW_FILENAME		= "/Documents/Profile.new";
	public const string			PREFERENCES_FILENAME		= "/Documents/Preferences.cfg";
	public const string			PREFERENCES_NEW_FILENAME	= "/Documents/Preferences.new";
	public const int			MAX_ARTIFACT_SLOTS			= 5;

	/// <summary>
	/// Saved in the profile by name and parsed back case-insensitively, so renaming a member breaks
	/// existing saves.
	/// </summary>
	public enum GameStates {
		SelectAnyPath,
		SelectNextPath,
		LockedPathEnergy,
		LockedPathStrength,
		LockedPathSpeed,
		Ending,
	};

	/// <summary>
	/// Bit flags OR'd together as paths finish; the profile stores the combined value as an int, so
	/// Energy|Speed is saved as 5.
	/// </summary>
	[Flags]
	public enum CompletedPaths {
		None		= 0x00000000,
		Energy		= 0x00000001,
		Strength	= 0x00000002,
		Speed		= 0x00000004,
	};

	/// <summary>
	/// The numeric values line up so that All (3) equals Seedlings (1) plus Trees (2), but NewLevel
	/// handles each value with its own case rather than by bit tests.
	/// </summary>
	public enum AttackModes {
		None		= 0,
		Seedlings	= 1,
		Trees		= 2,
		All			= 3,
	};

	/// <summary>
	/// Registers one loadout observer and five slot-activation observers with the state manager,
	/// and three script keywords, so this instance reacts to state changes without being polled.
	/// </summary>
	public PlayerState() {
		mCollectedArtifactNames = new List<string>(32);
		mEquippedArtifactNames = new List<string>(32);
		mCapturedArtifactNames = new List<string>(32);
		m_CollectedArtifacts = new List<Artifact>(32);
		m_EquippedArtifacts = new List<Artifact>(32);
		m_CapturedArtifacts = new List<Artifact>(32);
		m_CollectedDataCans = new List<string>(64);

		m_GameState = GameStates.SelectAnyPath;
		m_CompletedPaths = CompletedPaths.None;
		m_ReturnToHub = false;
		m_GameOver = false;

		m_DifficultyMode = DifficultyModes.Normal;
		m_AttackMode = AttackModes.All;

		m_UnlockedLevels = new List<string>(50);
		m_LevelLastVortex = new Dictionary<string, string>(50);

		// The default Touch mode resolves to the Mouse control system, and UpdateControlMode
		// publishes that to the script.
		m_ControlMode = ControlModes.Touch;
		UpdateControlMode();

		App.sStateManager.AddObserver(StateManager.StateID.PlayerArtifactLoadout, new Delegate_StateValueObserver(ArtifactLoadout));
		App.sStateManager.AddObserver(StateManager.StateID.PlayerArtifact1, new Delegate_StateValueObserver(ArtifactActivate1Listener));
		App.sStateManager.AddObserver(StateManager.StateID.PlayerArtifact2, new Delegate_StateValueObserver(ArtifactActivate2Listener));
		App.sStateManager.AddObserver(StateManager.StateID.PlayerArtifact3, new Delegate_StateValueObserver(ArtifactActivate3Listener));
		App.sStateManager.AddObserver(StateManager.StateID.PlayerArtifact4, new Delegate_StateValueObserver(ArtifactActivate4Listener));
		App.sStateManager.AddObserver(StateManager.StateID.PlayerArtifact5, new Delegate_StateValueObserver(ArtifactActivate5Listener));

		TTScript.AddKeywordDelegate("SetPlayerLevel", SetPlayerLevelCB);
		TTScript.AddKeywordDelegate("RebuildPlayer", RebuildPlayerCB);
		TTScript.AddKeywordDelegate("PlayerDebugLevelUp", PlayerDebugLevelUpCB);
	}

	/// <summary>
	/// The order matters: the mixer defaults are read first, LoadPreferences may then overwrite
	/// both volumes from the saved file, and only after that are the final values pushed to the
	/// sound manager.
	/// </summary>
	public void InitialiseApp() {
		TTSetting setting;
		TTSetting sound = TTScript.Get("MixerVolume");
		if (sound.GetFast("SoundEffects", out setting) == true) {
			m_MasterVolume = setting.Real;
		}
		if (sound.GetFast("Music", out setting) == true) {
			m_MusicMasterVolume = setting.Real;
		}

		LoadPreferences();

		App.sSoundManager.MasterVolume = m_MasterVolume;
		App.sSoundManager.MusicMasterVolume = m_MusicMasterVolume;
		if (sound.GetFast("InternalSound", out setting) == true) {
			App.sSoundManager.InternalSoundVolume = setting.Real;
		}
		if (sound.GetFast("InternalMusic", out setting) == true) {
			App.sSoundManager.InternalMusicVolume = setting.Real;
		}
	}

	/// <summary>
	/// Turns saved names into Artifact objects and drops any name the artifact manager no longer
	/// knows; iterating a ToArray copy is what allows removing from the same list inside the loop.
	/// </summary>
	public void InitialisePostPopulate() {
		ReadDifficulty();

		Artifact artifact;
		foreach (string artifactName in mCollectedArtifactNames.ToArray()) {
			App.sArtifactManager.GetArtifact(artifactName, out artifact);
			if (artifact != null) {
				m_CollectedArtifacts.Add(artifact);
				// Collected artifacts are also Reset here, which the equipped and captured passes
				// below do not do.
				artifact.Collect(false);
				artifact.Reset();
			} else {
				mCollectedArtifactNames.Remove(artifactName);
			}
		}

		foreach (string artifactName in mEquippedArtifactNames.ToArray()) {
			App.sArtifactManager.GetArtifact(artifactName, out artifact);
			if (artifact != null) {
				m_EquippedArtifacts.Add(artifact);
				artifact.Equip(false);
			} else {
				mEquippedArtifactNames.Remove(artifactName);
			}
		}

		foreach (string artifactName in mCapturedArtifactNames.ToArray()) {
			App.sArtifactManager.GetArtifact(artifactName, out artifact);
			if (artifact != null) {
				m_CapturedArtifacts.Add(artifact);
				artifact.Capture(false);
			} else {
				mCapturedArtifactNames.Remove(artifactName);
			}
		}

		// Runs the per-level setup so the attack flags and artifact slot availability match the
		// restored state before PlayerArtifactsEquipped is raised.
		App.sPlayerState.NewLevel();
		App.sStateManager.Set(StateManager.StateID.PlayerArtifactsEquipped, true);
	}

	/// <summary>
	/// Only the resolved Artifact lists are cleared; the name lists stay, so progress survives and
	/// can be resolved again by InitialisePostPopulate.
	/// </summary>
	public void CleanUpLevel() {
		m_CollectedArtifacts.Clear();
		m_EquippedArtifacts.Clear();
		m_CapturedArtifacts.Clear();
	}

	/// <summary>
	/// Resets every progress field to a fresh-game state and republishes the script globals;
	/// difficulty is kept, because it comes from preferences.
	/// </summary>
	public void NewGame() {
		m_GameState = GameStates.SelectAnyPath;
		m_CompletedPaths = CompletedPaths.None;
		m_ReturnToHub = false;
		m_GameOver = false;
		UpdateCompletedPaths();
		TTScript.Set("Global.Player.DifficultyMode", Enum.GetName(typeof(DifficultyModes), m_DifficultyMode));

		// ATTACK
		m_AttackMode = AttackModes.All;
		App.sStateManager.Set(StateManager.StateID.PlayerFireControl, true);
		App.sStateManager.Set(StateManager.StateID.PlayerTargetTrees, true);
		App.sStateManager.Set(StateManager.StateID.PlayerTargetEnemies, true);

		// ENERGY
		m_CollectedEnergy = 0.0f;
		m_BankingEnergy = 0.0f;
		m_BankedEnergy = 0.0f;
		m_LevelUpIndex = 0;

		TTScript.Set("Global.Player.CollectedEnergy", m_CollectedEnergy);
		TTScript.Set("Global.Player.BankedEnergy", m_BankedEnergy);
		TTScript.Set("Global.Player.LevelUp", m_LevelUpIndex);

		// HUD
		TTScript.Set("Global.Player.ShowHudStatistics", true);
		TTScript.Set("Global.Player.ShowHudFilters", true);

		TTScript.Set("Global.Player.ControlSystem", Enum.GetName(typeof(ControlSystems), m_ControlSystem));

		// SPECIALISATION
		AttributeSpecialisation = Attributes.Types.None;

		// ARTIFACTS
		for (int i = 0; i < MAX_ARTIFACT_SLOTS; ++i) {
			m_ArtifactsEquipped[i] = "";
		}

		mCollectedArtifactNames.Clear();
		mEquippedArtifactNames.Clear();
		mCapturedArtifactNames.Clear();
		m_CollectedArtifacts.Clear();
		m_EquippedArtifacts.Clear();
		m_CapturedArtifacts.Clear();

		// CANS
		m_CollectedDataCans.Clear();

		// BINS
		m_TutorialsBin.Clear();
		m_StoryBin.Clear();
		m_LogBin.Clear();

		// LEVEL UNLOCK
		m_UnlockedLevels.Clear();
		m_LevelLastVortex.Clear();
		// The only level unlocked at the start is the script's entry point, and it also becomes
		// the continue target with no vortex.
		TTSetting setting = TTScript.Get("LevelHint.EntryPoint");
		UnlockLevel(setting.String);
		m_ContinueLevelName = setting.String;
		m_ContinueLevelVortexName = "";
	}

	/// <summary>
	/// Clears the per-level log bin and any banking energy, reapplies the level-up config to the
	/// ship, and then turns the stored AttackMode into three state flags.
	/// </summary>
	public void NewLevel() {
		m_LogBin.Clear();
		m_BankingEnergy = 0.0f;
		SetPlayerLevelUp();

		// ATTACK
		switch (m_AttackMode) {
		case AttackModes.All:
			{
				App.sStateManager.Set(StateManager.StateID.PlayerFireControl, true);
				App.sStateManager.Set(StateManager.StateID.PlayerTargetTrees, true);
				App.sStateManager.Set(StateManager.StateID.PlayerTargetEnemies, true);
			}
			break;

		case AttackModes.Seedlings:
			{
				App.sStateManager.Set(StateManager.StateID.PlayerFireControl, true);
				App.sStateManager.Set(StateManager.StateID.PlayerTargetTrees, false);
				App.sStateManager.Set(StateManager.StateID.PlayerTargetEnemies, true);
			}
			break;

		case AttackModes.Trees:
			{
				App.sStateManager.Set(StateManager.StateID.PlayerFireControl, true);
				App.sStateManager.Set(StateManager.StateID.PlayerTargetTrees, true);
				App.sStateManager.Set(StateManager.StateID.PlayerTargetEnemies, false);
			}
			break;

		case AttackModes.None:
			{
				App.sStateManager.Set(StateManager.StateID.PlayerFireControl, false);
				App.sStateManager.Set(StateManager.StateID.PlayerTargetTrees, false);
				App.sStateManager.Set(StateManager.StateID.PlayerTargetEnemies, false);
			}
			break;
		}

		for (int i = 0; i < MAX_ARTIFACT_SLOTS; ++i) {
			// Slot i maps to PlayerArtifact1Available + i (whether the slot is filled); setting the
			// activation flag PlayerArtifact1 + i would fire the equipped artifact.
			App.sStateManager.Set((StateManager.StateID)((int)StateManager.StateID.PlayerArtifact1Available + i), GetArtifactSlot(i) != "");
		}
		// Raised last, so observers see the attack and slot flags already set for the new level.
		App.sStateManager.Set(StateManager.StateID.PlayerEnterLevel, true);
	}

	/// <summary>
	/// Reapplies the level-up config to the ship and resets each collected artifact; equipped and
	/// captured lists are left as they are.
	/// </summary>
	public void Respawn() {
		SetPlayerLevelUp();

		foreach (Artifact artifact in m_CollectedArtifacts) {
			artifact.Reset();
		}
	}

	/// <summary>
	/// Only equipped artifacts are ticked; collected but unequipped ones receive no updates.
	/// </summary>
	public void Update(float time) {
		foreach (Artifact artifact in m_EquippedArtifacts) {
			artifact.Update(time);
		}
	}

	/// <summary>
	/// Looks up a block named after the difficulty, such as "Difficulty.Normal". If the block is
	/// missing, the four multipliers keep their previous values, which start at 0.
	/// </summary>
	public void ReadDifficulty() {
		TTSetting setting;
		TTScript.GetIfExists("Difficulty." + Enum.GetName(typeof(DifficultyModes), m_DifficultyMode), out setting);
		if (setting != null) {
			m_AttackDamageMultiplier = setting.Get("AttackDamageMultiplier").Real;
			m_ReceiveDamageMultiplier = setting.Get("ReceiveDamageMultiplier").Real;
			m_DeadEnergyDropMultiplier = setting.Get("DeadEnergyDropMultiplier").Real;
			m_ColonyHealthRegenLimit = setting.Get("ColonyHealthRegenLimit").Real;
		}
	}

	/// <summary>
	/// Adds to the unbanked pool and updates the HUD value; the pool has no upper bound.
	/// </summary>
	public void CollectEnergy(float value) {
		m_CollectedEnergy += value;
		TTScript.Set("Global.Player.CollectedEnergy", m_CollectedEnergy);
		App.sSoundManager.Play("TerraformEnergyCollect");
	}

	public void SetEnergy(float value, bool update_hud = true) {
		m_CollectedEnergy = value;
		TTScript.Set("Global.Player.CollectedEnergy", m_CollectedEnergy);
	}

	/// <summary>
	/// Moves value out of the banking pool, which is clamped at zero, and into the banked total.
	/// Crossing the next threshold raises m_LevelUpIndex by one. At most one level is gained per
	/// call, even if value passes several thresholds at once.
	/// </summary>
	public void BankEnergy(float value) {
		m_BankingEnergy -= value;
		if (m_BankingEnergy < 0.0f) {
			m_BankingEnergy = 0.0f;
		}
		m_BankedEnergy += value;

		TTScript.Set("Global.Player.BankedEnergy", m_BankedEnergy);
		// PlayerTerraformBanked is raised only while levels remain.
		if (IsLevelMax == false) {
			App.sStateManager.Set(StateManager.StateID.PlayerTerraformBanked, true);
		}

		App.sSoundManager.Play("TerraformEnergyBank");

		// While debug level-up is on, banking skips both the level-up check and the clamp at max
		// level.
		if (m_PlayerDebugLevelUp == false) {
			if (IsLevelMax == false) {
				List<LevelUpConfig> levelUpConfigs = App.sLevelUpManager.GetLevelUpConfigs(AttributeSpecialisation);
				// Safe to index +1 here because IsLevelMax being false means m_LevelUpIndex is at
				// most LevelUpCount - 2.
				LevelUpConfig next = levelUpConfigs[m_LevelUpIndex + 1];
				if (m_BankedEnergy >= next.m_AccumulativeEnergy) {
					++m_LevelUpIndex;

					TTScript.Set("Global.Player.LevelUp", m_LevelUpIndex);
					App.sStateManager.Set(StateManager.StateID.PlayerLevelUp, true);

					// With no specialisation the ship is not reinitialised here; a later NewLevel
					// or Respawn applies the new config through SetPlayerLevelUp.
					if (AttributeSpecialisation != Attributes.Types.None) {
						SetPlayerLevelUp();
					}

					// Particle fx
					if (App.sGame.mPlayerShip.IsOnScreen(false)) {
						// Bursts 31 spot particles from the ship. Each has a random angle across a
						// full circle, a speed of 6 plus Randf(6.0f), and a colour picked from the
						// team's particle palette.
						int count = 31;
						for (int i = 0; i < count; ++i) {
							float angle = App.sRandom.Range(0.0f, 6.2831855f);
							float magnitude = 6.0f + App.sRandom.Randf(6.0f);
							Vector2 velocity = new Vector2(TTMathf.Sin(angle), -TTMathf.Cos(angle)) * magnitude;

							int colourIndex = (int)Team.ParticleColours[App.sRandom.Rand(Team.ParticleColours.Length)];
							Color colour = App.sGame.mPlayerShip.mTeamColours[colourIndex];
							App.sParticleManager.AddParticle(Particle.ParticleType.Spot, App.sGame.mPlayerShip.mPosition, velocity, colour, colour);
						}
					}
				}
			} else {
				// At max level the banked total is pinned to the last config's cumulative energy,
				// so extra banking cannot grow it.
				LevelUpConfig maxLevel = LevelUpConfig;
				m_BankedEnergy = maxLevel.m_AccumulativeEnergy;
				TTScript.Set("Global.Player.BankedEnergy", m_BankedEnergy);
			}
		}
	}

	/// <summary>
	/// Takes up to value from the collected pool and moves it into banking. For example, with 30
	/// collected and a request of 50 it returns 30, leaves collected at 0 and adds 30 to banking.
	/// </summary>
	public float GetEnergy(float value) {
		float energy = TTMathf.Min(m_CollectedEnergy, value);
		m_CollectedEnergy -= energy;
		TTScript.Set("Global.Player.CollectedEnergy", m_CollectedEnergy);
		m_BankingEnergy += energy;
		return energy;
	}

	/// <summary>
	/// Jumps straight to a level and sets banked energy to exactly that level's cumulative
	/// threshold. The index is not range-checked against the config list.
	/// </summary>
	public void SetLevelUp(int index) {
		m_LevelUpIndex = index;
		TTScript.Set("Global.Player.LevelUp", m_LevelUpIndex);

		List<LevelUpConfig> levelUpConfigs = App.sLevelUpManager.GetLevelUpConfigs(AttributeSpecialisation);
		m_BankedEnergy = levelUpConfigs[m_LevelUpIndex].m_AccumulativeEnergy;

		TTScript.Set("Global.Player.BankedEnergy", m_BankedEnergy);
	}

	/// <summary>
	/// Clamps the level to the last config. For example, with LevelUpCount 10 a request for level
	/// 15 becomes 9. The specialisation is then set before the ship is reinitialised with the
	/// resulting config.
	/// </summary>
	public void SetPlayerLevelUp(Attributes.Types specialisation, int level) {
		m_LevelUpIndex = TTMathf.Min(App.sLevelUpManager.LevelUpCount - 1, level);

		TTScript.Set("Global.Player.LevelUp", m_LevelUpIndex);

		AttributeSpecialisation = specialisation;
		SetPlayerLevelUp();
	}

	/// <summary>
	/// Reinitialises the ship from the current config, then cycles each active artifact through
	/// Deactivate and Activate. Iterating a copy keeps the loop valid even if those calls change
	/// mActiveArtifacts.
	/// </summary>
	public void SetPlayerLevelUp() {
		App.sGame.mPlayerShip.InitialiseLevelUp(LevelUpConfig);

		Artifact[] artifacts = App.sArtifactManager.mActiveArtifacts.ToArray();
		for (int i = 0; i < artifacts.Length; ++i) {
			artifacts[i].Deactivate();
			artifacts[i].Activate();
		}
	}

	public float MasterVolume {
		get {
			return m_MasterVolume;
		}

		set {
			m_MasterVolume = value;
		}
	}

	public float MusicMasterVolume {
		get {
			return m_MusicMasterVolume;
		}

		set {
			m_MusicMasterVolume = value;
		}
	}

	/// <summary>
	/// Slot count comes from the current level-up config and can be lower than MAX_ARTIFACT_SLOTS,
	/// which only sizes the storage array.
	/// </summary>
	public int MaxArtifactSlots {
		get {
			return LevelUpConfig.ArtifactSlots;
		}
	}

	public float CollectedEnergy {
		get {
			return m_CollectedEnergy;
		}
	}

	public float BankingEnergy {
		get {
			return m_BankingEnergy;
		}
	}

	public float BankedEnergy {
		get {
			return m_BankedEnergy;
		}
	}

	public int LevelUpIndex {
		get {
			return m_LevelUpIndex;
		}
	}

	/// <summary>
	/// True once the index reaches the last config, so BankEnergy never reads past the end of the
	/// list.
	/// </summary>
	public bool IsLevelMax {
		get {
			return m_LevelUpIndex >= App.sLevelUpManager.LevelUpCount - 1;
		}
	}

	public string LevelUpString {
		get {
			return LevelUpConfig.Name;
		}
	}

	/// <summary>
	/// Selects the config list for the effective specialisation, which is always None at level 0,
	/// and indexes it by m_LevelUpIndex.
	/// </summary>
	public LevelUpConfig LevelUpConfig {
		get {
			List<LevelUpConfig> maxLevels = App.sLevelUpManager.GetLevelUpConfigs(AttributeSpecialisation);
			return maxLevels[m_LevelUpIndex];
		}
	}

	/// <summary>
	/// At level 0 the getter reports None whatever is stored. The setter still stores the value and
	/// publishes it, so it takes effect from level 1.
	/// </summary>
	public Attributes.Types AttributeSpecialisation {
		get {
			if (m_LevelUpIndex == 0) {
				return Attributes.Types.None;
			}
			return m_AttributeSpecialisation;
		}

		set {
			m_AttributeSpecialisation = value;
			TTScript.Set("Global.Player.Specialisation", Enum.GetName(typeof(Attributes.Types), m_AttributeSpecialisation));
		}
	}

	public GameStates GameState {
		get {
			return m_GameState;
		}

		set {
			m_GameState = value;
		}
	}

	public bool ReturnToHub {
		get {
			return m_ReturnToHub;
		}

		set {
			m_ReturnToHub = value;
		}
	}

	public bool GameOver {
		get {
			return m_GameOver;
		}

		set {
			m_GameOver = value;
		}
	}

	/// <summary>
	/// Changing difficulty publishes it and reloads the multipliers at once.
	/// </summary>
	public DifficultyModes DifficultyMode {
		get {
			return m_DifficultyMode;
		}

		set {
			m_DifficultyMode = value;
			TTScript.Set("Global.Player.DifficultyMode", Enum.GetName(typeof(DifficultyModes), m_DifficultyMode));
			ReadDifficulty();
		}
	}

	public AttackModes AttackMode {
		get {
			return m_AttackMode;
		}

		set {
			m_AttackMode = value;
		}
	}

	public float AttackDamageMultiplier {
		get {
			return m_AttackDamageMultiplier;
		}
	}

	public float ReceiveDamageMultiplier {
		get {
			return m_ReceiveDamageMultiplier;
		}
	}

	public float DeadEnergyDropMultiplier {
		get {
			return m_DeadEnergyDropMultiplier;
		}
	}

	public float ColonyHealthRegenLimit {
		get {
			return m_ColonyHealthRegenLimit;
		}
	}

	public ZalsaLix.Vector2 RespawnPosition {
		get {
			return m_RespawnPosition;
		}

		set {
			m_RespawnPosition = value;
		}
	}

	/// <summary>
	/// These return the live lists, so callers that add to them bypass the duplicate checks in the
	/// Add*Bin methods.
	/// </summary>
	public List<string> DataCannisters {
		get {
			return m_CollectedDataCans;
		}
	}

	public List<string> TutorialsBin {
		get {
			return m_TutorialsBin;
		}
	}

	public List<string> StoryBin {
		get {
			return m_StoryBin;
		}
	}

	public List<string> LogBin {
		get {
			return m_LogBin;
		}
	}

	public string ContinueLevelName {
		get {
			return m_ContinueLevelName;
		}
	}

	public string ContinueLevelVortexName {
		get {
			return m_ContinueLevelVortexName;
		}
	}

	public ControlSystems ControlSystem {
		get {
			return m_ControlSystem;
		}
	}

	public ControlModes ControlMode {
		get {
			return m_ControlMode;
		}

		set {
			m_ControlMode = value;
		}
	}

	public float VirtualPadSize {
		get {
			return m_VirtualPadSize;
		}

		set {
			m_VirtualPadSize = value;
		}
	}

	public float VirtualPadDeadZone {
		get {
			return m_VirtualPadDeadZone;
		}

		set {
			m_VirtualPadDeadZone = value;
		}
	}

	public float VirtualPadThrustLookAheadLength {
		get {
			return m_VirtualPadThrustLookAheadLength;
		}

		set {
			m_VirtualPadThrustLookAheadLength = value;
		}
	}

	public void SetEnergyPathComplete() {
		m_CompletedPaths |= CompletedPaths.Energy;
		UpdateCompletedPaths();
	}

	public void SetStrengthPathComplete() {
		m_CompletedPaths |= CompletedPaths.Strength;
		UpdateCompletedPaths();
	}

	public void SetSpeedPathComplete() {
		m_CompletedPaths |= CompletedPaths.Speed;
		UpdateCompletedPaths();
	}

	public bool IsEnergyPathComplete() {
		return ((m_CompletedPaths & CompletedPaths.Energy) != CompletedPaths.None);
	}

	public bool IsStrengthPathComplete() {
		return ((m_CompletedPaths & CompletedPaths.Strength) != CompletedPaths.None);
	}

	public bool IsSpeedPathComplete() {
		return ((m_CompletedPaths & CompletedPaths.Speed) != CompletedPaths.None);
	}

	/// <summary>
	/// Attribute types other than the three paths, such as None, report false.
	/// </summary>
	public bool IsPathComplete(Attributes.Types path) {
		switch (path) {
		case Attributes.Types.Energy:
			return ((m_CompletedPaths & CompletedPaths.Energy) != CompletedPaths.None);

		case Attributes.Types.Strength:
			return ((m_CompletedPaths & CompletedPaths.Strength) != CompletedPaths.None);

		case Attributes.Types.Speed:
			return ((m_CompletedPaths & CompletedPaths.Speed) != CompletedPaths.None);
		}

		return false;
	}

	/// <summary>
	/// Requires exactly the three path bits and no others.
	/// </summary>
	public bool IsGameComplete() {
		return (m_CompletedPaths == (CompletedPaths.Energy | CompletedPaths.Strength | CompletedPaths.Speed));
	}

	public void SetComplete(CompletedPaths value) {
		m_CompletedPaths |= value;
		UpdateCompletedPaths();
	}

	public bool IsReturnToHub() {
		return m_ReturnToHub;
	}

	/// <summary>
	/// A linear scan with exact, case-sensitive string comparison.
	/// </summary>
	public bool IsLevelUnlocked(string levelname) {
		for (int i = 0; i < m_UnlockedLevels.Count; ++i) {
			if (levelname == m_UnlockedLevels[i]) {
				return true;
			}
		}
		return false;
	}

	public void UnlockLevel(string levelname) {
		if (App.sPlayerState.IsLevelUnlocked(levelname) == false) {
			m_UnlockedLevels.Add(levelname);
		}
	}

	/// <summary>
	/// Inserts the vortex or overwrites it, keeping one entry per level.
	/// </summary>
	public void SetLevelLastVortex(string levelname, string vortexname) {
		if (m_LevelLastVortex.ContainsKey(levelname) == true) {
			m_LevelLastVortex[levelname] = vortexname;
		} else {
			m_LevelLastVortex.Add(levelname, vortexname);
		}
	}

	/// <summary>
	/// Returns null for a level that has never been recorded, which is different from a stored ""
	/// vortex.
	/// </summary>
	public string GetLevelLastVortex(string levelname) {
		if (m_LevelLastVortex.ContainsKey(levelname) == true) {
			return m_LevelLastVortex[levelname];
		}
		return null;
	}

	public void SetContinue(string levelname, string vortexname) {
		m_ContinueLevelName = levelname;
		m_ContinueLevelVortexName = vortexname;
	}

	/// <summary>
	/// Returns whether the text was new; duplicates anywhere in the bin are rejected.
	/// </summary>
	public bool AddTutorialBin(string text) {
		if (m_TutorialsBin.Contains(text) == false) {
			m_TutorialsBin.Add(text);
			return true;
		}
		return false;
	}

	public bool AddStoryBin(string text) {
		if (m_StoryBin.Contains(text) == false) {
			m_StoryBin.Add(text);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Only a repeat of the most recent entry is rejected. For example, "A","A" keeps one "A", but
	/// "A","B","A" keeps all three.
	/// </summary>
	public bool AddLogBin(string text) {
		if (m_LogBin.Count == 0 || m_LogBin[m_LogBin.Count - 1] != text) {
			m_LogBin.Add(text);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Empties all five slots, unequips each resolvable artifact, and clears the name list only
	/// after the loop, so the list is not changed while it is being iterated.
	/// </summary>
	public void ArtifactUnequipAll() {
		for (int i = 0; i < MAX_ARTIFACT_SLOTS; ++i) {
			SetArtifactSlot(i, "");
		}

		Artifact artifact;
		foreach (string artifactName in mEquippedArtifactNames) {
			App.sArtifactManager.GetArtifact(artifactName, out artifact);
			if (artifact != null) {
				m_EquippedArtifacts.Remove(artifact);
				artifact.Unequip();
			}
		}

		mEquippedArtifactNames.Clear();
	}

	/// <summary>
	/// State observer that rebuilds the slots from the equipped names in order, keeping only the
	/// first MAX_ARTIFACT_SLOTS, and then republishes which slots are filled.
	/// </summary>
	private void ArtifactLoadout(object state) {
		for (int i = 0; i < MAX_ARTIFACT_SLOTS; ++i) {
			SetArtifactSlot(i, "");
		}

		int slot = 0;
		foreach (string artifactName in mEquippedArtifactNames) {
			SetArtifactSlot(slot, artifactName);
			if (++slot >= MAX_ARTIFACT_SLOTS) {
				break;
			}
		}

		for (int i = 0; i < MAX_ARTIFACT_SLOTS; ++i) {
			App.sStateManager.Set((StateManager.StateID)((int)StateManager.StateID.PlayerArtifact1Available + i), GetArtifactSlot(i) != "");
		}
	}

	private void ArtifactActivate1Listener(object state) {
		ArtifactActivate(GetArtifactSlot(0));
	}

	private void ArtifactActivate2Listener(object state) {
		ArtifactActivate(GetArtifactSlot(1));
	}

	private void ArtifactActivate3Listener(object state) {
		ArtifactActivate(GetArtifactSlot(2));
	}

	private void ArtifactActivate4Listener(object state) {
		ArtifactActivate(GetArtifactSlot(3));
	}

	private void ArtifactActivate5Listener(object state) {
		ArtifactActivate(GetArtifactSlot(4));
	}

	/// <summary>
	/// Empty slots and unknown names do nothing; an artifact whose Usable is false is left
	/// inactive.
	/// </summary>
	private void ArtifactActivate(string artifact_name) {
		if (artifact_name == "") {
			return;
		}

		Artifact artifact;
		App.sArtifactManager.GetArtifact(artifact_name, out artifact);

		if (artifact != null) {
			if (artifact.Usable == true) {
				artifact.Activate();
			}
		}
	}

	/// <summary>
	/// Slots at or beyond MAX_ARTIFACT_SLOTS are ignored silently.
	/// </summary>
	public void SetArtifactSlot(int slot, string artifact_name) {
		if (slot >= MAX_ARTIFACT_SLOTS) {
			return;
		}

		m_ArtifactsEquipped[slot] = artifact_name;
	}

	public string GetArtifactSlot(int slot) {
		if (slot >= MAX_ARTIFACT_SLOTS) {
			return "";
		}

		return m_ArtifactsEquipped[slot];
	}

	/// <summary>
	/// Returns null for an out-of-range slot, an empty slot, or a name the artifact manager cannot
	/// resolve.
	/// </summary>
	public Artifact GetArtifactInSlot(int slot) {
		if (slot >= MAX_ARTIFACT_SLOTS) {
			return null;
		}

		string artifact_name = GetArtifactSlot(slot);

		if (artifact_name == "") {
			return null;
		}

		Artifact artifact;
		App.sArtifactManager.GetArtifact(artifact_name, out artifact);
		return artifact;
	}

	public void GiveArtifact(string artifactName) {
		Artifact artifact;
		App.sArtifactManager.GetArtifact(artifactName, out artifact);
		if (artifact != null) {
			GiveArtifact(artifact);
		}
	}

	/// <summary>
	/// The object list and the name list are kept in step, and Collect runs only the first time, so
	/// giving the same artifact twice has no effect.
	/// </summary>
	public void GiveArtifact(Artifact artifact) {
		if (m_CollectedArtifacts.Contains(artifact) == false) {
			m_CollectedArtifacts.Add(artifact);
			mCollectedArtifactNames.Add(artifact.mName);
			artifact.Collect();
		}
	}

	public void RemoveArtifact(string artifactName) {
		Artifact artifact;
		App.sArtifactManager.GetArtifact(artifactName, out artifact);
		if (artifact != null) {
			RemoveArtifact(artifact);
		}
	}

	/// <summary>
	/// Unequips first so the artifact leaves both equipped lists, then removes it from collected.
	/// Remove is called even if the artifact was never collected.
	/// </summary>
	public void RemoveArtifact(Artifact artifact) {
		UnequipArtifact(artifact);

		if (m_CollectedArtifacts.Contains(artifact) == true) {
			m_CollectedArtifacts.Remove(artifact);
			mCollectedArtifactNames.Remove(artifact.mName);
		}

		artifact.Remove();
	}

	public void EquipArtifact(string artifactName) {
		Artifact artifact;
		App.sArtifactManager.GetArtifact(artifactName, out artifact);
		if (artifact != null) {
			EquipArtifact(artifact);
		}
	}

	/// <summary>
	/// Not-equippable or already equipped artifacts are skipped; this does not assign a slot, which
	/// ArtifactLoadout does.
	/// </summary>
	public void EquipArtifact(Artifact artifact) {
		if (m_EquippedArtifacts.Contains(artifact) == false) {
			if (artifact.Equippable == true) {
				m_EquippedArtifacts.Add(artifact);
				mEquippedArtifactNames.Add(artifact.mName);
				artifact.Equip();
			}
		}
	}

	public void UnequipArtifact(string artifactName) {
		Artifact artifact;
		App.sArtifactManager.GetArtifact(artifactName, out artifact);
		if (artifact != null) {
			UnequipArtifact(artifact);
		}
	}

	public void UnequipArtifact(Artifact artifact) {
		if (m_EquippedArtifacts.Contains(artifact) == true) {
			m_EquippedArtifacts.Remove(artifact);
			mEquippedArtifactNames.Remove(artifact.mName);
			artifact.Unequip();
		}
	}

	public void CaptureArtifact(string artifactName) {
		Artifact artifact;
		App.sArtifactManager.GetArtifact(artifactName, out artifact);
		if (artifact != null) {
			CaptureArtifact(artifact);
		}
	}

	public void CaptureArtifact(Artifact artifact) {
		if (m_CapturedArtifacts.Contains(artifact) == false) {
			m_CapturedArtifacts.Add(artifact);
			mCapturedArtifactNames.Add(artifact.mName);
			artifact.Capture();
		}
	}

	public void ReleaseArtifact(Artifact artifact) {
		if (m_CapturedArtifacts.Contains(artifact) == true) {
			m_CapturedArtifacts.Remove(artifact);
			mCapturedArtifactNames.Remove(artifact.mName);
			artifact.Release();
		}
	}

	/// <summary>
	/// Each can ID is recorded once, and the HUD message is shown only on the first pickup.
	/// </summary>
	public void CollectDataCan(Pickup dataCan) {
		if (m_CollectedDataCans.Contains(dataCan.DataCanID) == false) {
			m_CollectedDataCans.Add(dataCan.DataCanID);
			HudManager.AddDataMessage(dataCan.DataCanID);
		}
	}

	public bool CollectedDataCan(string id) {
		return m_CollectedDataCans.Contains(id);
	}

	// MISC
	public void SetPlayerLevelCB(string[] parameters) {
		int level;

		Attributes.Types specialisation = (Attributes.Types)Enum.Parse(typeof(Attributes.Types), parameters[0]);
		if (parameters.Length > 1) {
			int.TryParse(parameters[1], out level);
		} else {
			level = m_LevelUpIndex;
		}
		SetPlayerLevelUp(specialisation, level);

		m_BankedEnergy = LevelUpConfig.m_AccumulativeEnergy;
		TTScript.Set("Global.Player.BankedEnergy", m_BankedEnergy);
	}

	/// <summary>
	/// Reloads the level-up configs and reapplies the current one, so edited config data takes
	/// effect without a level change.
	/// </summary>
	public void RebuildPlayerCB(string[] parameters) {
		App.sLevelUpManager.InitialiseApp(false);
		SetPlayerLevelUp();
	}

	/// <summary>
	/// With no argument this toggles; otherwise bool.Parse sets the flag. When on, the ship gets
	/// the first Energy config regardless of progress, and turning it off restores the real config.
	/// </summary>
	private void PlayerDebugLevelUpCB(string[] parameters) {
		if (parameters.Length == 0) {
			m_PlayerDebugLevelUp = !m_PlayerDebugLevelUp;
		} else {
			m_PlayerDebugLevelUp = bool.Parse(parameters[0]);
		}

		if (m_PlayerDebugLevelUp) {
			List<LevelUpConfig> levelUpConfigs = App.sLevelUpManager.GetLevelUpConfigs(Attributes.Types.Energy);
			App.sGame.mPlayerShip.InitialiseLevelUp(levelUpConfigs[0]);
		} else {
			SetPlayerLevelUp();
		}
	}

	// CONTROLS
	public void UpdateControlMode() {
		switch (m_ControlMode) {
		case ControlModes.Touch:
			m_ControlSystem = ControlSystems.Mouse;
			break;

		case ControlModes.VirtualPad:
			{
				float size = TTScript.Get("System.Control.VirtualPad.Normal.Size").Real;
				float deadZone = TTScript.Get("System.Control.VirtualPad.Normal.DeadZone").Real;
				float lookAheadLength = TTScript.Get("System.Control.VirtualPad.Normal.ThrustLookAheadLength").Real;

				m_ControlSystem = ControlSystems.VirtualPad;
				m_VirtualPadSize = size;
				m_VirtualPadDeadZone = deadZone;
				m_VirtualPadThrustLookAheadLength = lookAheadLength;
			}
			break;

		case ControlModes.VirtualPadSmall:
			{
				float size = TTScript.Get("System.Control.VirtualPad.Small.Size").Real;
				float deadZone = TTScript.Get("System.Control.VirtualPad.Small.DeadZone").Real;
				float lookAheadLength = TTScript.Get("System.Control.VirtualPad.Small.ThrustLookAheadLength").Real;

				m_ControlSystem = ControlSystems.VirtualPad;
				m_VirtualPadSize = size;
				m_VirtualPadDeadZone = deadZone;
				m_VirtualPadThrustLookAheadLength = lookAheadLength;
			}
			break;
		}

		TTScript.Set("Global.Player.ControlSystem", Enum.GetName(typeof(ControlSystems), m_ControlSystem));
	}

	/// <summary>
	/// Publishes the flags as the strings "True" and "False" rather than booleans.
	/// </summary>
	private void UpdateCompletedPaths() {
		TTScript.Set("Global.Player.GameComplete", IsGameComplete() ? "True" : "False");
		TTScript.Set("Global.Player.EnergyPathComplete", IsEnergyPathComplete() ? "True" : "False");
		TTScript.Set("Global.Player.StrengthPathComplete", IsStrengthPathComplete() ? "True" : "False");
		TTScript.Set("Global.Player.SpeedPathComplete", IsSpeedPathComplete() ? "True" : "False");
	}

	public bool IsProfileExists() {
		return File.Exists(PROFILE_FILENAME);
	}

	public bool IsPreferencesExists() {
		return File.Exists(PREFERENCES_FILENAME);
	}

	/// <summary>
	/// Rebuilds the "Progress" setting from scratch. Lists are written only when non-empty, and
	/// RecallProfile treats a missing key as "nothing to restore".
	/// </summary>
	private void StoreProfile() {
		TTScript.Delete("Progress", null);
		TTSetting progressSetting = TTScript.Set("Progress", "0");

		string[] strings;
		if (mCollectedArtifactNames.Count > 0) {
			strings = mCollectedArtifactNames.ToArray();
			progressSetting.Set("CollectedArtifacts", strings);
		}
		if (mEquippedArtifactNames.Count > 0) {
			strings = mEquippedArtifactNames.ToArray();
			progressSetting.Set("EquippedArtifacts", strings);
		}
		if (mCapturedArtifactNames.Count > 0) {
			strings = mCapturedArtifactNames.ToArray();
			progressSetting.Set("CapturedArtifacts", strings);
		}

		if (m_CollectedDataCans.Count > 0) {
			strings = m_CollectedDataCans.ToArray();
			progressSetting.Set("CollectedDataCans", strings);
		}

		progressSetting.Set("DifficultyMode", Enum.GetName(typeof(DifficultyModes), m_DifficultyMode));
		progressSetting.Set("AttackMode", Enum.GetName(typeof(AttackModes), m_AttackMode));
		progressSetting.Set("CollectedEnergy", m_CollectedEnergy);
		// Energy still in the banking pool is saved as banked, so a reload counts it as already
		// banked.
		progressSetting.Set("BankedEnergy", m_BankedEnergy + m_BankingEnergy);
		progressSetting.Set("LevelUpIndex", m_LevelUpIndex);
		progressSetting.Set("AttributeSpecialisation", Enum.GetName(typeof(Attributes.Types), m_AttributeSpecialisation));

		progressSetting.Set("GameState", Enum.GetName(typeof(GameStates), m_GameState));
		progressSetting.Set("CompletedPaths", (int)m_CompletedPaths);
		progressSetting.Set("GameOver", m_GameOver);

		if (m_UnlockedLevels.Count > 0) {
			strings = m_UnlockedLevels.ToArray();
			progressSetting.Set("UnlockedLevels", strings);
		}

		if (m_ArtifactsEquipped.Length > 0) {
			// Empty slots are written as "None" on a copy of the array, and RecallProfile maps
			// "None" back to "".
			string[] saveEquipped = (string[])m_ArtifactsEquipped.Clone();
			for (int i = 0; i < saveEquipped.Length; ++i) {
				if (saveEquipped[i] == string.Empty) {
					saveEquipped[i] = "None";
				}
			}
			progressSetting.Set("ArtifactsEquipped", saveEquipped);
		}

		if (m_LevelLastVortex.Count > 0) {
			// Each pair is written as key then vortex: SetData for the first and AddData for the
			// rest. RecallProfile reads the strings back two at a time.
			TTSetting levelLastVortexSetting = TTScript.Set("Progress.LevelLastVortex", "0");

			bool firstKey = true;
			foreach (KeyValuePair<string, string> levelLastVortex in m_LevelLastVortex) {
				strings = new string[2] {
					levelLastVortex.Key,
					levelLastVortex.Value == string.Empty ? "None" : levelLastVortex.Value,
				};
				if (firstKey == true) {
					levelLastVortexSetting.SetData(strings);
					firstKey = false;
				} else {
					levelLastVortexSetting.AddData(strings);
				}
			}
		}

		if (TutorialsBin.Count > 0) {
			strings = TutorialsBin.ToArray();
			progressSetting.Set("Tutorials", strings);
		}
		if (StoryBin.Count > 0) {
			strings = StoryBin.ToArray();
			for(int i = 0; i<strings.Length; i++)
			{
				// Spaces in story entries are swapped for "@" before export, and RecallProfile
				// swaps them back.
				strings[i] = strings[i].Replace(" ", "@");
			}
			progressSetting.Set("Story", strings);
		}

		progressSetting.Set("ContinueLevelName", m_ContinueLevelName == string.Empty ? "None" : m_ContinueLevelName);
		progressSetting.Set("ContinueLevelVortexName", m_ContinueLevelVortexName == string.Empty ? "None" : m_ContinueLevelVortexName);
	}

	/// <summary>
	/// Unpacks the parsed "Progress" setting into fields. Keys that are missing leave the current
	/// values. Name lists and bins are appended to, and only m_UnlockedLevels is cleared first.
	/// </summary>
	private void RecallProfile() {
		TTSetting progressSetting = TTScript.Get("Progress");
		if (progressSetting == null) {
			return;
		}

		TTSetting setting;

		m_UnlockedLevels.Clear();

		if (progressSetting.GetFast("CollectedArtifacts", out setting) == true) {
			string[] strings = setting.Strings;
			for (int i = 0; i < strings.Length; ++i) {
				mCollectedArtifactNames.Add(strings[i]);
			}
		}

		if (progressSetting.GetFast("EquippedArtifacts", out setting) == true) {
			string[] strings = setting.Strings;
			for (int i = 0; i < strings.Length; ++i) {
				mEquippedArtifactNames.Add(strings[i]);
			}
		}

		if (progressSetting.GetFast("CapturedArtifacts", out setting) == true) {
			string[] strings = setting.Strings;
			for (int i = 0; i < strings.Length; ++i) {
				mCapturedArtifactNames.Add(strings[i]);
			}
		}

		if (progressSetting.GetFast("CollectedDataCans", out setting) == true) {
			string[] strings = setting.Strings;
			for (int i = 0; i < strings.Length; ++i) {
				m_CollectedDataCans.Add(strings[i]);
			}
		}

		if (progressSetting.GetFast("DifficultyMode", out setting) == true) {
			m_DifficultyMode = (DifficultyModes)Enum.Parse(typeof(DifficultyModes), setting.String, true);
		}
		TTScript.Set("Global.Player.DifficultyMode", Enum.GetName(typeof(DifficultyModes), m_DifficultyMode));

		if (progressSetting.GetFast("AttackMode", out setting) == true) {
			m_AttackMode = (AttackModes)Enum.Parse(typeof(AttackModes), setting.String, true);
		}
		if (progressSetting.GetFast("CollectedEnergy", out setting) == true) {
			m_CollectedEnergy = setting.Real;
		}
		if (progressSetting.GetFast("BankedEnergy", out setting) == true) {
			m_BankedEnergy = setting.Real;
		}
		if (progressSetting.GetFast("LevelUpIndex", out setting) == true) {
			m_LevelUpIndex = setting.Integer;
		}
		if (progressSetting.GetFast("AttributeSpecialisation", out setting) == true) {
			m_AttributeSpecialisation = (Attributes.Types)Enum.Parse(typeof(Attributes.Types), setting.String, true);
		}

		if (progressSetting.GetFast("GameState", out setting) == true) {
			m_GameState = (GameStates)Enum.Parse(typeof(GameStates), setting.String, true);
		}
		if (progressSetting.GetFast("CompletedPaths", out setting) == true) {
			m_CompletedPaths = (CompletedPaths)setting.Integer;
		}
		UpdateCompletedPaths();
		if (progressSetting.GetFast("GameOver", out setting) == true) {
			m_GameOver = setting.Boolean;
		}

		if (progressSetting.GetFast("UnlockedLevels", out setting) == true) {
			string[] levels = setting.Strings;
			for (int l = 0; l < levels.Length; ++l) {
				m_UnlockedLevels.Add(levels[l]);
			}
		}

		if (progressSetting.GetFast("ArtifactsEquipped", out setting) == true) {
			string[] strings = setting.Strings;
			for (int i = 0; i < strings.Length; ++i) {
				if (i < MAX_ARTIFACT_SLOTS) {
					// Entries beyond MAX_ARTIFACT_SLOTS are ignored.
					m_ArtifactsEquipped[i] = (strings[i] == "None") ? "" : strings[i];
				}
			}
		}

		if (progressSetting.GetFast("LevelLastVortex", out setting) == true) {
			string[] strings = setting.Strings;
			// Reads alternating level/vortex strings; a trailing unpaired string is skipped.
			for (int i = 0; i < strings.Length; i += 2) {
				if ((i + 1) < strings.Length) {
					m_LevelLastVortex.Add(strings[i], (strings[i + 1] == "None") ? "" : strings[i + 1]);
				}
			}
		}

		if (progressSetting.GetFast("Tutorials", out setting) == true) {
			string[] strings = setting.Strings;
			for (int i = 0; i < strings.Length; ++i) {
				TutorialsBin.Add(strings[i]);
			}
		}
		if (progressSetting.GetFast("Story", out setting) == true) {
			string[] strings = setting.Strings;
			for (int i = 0; i < strings.Length; ++i) {
				strings[i] = strings[i].Replace("@"," ");
				StoryBin.Add(strings[i]);
			}
		}

		if (progressSetting.GetFast("ContinueLevelName", out setting) == true) {
			m_ContinueLevelName = setting.String == "None" ? "" : setting.String;
		}
		if (progressSetting.GetFast("ContinueLevelVortexName", out setting) == true) {
			m_ContinueLevelVortexName = setting.String == "None" ? "" : setting.String;
		}

		TTScript.Set("Global.Player.CollectedEnergy", m_CollectedEnergy);
		TTScript.Set("Global.Player.BankedEnergy", m_BankedEnergy);
		TTScript.Set("Global.Player.LevelUp", m_LevelUpIndex);

		// The temporary "Progress" setting is dropped once its values live in fields.
		TTScript.Delete("Progress", null);
	}

	public void StorePreferences() {
		TTScript.Delete("Preferences", null);
		TTSetting preferencesSetting = TTScript.Set("Preferences", "0");

		preferencesSetting.Set("DifficultyMode", Enum.GetName(typeof(DifficultyModes), m_DifficultyMode));
		preferencesSetting.Set("MasterVolume", m_MasterVolume);
		preferencesSetting.Set("MusicMasterVolume", m_MusicMasterVolume);
		preferencesSetting.Set("ControlMode", Enum.GetName(typeof(ControlModes), m_ControlMode));
	}

	public void RecallPreferences() {
		TTSetting preferencesSetting = TTScript.Get("Preferences");
		if (preferencesSetting == null) {
			return;
		}

		TTSetting setting;

		if (preferencesSetting.GetFast("DifficultyMode", out setting) == true) {
			m_DifficultyMode = (DifficultyModes)Enum.Parse(typeof(DifficultyModes), setting.String, true);
		}
		TTScript.Set("Global.Player.DifficultyMode", Enum.GetName(typeof(DifficultyModes), m_DifficultyMode));

		if (preferencesSetting.GetFast("MasterVolume", out setting) == true) {
			m_MasterVolume = setting.Real;
		}
		if (preferencesSetting.GetFast("MusicMasterVolume", out setting) == true) {
			m_MusicMasterVolume = setting.Real;
		}
		// An unrecognised control mode string is swallowed and the previous mode is kept, but
		// UpdateControlMode still runs to refresh the control system and pad values.
		if (preferencesSetting.GetFast("ControlMode", out setting) == true) {
			try {
				m_ControlMode = (ControlModes)Enum.Parse(typeof(ControlModes), setting.String, true);
			}
			catch (Exception) {
				// do nothing
			}
			UpdateControlMode();
		}

		TTScript.Delete("Preferences", null);
	}

	/// <summary>
	/// File layout: a 4-byte length placeholder, the UTF-8 profile script, the UTF-8 game save
	/// text, and a 2-byte checksum, after which the real payload length is written back over the
	/// placeholder. The length covers only the two text blocks.
	/// </summary>
	public void SaveProgress(bool update_game = false) {
		if (update_game == true) {
			App.sGame.UpdateSaveGameState();
		}

		StoreProfile();

		using (FileStream fileStream = File.Open(PROFILE_NEW_FILENAME, FileMode.Create)) {
			byte[] writeData;

			// A running byte sum kept in a short, which wraps on overflow. For example, a sum of
			// 40000 wraps to -25536, and the mask below turns it into 7232, the same as 40000 &
			// 0x7fff.
			short magnitude = 0;
			int fileLength = 0;

			byte[] zero = BitConverter.GetBytes(fileLength);
			fileStream.Write(zero, 0, zero.Length);

			// script
			{
				TTSetting progressSetting = TTScript.Get("Progress");
				using (StringWriter writer = new StringWriter()) {
					progressSetting.Export(writer, "Progress.");
					writer.Flush();

					writeData = Encoding.UTF8.GetBytes(writer.ToString());
					fileStream.Write(writeData, 0, writeData.Length);

					for (int i = 0; i < writeData.Length; ++i) {
						magnitude += writeData[i];
					}

					fileLength += writeData.Length;
				}
			}

			// game
			{
				writeData = Encoding.UTF8.GetBytes(App.sGame.SaveGame());
				fileStream.Write(writeData, 0, writeData.Length);

				for (int i = 0; i < writeData.Length; ++i) {
					magnitude += writeData[i];
				}

				fileLength += writeData.Length;
			}

			// trim it
			magnitude &= 0x7fff;

			// put the magnitude at the end
			byte[] save = BitConverter.GetBytes(magnitude);
			fileStream.Write(save, 0, save.Length);

			// put the length back at the start
			fileStream.Seek(0, SeekOrigin.Begin);
			zero = BitConverter.GetBytes(fileLength);
			fileStream.Write(zero, 0, zero.Length);

			fileStream.Close();
		}

		// Written to the ".new" file first and moved over the profile only after it is complete,
		// so a save interrupted mid-write does not destroy the previous profile.
		if (File.Exists(PROFILE_FILENAME)) {
			File.Delete(PROFILE_FILENAME);
		}

		File.Move(PROFILE_NEW_FILENAME, PROFILE_FILENAME);
	}

	/// <summary>
	/// A ".new" file remains only when a save did not finish the swap. It is tried first and used
	/// if its checksum passes; otherwise the main profile is used, and false is returned when
	/// neither validates.
	/// </summary>
	public bool LoadProgress() {
		byte[] readData = LoadProgressFile(PROFILE_NEW_FILENAME);
		if (readData == null) {
			readData = LoadProgressFile(PROFILE_FILENAME);
		}

		if (readData == null) {
			return false;
		}

		// Old globals are cleared so nothing from an earlier session mixes with the parsed file.
		// Both the profile script and the game save text are parsed as one script.
		TTScript.Delete("Global", null);

		string script = Encoding.UTF8.GetString(readData);
		App.sGlobalParser.Parse(script, false, false);

		RecallProfile();
		return true;
	}

	/// <summary>
	/// Reads the Int32 length, that many payload bytes, and the Int16 checksum. The same 15-bit sum
	/// as SaveProgress is recomputed, and null is returned on a mismatch or a missing file.
	/// </summary>
	private byte[] LoadProgressFile(string filename) {
		if (File.Exists(filename)) {
			short magnitude = 0;
			short revert = -1;

			byte[] readData;

			using (FileStream fileStream = File.Open(filename, FileMode.Open)) {
				// read length
				byte[] read = new byte[4];
				fileStream.Read(read, 0, read.Length);
				int fileSize = BitConverter.ToInt32(read, 0);

				// read file
				readData = new byte[fileSize];
				fileStream.Read(readData, 0, fileSize);
				for (int i = 0; i < fileSize; ++i) {
					magnitude += readData[i];
				}
				magnitude &= 0x7fff;

				// read save
				byte[] save = new byte[2];
				fileStream.Read(save, 0, save.Length);
				revert = BitConverter.ToInt16(save, 0);

				// close
				fileStream.Close();
			}

			if (magnitude != revert) {
				return null;
			}

			return readData;
		}

		return null;
	}

	/// <summary>
	/// Deletes only the main profile file.
	/// </summary>
	public void EraseProgress() {
		if (IsProfileExists()) {
			File.Delete(PROFILE_FILENAME);
		}
	}

	/// <summary>
	/// Unlike the profile, preferences are written as plain exported script with no length header
	/// or checksum, and the same ".new" then move swap is used.
	/// </summary>
	public void SavePreferences() {
		StorePreferences();

		// where to save it
		using (FileStream fileStream = File.Open(PREFERENCES_NEW_FILENAME, FileMode.Create)) {
			byte[] writeData;

			TTSetting preferencesSetting = TTScript.Get("Preferences");
			using (StringWriter writer = new StringWriter()) {
				preferencesSetting.Export(writer, "Preferences.");
				writer.Flush();

				writeData = Encoding.UTF8.GetBytes(writer.ToString());
				fileStream.Write(writeData, 0, writeData.Length);
			}

			fileStream.Close();
		}

		if (File.Exists(PREFERENCES_FILENAME)) {
			File.Delete(PREFERENCES_FILENAME);
		}

		File.Move(PREFERENCES_NEW_FILENAME, PREFERENCES_FILENAME);
	}

	/// <summary>
	/// Reads only the main preferences file, loads it into the script and unpacks it; returns false
	/// when the file does not exist.
	/// </summary>
	public bool LoadPreferences() {
		if (IsPreferencesExists()) {
			// open preferences
			App.sGlobalParser.Load(PREFERENCES_FILENAME, false);
			RecallPreferences();
			return true;
		}

		return false;
	}

	/// <summary>
	/// Member names form script keys such as "Difficulty.Casual" and are saved in both files, so
	/// renaming one breaks lookups and old saves.
	/// </summary>
	public enum DifficultyModes {
		Casual,
		Normal,
		PermaDeath,
	};

	/// <summary>
	/// Parallel to the Artifact lists below; these names are what the profile saves, and they
	/// persist across CleanUpLevel.
	/// </summary>
	public List<string>			mCollectedArtifactNames;
	public List<string>			mEquippedArtifactNames;
	public List<string>			mCapturedArtifactNames;
	private List<string>		m_CollectedDataCans;
	/// <summary>
	/// When true, BankEnergy stops levelling up and stops clamping at max level.
	/// </summary>
	public bool					m_PlayerDebugLevelUp;

	/// <summary>
	/// Slot-to-name table for the artifact buttons; "" marks an empty slot, which is saved as
	/// "None".
	/// </summary>
	private string[]			m_ArtifactsEquipped = new string[MAX_ARTIFACT_SLOTS];

	// PROGRESS
	private DifficultyModes		m_DifficultyMode;

	// ATTACK
	private AttackModes			m_AttackMode;
	private float				m_AttackDamageMultiplier;
	private float				m_ReceiveDamageMultiplier;
	private float				m_DeadEnergyDropMultiplier;
	private float				m_ColonyHealthRegenLimit;

	// ENERGY
	private float				m_CollectedEnergy;
	/// <summary>
	/// Energy taken from the collected pool by GetEnergy but not yet moved to banked by BankEnergy;
	/// NewLevel resets it to zero.
	/// </summary>
	private float				m_BankingEnergy;
	private float				m_BankedEnergy;
	/// <summary>
	/// Index into the config list for the current specialisation; 0 also forces
	/// AttributeSpecialisation to read as None.
	/// </summary>
	private int					m_LevelUpIndex;

	// SPECIALISATION
	private Attributes.Types	m_AttributeSpecialisation;

	// GAME
	private GameStates			m_GameState;
	private CompletedPaths		m_CompletedPaths;
	private bool				m_ReturnToHub;
	private bool				m_GameOver;

	// LEVEL UNLOCK
	private List<string>		m_UnlockedLevels;
	/// <summary>
	/// Maps a level name to its last vortex; "" is a valid stored vortex and is saved as "None".
	/// </summary>
	private Dictionary<string, string> m_LevelLastVortex;

	// ARTIFACTS
	private List<Artifact>		m_CollectedArtifacts;
	private List<Artifact>		m_EquippedArtifacts;
	private List<Artifact>		m_CapturedArtifacts;

	// BINS
	private List<string>		m_TutorialsBin = new List<string>();
	private List<string>		m_StoryBin = new List<string>();
	private List<string>		m_LogBin = new List<string>();

	// VOLUMES
	private float				m_MasterVolume;
	private float				m_MusicMasterVolume;

	// CONTINUE AREA
	private string				m_ContinueLevelName;
	private string				m_ContinueLevelVortexName;

	// RESPAWN POSITION
	private ZalsaLix.Vector2	m_RespawnPosition;

	// CONTROLS
	private ControlModes		m_ControlMode;
	private ControlSystems		m_ControlSystem;
	private float				m_VirtualPadSize;
	private float				m_VirtualPadDeadZone;
	private float				m_VirtualPadThrustLookAheadLength;

	/// <summary>
	/// Saved by name in preferences, and UpdateControlMode maps each mode onto a ControlSystems
	/// value.
	/// </summary>
	public enum ControlModes {
		Touch,
		VirtualPad,
		VirtualPadSmall,
	};

	public enum ControlSystems {
		Mouse,
		VirtualPad,
	};
}
