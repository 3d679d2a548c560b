/*
 * Selection fixed at a screen position with a radius. Each Update passes m_Position, m_Radius
 * divided by the display aspect ratio, and m_Radius to the base. Radius 0.1 at ratio 1.6 gives
 * 0.0625. Render draws nothing of its own.
 */
using Tuna;
using System.Xml.Serialization;

using ZalsaLix;

/*
 * HUD element that exists on the screen
 */
class HudScreenSelection : HudSelection
{
	public Vector2 m_Position;
	public float m_Radius;	

	public override void Update(float time, Selection selected)
	{
		base.Update(time, selected);

		float width_scale = App.sDisplaySettings.AspectRatio();
		
		Update(m_Position, m_Radius / width_scale, m_Radius);
	}

	public override void Render()
	{
		if (m_Transition.IsComplete() && m_Transition.IsFadingOut())
			return;
	}
}
