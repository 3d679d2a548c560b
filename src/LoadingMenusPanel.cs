/*
 * Shows the loading screen that runs the game's configuration and UI setup, then opens the main
 * menu. Once the fade in completes, a single Update runs the whole load sequence synchronously. It
 * calls BumpLoadingStep between stages, which advances the dot animation and forces a rendered
 * frame so the screen still updates. After that it creates the main menu if needed, shows it, sets
 * the app state to Panel and hides itself. Setting LoadingBlocked holds the sequence back; demo
 * mode skips the configuration stages.
 */
using ZalsaLix;

public class LoadingMenusPanel : GuiPanel
{
    private FadeHelper m_Fade = new FadeHelper(FadeHelper.Transition.EaseOut, FadeHelper.Transition.EaseIn, 0.75f);
    /// <summary>
    /// Dot brightnesses from dimmest to brightest; the array length (6) also sets the number of
    /// dots.
    /// </summary>
    private float[] m_StepAlphas = new float[] { 0.02f, 0.04f, 0.07f, 0.15f, 0.35f, 1.0f };
    private bool m_Exit = false;

    private bool m_LoadingBlocked;
    public bool LoadingBlocked
    {
        set { m_LoadingBlocked = value; }
    }

    private int m_Step = -1;

    public LoadingMenusPanel()
        : base((int)Components.Index.LoadingMenus)
    {
    }

    /// <summary>
    /// True only once a fade in has finished; a finished fade out returns false.
    /// </summary>
    public bool IsFadeInComplete()
    {
        if (m_Fade.IsComplete() && m_Fade.IsFadingIn())
        {
            return true;
        }
        return false;
    }

    public override void Update(float time)
    {
        base.Update(time);

        m_Fade.Update(time);
        Alpha = m_Fade.Alpha();

        if (m_Fade.IsComplete())
        {
            if (m_Fade.IsFadingIn())
            {
                Disabled = false;

                // While blocked, Update returns here every frame with input already enabled;
                // loading starts on the first Update after the flag is cleared.
                if (m_LoadingBlocked)
                {
                    return;
                }

                BumpLoadingStep();

                // Non-demo runs make eight bumps in all, so the step goes 0, 1, 2, 3, 4, 5, 0, 1;
                // demo mode makes one bump and goes straight to the main menu.
                if( !App.sDemoMode )
                {
                    BumpLoadingStep();

                    App.sResourceManager.LoadGameConfiguration();
                    BumpLoadingStep();

                    App.sMobPrototypeManager.LoadGameConfiguration();
                    BumpLoadingStep();

                    App.sSpriteManager.LoadGameConfiguration();
                    BumpLoadingStep();

                    App.sResourceManager.InitialiseUI();
                    BumpLoadingStep();

                    App.sMobPrototypeManager.InitialiseLevel();
                    BumpLoadingStep();

                    App.sSpriteManager.InitialiseUI();
                    BumpLoadingStep();
                }

                // The main menu is created on first use and reused afterwards.
                if (App.sMainMenuPanel == null)
                {
                    App.sMainMenuPanel = new MainMenuPanel();
                    App.sMainMenuPanel.Create();
                }
                App.sMainMenuPanel.Show();

                App.SetState(App.State.Panel);
                Hide();
                // Hide starts the fade out, so this branch does not repeat on the next frame.
                m_Exit = true;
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
        Alpha = m_Fade.Alpha();
        base.Render(parent);

        App.sDrawing.SetLayer(Drawing.Layers.GuiBackground);
        App.sDrawing.RectColLR((int)Drawing.Sprites.GuiBackground,
                               Rect.Position + new Vector2(0.4f, 0.1f), 0.8f, 0.1f,
                               new Color(1.0f, 1.0f, 1.0f, 0.5f * Alpha),
                               new Color(1.0f, 1.0f, 1.0f, 0.0f));
        // The six dots span x from 0.35 to 0.65 with a gap of 0.06; the starting index s - m_Step
        // - 1 moves the brightest dot one place right per step.
        if (m_Step != -1)
        {
            int s = m_StepAlphas.Length;
            float w = 0.3f;
            float gutter = w / (s - 1);
            Vector2 vec = new Vector2(0.5f - w / 2.0f, 0.9f);
            int index = s - m_Step - 1;
            for (int i = 0; i < s; ++i)
            {
                App.sDrawing.Sprite((int)Drawing.Sprites.GuiBackground, vec, 0.02f,
                    new Color(1.0f, 1.0f, 1.0f, m_StepAlphas[index++] * Alpha));
                if (index == s)
                {
                    index = 0;
                }
                vec.x += gutter;
            }
        }

    }

    public void Create()
    {
        TTSetting hilData = TTScript.Get("MenuManager.Defaults");
        TTSetting localData = TTScript.Get("MenuManager.LoadingMenus");

        float titleFontSize = hilData.Get("TitleFontSize").Real;
        float yGutter = hilData.Get("MenuYGutter").Real;
        float edgeGutter = hilData.Get("MenuEdgeGutter").Real;

        float bodyFontSize = localData.Get("BodyFontSize").Real;

        Rect = new GuiRect(0.0f, 0.0f, 1.0f, 1.0f, false);
        App.sGuiSystem.Add(this);
        Active = false;
        Visible = true;

        GuiText text;
        Vector2 pos = new Vector2(0.02f, 0.05f);
        text = AddComponent("GuiText", (int)Components.Index.LoadingMenusTitle, true, true) as GuiText;
        text.Rect = new GuiRect(pos.x, pos.y, 0.45f, 0.1f, false);
        text.Label = App.sLocale.GetText("TEXT_LOADINGMENUS_TITLE");
        text.LabelSize = titleFontSize;
        text.Colour = Color.white;
        text.Justify = GuiJustify.Left | GuiJustify.Middle;

        GuiTextScroll textScroll;
        Vector2 p = new Vector2(0.5f, 0.5f);
        textScroll = AddComponent("GuiTextScroll", (int)Components.Index.LoadingMenusBody, true, true) as GuiTextScroll;
        textScroll.Rect = new GuiRect(p.x, p.y, 0.9f, 0.6f, true);
        textScroll.LabelSize = bodyFontSize;
        textScroll.Colour = Color.white;
    }

    public void Show()
    {
        GuiTextScroll textScroll = Find((int)Components.Index.LoadingMenusBody) as GuiTextScroll;
        if (textScroll != null)
        {
            textScroll.SetText(App.sLocale.GetText("TEXT_LOADINGMENUS_BODY"),
                TextFormatter.Justify.Centre | TextFormatter.Justify.Top);
        }

        m_Fade.FadeIn();
        Active = true;

        App.sGuiBGFade.FadeIn();

        // Resetting the step hides the dots until the first BumpLoadingStep.
        m_Step = -1;
    }

    public void Hide()
    {
        // Unlike Show, Hide does not touch App.sGuiBGFade.
        m_Step = -1;
        m_Fade.FadeOut();
        Disabled = true;
    }

    public void Step()
    {
        // The step wraps back to 0 after 5; the first call after Show moves it from -1 to 0.
        if( ++m_Step >= m_StepAlphas.Length )
        {
            m_Step = 0;
        }
    }

    private void BumpLoadingStep()
    {
        Step();
        // A frame is drawn and presented directly, because the loading work blocks the normal loop
        // inside one Update call.
        App.Render();
        App.sGraphics.SwapBuffers();
    }
}
