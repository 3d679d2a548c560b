/*
 * Loads, runs, saves and tears down a level. LoadLevel follows a fixed order: it resets script
 * globals, restores saved variables, loads the level script and runs PreInitialise, reloads game
 * configuration when needed, and runs Initialise. It then initialises each subsystem, generates
 * the block map and distance field, creates the player ship, runs Populate and the post-populate
 * hooks, and queues the level messages. Between stages, BumpLoadingStep presents a frame. SaveGame
 * writes the variables and colony statistics under the level's save node.
 */
using System;

using Tuna;

public class LevelManager
{
	public bool mActive;
	public BlockMap mBlockMap;
	public DistanceField mDistanceField;
	/// <summary>
	/// Set by EnterGame. When true, the next LoadLevel reloads every game configuration file and
	/// then replaces the flag with the level's CustomConfiguration value.
	/// </summary>
	public bool mReloadConfiguration = false;
	/// <summary>
	/// Save node for the current level filename; SaveGame relies on LoadLevel or GetSaveRoot having
	/// set it.
	/// </summary>
	private TTSetting mSaveRoot;

	public static string[] mDebugLevelList;

	public LevelManager()
	{
		mBlockMap = new BlockMap();
		mDistanceField = new DistanceField();
	}

	public static void InitialiseApp()
	{
		if (TTDebug.DeveloperMode == true)
		{
			mDebugLevelList = TTScript.Get("Debug.Levels").Strings;
		}
	}

	public void FixedUpdate(float time)
	{
		// The level script's Update is optional and runs each fixed step before the map effects
		// update.
		if (Level.sScript.FuncExists("Update") == true)
		{
			Level.sScript.Call("Update");
		}

		App.sMapEffectManager.FixedUpdate(time);
	}

	public void Render()
	{		
		App.sMapEffectManager.Render();
	}

	public void EnterGame()
	{
		mReloadConfiguration = true;
	}

	public void LoadLevel(string levelName, bool rebuildLevel = false)
	{
		BumpLoadingStep();
		// The AIGroup identifier counter restarts at 1 for each load.
		AIGroup.mUIDCount = 1;

		// Remove any dead global variable settings
		if (rebuildLevel == false)
		{
			// A fresh load replaces the Level node with an empty one, while a rebuild keeps the
			// existing node.
			TTScript.Delete("Level");
			TTScript.Set("Level", "0");
		}

		Level.Reset();
		Level.sFilename = levelName;

		// Level.sFilename must already be set because the save path is built from it; refresh
		// forces a new lookup for the new name.
		GetSaveRoot(refresh:true);
		if (mSaveRoot.Exists("Var") == true)
		{
			// Load global level settings                     
			TTSetting lDestRoot = TTScript.Set("Var", "0");
			TTSetting lSourceRoot = mSaveRoot.Get("Var");
			lDestRoot.Mirror(lSourceRoot);
		}

		string levelScriptName = "/Application/Levels/" + levelName + ".cfg";
		TTDebug.LogLine("Loading level: " + levelScriptName);
		Level.sScript = new TTScript();
		Level.sScript.Load(levelScriptName);

		TTSetting lLevelRoot = TTScript.Get("Level");

		BumpLoadingStep();

		if (rebuildLevel == false)
		{
			// Do pre initialise first so we have access to the level settings for all of the other elements
			if (Level.sScript.FuncExists("PreInitialise") == true)
			{
				Level.sScript.Call("PreInitialise");
			}

			BumpLoadingStep();

			// CustomConfiguration is optional in the level settings and defaults to false.
			bool lCustomConfiguration = false;
			if (lLevelRoot.Exists("CustomConfiguration"))
			{
				lCustomConfiguration = lLevelRoot.Get("CustomConfiguration").Boolean;
			}

			if (mReloadConfiguration == true || lCustomConfiguration == true)
			{
				// The flag stays true after a custom level, so the next level reloads the defaults
				// over it; otherwise it is cleared and standard levels skip the reload.
				mReloadConfiguration = lCustomConfiguration;

				TTDebug.LogLine("Reloading all game scripts");

				// Default settings file
				App.sGlobalParser.Load("/Application/Settings/GameDefaults.cfg");

				App.sResourceManager.LoadGameConfiguration();

				BumpLoadingStep();

				App.sMobPrototypeManager.LoadGameConfiguration();

				BumpLoadingStep();

				App.sBehaviourManager.LoadGameConfiguration();

				BumpLoadingStep();
				
				App.sFloraManager.LoadGameConfiguration();

				BumpLoadingStep();
				
				App.sGrassManager.LoadGameConfiguration();

				BumpLoadingStep();
				
				App.sSpriteManager.LoadGameConfiguration();

				BumpLoadingStep();
				
				App.sMapEffectManager.LoadGameConfiguration();

				BumpLoadingStep();

				AIStateMachine.LoadGameConfiguration();
			}
		}

		if (rebuildLevel == false)
		{
			// Level defaults are loaded before the script's Initialise, and a rebuild skips both
			// along with the debug level setup.
			App.sGlobalParser.Load("/Application/Settings/LevelDefaults.cfg");

			// Initialise all the level settings (goals)
			Level.sScript.Call("Initialise");

			TTDebug.InitialiseLevel();
		}

		// From here on, every step runs for both fresh loads and rebuilds, starting with the Level
		// settings that later subsystems read.
		Level.InitialiseLevel();
		Team.InitialiseLevel();

		App.sResourceManager.InitialiseLevel();

		AISteerGroup.InitialiseLevel();

		Mob.InitialiseLevel();
		BumpLoadingStep();
		Mob.InitialiseLevel();
		Mob.InitialiseLevel();
		Mob.InitialiseLevel();
		Mob.InitialiseLevel();

		ArtifactMob.InitialiseLevel();

		Colony.InitialiseLevel();

		Vortex.InitialiseLevel();

		Pickup.InitialiseLevel();

		BumpLoadingStep();

		App.sMobPrototypeManager.InitialiseLevel(); 
		App.sBehaviourManager.InitialiseLevel();
		App.sFloraManager.InitialiseLevel();
		App.sGrassManager.InitialiseLevel();
		App.sSpriteManager.InitialiseLevel();

		App.sGame.mCamera.InitialiseLevel();
		App.sEnergyManager.InitialiseLevel();
		App.sArtifactManager.InitialiseLevel();
		App.sHudManager.InitialiseLevel();

		BumpLoadingStep();

		// Clear out the setting map, this memory isn't needed anymore
		TTScript.sRoot = null;
		
		TTDebug.LogMemory("LM Enter level");
	
		// The block map and distance field are generated after all settings are read and before
		// the player ship is created and the world is populated.
		mBlockMap.Generate();

		BumpLoadingStep();

		mDistanceField.Generate();

		BumpLoadingStep();

		// Create player ship
		App.sGame.mPlayerShip = (PlayerShip)App.sMobManager.Create("PlayerShip");

		// Populate the world
		Level.sScript.Call("Populate");

		BumpLoadingStep();

		// Saved colony data is loaded only after the script has populated the world.
		Colony.LoadGame();

		BumpLoadingStep();

		Vortex.InitialisePostPopulate();
		Colony.InitialisePostPopulate();	
		App.sMapEffectManager.InitialisePostPopulate(); 
		App.sPlayerState.InitialisePostPopulate();

		// Level Script InitialisePostPopulate
		if (Level.sScript.FuncExists("InitialisePostPopulate") == true)
		{
			Level.sScript.Call("InitialisePostPopulate", false);
		}

		TTDebug.InitialisePostPopulate();

		BumpLoadingStep();

		// Center Ship
		App.sGame.mCamera.mPosition = App.sGame.mPlayerShip.mPosition;
		App.sGame.mCamera.UpdatePosition();

		// The label key is built from the filename, so a file named alpha gives TEXT_ALPHA_LABEL;
		// if the locale lacks that key, the raw Level label is shown instead.
		string lLevelLocaleLabel = "TEXT_" + Level.sFilename.ToUpper() + "_LABEL";
		if (App.sLocale.Contains(lLevelLocaleLabel) == true)
		{			
			HudManager.AddMessage(lLevelLocaleLabel);
		}
		else
		{
			HudManager.AddMessage(Level.Label);
		}

		// Don't display the start message once every colony has been conquered
		if (Colony.PlayerConqueredAllColonies == false || Colony.sInitialEnemyColonyCount == 0)
		{
			// This is reached when colonies remain unconquered or when the level started with no
			// enemy colonies, and the start message is queued only if its locale key exists.
			lLevelLocaleLabel = "TEXT_" + Level.sFilename.ToUpper() + "_START_FORMAT";
			if (App.sLocale.Contains(lLevelLocaleLabel) == true)
			{				
				HudManager.AddLevelMessage(lLevelLocaleLabel);
			} 
		}

		BumpLoadingStep();

		mActive = true;
	}

	public void CleanUpLevel(bool rebuildLevel = false)
	{
		// CleanUp level script
		if (Level.sScript.FuncExists("CleanUp") == true)
		{
			Level.sScript.Call("CleanUp");
		}

		// Clearing mActive before teardown makes any SaveGame call after this point do nothing.
		mActive = false;

		// The live script variable nodes are deleted, while the saved copy under the level's save
		// node is kept.
		TTScript.Delete("Var");
		TTScript.Delete("Tmp");
		TTScript.Delete("Param");

		App.sMobManager.TrashAll();
		App.sParticleManager.TrashAll();
		App.sEnergyManager.TrashAll();
		App.sExplosionManager.TrashAll();

		App.sArtifactManager.CleanUpLevel();
		App.sGrassManager.CleanUpLevel();
		App.sFloraManager.CleanUpLevel();
		App.sMapEffectManager.CleanUpLevel();
		App.sPlayerState.CleanUpLevel();

		App.sHudManager.CleanUpLevel();

		Vortex.CleanUpLevel();
		Colony.CleanUpLevel();
		// This drops the level script, so FixedUpdate and CleanUpLevel need another LoadLevel
		// before they run again.
		Level.CleanUpLevel();

		App.sDrawing.CleanUpLevel();

		App.sGame.mPlayerShip = null;
	}

	public void PauseLevel()
	{
	}

	public void UnpauseLevel()
	{
	}

	/// <summary>
	/// Advances the loading panel and presents a full frame, so progress shows while LoadLevel runs
	/// its stages one after another.
	/// </summary>
	private void BumpLoadingStep()
	{
		App.sGame.mLoadingLevelPanel.Step();

		App.Render();
		App.sGraphics.SwapBuffers();
	}

	public TTSetting GetSaveRoot(bool refresh = false)
	{
		// Save level settings
		if (refresh == true || mSaveRoot == null)
		{
			// The node path is Global.Level. followed by the current level filename.
			mSaveRoot = TTScript.Set("Global.Level." + Level.sFilename, "0");
		}

		return mSaveRoot;
	}

	/// <summary>
	/// Uses the same path as GetSaveRoot, but for any level name and without updating the cached
	/// node.
	/// </summary>
	public TTSetting GetLevelSaveRoot(string levelName)
	{
		return TTScript.Set("Global.Level." + levelName, "0");
	}

	public void SaveGame()
	{
		// Nothing is saved unless a level is loaded and active.
		if (mActive == false)
		{
			return;
		}

		// Save level settings
		{
			TTSetting lSourceRoot;
			if (TTScript.GetIfExists("Var", out lSourceRoot) == true)
			{
				// Save out the global level settings
				TTSetting lLevelRoot = mSaveRoot.Set("Var", "0");
				lLevelRoot.Mirror(lSourceRoot);
			}
		}

		// Save colony data 
		Colony.SaveGame();

		// Save out some stats
		mSaveRoot.Set("Stats.InitialEnemyColonyCount", Colony.sInitialEnemyColonyCount);
		// The statistics are written under the Stats prefix of the level's save node.
		mSaveRoot.Set("Stats.InitialHiddenPlayerColonyCount", Colony.sInitialHiddenPlayerColonyCount);
		mSaveRoot.Set("Stats.PlayerColonyCount", Colony.sPlayerColonyCount);
		mSaveRoot.Set("Stats.ConqueredColonyCount", Colony.sConqueredColonyCount);
		mSaveRoot.Set("Stats.DiscoveredPlayerColonyCount", Colony.sDiscoveredPlayerColonyCount);
		mSaveRoot.Set("Stats.InitialDataCannisterCount", Pickup.sInitialDataCannisterCount);
		mSaveRoot.Set("Stats.CollectedDataCannisterCount", Pickup.sCollectedDataCannisterCount);
	}
}
