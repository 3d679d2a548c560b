/*
 * Shows the credits screen. Create adds a title, a clipped auto-scrolling text block and a back
 * button. Show rewinds the text to the top each time the panel opens. Fading follows the other
 * menu panels, with Update turning fade progress into alpha, input and activity. Releasing Back
 * returns to the main menu by showing it before this panel hides.
 */
using Sce.PlayStation.HighLevel.UI;

using ZalsaLix;

public class CreditsMenuPanel : GuiPanel
{
	public CreditsMenuPanel() : base(3)
	{
	}
	
	public override void Update(float time)
	{
		base.Update(time);

		m_Fade.Update(time);
		
		Alpha = m_Fade.Alpha();
		// When a fade completes, a fade-in re-enables input and a fade-out deactivates the panel.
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
		App.sDrawing.RectColLR((int)Drawing.Tags.Solid, Rect.Position + new Vector2(0.4f, 0.1f), 0.8f, 0.1f, new Color(1.0f,1.0f,1.0f, 0.5f * Alpha), new Color(1.0f,1.0f,1.0f,0.0f));	
	}	

	public override bool OnMessage(GuiSystem.MessageType msg, float x, float y, float value)
	{
		// Messages are dropped while Disabled, and the base class gets the first chance at the
		// rest.
		if (Disabled)
			return(false);
				
		if (base.OnMessage(msg, x, y, value))
			return(true);

		if (msg == GuiSystem.MessageType.FocusReleased)
		{
			int id = (int)value;
			
			switch(id)
			{
				case (int)CreditsEnums.Buttons.Back:
				{
					App.sMainMenuPanel.Show();
					Hide();
					break;
				}
			}			
		}
		
		return(false);
	}
	
	public void Create()
	{
		TTSetting defaultSettings = TTScript.Get("MenuManager.Defaults");
		TTSetting settings = TTScript.Get("MenuManager.Credits");
		
		Rect = new GuiRect(0.0f, 0.0f, 1.0f, 1.0f, false);
		App.sGuiSystem.Add(this);
		
		Active = false;
		Visible = true;
		
		float aspect = App.sDisplaySettings.AspectRatio();
		
		GuiText title;
		
		Vector2 pos = new Vector2(0.02f, 0.05f);
		
		title = AddComponent("GuiText", (int)CreditsEnums.Buttons.Title, true, true) as GuiText;
		title.Rect = new GuiRect(pos.x, pos.y, 0.45f, 0.1f, false);
		title.Label = App.sLocale.GetText("TEXT_CREDITSMENU_TITLE");
		title.LabelSize = defaultSettings.Get("TitleFontSize").Real;
		title.Colour = Color.white;
		title.Justify = GuiJustify.Left|GuiJustify.Middle;
		
		// The credits block fills a 0.8 by 0.6 area starting at (0.1, 0.2), so it spans 0.1 to 0.9
		// across and 0.2 to 0.8 down.
		GuiTextScroll label = AddComponent("GuiTextScroll", (int)CreditsEnums.Buttons.Credits, true, true) as GuiTextScroll;
		pos = new Vector2(0.1f, 0.2f);
		float width = 0.8f;
		float height = 0.6f;
		label.Rect = new GuiRect(pos.x, pos.y, width, height, false);
		label.LabelSize = settings.Get("CreditsFontSize").Real;
		// SetText receives the locale key itself, whereas the title's Label is set from the text
		// GetText returns.
		label.SetText("TEXT_CREDITSMENU_BODY", TextFormatter.Justify.Centre | TextFormatter.Justify.Top);
		label.Colour = Color.white;
		// Clipping is turned on, and the scroll speed comes from the Credits settings' ScrollSpeed
		// entry.
		label.ClipView = true;
		label.AutoScrollSpeed = settings.Get("ScrollSpeed").Real;
		GuiButton button;
		pos = Vector2.zero;
		float offset = 1.0f;
		
		button = AddComponent("GuiButton", (int)CreditsEnums.Buttons.Back, true, true) as GuiButton;
		button.Rect = new GuiRect(pos.x, pos.y, defaultSettings.Get("MenuBackButtonWidth").Real / aspect, defaultSettings.Get("MenuButtonHeight").Real, true);
		button.Label = App.sLocale.GetText("TEXT_GENERIC_BACK");
		button.LabelSize = defaultSettings.Get("MenuButtonFontSize").Real;
		button.Animation.Relative = new Vector2(offset, 0.0f);
		button.Animated = true;
		
		LayoutControlsVertically((int)CreditsEnums.Buttons.Back, (int)CreditsEnums.Buttons.Back, 
									new Vector2(0.0f, defaultSettings.Get("MenuEdgeGutter").Real), 
									defaultSettings.Get("MenuYGutter").Real, GuiAnchor.Right|GuiAnchor.Bottom);
												
	}

	public void Show()
	{
		In();
		m_Fade.FadeIn();
		
		GuiTextScroll label = Find((int)CreditsEnums.Buttons.Credits) as GuiTextScroll;
		// Resetting the position to 0 on every Show restarts the credits from the top; this
		// happens before Active is set.
		label.ScrollPosition = 0.0f;
		Active = true;
	}
	
	public void Hide()
	{
		Out();		
		m_Fade.FadeOut();
		// Disabled stays set until the next fade-in finishes.
		Disabled = true;
	}

	private bool					m_Exit;
	private FadeHelper				m_Fade = new FadeHelper(FadeHelper.Transition.EaseOut, FadeHelper.Transition.EaseIn, 0.75f);
}
