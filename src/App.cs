/*
 * Runs the application as a fixed-rate loop of roughly 30 frames per second. Main builds an App
 * and calls Run. Run calls Initialise, which creates every static manager and then calls their
 * InitialiseApp steps in a fixed order. Each pass of the loop busy-waits until at least 33 ms have
 * passed since sFrameTime, then calls Update, Render and SwapBuffers until mQuit is set. The
 * static sState picks whether the splash screens or the game are updated and drawn, and SetState
 * also resets the frame clock. Script keyword callbacks change debug flags and game speed while
 * the loop runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Imaging;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.HighLevel.UI;
using Tuna;

public class AppMain
{
    public static void Main(string[] args)
    {
        using (App app = new App())
        {
            app.Run(args);
        }
    }
}

public class App : IDisposable
{
    /// <summary>
    /// Passed as the step length to every sGame.FixedUpdate call, however long the real frame took.
    /// </summary>
    public const float FixedDeltaTime   = 1.0f / 30.0f;  // 30FPS
    public const int FixedDelta60FPSFrames = 2;  // 2 60fps frames per 30fps frame

    private const float DeltaTimeMax    = FixedDeltaTime;

    /// <summary>
    /// Unit of the game-speed accumulator: a speed of 32 runs one batch of fixed updates per loop
    /// pass, and 64 runs two.
    /// </summary>
    private const int GameSpeedNormal   = 32;
    private const int GameSpeedMax      = 512;

    /// <summary>
    /// Only SplashScreens and Game have update and render branches; every other state falls to the
    /// empty defaults.
    /// </summary>
    public enum State
    {
        Uninitialised,
        Initialise,
        SplashScreens,
        Game,
        Panel,
        Exit
    };

    /// <summary>
    /// Filled from the "Debug.Game" script setting by ReadDebugGameOptions through
    /// TTScript.ReadSettings.
    /// </summary>
    public class DebugGameOptions
    {
	    public bool PlayerInvulnerable	    = false;
        public bool Peacetime               = false;
        public bool QuickStart              = false;
        public bool UnlockAllLevels         = false;
    };

    /// <summary>
    /// Filled from the "Debug.Render" setting by ReadDebugRenderOptions; the DebugRender script
    /// command also flips Enabled.
    /// </summary>
    public class DebugRenderOptions
    {
	    public bool Enabled		            = false;
	    public bool Flora				    = false;
	    public bool Entities			    = false;
	    public bool Vehicles			    = false;
        public bool Steerings               = false;
        public bool Enemies                 = false;
	    public bool Explosives		        = false;
	    public bool Player			        = false;
	    public bool Colonies			    = false;
	    public bool ClipRegions		        = false;
	    public bool CollisionRegions	    = false;
	    public bool TouchRegions		    = false;
	    public bool DrawMetrics		        = false;
        public bool MarkersOnly             = false;
        public bool Artifacts               = false;
        public bool Vortices                = false;
    };

    public class DisplaySettings
    {
		/// <summary>
		/// Width is cast to float first, so 1920x1080 gives 1.777… rather than an integer quotient
		/// of 1.
		/// </summary>
		public float AspectRatio()  { return (float)sScreenRect.Width / sScreenRect.Height; }
        /// <summary>
        /// Scales against a 1080-pixel-high screen: 1080 gives 1.0 and 540 gives 0.5.
        /// </summary>
        public float BaseSizePixels() { return sScreenRect.Height / 1080.0f; }
    };

    /// <summary>
    /// Four timestamps per frame: before Update, after Update, after Render and after SwapBuffers.
    /// </summary>
    private const int ProfileCount = 4;

    public static GraphicsContext				    sGraphics			        = null;
    /// <summary>
    /// Replaced by the real screen rectangle in Initialise, which DisplaySettings depends on.
    /// </summary>
    public static ImageRect						    sScreenRect					= new ImageRect();
    public static TTScript						    sGlobalParser				= null;
    public static Random						    sRandom				        = null;
    public static ZalsaLix.Locale                   sLocale                     = null;

    public static SplashScreens					    sSplashScreens			    = null;
    public static MainMenuPanel					    sMainMenuPanel			    = null;
    public static ProgressMenuPanel				    sProgressMenuPanel		    = null;
    public static OptionsMenuPanel				    sOptionsMenuPanel		    = null;
    public static CreditsMenuPanel				    sCreditsMenuPanel		    = null;
    public static DifficultyMenuPanel                sDifficultyMenuPanel       = null;
    public static AudioMenuPanel				    sAudioMenuPanel			    = null;
    public static ControlsMenuPanel				    sControlsMenuPanel		    = null;
    public static LoadingMenusPanel                 sLoadingMenusPanel          = null;

    public static Game							    sGame				        = null;
    public static MenuManager					    sMenuManager		        = null;
    public static MobPrototypeManager			    sMobPrototypeManager	    = null;
    public static MobManager			    		sMobManager		            = null;
    public static BehaviourManager				    sBehaviourManager		    = null;
    public static FloraManager					    sFloraManager 			    = null;
    public static GrassManager					    sGrassManager			    = null;
    public static SpriteManager					    sSpriteManager			    = null;
    public static ResourceManager				    sResourceManager		    = null;
    public static Drawing						    sDrawing			        = null;
    public static LevelNodeManager				    sLevelNodeManager		    = null;
    public static LevelUpManager                    sLevelUpManager             = null;
    public static TextureGenerator				    sTextureGenerator		    = null;
    public static MapEffectManager				    sMapEffectManager		    = null;
    public static ParticleManager				    sParticleManager		    = null;
    public static EnergyManager					    sEnergyManager			    = null;
    public static ExplosionManager				    sExplosionManager		    = null;
    public static ArtifactManager				    sArtifactManager		    = null;
    public static HudManager					    sHudManager			        = null;
    public static SoundManager					    sSoundManager			    = null;
    public static SelectionManager				    sSelectionManager		    = null;
    public static InputManager					    sInputManager			    = null;
    public static StateManager					    sStateManager			    = null;
    public static GuiSystem						    sGuiSystem			        = null;
    public static PlayerState                       sPlayerState                = null;

    /// <summary>
    /// Set from Environment.ProcessorCount in Initialise.
    /// </summary>
    public static int                               sMaxThreads                 = 1;

    public static List<TouchData>				    sTouchDataList              = null;
    /// <summary>
    /// Refreshed only when TTDebug.HasGamePad is true; the previous copy holds the last frame's
    /// reading for edge detection.
    /// </summary>
    public static GamePadData					    sGamePadData                = default(GamePadData);
    public static GamePadData					    sGamePadDataPrevious        = default(GamePadData);

    public static DebugRenderOptions			    sDebugRenderOptions	        = new DebugRenderOptions();
    public static DebugGameOptions				    sDebugGameOptions	        = new DebugGameOptions();

    public static DebugConsole                      sDebugConsole               = null;

    /// <summary>
    /// Started in Initialise, so AppTime, SetState and the loop timing all require Initialise to
    /// have run first.
    /// </summary>
    private static Stopwatch					    sStopwatch				    = null;

    /// <summary>
    /// sDeltaTime is the full real elapsed time in seconds, sDeltaFrames is the count of whole 33
    /// ms frames in it, and sFrameTime is the timestamp snapped back to the last whole-frame
    /// boundary.
    /// </summary>
    private static float						    sDeltaTime			        = 0.0f;
    private static int                              sDeltaFrames                = 0;
    private static long						        sFrameTime			        = 0;

    /* static read-only */
    public static long AppTime                      { get { return sStopwatch.ElapsedMilliseconds; } }
    /// <summary>
    /// Skips 0 when the counter wraps, so a frame number of 0 can act as "never rendered".
    /// </summary>
    public static uint RenderFrameNum               { get { return sRenderFrameNum; } }

    private static uint sRenderFrameNum                                      = 1;

    public static bool sDemoMode = false;

    private static State sState                                              = State.Uninitialised;

    /// <summary>
    /// Alpha of the full-screen background image drawn in Render; Initialise starts it fully
    /// transparent and fading out.
    /// </summary>
    public static ZalsaLix.FadeHelper sGuiBGFade                             = new ZalsaLix.FadeHelper(ZalsaLix.FadeHelper.Transition.EaseOut, ZalsaLix.FadeHelper.Transition.EaseIn, 0.75f);
    public static DisplaySettings sDisplaySettings                           = new DisplaySettings();

    public static ImageResource sBGImageResource                             = null;

    /// <summary>
    /// Accumulator for game speed: mGameSpeed is added each pass, and each whole GameSpeedNormal in
    /// it buys one batch of fixed updates.
    /// </summary>
    private int mGameSpeedCounter                                           = 0;
    private int mGameSpeed                                                  = GameSpeedNormal;

    private bool mQuit                                                      = false;

    /// <summary>
    /// Looked up once, on first read, and reused on later reads.
    /// </summary>
    private TTSetting mDebugGameOptionsSetting                              = null;
    private TTSetting mDebugRenderOptionsSetting                            = null;

    private bool mDevLogStats		    		                            = false;

    /// <summary>
    /// mProfileTime holds this frame's raw stopwatch stamps. UpdateSystemProfiling sums them per
    /// second and stores per-frame means, and differences of those means give the average update,
    /// render and swap times.
    /// </summary>
    private long[] mProfileTime                                             = new long[ProfileCount];
    private long[] mProfileTotalTime                                        = new long[ProfileCount];
    private long[] mProfileAverageTime                                      = new long[ProfileCount];

    /// <summary>
    /// mFPSTime is the next one-second rollover time, mFPSCount counts frames since the last
    /// rollover, and mFPSLast is the count shown in the stats line.
    /// </summary>
    private long mFPSTime		                                            = 0;
    private int mFPSCount		                                            = 0;
    private int mFPSLast		                                            = 0;

    public void Run(string[] args)
    {
        Initialise();

        while(!mQuit)
        {
            // Profiling runs before the wait, so it accumulates the stamps recorded by the
            // previous frame.
            if (TTDebug.DeveloperMode)
            { 
                sDebugConsole.Clear();

                UpdateSystemProfiling();
            }

            // About 1000/30 ms, matching the 30 FPS FixedDeltaTime.
            int frameTimeDelta = 33;
            long appTime = sStopwatch.ElapsedMilliseconds;
            // The reading is not capped, so after a long stall elapsed can be many frames' worth.
            int elapsed = (int)(appTime - sFrameTime);

            // For the deltaTime calculation we want to wait until we're AT LEAST deltaTimeMax
            while (elapsed < frameTimeDelta)
            {
                appTime = sStopwatch.ElapsedMilliseconds;
                elapsed = (int)(appTime - sFrameTime);
            }

            // Example: with sFrameTime 1000 and appTime 1075, elapsed is 75 and sDeltaFrames is 2.
            // sFrameTime becomes 1075 - (75 - 66) = 1066, so the 9 ms remainder counts towards the
            // next frame, and sDeltaTime is 0.075.
            sDeltaFrames = (elapsed / frameTimeDelta);
            sFrameTime = appTime - (elapsed - (sDeltaFrames * frameTimeDelta));
            sDeltaTime = (float)(elapsed) / 1000.0f;

            mProfileTime[0] = sStopwatch.ElapsedMilliseconds;

            Update();

            mProfileTime[1] = sStopwatch.ElapsedMilliseconds;

            if (TTDebug.DeveloperMode)
            {
                // Stats are shown only while logging is on and the game's dev panel is closed;
                // otherwise they are cleared so nothing stale lingers.
                if (mDevLogStats && !sGame.mDevPanelActive)
                {
                    // Update debug console
                    sDebugConsole.Write(TTDebug.StatsGetString());

                    // Record stats
                    TTDebug.StatsClear();
                    // The Upd, Rend and Swap figures subtract consecutive averaged stamps, giving
                    // mean milliseconds per frame for each phase.
                    TTDebug.StatRecordLine("~Cg~Fps:~Cw~" + mFPSLast + 
                                           " ~Cg~Visible:~Cw~" + Entity.sEntityRenderCount +
                                           " ~Cg~Mem:~Cw~" + (int)(GC.GetTotalMemory(false) / 1024.0f) + "KB" +
                                           " ~Cg~Upd:~Cw~" + (int)(mProfileAverageTime[1] - 
                                           mProfileAverageTime[0]) +
                                           " ~Cg~Rend:~Cw~" + (int)(mProfileAverageTime[2] - 
                                           mProfileAverageTime[1]) +
                                           " ~Cg~Swap:~Cw~" + (int)(mProfileAverageTime[3] - 
                                           mProfileAverageTime[2]));

                    TTDebug.StatRecord("~Cg~Time:~Cw~" + (int)sGame.LevelTime);

                    // Hack to show gameplay speed.
                    if (mGameSpeed != GameSpeedNormal) TTDebug.StatRecordLine("x" + (mGameSpeed / (float)(GameSpeedNormal)));
                    else TTDebug.StatRecordLine("");
                }
                else
                {
                    TTDebug.StatsClear();
                }
            }

            Render();

            mProfileTime[2] = sStopwatch.ElapsedMilliseconds;

            sGraphics.SwapBuffers();

            mProfileTime[3] = sStopwatch.ElapsedMilliseconds;
        }
        
        // Reached only after mQuit ends the loop.
        SetState(State.Exit);
    }

    /// <summary>
    /// Releases the background image first, then the UI system in developer mode, then the sound,
    /// map-effect, drawing, splash-screen and graphics objects, and finally the GUI system.
    /// </summary>
    public void Dispose()
    {
        if (sBGImageResource != null)
        {
            sBGImageResource.Dispose();
            sBGImageResource = null;
        }

        if (TTDebug.DeveloperMode)
        {
            UISystem.Terminate();
        }

        TTUtils.SafeDispose<SoundManager>(ref sSoundManager);
        TTUtils.SafeDispose<MapEffectManager>(ref sMapEffectManager);
        TTUtils.SafeDispose<Drawing>(ref sDrawing);
        TTUtils.SafeDispose<SplashScreens>(ref sSplashScreens);
        TTUtils.SafeDispose<GraphicsContext>(ref sGraphics);

        sGuiSystem.Dispose();
    }
    
    /// <summary>
    /// Order matters here. Script settings and the graphics context come before the debug console
    /// and UISystem, all managers are constructed before any InitialiseApp call, and AppSettings is
    /// loaded only after the managers exist.
    /// </summary>
    public void Initialise()
    {
        sState = State.Initialise;

        // Detect platform threads
        sMaxThreads = Environment.ProcessorCount;

        // A zero rollover time makes the first UpdateSystemProfiling call roll over at once.
        mFPSTime = 0;
        mFPSCount = 1;
        mGameSpeedCounter = 0;
        mQuit = false;

        // Started before anything reads AppTime or frame timing.
        sStopwatch = new Stopwatch();
        sStopwatch.Start();
        
        // Initialise main system classes

        sRandom = new Random();
        sLocale = new ZalsaLix.Locale();
        sLocale.Load("/Application/resources/english.bin");

        // Initialise scripting
        TTScript.Initialise();
        sGlobalParser = new TTScript();
        // System settings are loaded before graphics and debug setup; app settings are loaded
        // later into the same parser.
        sGlobalParser.Load("/Application/Settings/SystemSettings.cfg");

        // Initialise the core system
        sGraphics = new GraphicsContext();
        // Must be taken before DisplaySettings is used for layout or the background scale.
        sScreenRect = sGraphics.Screen.Rectangle;

        sGraphics.SetClearColor(0, 0, 0, 0);
        sGraphics.SetClearDepth(1.0f);
        // Blending is switched on globally; Render chooses the blend function each frame.
        sGraphics.Enable(EnableMode.Blend);

        // Initialise debug console
        sDebugConsole = new DebugConsole();

        TTDebug.PreInitialiseGame();
        // Starts the profile timer behind the TTDebug.Profile checkpoints that follow.
        TTDebug.StartProfile(0);
        
        // Initialise UISystem
        if (TTDebug.DeveloperMode)
        { 
            UISystem.Initialize(sGraphics);
            TTDebug.Profile("Initialise UISystem");
        }

        // Binds script keywords to the callbacks at the end of this class, so the console or
        // settings can toggle stats, debug rendering, speed and noise output.
        TTScript.AddKeywordDelegate("LogStats", LogStatsCB);
        TTScript.AddKeywordDelegate("DebugRender", DebugRenderCB);
        TTScript.AddKeywordDelegate("Speed", SpeedCB);
        TTScript.AddKeywordDelegate("Noise", NoiseCB);
        
        // Initialise all main classes.
        TTUtils.PreInitialiseGame();
        Team.PreInitialiseGame();

        // The GUI system is built before the menu and game managers that follow.
        sGuiSystem              = new GuiSystem();

        sMenuManager            = new MenuManager();
        sBehaviourManager       = new BehaviourManager();
        sFloraManager           = new FloraManager();
        sGrassManager           = new GrassManager();
        sSpriteManager          = new SpriteManager();
        sMobPrototypeManager	= new MobPrototypeManager();
        sMobManager				= new MobManager();
        sResourceManager        = new ResourceManager();
        sLevelNodeManager       = new LevelNodeManager();
        sLevelUpManager         = new LevelUpManager();
        sDrawing                = new Drawing();
        sTextureGenerator		= new TextureGenerator();
        sMapEffectManager	    = new MapEffectManager();
        sParticleManager        = new ParticleManager();
        sEnergyManager          = new EnergyManager();
        sExplosionManager       = new ExplosionManager();
        sArtifactManager        = new ArtifactManager();
        sHudManager	            = new HudManager();
        sSoundManager           = new SoundManager();
        sSelectionManager       = new SelectionManager();
        sInputManager           = new InputManager();
        sStateManager           = new StateManager();
        
        sPlayerState            = new PlayerState();
        sGame                   = new Game();

        // Load in app settings
        sGlobalParser.Load("/Application/Settings/AppSettings.cfg");
        // Falls back to false when the "App.Demo" key is absent, so a missing setting never
        // reaches Get.
        sDemoMode = (TTScript.Exists("App.Demo") == true) ? TTScript.Get("App.Demo").Boolean : false;
        
        // Profile
        TTDebug.Profile("Initialise app settings");

        // Read after AppSettings is loaded, so values from either settings file can apply.
        ReadDebugGameOptions();
        ReadDebugRenderOptions();

        // Wait for initialisation dependencies to be resolved before creating everything
        sGuiSystem.Create();
        
        // Post initialisation
        sResourceManager.InitialiseApp();

        // Initialise debug console
        sDebugConsole.InitialiseApp();

        // Ensure LevelNodeManager has done initial static waypoint resolve
        LevelNodeManager.InitialiseApp();
        LevelManager.InitialiseApp();

        // These calls ensure singletons are initialised before other classes are created
        Team.InitialiseApp();
        Game.InitialiseApp();
        Camera.InitialiseApp();
        AIStateMachine.InitialiseApp();
        Mob.InitialiseApp();
        Entity.InitialiseApp();
        Seedling.InitialiseApp();
        Flora.InitialiseApp();
        Colony.InitialiseApp();
        PlayerShip.InitialiseApp();
        Vortex.InitialiseApp();
        SoloShip.InitialiseApp();
        Pickup.InitialiseApp();
        sPlayerState.InitialiseApp();

        // Menu manager requires a call after all 2 player screens are created
        sMenuManager.InitialiseApp();

        // Initialise level up
        sLevelUpManager.InitialiseApp(true);

        sArtifactManager.InitialiseApp();
        sDrawing.InitialiseApp();

        sHudManager.InitialiseApp();
        sSoundManager.InitialiseApp();

        // Post initialise
        sGame.PostInitialiseApp();
        
        TTDebug.Profile("Initialise core classes");

        // Transition to the game
        sSplashScreens = new SplashScreens();
        // Besides switching state, this resets sFrameTime to now, so the time spent initialising
        // is not counted as elapsed frames on the first loop pass.
        SetState(State.SplashScreens);

        // Load Background image.
        sBGImageResource = sResourceManager.GetImageResource("Background");

        // If the background fails to load, it is disposed and cleared; Render's null check then
        // skips drawing it.
        if(sBGImageResource != null)
        {
            if(!sBGImageResource.Load())
            {
                sBGImageResource.Dispose();
                sBGImageResource = null;
            }
        }
        
        // BACKGROUND ALPHA TEST START
        sGuiBGFade.FadeOut();
        sGuiBGFade.SetAlpha(0.0f);
        // BACKGROUND ALPHA TEST END
    }

    /// <summary>
    /// Input, GUI, sound and debug updates run every pass regardless of state. Fixed game steps run
    /// next, then the per-frame state update, and UpdatePost closes the pass.
    /// </summary>
    public void Update()
    {
        // Check for platform events
        SystemEvents.CheckEvents();
        
        // Get all inputs
        sTouchDataList = Touch.GetData(0);

        if (TTDebug.HasGamePad) 
        {
            // Saving the old reading before the new one lets code compare this frame with the
            // last.
            sGamePadDataPrevious = sGamePadData;
            
            sGamePadData = GamePad.GetData(0);
        }

        // Initial input updates
        sInputManager.Update(sDeltaTime);
        
        // Update for GUI, now includes FadeOutListeners
        sGuiSystem.Update(sDeltaTime);

        // Update all sound again.  Now powers all fade in / outs.
        sSoundManager.Update(sDeltaTime);

        // Update TTDebug (this should be after input manager)
        TTDebug.Update(sDeltaTime);

        // Example: with speed 48 the counter reaches 48, giving one batch and leaving 16. The next
        // pass reaches 64, giving two batches and leaving 0, so batches alternate 1 and 2 for an
        // average of 1.5x. With speed 16, only every second pass runs a batch.
        mGameSpeedCounter += mGameSpeed;
        int updateCounter = mGameSpeedCounter / GameSpeedNormal;
        
        while (updateCounter-- > 0)
        {
            mGameSpeedCounter -= GameSpeedNormal;

            // Version of game running at sub 30FPS would update everything twice up to framecount counter, thus running
            // at game speed. This is merely attempting to catchup to realtime as quickly as possible whilst running the
            // game at the fixed arcade speed of 30FPS.
            int fixedUpdateCounter = sDeltaFrames;
            
            while (fixedUpdateCounter-- > 0)
            {
                // Only the Game state takes fixed steps.
                switch (sState)
                {
                    case State.Game:
                    {
                        sGame.FixedUpdate(FixedDeltaTime);
                    }
                    break;

                    default:
                    { 
                    }
                    break;
                }
            }
        }

        switch (sState)
        {
            case State.SplashScreens:
            {
                sSplashScreens.Update(sDeltaTime);
                
                // The splash screens end themselves by changing state during their update, and are
                // disposed right away once that happens.
                if (sState != State.SplashScreens)
                {
                    TTUtils.SafeDispose<SplashScreens>(ref sSplashScreens);
                }
            }
            break;

            case State.Game:
            {
                sGame.Update(sDeltaTime);
            }
            break;

            default:
            {
            }
            break;
        }

        // Update for fade, this is a straggler after gui
        sGuiBGFade.Update(sDeltaTime);

        if (TTDebug.DeveloperMode)
        {
            UISystem.Update(sTouchDataList);
        }

        // Post update foor sorting out inputs
        sInputManager.UpdatePost();
    }

    /// <summary>
    /// Renders with premultiplied-alpha blending and stencil and scissor tests off, then restores
    /// those tests and switches back to ordinary source-alpha blending.
    /// </summary>
    public static void Render()
    {
        // Once our render frame count hits 0, increment by one, since
        // 0 would be an invalid value.
        sRenderFrameNum++;

        if (sRenderFrameNum == 0)
        {
            sRenderFrameNum++;
        }

        sGraphics.SetBlendFunc(BlendFuncMode.Add, BlendFuncFactor.One, BlendFuncFactor.OneMinusSrcAlpha);

        // The current stencil and scissor states are saved so the restore at the end puts back
        // whatever was set before.
        bool state_stencil = sGraphics.IsEnabled(EnableMode.StencilTest);
        bool state_scissor = sGraphics.IsEnabled(EnableMode.ScissorTest);

        sGraphics.Enable(EnableMode.StencilTest, false);
        sGraphics.Enable(EnableMode.ScissorTest, false);

        sGraphics.Clear(ClearMask.Color | ClearMask.Depth);

        switch (sState)
        {
            case State.SplashScreens:
            {
                sSplashScreens.Render();
            }
            break;

            case State.Game:
            {
                sGame.Render();
            }
            break;
        }

        // The background is drawn only when it is at least partly visible and its image loaded.
        if(sGuiBGFade.Alpha() > 0.0f && sBGImageResource != null)
        {
            sDrawing.SetLayer(Drawing.Layers.GuiBackground);

            GuiRect screenRect = new GuiRect(0.0f, 0.0f, 1.0f, 1.0f);

            ZalsaLix.Color imageColour = ZalsaLix.Color.white;
            imageColour.a = sGuiBGFade.Alpha();

            ResourceManager.TextureInfo textureInfo = sResourceManager.GetTextureInfo(sBGImageResource.mId);

            float aspectRatio = sDisplaySettings.AspectRatio();

            // Scale image to be full screen.
            float scale = screenRect.Height / textureInfo.mTexture2D.Height;
            
            float width = textureInfo.mTexture2D.Width * scale / aspectRatio;

            sDrawing.GuiImage(sBGImageResource.mId, new ZalsaLix.Vector2(screenRect.CentreX, screenRect.CentreY), width, screenRect.Height, imageColour);
        }

        sGuiSystem.Render();

        sDebugConsole.Render();

        // Called after the background, GUI and console draw calls, so the batched drawing they
        // produce is submitted together.
        sDrawing.RenderBatches();
        
        // Restore disabled states
        sGraphics.Enable(EnableMode.StencilTest, state_stencil);
        sGraphics.Enable(EnableMode.ScissorTest, state_scissor);
        // Sets the blend function to source-alpha blending for anything drawn afterwards,
        // including the UISystem.
        sGraphics.SetBlendFunc(BlendFuncMode.Add, BlendFuncFactor.SrcAlpha, BlendFuncFactor.OneMinusSrcAlpha);

        if (TTDebug.DeveloperMode)
        {
            // Render uisystem
            UISystem.Render();
        }
    }

    /// <summary>
    /// The setting is fetched once and cached, and later calls re-read its values into the same
    /// options object.
    /// </summary>
    public void ReadDebugGameOptions()
    {
        if (mDebugGameOptionsSetting == null) mDebugGameOptionsSetting = TTScript.Get("Debug.Game");

        TTScript.ReadSettings(sDebugGameOptions, mDebugGameOptionsSetting);
    }

    public void ReadDebugRenderOptions()
    {
        if (mDebugRenderOptionsSetting == null) mDebugRenderOptionsSetting = TTScript.Get("Debug.Render");

        TTScript.ReadSettings(sDebugRenderOptions, mDebugRenderOptionsSetting);
    }

    /// <summary>
    /// Zeroing sDeltaFrames and restarting sFrameTime means the time before the change is never
    /// turned into fixed game steps.
    /// </summary>
    public static void SetState(State state)
    {
        sState = state;

        sFrameTime = sStopwatch.ElapsedMilliseconds;
        sDeltaFrames = 0;
    }

    /// <summary>
    /// Once per second, turns summed stamps into per-frame means. mFPSLast is kept at least 1 so
    /// the division never divides by zero. The next rollover is set a fixed 1000 ms after the
    /// previous one, so after a long stall several consecutive calls roll over until it catches up.
    /// </summary>
    private void UpdateSystemProfiling()
    {
        // Update FPS
        long tickCount = sStopwatch.ElapsedMilliseconds;

        if (mFPSTime <= tickCount)
        {
            mFPSLast = TTMathf.Max(1, mFPSCount);
            mFPSTime = mFPSTime + 1000;
            mFPSCount = 0;

            for (int i = 0; i < (int)mProfileTime.Length; i++)
            {
                mProfileAverageTime[i] = mProfileTotalTime[i] / mFPSLast;
                mProfileTotalTime[i] = 0;
            }
        }
        else
        {
            mFPSCount++;
        }

        for (int i = 0; i < (int)mProfileTime.Length; i++)
        {
            // These sums add absolute timestamps; only differences between their averages are
            // meaningful.
            mProfileTotalTime[i] += mProfileTime[i];
        }
    }

    private void LogStatsCB(string[] parameters)
    {
        // With no argument this toggles logging; otherwise Boolean.Parse needs "true" or "false"
        // and throws on anything else.
        if (parameters.Length == 0) mDevLogStats = !mDevLogStats;
        else mDevLogStats = Boolean.Parse(parameters[0]);
    }

    private void DebugRenderCB(string[] parameters)
    {
        if (parameters.Length == 0)
        {
            // Same toggle-or-parse rule as LogStatsCB.
            sDebugRenderOptions.Enabled = !sDebugRenderOptions.Enabled;
        }
        else sDebugRenderOptions.Enabled = Boolean.Parse(parameters[0]);
    }

    private void SpeedCB(string[] parameters)
    {
        // Expects one number. For example, "2" gives 64 and "0.5" gives 16; the accumulator
        // restarts so leftover credit from the old speed is dropped.
        mGameSpeed = (int)((float)(GameSpeedNormal) * Single.Parse(parameters[0]));
        mGameSpeedCounter = 0;
    }

    private void NoiseCB(string[] parameters)
    {
        // Expects three numbers, passes them to the simplex noise generator and logs the result as
        // text.
        string str = SimplexNoise.Noise.Generate(Single.Parse(parameters[0]), Single.Parse(parameters[1]), Single.Parse(parameters[2])).ToString();

        TTDebug.LogLine(str);
    }
}
