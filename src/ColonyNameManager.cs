/*
 * Shows a fading name label when the player arrives in a colony, using a fixed pool of name tags.
 * Each frame Update reads Colony.sPlayerInColony and finds or claims a tag for that colony. When
 * the colony differs from the previous frame's, every active tag fades out and the new tag fades
 * in with a three-second hold. Leaving all colonies fades out the active tags. Each tag then runs
 * its own fade-in, hold and fade-out cycle, and Render draws the label of every active tag at that
 * tag's current alpha. m_LastColony holds the previous frame's colony, so the fade-in fires once
 * per arrival.
 */
using System.Xml.Serialization;
using Tuna;

using ZalsaLix;
using System.Xml.Serialization;

/*
 * This manages the colony names that appear when player enters colony area
 */
class ColonyNameManager
{
	/// <summary>
	/// Size of the tag pool. If all four tags are still active when a fifth colony is entered, no
	/// tag is claimed and no label shows. m_LastColony is also left unchanged, so each later Update
	/// retries until a tag goes inactive.
	/// </summary>
	private const int    MAX_COLONY_NAME_TAGS = 4;

	private const float  TEXT_X_GUTTERING = 0.01f;
	private const float  TEXT_Y_GUTTERING = 0.01f;
	private const float  FONT_SCALE = 1.5f;

	/********************************************************
	 * Member Classes
	 */
	private class ColonyNameTag
	{
		private const float  TRANSITION_SPEED = 0.75f;

		public Colony        m_Colony;
		public bool          m_Active;
		/// <summary>
		/// Hold time left once the fade-in has finished, in the same units as the time passed to
		/// Update.
		/// </summary>
		public float         m_Time;
		public FadeHelper    m_Transition = new FadeHelper(FadeHelper.Transition.EaseOut, FadeHelper.Transition.EaseIn, TRANSITION_SPEED);

		/********************************************************
		 * Member Functions
		 */
		public ColonyNameTag()
		{
			Reset();
		}

		/// <summary>
		/// Leaves the helper fading in, but the tag stays inactive, so Render skips it until Update
		/// activates it.
		/// </summary>
		public void Reset()
		{
			m_Colony = null;
			m_Active = false;
			m_Time = 0.0f;
			m_Transition.FadeIn();
		}

		/// <summary>
		/// Runs this cycle: fade in, then once complete count m_Time down, then start the fade-out,
		/// then go inactive when the fade-out completes. With m_Time 3 and steps of 0.5, the
		/// fade-out starts on the sixth step after the fade-in completes.
		/// </summary>
		public void Update(float time)
		{
			if (m_Active)
			{
				m_Transition.Update(time);

				if (m_Transition.IsComplete())
				{
					if (m_Transition.IsFadingIn())
					{
						m_Time -= time;

						if (m_Time <= 0.0f)
						{
							m_Time = 0.0f;
							m_Transition.FadeOut();
						}
					}
					else if (m_Transition.IsFadingOut())
					{
						// m_Colony is kept, so FindColonyNameTag can still match this tag, while
						// FindEmptyColonyNameTag may now reclaim it.
						m_Active = false;
					}
				}
			}
		}
	}

	/********************************************************
	 * Member Variables
	 */
	private ColonyNameTag[] m_ColonyNames = new ColonyNameTag[MAX_COLONY_NAME_TAGS];

	public Colony m_LastColony = null;

	/********************************************************
	 * Member Functions
	 */
	public ColonyNameManager()
	{
		// Every tag must exist before Reset, because Reset calls into each one.
		for (int i = 0; i < MAX_COLONY_NAME_TAGS; i++)
		{
			m_ColonyNames[i] = new ColonyNameTag();
		}

		Reset();
	}

	public void Reset()
	{
		for (int i = 0; i < MAX_COLONY_NAME_TAGS; i++)
		{
			m_ColonyNames[i].Reset();
		}

		m_LastColony = null;
	}

	public void Update(float time)
	{
		Colony colony = Colony.sPlayerInColony;

		if (colony != null)
		{
			// A tag already bound to this colony is reused even if inactive, so re-entering the
			// same colony takes its old slot.
			int index = FindColonyNameTag(colony);

			if (index == -1)
			{
				index = FindEmptyColonyNameTag();

				if (index != -1)
				{
					m_ColonyNames[index].m_Colony = colony;
				}
			}

			if (index != -1)
			{
				/*
				 * Did we arrive in a new colony?
				 */
				if (m_LastColony != colony)
				{
					// Runs only on a change of colony, so the previous label fades out while the
					// new one fades in.
					HideAllColonyNameTags();

					m_ColonyNames[index].m_Active = true;
					m_ColonyNames[index].m_Transition.FadeIn();
					m_ColonyNames[index].m_Time = 3;

					m_LastColony = colony;
				}
			}
		}
		else
		{
			/*
			 * Are we leaving a Colony?
			 */
			if (m_LastColony != null)
			{
				// A null colony means the player is in no colony, so any visible label fades out.
				HideAllColonyNameTags();
			}

			m_LastColony = null;
		}

		// All tags advance every frame, even with no colony, so their fades can finish.
		for (int i = 0; i < MAX_COLONY_NAME_TAGS; i++)
		{
			m_ColonyNames[i].Update(time);
		}
	}

	public void Render()
	{
		for (int i = 0; i < MAX_COLONY_NAME_TAGS; i++)
		{
			if (m_ColonyNames[i].m_Active)
			{
				App.sDrawing.SetLayer(Drawing.Layers.HudGameTransition);

				if (m_ColonyNames[i].m_Colony != null)
				{
					Color text_col = Color.white;
					text_col.a = m_ColonyNames[i].m_Transition.Alpha();

					float font_scale = FONT_SCALE;
					Vector2 font_pos = Vector2.zero;
					float font_width;
					float font_height;

					App.sDrawing.MeasureText(m_ColonyNames[i].m_Colony.mLabel, font_scale, out font_width, out font_height);
					font_pos.x = TEXT_X_GUTTERING;
					// Puts the text's far edge one gutter short of 1.0. With a height of 0.05 the
					// y position is 1.0 - 0.05 - 0.01 = 0.94.
					font_pos.y = 1.0f - font_height - TEXT_Y_GUTTERING;

					App.sDrawing.DrawText(m_ColonyNames[i].m_Colony.mLabel, font_pos, font_scale, text_col);
				}
			}
		}
	}

	/********************************************************
	 * Private Functions
	 */
	private void HideAllColonyNameTags()
	{
		for (int i = 0; i < MAX_COLONY_NAME_TAGS; i++)
		{
			if (m_ColonyNames[i].m_Active)
			{
				/*
				 * Fade Colony name tag out
				 */
				m_ColonyNames[i].m_Transition.FadeOut();
			}
		}
	}

	/// <summary>
	/// Returns the first tag bound to the colony, or -1 if none is.
	/// </summary>
	private int FindColonyNameTag(Colony colony)
	{
		for (int i = 0; i < MAX_COLONY_NAME_TAGS; i++)
		{
			if (m_ColonyNames[i].m_Colony == colony)
			{
				return i;
			}
		}

		return -1;
	}

	/// <summary>
	/// Resets the inactive tag it returns, which drops its old colony binding. Returns -1 when
	/// every tag is active.
	/// </summary>
	private int FindEmptyColonyNameTag()
	{
		for (int i = 0; i < MAX_COLONY_NAME_TAGS; i++)
		{
			if (!m_ColonyNames[i].m_Active)
			{
				m_ColonyNames[i].Reset();

				return i;
			}
		}

		return -1;
	}
}
