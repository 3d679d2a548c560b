using System;
using ZalsaLix;
using Tuna;

/// <summary>
/// Start-up logos: the ImageResources named Splash1, Splash2, ... fade in, hold and fade out in
/// turn (the numbering stops at the first name not defined). Then the menu loading screen is
/// created and shown; it loads the game configuration and opens the main menu. In developer mode
/// the logos are skipped unless Debug.SplashScreens is true.
/// </summary>
public class SplashScreens : IDisposable
{
    private const float FADE_SPEED = 0.75f;
    private const float HOLD_TIME = 2.0f;

    private FadeHelper m_Fade = new FadeHelper(FadeHelper.Transition.EaseOut, FadeHelper.Transition.EaseIn, FADE_SPEED);
    private ImageResource m_Logo = null;
    private int m_LogoNumber = 0;
    private float m_HoldTime = 0.0f;
    private bool m_Done = false;

    public SplashScreens()
    {
        m_Fade.FadeOut();
        m_Fade.SetAlpha(0.0f);

        if (TTDebug.DeveloperMode && TTDebug.SplashScreens == false)
        {
            m_Done = true;
        }
        else
        {
            NextLogo();
        }
    }

    public void Update(float time)
    {
        if (m_Done)
        {
            Finish();
            return;
        }

        m_Fade.Update(time);

        if (m_Fade.IsComplete())
        {
            if (m_Fade.IsFadingIn())
            {
                m_HoldTime -= time;
                if (m_HoldTime <= 0.0f)
                {
                    m_Fade.FadeOut();
                }
            }
            else
            {
                NextLogo();
            }
        }
    }

    public void Render()
    {
        if (m_Logo == null)
        {
            return;
        }

        App.sDrawing.SetLayer(Drawing.Layers.GuiBackground);

        // Drawn centred at the image's own pixel size.
        float width = (float)m_Logo.Width / App.sScreenRect.Width;
        float height = (float)m_Logo.Height / App.sScreenRect.Height;
        Color colour = Color.white;
        colour.a = m_Fade.Alpha();

        App.sDrawing.GuiImage(m_Logo.mId, new Vector2(0.5f, 0.5f), width, height, colour);
    }

    public void Dispose()
    {
        ReleaseLogo();
    }

    /// <summary>
    /// Loads the next defined logo that loads and starts its fade in, or marks the splash done.
    /// </summary>
    private void NextLogo()
    {
        ReleaseLogo();

        ImageResource logo;
        while ((logo = App.sResourceManager.GetImageResource("Splash" + (++m_LogoNumber))) != null)
        {
            if (logo.Load())
            {
                m_Logo = logo;
                m_HoldTime = HOLD_TIME;
                m_Fade.FadeIn();
                return;
            }
        }

        m_Done = true;
    }

    private void ReleaseLogo()
    {
        if (m_Logo != null)
        {
            m_Logo.Dispose();
            m_Logo = null;
        }
    }

    /// <summary>
    /// Shows the menu loading screen, which leads on to the main menu. Leaving the splash state
    /// makes App dispose this object.
    /// </summary>
    private void Finish()
    {
        ReleaseLogo();

        App.sLoadingMenusPanel = new LoadingMenusPanel();
        App.sLoadingMenusPanel.Create();
        App.sLoadingMenusPanel.Show();

        App.SetState(App.State.Panel);
    }
}
