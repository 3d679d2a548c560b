/*
 * Shows a modal text popup with a title, a body that grows the panel when its text overflows, and
 * one or two buttons. The owner sets the texts and options, sets Rect, calls Create and then Show,
 * and polls IsClosed. A button press records ButtonSelected and calls Hide, and Update deactivates
 * the panel when the fade-out ends, destroying it only if AutoDestroy is on. AutoPause makes Show
 * pause the game and Hide fade the sound, and Update then waits for that fade before closing and
 * unpausing.
 */
using ZalsaLix;
using D = GuiDefinitions.Defs;

public class PopupTextPanel : GuiPanel
{
	/// <summary>
	/// The title, body and button texts are locale keys resolved in Create, so they must be set
	/// before it.
	/// </summary>
	public string TitleText { set { m_TitleText = value; } }
	public string BodyText { set { m_BodyText = value; } }
	
	public string ButtonOkText { set { m_ButtonOkText = value; } }
	public string ButtonCancelText { set { m_ButtonCancelText = value; } }
	
	public int ButtonCount { set { m_ButtonCount = value; } }
	public bool AutoPause { set { m_AutoPause = value; } }
	public bool AutoDestroy { set { m_AutoDestroy = value; } }
	
	/// <summary>
	/// Turns true once Update deactivates the panel after its fade-out, not when Hide is called.
	/// </summary>
	public bool IsClosed { get { return Active == false; } }
	public int ButtonSelected { get { return m_ButtonSelected; } }

	private string m_TitleText = null;
	private string m_BodyText = null;

	private FadeHelper m_Fade = new FadeHelper(FadeHelper.Transition.EaseOut, FadeHelper.Transition.EaseIn);

	private string m_ButtonOkText = "TEXT_GENERIC_OK";
	private string m_ButtonCancelText = "TEXT_GENERIC_CANCEL";

	/// <summary>
	/// Only values above one add the cancel button.
	/// </summary>
	private int m_ButtonCount = 1;

	private bool m_AutoPause = false;
	private bool m_AutoDestroy = true;

	/// <summary>
	/// Stays -1 until a button is pressed.
	/// </summary>
	private int m_ButtonSelected = -1;
	
	public PopupTextPanel() : base(BaseClassType.Popup)
	{
	}
	
	// Parts.
	
	public override void Update(float time)
	{
		base.Update(time);

		m_Fade.Update(time);
		Alpha = m_Fade.Alpha();

		if (Animated)
		{
			Rect.X = TargetPosition.x + Animation.X;
			Rect.Y = TargetPosition.y + Animation.Y;
		}

		if (m_Fade.IsComplete())
		{
			if (m_Fade.IsFadingIn())
			{
				Disabled = false;
			}
			else if (m_Fade.IsFadingOut())
			{
				if (m_AutoPause && App.sGame != null && 
				    App.sSoundManager.IsFadeOutComplete() == false)
				{
					return;
				}

				Active = false;
				
				if (m_AutoDestroy)
				{
					Destroy();
				}
				
				if (m_AutoPause)
				{
					// Game is paused, so resume.
					if (App.sGame != null)
					{
						App.sGame.UnpauseGame();
					}
				}
			}
		}
	}

	public override void Render(GuiComponent parent)
	{
		// The layer override stays on while the dimmed full-screen backdrop, panel background,
		// title bar and children are drawn, then is turned off.
		App.sDrawing.SetLayer(Drawing.Layers.Popup);
		App.sDrawing.SetLayerOverride(true);

		// Back.
		App.sDrawing.SetLayer(Drawing.Layers.GuiBackground);
		GuiRect overall = new GuiRect(0.0f, 0.0f, 1.0f, 1.0f);
		// The backdrop is black at up to 40% opacity, scaled by the fade.
		App.sDrawing.Rect((int)ResourceManager.Textures.UISoftCircle, new Vector2(overall.CentreX, overall.CentreY), overall.Width, overall.Height, new Color(0.0f, 0.0f, 0.0f, 0.4f * m_Fade.Alpha()));
		
		// Background.
		GuiRect rect = Rect;
		Color colour = BGColour;
		colour.a = colour.a * Alpha;
		App.sDrawing.Rect((int)ResourceManager.Textures.UISoftCircle, new Vector2(rect.CentreX, rect.CentreY), rect.Width, rect.Height, 0.01f, colour);
		
		float bar_height = 0.1f;
		// The bar is centred 0.05 below the panel top, so its 0.1 height spans the title row that
		// Create places there.
		App.sDrawing.RectColLR((int)ResourceManager.Textures.UISoftCircle, new Vector2(rect.CentreX, rect.Top + (bar_height / 2)), rect.Width, bar_height, new Color(1.0f, 1.0f, 1.0f, 0.5f * Alpha), new Color(1.0f, 1.0f, 1.0f, 0.0f));

		base.Render(parent);
		
		App.sDrawing.SetLayerOverride(false);
	}
	
	public override bool OnMessage(GuiSystem.MessageType msg, float x, float y, float value)
	{
		if (Disabled)
		{
			return false;
		}
		
		if (base.OnMessage(msg, x, y, value) == true)
		{
			return true; // Handled by child component.
		}
		
		switch (msg)
		{
		case GuiSystem.MessageType.ButtonPressed:
			int id = (int)value;
			switch (id)
			{
			case (int)D.GUI_ID_BUTTON_GENERIC_OK:
				// This value is what the owner reads from ButtonSelected once IsClosed turns true.
				m_ButtonSelected = 19;
				Hide();
				return true;
				
			case (int)D.GUI_ID_BUTTON_GENERIC_CANCEL:
				m_ButtonSelected = 20;
				Hide();
				return true;
			}
			break;
		}

		
		return false;
	}
	
	public void Create()
	{
		TTSetting default_script = TTScript.Get("MenuManager.Defaults");
		TTSetting welcome_script = TTScript.Get("MenuManager.PopupText");

		float BUTTON_WIDTH = default_script.Get("MenuButtonWidth").Real;
		float BUTTON_HEIGHT = default_script.Get("MenuButtonHeight").Real;
		float BUTTON_FONT_SIZE = default_script.Get("MenuButtonFontSize").Real;
		float TITLE_FONT_SIZE = default_script.Get("TitleFontSize").Real;

		float TEXT_GUTTER = welcome_script.Get("TextGutter").Real;
		float BUTTON_GUTTER = welcome_script.Get("ButtonGutter").Real;
		float EDGE_GUTTER = welcome_script.Get("EdgeGutter").Real;
		
		// Create does not set Rect, so the owner must set it first; the body height and button
		// layout are derived from it.
		App.sGuiSystem.Add(this);
		Active = false;
		Visible = true;

		float aspect = App.sDisplaySettings.AspectRatio();

		// Title.
		float last_bottom = 0.0f;
		{
			Vector2 position = new Vector2(0.02f, 0.0f);

			float height = 0.1f;
			
			GuiText text = AddComponent("GuiText", (int)D.GUI_ID_TEXT_POPUP_TITLE) as GuiText;
			text.Rect = new GuiRect(position.x, position.y, 0.45f, height);
			text.Label = App.sLocale.GetText(m_TitleText);
			text.LabelSize = TITLE_FONT_SIZE;
			text.Colour = Color.white;
			text.Justify = GuiJustify.Left | GuiJustify.Middle;
			
			last_bottom = height;
		}

		// Text Box Element, Scrollable so that it get's bigger to fit text.
		{
			Vector2 position = Vector2.zero;
			position.x = TEXT_GUTTER / aspect;
			
			position.y = 0.0f + last_bottom + TEXT_GUTTER;
			
			// The body gets the space left after the title, button row, edge gutter and two text
			// gutters; a panel height of 0.5 with title 0.1, button 0.1, edge 0.05 and gutter
			// 0.025 leaves 0.2.
			float height = Rect.Height - last_bottom - BUTTON_HEIGHT - EDGE_GUTTER - (2 * TEXT_GUTTER);

			GuiTextScroll text = AddComponent("GuiTextScroll", (int)D.GUI_ID_TEXT_POPUP_BODY) as GuiTextScroll;
			text.Rect = new GuiRect(position.x, position.y, Rect.Width - ((TEXT_GUTTER / aspect) * 2), height);
			
			text.HasScrollPosition = true; // Default false.

			text.SetText(m_BodyText, TextFormatter.Justify.Centre | TextFormatter.Justify.Middle);

			// Check if it overhung, grow upwards.
			if (text.TextHeight > height)
			{
				// Calculate new screen size.
				Rect.Height = text.TextHeight + (last_bottom + BUTTON_HEIGHT + EDGE_GUTTER + (2 * TEXT_GUTTER));
				// The grown panel fits the text exactly and is pinned to the bottom edge; a new
				// height of 0.7 puts Y at 0.3, after which the body is laid out again.
				Rect.Y = 1.0f - Rect.Height;

				height = Rect.Height - last_bottom - BUTTON_HEIGHT - EDGE_GUTTER - (2 * TEXT_GUTTER);

				text.Rect = new GuiRect(position.x, position.y, Rect.Width - ((TEXT_GUTTER / aspect) * 2), height);
				text.SetText(m_BodyText, TextFormatter.Justify.Centre | TextFormatter.Justify.Middle);
			}
		}

		// Max of 2 Buttons. Options for OK, and OK/CANCEL.
		{
			Vector2 position = Vector2.zero;
	
			// Button 1.
			GuiButton text1 = AddComponent("GuiButton", (int)D.GUI_ID_BUTTON_GENERIC_OK) as GuiButton;
			text1.Rect = new GuiRect(position.x, position.y, BUTTON_WIDTH / aspect, BUTTON_HEIGHT, true);
			text1.Label = App.sLocale.GetText(m_ButtonOkText);
			text1.LabelSize = BUTTON_FONT_SIZE;
			
			// Button 2.
			if (m_ButtonCount > 1)
			{
				GuiButton text2 = AddComponent("GuiButton", (int)D.GUI_ID_BUTTON_GENERIC_CANCEL) as GuiButton;
				text2.Rect = new GuiRect(position.x, position.y, BUTTON_WIDTH / aspect, BUTTON_HEIGHT, true);
				text2.Label = App.sLocale.GetText(m_ButtonCancelText);
				text2.LabelSize = BUTTON_FONT_SIZE;
			}
			
			// The ID range starts at 19 and is extended by ButtonCount minus one, so a two-button
			// popup lays out 19 to 20, centred along the bottom above the edge gutter.
			LayoutControlsHorizontally(19, 19 + (m_ButtonCount - 1), new Vector2(0, EDGE_GUTTER), BUTTON_GUTTER / aspect, Rect.Size, GuiAnchor.Centre | GuiAnchor.Bottom);
		}
	}

	public override void Destroy()
	{
		base.Destroy();

		Remove = true;
	}

	public void Show()
	{
		m_Fade.FadeIn();
		Animation.In();

		Active = true;

		if (m_AutoPause && App.sGame != null)
		{
			App.sGame.PauseGame();
		}
		
		// A zero-time update applies the starting alpha and animated position before the first
		// frame renders.
		Update(0.0f);
	}
	
	public void Hide()
	{
		m_Fade.FadeOut();
		Animation.Out();
		
		if (m_AutoPause && App.sGame != null)
		{
			App.sSoundManager.FadeOut();
		}

		// Further presses are blocked during the fade-out; only the end of a fade-in re-enables
		// input.
		Disabled = true;
	}
}
