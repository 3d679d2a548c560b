/*
 * A touch-driven push or toggle button. Update moves it along its animation offset, and Render
 * draws a rounded background and a centred label, with colours picked from hover, toggle and
 * disabled state. OnMessage follows a press from TouchDown through TouchMove to TouchUp or
 * TouchCancel, using m_Down to tie these messages together. A release inside the rect flips the
 * toggle state, plays a click and posts ButtonDown with the component ID.
 */
using System;
using ZalsaLix;
using Tuna;

public class GuiButton : GuiComponent
{	
	#region Members

	protected Color m_SelectedColour = new Color(1.0f, 1.0f, 1.0f, 0.6f);
	protected Color m_UnselectedColour = new Color(1.0f, 1.0f, 1.0f, 0.3f);
	protected Color m_DisabledColour = new Color(0.4f, 0.4f, 0.4f, 0.5f);
	
	protected Color m_TextColour = Color.white;
	
	private bool m_Toggle = false;
	private bool m_ToggleOnce = false;
	
	private bool m_Down = false;
	private bool m_ToggleDown = false;
	
	#endregion
	
	#region Properties
	
	public bool IsToggle
	{
		get { return m_Toggle; }
		set { m_Toggle = value; }
	}
	
	public bool IsToggleOnce
	{
		get { return m_ToggleOnce; }
		// Setting this also sets IsToggle to the same value, so turning toggle-once off also turns
		// plain toggling off.
		set { m_ToggleOnce = m_Toggle = value; }
	}
	
	public bool IsToggleDown
	{
		get { return m_ToggleDown; }
		set { m_ToggleDown = value; }
	}
	
	public Color TextColour
	{
		get { return m_TextColour; }
		set { m_TextColour = value; }
	}
	
	public Color SelectedColour
	{
		get { return m_SelectedColour; }
		set { m_SelectedColour = value; }
	}
	
	public Color UnselectedColour
	{
		get { return m_UnselectedColour; }
		set { m_UnselectedColour = value; }
	}
	
	public Color DisabledColour
	{
		get { return m_DisabledColour; }
		set { m_DisabledColour = value; }
	}
	
	#endregion

    #region Public Methods
	
	public GuiButton(int id) : base(id)
    {
	}
	
	public override void Update(float elapsedTime)
	{
		base.Update(elapsedTime);
		
		if (Animated)
		{
			// While Animated, the position is rebuilt every frame from TargetPosition plus the
			// animation offset, so direct writes to Rect.X or Rect.Y are overwritten.
			Rect.X = TargetPosition.x + Animation.X;
			Rect.Y = TargetPosition.y + Animation.Y;
		}
	}
	
	public override void Render(GuiComponent parent)
	{
		base.Render(parent);
		
		Color button_colour;
	
		// Disabled takes precedence, then hover or toggled-down gives the selected colour.
		if (IsOver || m_ToggleDown)
		{
			button_colour = m_SelectedColour;
		}
		else
		{
			button_colour = m_UnselectedColour;
		}
		if (Disabled)
		{
			button_colour = m_DisabledColour;
		}
		// For example, the unselected alpha of 0.3 under a parent alpha of 0.5 is drawn at 0.15.
		button_colour.a *= parent.Alpha;

		// The centre is the parent offset plus the button's own top-left plus half its size, and
		// the drawn height is 10% taller than the rect.
		App.sDrawing.RectRounded((int)ResourceManager.Textures.UISoftCircle,
                                 parent.Rect.Position + Rect.Position + Rect.Size / 2.0f,
                                 Rect.Size.x,
                                 Rect.Size.y + (Rect.Size.y * 0.1f),
                                 button_colour);
        
		
		App.sDrawing.SetLayer(Drawing.Layers.GuiText);
		float w, h;
		App.sDrawing.MeasureText(Label, LabelSize, out w, out h);
		
		Color tc = m_TextColour;
		
		if (Disabled)
		{
			// This alpha already includes the parent alpha applied above.
			tc.a = button_colour.a; // Take the alpha from the disbaled colour
		}
		else
		{
			tc.a *= parent.Alpha;
		}        
		
		// The measured size is halved and subtracted from the rect centre so the label is centred
		// on the button.
		App.sDrawing.DrawText(Label, parent.Rect.Position + Rect.PositionCentre - new Vector2(w / 2.0f, h/2.0f), LabelSize, tc);
	}
	
	public override bool OnMessage(GuiSystem.MessageType msg, float x, float y, float value)
	{		
		if (Disabled)
		{
			// A disabled button reports every message as unhandled, and its press state is left as
			// it was.
			return false;
		}
		
		switch (msg)
		{
			case GuiSystem.MessageType.TouchDown:

				// The touch point is tested against Rect as stored, without the parent offset that
				// Render adds.
				if (Rect.Contains(x, y))
				{
					IsOver = true;
					m_Down = true;
					return true;
				}
				
				break;

			case GuiSystem.MessageType.TouchMove:
				
				if (m_Down)
				{
					// The hover highlight follows the finger in and out of the rect for as long as
					// the press lasts.
					if (Rect.Contains(x, y))
					{
						IsOver = true;
					}
					else
					{
						IsOver = false;
					}
					return true;
				}
				
				break;

			case GuiSystem.MessageType.TouchUp:
				
				if (m_Down)
				{
					IsOver = false;
					
					// Dragging off the button before release cancels the click, but the message is
					// still reported as handled.
					if (Rect.Contains(x, y))
					{
						// A toggle-once button can only be set down, never released, by touch. A
						// plain toggle flips its state, and a non-toggle button leaves
						// m_ToggleDown untouched.
						if (m_Toggle && m_ToggleOnce)
						{
							m_ToggleDown = true;
						}
						else if (m_Toggle)
						{
							m_ToggleDown = !m_ToggleDown;
						}
						
						App.sSoundManager.Play("ButtonClick", 1.0f, 0.0f, false, false);
						
						// The button ID travels in the value argument of the posted message.
						App.sGuiSystem.PostMessage(GuiSystem.MessageType.ButtonDown, x, y, ID);
					}
					
					m_Down = false;
					return true;
				}
				
				break;

			case GuiSystem.MessageType.TouchCancel:
				
				// A cancelled press ends without a click, sound or message.
				if (m_Down)
				{
					IsOver = false;
					m_Down = false;
					return true;
				}
				
				break;

			default:
				break;
			}
		
		
		return false;
		}
    #endregion
	}
