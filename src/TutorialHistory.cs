/*
 * A full-screen panel that pages through the player's seen tutorials one at a time, showing each
 * in its own text popup with previous, next and OK buttons. Next and Previous only move the index
 * and raise a refresh flag. Update then hides the current popup, waits for its fade to finish,
 * destroys it and builds the next. Both fading out the panel and destroying it also destroy any
 * open popup. Hiding hands control back to the pause menu while a game is paused, otherwise to the
 * main menu.
 */
using ZalsaLix;
using System;
using D = GuiDefinitions.Defs;

/// <summary>
/// Cycles through all tutorial popups seen by the player.
/// </summary>
public class TutorialHistory : GuiPanel
{
    private FadeHelper m_Fade = new FadeHelper(FadeHelper.Transition.EaseOut, FadeHelper.Transition.EaseIn, 0.75f);
    /// <summary>
    /// Index into the tutorials list, kept between 0 and the last index by Next and Previous.
    /// </summary>
    private int m_Index;
    private PopupTextFmtPanel m_Popup;
    /// <summary>
    /// Starts true, so the first Update builds the first popup. Create must therefore run before
    /// Show, because that Update looks up the buttons.
    /// </summary>
    private bool m_RefreshContent = true;

    public TutorialHistory()
        : base(15)
    {
    }

    //----------------------------------------------------------------------

    public override void Update(float time)
    {
        if (m_RefreshContent)
        {
            if (m_Popup == null)
            {
                UpdateButtonVisibility();
                GetContent();
                m_RefreshContent = false;
            }
            else
            {
                // Hide is called every frame while waiting, and the new popup is built only after
                // the old one's fade is complete.
                m_Popup.Hide();
                if (m_Popup.IsFadeComplete)
                {
                    m_Popup.Destroy();
                    m_Popup = null;
                    GetContent();
                    m_RefreshContent = false;
                }
            }
        }

        base.Update(time);
        m_Fade.Update(time);

        Alpha = m_Fade.Alpha();

        if (Animated)
        {
            // Applies the slide animation relative to the position saved at the end of Create.
            Rect.X = TargetPosition.x + Animation.X;
            Rect.Y = TargetPosition.y + Animation.Y;
        }

        if (m_Fade.IsComplete())
        {
            if (m_Fade.IsFadingIn())
            {
                Disabled = false;
            }
            else if (m_Fade.IsFadingOut())
            {
                if (m_Popup != null)
                {
                    // The popup is released before the panel so that it does not outlive the
                    // panel.
                    m_Popup.Destroy();
                    m_Popup = null;
                }
                Active = false;
                Destroy();
            }
        }
    }

    //----------------------------------------------------------------------

    public override void Render(GuiComponent parent)
    {
        App.sDrawing.SetLayer(Drawing.Layers.GuiBackground);
        base.Render(parent);
    }

    //----------------------------------------------------------------------

    public override bool OnMessage(GuiSystem.MessageType msg, float x, float y, float value)
    {
        if (Disabled)
        {
            return false;
        }

        if (base.OnMessage(msg, x, y, value))
        {
            return true;
        }

        if (msg == GuiSystem.MessageType.ButtonPressed)
        {
            int id = (int)value;
            switch (id)
            {
                case (int)D.GUI_ID_BUTTON_GENERIC_OK:
                    if (m_Popup != null)
                    {
                        // The popup fades out together with the panel instead of vanishing when
                        // the panel is destroyed.
                        m_Popup.Hide();
                    }
                    Hide();
                    return true;
                case (int)D.GUI_ID_BUTTON_GENERIC_NEXT:
                    Next();
                    return true;
                case (int)D.GUI_ID_BUTTON_GENERIC_PREVIOUS:
                    Previous();
                    return true;
            }
        }

        return false;
    }

    //----------------------------------------------------------------------

    public void Create()
    {
        TTSetting setting = TTScript.Get("MenuManager.Defaults");
        TTScript.Get("MenuManager.TutorialHistory");

        float btn_width = setting.Get("MenuButtonWidth").Real;
        float btn_height = setting.Get("MenuButtonHeight").Real;
        float faa_button = setting.Get("MenuButtonFontSize").Real;

        Rect = new GuiRect(0, 0, 1, 1);

        App.sGuiSystem.Add(this);
        Active = false;
        Visible = true;

        float ratio = App.sDisplaySettings.AspectRatio();
        GuiButton guib;
        Vector2 pos = Vector2.zero;

        /* close button */
        pos.x = 0.5f;
        pos.y = 0.92f;
        guib = AddComponent("GuiButton", (int)D.GUI_ID_BUTTON_GENERIC_OK, true) as GuiButton;
        guib.Rect = new GuiRect(pos.x, pos.y, btn_width / ratio, btn_height, true);
        guib.Label = App.sLocale.GetText("TEXT_GENERIC_OK");
        guib.LabelSize = faa_button;

        /* previous button */
        pos.x = 0.2f;
        guib = AddComponent("GuiButton", (int)D.GUI_ID_BUTTON_GENERIC_PREVIOUS, true) as GuiButton;
        guib.Rect = new GuiRect(pos.x, pos.y, btn_width / ratio, btn_height, true);
        guib.Label = App.sLocale.GetText("TEXT_GENERIC_PREVIOUS");
        guib.LabelSize = faa_button;

        /* next button */
        pos.x = 0.8f;
        guib = AddComponent("GuiButton", (int)D.GUI_ID_BUTTON_GENERIC_NEXT, true) as GuiButton;
        guib.Rect = new GuiRect(pos.x, pos.y, btn_width / ratio, btn_height, true);
        guib.Label = App.sLocale.GetText("TEXT_GENERIC_NEXT");
        guib.LabelSize = faa_button;

        /* set move to animation */
        Animation.Relative = new Vector2(0, -1);
        Animated = true;

        // Stored after the full-screen rect is set, as the rest position that Update adds the
        // animation offset to.
        TargetPosition = Rect.Position;
    }

    //----------------------------------------------------------------------

    public override void Destroy()
    {
        base.Destroy();

        if (m_Popup != null)
        {
            m_Popup.Destroy();
            m_Popup = null;
        }

        Remove = true;
    }

    //----------------------------------------------------------------------

    public void Show()
    {
        m_Fade.FadeIn();
        Animation.In();
        Active = true;

        Update(0);
    }

    //----------------------------------------------------------------------

    public void Hide()
    {
        m_Fade.FadeOut();
        Animation.Out();
        Disabled = true;

        if (App.sGame != null && App.sGame.IsPaused)
        {
            // Returns to the pause menu when a paused game is running, otherwise to the main menu.
            App.sGame.mPauseMenuPanel.Show(false);
        }
        else
        {
            App.sMainMenuPanel.Show();
        }
    }

    //----------------------------------------------------------------------

    private void Next()
    {
        // Stops at the last entry, so the index never passes the end of the list.
        if (m_Index < App.sPlayerState.TutorialsBin.Count - 1)
        {
            m_Index++;
            m_RefreshContent = true;
            UpdateButtonVisibility();
        }
    }

    //----------------------------------------------------------------------

    private void Previous()
    {
        if (m_Index > 0)
        {
            m_Index--;
            m_RefreshContent = true;
            UpdateButtonVisibility();
        }
    }

    //----------------------------------------------------------------------

    private void GetContent()
    {
        // With no tutorials no popup is created, and m_Popup stays null.
        if (App.sPlayerState.TutorialsBin.Count == 0)
        {
            return;
        }

        string title = App.sPlayerState.TutorialsBin[m_Index];
        if (title.Contains("_FORMAT"))
        {
            // Replaces the last seven characters, the length of _FORMAT, with _TITLE. For example,
            // TUT_JUMP_FORMAT becomes TUT_JUMP_TITLE. The content keeps the original key.
            title = title.Substring(0, title.Length - 7) + "_TITLE";
        }

        m_Popup = new PopupTextFmtPanel();
        m_Popup.HideControls = true;
        m_Popup.Title = title;
        m_Popup.Content = App.sPlayerState.TutorialsBin[m_Index];
        // NoPause stops the popup from pausing the game on its own.
        m_Popup.NoPause = true;
        m_Popup.Create();
        m_Popup.Show();
    }

    //----------------------------------------------------------------------

    private void UpdateButtonVisibility()
    {
        // count is the last valid index. With three tutorials, index 0 shows only Next, index 2
        // shows only Previous and index 1 shows both. With one or no tutorials, both are hidden.
        int count = App.sPlayerState.TutorialsBin.Count - 1;
        GuiButton btn_next = Find((int)D.GUI_ID_BUTTON_GENERIC_NEXT) as GuiButton;
        GuiButton btn_prev = Find((int)D.GUI_ID_BUTTON_GENERIC_PREVIOUS) as GuiButton;

        if (count > 0)
        {
            if (m_Index == 0)
            {
                btn_next.Visible = true;
                btn_prev.Visible = false;
            }
            else if (m_Index == count)
            {
                btn_next.Visible = false;
                btn_prev.Visible = true;
            }
            else
            {
                btn_next.Visible = true;
                btn_prev.Visible = true;
            }
        }
        else
        {
            btn_next.Visible = false;
            btn_prev.Visible = false;
        }
    }
}
