/*
 * A horizontal slider holding Value from 0 to 1. Update follows the animation offset and rebuilds
 * a 20% larger input rect, which only decides whether a press starts. Value is always computed
 * from Rect itself. Render draws the track, a fill whose width is proportional to Value, and a
 * label to the left. Move and release messages set Value from the touch x and post
 * SliderValueChanged.
 */
using System;
using ZalsaLix;
using Tuna;

public class GuiSlider : GuiComponent
{
	#region Members
	protected Color m_SelectedColour = new Color(1.0f, 1.0f, 1.0f, 0.6f);
	protected Color m_UnselectedColour = new Color(1.0f, 1.0f, 1.0f, 0.3f);
	protected Color m_DisabledColour = new Color(0.4f, 0.4f, 0.4f, 0.5f);
	
	private Color m_TextColour = Color.white;
	
	/// <summary>
	/// This rect is rebuilt each Update. Before the first Update it has zero size and no press can
	/// start.
	/// </summary>
	private GuiRect m_InputRect = new GuiRect();
	private bool m_Down = false;
    /// <summary>
    /// The setter does not clamp, and Render scales the fill width by this value directly.
    /// </summary>
    private float m_Value = 0.0f; // 0 - 1
	
	/// <summary>
	/// This is the gap between the label and the track. It is divided by the aspect ratio when
	/// used.
	/// </summary>
	private const float LabelGutterX = 0.05f;
	#endregion
	
	#region Properties
	public float Value { get { return m_Value; } set { m_Value = value; } }
	
	#endregion

	#region Public Methods
	
    public GuiSlider(int id) : base(id)
    {
    }
    
    public override void Update(float elapsedTime)
    {
        base.Update(elapsedTime);

        if (Animated)
        {
            Rect.X = TargetPosition.x + Animation.X;
            Rect.Y = TargetPosition.y + Animation.Y;
        }
        
        float expansion = 1.2f;
        // Example: a width of 1 expands to 1.2, giving 0.1 of margin on each side.
        float xDiff = (Rect.Width * expansion - Rect.Width) / 2.0f;
        float yDiff = (Rect.Height * expansion - Rect.Height) / 2.0f;
        
        m_InputRect.X = Rect.X - xDiff;
        m_InputRect.Y = Rect.Y - yDiff;
        m_InputRect.Width = Rect.Width*expansion;
        m_InputRect.Height = Rect.Height*expansion;
    }

    public override void Render(GuiComponent parent)
    {
        base.Render(parent);
        
        Color button_colour;
        Color slider_colour;

        button_colour = m_UnselectedColour;
        // The track uses the unselected colour and the fill the selected one, and both switch to
        // the disabled colour when disabled.
        slider_colour = m_SelectedColour;

        if (Disabled)
        {
            button_colour = m_DisabledColour;
            slider_colour = m_DisabledColour;
        }
        
        button_colour.a *= parent.Alpha;
        slider_colour.a *= parent.Alpha;
        
        App.sDrawing.Rect((int)ResourceManager.Textures.UISoftCircle,
                          parent.Rect.Position + Rect.Position + Rect.Size / 2.0f,
                          Rect.Size.x,
                          Rect.Size.y + (Rect.Size.y * 0.1f),
                          button_colour);
        
        Vector2 pos = parent.Rect.Position + Rect.Position;
        // The fill is centred at half its own width from the left edge, so it grows rightward. For
        // example, Value 0.25 on a width of 0.8 gives a fill 0.2 wide centred 0.1 in.
        pos.x += Rect.Size.x * Value / 2.0f;
        pos.y += Rect.Size.y / 2.0f;
        App.sDrawing.Rect((int)ResourceManager.Textures.UISoftCircle, pos, Rect.Size.x * Value, Rect.Size.y + (Rect.Size.y * 0.1f), slider_colour);            
        
        App.sDrawing.SetLayer(Drawing.Layers.GuiText);
        
        float w, h;
        App.sDrawing.MeasureText(Label, LabelSize, out w, out h);
        
        Color tc = m_TextColour;
        tc.a *= parent.Alpha;
        float ar = App.sDisplaySettings.AspectRatio();
        Vector2 text_pos = parent.Rect.Position;
        // This adds to the parent position, so the label follows the parent offset like the bar
        // drawn above.
        text_pos.x += Rect.Position.x - w - LabelGutterX / ar; 
        text_pos.y += Rect.PositionCentre.y - h / 2.0f;
        
        // The disabled label uses the disabled colour with the parent alpha already applied.
        App.sDrawing.DrawText(Label, text_pos, LabelSize, Disabled ? slider_colour : tc);
    }
    
    public override bool OnMessage(GuiSystem.MessageType msg, float x, float y, float value)
    {       
        if (Disabled)
        {
            return false;
        }
        
        switch (msg)
        {
            case GuiSystem.MessageType.TouchDown:
                
                // The larger rect makes a press just outside the track still start a drag, and the
                // edge branches below then map it to 0 or 1.
                if (m_InputRect.Contains(x, y))
                {
                    IsOver = true;
                    m_Down = true;
                    return true;
                }
                
                break;
                
            case GuiSystem.MessageType.TouchMove:
                
                if (m_Down)
                { 
                    if (Rect.Contains(x, y))
                    {
                        IsOver = true;
                    }
                    else
                    {
                        IsOver = false;
                    }
                    
                    // Example: with Rect.Left 0.2 and width 0.6, a touch at x = 0.5 gives (0.5 -
                    // 0.2) / 0.6 = 0.5.
                    if (x <= Rect.Left)
                    {
                        Value = 0;
                    }
                    else if (x >= Rect.Right)
                    {
                        Value = 1.0f;
                    }
                    else
                    {
                        Value = (x - Rect.Left) / Rect.Width;
                        Value = TTMathf.Clamp01(Value);
                    }
                    
                    // The message is posted on every move, even when Value did not change. The ID
                    // goes in the value argument, and x and y are sent as 0.
                    App.sGuiSystem.PostMessage(GuiSystem.MessageType.SliderValueChanged, 0, 0, ID);
                    
                    return true;
                }
                
                break;
                
            case GuiSystem.MessageType.TouchUp:
                
                if (m_Down)
                {
                    IsOver = false;
                    
                    // Release sets Value one last time from the release x, using the same mapping
                    // as a move.
                    if (x <= Rect.Left)
                    {
                        Value = 0;
                    }
                    else if (x >= Rect.Right)
                    {
                        Value = 1.0f;
                    }
                    else
                    {
                        Value = (x - Rect.Left) / Rect.Width;
                        Value = TTMathf.Clamp01(Value);
                    }
                    
                    App.sSoundManager.Play("ButtonClick", 1.0f, 0.0f, false, false);
                    
                    // This post carries the final value after release.
                    App.sGuiSystem.PostMessage(GuiSystem.MessageType.SliderValueChanged, 0, 0, ID);
                    
                    m_Down = false;
                    return true;
                }
                
                break;
                
            case GuiSystem.MessageType.TouchCancel:
                
                if (m_Down)
                {
                    // A cancel ends the drag without a sound or a message, and keeps Value from
                    // the last move.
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
