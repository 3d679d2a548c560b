/*
 * World-anchored selection that lets the player dock. It fades in or out as the
 * PlayerDockingAvailable state changes and draws a selectable highlight while visible. When
 * selected, it sets PlayerDocking to true only if docking is still available, and returns whether
 * the selection counted.
 */
using Tuna;
using ZalsaLix;

/*
 * Hud element that allows the player to dock their ship
 */
class HudDocking : HudWorldSelection
{
	public override void Initialise()
	{
		App.sStateManager.AddObserver(StateManager.StateID.PlayerDockingAvailable, DockingAvailableListener);
	}

	public override void Render()
	{
		base.Render();

		if (m_Transition.IsComplete() && m_Transition.IsFadingOut())
			return;

		App.sHudManager.RenderSelectableHighlight(Position, m_Transition.Alpha());
	}

	public override bool OnSelectObject()
	{
		if (!m_Active)
			return false;

		bool valid_selection = (bool)(App.sStateManager.GetBool(StateManager.StateID.PlayerDockingAvailable));

		if (valid_selection)
			App.sStateManager.Set(StateManager.StateID.PlayerDocking, true);

		return valid_selection;
	}

	private void DockingAvailableListener(System.Object state)
	{
		// The state is stored even while inactive, so a later Show picks the matching fade
		// direction.
		m_State = (bool) state;

		if (m_Active && m_State)
		{
			m_Transition.FadeIn();
		}
		else
		{
			m_Transition.FadeOut();
		}
	}
}
