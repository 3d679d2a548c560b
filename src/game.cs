/*
 * Runs one game session: mState gates FixedUpdate, Update and Render, while pausing and the
 * developer execution state decide which systems advance each step. StartGame and ContinueGame go
 * through EnterGame into EnterLevel, which resets pause and pulse state, registers three
 * state-manager observers and loads the level. CleanUpLevel removes those observers and stops the
 * clock and sound, so every EnterLevel must be followed by it before the next level is entered.
 * Play time is the stopwatch plus a base in milliseconds restored from the "Global" script
 * setting. InitialiseApp wires script keywords to static callbacks that act on App.sGame.
 */
using Tuna;
using Sce.PlayStation.Core;

public class Game
{
	public enum States
	{
		Uninitialised,
		EnterLevel,
		Playing,
		Quitting,
		ExitLevel,
	};

	public enum DevExecutionStates
	{
		Play,
		Freeze,
		TreeGrowth,
		FreezeTreeGrowth,
	};

	public enum DevPanels
	{
		Config,
		General,
		Artifacts,
		Shader,
		Texture,
		Console,
	};

	public enum LabelGenerator
	{
		Colony,
		Entity,
	};

	/// <summary>
	/// Side in pixels of the developer texture preview; used both as the generated texture size and
	/// to place and scale it on screen.
	/// </summary>
	public const int mPanelTexturePreviewSize = 384;

	public bool mActive;
	public States mState;
	public LevelManager mLevelManager;
	public Camera mCamera;
	public PlayerShip mPlayerShip;

	public Adventures.UIGame mUIGameScene;

	/// <summary>
	/// Runs only while a level is playing and not paused or frozen; GameTimeMS adds
	/// mGameTimeBaseMS, for example a base of 60000 plus 1500 elapsed gives 61500.
	/// </summary>
	System.Diagnostics.Stopwatch mGameTime;
	int mGameTimeBaseMS;
	float mLevelTime;
	/// <summary>
	/// Accumulates fixed-step time and wraps every 4 seconds; each mPulse flag is true for just the
	/// one step in which its period boundary is crossed.
	/// </summary>
	public float mPulseTime;
	public bool mPulse66;
	public bool mPulse100;
	public bool mPulse250;
	public bool mPulse500;
	public bool mPulse1000;

	bool mPaused;
	/// <summary>
	/// Pause nesting depth: the game resumes only when every PauseGame has been matched by an
	/// UnpauseGame.
	/// </summary>
	int mPauseCount;
	/// <summary>
	/// Set on pause so Update waits for the sound fade-out before pausing the stream and voices.
	/// </summary>
	bool mPausedStopSound;

	public DevPanels mDevPanel;
	public bool mDevPanelActive;
	public bool mPanelTexturePreviewEnabled;
	public bool mPanelTextureHighlightAlpha;
	public DevExecutionStates mDevExecutionState;

	public PauseMenuPanel mPauseMenuPanel;
	public LevelMapPanel mLevelMapPanel;
	public ArtifactPanel mArtifactPanel;
	public LoadingLevelPanel mLoadingLevelPanel;

	public int GameTimeMS
	{
		get { return (int)mGameTime.ElapsedMilliseconds + mGameTimeBaseMS; }
	}

	public float LevelTime
	{
		get { return mLevelTime; }
	}

	public bool GameInputBlocked
	{
		get { return TTDebug.InputIsDebug || mDevPanelActive;	}
	}

	public bool IsFrozen
	{
		get { return (mDevExecutionState == DevExecutionStates.Freeze) || (mDevExecutionState == DevExecutionStates.FreezeTreeGrowth); }
	}

	public bool IsPaused
	{
		get { return mPaused; }
	}
	
	public bool IsSoundPausing
	{
		get { return mPausedStopSound; }
	}

	public Game()
	{
		mGameTime = new System.Diagnostics.Stopwatch();
		mLevelManager = new LevelManager();
		mCamera = new Camera();
	}

	/// <summary>
	/// Static so keywords exist before any Game is built; all callbacks except LogPositionCB reach
	/// the game through App.sGame.
	/// </summary>
	public static void InitialiseApp()
	{
		TTScript.AddKeywordDelegate("LogPosition", LogPositionCB);
        TTScript.AddKeywordDelegate("RebuildLevel", RebuildLevelCB);
        TTScript.AddKeywordDelegate("RestartLevel", RestartLevelCB);
        TTScript.AddKeywordDelegate("Load", LoadCB);
        TTScript.AddKeywordDelegate("Freeze", FreezeCB);
        TTScript.AddKeywordDelegate("GenerateLabel", GenerateLabelCB);
        TTScript.AddKeywordDelegate("SaveGame", SaveGameCB);
		TTScript.AddKeywordDelegate("LoadGame", LoadGameCB);
	}
	
	/// <summary>
	/// Must run before StartGame or ContinueGame, which call mLevelMapPanel.NewGame, and before the
	/// level listeners show these panels.
	/// </summary>
	public void PostInitialiseApp()
	{
		mPauseMenuPanel = new PauseMenuPanel();
		mLevelMapPanel = new LevelMapPanel();
		mArtifactPanel = new ArtifactPanel();
		mLoadingLevelPanel = new LoadingLevelPanel();

		mPauseMenuPanel.Create();
		mLevelMapPanel.Create();
		mArtifactPanel.Create();
		mLoadingLevelPanel.Create();
	}

	/// <summary>
	/// Quitting makes FixedUpdate do nothing and makes Update wait for the loading panel to finish
	/// fading in before EndGame; loading stays blocked until then.
	/// </summary>
	public void Quit()
	{
		mState = States.Quitting;
		App.sLoadingMenusPanel.Show();
		App.sLoadingMenusPanel.LoadingBlocked = true;
	}

	public void FixedUpdate(float time)
	{
		if (mState == States.Quitting)
		{
			return;
		}

		if (!mPaused)
		{
			if (mDevExecutionState == DevExecutionStates.Play)
			{
				// A fresh random value is chosen each step, before any manager runs its steering.
				AISteering.sCollisionDirection = App.sRandom.Rand(4);

				mLevelManager.FixedUpdate(time);
				Colony.FixedUpdate(time);
				App.sExplosionManager.FixedUpdate(time);
				App.sMobManager.FixedUpdate(time);
				mCamera.FixedUpdate(time);

				mLevelTime += time;
				// Scripts read level time as text through Param.Time.
				TTScript.Set("Param.Time", mLevelTime.ToString());
				// Worked example with time 0.016: oldMS 990 becomes newMS 1006, so 100, 250, 500
				// and 1000 flip (9→10, 3→4, 1→2, 0→1) while 66 stays 15, leaving mPulse66 false.
				int oldMS = (int)(mPulseTime * 1000.0f);
				mPulseTime += time;
				int newMS = (int)(mPulseTime * 1000.0f);
				if (newMS/66 != oldMS/66)
				{
					mPulse66 = true;
				}
				else
				{
					mPulse66 = false;
				}
				if (newMS/100 != oldMS/100)
				{
					mPulse100 = true;
				}
				else
				{
					mPulse100 = false;
				}
				if (newMS/250 != oldMS/250)
				{
					mPulse250 = true;
				}
				else
				{
					mPulse250 = false;
				}
				if (newMS/500 != oldMS/500)
				{
					mPulse500 = true;
				}
				else
				{
					mPulse500 = false;
				}
				if (newMS/1000 != oldMS/1000)
				{
					mPulse1000 = true;
				}
				else
				{
					mPulse1000 = false;
				}
				// Runs after the flags are set, so crossing 4000 still raises them; 3.990 plus
				// 0.016 becomes 0.006 for the next step.
				if (newMS/4000 != oldMS/4000)
				{
					mPulseTime -= 4;
				}
			}
			else if (mDevExecutionState == DevExecutionStates.TreeGrowth)
			{
				foreach (Entity mob in App.sMobManager.ActiveMobs)
				{
					if (mob.IsFlora)
					{
						mob.FixedUpdate(time);
					}
				}
			}
		
			// Runs in every unpaused step, whatever the developer execution state.
			AISteerCalcVehicle.Reset();
		}
	}

	public void Update(float time)
	{
		if (mState == States.Quitting)
		{
			// EndGame goes through CleanUpLevel, which sets ExitLevel, so this branch finishes the
			// quit only once.
			if (App.sLoadingMenusPanel.IsFadeInComplete())
			{
				App.sGame.EndGame();
				App.sLoadingMenusPanel.LoadingBlocked = false;
			}
			return;
		}

		if (!mPaused)
		{
			if (mDevExecutionState == DevExecutionStates.Play)
			{
				App.sPlayerState.Update(time);
				App.sEnergyManager.Update(time);
				App.sParticleManager.Update(time);
				App.sGrassManager.Update(time);
				App.sHudManager.Update(time);
				if (mPlayerShip.IsActive)
				{
					mPlayerShip.Update(time);
				}
			}

			// The camera keeps updating while frozen by a developer state, but not while paused.
			mCamera.Update(time);
		}
		else
		{
			if (mPausedStopSound)
			{
				// Stream and voices are paused only after the fade-out finishes; clearing the flag
				// keeps this from repeating each frame.
				if (App.sSoundManager.IsFadeOutComplete())
				{
					App.sSoundManager.PauseStream();
					App.sSoundManager.PauseAllVoices();
					mPausedStopSound = false;

					App.sSoundManager.FadeIn();
				}
			}
		}

		if (TTDebug.DeveloperMode)
		{
			// Update dev panel
			UpdateDev(time);
		}
	}

	public void UpdateDev(float time)
	{
		// L pressed this frame with R not held toggles the panel; on close, the selected sub-panel
		// is hidden by name as well, e.g. Texture gives "panelTexture".
		if ((App.sGamePadData.ButtonsDown & Sce.PlayStation.Core.Input.GamePadButtons.L) != 0 && (App.sGamePadData.Buttons & Sce.PlayStation.Core.Input.GamePadButtons.R) == 0)
		{
			if (!mDevPanelActive)
			{
				mDevPanelActive = true;
				mUIGameScene.GetWidget("panelDev").Visible = true;
				mUIGameScene.SelectDevPanel(mDevPanel);
			}
			else
			{
				mDevPanelActive = false;
				mUIGameScene.GetWidget("panelDev").Visible = false;

				string panelName = "panel" + System.Enum.GetName(typeof(DevPanels), mDevPanel);
				mUIGameScene.GetWidget(panelName).Visible = false;
			}
		}

		if (mDevPanelActive)
		{
			mUIGameScene.Update(time, false);
		}
	}

	/// <summary>
	/// Returns quietly when no UI scene exists, since EnterGame only creates it in developer mode.
	/// </summary>
	public void PopUpConsole()
	{
		if (mUIGameScene == null)
		{
			return;
		}

		if (!mDevPanelActive)
		{
			mDevPanelActive = true;
			mUIGameScene.GetWidget("panelDev").Visible = true;
		}
		mUIGameScene.SelectDevPanel(DevPanels.Console);
	}

	public void Render()
	{
		// Only Playing and Quitting draw; during loading and cleanup the level data may be
		// incomplete.
		if ((mState == States.Uninitialised) || (mState == States.EnterLevel) || (mState == States.ExitLevel))
		{
			return;
		}

		mLevelManager.Render();
		App.sEnergyManager.Render();
		App.sParticleManager.Render();
		App.sGrassManager.Render();

		Entity.CreateRenderList();
		App.sMobManager.Render();
		
		App.sHudManager.Render();

		if (TTDebug.DeveloperMode)
		{
			RenderDev();
		}

		// Mob render data is cleared last, after RenderDev.
		App.sMobManager.ClearRender();
	}

	public void RenderDev()
	{
		if (App.sDebugRenderOptions.Enabled)
		{
			App.sMobManager.RenderDebug();
			Colony.RenderDebug();
		}

		if (mDevPanelActive && mDevPanel == DevPanels.Texture && mPanelTexturePreviewEnabled)
		{
			App.sDrawing.SetLayer(Drawing.Layers.Debug);
			// Position and size are fractions of the screen; on a 960-pixel-wide screen x is
			// (960-192-32)/960, about 0.767, and the width 384/960 is 0.4.
			ZalsaLix.Vector2 pos = new ZalsaLix.Vector2((float)(App.sScreenRect.Width-(mPanelTexturePreviewSize/2)-32)/(float)(App.sScreenRect.Width), (float)(mPanelTexturePreviewSize/2)/(float)(App.sScreenRect.Height));
			App.sDrawing.DebugRect(ResourceManager.Textures.DebugWorkingTexture, mPanelTextureHighlightAlpha ? Drawing.UtilsPixelModes.Detect : Drawing.UtilsPixelModes.Blur, pos, 0, (float)(mPanelTexturePreviewSize)/(float)(App.sScreenRect.Width), (float)(mPanelTexturePreviewSize)/(float)(App.sScreenRect.Height), ZalsaLix.Color.white, ZalsaLix.Color.white);
		}
	}

	/// <summary>
	/// A null setting turns the preview off; otherwise the texture is regenerated from the setting.
	/// The old texture is freed first so only one working texture is held, and the generated bytes
	/// are uploaded as an RGBA image of the size set on the generator.
	/// </summary>
	public void DevPanelTextureDisplayTexture(TTSetting setting)
	{
		if (setting == null)
		{
			mPanelTexturePreviewEnabled = false;
			App.sResourceManager.FreeTexture(ResourceManager.Textures.DebugWorkingTexture);
		}
		else
		{
			App.sResourceManager.FreeTexture(ResourceManager.Textures.DebugWorkingTexture);
		
			App.sTextureGenerator.SetSize(mPanelTexturePreviewSize, mPanelTexturePreviewSize);
			App.sTextureGenerator.Reset();
			TTScript.ReadSettings(App.sTextureGenerator, setting, null);
			App.sTextureGenerator.ConvertCoordinates();
			byte[] textureData = App.sTextureGenerator.Generate(true);
			Sce.PlayStation.Core.Graphics.Texture2D newTexture = new Sce.PlayStation.Core.Graphics.Texture2D(mPanelTexturePreviewSize, mPanelTexturePreviewSize, false, Sce.PlayStation.Core.Graphics.PixelFormat.Rgba);
			newTexture.SetPixels(0, textureData, Sce.PlayStation.Core.Graphics.PixelFormat.Rgba);
			newTexture.SetWrap(Sce.PlayStation.Core.Graphics.TextureWrapMode.ClampToEdge);
			newTexture.SetFilter(Sce.PlayStation.Core.Graphics.TextureFilterMode.Nearest);
			App.sResourceManager.SetTexture(ResourceManager.Textures.DebugWorkingTexture, newTexture);
			mPanelTexturePreviewEnabled = true;
		}
	}

	/// <summary>
	/// Deleting Global starts a new game with empty saved globals and zero base time.
	/// </summary>
	public void StartGame(string levelName = "")
	{
		TTScript.Delete("Global");
		mGameTimeBaseMS = 0;
		App.sArtifactManager.NewGame();
		App.sPlayerState.NewGame();
		mLevelMapPanel.NewGame();
		EnterGame(levelName);
	}

	/// <summary>
	/// Needs an existing Global setting with a GameTime entry; that saved time becomes the clock
	/// base.
	/// </summary>
	public void ContinueGame(string levelName = "")
	{
		TTSetting globalSetting = TTScript.Get("Global");
		mGameTimeBaseMS = globalSetting.Get("GameTime").Integer;
		mLevelMapPanel.NewGame();
		EnterGame(levelName);
	}

	/// <summary>
	/// Pause state is reset here because a new game may start while the previous one was paused.
	/// </summary>
	void EnterGame(string levelName = "")
	{
		mPaused = false;
		mPauseCount = 0;
		mPausedStopSound = false;
		
		if (TTDebug.DeveloperMode)
		{
			// The developer UI scene is created once and reused by later games.
			if (mUIGameScene == null)
			{
				mUIGameScene = new Adventures.UIGame();
			}
			Sce.PlayStation.HighLevel.UI.UISystem.SetScene(mUIGameScene);
		}
		
		mActive = true;
		mLevelManager.EnterGame();
		
		TTScript configScript = new TTScript();
		
		if (!App.sDemoMode)
		{
			configScript.Load("/Application/Settings/ChapterPSM.cfg");
		}
		else
		{
			configScript.Load("/Application/Settings/ChapterDemo.cfg");
		}

		// In developer mode an empty level name falls back to the first debug level.
		if (TTDebug.DeveloperMode && (levelName == ""))
		{
			levelName = LevelManager.mDebugLevelList[0];
		}
		
		mGameTime.Reset();
		
		EnterLevel(levelName);
	}

	/// <summary>
	/// Example: PauseGame twice then UnpauseGame once leaves the game paused with a count of 1.
	/// Only the first pause stops the clock, pauses the level and fades the sound.
	/// </summary>
	public void PauseGame()
	{
		if (mPaused)
		{
			mPauseCount++;
		}
		else
		{
			mPaused = true;
			mPauseCount++;
			mPausedStopSound = true;
			mGameTime.Stop();
			mLevelManager.PauseLevel();
			
			App.sSoundManager.FadeOut();

			System.GC.Collect();
		}
	}

	public void UnpauseGame()
	{
		// Does nothing when not paused, so an extra unpause cannot push the count below zero.
		if (mPaused)
		{
			if (mPauseCount > 1)
			{
				mPauseCount--;
			}
			else
			{
				mPauseCount--;
				mPaused = false;
				mPausedStopSound = false;

				App.sSoundManager.FadeIn();
				App.sSoundManager.ResumeAllVoices();
				App.sSoundManager.ResumeStream();

				mLevelManager.UnpauseLevel();
				mGameTime.Start();
			}
		}
	}

	public void EndGame()
	{
		CleanUpGame();

		if (TTDebug.DeveloperMode)
		{
			if ((mUIGameScene != null) && (mDevPanelActive))
			{
				mDevPanelActive = false;
				mUIGameScene.GetWidget("panelDev").Visible = false;

				string panelName = "panel" + System.Enum.GetName(typeof(DevPanels), mDevPanel);
				mUIGameScene.GetWidget(panelName).Visible = false;
			}

			Sce.PlayStation.HighLevel.UI.UISystem.SetScene(null);
		}

		mActive = false;
	}

	/// <summary>
	/// Syncs the clock and level pause with mDevExecutionState; call it after every change to that
	/// field, as FreezeCB does.
	/// </summary>
	public void NewExecutionState()
	{
		if (IsFrozen)
		{
			mGameTime.Stop();
			mLevelManager.PauseLevel();
		}
		else
		{
			mLevelManager.UnpauseLevel();
			mGameTime.Start();
		}
	}

	public void LoadLevel(string filename)
	{
		// The name is stored before cleanup so RestartLevel and RebuildLevel can reuse it.
		Level.sFilename = filename;
		CleanUpLevel();
		EnterLevel(Level.sFilename);
	}

	public void RestartLevel()
	{
		LoadLevel(Level.sFilename);
	}

	public void RebuildLevel()
	{
		// The rebuild flag is passed to both cleanup and load.
		CleanUpLevel(true);
		EnterLevel(Level.sFilename, true);
	}

	public void EnterLevel(string levelName, bool rebuildLevel = false)
	{
		// EnterLevel holds Render off while loading; Playing is set and the clock started only
		// once loading has finished.
		mState = States.EnterLevel;
		mPaused = false;
		mPauseCount = 0;
		mPausedStopSound = false;

		App.sSoundManager.FadeIn();

		mLevelMapPanel.LevelName = levelName;
		App.sPlayerState.UnlockLevel(levelName);
		// Each observer added here is removed in CleanUpLevel.
		App.sStateManager.AddObserver(StateManager.StateID.PlayerPause, PauseListener);
		App.sStateManager.AddObserver(StateManager.StateID.PlayerDocking, DockingListener);
		App.sStateManager.AddObserver(StateManager.StateID.PlayerLevelMap, LevelMapListener);

		mLevelTime = 0;
		TTScript.Set("Param.Time", "0");
		mPulseTime = 0;
		mPulse66 = false;
		mPulse100 = false;
		mPulse250 = false;
		mPulse500 = false;
		mPulse1000 = false;

		mLevelManager.LoadLevel(levelName, rebuildLevel);

		if (TTScript.Exists("Progress"))
		{
			TTSetting setting = TTScript.Get("Progress");
			TTSetting autoSave;
			// FirstSave is deleted before saving, so the automatic save happens only on the first
			// entry after it is set.
			if (setting.GetIfExists("FirstSave", out autoSave))
			{
				if (autoSave.Boolean)
				{
					TTScript.Delete("Progress.FirstSave");
					App.sPlayerState.SaveProgress(true);
				}
			}
		}

		if (mUIGameScene != null)
		{
			mUIGameScene.GetWidget("panelHud").Visible = true;
			mUIGameScene.Update(0.0f, true);
		}

		// MusicGroup wins when both keys exist; only MusicGroupPlayFirst passes true.
		if (TTScript.Exists("Level.MusicGroup"))
		{
			App.sSoundManager.PlayStreamGroup(TTScript.Get("Level.MusicGroup").String);
		}
		else if (TTScript.Exists("Level.MusicGroupPlayFirst"))
		{
			App.sSoundManager.PlayStreamGroup(TTScript.Get("Level.MusicGroupPlayFirst").String, true);
		}

		mState = States.Playing;
		mGameTime.Start();

		// The last path's end vortex sets GameOver; the end screen shows once, on the next level.
		if (App.sPlayerState.GameOver)
		{
			App.sPlayerState.GameOver = false;
			GameCompleteMenuPanel gameComplete = new GameCompleteMenuPanel();
			gameComplete.Create();
			gameComplete.Show();
		}
	}

	/// <summary>
	/// Observers are removed in the reverse order of EnterLevel; the level and its sounds are
	/// released before the collection.
	/// </summary>
	void CleanUpLevel(bool rebuildLevel = false)
	{
		mState = States.ExitLevel;
		mGameTime.Stop();

		App.sStateManager.RemoveObserver(StateManager.StateID.PlayerLevelMap, LevelMapListener);
		App.sStateManager.RemoveObserver(StateManager.StateID.PlayerDocking, DockingListener);
		App.sStateManager.RemoveObserver(StateManager.StateID.PlayerPause, PauseListener);

		mLevelManager.CleanUpLevel(rebuildLevel);
		App.sSoundManager.DisposeGame();
		App.sSoundManager.StopAllVoices();
		App.sSoundManager.StopStream();

		System.GC.Collect();
	}

	void CleanUpGame()
	{
		CleanUpLevel();
		App.sResourceManager.CleanUpGame();
	}

	/// <summary>
	/// GameTime is written only while a game is active, so ContinueGame can later restore it as the
	/// clock base.
	/// </summary>
	public void UpdateSaveGameState()
	{
		TTSetting globalSetting = TTScript.Get("Global");
		if (mActive)
		{
			globalSetting.Set("GameTime", GameTimeMS);

			mLevelManager.SaveGame();
		}
	}
	
	/// <summary>
	/// Returns the Global settings as text, each key prefixed with "Global.".
	/// </summary>
	public string SaveGame()
	{
		TTSetting globalSetting = TTScript.Get("Global");
		using (System.IO.StringWriter sw = new System.IO.StringWriter())
		{
			globalSetting.Export(sw, "Global.");
			sw.Flush();
			return sw.ToString();
		}
	}
	
	/// <summary>
	/// Builds beginning + middle + ending from Label.Colony or Label.Entity. A draw above
	/// FixedEndProbability picks a fixed ending (0.3 with a draw of 0.7 does); otherwise the ending
	/// is connector, a number from VariableEndRange and one append entry, where an entry of a
	/// single space adds nothing.
	/// </summary>
	public static string GenerateLabel(LabelGenerator labelGenerator, System.Random random)
	{
		TTSetting setting = TTScript.Get("Label");
		if (labelGenerator == LabelGenerator.Colony)
		{
			// GetFast replaces setting with its child, so later lookups read the chosen
			// generator's keys.
			setting.GetFast("Colony", out setting);
		}
		else
		{
			setting.GetFast("Entity", out setting);
		}

		System.Text.StringBuilder label = new System.Text.StringBuilder();

		//beginning
		string[] beginning = setting.Get("Beginning").Strings;
		string[] middle = setting.Get("Middle").Strings;

		label.Append(beginning[random.Rand(beginning.Length)]);
		label.Append(middle[random.Rand(middle.Length)]);

		//ending - random range probability
		if (random.Randf() > setting.Get("FixedEndProbability").Real)
		{
			string[] ending = setting.Get("FixedEnd").Strings;
			label.Append(ending[random.Rand(ending.Length)]);
		}
		else
		{
			//ending - + range
			string endingConnector = setting.Get("VariableEndConnector").String;
			string[] endingAppend = setting.Get("VariableEndAppend").Strings;
			ZalsaLix.Vector2 inclusiveMinMax = setting.Get("VariableEndRange").Vector2;
			
			label.Append(endingConnector);
			label.Append(random.Range((int)inclusiveMinMax.x, (int)inclusiveMinMax.y).ToString());
			
			string append = endingAppend[random.Rand(endingAppend.Length)];
			if (append != " ")
			{
				label.Append(append);
			}
		}

		return label.ToString();
	}
	
	
	// Listeners
	void PauseListener(object state)
	{
		mPauseMenuPanel.Show(true);
	}
	
	void LevelMapListener(object state)
	{
		mLevelMapPanel.Show();			
	}
	
	void DockingListener(object state)
	{
		mArtifactPanel.Show();
	}

	
	// Callbacks
	static void LogPositionCB(string[] parameters)
	{
		if (App.sGame == null || App.sGame.mCamera == null)
		{
			return;
		}
		
		// Uses only the first touch that began this frame, converted to world space, and logs its
		// distance-field value.
		foreach (InputManager.TouchInput touch in App.sInputManager.TouchesPending)
		{
			if (touch.m_State == InputManager.TouchInput.InputState.Began)
			{
				ZalsaLix.Vector2 position = App.sGame.mCamera.ScreenToWorld(new ZalsaLix.Vector2(touch.m_X, touch.m_Y));
				int distanceField = DistanceField.GetPoint(position);
				Colony.GetColony(position);
				TTDebug.LogLine("Position:" + position.x + "," + position.y + " DistanceField:" + distanceField);
				break;
			}
		}
	}
	
	public static void RebuildLevelCB(string[] parameters)
	{
		App.sGame.RebuildLevel();
	}
	
	public static void RestartLevelCB(string[] parameters)
	{
		App.sGame.RestartLevel();
	}
	
	public static void LoadCB(string[] parameters)
	{
		// The first parameter is taken as the level filename.
		App.sGame.LoadLevel(parameters[0]);
	}
	
	/// <summary>
	/// With no parameter, freeze toggles inside each pair, Play↔Freeze and
	/// TreeGrowth↔FreezeTreeGrowth. With a true or false parameter, freeze is set on or off while
	/// the tree-growth choice is kept, and NewExecutionState runs only when the state changes.
	/// bool.Parse throws on any other text.
	/// </summary>
	static void FreezeCB(string[] parameters)
	{
        if (parameters.Length == 0)
        {
			switch (App.sGame.mDevExecutionState)
			{
				case DevExecutionStates.Play:
					App.sGame.mDevExecutionState = DevExecutionStates.Freeze;
					break;
				case DevExecutionStates.Freeze:
					App.sGame.mDevExecutionState = DevExecutionStates.Play;
					break;
				case DevExecutionStates.TreeGrowth:
					App.sGame.mDevExecutionState = DevExecutionStates.FreezeTreeGrowth;
					break;
				case DevExecutionStates.FreezeTreeGrowth:
					App.sGame.mDevExecutionState = DevExecutionStates.TreeGrowth;
					break;
			}
			App.sGame.NewExecutionState();
		}
		else
		{
			bool valueB = bool.Parse(parameters[0]);
			if (valueB)
			{
				switch (App.sGame.mDevExecutionState)
				{
					case DevExecutionStates.Play:
						App.sGame.mDevExecutionState = DevExecutionStates.Freeze;
						App.sGame.NewExecutionState();
						break;
					case DevExecutionStates.Freeze:
						break;
					case DevExecutionStates.TreeGrowth:
						App.sGame.mDevExecutionState = DevExecutionStates.FreezeTreeGrowth;
						App.sGame.NewExecutionState();
						break;
					case DevExecutionStates.FreezeTreeGrowth:
						break;
				}
			}
			else
			{
				switch (App.sGame.mDevExecutionState)
				{
					case DevExecutionStates.Freeze:
						App.sGame.mDevExecutionState = DevExecutionStates.Play;
						App.sGame.NewExecutionState();
						break;
					case DevExecutionStates.FreezeTreeGrowth:
						App.sGame.mDevExecutionState = DevExecutionStates.TreeGrowth;
						App.sGame.NewExecutionState();
						break;
					case DevExecutionStates.Play:
						break;
					case DevExecutionStates.TreeGrowth:
						break;
				}
			}
		}
	}
	
	static void GenerateLabelCB(string[] parameters)
	{
		// Defaults to Colony; one parameter is matched ignoring case, and Enum.Parse throws for an
		// unknown name.
		LabelGenerator labelGenerator = LabelGenerator.Colony;
		if (parameters.Length == 1)
		{
			labelGenerator = (LabelGenerator)System.Enum.Parse(typeof(LabelGenerator), parameters[0], true);
		}
		TTDebug.LogLine(GenerateLabel(labelGenerator, App.sRandom));
	}
	
	static void SaveGameCB(string[] parameters)
	{
		// Only refreshes the Global setting and the level save; no text is exported here.
		App.sGame.UpdateSaveGameState();
	}
	
	static void LoadGameCB(string[] parameters)
	{
		App.sGame.RestartLevel();
	}
}
