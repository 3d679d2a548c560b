/*
 * Runs the control-mode options screen. Three toggle buttons form a radio group for touch, virtual
 * pad and small virtual pad, and a back button commits the choice. While the screen is open, the
 * selected mode lives only in m_ControlMode; Apply writes it to the player state when Back is
 * released. Show reads the current mode from the player state, presses the matching button and
 * refreshes the group. Fading works the same way as in the other menu panels: Update maps fade
 * progress to alpha, input and activity.
 */
using Sce.PlayStation.HighLevel.UI;

using ZalsaLix;

public class ControlsMenuPanel : GuiPanel
{
	public ControlsMenuPanel() : base(6)
	{
	}
	
	public override void Update(float time)
	{
		base.Update(time);

		m_Fade.Update(time);
		
		Alpha = m_Fade.Alpha();
		// At the end of a fade, a fade-in lets input through again and a fade-out deactivates the
		// panel.
		if (m_Fade.IsComplete())
		{
			if (m_Fade.IsFadingIn())
			{
				Disabled = false;
			}
			else if (m_Fade.IsFadingOut())
			{
				Active = false;
				if (m_Exit)
				{
					m_Exit = false;			
				}
			}
		}
	}
	
	public override void Render(GuiComponent parent)
	{
		base.Render(parent);		
		App.sDrawing.SetLayer(Drawing.Layers.GuiBackground);
		// The background strip runs from half the panel alpha down to transparent white, so it
		// fades along with the panel.
		App.sDrawing.RectColLR((int)Drawing.Tags.Solid, Rect.Position + new Vector2(0.4f, 0.1f), 0.8f, 0.1f, new Color(1.0f,1.0f,1.0f, 0.5f * Alpha), new Color(1.0f,1.0f,1.0f,0.0f));	
	}	

	public override bool OnMessage(GuiSystem.MessageType msg, float x, float y, float value)
	{
		// Messages are ignored while Disabled, which covers the fade-out and the fade-in that
		// follows it. The base class sees each message first.
		if (Disabled)
			return(false);
				
		if (base.OnMessage(msg, x, y, value))
			return(true);

		if (msg == GuiSystem.MessageType.FocusReleased)
		{
			int id = (int)value;
			
			switch(id)
			{
				case (int)ControlsEnums.Buttons.Touch:
				{
					GuiButton child = Find(id) as GuiButton;
					// The mode only changes if the release leaves this button toggled down.
					// UpdateRadioGroup then receives the pressed id and the first and last ids of
					// the mode buttons.
					if (child.IsToggleDown)
					{
						UpdateRadioGroup(id, (int)ControlsEnums.Buttons.Touch, (int)ControlsEnums.Buttons.VirtualPadSmall);
						// The choice is held locally here and reaches the player state only when
						// Back runs Apply.
						m_ControlMode = PlayerState.ControlModes.Touch;
						UpdateMode();
					}
					break;
				}
				case (int)ControlsEnums.Buttons.VirtualPad:
				{
					GuiButton child = Find(id) as GuiButton;
					if (child.IsToggleDown)
					{
						UpdateRadioGroup(id, (int)ControlsEnums.Buttons.Touch, (int)ControlsEnums.Buttons.VirtualPadSmall);
						m_ControlMode = PlayerState.ControlModes.VirtualPad;
						UpdateMode();
					}
					break;
				}
				case (int)ControlsEnums.Buttons.VirtualPadSmall:
				{
					GuiButton child = Find(id) as GuiButton;
					if (child.IsToggleDown)
					{
						UpdateRadioGroup(id, (int)ControlsEnums.Buttons.Touch, (int)ControlsEnums.Buttons.VirtualPadSmall);
						m_ControlMode = PlayerState.ControlModes.VirtualPadSmall;
						UpdateMode();
					}
					break;
				}
				
				// Back commits the pending mode and returns to the options panel.
				case (int)ControlsEnums.Buttons.Back:
				{
					Apply();
					break;
				}
			}			
		}
		
		return(false);
	}
	
	public void Create()
	{
		TTSetting defaultSettings = TTScript.Get("MenuManager.Defaults");
		TTSetting settings = TTScript.Get("MenuManager.Controls");
		
		float width = defaultSettings.Get("MenuButtonWidth").Real;
		float height = defaultSettings.Get("MenuButtonHeight").Real;
		float buttonFontSize = defaultSettings.Get("MenuButtonFontSize").Real;
		
		Rect = new GuiRect(0.0f, 0.0f, 1.0f, 1.0f, false);
		App.sGuiSystem.Add(this);
		
		Active = false;
		Visible = true;
		
		float aspect = App.sDisplaySettings.AspectRatio();
		
		GuiText title;
		
		Vector2 pos = new Vector2(0.02f, 0.05f);
		
		title = AddComponent("GuiText", (int)ControlsEnums.Buttons.Title, true, true) as GuiText;
		title.Rect = new GuiRect(pos.x, pos.y, 0.45f, 0.1f, false);
		title.Label = App.sLocale.GetText("TEXT_CONTROLSMENU_TITLE");
		title.LabelSize = defaultSettings.Get("TitleFontSize").Real;
		title.Colour = Color.white;
		title.Justify = GuiJustify.Left|GuiJustify.Middle;
		
		GuiButton child;
		float offset = -1.0f;
		
		child = AddComponent("GuiButton", (int)ControlsEnums.Buttons.Touch, true, true) as GuiButton;
		child.IsToggleOnce = true;
		// The width is divided by the aspect ratio. The mode buttons pass false as the last rect
		// argument, whereas the back button passes true.
		child.Rect = new GuiRect(0.0f, 0.0f, settings.Get("ButtonWidth").Real / aspect, settings.Get("ButtonHeight").Real, false);
		child.Label = App.sLocale.GetText("TEXT_CONTROLSMENU_TOUCH");
		child.LabelSize = settings.Get("ButtonFontSize").Real;
		// The animation offsets step -1, -2 and -3 across the three mode buttons, and the back
		// button uses +1.
		child.Animation.Relative = new Vector2(offset, 0.0f);
		child.Animated = true;

		offset += -1.0f;
		child = AddComponent("GuiButton", (int)ControlsEnums.Buttons.VirtualPad, true, true) as GuiButton;
		child.IsToggleOnce = true;
		child.Rect = new GuiRect(0.0f, 0.0f, settings.Get("ButtonWidth").Real / aspect, settings.Get("ButtonHeight").Real, false);
		child.Label = App.sLocale.GetText("TEXT_CONTROLSMENU_VIRTUALPAD");
		child.LabelSize = settings.Get("ButtonFontSize").Real;
		child.Animation.Relative = new Vector2(offset, 0.0f);
		child.Animated = true;

		offset += -1.0f;
		child = AddComponent("GuiButton", (int)ControlsEnums.Buttons.VirtualPadSmall, true, true) as GuiButton;
		child.IsToggleOnce = true;
		child.Rect = new GuiRect(0.0f, 0.0f, settings.Get("ButtonWidth").Real / aspect, settings.Get("ButtonHeight").Real, false);
		child.Label = App.sLocale.GetText("TEXT_CONTROLSMENU_VIRTUALPADSMALL");
		child.LabelSize = settings.Get("ButtonFontSize").Real;
		child.Animation.Relative = new Vector2(offset, 0.0f);
		child.Animated = true;

		// Lays out the mode buttons, from Touch to VirtualPadSmall, as one centred column about
		// (0.5, 0.5) with the default menu gutter.
		LayoutControlsVertically((int)ControlsEnums.Buttons.Touch, (int)ControlsEnums.Buttons.VirtualPadSmall, 
									new Vector2(0.5f, 0.5f), defaultSettings.Get("MenuYGutter").Real, 
									GuiAnchor.Centre|GuiAnchor.Middle);
		
		GuiButton button;
		pos = Vector2.zero;
		offset = 1.0f;
		
		button = AddComponent("GuiButton", (int)ControlsEnums.Buttons.Back, true, true) as GuiButton;
		button.Rect = new GuiRect(pos.x, pos.y, defaultSettings.Get("MenuBackButtonWidth").Real / aspect, defaultSettings.Get("MenuButtonHeight").Real, true);
		button.Label = App.sLocale.GetText("TEXT_GENERIC_BACK");
		button.LabelSize = defaultSettings.Get("MenuButtonFontSize").Real;
		button.Animation.Relative = new Vector2(offset, 0.0f);
		button.Animated = true;
		
		// Using the same id at both ends lays out only the back button, in the bottom-right corner
		// and inset by the edge gutter.
		LayoutControlsVertically((int)ControlsEnums.Buttons.Back, (int)ControlsEnums.Buttons.Back, 
									new Vector2(0.0f, defaultSettings.Get("MenuEdgeGutter").Real), 
									defaultSettings.Get("MenuYGutter").Real, GuiAnchor.Right|GuiAnchor.Bottom);
					
	}

	public void Show()
	{
		In();
		m_Fade.FadeIn();
		Active = true;
		
		// Every Show starts again from the stored mode.
		m_ControlMode = App.sPlayerState.ControlMode;
		
		int id = 0;
		
		// Maps the mode to its button id. Any mode other than these three leaves id at 0.
		switch(m_ControlMode)
		{
			case PlayerState.ControlModes.Touch:
			{
				id = (int)ControlsEnums.Buttons.Touch;
				break;
			}
			case PlayerState.ControlModes.VirtualPad:
			{
				id = (int)ControlsEnums.Buttons.VirtualPad;
				break;
			}
			case PlayerState.ControlModes.VirtualPadSmall:
			{
				id = (int)ControlsEnums.Buttons.VirtualPadSmall;
				break;
			}
		}
		
		GuiButton child = Find(id) as GuiButton;
		// Forces the matching button down and refreshes the group, so the buttons match the stored
		// mode when the panel opens.
		child.IsToggleDown = true;
		UpdateRadioGroup(id, (int)ControlsEnums.Buttons.Touch, (int)ControlsEnums.Buttons.VirtualPadSmall);
		
		UpdateMode();
	}
	
	public void Hide()
	{
		Out();		
		m_Fade.FadeOut();
		Disabled = true;
	}

	private void UpdateMode()
	{
	}
	
	private void Apply()
	{
		// The options panel is shown and this panel's fade-out starts before the mode is stored.
		// UpdateControlMode runs after the assignment, so it sees the new value.
		App.sOptionsMenuPanel.Show();
		Hide();
		
		App.sPlayerState.ControlMode = m_ControlMode;
		App.sPlayerState.UpdateControlMode();
	}
	
	private bool					m_Exit;
	private FadeHelper				m_Fade = new FadeHelper(FadeHelper.Transition.EaseOut, FadeHelper.Transition.EaseIn, 0.75f);
	/// <summary>
	/// The pending control mode picked on this screen. It is copied from the player state in Show
	/// and written back in Apply.
	/// </summary>
	private PlayerState.ControlModes m_ControlMode;
}
