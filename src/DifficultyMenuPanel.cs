/*
 * Presents a full-screen difficulty picker with three toggle buttons (Casual, Normal, PermaDeath),
 * a hint line for the current pick, and a Back or OK button. Create builds the child components
 * once. Show seeds the pending choice from App.sPlayerState.DifficultyMode, and OnMessage changes
 * that pending choice as toggles are pressed. Apply is the only place that writes the choice back,
 * and it then hands control to the main menu's new-game flow or to the options menu. Switching
 * into PermaDeath from another stored mode first opens a confirmation popup. While the popup is
 * open the panel is Disabled and Update does nothing but poll the popup.
 */
using ZalsaLix;

public class DifficultyMenuPanel : GuiPanel
{
    /// <summary>
    /// Shared fade state: Show starts a fade in, Hide starts a fade out, and Update copies its
    /// Alpha onto the panel every frame that no popup is open.
    /// </summary>
    private FadeHelper m_Fade = new FadeHelper(FadeHelper.Transition.EaseOut, FadeHelper.Transition.EaseIn, 0.75f);
    private bool m_Exit = false;

    /// <summary>
    /// Pending selection; App.sPlayerState only receives it in Apply, so toggling around and then
    /// cancelling the PermaDeath popup leaves the stored mode untouched.
    /// </summary>
    private PlayerState.DifficultyModes m_DifficultyMode;

    /// <summary>
    /// Non-null only while the PermaDeath confirmation is open; UpdatePopup destroys it and sets it
    /// back to null once it reports closed.
    /// </summary>
    private PopupTextPanel m_Popup;
    /// <summary>
    /// Records why the popup was opened so UpdatePopup knows what OK and Cancel mean; it is reset
    /// to None after each popup closes.
    /// </summary>
    private PopupHint m_PopupHint;
    private enum PopupHint
    {
        None,
        ConfirmPermaDeath,
    }

    private bool m_IsNewGame;
    /// <summary>
    /// Write-only flag that the caller must set before Show, because Show picks between the Back
    /// and OK buttons by it and Apply picks the next screen by it.
    /// </summary>
    public bool IsNewGame
    {
        set { m_IsNewGame = value; }
    }

    public DifficultyMenuPanel()
        : base((int)Components.Index.Difficulty)
    {
    }

    public override void Update(float time)
    {
        base.Update(time);

        // While the popup is up the fade is frozen: returning here leaves Alpha and Disabled as
        // they were until the popup closes.
        if (m_Popup != null)
        {
            UpdatePopup();
            return;
        }

        m_Fade.Update(time);
        Alpha = m_Fade.Alpha();

        // A finished fade in re-enables input; a finished fade out only clears Active, since Hide
        // has already set Disabled.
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
        // In the new-game case the strip is drawn before the children on the Popup layer, and the
        // override stays on across base.Render until it is switched off at the end; otherwise the
        // strip is drawn after the children on the GuiBackground layer. Its left colour is half
        // the panel alpha and its right colour is fully transparent.
        if (m_IsNewGame)
        {
            App.sDrawing.SetLayer(Drawing.Layers.Popup);
            App.sDrawing.SetLayerOverride(true);
            App.sDrawing.RectColLR((int)Drawing.Sprites.GuiBackground,
                                   Rect.Position + new Vector2(0.4f, 0.1f), 0.8f, 0.1f,
                                   new Color(1.0f, 1.0f, 1.0f, 0.5f * Alpha),
                                   new Color(1.0f, 1.0f, 1.0f, 0.0f));
        }

        base.Render(parent);

        if (!m_IsNewGame)
        {
            App.sDrawing.SetLayer(Drawing.Layers.GuiBackground);
            App.sDrawing.RectColLR((int)Drawing.Sprites.GuiBackground,
                                   Rect.Position + new Vector2(0.4f, 0.1f), 0.8f, 0.1f,
                                   new Color(1.0f, 1.0f, 1.0f, 0.5f * Alpha),
                                   new Color(1.0f, 1.0f, 1.0f, 0.0f));
        }

        if (m_IsNewGame)
        {
            App.sDrawing.SetLayerOverride(false);
        }
    }

    public override bool OnMessage(GuiSystem.MessageType msg, float x, float y, float value)
    {
        // Drops all input during fades and while the PermaDeath popup is open.
        if (Disabled)
        {
            return false;
        }
            
        if (base.OnMessage(msg, x, y, value))
        {
            return true;
        }

        if (msg == GuiSystem.MessageType.Button)
        {
            // Button messages carry the component id in value as a float.
            int id = (int)value;
            GuiButton toggle;

            switch (id)
            {
            case (int)Components.Index.DifficultyCasual:
                // Only the press that leaves the toggle down changes the pending mode; the clicked
                // id is passed to UpdateRadioGroup together with the Casual to PermaDeath id
                // range.
                toggle = Find(id) as GuiButton;
                if (toggle.IsToggleDown)
                {
                    UpdateRadioGroup(id, (int)Components.Index.DifficultyCasual, (int)Components.Index.DifficultyPermaDeath);
                    m_DifficultyMode = PlayerState.DifficultyModes.Casual;
                    UpdateMode();
                }
                break;

            case (int)Components.Index.DifficultyNormal:
                toggle = Find(id) as GuiButton;
                if (toggle.IsToggleDown)
                {
                    UpdateRadioGroup(id, (int)Components.Index.DifficultyCasual, (int)Components.Index.DifficultyPermaDeath);
                    m_DifficultyMode = PlayerState.DifficultyModes.Normal;
                    UpdateMode();
                }
                break;

            case (int)Components.Index.DifficultyPermaDeath:
                toggle = Find(id) as GuiButton;
                if (toggle.IsToggleDown)
                {
                    UpdateRadioGroup(id, (int)Components.Index.DifficultyCasual, (int)Components.Index.DifficultyPermaDeath);
                    m_DifficultyMode = PlayerState.DifficultyModes.PermaDeath;
                    UpdateMode();
                }
                break;

            // Back and OK share one path; Show makes only one of them visible and active,
            // depending on m_IsNewGame.
            case (int)Components.Index.DifficultyBack:
            case (int)Components.Index.DifficultyOK:
                // The confirmation is asked only when moving into PermaDeath from another stored
                // mode: stored Normal with pending PermaDeath opens the popup, while stored
                // PermaDeath with pending PermaDeath applies at once.
                if (m_DifficultyMode == PlayerState.DifficultyModes.PermaDeath)
                {
                    if (App.sPlayerState.DifficultyMode != m_DifficultyMode)
                    {
                        // Disabling first drops clicks on this panel while the popup is open;
                        // Cancel re-enables it in UpdatePopup, and on OK the Hide inside Apply
                        // keeps it disabled.
                        Disabled = true;
                        CreatePopup("TEXT_PERMADEATH_POPUP_TITLE", "TEXT_PERMADEATH_POPUP_BODY",
                                    "TEXT_PERMADEATH_POPUP_CONFIRM", "TEXT_PERMADEATH_POPUP_CANCEL");
                        m_PopupHint = PopupHint.ConfirmPermaDeath;
                    }
                    else
                    {
                        Apply();
                    }
                }
                else
                {
                    Apply();
                }

                break;
            }
        }
        return false;
    }

    public void Create()
    {
        // Shared menu metrics come from the defaults block and the panel's own sizes from the
        // Difficulty block; both are looked up by name in TTScript.
        TTSetting hilData = TTScript.Get("MenuManager.Defaults");
        TTSetting localData = TTScript.Get("MenuManager.Difficulty");

        float buttonHeight = hilData.Get("MenuButtonHeight").Real;
        float buttonFontSize = hilData.Get("MenuButtonFontSize").Real;
        float backButtonWidth = hilData.Get("MenuBackButtonWidth").Real;
        float titleFontSize = hilData.Get("TitleFontSize").Real;
        float yGutter = hilData.Get("MenuYGutter").Real;
        float edgeGutter = hilData.Get("MenuEdgeGutter").Real;

        float bodyFontSize = localData.Get("BodyFontSize").Real;
        float hintFontSize = localData.Get("HintFontSize").Real;

        float buttonWidth = localData.Get("ButtonWidth").Real;
        float buttonHeight2 = localData.Get("ButtonHeight").Real;
        float buttonFontSize2 = localData.Get("ButtonFontSize").Real;
        float buttonGutter = localData.Get("ButtonGutter").Real;

        // Full-screen rect in normalised units; the panel registers with the GUI system but stays
        // inactive until Show.
        Rect = new GuiRect(0.0f, 0.0f, 1.0f, 1.0f, false);
        App.sGuiSystem.Add(this);
        Active = false;
        Visible = true;

        // Widths are divided by the aspect ratio so a width given in height units maps onto the
        // normalised screen width; for example, 0.3 at 16:9 (1.778) becomes about 0.169.
        float aspectRatio = App.sDisplaySettings.AspectRatio();

        GuiText text;
        Vector2 pos = new Vector2(0.02f, 0.05f);
        text = AddComponent("GuiText", (int)Components.Index.DifficultyTitle, true, true) as GuiText;
        text.Rect = new GuiRect(pos.x, pos.y, 0.45f, 0.1f, false);
        text.Label = App.sLocale.GetText("TEXT_DIFFICULTYMENU_TITLE");
        text.LabelSize = titleFontSize;
        text.Colour = Color.white;
        text.Justify = GuiJustify.Left | GuiJustify.Middle;

        pos.x = 0.05f;
        pos.y = 0.20f;
        text = AddComponent("GuiText", (int)Components.Index.DifficultyBody, true, true) as GuiText;
        text.Rect = new GuiRect(pos.x, pos.y, 0.9f, 0.2f, false);
        text.Label = App.sLocale.GetText("TEXT_DIFFICULTYMENU_BODY");
        text.LabelSize = bodyFontSize;
        text.Justify = GuiJustify.Centre | GuiJustify.Middle;

        // The hint text is left empty here; UpdateMode fills it from the pending mode.
        pos.y = 0.68f;
        text = AddComponent("GuiText", (int)Components.Index.DifficultyHint, true, true) as GuiText;
        text.Rect = new GuiRect(pos.x, pos.y, 0.9f, 0.2f, false);
        text.LabelSize = hintFontSize;
        text.Justify = GuiJustify.Centre | GuiJustify.Top;

        GuiButton button;

        // The three toggles get x animation offsets of -1, -2 and -3 in turn (Casual, Normal,
        // PermaDeath).
        float fromRight = -1.0f;
        button = AddComponent("GuiButton", (int)Components.Index.DifficultyCasual, true, true) as GuiButton;
        button.IsToggleOnce = true;
        button.Rect = new GuiRect(0.0f, 0.0f, buttonWidth / aspectRatio, buttonHeight2, false);
        button.Label = App.sLocale.GetText("TEXT_DIFFICULTYMENU_CASUAL");
        button.LabelSize = buttonFontSize2;
        button.Animation.Relative = new Vector2(fromRight, 0.0f);
        button.Animated = true;
        fromRight += -1.0f;
        button = AddComponent("GuiButton", (int)Components.Index.DifficultyNormal, true, true) as GuiButton;
        button.IsToggleOnce = true;
        button.Rect = new GuiRect(0.0f, 0.0f, buttonWidth / aspectRatio, buttonHeight2, false);
        button.Label = App.sLocale.GetText("TEXT_DIFFICULTYMENU_NORMAL");
        button.LabelSize = buttonFontSize2;
        button.Animation.Relative = new Vector2(fromRight, 0.0f);
        button.Animated = true;
        fromRight += -1.0f;
        button = AddComponent("GuiButton", (int)Components.Index.DifficultyPermaDeath, true, true) as GuiButton;
        button.IsToggleOnce = true;
        button.Rect = new GuiRect(0.0f, 0.0f, buttonWidth / aspectRatio, buttonHeight2, false);
        button.Label = App.sLocale.GetText("TEXT_DIFFICULTYMENU_PERMADEATH");
        button.LabelSize = buttonFontSize2;
        button.Animation.Relative = new Vector2(fromRight, 0.0f);
        button.Animated = true;

        // The zero positions given above are replaced here: the toggles are laid out in a row
        // centred on the panel's middle, with the gutter also scaled by the aspect ratio.
        LayoutControlsHorizontally((int)Components.Index.DifficultyCasual, (int)Components.Index.DifficultyPermaDeath,
                                   new Vector2(0.5f, 0.5f), buttonGutter / aspectRatio,
                                   Rect.Size, GuiAnchor.Centre | GuiAnchor.Middle);

        Vector2 backPos = Vector2.zero;
        float fromBottom = 1.0f;
        button = AddComponent("GuiButton", (int)Components.Index.DifficultyBack, true, true) as GuiButton;
        button.Rect = new GuiRect(backPos.x, backPos.y, backButtonWidth / aspectRatio, buttonHeight, true);
        button.Label = App.sLocale.GetText("TEXT_GENERIC_BACK");
        button.LabelSize = buttonFontSize;
        button.Animation.Relative = new Vector2(fromBottom, 0.0f);
        button.Animated = true;

        button = AddComponent("GuiButton", (int)Components.Index.DifficultyOK, true, true) as GuiButton;
        button.Rect = new GuiRect(backPos.x, backPos.y, backButtonWidth / aspectRatio, buttonHeight, true);
        button.Label = App.sLocale.GetText("TEXT_GENERIC_OK");
        button.LabelSize = buttonFontSize;
        button.Animation.Relative = new Vector2(fromBottom, 0.0f);
        button.Animated = true;

        // Back and OK are laid out separately at the same bottom-right spot, which works because
        // Show keeps only one of them visible.
        LayoutControlsVertically((int)Components.Index.DifficultyBack, (int)Components.Index.DifficultyBack,
                                 new Vector2(0.0f, edgeGutter), yGutter, GuiAnchor.Right | GuiAnchor.Bottom);
        LayoutControlsVertically((int)Components.Index.DifficultyOK, (int)Components.Index.DifficultyOK,
                                 new Vector2(0.0f, edgeGutter), yGutter, GuiAnchor.Right | GuiAnchor.Bottom);
    }

    public override void Destroy()
    {
        base.Destroy();
        // Flags the panel for removal after the base cleanup has run.
        Remove = true;
    }

    public void Show()
    {
        In();
        m_Fade.FadeIn();
        Active = true;

        // The pending choice restarts from the stored mode on every Show, so choices made on an
        // earlier visit without Apply are discarded.
        m_DifficultyMode = App.sPlayerState.DifficultyMode;

        int buttonId = 0;
        switch (m_DifficultyMode)
        {
        case PlayerState.DifficultyModes.Casual:
            buttonId = (int)Components.Index.DifficultyCasual;
            break;

        case PlayerState.DifficultyModes.Normal:
            buttonId = (int)Components.Index.DifficultyNormal;
            break;

        case PlayerState.DifficultyModes.PermaDeath:
            buttonId = (int)Components.Index.DifficultyPermaDeath;
            break;
        }

        GuiButton button = Find(buttonId) as GuiButton;
        button.IsToggleDown = true;
        UpdateRadioGroup(buttonId, (int)Components.Index.DifficultyCasual, (int)Components.Index.DifficultyPermaDeath);

        // All three toggles are re-enabled first so that a lock set by an earlier Show does not
        // carry over.
        button = Find((int)Components.Index.DifficultyCasual) as GuiButton;
        button.Disabled = false;
        button = Find((int)Components.Index.DifficultyNormal) as GuiButton;
        button.Disabled = false;
        button = Find((int)Components.Index.DifficultyPermaDeath) as GuiButton;
        button.Disabled = false;

        // Once a profile exists in PermaDeath, Casual and Normal stay disabled, so the mode cannot
        // be lowered from this panel.
        if (App.sPlayerState.IsProfileExists() &&
            m_DifficultyMode == PlayerState.DifficultyModes.PermaDeath)
        {
            button = Find((int)Components.Index.DifficultyCasual) as GuiButton;
            button.Disabled = true;
            button = Find((int)Components.Index.DifficultyNormal) as GuiButton;
            button.Disabled = true;
        }

        if (m_IsNewGame)
        {
            button = Find((int)Components.Index.DifficultyBack) as GuiButton;
            button.Visible = button.Active = false;
            button = Find((int)Components.Index.DifficultyOK) as GuiButton;
            button.Visible = button.Active = true;
        }
        else
        {
            button = Find((int)Components.Index.DifficultyBack) as GuiButton;
            button.Visible = button.Active = true;
            button = Find((int)Components.Index.DifficultyOK) as GuiButton;
            button.Visible = button.Active = false;
        }

        // Shows the hint for the seeded mode, because OnMessage only refreshes it when a toggle is
        // pressed.
        UpdateMode();
    }

    public void Hide()
    {
        Out();
        m_Fade.FadeOut();
        // Input stops at once, but Active is only cleared by Update when the fade out finishes.
        Disabled = true;
    }

    private void UpdateMode()
    {
        // Does nothing if the hint component is missing; an unknown mode returns early and keeps
        // the previous label.
        GuiText hint = Find((int)Components.Index.DifficultyHint) as GuiText;

        if (hint != null)
        {
            string textLabel = "";

            switch (m_DifficultyMode)
            {
            case PlayerState.DifficultyModes.Casual:
                textLabel = "TEXT_DIFFICULTYMENU_CASUAL_HINT";
                break;

            case PlayerState.DifficultyModes.Normal:
                textLabel = "TEXT_DIFFICULTYMENU_NORMAL_HINT";
                break;

            case PlayerState.DifficultyModes.PermaDeath:
                textLabel = "TEXT_DIFFICULTYMENU_PERMADEATH_HINT";
                break;

            default:
                return;
            }

            hint.Label = App.sLocale.GetText(textLabel);
        }
    }

    private void Apply()
    {
        // The next screen is started before this panel hides, and the stored mode is written last,
        // so NewGameProceed and the options Show run while App.sPlayerState still holds the old
        // value.
        if (m_IsNewGame)
        {
            App.sMainMenuPanel.NewGameProceed();
        }
        else
        {
            App.sOptionsMenuPanel.Show();
        }

        Hide();
        App.sPlayerState.DifficultyMode = m_DifficultyMode;
    }

    private void CreatePopup(string title, string body, string confirm, string cancel)
    {
        // The popup is one height unit wide and centred horizontally; at an aspect ratio of 1.6,
        // width = 0.625 and x = (1 - 0.625) / 2 = 0.1875, with the top at 0.5 and a height of 0.5.
        float ar = App.sDisplaySettings.AspectRatio();
        m_Popup = new PopupTextPanel();
        float width = 1.0f / ar;
        m_Popup.Rect = new GuiRect((1.0f - width) / 2.0f, 0.5f, width, 0.5f, false);
        m_Popup.TitleText = title;
        m_Popup.BodyText = body;
        m_Popup.ButtonOkText = confirm;
        m_Popup.ButtonCancelText = cancel;
        m_Popup.ButtonCount = 2;
        m_Popup.Create();
        m_Popup.Show();
        // Animation and TargetPosition are set after Show, using the rect assigned above;
        // AutoDestroy is off, so this panel destroys the popup itself in UpdatePopup.
        m_Popup.Animation.Relative = new Vector2(0.0f, 1.0f);
        m_Popup.Animated = true;
        m_Popup.TargetPosition = m_Popup.Rect.Position;
        m_Popup.AutoDestroy = false;
    }

    private void UpdatePopup()
    {
        // ButtonSelected is read before Destroy, and clearing m_Popup lets Update resume fading on
        // the next frame.
        if (m_Popup != null && m_Popup.IsClosed)
        {
            int id = m_Popup.ButtonSelected;
            m_Popup.Destroy();
            m_Popup = null;

            switch (id)
            {
            // On OK, a PermaDeath confirmation commits through Apply, which also hides the panel.
            case (int)Components.Index.PopupOK:
                switch (m_PopupHint)
                {
                case PopupHint.ConfirmPermaDeath:
                    Apply();
                    break;

                case PopupHint.None:
                default:
                    break;
                }
                break;

            // On Cancel the panel is re-enabled and stays open, with the PermaDeath toggle still
            // selected.
            case (int)Components.Index.PopupCancel:
                switch (m_PopupHint)
                {
                case PopupHint.ConfirmPermaDeath:
                    Disabled = false;
                    break;

                case PopupHint.None:
                    Disabled = false;
                    break;
                }
                break;
            }

            m_PopupHint = PopupHint.None;
        }
    }
}
