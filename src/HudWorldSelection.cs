/*
 * Selection anchored to a point in the world. While active it takes its root from a selected
 * player. It places itself m_Distance from that root, along a direction rotated by
 * m_RootAngleOffset. Both the distance and the rotation scale with the fade alpha, so the element
 * swings out from the root as it fades in. The resulting position and m_RootRadius are passed to
 * the base Update.
 */
using System;
using Tuna;
using System.Xml.Serialization;

using ZalsaLix;

/*
 * HUD element that exists within the world, attached / detached to a game object
 */
class HudWorldSelection : HudSelection
{
	public Vector2	m_RotatedPosition;
	public Vector2  m_RootPosition;
	public float	m_DistanceOffset;
	public float    m_RootRadiusOffset;
	public float	m_RootAngleOffset;
	protected float	m_RootAngle;
	float			m_Distance;
	float			m_RootRadius;

	/********************************************************
	 * Member Functions
	 */
	public HudWorldSelection()
		: base()
	{
		m_DistanceOffset = 1.0f;
		m_RootRadiusOffset = 1.0f;

		Reset();
	}

	public override void Update(float time, Selection selected)
	{
		if (m_Active)
		{
			if (Type == Selection.Types.InterfaceFlora)
			{
				// Flora selections use radius 5 and distance 0, so they sit on the root position
				// unless an offset changes it.
				m_RootRadius = 5.0f;
				m_Distance = 0.0f;
				m_RootAngle = 0.0f;

				m_Distance *= m_DistanceOffset;
				m_RootRadius *= m_RootRadiusOffset;
			}
			else if (selected != null && selected.Type == Selection.Types.Player)
			{
				m_RootPosition = selected.Position;
				// Root radius is 2.5 times and distance 6 times the player's radius, before the
				// offsets, which default to 1. Radius 2 gives a root radius of 5 and a distance of
				// 12.
				m_RootRadius = selected.Radius * 2.5f;
				m_Distance = selected.Radius * 6.0f;

				if (selected.Object is Entity)
				{
					m_RootAngle = 0.0f;
				}

				m_Distance *= m_DistanceOffset;
				m_RootRadius *= m_RootRadiusOffset;
			}
		}

		// The base Update runs first so the alpha used below is current for this frame.
		base.Update(time, selected);

		// The offset points along negative y and grows with alpha. At alpha 0 the element sits
		// exactly on the root.
		Vector2 distance = new Vector2(0.0f, -m_Distance * m_Transition.Alpha());

		if (m_IsSelected)
			distance = new Vector2(0.0f, -m_Distance);

		float span = m_IsSelected ? 1.0f : m_Transition.Alpha();
		float cos = TTMathf.Cos(m_RootAngleOffset * span);
		float sine = TTMathf.Sin(m_RootAngleOffset * span);

		// Standard 2D rotation of the offset by the opened angle, then translated to the root
		// position.
		m_RotatedPosition.x = (cos*distance.x) - (sine*distance.y);
		m_RotatedPosition.y = (sine*distance.x) + (cos*distance.y);
		m_RotatedPosition += m_RootPosition;

		Update(m_RotatedPosition, m_RootRadius);
	}
}
