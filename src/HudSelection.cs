/*
 * Base for HUD selections. It holds a fade transition, an active flag, a state flag and a lazily
 * built sprite. Show and Hide set m_Active and start a fade, and Show fades in only when m_State
 * is true. Update must run every frame to advance the fade and work out the stepped alpha that
 * subclasses use while selected.
 */
using Tuna;
using System.Xml.Serialization;

using ZalsaLix;

class HudSelection : Selection
{
	private const float TRANSITION_SPEED = 0.75f;

	protected bool m_Active;
	public float m_FadeAlphaStepped;
	public string m_SpriteName;
	public SpriteDef m_SpriteDef;
	public SpriteInstance m_SpriteInstance;
	public bool m_IsSelected;
	protected bool m_State;
	public FadeHelper m_Transition = new FadeHelper(FadeHelper.Transition.EaseOut, FadeHelper.Transition.EaseIn, TRANSITION_SPEED);

	/********************************************************
	 * Member Functions
	 */
	public HudSelection()
		: base()
	{
		Reset();
	}

	public virtual void Initialise()
	{

	}

	public virtual void Reset()
	{
		m_Transition.FadeOut();
		// Alpha is forced to zero so a new or reset element starts hidden, instead of fading out
		// from full.
		m_Transition.SetAlpha(0.0f);
		// State defaults to true, so Show fades in unless a listener has set it false.
		m_State = true;
		m_Active = false;
		m_IsSelected = false;
	}

	public void Hide()
	{
		m_Active = false;
		m_Transition.FadeOut();
	}

	public void SetIsSelected()
	{
		m_IsSelected = true;
	}

	public void Show()
	{
		m_Active = true;
		m_IsSelected = false;

		if (m_State)
			m_Transition.FadeIn();
		else
			m_Transition.FadeOut();
	}

	public virtual void Update(float time, Selection selected)
	{
		// The sprite instance is built once, on the first Update that has a sprite name.
		if (m_SpriteInstance == null && m_SpriteName != "")
		{
			App.sSpriteManager.GetSpriteDef(m_SpriteName, out m_SpriteDef);
			m_SpriteInstance = m_SpriteDef.CreateSpriteInstance();

			Team team = Team.GetTeam("Team1");
			Attributes attributes = new Attributes(1.0f, 1.0f, 1.0f);
			m_SpriteDef.ProcessSpriteInstance(m_SpriteInstance, attributes, team.mColours);
		}

		m_Transition.Update(time);
		// Truncates alpha times 16 and keeps the low bit, giving 0 or 1 that flips as the alpha
		// moves. Alpha 0.3 gives 4, which is 0; alpha 0.35 gives 5, which is 1.
		m_FadeAlphaStepped = ((int)(m_Transition.Alpha() * 16)) & 1;
	}

	public virtual void Render()
	{
		// Draws the selection's box only when touch-region debug rendering is on.
		if (App.sDebugRenderOptions.TouchRegions)
		{
			if (m_Transition.IsComplete() && m_Transition.IsFadingOut())
				return;

			App.sDrawing.SetLayer(Drawing.Layers.HudDebug);
			App.sDrawing.DebugBox(Position - new Vector2(HalfWidth, HalfHeight), new Vector2(HalfWidth * 2.0f, HalfHeight * 2.0f), new Color(0.0f, 1.0f, 0.5f, m_Transition.Alpha() * 0.4f), Drawing.CoordSystems.Game);
		}
	}

	/// <summary>
	/// The base handles no selection and reports false.
	/// </summary>
	public virtual bool OnSelectObject()
	{
		return false;
	}
}
