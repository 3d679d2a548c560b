/*
 * Options menu screen, reached from the main menu or the pause menu. Create builds a title and
 * four buttons stacked bottom-right, and Show and Hide start the fade-in and fade-out. Update
 * turns a finished fade into either enabled input or an inactive panel. Difficulty, Audio and
 * Controls each hide this panel and show a sub-panel that is created on first use and cached on
 * App. Back saves preferences and returns to the pause menu when a paused game exists, otherwise
 * to the main menu.
 */
using ZalsaLix;

public class OptionsMenuPanel : GuiPanel
{
    /// <summary>
    /// Drives the panel's Alpha. Update reads its completion to unlock input after a fade-in or to
    /// deactivate the panel after a fade-out.
    /// </summary>
    FadeHelper m_Fade = new FadeHelper(FadeHelper.Transition.EaseOut, FadeHelper.Transition.EaseIn, 0.75f);
    bool m_Exit = false;

    public OptionsMenuPanel()
        : base(2)
    {
    }

    public override void Update(float time)
    {
        base.Update(time);

        m_Fade.Update(time);
        Alpha = m_Fade.Alpha();

        // Hide sets Disabled at once, but input comes back only here, once a fade-in has finished.
        // Presses during the fade-in are therefore ignored.
        if (m_Fade.IsComplete())
        {
            if (m_Fade.IsFadingIn())
            {
                Disabled = false;
            }
            else if (m_Fade.IsFadingOut())
            {
                Active = false;

                if (m_Exit)
                {
                    m_Exit = false;
                }
            }
        }
    }

    public override void Render(GuiComponent parent)
    {
        base.Render(parent);

        // A soft-circle strip is drawn behind the GUI, offset (0.4, 0.1) from the panel's position
        // and 0.8 by 0.1 in size. Its first colour is white at half the panel's alpha (0.3 when
        // Alpha is 0.6) and its second is fully transparent, so it fades with the panel.
        App.sDrawing.SetLayer(Drawing.Layers.GuiBackground);
        App.sDrawing.RectColLR((int)ResourceManager.Textures.UISoftCircle,
            Rect.Position + new Vector2(0.4f, 0.1f), 0.8f, 0.1f,
            new Color(1.0f, 1.0f, 1.0f, 0.5f * Alpha), new Color(1.0f, 1.0f, 1.0f, 0.0f));
    }

    public override bool OnMessage(GuiSystem.MessageType msg, float x, float y, float value)
    {
        // A disabled panel ignores all messages. Messages consumed by the base panel return true,
        // and actions handled below return false.
        if (!Disabled)
        {
            if (!base.OnMessage(msg, x, y, value))
            {
                if (msg == GuiSystem.MessageType.ComponentAction)
                {
                    int id = (int)value;
                    switch (id)
                    {
                        case GuiIds.OptionsMenu_Difficulty:
                            Hide();
                            if (App.sDifficultyMenuPanel == null)
                            {
                                App.sDifficultyMenuPanel = new DifficultyMenuPanel();
                                App.sDifficultyMenuPanel.Create();
                            }
                            // IsNewGame is false here. The main menu's new-game path sets it to
                            // true instead.
                            App.sDifficultyMenuPanel.IsNewGame = false;
                            App.sDifficultyMenuPanel.Show();
                            break;
                        case GuiIds.OptionsMenu_Audio:
                            Hide();
                            if (App.sAudioMenuPanel == null)
                            {
                                App.sAudioMenuPanel = new AudioMenuPanel();
                                App.sAudioMenuPanel.Create();
                            }
                            App.sAudioMenuPanel.Show();
                            break;
                        case GuiIds.OptionsMenu_Controls:
                            Hide();
                            if (App.sControlsMenuPanel == null)
                            {
                                App.sControlsMenuPanel = new ControlsMenuPanel();
                                App.sControlsMenuPanel.Create();
                            }
                            App.sControlsMenuPanel.Show();
                            break;
                        case GuiIds.OptionsMenu_Back:
                            {
                                // Preferences are saved before leaving. A paused game routes Back
                                // to the pause menu rather than the main menu, and this panel then
                                // fades out.
                                App.sPlayerState.SavePreferences();
                                if (App.sGame != null && App.sGame.IsPaused)
                                    App.sGame.mPauseMenuPanel.Show(false);
                                else
                                    App.sMainMenuPanel.Show();
                            
                                Hide();
                            }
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
        // Button sizes, font sizes and gutters are all read from MenuManager.Defaults.
        TTSetting menu = TTScript.Get("MenuManager.Options");

        float buttonWidth = menus.Get("MenuButtonWidth").Real;
        float buttonHeight = menus.Get("MenuButtonHeight").Real;
        float buttonFontSize = menus.Get("MenuButtonFontSize").Real;
        float buttonBackWidth = menus.Get("MenuBackButtonWidth").Real;
        float titleFontSize = menus.Get("TitleFontSize").Real;
        float menuYGutter = menus.Get("MenuYGutter").Real;
        float menuEdgeGutter = menus.Get("MenuEdgeGutter").Real;

        Rect = new GuiRect(0.0f, 0.0f, 1.0f, 1.0f);

        App.sGuiSystem.Add(this);
        Active = false;
        Visible = true;

        float aspectRatio = App.sDisplaySettings.AspectRatio();

        // The title sits at (0.02, 0.05). pos is then reset to zero because
        // LayoutControlsVertically places the buttons.
        Vector2 pos = new Vector2(0.02f, 0.05f);

        {
            GuiText text_id = AddComponent("GuiText", GuiIds.OptionsMenu_Title) as GuiText;
            text_id.Rect = new GuiRect(pos.x, pos.y, 0.45f, 0.1f);
            text_id.Label = App.sLocale.GetText("TEXT_OPTIONSMENU_TITLE");
            text_id.LabelSize = titleFontSize;
            text_id.Colour = Color.white;
            text_id.Justify = GuiJustify.Left | GuiJustify.Middle;
        }

        pos = Vector2.zero;

        // Each button gets Animation.Relative (animOrder, 0), giving x values 1 to 4 in creation
        // order.
        int animOrder = 1;

        {
            GuiButton but_id = AddComponent("GuiButton", GuiIds.OptionsMenu_Difficulty) as GuiButton;
            but_id.Rect = new GuiRect(pos.x, pos.y, buttonWidth / aspectRatio, buttonHeight, true);
            but_id.Label = App.sLocale.GetText("TEXT_OPTIONSMENU_DIFFICULTY");
            but_id.LabelSize = buttonFontSize;
            but_id.Animation.Relative = new Vector2(animOrder, 0);
            but_id.Animated = true;
            animOrder++;
        }
        {
            GuiButton but_id = AddComponent("GuiButton", GuiIds.OptionsMenu_Audio) as GuiButton;
            but_id.Rect = new GuiRect(pos.x, pos.y, buttonWidth / aspectRatio, buttonHeight, true);
            but_id.Label = App.sLocale.GetText("TEXT_OPTIONSMENU_AUDIO");
            but_id.LabelSize = buttonFontSize;
            but_id.Animation.Relative = new Vector2(animOrder, 0);
            but_id.Animated = true;
            animOrder++;
        }
        {
            GuiButton but_id = AddComponent("GuiButton", GuiIds.OptionsMenu_Controls) as GuiButton;
            but_id.Rect = new GuiRect(pos.x, pos.y, buttonWidth / aspectRatio, buttonHeight, true);
            but_id.Label = App.sLocale.GetText("TEXT_OPTIONSMENU_CONTROLS");
            but_id.LabelSize = buttonFontSize;
            but_id.Animation.Relative = new Vector2(animOrder, 0);
            but_id.Animated = true;
            animOrder++;
        }

        {
            GuiButton but_id = AddComponent("GuiButton", GuiIds.OptionsMenu_Back) as GuiButton;
            // The Back button uses MenuBackButtonWidth, still divided by the aspect ratio like the
            // other buttons.
            but_id.Rect = new GuiRect(pos.x, pos.y, buttonBackWidth / aspectRatio, buttonHeight, true);
            but_id.Label = App.sLocale.GetText("TEXT_GENERIC_BACK");
            but_id.LabelSize = buttonFontSize;
            but_id.Animation.Relative = new Vector2(animOrder, 0);
            but_id.Animated = true;
            animOrder++;
        }

        // Stacks the buttons from Difficulty to Back, anchored bottom-right with the edge and
        // vertical gutters.
        LayoutControlsVertically(GuiIds.OptionsMenu_Difficulty, GuiIds.OptionsMenu_Back,
            new Vector2(0.0f, menuEdgeGutter), menuYGutter, GuiAnchor.Right | GuiAnchor.Bottom);
    }

    public void Show()
    {
        // Only starts the fade-in and activates the panel. Input stays disabled until Update sees
        // the fade-in complete.
        In();
        m_Fade.FadeIn();
        Active = true;
    }

    public void Hide()
    {
        Out();
        m_Fade.FadeOut();
        Disabled = true;
    }
}
