/*
 * Holds a screen offset that shrinks to zero as a 0.75-second ease transition's alpha rises from 0
 * to 1: In and Out start the transition, Update advances it, and X and Y read the scaled offset.
 */
using Tuna;

public class GuiAnimation
{
	private ZalsaLix.Vector2 m_Relative = ZalsaLix.Vector2.zero;
	private ZalsaLix.FadeHelper m_Transition = new ZalsaLix.FadeHelper(ZalsaLix.FadeHelper.Transition.EaseOut, ZalsaLix.FadeHelper.Transition.EaseIn, 0.75f);
	
	public float X
	{
		// Example: a relative x of 100 at alpha 0.25 gives 75.
		get { return m_Relative.x * (1.0f - m_Transition.Alpha()); }
	}
	
	public float Y
	{
		get { return m_Relative.y * (1.0f - m_Transition.Alpha()); }
	}
	
	public ZalsaLix.Vector2 Relative
	{
		set { m_Relative = value; }
	}

	public virtual void Update(float elapsedTime)
	{
		m_Transition.Update(elapsedTime);
	}

	public bool IsComplete()
	{
		if (m_Transition.IsComplete())
		{
			if (m_Transition.IsFadingIn())
			{
				return true;
			}
			if (m_Transition.IsFadingOut())
			{
				return true;
			}
		}

		return false;
	}

	public void In()
	{
		m_Transition.FadeIn();
	}

	public void Out()
	{
		m_Transition.FadeOut();
	}
	
	/// <summary>
	/// Forces alpha to 0, so X and Y return the full offset until In is called.
	/// </summary>
	public void Reset()
	{
		m_Transition.FadeOut();
		m_Transition.SetAlpha(0.0f);
	}
}
