/*
 * Shows a loading screen while a level is prepared, with a row of six dots whose brightest dot
 * moves one place on each Step call. Show fills the body with the level's localised label and
 * starts the panel fade and the global background fade. When the fade in completes, Update lets
 * one more frame pass and then starts, continues, restarts or loads the level according to flags
 * the caller set beforehand, then calls Hide. Render draws the dots only after Step has been
 * called at least once since Show.
 */
using ZalsaLix;

public class LoadingLevelPanel : GuiPanel
{
    private FadeHelper m_Fade = new FadeHelper(FadeHelper.Transition.EaseOut, FadeHelper.Transition.EaseIn, 0.75f);
    /// <summary>
    /// Dot brightnesses from dimmest to brightest; the array length (6) also sets the number of
    /// dots.
    /// </summary>
    private float[] m_StepAlphas = new float[] { 0.02f, 0.04f, 0.07f, 0.15f, 0.35f, 1.0f };
    private bool m_Exit = false;

    private string m_LevelName;
    public string LevelName
    {
        get { return m_LevelName; }
        set { m_LevelName = value; }
    }

    /// <summary>
    /// Flags are checked in the order StartGame, ContinueGame, RestartGame, and each is cleared
    /// after use; with none set, Update falls back to LoadLevel.
    /// </summary>
    private bool m_StartGame;
    public bool StartGame
    {
        set { m_StartGame = value; }
    }

    private bool m_ContinueGame;
    public bool ContinueGame
    {
        set { m_ContinueGame = value; }
    }

	private bool m_RestartGame;
	public bool RestartGame
	{
		set { m_RestartGame = value; }
	}
	
	/// <summary>
	/// False on Show. The first frame with a complete fade in only sets it true, and the level work
	/// runs on the next frame, so the fully faded-in panel is drawn at least once before that work
	/// starts.
	/// </summary>
	private bool m_FinalRender;

    private int m_Step = -1;

    public LoadingLevelPanel()
        : base((int)Components.Index.LoadingLevel)
    {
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

                if (m_FinalRender) // to stop the flicker of the pause screen
                {
                    if (m_StartGame)
                    {
                        App.sGame.StartGame(m_LevelName);
                        App.SetState(App.State.Game);
                        m_StartGame = false;
                    }
                    else if (m_ContinueGame)
                    {
                        App.sGame.ContinueGame(m_LevelName);
                        App.SetState(App.State.Game);
                        m_ContinueGame = false;
                    }
					else if (m_RestartGame)
					{
						App.sGame.RestartLevel();
                        App.SetState(App.State.Game);
						m_RestartGame = false;
					}
                    else
                    {
                        // This path leaves the app state unchanged, unlike the three flag paths.
                        App.sGame.LoadLevel(m_LevelName);
                    }

                    // Hide starts a fade out, so on later frames IsFadingIn no longer matches and
                    // this branch does not run again.
                    Hide();
                    m_Exit = true;
                }

                m_FinalRender = true;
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
        // Six dots spread over a width of 0.3 from x = 0.35, so the gap is 0.3 / 5 = 0.06. With
        // step 0, index starts at 5, so the first dot gets 1.0 and then wraps to 0.02, 0.04 and so
        // on. With step 1, index starts at 4, giving 0.35, 1.0, 0.02, ..., so the bright dot moves
        // one place right on each step.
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
        TTSetting localData = TTScript.Get("MenuManager.LoadingLevel");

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
        text = AddComponent("GuiText", (int)Components.Index.LoadingLevelTitle, true, true) as GuiText;
        text.Rect = new GuiRect(pos.x, pos.y, 0.45f, 0.1f, false);
        text.Label = App.sLocale.GetText("TEXT_LOADINGLEVEL_TITLE");
        text.LabelSize = titleFontSize;
        text.Colour = Color.white;
        text.Justify = GuiJustify.Left | GuiJustify.Middle;

        GuiTextScroll textScroll;
        Vector2 p = new Vector2(0.5f, 0.5f);
        textScroll = AddComponent("GuiTextScroll", (int)Components.Index.LoadingLevelBody, true, true) as GuiTextScroll;
        textScroll.Rect = new GuiRect(p.x, p.y, 0.9f, 0.6f, true);
        textScroll.LabelSize = bodyFontSize;
        textScroll.Colour = Color.white;
    }

    public void Show()
    {
        GuiTextScroll textScroll = Find((int)Components.Index.LoadingLevelBody) as GuiTextScroll;
        if (textScroll != null)
        {
            // The label key is built from the uppercased level name; for example, level "forest"
            // uses "TEXT_FOREST_LABEL".
            string levelLabel = "TEXT_" + m_LevelName.ToUpper() + "_LABEL";
            string label = App.sLocale.GetText(levelLabel);
            string template = App.sLocale.GetText("TEXT_LOADINGLEVEL_BODY");
            // Placeholder {0} gets the label, and {1} gets the raw level name in developer mode or
            // an empty string otherwise.
            string body = string.Format(template, label, Tuna.TTDebug.DeveloperMode ? m_LevelName : "");
            textScroll.SetText(body, TextFormatter.Justify.Centre | TextFormatter.Justify.Top);
        }

        m_Fade.FadeIn();
        Active = true;

        App.sGuiBGFade.FadeIn();

        m_FinalRender = false;
        m_Step = -1;
    }

    public void Hide()
    {
        // Resetting the step hides the dots for the rest of the fade out.
        m_Step = -1;
        m_Fade.FadeOut();
        Disabled = true;
        App.sGuiBGFade.FadeOut();
    }

    public void Step()
    {
        // The step counts 0 to 5 and then wraps; the first call after Show moves it from -1 to 0.
        if (++m_Step >= m_StepAlphas.Length)
        {
            m_Step = 0;
        }
    }
}
