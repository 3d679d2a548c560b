/*
 * Base class for timed HUD panels. Show activates the element, starts a fade-in and the in
 * animation, and records how long the element should stay up. Update advances the fade and the
 * animation each frame, counts the time down once the fade-in has finished, then starts the
 * fade-out and clears Active when that completes. Layout values shared by all elements are static
 * and are read by InitialiseApp from the Hud settings.
 */
using Sce.PlayStation.HighLevel.UI;
using Tuna;

using Vec2 = ZalsaLix.Vector2;

internal class HudElement
{
	private const float TRANSITION_SPEED = 0.75f;

	public static float ElementWidth;
	public static float ElementLeftMargin;
	public static ZalsaLix.Color PanelColour = ZalsaLix.Color.black;

	private ZalsaLix.FadeHelper m_Transition = new ZalsaLix.FadeHelper(ZalsaLix.FadeHelper.Transition.EaseOut, ZalsaLix.FadeHelper.Transition.EaseIn, TRANSITION_SPEED);
	private GuiAnimation m_Animation = new GuiAnimation();

	private bool m_Active;
	private float m_Time;
	private Vec2 m_Position;
	private bool m_BypassTime;
	private bool m_Animated;

	public HudElement()
	{
		m_Position = Vec2.zero;

		Reset();
	}

	/// <summary>
	/// Current transition alpha; subclasses multiply their colours' alpha by it.
	/// </summary>
	public float FadeAlpha { get { return m_Transition.Alpha(); } }
	public bool	Active { get { return m_Active; } }

	public Vec2 Position { get { return m_Position; } set { m_Position = value; } }
	public GuiAnimation Animation { get { return m_Animation; } set { m_Animation = value; } }

	public bool Animated { get { return m_Animated; } set { m_Animated = value; } }
	public bool BypassTime { get { return m_BypassTime; } }

	public virtual void Initialise()
	{ }

	public virtual void Reset()
	{
		m_Transition.FadeOut();
		m_Transition.SetAlpha(0.0f);

		Animation.Reset();

		m_Active = false;
		m_Time = 0;
		m_BypassTime = false;
	}

	public virtual void Update(float time)
	{
		if (m_Active == true)
		{
			m_Transition.Update(time);
			m_Animation.Update(time);

			// The countdown starts only after the fade-in completes, so the visible time is the
			// fade-in time plus the requested duration.
			if (m_Transition.IsComplete())
			{
				if (m_Transition.IsFadingIn())
				{
					if (m_BypassTime == false)
					{
						m_Time -= time;

						if (m_Time <= 0.0f)
						{
							m_Time = 0.0f;

							m_Transition.FadeOut();
							Animation.Out();
						}
					}
				}
				else if (m_Transition.IsFadingOut())
				{
					// Deactivation waits until the fade-out has finished, so subclasses that check
					// Active keep drawing while the element fades.
					m_Active = false;
				}
			}
		}
	}

	public virtual void Render()
	{ }

	public void Show(float duration)
	{
		// While a permanent show is in effect, further Show calls are ignored until Hide clears
		// the flag.
		if (m_BypassTime == true)
		{
			return;
		}

		m_Active = true;
		m_Transition.FadeIn();
		Animation.In();

		// A negative duration keeps the element shown until Hide is called.
		if (duration < 0.0f)
		{
			m_Time = 0.0f;
			m_BypassTime = true;
		}
		else
		{
			m_Time = duration;
			m_BypassTime = false;
		}
	}

	public void Hide()
	{
		// The flag is cleared even when the element is inactive, so a later Show always takes
		// effect.
		m_BypassTime = false;

		if (m_Active == true)
		{
			m_Transition.FadeOut();
			Animation.Out();

			m_Time = 0.0f;
		}
	}

	public static void InitialiseApp()
	{
		TTSetting lRoot = TTScript.Get("Hud");

		ElementWidth = lRoot.Get("ElementWidth").Real;
		ElementLeftMargin = lRoot.Get("ElementLeftMargin").Real;
		PanelColour = lRoot.Get("ElementPanelColour").Color4;
	}
}
