/*
 * Drives the in-game heads-up display. It builds a fixed set of tappable HUD selections from
 * parallel tables indexed by HudID, plus a list of meter elements indexed by HudElements. Static
 * message, chatter, tutorial and story managers are shared by all code that posts text.
 * InitialiseApp wires script keywords, state observers, touch input and the player-death event
 * here, so it must run after construction; InitialiseLevel must run before
 * RenderSelectableHighlight. Each frame Update refreshes portal and docking availability,
 * repositions world-anchored selections, ticks every manager and runs the game-over flow. Touches
 * go to screen buttons first, then flora and player world buttons, then fall back to selecting the
 * player.
 */
using System;
using System.Collections.Generic;
using ZalsaLix;
using Tuna;
using D = GuiDefinitions.Defs;

public class HudManager
{
    /// <summary>
    /// Seconds a meter stays visible after its matching state change; each of these is passed to
    /// HudElement.Show by the listener for that state.
    /// </summary>
    private const float TERRAFORM_BANKED_METER_COLLECT_TIMEOUT = 2.0f;
    private const float DISCOVERED_METER_COLLECT_TIMEOUT = 2.0f;
    private const float CONQUERED_METER_COLLECT_TIMEOUT = 2.0f;
    private const float LEVELUP_NOTIFY_TIMEOUT = 2.0f;
    private const float PLAYER_HEALTH_METER_COLLECT_TIMEOUT = 2.0f;

    private const float PLAYER_TIMEOUT = -1.0f;

    /// <summary>
    /// Seconds Update waits after the most recent AddArtifactInfo before opening the
    /// collected-artifacts log; every new artifact restarts this wait.
    /// </summary>
    private const float ARTIFACT_DELAY_TIME = 0.5f;

    /// <summary>
    /// Text width handed to TextTracking.SetText for the death message in PlayerDeadListener.
    /// </summary>
    private const float ANIMATED_TEXT_WIDTH = 0.8f;

    /// <summary>
    /// Indexes into m_Elements, so the order must match the Add calls in the constructor;
    /// MaxElements (9) is the count the hide and show loops walk over m_Elements.
    /// </summary>
    private enum HudElements
    {
        HealthMeter = 0,
        EnergyMeter,
        StrengthMeter,
        SpeedMeter,
        TerraformMeter,
        LevelUp,
        DiscoverMeter,
        ConquerMeter,
        ArtifactKey,
        MaxElements
    }

    /// <summary>
    /// Static, so these managers are shared by every instance and by the static Add methods that
    /// script callbacks reach; Reset clears them, and Pause and Resume act only on these four.
    /// </summary>
    private static HudConsole s_HudConsole = new HudConsole();
    private static HudChatter s_HudChatter = new HudChatter();
    private static TutorialManager s_TutorialManager = new TutorialManager();
    private static StoryManager s_StoryManager = new StoryManager();

    /// <summary>
    /// Artifacts gathered since the log was last shown; Update clears it right after showing the
    /// HistoryLog.
    /// </summary>
    private static List<string> s_ArtifactInfo = new List<string>();
    /// <summary>
    /// Last text added to the console, used to drop an immediate repeat; cleared when the console
    /// has emptied and on Reset.
    /// </summary>
    private static string s_ConsoleLastMessage;
    /// <summary>
    /// Countdown in seconds; zero or below means no artifact log is pending.
    /// </summary>
    private static float s_ArtifactInfoTimeout;
    /// <summary>
    /// Most recent tutorial accepted by AddTutorial; while it is non-empty, Update shows the Help
    /// button and ShowLastTutorial can reopen it.
    /// </summary>
    private static string s_LastTutorial;

    // change the ordering here and the content data
    public enum HudID
    {
        /// <summary>
        /// Pause and Help are screen-space buttons. Fire through TargetTreesEnemies must stay
        /// contiguous because ShowHudPlayer tests that range. MAX_HUD_ID is the length every
        /// per-HUD table below must have.
        /// </summary>
        Pause = 0,
        Help,

        Fire,
        TargetTrees,
        TargetEnemies,
        TargetTreesEnemies,

        Docking,
        Portal,
        Terraform,

        Artifact1,
        Artifact2,
        Artifact3,
        Artifact4,
        Artifact5,

        MAX_HUD_ID
    };

    /// <summary>
    /// Returns the shared static list itself, so callers see later additions and the Clear done in
    /// Update.
    /// </summary>
    public System.Collections.Generic.List<string> CollectedArtifacts
    {
        get { return s_ArtifactInfo; }
    }


    // Instance Variables
    // ------------------------------------------------
    private String[] m_HudClasses = new String[]
    {
        "HudPause",
        "HudHelp",
        
        "HudFireControl",
        "HudTargetTrees",
        "HudTargetEnemies",
        "HudTargetTreesEnemies",

        "HudDocking",
        "HudPortal",
        "HudTerraform",

        "HudArtifact",
        "HudArtifact",
        "HudArtifact",
        "HudArtifact",
        "HudArtifact",
    };


    /// <summary>
    /// Selection category per HudID. The constructor branches on it: InterfaceElement entries are
    /// screen buttons, while InterfacePlayer and InterfaceFlora entries are cast to
    /// HudWorldSelection, so their classes must derive from it.
    /// </summary>
    private Selection.Types[] m_HudTypes = new Selection.Types[]
    {
        Selection.Types.InterfaceElement,
        Selection.Types.InterfaceElement,

        Selection.Types.InterfacePlayer,
        Selection.Types.InterfacePlayer,
        Selection.Types.InterfacePlayer,
        Selection.Types.InterfacePlayer,

        Selection.Types.InterfaceFlora,
        Selection.Types.InterfaceFlora,
        Selection.Types.InterfaceFlora,

        Selection.Types.InterfacePlayer,
        Selection.Types.InterfacePlayer,
        Selection.Types.InterfacePlayer,
        Selection.Types.InterfacePlayer,
        Selection.Types.InterfacePlayer,
    };


    /// <summary>
    /// Meaning depends on type. For world selections it is the angle offset around the root; for
    /// screen elements it is the x screen coordinate. The five artifact entries sit around −π
    /// radians, spread in steps of 0.6 (for example −π−0.6 and −π+1.2).
    /// </summary>
    private float[] m_HudRotationOffsets = new float[]
    {
        0.965f,
        0.895f,
        0.9f,
        -0.3f,
        0.3f,
        -0.9f,
        0.0f,
        0.0f,
        0.0f,
        (-1.0f * ((float)Math.PI)),
        (-1.0f * ((float)Math.PI)) - 0.6f,
        (-1.0f * ((float)Math.PI)) + 0.6f,
        (-1.0f * ((float)Math.PI)) + 1.2f,
        (-1.0f * ((float)Math.PI)) - 1.2f,
    };

    /// <summary>
    /// For world selections this multiplies the default distance offset, so 0.00 zeroes it for
    /// Docking, Portal and Terraform. For screen elements it is the y coordinate, placing Pause at
    /// (0.965, 0.06).
    /// </summary>
    private float[] m_HudDistanceOffsets = new float[]
    {
        0.06f,
        0.06f,
        1.25f,
        1.25f,
        1.25f,
        1.25f,
        0.00f,
        0.00f,
        0.00f,
        1.25f,
        1.25f,
        1.25f,
        1.25f,
        1.25f,
    };

    /// <summary>
    /// For world selections this multiplies the default root radius; for screen elements it is the
    /// hit radius itself.
    /// </summary>
    private float[] m_HudRadiusOffsets = new float[]
    {
        0.05f,
        0.05f,
        0.8f,
        0.8f,
        0.8f,
        0.8f,
        0.6f,
        1.0f,
        1.0f,
        1.0f,
        1.0f,
        1.0f,
        1.0f,
        1.0f,
    };

    /// <summary>
    /// Sprite name per HudID; every entry from Docking onward is an empty string.
    /// </summary>
    private String[] m_HudSpriteNames = new String[]
    {
        "Hud_Pause",
        "Hud_Help",
        "Hud_AttackNothing",
        "Hud_AttackTrees",
        "Hud_AttackSeeds",
        "Hud_AttackAll",
        "",
        "",
        "",
        "",
        "",
        "",
        "",
        "",
    };

    /// <summary>
    /// Filled once in the constructor, one per HudID, and the same objects are also registered in
    /// m_PlayerSelections for hit testing.
    /// </summary>
    private HudSelection[] m_HudSelections = new HudSelection[(int)HudID.MAX_HUD_ID];



    /// <summary>
    /// The player selection picked by touch; non-null means the player HUD is open. It is passed to
    /// every HUD selection's Update and checked by the terraform and health listeners.
    /// </summary>
    private Selection m_SelectedObject = null;
    private ColonyNameManager m_ColonyNameManager = null;

    /// <summary>
    /// Hit-test set holding only the HUD selections, kept apart from App.sSelectionManager, which
    /// OnTouch uses for world objects.
    /// </summary>
    private SelectionManager m_PlayerSelections = null;
    /// <summary>
    /// Created in InitialiseLevel and nulled in CleanUpLevel; RenderSelectableHighlight needs it to
    /// be set.
    /// </summary>
    private SpriteInstance m_SelectableHighlight = null;

    // FPO - small icon next to energy etc
    private List<HudElement> m_Elements = null;

    /// <summary>
    /// Shows the death message; Update waits for IsComplete before starting the second stage of
    /// game over.
    /// </summary>
    private TextTracking m_AnimatedText = null;

    // almost all access from flora
    private Flora m_NearestDockingTree = null;
    /// <summary>
    /// Refreshed every frame by UpdateVorticies from the active vortex; PortalListener branches on
    /// m_VortexType.
    /// </summary>
    private Vortex m_NearestVortex = null;
    private String m_VortexType = "";

    /// <summary>
    /// Set by PlayerDeadListener; cleared in Reset and in Update once a game-over popup has been
    /// created.
    /// </summary>
    private bool m_GameOver = false;

    /// <summary>
    /// Game-over popup; AutoDestroy is off so Update can read ButtonSelected before destroying it.
    /// </summary>
    private PopupTextPanel m_Popup;




    /// <summary>
    /// Builds the meter elements in HudElements order and one HudSelection per HudID from the
    /// parallel tables; listeners are not registered here but in InitialiseApp.
    /// </summary>
    public HudManager()
    {
        m_SelectedObject = null;

        m_ColonyNameManager = new ColonyNameManager();

        m_Elements = new List<HudElement>();

        m_AnimatedText = new TextTracking();

        m_Elements.Add(new HudHealthMeter());
        m_Elements.Add(new HudEnergyMeter());
        m_Elements.Add(new HudStrengthMeter());
        m_Elements.Add(new HudSpeedMeter());

        m_Elements.Add(new HudTerraformMeter());
        m_Elements.Add(new HudLevelUp());
        m_Elements.Add(new HudDiscoverProgressMeter());
        m_Elements.Add(new HudConquerProgressMeter());

        m_Elements.Add(new HudArtifactKey());
        
        // Hud Selections
        m_PlayerSelections = new SelectionManager();
        for (int i = 0; i < (int)HudID.MAX_HUD_ID; ++i)
        {
            // Type.GetType resolves the class from its plain name; an unresolvable name yields
            // null and CreateInstance then throws, so each m_HudClasses entry must name a loadable
            // HudSelection type.
            HudSelection lHud = (HudSelection)Activator.CreateInstance(Type.GetType(m_HudClasses[i]));
            lHud.Type = m_HudTypes[i];
            // ID records the HudID so the touch handlers can tell Pause from Help after a hit
            // test.
            lHud.ID = i;
            if (lHud.Type == Selection.Types.InterfacePlayer)
            {
                HudWorldSelection stats = (HudWorldSelection)lHud;
                stats.m_RootAngleOffset = m_HudRotationOffsets[i];
                // Distance and radius scale the values the selection already holds rather than
                // replacing them.
                stats.m_DistanceOffset *= m_HudDistanceOffsets[i];
                stats.m_RootRadiusOffset *= m_HudRadiusOffsets[i];
            }
            else if (lHud.Type == Selection.Types.InterfaceElement)
            {
                HudScreenSelection help = (HudScreenSelection)lHud;
                // Screen elements reuse the rotation and distance tables as x and y, so Help lands
                // at (0.895, 0.06) with radius 0.05.
                help.m_Position = new Vector2(m_HudRotationOffsets[i], m_HudDistanceOffsets[i]);
                help.m_Radius = m_HudRadiusOffsets[i];
            }
            else if (lHud.Type == Selection.Types.InterfaceFlora)
            {
                HudWorldSelection vortex = (HudWorldSelection)lHud;
                vortex.m_RootAngleOffset = m_HudRotationOffsets[i];
                vortex.m_DistanceOffset *= m_HudDistanceOffsets[i];
                vortex.m_RootRadiusOffset *= m_HudRadiusOffsets[i];
            }

            lHud.m_SpriteName = m_HudSpriteNames[i];
            m_HudSelections[i] = lHud;

            m_PlayerSelections.Add(lHud);
        }
    }

    /// <summary>
    /// Call once after construction. It registers script keywords, state observers, touch input and
    /// the death event, initialises every selection and element, then calls Reset so all state
    /// starts clean.
    /// </summary>
    public void InitialiseApp()
    {
        // HUD elements
        HudElement.InitialiseApp();

        // tutorials
        TTScript.AddKeywordDelegate("Message", MessageCB);
        TTScript.AddKeywordDelegate("StoryMessage", StoryMessageCB);
        TTScript.AddKeywordDelegate("StoryMessagePopup", StoryMessagePopupCB);
        TTScript.AddKeywordDelegate("LevelMessage", LevelMessageCB);
        TTScript.AddKeywordDelegate("Tutorial", TutorialCB);
        TTScript.AddKeywordDelegate("PlayerMessage", PlayerMessageCB);

        // Each listener runs when its StateManager state is set; several only show a meter, while
        // PortalListener changes player progress.
        App.sStateManager.AddObserver(StateManager.StateID.PlayerTerraformBanked, TerraformBankedListener);
        App.sStateManager.AddObserver(StateManager.StateID.PlayerLevelUp, LevelUpListener);
        App.sStateManager.AddObserver(StateManager.StateID.PlayerPortal, PortalListener);
        App.sStateManager.AddObserver(StateManager.StateID.PlayerDiscoveredColony, DiscoveredColonyListener);
        App.sStateManager.AddObserver(StateManager.StateID.PlayerConqueredColony, ConqueredColonyListener);
        App.sStateManager.AddObserver(StateManager.StateID.PlayerHealth, PlayerHealthListener);

        // OnTouch returns true to consume a touch.
        App.sInputManager.AddObserver(OnTouch);

        // listen for player death
        TTEventManager.AddListener("OnPlayerDeath", PlayerDeadListener, this);

        for (int i = 0; i < (int)HudID.MAX_HUD_ID; ++i)
        {
            m_HudSelections[i].Initialise();
        }

        for (int i = 0; i < m_Elements.Count; ++i)
        {
            m_Elements[i].Initialise();
        }


        Reset();
    }

    /// <summary>
    /// Creates the pulsing highlight sprite for the level; this must come before any
    /// RenderSelectableHighlight call.
    /// </summary>
    public void InitialiseLevel()
    {
        SpriteDef lSpriteDef;
        App.sSpriteManager.GetSpriteDef("Hud_SelectableHighlight", out lSpriteDef);
        m_SelectableHighlight = lSpriteDef.CreateSpriteInstance();
        lSpriteDef.ProcessSpriteInstance(m_SelectableHighlight);
    }

    /// <summary>
    /// Drops the highlight sprite and clears HUD state between levels.
    /// </summary>
    public void CleanUpLevel()
    {
        m_SelectableHighlight = null;
        Reset();
    }

    /// <summary>
    /// Returns every selection, manager and element to its start state and clears the selected
    /// player, last tutorial, console repeat guard and game-over flag; the artifact list and its
    /// countdown are left as they are.
    /// </summary>
    public void Reset()
    {
        for (int i = 0; i < (int)HudID.MAX_HUD_ID; ++i)
        {
            m_HudSelections[i].Reset();
        }

        s_LastTutorial = null;

        m_SelectedObject = null;
        s_ConsoleLastMessage = null;

        s_HudConsole.Reset();
        s_HudChatter.Reset();
        m_ColonyNameManager.Reset();
        s_TutorialManager.Reset();
        s_StoryManager.Reset();

        for (int i = 0; i < m_Elements.Count; ++i)
        {
            m_Elements[i].Reset();
        }

        m_AnimatedText.Reset();
        m_GameOver = false;
    }

    /// <summary>
    /// Only the four message managers are paused; meters, selections and the animated text keep
    /// updating.
    /// </summary>
    public void Pause()
    {
        s_StoryManager.Pause();
        s_TutorialManager.Pause();
        s_HudConsole.Pause();
        s_HudChatter.Pause();
    }

    public void Resume()
    {
        s_StoryManager.Resume();
        s_TutorialManager.Resume();
        s_HudConsole.Resume();
        s_HudChatter.Resume();
    }

    /// <summary>
    /// Handles a touch in screen coordinates and returns true when the HUD consumed it. While the
    /// game is paused it zeroes both thrust actions and lets the touch pass. Only Press events go
    /// on to the checks, which run in priority order: Pause/Help, player screen buttons, flora
    /// world buttons, player world buttons, then picking the player.
    /// </summary>
    private bool OnTouch(InputManager.TouchState state, float x, float y)
    {
        if (App.sGame.IsPaused == true)
        {
            // Zeroing thrust keeps this touch from also driving the ship.
            App.sInputManager.SetActionValue(InputAction.ActionTypes.Thrust, 0.0f);
            App.sInputManager.SetActionValue(InputAction.ActionTypes.Thrust2, 0.0f);
            return(false);
        }
        if (state != InputManager.TouchState.Press)
            return(false);

        if (IsSelectedDemoPause(x, y))
        {
            return (true);
        }

        if (IsSelectedHudPlayerInterfaceScreen(x, y))
        {
            return (true);
        }

        if (IsSelectedHudPlayerFlora(x, y))
        {
            HideHudPlayer();
            return(true);
        }

        // Runs the action of any player world button that was hit; its return value is ignored and
        // processing continues to hiding the player HUD.
        IsSelectedHudPlayerInterfaceWorld(x, y);

        HideHudPlayer();

        // convert screen to world space
        Vector2 point = App.sGame.mCamera.ScreenToWorld(new Vector2(x, y));

        // cast ray and return first selection
        Selection selected = App.sSelectionManager.GetAt(point, Selection.Types.Player);

        // Tapping the already-selected player closes it (the HUD was hidden just above); tapping
        // empty space clears the selection.
        if (selected == m_SelectedObject)
        {
            m_SelectedObject = null;
        }
        else if (selected != null)
        {
            m_SelectedObject = selected;

            // A dead ship still records the selection, but the HUD is not shown and thrust is left
            // alone.
            if (App.sGame.mPlayerShip != null && App.sGame.mPlayerShip.IsAlive == false)
            {
                return true;
            }

            ShowHudPlayer();
            App.sInputManager.SetActionValue(InputAction.ActionTypes.Thrust, 0.0f);
            App.sInputManager.SetActionValue(InputAction.ActionTypes.Thrust2, 0.0f);

            return true;
        }
        else
        {
            m_SelectedObject = null;
        }

        return false;
    }


    // UPDATE
    public void Update(float time)
    {
        // Hud Help
        if (App.sGame.mPlayerShip != null && App.sGame.mPlayerShip.IsAlive == true)
        {
            // demo
            m_HudSelections[(int)HudID.Pause].Show();

            // Pause shows whenever the ship is alive; Help shows only while a tutorial is stored,
            // so a tutorial accepted by AddTutorial reveals it on the next frame.
            if (!String.IsNullOrEmpty(s_LastTutorial))
            {
                m_HudSelections[(int)HudID.Help].Show();
            }
            else
            {
                m_HudSelections[(int)HudID.Help].Hide();
            }
        }



        // update the things we need
        UpdateVorticies();
        // Both run before UpdateHudPositions, which reads the nearest vortex and docking tree they
        // set.
        UpdateTrees();

        UpdateHudPositions(time);

        // A dead ship hides every selection and element each frame, after positions were updated.
        if (App.sGame.mPlayerShip.IsAlive == false)
        {
            HudHide();
        }

        s_HudConsole.Update(time);
        s_HudChatter.Update(time);
        m_ColonyNameManager.Update(time);

        s_TutorialManager.Update(time);
        s_StoryManager.Update(time);

        // show collected artifacts
        if (m_GameOver == false && s_ArtifactInfoTimeout > 0.0f)
        {
            // Example: two artifacts added 0.3 s apart restart the 0.5 s wait, so one log opens
            // 0.5 s after the second and covers both.
            s_ArtifactInfoTimeout -= time;
            if (s_ArtifactInfoTimeout <= 0.0f)
            {
                s_ArtifactInfoTimeout = 0.0f;

                // The CollectedArtifacts log is created and shown before the list is cleared.
                HistoryLog history = new HistoryLog();
                history.Create(HistoryLog.Modes.CollectedArtifacts);
                history.AutoPause = true;
                history.Show();

                s_ArtifactInfo.Clear();
            }
        }

        Colony.GetColony(App.sGame.mPlayerShip.mPosition);

        for (int i = 0; i < m_Elements.Count; ++i)
        {
            m_Elements[i].Update(time);
        }

        m_AnimatedText.Update(time);

        // Runs once a popup exists. The button choice is acted on only if the popup is already
        // closed when this block runs, and m_GameOver is cleared either way.
        if (m_GameOver == true && m_Popup != null)
        {
            if (m_Popup.IsClosed == true)
            {
                // Read the choice before Destroy, since the popup is discarded next.
                int lSelection = m_Popup.ButtonSelected;

                m_Popup.Destroy();
                m_Popup = null;

                switch (lSelection)
                {
                    case (int)D.GUI_ID_BUTTON_GENERIC_OK:
                        {
                            // The debug flag and respawn position are read before the old ship is
                            // trashed and Respawn is called.
                            bool lDebugLevel = App.sPlayerState.m_PlayerDebugLevelUp;
                            Vector2 lPosition = App.sPlayerState.RespawnPosition;

                            App.sGame.mPlayerShip.Trash();
                            // A fresh PlayerShip is created through the mob manager and activated
                            // at the saved respawn position.
                            App.sGame.mPlayerShip = (PlayerShip)App.sMobManager.Create("PlayerShip");
                            App.sGame.mPlayerShip.Activate(lPosition);

                            App.sPlayerState.Respawn();

                            if (lDebugLevel == true)
                            {
                                // Re-applies the debug level-up flag through the global parser
                                // after Respawn.
                                App.sGlobalParser.Parse("PlayerDebugLevelUp True", true, false);
                            }

                            // Undoes the Pause done in PlayerDeadListener.
                            Resume();
                        }
                        break;

                    case (int)D.GUI_ID_BUTTON_GENERIC_CANCEL:
                        // Cancel saves progress, then quits.
                        App.sPlayerState.SaveProgress(true);
                        App.sGame.Quit();
                        break;
                }
            }

            m_GameOver = false;
            return;
        }

        // Second stage of game over, once the death text finishes: PermaDeath erases progress and
        // quits; otherwise the continue/quit popup opens.
        if (m_GameOver == true &&
            m_AnimatedText.IsComplete == true)
        {
            if (App.sPlayerState.DifficultyMode == PlayerState.DifficultyModes.PermaDeath)
            {
                App.sPlayerState.EraseProgress();
                App.sGame.Quit();
                return;
            }


            float lAspect = App.sDisplaySettings.AspectRatio();

            m_Popup = new PopupTextPanel();

            // Width is 1/aspect, centred horizontally: at 16:9 (≈1.778) the width is ≈0.5625 and x
            // ≈0.219. The panel starts at y 0.5 with height 0.5.
            float lWidth = 1.0f / lAspect;
            m_Popup.Rect = new GuiRect((1.0f - lWidth) / 2.0f, 0.5f, lWidth, 0.5f, false);

            m_Popup.TitleText = "TEXT_GAMEOVER_POPUP_TITLE";
            m_Popup.BodyText = "TEXT_GAMEOVER_POPUP_BODY";
            m_Popup.ButtonOkText = "TEXT_GAMEOVER_POPUP_CONTINUE";
            m_Popup.ButtonCancelText = "TEXT_GAMEOVER_POPUP_QUIT";
            m_Popup.ButtonCount = 2;
            m_Popup.Create();
            m_Popup.AutoPause = true;
            m_Popup.Show();

            // Animates in from a relative offset of (0, 1) toward the rect's own position.
            m_Popup.Animation.Relative = new Vector2(0.0f, 1.0f);
            m_Popup.Animated = true;

            m_Popup.TargetPosition = m_Popup.Rect.Position;

            m_Popup.AutoDestroy = false;
        }
    }

    /// <summary>
    /// Draws the consoles, colony names, meters and death text, then switches to the ForegroundUI
    /// layer for every HUD selection.
    /// </summary>
    public void Render()
    {
        s_HudConsole.Render();
        s_HudChatter.Render();
        m_ColonyNameManager.Render();

        // front end stuff
        for (int i = 0; i < m_Elements.Count; ++i)
        {
            m_Elements[i].Render();
        }

        m_AnimatedText.Render();

        // HUD
        {
            // layers
            App.sDrawing.SetLayer(Drawing.Layers.ForegroundUI);

            for (int i = 0; i < (int)HudID.MAX_HUD_ID; ++i)
            {
                m_HudSelections[i].Render();
            }
        }
    }


    // Interactions
    private bool IsSelectedDemoPause(float x, float y)
    {
        // Only while the ship is alive. It tests screen elements and acts only on Pause or Help,
        // zeroing thrust when that button's OnSelectObject accepts the tap.
        if (App.sGame.mPlayerShip != null && App.sGame.mPlayerShip.IsAlive == true)
        {
            // use offsets from camera render (Hack)
            Vector2 point = new Vector2(x + 0.5f, y + 0.5f);

            // The touch point is shifted by 0.5 on each axis before testing against screen-element
            // positions.
            HudSelection lSelection = m_PlayerSelections.GetAt(point, Selection.Types.InterfaceElement) as HudSelection;
            if (lSelection != null && lSelection.ID == (int)HudID.Pause)
            {
                if (lSelection.OnSelectObject() == true)
                {
                    App.sInputManager.SetActionValue(InputAction.ActionTypes.Thrust, 0.0f);
                    App.sInputManager.SetActionValue(InputAction.ActionTypes.Thrust2, 0.0f);
                    return (true);
                }
            }
            else if (lSelection != null && lSelection.ID == (int)HudID.Help)
            {
                if (lSelection.OnSelectObject() == true)
                {
                    App.sInputManager.SetActionValue(InputAction.ActionTypes.Thrust, 0.0f);
                    App.sInputManager.SetActionValue(InputAction.ActionTypes.Thrust2, 0.0f);
                    return (true);
                }
            }
        }

        return (false);
    }

    /// <summary>
    /// Same screen-element test as IsSelectedDemoPause, but only while the player HUD is open, and
    /// it accepts any screen element.
    /// </summary>
    private bool IsSelectedHudPlayerInterfaceScreen(float x, float y)
    {
        // player is selected
        if (m_SelectedObject != null)
        {
            // use offsets from camera render (Hack)
            Vector2 point = new Vector2(x + 0.5f, y + 0.5f);

            HudSelection lSelection = m_PlayerSelections.GetAt(point, Selection.Types.InterfaceElement) as HudSelection;
            if (lSelection != null)
            {
                if (lSelection.OnSelectObject() == true)
                {
                    App.sInputManager.SetActionValue(InputAction.ActionTypes.Thrust, 0.0f);
                    App.sInputManager.SetActionValue(InputAction.ActionTypes.Thrust2, 0.0f);
                    return (true);
                }
            }
        }

        return (false);
    }

    /// <summary>
    /// Hit-tests the flora buttons in world space whether or not the player is selected; a hit that
    /// OnSelectObject accepts is marked selected and thrust is zeroed.
    /// </summary>
    private bool IsSelectedHudPlayerFlora(float x, float y)
    {
        // convert screen to world space
        Vector2 point = App.sGame.mCamera.ScreenToWorld(new Vector2(x, y));

        HudSelection lSelection = m_PlayerSelections.GetAt(point, Selection.Types.InterfaceFlora) as HudSelection;
        if (lSelection != null)
        {
            if (lSelection.OnSelectObject() == true)
            {
                App.sInputManager.SetActionValue(InputAction.ActionTypes.Thrust, 0.0f);
                App.sInputManager.SetActionValue(InputAction.ActionTypes.Thrust2, 0.0f);
                lSelection.SetIsSelected();
                return (true);
            }
        }

        return (false);
    }

    /// <summary>
    /// World-space hit test for the buttons placed around the player ship, only while the player
    /// HUD is open.
    /// </summary>
    private bool IsSelectedHudPlayerInterfaceWorld(float x, float y)
    {
        // player is selected
        if (m_SelectedObject != null)
        {
            // convert screen to world space
            Vector2 point = App.sGame.mCamera.ScreenToWorld(new Vector2(x, y));

            HudSelection lSelection = m_PlayerSelections.GetAt(point, Selection.Types.InterfacePlayer) as HudSelection;
            if (lSelection != null)
            {
                if (lSelection.OnSelectObject() == true)
                {
                    App.sInputManager.SetActionValue(InputAction.ActionTypes.Thrust, 0.0f);
                    App.sInputManager.SetActionValue(InputAction.ActionTypes.Thrust2, 0.0f);
                    lSelection.SetIsSelected();
                    return (true);
                }
            }
        }

        return (false);
    }

    /// <summary>
    /// Hides all non-flora selections but keeps Pause visible, and hides only elements whose
    /// BypassTime is true; flora buttons are left to UpdateHudPositions.
    /// </summary>
    private void HideHudPlayer()
    {
        for (int i = 0; i < (int)HudID.MAX_HUD_ID; ++i)
        {
            if (m_HudSelections[i].Type != Selection.Types.InterfaceFlora)
            {
                m_HudSelections[i].Hide();
            }
        }

        m_HudSelections[(int)HudID.Pause].Show();

        for (int i = 0; i < (int)HudElements.MaxElements; ++i)
        {
            if (m_Elements[i].BypassTime == true)
            {
                m_Elements[i].Hide();
            }
        }
    }

    /// <summary>
    /// Shows every meter with timeout −1 unless ShowHudStatistics exists and is false, then shows
    /// all non-flora buttons. The fire and target buttons also need ShowHudFilters to be absent or
    /// true; a missing setting counts as true.
    /// </summary>
    private void ShowHudPlayer()
    {
        {
            TTSetting lSetting = TTScript.Get("Global.Player.ShowHudStatistics");
            if (lSetting == null || lSetting.Boolean == true)
            {
                for (int i = 0; i < (int)HudElements.MaxElements; ++i)
                {
                    m_Elements[i].Show(-1.0f);
                }
            }
        }

        {
            TTSetting lSetting = TTScript.Get("Global.Player.ShowHudFilters");
            for (int i = 0; i < (int)HudID.MAX_HUD_ID; ++i)
            {
                if (m_HudSelections[i].Type != Selection.Types.InterfaceFlora)
                {
                    // show / hide controls if not in filter mode
                    if (i >= (int)HudID.Fire && i <= (int)HudID.TargetTreesEnemies)
                    {
                        if (lSetting == null || lSetting.Boolean == true)
                        {
                            m_HudSelections[i].Show();
                        }
                    }
                    else
                    {
                        m_HudSelections[i].Show();
                    }
                }
            }
        }

        // Demo mode hides the fire and target buttons again after they were shown.
        if (App.sDemoMode == true)
        {
            m_HudSelections[(int)HudID.Fire].Hide();
            m_HudSelections[(int)HudID.TargetTrees].Hide();
            m_HudSelections[(int)HudID.TargetEnemies].Hide();
            m_HudSelections[(int)HudID.TargetTreesEnemies].Hide();
        }
    }



    // Scene Logic
    //
    private void UpdateVorticies()
    {
        // Names, nearest vortex and type are cleared every frame, so they stay empty when no
        // vortex is active; PlayerPortalAvailable mirrors whether one is.
        bool lPortalTeleport = false;
        App.sGame.mLevelMapPanel.LevelVortexName = "";
        App.sGame.mLevelMapPanel.LevelVortexTypeName = "";

        m_NearestVortex = null;
        m_VortexType = "";

        Vortex lVortex = Vortex.sActiveVortex;
        
        if (lVortex != null)
        {
            App.sGame.mLevelMapPanel.LevelVortexName = lVortex.Name;
            App.sGame.mLevelMapPanel.LevelVortexTypeName = lVortex.mTypeName;

            lPortalTeleport = true;
            m_NearestVortex = lVortex;
            m_VortexType = lVortex.mTypeName;
        }

        App.sStateManager.Set(StateManager.StateID.PlayerPortalAvailable, lPortalTeleport);
    }

    private void UpdateTrees()
    {
        // Terraform availability is forced false every frame; docking is available only when there
        // is a nearest artifact tree and demo mode is off.
        App.sStateManager.Set(StateManager.StateID.PlayerTerraformAvailable, false);

        m_NearestDockingTree = App.sGame.mPlayerShip.mNearestArtifactTree;

        if (m_NearestDockingTree != null && App.sDemoMode == false)
        {
            App.sStateManager.Set(StateManager.StateID.PlayerDockingAvailable, true);
        }
        else
        {
            App.sStateManager.Set(StateManager.StateID.PlayerDockingAvailable, false);
        }
    }

    /// <summary>
    /// Anchors player buttons to the ship position and moves the Portal and Docking buttons to
    /// their targets or hides them. It then updates every selection with the current player
    /// selection. Flora entries other than Portal and Docking are not positioned here.
    /// </summary>
    private void UpdateHudPositions(float time)
    {
        for (int i = 0; i < (int)HudID.MAX_HUD_ID; ++i)
        {
            HudSelection lSelection = m_HudSelections[i];

            if (lSelection.Type == Selection.Types.InterfacePlayer)
            {
                HudWorldSelection lStats = (HudWorldSelection)lSelection;
                lStats.m_RootPosition = App.sGame.mPlayerShip.mPosition;
            }
            else if (lSelection.Type == Selection.Types.InterfaceFlora)
            {
                HudWorldSelection lVortex = (HudWorldSelection)lSelection;

                // portal
                if (i == (int)HudID.Portal)
                {
                    if (m_NearestVortex != null)
                    {
                        lVortex.Position = m_NearestVortex.mPosition;
                        lVortex.m_RootPosition = m_NearestVortex.mPosition;
                        lVortex.Show();
                    }
                    else
                    {
                        lVortex.Hide();
                    }
                }
                else if (i == (int)HudID.Docking)
                {
                    if (m_NearestDockingTree != null)
                    {
                        FloraLeaf lHeadLeaf = m_NearestDockingTree.mHeadLeaf;
                        Vector2 lPosition = lHeadLeaf.mStartPosition;
                        // Leaf direction is the sprite's attachment angle plus the leaf's current
                        // angle; lRight is lForward turned 90° anticlockwise.
                        float lAngle = lHeadLeaf.mSpriteDef.AttachmentAngle + lHeadLeaf.mCurrentAngle;

                        Vector2 lForward = new Vector2(TTMathf.Cos(lAngle), TTMathf.Sin(lAngle));
                        Vector2 lRight = new Vector2(-lForward.y, lForward.x);

                        // The fraction grown so far scales the attachment offset, so the point
                        // moves with the leaf's growth.
                        float lFraction = lHeadLeaf.mCurrentLength / lHeadLeaf.mTargetLength;

                        // Net effect: start + forward·ax·f − right·ay·f. Example: angle 0,
                        // attachment (10, 4), fraction 0.5 gives forward (1,0) and right (0,1),
                        // placing the button at start + (5, −2).
                        lPosition -= lForward * -lHeadLeaf.mSpriteInstance.mAttachmentPoint.x * lFraction;
                        lPosition -= lRight * lHeadLeaf.mSpriteInstance.mAttachmentPoint.y * lFraction;

                        lVortex.Position = lPosition;
                        lVortex.m_RootPosition = lPosition;
                        lVortex.Show();
                    }
                    else
                    {
                        lVortex.Hide();
                    }
                }
            }

            lSelection.Update(time, m_SelectedObject);
        }
    }

    /// <summary>
    /// Hides every selection and every element; Update calls this each frame while the ship is
    /// dead.
    /// </summary>
    private void HudHide()
    {
        for (int i = 0; i < (int)HudID.MAX_HUD_ID; ++i)
        {
            m_HudSelections[i].Hide();
        }

        for (int i = 0; i < (int)HudElements.MaxElements; ++i)
        {
            m_Elements[i].Hide();
        }
    }

    /// <summary>
    /// Animates the highlight's raw elements, then draws it at the given position rotated by π/4.
    /// Elements are taken in pairs, top-left then bottom-right, by the extra i++ in the loop body,
    /// and the first element's name picks the push direction.
    /// </summary>
    public void RenderSelectableHighlight(Vector2 position, float alpha)
    {
        SpriteInstance.RawLayer lLayer = m_SelectableHighlight.GetRawLayer("Anim");
        for (int i = 0; i < lLayer.mRawElements.Length; ++i)
        {
            SpriteInstance.RawElement lInTL = lLayer.mRawElements[i++];
            SpriteInstance.RawElement lInBR = lLayer.mRawElements[i];

            // sinwave offset
            float lOffset = (App.sGame.GameTimeMS % 1000) / 1000.0f * TTMathf.TWO_PI;
            // lOffset cycles once per second between 0 and 3. At GameTimeMS 1250, 250/1000·2π =
            // π/2 and sin = 1, so the offset is 3.
            lOffset = 1.5f + 1.5f * TTMathf.Sin(lOffset);

            if (lInTL.mElement.mName == "Up")
            {
                // Hotspots are rebuilt from each element's base hotspot on every call, so the
                // offset does not build up; names other than Up, Down and Right push along −x.
                lInTL.mHotspot.y = lInTL.mElement.Hotspot.y + lOffset;
                lInBR.mHotspot.y = lInBR.mElement.Hotspot.y + lOffset;
            }
            else if (lInTL.mElement.mName == "Down")
            {
                lInTL.mHotspot.y = lInTL.mElement.Hotspot.y - lOffset;
                lInBR.mHotspot.y = lInBR.mElement.Hotspot.y - lOffset;
            }
            else if (lInTL.mElement.mName == "Right")
            {
                lInTL.mHotspot.x = lInTL.mElement.Hotspot.x + lOffset;
                lInBR.mHotspot.x = lInBR.mElement.Hotspot.x + lOffset;
            }
            else
            {
                lInTL.mHotspot.x = lInTL.mElement.Hotspot.x - lOffset;
                lInBR.mHotspot.x = lInBR.mElement.Hotspot.x - lOffset;
            }
        }

        App.sDrawing.SetLayer(Drawing.Layers.ForegroundHint);
        m_SelectableHighlight.Render(position, 1.0f, TTMathf.PI_OVER_4, alpha, 1.0f);
    }

    // listener
    private void TerraformBankedListener(object state)
    {
        // only enable terraform meter if we are not showing player stats
        if (m_SelectedObject != null && m_SelectedObject.Type == Selection.Types.Player)
        {
            return;
        }

        m_Elements[(int)HudElements.TerraformMeter].Show(TERRAFORM_BANKED_METER_COLLECT_TIMEOUT);
    }

    /// <summary>
    /// Shows the level, energy, strength and speed meters for 2 s, logs and sounds the event, then
    /// queues a story message when a locale tag exists for the current specialisation and
    /// LevelUpIndex.
    /// </summary>
    private void LevelUpListener(object state)
    {
        m_Elements[(int)HudElements.LevelUp].Show(LEVELUP_NOTIFY_TIMEOUT);
        m_Elements[(int)HudElements.EnergyMeter].Show(LEVELUP_NOTIFY_TIMEOUT);
        m_Elements[(int)HudElements.StrengthMeter].Show(LEVELUP_NOTIFY_TIMEOUT);
        m_Elements[(int)HudElements.SpeedMeter].Show(LEVELUP_NOTIFY_TIMEOUT);

        AddMessage("TEXT_MESSAGE_LEVEL_UP");
        App.sSoundManager.Play("LevelUp", 1.0f, 0.0f, false, false);

        string lAttribute = "";

        switch (App.sPlayerState.AttributeSpecialisation)
        {
            case Attributes.Types.Energy:
                lAttribute = "ENERGY";
                break;

            case Attributes.Types.Strength:
                lAttribute = "STRENGTH";
                break;

            case Attributes.Types.Speed:
                lAttribute = "SPEED";
                break;
        }

        // Example: Strength at LevelUpIndex 3 gives TEXT_LEVELUP_STRENGTH_3 and
        // TEXT_LEVELUP_STRENGTH_IMAGE; with no specialisation the attribute is empty, giving
        // TEXT_LEVELUP__3.
        string lTag = "TEXT_LEVELUP_" + lAttribute + "_" + App.sPlayerState.LevelUpIndex;
        string lImage = "TEXT_LEVELUP_" + lAttribute + "_IMAGE";

        if (App.sLocale.Contains(lTag) == true)
        {
            string lMessage = "";
            if (App.sLocale.Contains(lImage) == true)
            {
                // The image key is resolved to text here, while the tag itself is appended
                // unresolved.
                lMessage += App.sLocale.GetText(lImage);
                lMessage += " ";
            }

            lMessage += lTag;
            AddStoryMessage(lMessage);
        }
    }

    /// <summary>
    /// Runs when the player uses a portal and acts on the m_VortexType captured by the last
    /// UpdateVorticies. Start vortices lock a path only when no specialisation is chosen and that
    /// path is unfinished. End vortices mark the path done and send the player back to the hub.
    /// </summary>
    private void PortalListener(object state)
    {
        if (m_VortexType == "VortexEnergyStart")
        {
            if (App.sPlayerState.AttributeSpecialisation == Attributes.Types.None &&
                 App.sPlayerState.IsEnergyPathComplete() == false)
            {
                App.sPlayerState.AttributeSpecialisation = Attributes.Types.Energy;
                App.sPlayerState.GameState = PlayerState.GameStates.LockedPathEnergy;
                App.sPlayerState.AttackMode = PlayerState.AttackModes.All;
                App.sStateManager.Set(StateManager.StateID.PlayerFireControl, true);
                App.sStateManager.Set(StateManager.StateID.PlayerTargetTrees, true);
                App.sStateManager.Set(StateManager.StateID.PlayerTargetEnemies, true);
                App.sPlayerState.SetLevelUp(1);
            }
        }
        else if (m_VortexType == "VortexStrengthStart")
        {
            if (App.sPlayerState.AttributeSpecialisation == Attributes.Types.None &&
                 App.sPlayerState.IsStrengthPathComplete() == false)
            {
                App.sPlayerState.AttributeSpecialisation = Attributes.Types.Strength;
                App.sPlayerState.GameState = PlayerState.GameStates.LockedPathStrength;
                App.sPlayerState.AttackMode = PlayerState.AttackModes.All;
                App.sStateManager.Set(StateManager.StateID.PlayerFireControl, true);
                App.sStateManager.Set(StateManager.StateID.PlayerTargetTrees, true);
                App.sStateManager.Set(StateManager.StateID.PlayerTargetEnemies, true);
                App.sPlayerState.SetLevelUp(1);
            }
        }
        else if (m_VortexType == "VortexSpeedStart")
        {
            if (App.sPlayerState.AttributeSpecialisation == Attributes.Types.None &&
                 App.sPlayerState.IsSpeedPathComplete() == false)
            {
                App.sPlayerState.AttributeSpecialisation = Attributes.Types.Speed;
                App.sPlayerState.GameState = PlayerState.GameStates.LockedPathSpeed;
                App.sPlayerState.AttackMode = PlayerState.AttackModes.All;
                App.sStateManager.Set(StateManager.StateID.PlayerFireControl, true);
                App.sStateManager.Set(StateManager.StateID.PlayerTargetTrees, true);
                App.sStateManager.Set(StateManager.StateID.PlayerTargetEnemies, true);
                App.sPlayerState.SetLevelUp(1);
            }
        }
        else if (m_VortexType == "VortexEnergyEnd")
        {
            // If every path is now complete, the game moves to Ending with GameOver set. Otherwise
            // energy, specialisation, level and equipped artifacts are reset for the next path.
            App.sPlayerState.SetEnergyPathComplete();
            App.sPlayerState.GameState = PlayerState.GameStates.SelectNextPath;

            App.sPlayerState.ReturnToHub = true;

            // complete game?
            if (App.sPlayerState.IsGameComplete() == true)
            {
                App.sPlayerState.GameState = PlayerState.GameStates.Ending;
                App.sPlayerState.GameOver = true;
            }
            else
            {
                App.sPlayerState.SetEnergy(0.0f, false);
                App.sPlayerState.AttackMode = PlayerState.AttackModes.All;
                App.sStateManager.Set(StateManager.StateID.PlayerFireControl, true);
                App.sStateManager.Set(StateManager.StateID.PlayerTargetTrees, true);
                App.sStateManager.Set(StateManager.StateID.PlayerTargetEnemies, true);
                App.sPlayerState.AttributeSpecialisation = Attributes.Types.None;
                App.sPlayerState.SetLevelUp(0);

                App.sPlayerState.ArtifactUnequipAll();
                App.sStateManager.Set(StateManager.StateID.PlayerArtifactsEquipped, true);
            }
        }
        else if (m_VortexType == "VortexStrengthEnd")
        {
            App.sPlayerState.SetStrengthPathComplete();
            App.sPlayerState.GameState = PlayerState.GameStates.SelectNextPath;

            App.sPlayerState.ReturnToHub = true;

            // complete game?
            if (App.sPlayerState.IsGameComplete() == true)
            {
                App.sPlayerState.GameState = PlayerState.GameStates.Ending;
                App.sPlayerState.GameOver = true;
            }
            else
            {
                App.sPlayerState.SetEnergy(0.0f, false);
                App.sPlayerState.AttackMode = PlayerState.AttackModes.All;
                App.sStateManager.Set(StateManager.StateID.PlayerFireControl, true);
                App.sStateManager.Set(StateManager.StateID.PlayerTargetTrees, true);
                App.sStateManager.Set(StateManager.StateID.PlayerTargetEnemies, true);
                App.sPlayerState.AttributeSpecialisation = Attributes.Types.None;
                App.sPlayerState.SetLevelUp(0);

                App.sPlayerState.ArtifactUnequipAll();
                App.sStateManager.Set(StateManager.StateID.PlayerArtifactsEquipped, true);
            }
        }
        else if (m_VortexType == "VortexSpeedEnd")
        {
            App.sPlayerState.SetSpeedPathComplete();
            App.sPlayerState.GameState = PlayerState.GameStates.SelectNextPath;

            App.sPlayerState.ReturnToHub = true;

            // complete game?
            if (App.sPlayerState.IsGameComplete() == true)
            {
                App.sPlayerState.GameState = PlayerState.GameStates.Ending;
                App.sPlayerState.GameOver = true;
            }
            else
            {
                App.sPlayerState.SetEnergy(0.0f, false);
                App.sPlayerState.AttackMode = PlayerState.AttackModes.All;
                App.sStateManager.Set(StateManager.StateID.PlayerFireControl, true);
                App.sStateManager.Set(StateManager.StateID.PlayerTargetTrees, true);
                App.sStateManager.Set(StateManager.StateID.PlayerTargetEnemies, true);
                App.sPlayerState.AttributeSpecialisation = Attributes.Types.None;
                App.sPlayerState.SetLevelUp(0);

                App.sPlayerState.ArtifactUnequipAll();
                App.sStateManager.Set(StateManager.StateID.PlayerArtifactsEquipped, true);
            }
        }

        // Sets the continue point to the hub level named by the LevelHint.Root setting, at the
        // last vortex used there.
        if (App.sPlayerState.IsReturnToHub() == true)
        {
            TTSetting lSetting = TTScript.Get("LevelHint.Root");
            App.sPlayerState.SetContinue(lSetting.String, App.sPlayerState.GetLevelLastVortex(lSetting.String));
        }

        // Every portal use, whatever the vortex type, ends by raising PlayerLevelMap.
        App.sStateManager.Set(StateManager.StateID.PlayerLevelMap, true);
    }

    /// <summary>
    /// Ignores the event while no colonies are discovered. Finding all of them plays a distinct
    /// sound and may post a random level message; otherwise a plain sound plays. In both cases the
    /// discover meter and a console line follow.
    /// </summary>
    private void DiscoveredColonyListener(object state)
    {
        int lDiscoveredColonyCount = Colony.sDiscoveredPlayerColonyCount;
        if (lDiscoveredColonyCount == 0)
        {
            return;
        }

        if (Colony.PlayerDiscoveredAllColonies == true)
        {
            App.sSoundManager.Play("OnAllColonyDiscover", 1.0f, 0.0f, false, false);

            int lTotalArray = 0;
            {
                // Counts consecutive locale keys from TEXT_DISCOVEREDCOLONIES_1 until one is
                // missing. With keys _1 to _4 present, lTotalArray is 4 and the tag below uses
                // Rand(3) + 1.
                int lIndex = 1;
                while (App.sLocale.Contains("TEXT_DISCOVEREDCOLONIES_" + lIndex))
                {
                    ++lIndex;
                    ++lTotalArray;
                }
            }

            string lTag = "TEXT_DISCOVEREDCOLONIES_" + (App.sRandom.Rand(lTotalArray - 1) + 1); // don't involve maximum probability word
            string lImage = "TEXT_DISCOVEREDCOLONIES_IMAGE";
            if (App.sLocale.Contains(lTag) == true)
            {
                string lMessage = "";
                if (App.sLocale.Contains(lImage) == true)
                {
                    lMessage += App.sLocale.GetText(lImage);
                    lMessage += " ";
                }

                lMessage += lTag;
                AddLevelMessage(lMessage);
            }
        }
        else
        {
            App.sSoundManager.Play("OnColonyDiscover", 1.0f, 0.0f, false, false);
        }

        m_Elements[(int)HudElements.DiscoverMeter].Show(DISCOVERED_METER_COLLECT_TIMEOUT);

        int lTotalColonyCount = Colony.sInitialHiddenPlayerColonyCount;
        // The locale text is formatted with the discovered count as argument 0 and the initial
        // hidden count as argument 1.
        string lMessageOut = String.Format(App.sLocale.GetText("TEXT_MESSAGE_COLONIES_FOUND"), lDiscoveredColonyCount, lTotalColonyCount);
        AddMessage(lMessageOut);
    }

    /// <summary>
    /// Mirror of DiscoveredColonyListener for conquests, using conquered and initial enemy colony
    /// counts and the TEXT_CONQUEREDCOLONIES_ keys.
    /// </summary>
    private void ConqueredColonyListener(object state)
    {
        int lConqueredColonyCount = Colony.sConqueredColonyCount;
        if (lConqueredColonyCount == 0)
        {
            return;
        }
        if (Colony.PlayerConqueredAllColonies == true)
        {
            App.sSoundManager.Play("OnAllColonyConquer", 1.0f, 0.0f, false, false);

            int lTotalArray = 0;
            {
                int lIndex = 1;
                while (App.sLocale.Contains("TEXT_CONQUEREDCOLONIES_" + lIndex))
                {
                    ++lIndex;
                    ++lTotalArray;
                }
            }

            string lTag = "TEXT_CONQUEREDCOLONIES_" + (App.sRandom.Rand(lTotalArray - 1) + 1); // don't involve maximum probability word
            string lImage = "TEXT_CONQUEREDCOLONIES_IMAGE";
            if (App.sLocale.Contains(lTag) == true)
            {
                string lMessage = "";
                if (App.sLocale.Contains(lImage) == true)
                {
                    lMessage += App.sLocale.GetText(lImage);
                    lMessage += " ";
                }

                lMessage += lTag;
                AddLevelMessage(lMessage);
            }
        }
        else
        {
            App.sSoundManager.Play("OnColonyConquer", 1.0f, 0.0f, false, false);
        }

        m_Elements[(int)HudElements.ConquerMeter].Show(CONQUERED_METER_COLLECT_TIMEOUT);

        int lTotalColonyCount = Colony.sInitialEnemyColonyCount;
        string lMessageOut = String.Format(App.sLocale.GetText("TEXT_MESSAGE_COLONIES_CONQUERED"), lConqueredColonyCount, lTotalColonyCount);
        AddMessage(lMessageOut);
    }

    private void PlayerHealthListener(object state)
    {
        // only enable health meter if we are not showing player stats
        if (m_SelectedObject != null && m_SelectedObject.Type == Selection.Types.Player)
        {
            return;
        }

        m_Elements[(int)HudElements.HealthMeter].Show(PLAYER_HEALTH_METER_COLLECT_TIMEOUT);
    }

    /// <summary>
    /// Starts game over: shows the death text at screen centre, sets m_GameOver for Update and
    /// pauses the message managers.
    /// </summary>
    private void PlayerDeadListener(string ev, object sender, object[] data)
    {
        m_AnimatedText.SetText(App.sLocale.GetText("TEXT_PLAYER_DEATH"), ANIMATED_TEXT_WIDTH);
        m_AnimatedText.SetPosition(new Vector2(0.5f, 0.5f));
        m_AnimatedText.SetTime(0.1f, 2.0f, 2.0f);
        m_AnimatedText.SetSize(2.0f, 3.0f);

        m_GameOver = true;

        Pause();
    }


    // tutorials
    private static void MessageCB(String[] parameters)
    {
        // Script parameters arrive as name/value pairs, and Text (case-insensitive) takes the next
        // entry. Any other name throws, a missing Text throws, and a trailing Text with no value
        // steps past the array end and throws.
        String lText = null;

        // process
        for (int i = 0; i < parameters.Length; ++i)
        {
            String lName = parameters[i];

            if (String.Compare(lName, "Text", true) == 0) { lText = parameters[++i]; }
            else { throw new System.Exception("Message: Unknown Parameter:" + lName); }
        }

        if (lText == null) { throw new System.Exception("Message: Missing Text parameter"); }

        AddMessage(lText);
    }

    /// <summary>
    /// A repeat of the last message is dropped unless the console has emptied since. Accepted text
    /// is recorded through AddLogBin, then word-wrapped to the console width and added one line at
    /// a time.
    /// </summary>
    public static void AddMessage(String text)
    {
        // flush console
        if (s_HudConsole.IsEmpty() == true)
        {
            s_ConsoleLastMessage = null;
        }

        // remove repeat messages
        if (s_ConsoleLastMessage != null && s_ConsoleLastMessage == text)
        {
            return;
        }

        App.sPlayerState.AddLogBin(text);
        s_ConsoleLastMessage = text;

        TextFormatter lFormatter = new TextFormatter(ResourceManager.sFonts);
        lFormatter.SetText(text, s_HudConsole.Width, s_HudConsole.FontScale, true, TextFormatter.Justify.Centre, TextFormatter.Anchor.Centre | TextFormatter.Anchor.Top);

        for (int i = 0; i < lFormatter.NumberOfLines(); ++i)
        {
            s_HudConsole.Add(new HudConsoleLineText(lFormatter.GetLine(i)));
        }
    }


    /// <summary>
    /// Same Text parameter parsing as MessageCB, then queues a story message.
    /// </summary>
    private static void StoryMessageCB(String[] parameters)
    {
        String lText = null;

        // process
        for (int i = 0; i < parameters.Length; ++i)
        {
            String lName = parameters[i];

            if (String.Compare(lName, "Text", true) == 0) { lText = parameters[++i]; }
            else { throw new System.Exception("StoryMessage: Unknown Parameter:" + lName); }
        }

        if (lText == null) { throw new System.Exception("StoryMessage: Missing Text parameter"); }

        AddStoryMessage(lText);
    }

    /// <summary>
    /// Queues the text in the chatter only when AddStoryBin returns true for it.
    /// </summary>
    public static void AddStoryMessage(String text)
    {
        if (App.sPlayerState.AddStoryBin(text) == true)
        {
            s_HudChatter.Queue(text);
        }
    }

    /// <summary>
    /// Same Text parameter parsing as MessageCB, for popup story messages.
    /// </summary>
    private static void StoryMessagePopupCB(String[] parameters)
    {
        String lText = null;

        // process
        for (int i = 0; i < parameters.Length; ++i)
        {
            String lName = parameters[i];

            if (String.Compare(lName, "Text", true) == 0) { lText = parameters[++i]; }
            else { throw new System.Exception("StoryMessagePopup: Unknown Parameter:" + lName); }
        }

        if (lText == null) { throw new System.Exception("StoryMessagePopup: Missing Text parameter"); }

        AddStoryMessagePopup(lText);
    }

    /// <summary>
    /// The bin is keyed on a _FORMAT variant while the story manager gets the original text:
    /// TALE_A_POPUP becomes TALE_A_FORMAT. The last six characters, the length of _POPUP, are
    /// removed; text without _POPUP is ignored.
    /// </summary>
    public static void AddStoryMessagePopup(String text)
    {
        if (text.Contains("_POPUP"))
        {
            string lTag = text.Substring(0, text.Length - 6) + "_FORMAT";
            if (App.sPlayerState.AddStoryBin(lTag) == true)
            {
                s_StoryManager.Add(text);
            }
        }
    }

    /// <summary>
    /// Same Text parameter parsing as MessageCB, for level messages.
    /// </summary>
    private static void LevelMessageCB(String[] parameters)
    {
        String lText = null;

        // process
        for (int i = 0; i < parameters.Length; ++i)
        {
            String lName = parameters[i];

            if (String.Compare(lName, "Text", true) == 0) { lText = parameters[++i]; }
            else { throw new System.Exception("LevelMessage: Unknown Parameter:" + lName); }
        }

        if (lText == null) { throw new System.Exception("LevelMessage: Missing Text parameter"); }

        AddLevelMessage(lText);
    }

    /// <summary>
    /// Like AddStoryMessage, but gated by the log bin instead of the story bin.
    /// </summary>
    public static void AddLevelMessage(String text)
    {
        if (App.sPlayerState.AddLogBin(text) == true)
        {
            s_HudChatter.Queue(text);
        }
    }

    /// <summary>
    /// Picks an attribute from the first letter: E gives energy, T gives none, S followed by t
    /// gives strength, any other S gives speed, and anything else or empty stays None. Example:
    /// Strength2 gives TEXT_DATACANNISTER_STRENGTH_IMAGE and TEXT_DATACANNISTER_STRENGTH2_BODY.
    /// </summary>
    public static void AddDataMessage(String text)
    {
        Attributes.Types tag = Attributes.Types.None;

        if (!String.IsNullOrEmpty(text))
        {
            switch (text[0])
            {
                case 'E':
                case 'e':
                    tag = Attributes.Types.Energy;
                    break;

                case 't':
                case 'T':
                    tag = Attributes.Types.None;
                    break;

                case 's':
                case 'S':
                    {
                        if (text.Length > 1 && (text[1] == 't' || text[1] == 'T'))
                        {
                            tag = Attributes.Types.Strength;
                        }
                        else
                        {
                            tag = Attributes.Types.Speed;
                        }
                    }
                    break;
            }
        }

        string lTagName = System.Enum.GetName(typeof(Attributes.Types), tag);

        string lImage = App.sLocale.GetText("TEXT_DATACANNISTER_" + lTagName.ToUpper() + "_IMAGE");
        // A null text throws here; an empty one gives the key TEXT_DATACANNISTER__BODY.
        string lMessage = App.sLocale.GetText("TEXT_DATACANNISTER_" + text.ToUpper() + "_BODY");

        s_HudChatter.Queue(lImage + " " + lMessage);
    }

    /// <summary>
    /// Same parsing, then prefixes an image key built from the specialisation: with Speed, hello
    /// becomes IMAGE_PlayerSpeed hello; with none, IMAGE_PlayerNone hello.
    /// </summary>
    private static void PlayerMessageCB(String[] parameters)
    {
        String lText = null;

        // process
        for (int i = 0; i < parameters.Length; ++i)
        {
            String lName = parameters[i];

            if (String.Compare(lName, "Text", true) == 0) { lText = parameters[++i]; }
            else { throw new System.Exception("PlayerMessage: Unknown Parameter:" + lName); }
        }

        if (lText == null) { throw new System.Exception("PlayerMessage: Missing Text parameter"); }

        string lTag = "None";
        switch (App.sPlayerState.AttributeSpecialisation)
        {
            case Attributes.Types.Energy:
                lTag = "Energy";
                break;

            case Attributes.Types.Strength:
                lTag = "Strength";
                break;

            case Attributes.Types.Speed:
                lTag = "Speed";
                break;
        }

        AddStoryMessage("IMAGE_Player" + lTag + " " + lText);
    }

    /// <summary>
    /// Each call appends and restarts the 0.5 s countdown that Update uses to batch artifacts into
    /// one log.
    /// </summary>
    public static void AddArtifactInfo(string artifact)
    {
        s_ArtifactInfo.Add(artifact);

        s_ArtifactInfoTimeout = ARTIFACT_DELAY_TIME;
    }

    /// <summary>
    /// Same Text parameter parsing as MessageCB, for tutorials.
    /// </summary>
    private static void TutorialCB(String[] parameters)
    {
        String lText = null;

        // process
        for (int i = 0; i < parameters.Length; ++i)
        {
            String lName = parameters[i];

            if (String.Compare(lName, "Text", true) == 0) { lText = parameters[++i]; }
            else { throw new System.Exception("Tutorial: Unknown Parameter:" + lName); }
        }

        if (lText == null) { throw new System.Exception("Tutorial: Missing Text parameter"); }

        AddTutorial(lText);
    }

    /// <summary>
    /// s_LastTutorial changes only when AddTutorialBin accepts the text, which also makes Update
    /// show the Help button.
    /// </summary>
    public static void AddTutorial(String text)
    {
        if (App.sPlayerState.AddTutorialBin(text) == true)
        {
            s_TutorialManager.Add(text);

            s_LastTutorial = text;
        }
    }

    /// <summary>
    /// Reopens the stored tutorial in a formatted popup. When _FORMAT appears, the last seven
    /// characters (the length of _FORMAT) are swapped for _TITLE, so TUT_DOCK_FORMAT gives the
    /// title key TUT_DOCK_TITLE.
    /// </summary>
    public void ShowLastTutorial()
    {
        if (String.IsNullOrEmpty(s_LastTutorial))
        {
            return;
        }

        string lTitle = s_LastTutorial;
        if (lTitle.Contains("_FORMAT"))
        {
            lTitle = lTitle.Substring(0, lTitle.Length - 7) + "_TITLE";
        }

        PopupTextFmtPanel lPopup = new PopupTextFmtPanel();
        lPopup.Title = lTitle;
        lPopup.Content = s_LastTutorial;
        lPopup.Create();
        lPopup.Show();
    }
}
