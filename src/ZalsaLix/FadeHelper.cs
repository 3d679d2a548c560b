using System;

namespace ZalsaLix
{
	/// <summary>
	/// Alpha that eases between 0 and 1 over a fixed duration: up to 1 along the in-curve after
	/// FadeIn, down to 0 along the out-curve after FadeOut. A new helper is faded out, complete, at
	/// alpha 0. The direction persists after completion, so IsComplete() with IsFadingIn() means
	/// fully shown and with IsFadingOut() fully hidden. Reversing mid-fade continues from the
	/// current alpha.
	/// </summary>
	public class FadeHelper
	{
		public enum Transition
		{
			/// <summary>Starts slowly and speeds up: t squared.</summary>
			EaseIn,
			/// <summary>Starts quickly and slows down: 1 - (1 - t) squared.</summary>
			EaseOut
		}

		private Transition m_InCurve;
		private Transition m_OutCurve;
		private float m_Duration;
		// Elapsed fraction of the current fade, 0 to 1; 1 means complete.
		private float m_Progress = 1.0f;
		private bool m_FadingIn = false;
		private float m_Alpha = 0.0f;

		/// <param name="duration">Seconds a full fade takes.</param>
		public FadeHelper(Transition fade_in, Transition fade_out, float duration = 0.75f)
		{
			m_InCurve = fade_in;
			m_OutCurve = fade_out;
			m_Duration = duration;
		}

		public void FadeIn()
		{
			m_FadingIn = true;
			m_Progress = Inverse(m_InCurve, m_Alpha);
		}

		public void FadeOut()
		{
			m_FadingIn = false;
			m_Progress = Inverse(m_OutCurve, 1.0f - m_Alpha);
		}

		public void Update(float dt)
		{
			if (m_Progress >= 1.0f)
			{
				return;
			}

			m_Progress += dt / m_Duration;
			// Absorbs float drift, so a fade completes on the frame its duration has elapsed.
			if (m_Progress >= 1.0f - 1e-5f)
			{
				m_Progress = 1.0f;
			}

			m_Alpha = m_FadingIn ? Ease(m_InCurve, m_Progress) : 1.0f - Ease(m_OutCurve, m_Progress);
		}

		public float Alpha()
		{
			return m_Alpha;
		}

		/// <summary>
		/// Snaps the alpha and stops any fade in progress; the direction is kept.
		/// </summary>
		public void SetAlpha(float alpha)
		{
			m_Alpha = alpha;
			m_Progress = 1.0f;
		}

		public bool IsComplete()
		{
			return m_Progress >= 1.0f;
		}

		public bool IsFadingIn()
		{
			return m_FadingIn;
		}

		public bool IsFadingOut()
		{
			return !m_FadingIn;
		}

		private static float Ease(Transition curve, float t)
		{
			return curve == Transition.EaseIn ? t * t : 1.0f - (1.0f - t) * (1.0f - t);
		}

		/// <summary>
		/// The t at which the curve reaches value.
		/// </summary>
		private static float Inverse(Transition curve, float value)
		{
			value = Math.Max(0.0f, Math.Min(1.0f, value));
			return curve == Transition.EaseIn ? (float)Math.Sqrt(value) : 1.0f - (float)Math.Sqrt(1.0f - value);
		}
	}
}
