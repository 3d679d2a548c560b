/*
 * Shows an end-of-game screen: Show pauses the game, loads a full-screen background image and
 * rewinds an auto-scrolling story text, and the Continue button calls Hide. Hide fades out both
 * the panel and the sound and switches the app state back to Game straight away. Update then waits
 * until both fades have finished before it unpauses the game, disposes of the image and destroys
 * the panel. On the way in, the switch to Panel state and the re-enabling of input also wait until
 * the game no longer reports sound pausing.
 */
using ZalsaLix;

public class GameCompleteMenuPanel : GuiPanel
{
    private FadeHelper m_Fade = new FadeHelper(FadeHelper.Transition.EaseOut, FadeHelper.Transition.EaseIn, 0.75f);
    private bool m_Exit = false;
    private ImageResource m_BGImageResource;

    public GameCompleteMenuPanel()
        : base((int)Components.Index.GameComplete)
    {
    }

    public override void Update(float time)
    {
        base.Update(time);

        m_Fade.Update(time);
        Alpha = m_Fade.Alpha();

        if (m_Fade.IsComplete())
        {
            // Completion of the fade in is held back while the game reports sound pausing; Update
            // checks again each frame until the sound pause ends.
            if (m_Fade.IsFadingIn() && !App.sGame.IsSoundPausing)
            {
                App.SetState(App.State.Panel);
                Disabled = false;
            }
            else if (m_Fade.IsFadingOut() && App.sSoundManager.IsFadeOutComplete())
            {
                Active = false;

                if (App.sGame != null)
                {
                    App.sGame.UnpauseGame();
                }

                // The image is released here rather than in Hide, so it keeps drawing while Alpha
                // fades down.
                if (m_BGImageResource != null)
                {
                    m_BGImageResource.Dispose();
                    m_BGImageResource = null;
                }
                // The panel destroys itself once the fade out completes.
                Destroy();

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

        // The image is scaled to fit the height and centred. For a 1920x1080 texture, fitScale =
        // 1/1080, and normWidth = (1920/1080) / 1.778 = 1.0 at 16:9, which fills the width
        // exactly.
        if (Alpha > 0.0f && m_BGImageResource != null)
        {
            App.sDrawing.SetLayer(Drawing.Layers.GuiBackground);

            GuiRect rect = new GuiRect(0.0f, 0.0f, 1.0f, 1.0f, false);
            Color c = Color.white;
            c.a = Alpha;
            ResourceManager.TextureInfo info = App.sResourceManager.GetTextureInfo(m_BGImageResource.mId);
            float ar = App.sDisplaySettings.AspectRatio();
            float fitScale = rect.Height / info.mTexture2D.Height;
            float normWidth = (info.mTexture2D.Width * fitScale) / ar;

            App.sDrawing.GuiImage(m_BGImageResource.mId,
                                  new Vector2(rect.CentreX, rect.CentreY),
                                  normWidth, rect.Height,
                                  c);
        }

        // The strip is drawn after the image, on the same layer, with a half-alpha left edge
        // fading to transparent on the right.
        App.sDrawing.SetLayer(Drawing.Layers.GuiBackground);
        App.sDrawing.RectColLR((int)Drawing.Sprites.GuiBackground,
                               Rect.Position + new Vector2(0.4f, 0.1f), 0.8f, 0.1f,
                               new Color(1.0f, 1.0f, 1.0f, 0.5f * Alpha),
                               new Color(1.0f, 1.0f, 1.0f, 0.0f));
    }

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

        if (msg == GuiSystem.MessageType.Button)
        {
            int i = (int)value;

            // Continue is the only button handled; any other id falls through and returns false.
            switch (i)
            {
            case (int)Components.Index.GameCompleteContinue:
                Hide();
                break;
            }
        }
        return false;
    }

    public void Create()
    {
        TTSetting hilData = TTScript.Get("MenuManager.Defaults");
        TTSetting localData = TTScript.Get("MenuManager.GameComplete");

        float buttonHeight = hilData.Get("MenuButtonHeight").Real;
        float buttonFontSize = hilData.Get("MenuButtonFontSize").Real;
        float backButtonWidth = hilData.Get("MenuBackButtonWidth").Real;
        float titleFontSize = hilData.Get("TitleFontSize").Real;
        float yGutter = hilData.Get("MenuYGutter").Real;
        float edgeGutter = hilData.Get("MenuEdgeGutter").Real;

        float contentFontSize = localData.Get("ContentFontSize").Real;
        float scrollSpeed = localData.Get("ScrollSpeed").Real;

        Rect = new GuiRect(0.0f, 0.0f, 1.0f, 1.0f, false);
        App.sGuiSystem.Add(this);
        Active = false;
        Visible = true;

        float aspectRatio = App.sDisplaySettings.AspectRatio();

        GuiText text;
        Vector2 pos = new Vector2(0.02f, 0.05f);
        text = AddComponent("GuiText", (int)Components.Index.GameCompleteTitle, true, true) as GuiText;
        text.Rect = new GuiRect(pos.x, pos.y, 0.45f, 0.1f, false);
        text.Label = App.sLocale.GetText("TEXT_STORY_END_OF_GAME_TITLE");
        text.LabelSize = titleFontSize;
        text.Colour = Color.white;
        text.Justify = GuiJustify.Left | GuiJustify.Middle;

        GuiTextScroll textScroll;
        Vector2 p = new Vector2(0.1f, 0.2f);
        float w = 0.8f;
        float h = 0.6f;
        textScroll = AddComponent("GuiTextScroll", (int)Components.Index.GameCompleteCaption, true, true) as GuiTextScroll;
        textScroll.Rect = new GuiRect(p.x, p.y, w, h, false);
        textScroll.LabelSize = contentFontSize;
        // SetText receives the text key directly, with centred, top-aligned justification.
        textScroll.SetText("TEXT_STORY_END_OF_GAME", TextFormatter.Justify.Centre | TextFormatter.Justify.Top);
        textScroll.Colour = Color.white;
        textScroll.ClipView = true;
        // The speed comes from the GameComplete settings block.
        textScroll.AutoScrollSpeed = scrollSpeed;

        GuiButton button;
        // The zero position is replaced by the layout call below, which anchors the button at the
        // bottom right.
        Vector2 backPos = Vector2.zero;
        float fromBottom = 1.0f;
        button = AddComponent("GuiButton", (int)Components.Index.GameCompleteContinue, true, true) as GuiButton;
        button.Rect = new GuiRect(backPos.x, backPos.y, backButtonWidth / aspectRatio, buttonHeight, true);
        button.Label = App.sLocale.GetText("TEXT_GENERIC_CONTINUE");
        button.LabelSize = buttonFontSize;
        button.Animation.Relative = new Vector2(fromBottom, 0.0f);
        button.Animated = true;

        LayoutControlsVertically((int)Components.Index.GameCompleteContinue, (int)Components.Index.GameCompleteContinue,
                                 new Vector2(0.0f, edgeGutter), yGutter, GuiAnchor.Right | GuiAnchor.Bottom);
    }

    public void Show()
    {
        In();
        m_Fade.FadeIn();
        // Alpha is set at once so the first render uses the start value of the fade.
        Alpha = m_Fade.Alpha();

        GuiTextScroll textScroll = Find((int)Components.Index.GameCompleteCaption) as GuiTextScroll;
        // Rewinds the scroll so every showing starts at the top of the text.
        textScroll.ScrollPosition = 0.0f;

        Active = true;

        if (App.sGame != null)
        {
            App.sGame.PauseGame();
        }

        // If Load fails the resource is disposed of and cleared, so Render skips the image and
        // Update has nothing to release.
        m_BGImageResource = App.sResourceManager.GetImageResource("End_Final");
        if (m_BGImageResource != null && !m_BGImageResource.Load())
        {
            m_BGImageResource.Dispose();
            m_BGImageResource = null;
        }
    }

    public void Hide()
    {
        Out();
        m_Fade.FadeOut();
        App.sSoundManager.FadeOut();
        Disabled = true;
        // The app state switches to Game at once, while the panel and the sound are still fading
        // out.
        App.SetState(App.State.Game);
    }
}
