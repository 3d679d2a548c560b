/*
 * Builds and drives the audio options screen. Create adds a title, two volume sliders and a back
 * button, and registers the panel with the GUI system. Show and Hide start fades, and Update turns
 * the fade's progress into panel alpha and input state. Moving a slider writes its value into both
 * the player state and the sound manager, and Show copies the stored volumes back into the
 * sliders, so all three hold the same numbers. Create has to run before Show, because Show looks
 * the sliders up by id.
 */
using Sce.PlayStation.HighLevel.UI;

using ZalsaLix;

public class AudioMenuPanel : GuiPanel
{
	public AudioMenuPanel() : base(5)
	{
	}
	
	public override void Update(float time)
	{
		base.Update(time);

		// Alpha is refreshed from the fade every frame, so the panel and its background strip dim
		// together.
		m_Fade.Update(time);
		
		Alpha = m_Fade.Alpha();
		// When a fade finishes, a fade-in re-enables the input that Hide switched off, and a
		// fade-out deactivates the panel. Input is therefore blocked from Hide until the next
		// fade-in completes.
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
		// Draws a 0.8 by 0.1 strip offset (0.4, 0.1) from the panel origin. Its two colours are
		// white at half the panel alpha and fully transparent white, so at full alpha it runs from
		// 0.5 down to 0.
		App.sDrawing.RectColLR((int)Drawing.Tags.Solid, Rect.Position + new Vector2(0.4f, 0.1f), 0.8f, 0.1f, new Color(1.0f,1.0f,1.0f, 0.5f * Alpha), new Color(1.0f,1.0f,1.0f,0.0f));	
	}	

	public override bool OnMessage(GuiSystem.MessageType msg, float x, float y, float value)
	{
		// A disabled panel ignores every message. Of the rest, the base class gets first refusal,
		// and only messages it leaves unclaimed reach the switches below.
		if (Disabled)
			return(false);
				
		if (base.OnMessage(msg, x, y, value))
			return(true);

		if (msg == GuiSystem.MessageType.FocusReleased)
		{
			// For these message types, the value argument carries the id of the component that
			// sent it, and the switch matches that id against the button enum.
			int id = (int)value;
			
			switch(id)
			{
				case (int)AudioEnums.Buttons.Back:
				{
					// The options panel is shown before this one hides, so the two fades overlap.
					App.sOptionsMenuPanel.Show();
					Hide();
					break;
				}
			}			
		}
		else if (msg == GuiSystem.MessageType.SliderValueChanged)
		{
			int id = (int)value;
			
			switch(id)
			{
				case (int)AudioEnums.Buttons.SoundVolume:
				{
					GuiSlider child = Find(id) as GuiSlider;
					// The same value goes to the player state and to the live sound manager in one
					// step.
					App.sPlayerState.MasterVolume = child.Value;
					App.sSoundManager.MasterVolume = child.Value;
					break;
				}
				case (int)AudioEnums.Buttons.MusicVolume:
				{
					GuiSlider child = Find(id) as GuiSlider;
					App.sPlayerState.MusicMasterVolume = child.Value;
					App.sSoundManager.MusicMasterVolume = child.Value;
					break;
				}
			}
		}		
		
		return(false);
	}
	
	public void Create()
	{
		TTSetting defaultSettings = TTScript.Get("MenuManager.Defaults");
		TTSetting settings = TTScript.Get("MenuManager.Audio");
		
		// The panel covers the whole screen in normalised units.
		Rect = new GuiRect(0.0f, 0.0f, 1.0f, 1.0f, false);
		App.sGuiSystem.Add(this);
		
		Active = false;
		Visible = true;
		
		float aspect = App.sDisplaySettings.AspectRatio();
		
		GuiText title;
		
		Vector2 pos = new Vector2(0.02f, 0.05f);
		
		title = AddComponent("GuiText", (int)AudioEnums.Buttons.Title, true, true) as GuiText;
		title.Rect = new GuiRect(pos.x, pos.y, 0.45f, 0.1f, false);
		title.Label = App.sLocale.GetText("TEXT_AUDIOMENU_TITLE");
		title.LabelSize = defaultSettings.Get("TitleFontSize").Real;
		title.Colour = Color.white;
		title.Justify = GuiJustify.Left|GuiJustify.Middle;
		
		GuiSlider slider;
		pos = Vector2.zero;
		
		float offset = -1.0f;
		slider = AddComponent("GuiSlider", (int)AudioEnums.Buttons.SoundVolume, true, true) as GuiSlider;
		// Width is divided by the display aspect ratio, so a configured 0.6 at an aspect of 1.6
		// becomes 0.375.
		slider.Rect = new GuiRect(pos.x, pos.y, settings.Get("SliderWidth").Real / aspect, settings.Get("SliderHeight").Real, true);
		slider.Label = App.sLocale.GetText("TEXT_AUDIOMENU_SOUNDVOLUME");
		slider.LabelSize = settings.Get("SliderFontSize").Real;
		// The animation offset steps one unit further negative for each slider (-1, then -2),
		// while the back button below uses +1.
		slider.Animation.Relative = new Vector2(offset, 0.0f);
		slider.Animated = true;
		
		offset += -1.0f;
		slider = AddComponent("GuiSlider", (int)AudioEnums.Buttons.MusicVolume, true, true) as GuiSlider;
		slider.Rect = new GuiRect(pos.x, pos.y, settings.Get("SliderWidth").Real / aspect, settings.Get("SliderHeight").Real, true);
		slider.Label = App.sLocale.GetText("TEXT_AUDIOMENU_MUSICVOLUME");
		slider.LabelSize = settings.Get("SliderFontSize").Real;
		slider.Animation.Relative = new Vector2(offset, 0.0f);
		slider.Animated = true;
		
		// Lays out both sliders, from the first id to the last, as one vertical column centred on
		// the screen and spaced by the configured gutter.
		LayoutControlsVertically((int)AudioEnums.Buttons.SoundVolume, (int)AudioEnums.Buttons.MusicVolume, 
									new Vector2(0.0f, 0.0f), settings.Get("SliderYGutter").Real, 
									GuiAnchor.Centre|GuiAnchor.Middle);
		
		GuiButton button;
		pos = Vector2.zero;
		offset = 1.0f;
		
		button = AddComponent("GuiButton", (int)AudioEnums.Buttons.Back, true, true) as GuiButton;
		button.Rect = new GuiRect(pos.x, pos.y, defaultSettings.Get("MenuBackButtonWidth").Real / aspect, defaultSettings.Get("MenuButtonHeight").Real, true);
		button.Label = App.sLocale.GetText("TEXT_GENERIC_BACK");
		button.LabelSize = defaultSettings.Get("MenuButtonFontSize").Real;
		button.Animation.Relative = new Vector2(offset, 0.0f);
		button.Animated = true;
		
		// Passing Back as both the first and last id lays out just that button, anchored
		// bottom-right and inset by the edge gutter.
		LayoutControlsVertically((int)AudioEnums.Buttons.Back, (int)AudioEnums.Buttons.Back, 
									new Vector2(0.0f, defaultSettings.Get("MenuEdgeGutter").Real), 
									defaultSettings.Get("MenuYGutter").Real, GuiAnchor.Right|GuiAnchor.Bottom);
	}

	public void Show()
	{
		In();
		m_Fade.FadeIn();
		Active = true;
		
		GuiSlider slider;
		
		slider = Find((int)AudioEnums.Buttons.SoundVolume) as GuiSlider;
		// The sliders are reloaded from the player state on every Show, so they open at the stored
		// volumes.
		slider.Value = App.sPlayerState.MasterVolume;
		
		slider = Find((int)AudioEnums.Buttons.MusicVolume) as GuiSlider;
		slider.Value = App.sPlayerState.MusicMasterVolume;
	}
	
	public void Hide()
	{
		Out();		
		m_Fade.FadeOut();
		// Disabling the panel straight away blocks input for the whole fade-out.
		Disabled = true;
	}

	private bool			m_Exit;
	private FadeHelper		m_Fade = new FadeHelper(FadeHelper.Transition.EaseOut, FadeHelper.Transition.EaseIn, 0.75f);
}
