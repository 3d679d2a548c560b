/*
 * Shows queued console lines in a panel centred near the bottom of the screen, at most three at
 * once. Add queues lines. Update runs each frame: it counts down a delay read from the Hud.Console
 * script setting, then either slides the shown lines up by one line height or, once that slide is
 * done, appends the next queued line and resets the slide. Only the oldest visible line ages, and
 * the panel fades out when that line is the last one and is expiring. Render draws the lines
 * upward from the bottom edge using the same slide and height state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalsaLix;

public class HudConsole
{	
    private const int MAX_VISIBLE_MESSAGES = 3;
    /// <summary>
    /// m_SlideLine rises by this much per second while sliding, so a full slide to 1 takes 0.4
    /// seconds.
    /// </summary>
    private const float MESSAGE_SCROLL_SPEED = 2.5f;
    private const float PANEL_BORDER = 0.01f;
    /// <summary>
    /// Fraction of the remaining height gap closed per second. At 60 frames a second that is about
    /// a tenth of the gap per frame.
    /// </summary>
    private const float PANEL_SIZE_SPEED = 6f;
    private const float TRANSITION_SPEED = 0.75f;
    /// <summary>
    /// Seconds until the next line may be appended. It is set from the MessageDelay setting each
    /// time a line is appended.
    /// </summary>
    private float m_NextMsgDelay;
    /// <summary>
    /// Slide progress from 0 to 1. Render lifts each line by this many of its own heights.
    /// </summary>
    private float m_SlideLine;
    /// <summary>
    /// 1 while sliding up to make room for a new line, 0 otherwise.
    /// </summary>
    private float m_SlideDirection;
    private float m_PanelHeight;
    private float m_PanelTargetHeight;
    
	private List <HudConsoleLine> m_VisibleMessages = new List<HudConsoleLine>(MAX_VISIBLE_MESSAGES);
	private List <HudConsoleLine> m_QueuedMessages = new List<HudConsoleLine>();
	private FadeHelper m_Transition = new FadeHelper(FadeHelper.Transition.EaseOut, FadeHelper.Transition.EaseIn, TRANSITION_SPEED);
	private bool m_Paused = false;
	private float m_InitialDelay = 0;
    
	public float Width
    {
        get
        {
			float aspect = App.sDisplaySettings.AspectRatio();
            return 1f / aspect;
        }
    }
	public float FontScale
    {
        get
        {
			return 1.0f;
        }
    }
	
	public HudConsole()
	{
	}
	
	public void Reset()
	{
		m_VisibleMessages.Clear();
		m_QueuedMessages.Clear();
		m_Transition.FadeOut();
		m_Transition.SetAlpha(0);
		m_Paused = false;
		// Unlike HudChatter, the start delay after a reset is one second.
		m_InitialDelay=1.0f;
	}
	
	public void Pause()
	{
		m_Paused = true;
		m_Transition.FadeOut();
	}
	
	/// <summary>
	/// The immediate unpause happens only when a single expiring line is left, which matches the
	/// case where Update fades the panel out.
	/// </summary>
	public void Resume()
	{
		if (m_VisibleMessages.Count > 0)
		{
			m_Transition.FadeIn();
			if (m_VisibleMessages.Count == 1 &&
				m_VisibleMessages[0].IsExpiring())
			{
				m_Paused = false;
			}							    
		}	
		else
		{
			m_Paused = false;
		}
	}
	
	public void Update(float time)
	{
		if(m_Paused)
		{
			m_Transition.Update(time);
			if (m_Transition.IsFadingIn() && m_Transition.IsComplete())
			{
				m_Paused = false;
			}								    
			return;
		}

		m_InitialDelay -= time;
		if(m_InitialDelay <= 0)
			m_InitialDelay = 0;
		else
			return;

		m_Transition.Update(time);
		
        m_NextMsgDelay -= time;
        // Clamped at 0 so the delay check below only needs to test for a positive value.
        m_NextMsgDelay = Tuna.TTMathf.Max(m_NextMsgDelay, 0f);
        m_SlideLine += MESSAGE_SCROLL_SPEED * time * m_SlideDirection;
        // Clamped to 1. With direction 0 the value stays where it is.
        m_SlideLine = Tuna.TTMathf.Min(m_SlideLine, 1f);
					
        // Update first console line - the one that will scroll up and disappear
        bool firstLine = true;
		// Only the first, oldest line gets first_line true, so lines expire one at a time from the
		// top.
		foreach (HudConsoleLine line in m_VisibleMessages)
		{
			line.Update(time, firstLine);
			firstLine = false;
		}

        // Calculate the height of the panel from the visible messages
        m_PanelTargetHeight = 0f;
		if (m_VisibleMessages.Count > 0)
		{
			m_Transition.FadeIn();
			if (m_VisibleMessages.Count == 1 &&
				m_VisibleMessages[0].IsExpiring())
			{
				m_Transition.FadeOut();
			}							    
		}
		// Walks backwards so removals do not skip any entries.
		for (int index = m_VisibleMessages.Count - 1; index >= 0; index--)
		{
			if (m_VisibleMessages[index].IsExpired())
			{
				m_VisibleMessages.RemoveAt(index);
			}
		}

        float lastLineHeight = 0f;
        for (int index = 0; index < m_VisibleMessages.Count; ++index)
        {
            lastLineHeight = m_VisibleMessages[index].Height();
            m_PanelTargetHeight += m_VisibleMessages[index].Height();
        }
        
        // Push the panel out to add the new text line    
        if (m_SlideDirection == 1f)
        {
            m_PanelTargetHeight += lastLineHeight;
        }

        // Grow the panel under any new messages
        m_PanelHeight += (m_PanelTargetHeight - m_PanelHeight) * PANEL_SIZE_SPEED * time;
        
        // Nothing else changes until the delay has run out, so lines are added no faster than
        // MessageDelay allows.
        if (m_NextMsgDelay > 0f)
        {
            return;
        }
        
        // No active text lines so this is a new panel
        bool newPanel = false;
        // Chooses between appending and sliding. With no lines shown, nothing queued, a full
        // panel, or a finished slide, the slide resets and a line may be appended; otherwise a
        // slide starts and the append waits for it to reach 1. For example, with one line showing
        // and one queued, the first pass starts the slide and about 0.4 s later the second line is
        // appended.
        if (m_VisibleMessages.Count == 0 || 
            m_QueuedMessages.Count == 0 ||
            m_VisibleMessages.Count == MAX_VISIBLE_MESSAGES ||
            (m_SlideDirection == 1f && m_SlideLine == 1f))
        {
            m_SlideLine = 0f;
            m_SlideDirection = 0f;
            newPanel = true;
        }
        else
        {
            // Used to scroll up/down on single messages
            m_SlideDirection = 1f;
        }
        
        if (!newPanel)
        {
            return;
        }

        if (m_VisibleMessages.Count < MAX_VISIBLE_MESSAGES && m_QueuedMessages.Count > 0)
		{    
            if (m_VisibleMessages.Count == 0)
            {
                // The first line of a fresh panel sets the height directly instead of easing up
                // from zero.
                m_PanelHeight = m_QueuedMessages[0].Height(); // Snap it to the size now
            }
			m_VisibleMessages.Add(m_QueuedMessages[0]);
            m_QueuedMessages.RemoveAt(0);

            // MessageDelay is read from script on every append, so a changed setting applies to
            // the next line.
            TTSetting set = TTScript.Get("Hud.Console");
            m_NextMsgDelay = set.Get("MessageDelay").Real;
        }
    }
	
	public void Render()
	{
		if (m_VisibleMessages.Count == 0 && 
			m_Transition.IsComplete() && 
			m_Transition.IsFadingOut())
		{
			return;
		}
		
		float aspect = App.sDisplaySettings.AspectRatio();
		
		//Centre of the backingground.  Toward the bottom of the screen.
		//Then either side by the size of the box width, which expands as we add
		//more text for longer chatter.
		Vector2 where = new Vector2(0.5f, 0.95f - m_PanelHeight / 2f);
		Vector2 size = new Vector2(Width, m_PanelHeight);

        // Backing.
        Color panelCol = new Color(0.1f, 0.1f, 0.1f, TRANSITION_SPEED * m_Transition.Alpha());
        App.sDrawing.SetLayer(Drawing.Layers.HudBackground);
        App.sDrawing.Rect((int)ResourceManager.Textures.UISoftCircle, where, size.x, size.y, PANEL_BORDER, panelCol);

        
        // Calculate the line to start on
        float totalHeight = 0f;
        float lastLineHeight = 0f;
        for (int index = 0; index < m_VisibleMessages.Count; ++index)
        {
            lastLineHeight = m_VisibleMessages[index].Height();
            totalHeight += m_VisibleMessages[index].Height();
        }

        // If this is a new data set then include the new line to start in the target, it will callapse when the transition is complete
        if (m_SlideDirection == 1f)
        {
            m_PanelTargetHeight += lastLineHeight;
        }
        
        // The stack starts at the bottom edge minus the total height, so the last line ends at
        // 0.95. Subtracting lineHeight*m_SlideLine lifts each line; because m_SlideLine drops to 0
        // when the new line is appended, old lines of equal height keep their place.
        float y = 0.95f - totalHeight;
        foreach (HudConsoleLine line in m_VisibleMessages)
        {
            float lineWidth = line.Width();
            float lineHeight = line.Height();

            // Each line is centred horizontally on the panel.
            line.Render(new Vector2(where.x - lineWidth / 2, y - lineHeight * m_SlideLine), m_Transition.Alpha());
            y += lineHeight;
        }
	}

	public void Add(HudConsoleLine line)
	{
		m_QueuedMessages.Add(line);
	}
	
	public bool IsEmpty()
	{
		return m_QueuedMessages.Count == 0 && m_VisibleMessages.Count == 0;
	}
}

//-----------------------------------------------------------------------------

/// Lines of text that are displayed just above a control panel
public class HudConsoleLine
{
	private const float TRANSITION_SPEED = 0.75f;
	private float m_Time = 0;
	private FadeHelper m_Transition = new FadeHelper(FadeHelper.Transition.EaseOut, FadeHelper.Transition.EaseIn, TRANSITION_SPEED);
	
	public float FadeAlpha
	{
	    get
	    {
	        return m_Transition.Alpha();
	    }
	}
	
	/// <summary>
	/// The life in seconds comes from the MessageDuration setting of Hud.Console. The fade-in
	/// starts at construction, even while the line is queued.
	/// </summary>
	public HudConsoleLine()
	{
        TTSetting set = TTScript.Get("Hud.Console");
        m_Time = set.Get("MessageDuration").Real;
		m_Transition.FadeIn();
	}
	
	/// <summary>
	/// The timer runs only for the line that Update passes as first. At zero it is pinned there and
	/// the line fades out, after which IsExpired lets Update remove it.
	/// </summary>
	public virtual void Update(float time, bool first_line)
	{
		m_Transition.Update(time);
		
		// Don't start timer until first line is displayed
		if (!first_line)
		{
			return;
		}
		
		m_Time -= time;
		if (m_Time <= 0)
		{
			m_Time = 0;
			m_Transition.FadeOut();
		}			
	}
	
	public virtual void Render(Vector2 pos, float alpha)
	{
	}

    public virtual float Width() { return 0; }
    public virtual float Height() { return 0; } 

	public bool IsExpired()
	{
		return m_Time == 0 && m_Transition.IsComplete() && m_Transition.IsFadingOut();
	}
	
	public bool IsExpiring()
	{
		return m_Time == 0;
	}
}

//-----------------------------------------------------------------------------

public class HudConsoleLineText : HudConsoleLine
{
	private TextLine m_Text;
	
	public HudConsoleLineText(TextLine text)
	{
		m_Text = text;
	}

    public override void Render(Vector2 pos, float alpha)
    {
        App.sDrawing.SetLayer(Drawing.Layers.HudText);                              
        App.sDrawing.DrawText(m_Text.Text, pos, 1.0f, new Color(1f, 1f, 1f, FadeAlpha * alpha));
    }

	public override float Width() { return m_Text.Width; }
    public override float Height() { return m_Text.Height; }
}
