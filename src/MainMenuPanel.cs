using System;
using ZalsaLix;

public class MainMenuPanel : GuiPanel
{
    /// <summary>
    /// Set by NewGame and ContinueGame. While it is true, Update waits for the sound fade-out to
    /// finish, then calls StartGame and clears it.
    /// </summary>
    bool m_Exit = false;
    /// <summary>
    /// Raised by Show so the next completed fade-in starts the music. Update clears it after that
    /// fade-in, whether or not music was started.
    /// </summary>
    bool m_StartMusic = false;
    /// <summary>
    /// True while the front-end stream is playing, so coming back to the menu from a sub-menu does
    /// not restart it. It is cleared when the stream is stopped before StartGame.
    /// </summary>
    bool m_MusicActive = false;
    /// <summary>
    /// Drives the whole panel's Alpha. m_FadeLogo below only sets the logo's colour alpha, so the
    /// logo can fade on its own, as NewGameDifficulty does.
    /// </summary>
    FadeHelper m_Fade = new FadeHelper(FadeHelper.Transition.EaseOut, FadeHelper.Transition.EaseIn, 0.75f);
    FadeHelper m_FadeLogo = new FadeHelper(FadeHelper.Transition.EaseOut, FadeHelper.Transition.EaseIn, 0.75f);
    /// <summary>
    /// Refreshed on every Show from the player state. It gates the Continue button and decides
    /// whether New Game asks before erasing.
    /// </summary>
    bool m_ProfileExists = false;
    
    /// <summary>
    /// Steps of the pending menu action. None lets a completed fade-in re-enable input. NewGameWait
    /// has no case in Update's switch, so the menu idles there until NewGameProceed is called.
    /// </summary>
    enum RequestState
    {
        None,
        ContinueGame,
        NewGame,
        NewGameConfirmErase,
        NewGameWait,
        NewGameProceed
    };
    RequestState m_Request = RequestState.None;
    PopupTextPanel m_Popup = null;
    /// <summary>
    /// Chosen before StartGame runs. NewGame sets the loading panel's StartGame flag, ContinueGame
    /// loads ContinueLevelName, and None sets neither.
    /// </summary>
    RequestState m_StartMode = RequestState.None;

    public MainMenuPanel()
        : base(1)
    {
    }

    public override void Update(float time)
    {
        base.Update(time);

        // While the debug QuickStart option is set, every Update skips the menu flow and the music
        // fade-out and calls StartGame directly as a new game.
        if (App.sDebugGameOptions.QuickStart)
        {
            m_StartMode = RequestState.NewGame;
            StartGame();
        }

        m_Fade.Update(time);
        m_FadeLogo.Update(time);
        Alpha = m_Fade.Alpha();

        GuiImage logo = Find(GuiIds.MainMenu_Logo) as GuiImage;
        logo.Colour = new Color(1.0f, 1.0f, 1.0f, m_FadeLogo.Alpha());

        // The game starts only when an exit was requested and the music fade-out has finished, so
        // the front-end stream is stopped before the loading panel is shown.
        if (App.sSoundManager.IsFadeOutComplete() && m_Exit)
        {
            m_MusicActive = false;
            App.sSoundManager.StopStream();
            StartGame();
            m_Exit = false;
        }

        if (m_Fade.IsComplete())
        {
            if (m_Fade.IsFadingIn())
            {
                // Input is re-enabled only when no request is pending, so a popup or the
                // difficulty step keeps the menu locked after fading in.
                if (m_Request == RequestState.None)
                {
                    Disabled = false;
                }

                // Music starts at most once per Show. m_MusicActive stops a second PlayStreamGroup
                // when the stream is already running.
                if (!m_MusicActive && m_StartMusic)
                {
                    App.sSoundManager.FadeIn();
                    App.sSoundManager.PlayStreamGroup("FrontEnd", false);
                    m_MusicActive = true;
                }
                m_StartMusic = false;
            }
            else if (m_Fade.IsFadingOut())
            {
                // A finished fade-out switches the panel inactive, and only Show sets Active
                // again.
                Active = false;
            }
        }

        // OnMessage sets requests and they are handled here on a later Update. Each resolved
        // branch either hands off to another flow or sets Disabled to false to give input back.
        switch (m_Request)
        {
            case RequestState.ContinueGame:
                m_Request = RequestState.None;
                // The profile flag is checked again here. Without a profile, input is simply
                // returned.
                if (m_ProfileExists)
                {
                    ContinueGame();
                }
                else
                {
                    Disabled = false;
                }
                break;
            case RequestState.NewGame:
                // An existing profile would be erased, so a two-button confirmation popup is shown
                // and the request waits in NewGameConfirmErase. Without a profile it goes straight
                // to difficulty selection.
                if (m_ProfileExists)
                {
                    float aspect = App.sDisplaySettings.AspectRatio();

                    m_Popup = new PopupTextPanel();

                    // Width 1/aspect is centred horizontally. For example, a 16:9 aspect of about
                    // 1.778 gives width 0.5625 and x (1 - 0.5625) / 2 = 0.21875, with the popup
                    // filling the lower half from y 0.5.
                    float width = 1.0f / aspect;
                    m_Popup.Rect = new GuiRect((1.0f - width) / 2, 0.5f, width, 0.5f);
                    m_Popup.TitleText = "TEXT_NEWGAME_POPUP_TITLE";
                    m_Popup.BodyText = "TEXT_NEWGAME_POPUP_BODY";
                    m_Popup.ButtonOkText = "TEXT_NEWGAME_POPUP_OVERWRITE";
                    m_Popup.ButtonCancelText = "TEXT_NEWGAME_POPUP_CANCEL";
                    m_Popup.ButtonCount = 2;
                    m_Popup.Create();

                    m_Popup.Show();
                    // The popup animates with Relative (0, 1) towards its final rect position.
                    // AutoDestroy is off, and the popup is destroyed explicitly below once its
                    // choice has been read.
                    m_Popup.Animation.Relative = new Vector2(0, 1);
                    m_Popup.Animated = true;
                    m_Popup.TargetPosition = m_Popup.Rect.Position;
                    m_Popup.AutoDestroy = false;

                    m_Request = RequestState.NewGameConfirmErase;
                }
                else
                {
                    m_Request = RequestState.None;
                    NewGameDifficulty();
                }
                break;
            case RequestState.NewGameConfirmErase:
                // Polled every frame until the popup closes. ButtonSelected is read before
                // Destroy, then the reference is cleared.
                if (m_Popup != null && m_Popup.IsClosed)
                {
                    int button = m_Popup.ButtonSelected;
                    m_Popup.Destroy();
                    m_Popup = null;

                    switch (button)
                    {
                        // PopupText_Button1 continues to difficulty selection, and
                        // PopupText_Button2 cancels and hands input back to the menu.
                        case GuiIds.PopupText_Button1:
                            m_Request = RequestState.None;
                            NewGameDifficulty();
                            break;
                        case GuiIds.PopupText_Button2:
                            m_Request = RequestState.None;
                            Disabled = false;
                            break;
                    }

                }
                break;
            case RequestState.NewGameProceed:
                {
                    // Reached through the public NewGameProceed. The request is cleared before
                    // NewGame so that it runs once.
                    m_Request = RequestState.None;
                    NewGame();
                }
                break;
        }

    }

    public override void Render(GuiComponent parent)
    {
        base.Render(parent);
    }

    public override bool OnMessage(GuiSystem.MessageType msg, float x, float y, float value)
    {
        // A disabled panel ignores every message and returns false. A message the base panel
        // consumes returns true, and actions handled in the switch below still return false.
        if (!Disabled)
        {
            if (!base.OnMessage(msg, x, y, value))
            {
                if (msg == GuiSystem.MessageType.ComponentAction)
                {
                    // For ComponentAction, the value carries the GuiIds value of the pressed
                    // component.
                    int id = (int)value;
                    switch (id)
                    {
                        case GuiIds.MainMenu_ContinueGame:
                            m_Request = RequestState.ContinueGame;
                            // Input is locked at once, so further presses are ignored until Update
                            // has handled this request.
                            Disabled = true;
                            break;
                        case GuiIds.MainMenu_NewGame:
                            m_Request = RequestState.NewGame;
                            Disabled = true;
                            break;
                        case GuiIds.MainMenu_Options:
                            // Sub-menus hide this panel first. The options and credits panels are
                            // created once and cached on App until StartGame destroys them, while
                            // Tutorials builds a new TutorialHistory on every press.
                            Hide();
                            if (App.sOptionsMenuPanel == null)
                            {
                                App.sOptionsMenuPanel = new OptionsMenuPanel();
                                App.sOptionsMenuPanel.Create();
                            }
                            App.sOptionsMenuPanel.Show();
                            break;
                        case GuiIds.MainMenu_Tutorials: Hide(); TutorialHistory tutorials = new TutorialHistory(); tutorials.Create(); tutorials.Show(); break;
                        case GuiIds.MainMenu_Credits:
                            Hide();
                            if (App.sCreditsMenuPanel == null)
                            {
                                App.sCreditsMenuPanel = new CreditsMenuPanel();
                                App.sCreditsMenuPanel.Create();
                            }
                            App.sCreditsMenuPanel.Show();
                            break;
                    }
                }
            }
            else
            {
                return true;
            }
        }
        return false;
    }

    public void Create()
    {
        TTSetting menus = TTScript.Get("MenuManager.Defaults");
        TTSetting menu = TTScript.Get("MenuManager.Main");

        float buttonWidth = menus.Get("MenuButtonWidth").Real;
        float buttonHeight = menus.Get("MenuButtonHeight").Real;
        float buttonFontSize = menus.Get("MenuButtonFontSize").Real;
        float menuYGutter = menus.Get("MenuYGutter").Real;
        float menuEdgeGutter = menus.Get("MenuEdgeGutter").Real;

        float demoTitleFontSize = menu.Get("DemoTitleFontSize").Real;
        float copyrightFontSize = menu.Get("CopyrightFontSize").Real;

        Rect = new GuiRect(0.0f, 0.0f, 1.0f, 1.0f);

        // Registered with the GUI system but left inactive until Show.
        App.sGuiSystem.Add(this);
        Active = false;
        Visible = true;

        float aspectRatio = App.sDisplaySettings.AspectRatio();

        if (App.sDemoMode)
        {
            GuiText demo = AddComponent("GuiText", GuiIds.MainMenu_DemoTitle) as GuiText;
            demo.Rect = new GuiRect(0.0f, 0.6f, 1.0f, 0.1f);
            demo.Label = App.sLocale.GetText("TEXT_DEMO_MODE");
            demo.LabelSize = demoTitleFontSize;
            demo.Colour = Color.white;
            demo.Justify = GuiJustify.Centre | GuiJustify.Middle;
        }

        {
            GuiText copyright = AddComponent("GuiText", GuiIds.MainMenu_Copyright) as GuiText;
            copyright.Rect = new GuiRect(0.0f, 0.9f, 1.0f, 0.1f);
            copyright.Label = App.sLocale.GetText("TEXT_COPYRIGHT");
            copyright.LabelSize = copyrightFontSize;
            copyright.Colour = Color.white;
            copyright.Justify = GuiJustify.Centre | GuiJustify.Middle;
        }

        GuiImage logo = AddComponent("GuiImage", GuiIds.MainMenu_Logo) as GuiImage;
        logo.Rect = new GuiRect(0.0f, 0.0f, 1.0f, 0.5f);
        logo.SetImage("Title");
        logo.MaintainAspectRatio = true;

        GuiButton but_id;
        // Every button starts at the origin because LayoutControlsVertically below positions the
        // whole range.
        Vector2 pos = Vector2.zero;

        // Each button gets Animation.Relative (animOrder, 0), so the five buttons receive x values
        // 1 to 5 in creation order.
        int animOrder = 1;

        but_id = AddComponent("GuiButton", GuiIds.MainMenu_ContinueGame) as GuiButton;
        // Width is divided by the aspect ratio. For example, MenuButtonWidth 0.4 on a 16:9 display
        // (about 1.778) gives about 0.225 of the panel width.
        but_id.Rect = new GuiRect(pos.x, pos.y, buttonWidth / aspectRatio, buttonHeight, true);
        but_id.Label = App.sLocale.GetText("TEXT_MAINMENU_CONTINUE_GAME");
        but_id.LabelSize = buttonFontSize;
        but_id.Animation.Relative = new Vector2(animOrder, 0);
        but_id.Animated = true;
        animOrder++;

        but_id = AddComponent("GuiButton", GuiIds.MainMenu_NewGame) as GuiButton;
        but_id.Rect = new GuiRect(pos.x, pos.y, buttonWidth / aspectRatio, buttonHeight, true);
        but_id.Label = App.sLocale.GetText("TEXT_MAINMENU_NEW_GAME");
        but_id.LabelSize = buttonFontSize;
        but_id.Animation.Relative = new Vector2(animOrder, 0);
        but_id.Animated = true;
        animOrder++;

        but_id = AddComponent("GuiButton", GuiIds.MainMenu_Options) as GuiButton;
        but_id.Rect = new GuiRect(pos.x, pos.y, buttonWidth / aspectRatio, buttonHeight, true);
        but_id.Label = App.sLocale.GetText("TEXT_MAINMENU_OPTIONS");
        but_id.LabelSize = buttonFontSize;
        but_id.Animation.Relative = new Vector2(animOrder, 0);
        but_id.Animated = true;
        animOrder++;

        but_id = AddComponent("GuiButton", GuiIds.MainMenu_Tutorials) as GuiButton;
        but_id.Rect = new GuiRect(pos.x, pos.y, buttonWidth / aspectRatio, buttonHeight, true);
        but_id.Label = App.sLocale.GetText("TEXT_MAINMENU_HELP");
        but_id.LabelSize = buttonFontSize;
        but_id.Animation.Relative = new Vector2(animOrder, 0);
        but_id.Animated = true;
        animOrder++;

        but_id = AddComponent("GuiButton", GuiIds.MainMenu_Credits) as GuiButton;
        but_id.Rect = new GuiRect(pos.x, pos.y, buttonWidth / aspectRatio, buttonHeight, true);
        but_id.Label = App.sLocale.GetText("TEXT_MAINMENU_CREDITS");
        but_id.LabelSize = buttonFontSize;
        but_id.Animation.Relative = new Vector2(animOrder, 0);
        but_id.Animated = true;
        animOrder++;

        // Stacks the buttons from ContinueGame to Credits vertically, anchored bottom-right,
        // offset by MenuEdgeGutter with MenuYGutter between them.
        LayoutControlsVertically(GuiIds.MainMenu_ContinueGame, GuiIds.MainMenu_Credits,
            new Vector2(0.0f, menuEdgeGutter), menuYGutter, GuiAnchor.Right | GuiAnchor.Bottom);
    }

    public void Show()
    {
        // Starts both fades and activates the panel. Input stays disabled until Update sees the
        // fade-in complete with no request pending.
        In();
        m_Fade.FadeIn();
        m_FadeLogo.FadeIn();
        Active = true;
        m_StartMusic = true;
        // Checked on every Show, so a profile created or erased since the last visit is reflected
        // in the Continue button and the New Game confirmation.
        m_ProfileExists = App.sPlayerState.IsProfileExists();

        GuiButton but = Find(GuiIds.MainMenu_ContinueGame) as GuiButton;
        but.Disabled = !m_ProfileExists;

        {
            GuiButton but_id = Find(GuiIds.MainMenu_Tutorials) as GuiButton;

            // The tutorials entry is enabled only when TutorialsBin holds at least one entry.
            if (App.sPlayerState.TutorialsBin.Count == 0)
                but_id.Disabled = true;
            else
                but_id.Disabled = false;
        }

    }

    public void Hide()
    {
        Out();
        m_Fade.FadeOut();
        m_FadeLogo.FadeOut();
        // Input is locked immediately. It is unlocked only by a later completed fade-in after
        // Show.
        Disabled = true;
    }

    /// <summary>
    /// Lets outside code move the menu on from NewGameWait. Update then calls NewGame on its next
    /// pass.
    /// </summary>
    public void NewGameProceed()
    {
        m_Request = RequestState.NewGameProceed;
    }

    void NewGameDifficulty()
    {
        // Starts a fresh player state and erases saved progress, then shows the difficulty panel
        // with IsNewGame true. The request parks in NewGameWait, and only the logo fades out; the
        // main fade and Disabled are left as they are.
        App.sPlayerState.NewGame();
        App.sPlayerState.EraseProgress();
        m_Request = RequestState.NewGameWait;

        if (App.sDifficultyMenuPanel == null)
        {
            App.sDifficultyMenuPanel = new DifficultyMenuPanel();
            App.sDifficultyMenuPanel.Create();
        }
        App.sDifficultyMenuPanel.IsNewGame = true;
        App.sDifficultyMenuPanel.Show();

        Out();
        m_FadeLogo.FadeOut();
    }

    void NewGame()
    {
        // Preferences are saved first. The Progress setting is then deleted and recreated with
        // FirstSave set.
        App.sPlayerState.SavePreferences();

        // erase game progress (profile)
        TTScript.Delete("Progress");
        TTSetting save_setting = TTScript.Set("Progress", "0");
        // for the first progress save ...
        save_setting.Set("FirstSave", true);

        m_StartMode = RequestState.NewGame;

        // StartGame is deferred, because Update waits for this music fade-out before calling it.
        m_Exit = true;
        App.sSoundManager.FadeOut();
        Out();
    }

    void ContinueGame()
    {
        // Artifact and player state are reset before progress loads. If LoadProgress returns
        // false, the game starts as a new game instead.
        App.sArtifactManager.NewGame();

        // set the levels statistics to the progress statistics
        App.sPlayerState.NewGame();
        bool progress = App.sPlayerState.LoadProgress();

        m_StartMode = progress ? RequestState.ContinueGame : RequestState.NewGame;

        m_Exit = true;
        App.sSoundManager.FadeOut();
        Out();
    }

    void StartGame()
    {
        // The level is chosen in priority order: developer mode takes the first debug level, demo
        // mode takes Demo_1, and otherwise the LevelHint.EntryPoint string is used.
        Hide();

        if (Tuna.TTDebug.DeveloperMode)
        {
            App.sGame.mLoadingLevelPanel.LevelName = LevelManager.mDebugLevelList[0];
        }
        else if (App.sDemoMode)
        {
            App.sGame.mLoadingLevelPanel.LevelName = "Demo_1";
        }
        else
        {
            TTSetting level_hint = TTScript.Get("LevelHint.EntryPoint");

            App.sGame.mLoadingLevelPanel.LevelName = level_hint.String;
        }

        if (m_StartMode == RequestState.NewGame)
        {
            App.sGame.mLoadingLevelPanel.StartGame = true;
        }
        else if (m_StartMode == RequestState.ContinueGame)
        {
            // Continuing replaces the level chosen above with the player's ContinueLevelName.
            App.sGame.mLoadingLevelPanel.LevelName = App.sPlayerState.ContinueLevelName;
            App.sGame.mLoadingLevelPanel.ContinueGame = true;
        }

        App.sGame.mLoadingLevelPanel.Show();

        // Cached menu panels are destroyed and their App references cleared, so the lazy-create
        // checks in the menus build fresh ones the next time they open.
        if (App.sControlsMenuPanel != null)
        {
            App.sControlsMenuPanel.Destroy();
            App.sControlsMenuPanel = null;
        }
        if (App.sAudioMenuPanel != null)
        {
            App.sAudioMenuPanel.Destroy();
            App.sAudioMenuPanel = null;
        }
        if (App.sDifficultyMenuPanel != null)
        {
            App.sDifficultyMenuPanel.Destroy();
            App.sDifficultyMenuPanel = null;
        }
        if (App.sOptionsMenuPanel != null)
        {
            App.sOptionsMenuPanel.Destroy();
            App.sOptionsMenuPanel = null;
        }
        if (App.sCreditsMenuPanel != null)
        {
            App.sCreditsMenuPanel.Destroy();
            App.sCreditsMenuPanel = null;
        }

    }
}
