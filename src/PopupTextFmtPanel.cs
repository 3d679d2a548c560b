/*
 * Shows a full-screen titled popup whose localized content fills a scroll view, with an OK button
 * unless HideControls is set. Show fades it in and, when NoPause is off and a game exists, pauses
 * the game and fades the background. OK calls Hide, and Update destroys the panel once the
 * fade-out ends, waiting first for the sound fade-out when it paused the game, and then unpauses.
 * Title and Content must be set before Create, which builds the controls from them.
 */
using ZalsaLix;
using D = GuiDefinitions.Defs;

public class PopupTextFmtPanel : GuiPanel
{
	/// <summary>
	/// The setters store the locale text for the given key, not the key itself.
	/// </summary>
	public string Title { set { m_Title = App.sLocale.GetText(value); } }
	public string Content { set { m_Content = App.sLocale.GetText(value); } }
	public bool IsFadeComplete { get { return m_Fade.IsComplete(); } }

	public bool NoPause { set { m_NoPause = value; } }

	private string m_Title = null;
	private string m_Content = null;

	private FadeHelper m_Fade = new FadeHelper(FadeHelper.Transition.EaseOut, FadeHelper.Transition.EaseIn);
	
	private bool m_NoPause = false;
	
	public PopupTextFmtPanel() : base(BaseClassType.Popup)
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

		// Keep the scroll view in step with the panel fade.
		GuiScrollView scroll_view = Find((int)D.GUI_ID_VIEW_POPUP_CONTENT) as GuiScrollView;
		if (scroll_view != null)
		{
			scroll_view.Alpha = Alpha;
			// The scroll view moves with the fade: at alpha 1 it sits at 0.12 and at alpha 0.5 at
			// -0.38, shifting by a full unit as alpha drops to zero.
			scroll_view.Rect.Y = 0.12f + (Alpha - 1.0f);
		}
		
		if (m_Fade.IsComplete())
		{
			if (m_Fade.IsFadingIn())
			{
				Disabled = false;

				if (scroll_view != null)
				{
					scroll_view.Disabled = false;
				}
			}
			else if (m_Fade.IsFadingOut())
			{
				// When this popup paused the game, it waits for the sound fade-out before it is
				// destroyed.
				if (m_NoPause == false && App.sGame != null && App.sSoundManager.IsFadeOutComplete() == false)
				{
					return;
				}
				
				Active = false;
				// Destroy also flags the panel for removal, so it is not reused after closing.
				Destroy();
				
				if (m_NoPause == false && App.sGame != null)
				{
					// Game is paused, so resume.
					App.sGame.UnpauseGame();
				}
			}
		}
	}
	
	public override void Render(GuiComponent parent)
	{
		base.Render(parent);

		// Background.
		App.sDrawing.SetLayer(Drawing.Layers.GuiBackground);
		App.sDrawing.RectColLR((int)ResourceManager.Textures.UISoftCircle, Rect.Position + new Vector2(0.4f, 0.05f), 0.8f, 0.1f, new Color(1.0f, 1.0f, 1.0f, 0.5f * Alpha), new Color(1.0f, 1.0f, 1.0f, 0.0f));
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
		
		// With HideControls set there is no OK button, so button messages are not handled here.
		if (HideControls == true)
		{
			return false;
		}

		switch (msg)
		{
		case GuiSystem.MessageType.ButtonPressed:
			int id = (int)value;
			switch (id)
			{
			case (int)D.GUI_ID_BUTTON_GENERIC_OK:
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
		TTSetting popup_script = TTScript.Get("MenuManager.PopupTextFmt");

		float BUTTON_WIDTH = default_script.Get("MenuButtonWidth").Real;
		float BUTTON_HEIGHT = default_script.Get("MenuButtonHeight").Real;
		float BUTTON_FONT_SIZE = default_script.Get("MenuButtonFontSize").Real;
		float TITLE_FONT_SIZE = default_script.Get("TitleFontSize").Real;

		float VIEW_WIDTH = popup_script.Get("ViewWidth").Real;
		float VIEW_HEIGHT = popup_script.Get("ViewHeight").Real;

		// Default screen size.
		Rect = new GuiRect(0, 0, 1.0f, 1.0f);
		App.sGuiSystem.Add(this);
		Active = false;
		Visible = true;
		
		float aspect = App.sDisplaySettings.AspectRatio();

		// Title.
		{
			Vector2 position = new Vector2(0.02f, 0.0f);
			
			GuiText text = AddComponent("GuiText", (int)D.GUI_ID_TEXT_POPUPFMT_TITLE) as GuiText;
			text.Rect = new GuiRect(position.x, position.y, 0.45f, 0.1f);
			text.Label = App.sLocale.GetText(m_Title);
			text.LabelSize = TITLE_FONT_SIZE;
			text.Colour = Color.white;
			text.Justify = GuiJustify.Left | GuiJustify.Middle;
		}
		
		// OK Button.
		if (HideControls == false)
		{
			Vector2 position = Vector2.zero;
			position.x = 0.5f;
			position.y = 0.92f;
			
			GuiButton text = AddComponent("GuiButton", (int)D.GUI_ID_BUTTON_GENERIC_OK) as GuiButton;
			text.Rect = new GuiRect(position.x, position.y, BUTTON_WIDTH / aspect, BUTTON_HEIGHT, true);
			text.Label = App.sLocale.GetText("TEXT_GENERIC_OK");
			text.LabelSize = BUTTON_FONT_SIZE;
		}

		// Text Scroll View.
		{
			Vector2 position = Vector2.zero;
			position.x = (1.0f - VIEW_WIDTH) / 2.0f;
			position.y = 0.12f;

			GuiScrollView scroll_view = AddComponent("GuiScrollView", (int)D.GUI_ID_VIEW_POPUP_CONTENT) as GuiScrollView;
			scroll_view.Rect = new GuiRect(position.x, position.y, VIEW_WIDTH, VIEW_HEIGHT);

			scroll_view.HasBorder = false;
			scroll_view.HasBackground = false;

			scroll_view.HasScrollPosition = true; // Default false.

			float offset = 1.0f;

			// The content is turned into controls, and the height that comes back becomes the
			// scroll limit.
			float max = scroll_view.Columns12ToControls(m_Content, false, offset, scroll_view.Rect.Width, 0.025f);
			scroll_view.MaxHeight = max;
		}

		Animation.Relative = new Vector2(0.0f, -1.0f);
		Animated = true;
		TargetPosition = Rect.Position;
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

		if (m_NoPause == false && App.sGame != null)
		{
			App.sGame.PauseGame();
			App.sGuiBGFade.FadeIn();
		}
		
		// A zero-time update applies the starting alpha, position and scroll offset before the
		// first frame renders.
		Update(0.0f);
	}
	
	public void Hide()
	{
		m_Fade.FadeOut();
		Animation.Out();

		// Input is blocked during the fade-out; Update re-enables it only at the end of a fade-in.
		Disabled = true;
		
		if (m_NoPause == false && App.sGame != null)
		{
			App.sSoundManager.FadeOut();
			App.sGuiBGFade.FadeOut();
		}
		
		// Find scroll text view if exists.
		GuiScrollView scroll_view = Find((int)D.GUI_ID_VIEW_POPUP_CONTENT) as GuiScrollView;
		if (scroll_view != null)
		{
			scroll_view.Disabled = true;
		}
	}
}
