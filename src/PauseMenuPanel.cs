/*
 * Builds and drives the in-game pause menu. Create lays out the title and buttons once. Show
 * pauses the game and fades the menu in, and Update advances the fade each frame: after the
 * fade-in it hands the app to the panel state once sound pausing ends, and after the fade-out it
 * unpauses once the sound fade-out finishes. Each button press in OnMessage picks a TransitionHint
 * before calling Hide, and that hint decides whether Hide fades sound and background, switches to
 * the game state and destroys cached sub-menus. While a sub-panel or the quit popup is open,
 * Update only tracks that child.
 */
using ZalsaLix;
using D = GuiDefinitions.Defs;

public class PauseMenuPanel : GuiPanel
{
	public PauseMenuPanel() : base(BaseClassType.GuiPanel)
	{
	}

	/// <summary>
	/// The child panels take precedence each frame: an open sub-panel is checked first, then the
	/// popup, and only when neither exists does this panel run its own fade and animation.
	/// </summary>
	public override void Update(float time)
	{
		base.Update(time);

		// Sub panel.
		if (m_SubPanel != null)
		{
			Disabled = true;
			// Cross-fades with the sub-panel, so as the history log reaches full alpha this panel
			// reaches zero; a sub-panel alpha of 0.25 gives 0.75 here.
			Alpha = 1.0f - m_SubPanel.Alpha;
			
			// Once the sub-panel closes, input returns here, but the return below still skips this
			// frame's own fade.
			if (m_SubPanel.Active == false)
			{
				Disabled = false;
				m_SubPanel = null;
			}

			return;
		}
		// While the quit popup is open, its result is polled each frame instead of running this
		// panel's fade.
		if (m_Popup != null)
		{
			UpdatePopup();
			return;
		}

		m_Fade.Update(time);
		Alpha = m_Fade.Alpha();

		if (Animated)
		{
			// The animation offset is added to the position saved at the end of Create, so the
			// slide is measured from the resting place.
			Rect.X = TargetPosition.x + Animation.X;
			Rect.Y = TargetPosition.y + Animation.Y;
		}

		if (m_Fade.IsComplete())
		{
			// Input stays disabled until the fade-in has ended and the game reports its sound has
			// paused; until then this check repeats every frame.
			if (m_Fade.IsFadingIn())
			{
				// Once the sound has finished pausing.
				if (App.sGame.IsSoundPausing == false)
				{
					App.SetState(App.State.Panel);
					Disabled = false;
				}
			}
			else if (m_Fade.IsFadingOut())
			{
				// If the sound has finish fading Out.
				if (App.sSoundManager.IsFadeOutComplete())
				{
					// Deactivating only after the sound fade-out completes keeps the menu on
					// screen while the audio fades.
					Active = false;

					App.sDrawing.CleanUpGui();

					// Game is paused, so resume.
					if (App.sGame != null && m_TransitionHint != TransitionHint.Menu)
					{
						// A Menu hint means another menu has taken over while the game stays
						// paused, so unpausing is skipped in that case.
						App.sGame.UnpauseGame();
					}
				}
			}
		}
	}

	public override void Render(GuiComponent parent)
	{
		base.Render(parent);

		App.sDrawing.SetLayer(Drawing.Layers.GuiBackground);
		// Draws a soft horizontal band near the top, half the panel's alpha on the left and
		// transparent on the right, so it fades with the panel.
		App.sDrawing.RectColLR((int)ResourceManager.Textures.UISoftCircle, Rect.Position + new Vector2(0.4f, 0.1f), 0.8f, 0.1f, new Color(1.0f, 1.0f, 1.0f, 0.5f * Alpha), new Color(1.0f, 1.0f, 1.0f, 0.0f));
	}

	public override bool OnMessage(GuiSystem.MessageType msg, float x, float y, float value)
	{
		// Ignoring input while Disabled blocks clicks during fades, while a sub-panel is open and
		// while the quit popup is up.
		if (Disabled)
		{
			return false;
		}

		if (base.OnMessage(msg, x, y, value) == true)
		{
			return true; // Handled by child component.
		}

		if (msg == GuiSystem.MessageType.ButtonPressed)
		{
			int id = (int)value;
			
			switch(id)
			{
			case (int)D.GUI_ID_BUTTON_PAUSEMENU_QUIT:
				{
					// Stays disabled until the popup closes; UpdatePopup re-enables it on Cancel.
					Disabled = true;
					// These strings are locale keys, which PopupTextPanel.Create resolves.
					CreatePopup("TEXT_QUIT_POPUP_TITLE", "TEXT_QUIT_POPUP_BODY", "TEXT_QUIT_POPUP_QUIT", "TEXT_QUIT_POPUP_CANCEL");
					m_PopupHint = PopupHint.Quit;
				}
				break;

			case (int)D.GUI_ID_BUTTON_PAUSEMENU_OPTIONS:
				{
					// The Menu hint keeps the game paused and makes Hide skip the state switch and
					// the sub-menu teardown.
					m_TransitionHint = TransitionHint.Menu;
					Hide();
					
					// The options panel is created lazily and cached in App; a Hide with a Game or
					// RestartQuit hint destroys it and clears the reference.
					if (App.sOptionsMenuPanel == null)
					{
						App.sOptionsMenuPanel = new OptionsMenuPanel();
						App.sOptionsMenuPanel.Create();
					}
					
					App.sOptionsMenuPanel.Show();
				}
				break;

			case (int)D.GUI_ID_BUTTON_PAUSEMENU_ARTIFACTS:
				{
					Artifacts();
				}
				break;

			case (int)D.GUI_ID_BUTTON_PAUSEMENU_PROGRESS:
				{
					m_TransitionHint = TransitionHint.Menu;
					Hide();
					
					if (App.sProgressMenuPanel == null)
					{
						App.sProgressMenuPanel = new ProgressMenuPanel();
						App.sProgressMenuPanel.Create();
					}
					
					App.sProgressMenuPanel.Show();
				}
				break;

			case (int)D.GUI_ID_BUTTON_PAUSEMENU_MAP:
				// The map shares the Menu hint, so the game stays paused while the state manager
				// switches to the level map.
				m_TransitionHint = TransitionHint.Menu;
				Hide();
				App.sStateManager.Set(StateManager.StateID.PlayerLevelMap, true);
				break;

			case (int)D.GUI_ID_BUTTON_PAUSEMENU_RESUME:
				{
					// Resume is the only button here that sets the Game hint, so Hide fades sound
					// and background, slides out and returns to the game state; Update then
					// unpauses after the sound fade.
					m_TransitionHint = TransitionHint.Game;
					Hide();
				}
				break;

			case (int)D.GUI_ID_BUTTON_PAUSEMENU_HELP:
				{
					m_TransitionHint = TransitionHint.Menu;
					Hide();
					
					// The tutorial log is a new panel each time and is not stored in m_SubPanel,
					// so this panel fades out fully rather than cross-fading with it.
					TutorialHistory help_log = new TutorialHistory();
					help_log.Create();
					help_log.Show();
				}
				break;
			}
		}

		return false;
	}

	public void Create()
	{
		// Must run once before Show: it registers the panel with the GUI system while inactive,
		// then builds the title and buttons sized from the script settings.
		TTSetting default_script = TTScript.Get("MenuManager.Defaults");
		TTSetting pause_script = TTScript.Get("MenuManager.Pause");

		float BUTTON_WIDTH = default_script.Get("MenuButtonWidth").Real;
		float BUTTON_HEIGHT = default_script.Get("MenuButtonHeight").Real;
		float BUTTON_FONT_SIZE = default_script.Get("MenuButtonFontSize").Real;
		float BACK_BUTTON_WIDTH = default_script.Get("MenuBackButtonWidth").Real;
		float TITLE_FONT_SIZE = default_script.Get("TitleFontSize").Real;

		float Y_GUTTER = default_script.Get("MenuYGutter").Real;
		float EDGE_GUTTER = default_script.Get("MenuEdgeGutter").Real;

		Rect = new GuiRect(0, 0, 1.0f, 1.0f);
		App.sGuiSystem.Add(this);
		Active = false;
		Visible = true;

		// Button widths are divided by the aspect ratio so the buttons keep their proportions on
		// wide screens.
		float aspect = App.sDisplaySettings.AspectRatio();

		// Title.
		{
			GuiText text = AddComponent("GuiText", (int)D.GUI_ID_TEXT_PAUSEMENU_TITLE) as GuiText;
			text.Rect = new GuiRect(0.02f, 0.05f, 0.45f, 0.1f);
			text.Label = App.sLocale.GetText("TEXT_PAUSEMENU_TITLE");
			text.LabelSize = TITLE_FONT_SIZE;
			text.Colour = Color.white;
			text.Justify = GuiJustify.Left | GuiJustify.Middle;
		}

		// Buttons.
		{
			Vector2 position = Vector2.zero;

			// Each button slides from a horizontal offset one larger than the previous, so they
			// stagger: map 1, artifacts 2, progress 3, resume 4, then help -5, options -6 and quit
			// -7 from the opposite side.
			float offset = 1.0f;

			// Top.
			
			GuiButton t1 = AddComponent("GuiButton", (int)D.GUI_ID_BUTTON_PAUSEMENU_MAP) as GuiButton;
			t1.Rect = new GuiRect(position.x, position.y, BUTTON_WIDTH / aspect, BUTTON_HEIGHT, true);
			t1.Label = App.sLocale.GetText("TEXT_PAUSEMENU_MAP");
			t1.LabelSize = BUTTON_FONT_SIZE;
			t1.Animation.Relative = new Vector2(offset, 0);
			t1.Animated = true;
			offset += 1;
			
			GuiButton t2 = AddComponent("GuiButton", (int)D.GUI_ID_BUTTON_PAUSEMENU_ARTIFACTS) as GuiButton;
			t2.Rect = new GuiRect(position.x, position.y, BUTTON_WIDTH / aspect, BUTTON_HEIGHT, true);
			t2.Label = App.sLocale.GetText("TEXT_PAUSEMENU_ARTIFACTS");
			t2.LabelSize = BUTTON_FONT_SIZE;
			t2.Animation.Relative = new Vector2(offset, 0);
			t2.Animated = true;
			offset += 1;

			GuiButton t3 = AddComponent("GuiButton", (int)D.GUI_ID_BUTTON_PAUSEMENU_PROGRESS) as GuiButton;
			t3.Rect = new GuiRect(position.x, position.y, BUTTON_WIDTH / aspect, BUTTON_HEIGHT, true);
			t3.Label = App.sLocale.GetText("TEXT_PAUSEMENU_PROGRESS");
			t3.LabelSize = BUTTON_FONT_SIZE;
			t3.Animation.Relative = new Vector2(offset, 0);
			t3.Animated = true;
			offset += 1;

			GuiButton t4 = AddComponent("GuiButton", (int)D.GUI_ID_BUTTON_PAUSEMENU_RESUME) as GuiButton;
			t4.Rect = new GuiRect(position.x, position.y, BACK_BUTTON_WIDTH / aspect, BUTTON_HEIGHT, true);
			t4.Label = App.sLocale.GetText("TEXT_PAUSEMENU_RESUME");
			t4.LabelSize = BUTTON_FONT_SIZE;
			t4.Animation.Relative = new Vector2(offset, 0);
			t4.Animated = true;

			// Map through progress are stacked at the right middle, and resume is laid out alone
			// at the bottom right, raised by the edge gutter.
			LayoutControlsVertically((int)D.GUI_ID_BUTTON_PAUSEMENU_MAP, (int)D.GUI_ID_BUTTON_PAUSEMENU_PROGRESS, new Vector2(0.0f, 0.0f), Y_GUTTER, GuiAnchor.Right | GuiAnchor.Middle);
			LayoutControlsVertically((int)D.GUI_ID_BUTTON_PAUSEMENU_RESUME, (int)D.GUI_ID_BUTTON_PAUSEMENU_RESUME, new Vector2(0.0f, EDGE_GUTTER), Y_GUTTER, GuiAnchor.Right | GuiAnchor.Bottom);

			// Bottom.

			offset += 1;

			GuiButton b1 = AddComponent("GuiButton", (int)D.GUI_ID_BUTTON_PAUSEMENU_HELP) as GuiButton;
			b1.Rect = new GuiRect(position.x, position.y, BUTTON_WIDTH / aspect, BUTTON_HEIGHT, true);
			b1.Label = App.sLocale.GetText("TEXT_PAUSEMENU_HELP");
			b1.LabelSize = BUTTON_FONT_SIZE;
			b1.Animation.Relative = new Vector2(-offset, 0);
			b1.Animated = true;
			offset += 1;
			
			GuiButton b2 = AddComponent("GuiButton", (int)D.GUI_ID_BUTTON_PAUSEMENU_OPTIONS) as GuiButton;
			b2.Rect = new GuiRect(position.x, position.y, BUTTON_WIDTH / aspect, BUTTON_HEIGHT, true);
			b2.Label = App.sLocale.GetText("TEXT_PAUSEMENU_OPTIONS");
			b2.LabelSize = BUTTON_FONT_SIZE;
			b2.Animation.Relative = new Vector2(-offset, 0);
			b2.Animated = true;
			offset += 1;

			GuiButton b3 = AddComponent("GuiButton", (int)D.GUI_ID_BUTTON_PAUSEMENU_QUIT) as GuiButton;
			b3.Rect = new GuiRect(position.x, position.y, BACK_BUTTON_WIDTH / aspect, BUTTON_HEIGHT, true);
			b3.Label = App.sLocale.GetText("TEXT_PAUSEMENU_QUIT");
			b3.LabelSize = BUTTON_FONT_SIZE;
			b3.Animation.Relative = new Vector2(-offset, 0);
			b3.Animated = true;

			// Help and options are stacked at the left middle, and quit is placed alone at the
			// bottom left.
			LayoutControlsVertically((int)D.GUI_ID_BUTTON_PAUSEMENU_HELP, (int)D.GUI_ID_BUTTON_PAUSEMENU_OPTIONS, new Vector2(0.0f, EDGE_GUTTER), Y_GUTTER, GuiAnchor.Left | GuiAnchor.Middle);
			LayoutControlsVertically((int)D.GUI_ID_BUTTON_PAUSEMENU_QUIT, (int)D.GUI_ID_BUTTON_PAUSEMENU_QUIT, new Vector2(0.0f, EDGE_GUTTER), Y_GUTTER, GuiAnchor.Left | GuiAnchor.Bottom);
		}

		// The whole panel slides by one full height vertically; TargetPosition records the resting
		// place that Update adds the animation offset to.
		Animation.Relative = new Vector2(0.0f, -1.0f);
		Animated = true;
		TargetPosition = Rect.Position;;
	}

	public void Show(bool reset_transition = false)
	{
		// Passing true forces the Game hint. Otherwise a Menu hint left over from a sub-menu keeps
		// the panel from replaying its slide-in and from pausing the game again.
		if (reset_transition)
		{
			m_TransitionHint = TransitionHint.Game;
		}

		In();
		m_Fade.FadeIn();
		
		if (m_TransitionHint == TransitionHint.Game)
		{
			Animation.In();
		}

		Active = true;

		if (m_TransitionHint == TransitionHint.Game)
		{
			// Pause game.
			if (App.sGame != null)
			{
				App.sGame.PauseGame();
			}
		}

		// Disable the Quit button, if we are in a 'Permadeath Level', and the player ship is dead 
		GuiButton quit_button = Find((int)D.GUI_ID_BUTTON_PAUSEMENU_QUIT) as GuiButton;
		// Quit is blocked in perma-death mode while the player ship exists and is dead.
		if ( App.sPlayerState.DifficultyMode == PlayerState.DifficultyModes.PermaDeath && 
	         App.sGame.mPlayerShip != null && 
		     ! App.sGame.mPlayerShip.IsAlive )
		{
			quit_button.Disabled = true;
		}
		else
		{
			quit_button.Disabled = false;
		}

		GuiButton help_button = Find((int)D.GUI_ID_BUTTON_PAUSEMENU_HELP) as GuiButton;
		// Help is disabled while the tutorials bin is empty.
		if (App.sPlayerState.TutorialsBin.Count == 0)
		{
			help_button.Disabled = true;
		}
		else
		{
			help_button.Disabled = false;
		}

		App.sGuiBGFade.FadeIn();
	}

	public void Hide()
	{
		// Callers must set the hint first. Game and RestartQuit fade the sound out, return the app
		// to the game state and destroy every cached sub-menu, and Game also fades the background
		// and slides the panel out. Menu only fades this panel so the next menu can take over.
		Out();
		m_Fade.FadeOut();

		if (m_TransitionHint == TransitionHint.Game)
		{
			App.sGuiBGFade.FadeOut();
			Animation.Out();
		}

		if (m_TransitionHint == TransitionHint.Game ||
		    m_TransitionHint == TransitionHint.RestartQuit)
		{
			App.sSoundManager.FadeOut();
		}

		// Input stays off until a later Show completes its fade-in.
		Disabled = true;

		if (m_TransitionHint == TransitionHint.Game ||
		    m_TransitionHint == TransitionHint.RestartQuit)
		{
			App.SetState(App.State.Game);
			
			if (App.sControlsMenuPanel != null)
			{
				App.sControlsMenuPanel.Destroy();
				App.sControlsMenuPanel = null;
			}
			
			if (App.sAudioMenuPanel != null)
			{
				App.sAudioMenuPanel.Destroy();
				App.sAudioMenuPanel = null;
			}
			
			if (App.sDifficultyMenuPanel != null)
			{
				App.sDifficultyMenuPanel.Destroy();
				App.sDifficultyMenuPanel = null;
			}
			
			if (App.sProgressMenuPanel != null)
			{
				App.sProgressMenuPanel.Destroy();
				App.sProgressMenuPanel = null;
			}
			
			if (App.sOptionsMenuPanel != null)
			{
				App.sOptionsMenuPanel.Destroy();
				App.sOptionsMenuPanel = null;
			}
		}
	}

	public void Artifacts()
	{
		HistoryLog log = new HistoryLog();
		// Storing the log in m_SubPanel makes Update cross-fade with it and wait for it to close
		// before re-enabling input.
		m_SubPanel = log;
		
		log.Create(HistoryLog.Modes.Artifacts);
		log.Show();
	}

	// POPUP
	
	private void CreatePopup(string title, string body, string confirm, string cancel)
	{
		// The width is one unit divided by the aspect ratio, centred horizontally, with the top
		// halfway down the screen; an aspect of 1.6 gives a width of 0.625 and an x of 0.1875.
		float aspect = App.sDisplaySettings.AspectRatio();

		m_Popup = new PopupTextPanel();
		
		float width = 1.0f / aspect;
		m_Popup.Rect = new GuiRect((1.0f - width) / 2, 0.5f, width, 0.5f);
		
		m_Popup.TitleText = title;
		m_Popup.BodyText = body;
		
		m_Popup.ButtonOkText = confirm;
		m_Popup.ButtonCancelText = cancel;
		m_Popup.ButtonCount = 2;
		
		m_Popup.Create();
		m_Popup.Show();

		// TargetPosition is taken after the rect is placed so the slide ends at the centred
		// position.
		m_Popup.Animation.Relative = new Vector2(0.0f, 1.0f);
		m_Popup.Animated = true;
		m_Popup.TargetPosition = m_Popup.Rect.Position;

		// AutoDestroy is off so the popup stays alive after closing until UpdatePopup reads
		// ButtonSelected and destroys it. AutoPause is left false, so the popup never pauses or
		// unpauses the game itself.
		m_Popup.AutoDestroy = false;
	}

	private void UpdatePopup()
	{
		if (m_Popup != null && m_Popup.IsClosed)
		{
			// The selection is read before Destroy, and clearing m_Popup lets Update take its
			// normal path next frame; m_PopupHint is reset after any outcome.
			int selected = m_Popup.ButtonSelected;

			m_Popup.Destroy();
			m_Popup = null;
			
			switch (selected)
			{
			// OK Button.
			case (int)D.GUI_ID_BUTTON_GENERIC_OK:
				switch (m_PopupHint)
			{
				case PopupHint.None:
					break;
				case PopupHint.Quit:
					m_TransitionHint = TransitionHint.RestartQuit;
					Hide();
					// In perma-death mode with a dead ship, progress is erased instead of saved;
					// every other quit saves.
					if (App.sPlayerState.DifficultyMode == PlayerState.DifficultyModes.PermaDeath)
					{
						if (App.sGame.mPlayerShip != null && 
						    !App.sGame.mPlayerShip.IsAlive)
						{
							App.sPlayerState.EraseProgress();
						}
						else
						{
							App.sPlayerState.SaveProgress(true);
						}
					}
					else
					{
						App.sPlayerState.SaveProgress(true);
					}
					
					App.sGame.Quit();
					App.sLoadingMenusPanel.Show();
					break;
				case PopupHint.Restart:
					m_TransitionHint = TransitionHint.RestartQuit;
					Hide();
					
					// NOTE: The level and game are NOT restarted. Just exit to the level loading panel.
					// The level loading panel handles if the level specified is the current level in the state.
					// It triggers the restart.
					App.sGame.mLoadingLevelPanel.RestartGame = true;
					App.sGame.mLoadingLevelPanel.Show();
					App.SetState(App.State.Panel);
					break;
				}
				break;
				
				// Cancel Button.
			case (int)D.GUI_ID_BUTTON_GENERIC_CANCEL:
				// Cancel re-enables this panel whatever the hint was.
				switch (m_PopupHint)
			{
				case PopupHint.Quit:
					Disabled = false;
					break;
				case PopupHint.Restart:
					Disabled = false;
					break;
				case PopupHint.None:
					Disabled = false;
					break;
				default:
					break;
				}
				break;
			}
			
			// Reset.
			m_PopupHint = PopupHint.None;
		}
	}


	// Members.

	private PauseMenuPanel.PopupHint m_PopupHint = PopupHint.None;
	/// <summary>
	/// Defaults to Game so the first Show pauses the game and slides the panel in.
	/// </summary>
	private PauseMenuPanel.TransitionHint m_TransitionHint = TransitionHint.Game;
	
	private enum TransitionHint
	{
		Game,
		Menu,
		RestartQuit,
	}
	
	private enum PopupHint
	{
		None,
		Quit,
		Restart,
	}
	
	/// <summary>
	/// Set only by Artifacts; Update clears it once the sub-panel is no longer active.
	/// </summary>
	private GuiPanel m_SubPanel = null;

	/// <summary>
	/// Its alpha drives the panel's Alpha, and its completion state gates the pause, unpause and
	/// deactivation steps in Update.
	/// </summary>
	private FadeHelper m_Fade = new FadeHelper(FadeHelper.Transition.EaseOut, FadeHelper.Transition.EaseIn);

	// Popup.
	PopupTextPanel m_Popup = null;
}
