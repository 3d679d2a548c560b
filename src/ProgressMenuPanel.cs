/*
 * Progress menu screen that opens HistoryLog views of the story, the level log and the data
 * cannisters. Create builds a title and four buttons. Show enables the Level entry only while a
 * game is paused; otherwise it resets the artifact and player state and loads saved progress.
 * Opening a view stores it in m_SubPanel. While a view is set, Update keeps this panel disabled,
 * skips its own fade and sets its alpha to the complement of the view's, then restores input once
 * the view becomes inactive.
 */
using System;
using ZalsaLix;

public class ProgressMenuPanel : GuiPanel
{
    FadeHelper m_Fade = new FadeHelper(FadeHelper.Transition.EaseOut, FadeHelper.Transition.EaseIn, 0.75f);
    bool m_Exit = false;
    /// <summary>
    /// The open HistoryLog view, or null. Story, Level and DataCannisters set it, and Update clears
    /// it once the view reports it is inactive.
    /// </summary>
    GuiPanel m_SubPanel = null;

    public ProgressMenuPanel()
        : base(7)
    {
    }

    public override void Update(float time)
    {
        base.Update(time);

        // While a view is open, the panel's own fade does not advance and Alpha mirrors the view
        // instead. For example, a view alpha of 0.25 gives 0.75, so the two cross-fade.
        if (m_SubPanel != null)
        {
            Disabled = true;
            Alpha = 1.0f - m_SubPanel.Alpha;

            // When the view goes inactive, input is returned and the reference dropped. The early
            // return skips the fade logic for this frame either way.
            if (!m_SubPanel.Active)
            {
                Disabled = false;
                m_SubPanel = null;
            }
            return;
        }

        m_Fade.Update(time);
        Alpha = m_Fade.Alpha();

        // A finished fade-in unlocks input, and a finished fade-out deactivates the panel until
        // Show runs again.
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

        App.sDrawing.SetLayer(Drawing.Layers.GuiBackground);
        // Same background strip as the options menu, drawn at half the panel's alpha and fading to
        // transparent, so it also dims while a view is open.
        App.sDrawing.RectColLR((int)ResourceManager.Textures.UISoftCircle,
            Rect.Position + new Vector2(0.4f, 0.1f), 0.8f, 0.1f,
            new Color(1.0f, 1.0f, 1.0f, 0.5f * Alpha), new Color(1.0f, 1.0f, 1.0f, 0.0f));
    }

    public override bool OnMessage(GuiSystem.MessageType msg, float x, float y, float value)
    {
        // A disabled panel ignores all messages, which includes the whole time a view is open.
        // Messages the base panel consumes return true.
        if (!Disabled)
        {
            if (!base.OnMessage(msg, x, y, value))
            {
                if (msg == GuiSystem.MessageType.ComponentAction)
                {
                    int id = (int)value;
                    switch (id)
                    {
                        // Each view button builds a new HistoryLog in its own mode: Story, Log or
                        // DataCannisters.
                        case GuiIds.ProgressMenu_Story: Story(); break;
                        case GuiIds.ProgressMenu_Level: Level(); break;
                        case GuiIds.ProgressMenu_DataCannisters: DataCannisters(); break;
                        case GuiIds.ProgressMenu_Back:
                            {
                                // Back goes to the pause menu when a paused game exists, otherwise
                                // to the main menu, and this panel fades out.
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
        // Sizes and gutters are read from MenuManager.Defaults, as in the other menus.
        TTSetting menu = TTScript.Get("MenuManager.Progress");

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

        // The title sits at (0.02, 0.05). The buttons start at zero because
        // LayoutControlsVertically places them.
        Vector2 pos = new Vector2(0.02f, 0.05f);

        {
            GuiText text_id = AddComponent("GuiText", GuiIds.ProgressMenu_Title) as GuiText;
            text_id.Rect = new GuiRect(pos.x, pos.y, 0.45f, 0.1f);
            text_id.Label = App.sLocale.GetText("TEXT_PROGRESSMENU_TITLE");
            text_id.LabelSize = titleFontSize;
            text_id.Colour = Color.white;
            text_id.Justify = GuiJustify.Left | GuiJustify.Middle;
        }

        pos = Vector2.zero;
        
        // Each button gets Animation.Relative (animOrder, 0), giving x values 1 to 4 in creation
        // order.
        int animOrder = 1;

        {
            GuiButton but_id = AddComponent("GuiButton", GuiIds.ProgressMenu_Story) as GuiButton;
            but_id.Rect = new GuiRect(pos.x, pos.y, buttonWidth / aspectRatio, buttonHeight, true);
            but_id.Label = App.sLocale.GetText("TEXT_PROGRESSMENU_STORY");
            but_id.LabelSize = buttonFontSize;
            but_id.Animation.Relative = new Vector2(animOrder, 0);
            but_id.Animated = true;
            animOrder++;
        }
        {
            GuiButton but_id = AddComponent("GuiButton", GuiIds.ProgressMenu_Level) as GuiButton;
            but_id.Rect = new GuiRect(pos.x, pos.y, buttonWidth / aspectRatio, buttonHeight, true);
            but_id.Label = App.sLocale.GetText("TEXT_PROGRESSMENU_LEVEL");
            but_id.LabelSize = buttonFontSize;
            but_id.Animation.Relative = new Vector2(animOrder, 0);
            but_id.Animated = true;
            animOrder++;
        }
        {
            GuiButton but_id = AddComponent("GuiButton", GuiIds.ProgressMenu_DataCannisters) as GuiButton;
            but_id.Rect = new GuiRect(pos.x, pos.y, buttonWidth / aspectRatio, buttonHeight, true);
            but_id.Label = App.sLocale.GetText("TEXT_PROGRESSMENU_DATACANNISTERS");
            but_id.LabelSize = buttonFontSize;
            but_id.Animation.Relative = new Vector2(animOrder, 0);
            but_id.Animated = true;
            animOrder++;
        }

        {
            GuiButton but_id = AddComponent("GuiButton", GuiIds.ProgressMenu_Back) as GuiButton;
            // The Back button uses MenuBackButtonWidth divided by the aspect ratio.
            but_id.Rect = new GuiRect(pos.x, pos.y, buttonBackWidth / aspectRatio, buttonHeight, true);
            but_id.Label = App.sLocale.GetText("TEXT_GENERIC_BACK");
            but_id.LabelSize = buttonFontSize;
            but_id.Animation.Relative = new Vector2(animOrder, 0);
            but_id.Animated = true;
            animOrder++;
        }
        // Stacks the buttons from Story to Back, anchored bottom-right with the edge and vertical
        // gutters.
        LayoutControlsVertically(GuiIds.ProgressMenu_Story, GuiIds.ProgressMenu_Back,
            new Vector2(0.0f, menuEdgeGutter), menuYGutter, GuiAnchor.Right | GuiAnchor.Bottom);
    }

    public void Show()
    {
        In();
        m_Fade.FadeIn();
        Active = true;

        // The level log is offered only while a game is paused.
        GuiButton but_id = Find(GuiIds.ProgressMenu_Level) as GuiButton;
        if (App.sGame != null && App.sGame.IsPaused)
        {
            but_id.Disabled = false;
        }
        else
        {
            // Outside a paused game, the artifact manager and player state are reset and saved
            // progress is loaded, so the views show stored progress rather than leftover state.
            but_id.Disabled = true;

            App.sArtifactManager.NewGame();

            // set the levels statistics to the progress statistics
            App.sPlayerState.NewGame();
            App.sPlayerState.LoadProgress();
        }
        // The shared GUI background fade is started in both cases.
        App.sGuiBGFade.FadeIn();

    }

    public void Hide()
    {
        Out();
        m_Fade.FadeOut();
        // Input is locked at once. It is unlocked again only by a completed fade-in after the next
        // Show.
        Disabled = true;
    }

    public void Story()
    {
        HistoryLog history = new HistoryLog();
        // m_SubPanel is set before Create and Show, so the next Update already hands control to
        // this view.
        m_SubPanel = history;
        history.Create(HistoryLog.Modes.Story);
        history.Show();
    }

    public void DataCannisters()
    {
        HistoryLog history = new HistoryLog();
        m_SubPanel = history;
        history.Create(HistoryLog.Modes.DataCannisters);
        history.Show();
    }

    public void Level()
    {
        HistoryLog history = new HistoryLog();
        m_SubPanel = history;
        history.Create(HistoryLog.Modes.Log);
        history.Show();
    }
}
