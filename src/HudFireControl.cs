/*
 * World-anchored button that turns fire control off. Selecting it sets the attack mode to None,
 * clears the fire-control, target-trees and target-enemies states, and plays a click. Render draws
 * its sprite at the rotated position computed by HudWorldSelection. While selected it flickers
 * with the stepped alpha instead of the fade alpha.
 */
using Tuna;
using System.Xml.Serialization;

using ZalsaLix;

/*
 * Hud element that allows the player to set their fire control mode
 */
class HudFireControl : HudWorldSelection
{
	public override bool OnSelectObject()
	{
		if (!m_Active)
			return false;

		App.sPlayerState.AttackMode = PlayerState.AttackModes.None;

		App.sStateManager.Set(StateManager.StateID.PlayerFireControl, false);
		App.sStateManager.Set(StateManager.StateID.PlayerTargetTrees, false);
		App.sStateManager.Set(StateManager.StateID.PlayerTargetEnemies, false);

		App.sSoundManager.Play("HudClick", 1.0f, 0.0f, false, false);

		return true;
	}

	public override void Render()
	{
		base.Render();

		if (m_Transition.IsComplete() && m_Transition.IsFadingOut())
			return;

		Vector2 pos = new Vector2(m_RotatedPosition.x, m_RotatedPosition.y);
		float fade = m_IsSelected ? m_FadeAlphaStepped : m_Transition.Alpha();

		App.sDrawing.SetLayer(Drawing.Layers.HudPlayer);

		SpriteInstance.RawLayer layer = m_SpriteInstance != null ? m_SpriteInstance.GetRawLayer("Selected") : null;

		if (layer != null)
		{
			// The "Selected" layer shows normally only while neither targeting state is set, which
			// is the state this button selects.
			if ((bool)(App.sStateManager.Get(StateManager.StateID.PlayerTargetTrees)) || (bool)(App.sStateManager.Get(StateManager.StateID.PlayerTargetEnemies)))
				layer.mMode = SpriteDef.LayerModes.Disabled;
			else
				layer.mMode = SpriteDef.LayerModes.Normal;
		}

		if (m_SpriteInstance != null)
			m_SpriteInstance.Render(pos, 1.0f, m_RootAngleOffset * (m_IsSelected ? 1.0f : m_Transition.Alpha()) + m_RootAngle, fade);
	}
}
