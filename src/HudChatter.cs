/*
 * Shows queued chatter strings in a panel near the top of the screen, each optionally led by an
 * image. Queue stores raw strings. Update must run each frame: it turns the next string into
 * wrapped text lines only after the panel has faded out and nothing is shown, then moves those
 * lines one per call into at most three visible slots. Each HudChatterLine counts its own
 * five-second life and fade, and the panel fades out once nothing is queued and the oldest line
 * starts expiring. Render draws backing, outline, image and lines from the same shared state, and
 * Reset clears that state and sets a two-second start delay.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalsaLix;

public class HudChatter
{	
    private const int MAX_VISIBLE_MESSAGES = 3;
    private const float PANEL_BORDER = 0.025f;
    private const float OUTLINE_BORDER = 0.025f;
    private const float IMAGE_GUTTER_X = 0.025f;
    /// <summary>
    /// Used as the fade speed and also as the cap on the backing and outline alpha in Render.
    /// </summary>
    private const float TRANSITION_SPEED = 0.75f;
	
	private float m_PanelHeight = 0f;
	private float m_ImageWidth = 0f;
	private string m_ImageName;
	private ImageResource m_ImageResource	= null;

	/// <summary>
	/// Text passes through three stages: raw strings wait in m_QueuedChatter, wrapped lines wait in
	/// m_QueuedMessages, and lines on screen sit in m_VisibleMessages.
	/// </summary>
	private List <HudChatterLine> m_VisibleMessages = new List<HudChatterLine>(MAX_VISIBLE_MESSAGES);
	private List <HudChatterLine> m_QueuedMessages = new List<HudChatterLine>();
	private List <String> m_QueuedChatter = new List<String>();
	private FadeHelper m_Transition = new FadeHelper(FadeHelper.Transition.EaseOut, FadeHelper.Transition.EaseIn, TRANSITION_SPEED);
	private bool m_Paused = false;
	/// <summary>
	/// Seconds that Update waits before doing anything else. Reset sets it to 2.
	/// </summary>
	private float m_InitialDelay = 0;
    
	/// <summary>
	/// Panel width in screen units, the reciprocal of the aspect ratio. At 16:9 this is 1 / 1.778,
	/// about 0.5625.
	/// </summary>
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
	
	public HudChatter()
	{
	}
	
	/// <summary>
	/// Disposes any loaded image and snaps the fade fully out at alpha 0. This lets
	/// NextQueuedChatter take the next string as soon as the start delay has run down.
	/// </summary>
	public void Reset()
	{
		m_VisibleMessages.Clear();
		m_QueuedMessages.Clear();
		m_QueuedChatter.Clear();
		m_ImageWidth = 0;
		m_ImageName = "";
		if(m_ImageResource != null)
		{
			m_ImageResource.Dispose();
			m_ImageResource = null;
		}
		m_Transition.FadeOut();
		m_Transition.SetAlpha(0);
		m_Paused = false;
		m_InitialDelay=2.0f;
	}
	
	/// <summary>
	/// Fades the panel out and freezes line timers and the queue. While paused, Update only
	/// advances the panel fade.
	/// </summary>
	public void Pause()
	{
		m_Paused = true;
		m_Transition.FadeOut();
	}
	
	/// <summary>
	/// Fades back in if lines are shown. If nothing is queued and the first line is already
	/// expiring, it unpauses at once so Update can fade the panel out again; otherwise Update
	/// clears m_Paused when the fade-in completes. With nothing visible it unpauses immediately.
	/// </summary>
	public void Resume()
	{
		if (m_VisibleMessages.Count > 0)
		{
			m_Transition.FadeIn();
			if (m_QueuedMessages.Count == 0 &&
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
		// While paused, nothing ages and nothing is staged. The pause ends by itself once a
		// fade-in started by Resume has finished.
		if(m_Paused)
		{
			m_Transition.Update(time);
			if (m_Transition.IsFadingIn() && m_Transition.IsComplete())
			{
				m_Paused = false;
			}								    
			return;
		}

		// Start delay: until it runs down, Update returns here, and afterwards it is pinned at 0.
		m_InitialDelay -= time;
		if(m_InitialDelay <= 0)
			m_InitialDelay = 0;
		else
			return;

		m_Transition.Update(time);
		
		// The image is released only after the fade-out finishes, so Render keeps drawing it while
		// the panel fades.
		if(m_VisibleMessages.Count == 0 && m_Transition.IsComplete() && m_Transition.IsFadingOut()) // wait for fade out to foce old resource to die.
		{
			if(m_ImageResource != null) // only remove the resources when we have faded out the old ones.
			{
				m_ImageResource.Dispose();
				m_ImageResource = null;
			}
		}
		
		// only stage a new visible message when the current one is gone.
		NextQueuedChatter();
					
		// Every visible line passes first_line true, so each counts down its own five seconds from
		// when it was created.
		foreach (HudChatterLine line in m_VisibleMessages)
		{
			line.Update(time, true);
		}

		// Keeps the panel faded in while lines show. Once nothing is queued and the oldest line's
		// timer has hit zero, the panel starts fading out together with that line.
		if (m_VisibleMessages.Count > 0)
		{
			m_Transition.FadeIn();
			if (m_QueuedMessages.Count == 0 &&
				m_VisibleMessages[0].IsExpiring())
			{
				m_Transition.FadeOut();
			}							    
		}

		// Walks backwards so RemoveAt does not shift lines that have not been checked yet.
		for (int index = m_VisibleMessages.Count - 1; index >= 0; index--)
		{
			if (m_VisibleMessages[index].IsExpired())
			{
				m_VisibleMessages.RemoveAt(index);
			}
		}

		// Moves at most one queued line per Update, so a three-line string fills the panel over
		// three calls.
		if (m_VisibleMessages.Count < MAX_VISIBLE_MESSAGES && m_QueuedMessages.Count > 0)
		{
			 // The panel height comes from the incoming line: three times its height, one per
			 // slot.
			 m_PanelHeight = m_QueuedMessages[0].Height()*3;
			 
			 bool forceNewlines = false;
			// A literal backslash followed by r in the text marks a line to be shown alone. The
			// marker is stripped and the remaining slots are filled with empty lines, so later
			// lines wait until these expire.
			if (m_QueuedMessages[0] is HudChatterLineText)
			{
				HudChatterLineText hudChatterLineText = (HudChatterLineText)m_QueuedMessages[0];
				if (hudChatterLineText.Text.Contains("\\r"))
				{
					forceNewlines = true;
					var str = hudChatterLineText.Text;
					str = str.Replace("\\r", "");
					hudChatterLineText.Text = str;
				}
			}			 

			m_VisibleMessages.Add(m_QueuedMessages[0]);

			if (forceNewlines)
			{
				while (m_VisibleMessages.Count < MAX_VISIBLE_MESSAGES)
				{
					m_VisibleMessages.Add(new HudChatterLineText(new TextLine("", 0, 0)));
				}
			}

			m_QueuedMessages.RemoveAt(0);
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
		
		//Centre of the backingground.  A tiny bit down from the top of the screen.
		//Then either side by the size of the box width, which expands as we add
		//more text for longer chatter.
		Vector2 where = new Vector2(0.5f, 0.05f + m_PanelHeight / 2);
		Vector2 size = new Vector2(Width, m_PanelHeight);

        // Backing.
        Color panelCol = new Color(0.1f, 0.1f, 0.1f, TRANSITION_SPEED * m_Transition.Alpha());
        App.sDrawing.SetLayer(Drawing.Layers.HudBackground);
        App.sDrawing.Rect((int)ResourceManager.Textures.UISoftCircle, where, size.x, size.y, PANEL_BORDER, panelCol);

        Color outlineCol = new Color(1f, 1f, 1f, TRANSITION_SPEED * m_Transition.Alpha());
        App.sDrawing.Rect((int)ResourceManager.Textures.UIOutline, where, size.x, size.y, OUTLINE_BORDER, outlineCol);

		// The outline around the image area is drawn whenever an image name is set, even when the
		// image failed to load.
		if (m_ImageName != "")
		{
			if (m_ImageResource != null)
			{
				Color imageColour = Color.white;
				imageColour.a = m_Transition.Alpha();
				// The image centre x is where.x - (size.x - m_ImageWidth)/2, which puts its left
				// edge on the panel's left edge. For example, a 0.5625 panel with a 0.1 image
				// gives a centre of 0.26875 and a left edge of 0.21875.
				App.sDrawing.GuiImage(m_ImageResource.mId, new Vector2(where.x - (size.x - m_ImageWidth)/2, where.y), m_ImageWidth, m_PanelHeight, imageColour);
			}
			
			App.sDrawing.Rect((int)ResourceManager.Textures.UIOutline, new Vector2(where.x - (size.x - m_ImageWidth)/2, where.y), m_ImageWidth, size.y, OUTLINE_BORDER, outlineCol);
		}
		
		// Lines stack downward from the panel's top edge, each lowered by the heights of those
		// above it.
		float y = where.y - size.y/2;
		
		foreach (HudChatterLine line in m_VisibleMessages)
		{
			float lineWidth = line.Width();
			float lineHeight = line.Height();

			if (m_ImageWidth > 0)
			{
				// With an image, text starts past the image plus the gutter, matching the narrower
				// wrap width used in NextQueuedChatter.
				line.Render(new Vector2(where.x - size.x / 2 + m_ImageWidth + IMAGE_GUTTER_X, y), m_Transition.Alpha());
				
			}
			else
			{
				line.Render(new Vector2(where.x - size.x / 2, y), m_Transition.Alpha());
			}			

			y += lineHeight;
		}
	}
	
	public void Queue(String text)
	{
		m_QueuedChatter.Add(text);		
	}
	
	/// <summary>
	/// Runs only when the panel has fully faded out and both line lists are empty, so a new string
	/// never mixes with lines from the previous one. It localises the string first. When the result
	/// starts with IMAGE_, the first word up to a space, tab or newline names the image and the
	/// rest becomes text; for example, "IMAGE_X hello" gives image name X and text "hello".
	/// </summary>
	private void NextQueuedChatter()
	{
		if (m_Transition.IsComplete() && m_Transition.IsFadingOut() && IsEmpty() && m_QueuedChatter.Count>0)
		{
			string str = m_QueuedChatter[0];
			
			str = App.sLocale.GetText(str);
			m_ImageWidth = 0;
			m_ImageName = "";
			
			if(str.StartsWith("IMAGE_", StringComparison.Ordinal))
			{
				int i;
				for(i=0; i<str.Length;i++)
				{
					char chr = str[i];
					if(chr == ' ' || chr == '\t' || chr == '\n')
						break;
				}
				string image = str.Substring(0, i);
				// If the image word fills the whole string, no text remains.
				if(i+1 < str.Length)
					str = str.Substring(i+1);
				else
					str = "";
				
				
				m_ImageName = image.Substring(6);
				m_ImageResource = App.sResourceManager.GetImageResource(m_ImageName);
				// A resource that fails to load is dropped, but the width below is still reserved,
				// so the text stays offset.
				if (m_ImageResource != null && !m_ImageResource.Load())
	            {
	                m_ImageResource.Dispose();                        
					m_ImageResource = null;
	            }
				
				float aspect = App.sDisplaySettings.AspectRatio();
				float text_width, char_height; 
				App.sDrawing.MeasureText(" ", 1, out text_width, out char_height);
				// The image slot is three character heights, divided by the aspect ratio to match
				// the horizontal units that Width uses.
				m_ImageWidth = (char_height*3)/aspect;
			}
			

			if (str.Length > 0)
			{
				TextFormatter textFormatterChatter = new TextFormatter(ResourceManager.sFonts);
	            if(m_ImageWidth > 0)
					textFormatterChatter.SetText(str, Width - m_ImageWidth - IMAGE_GUTTER_X, FontScale, false, TextFormatter.Justify.Left, TextFormatter.Anchor.Centre | TextFormatter.Anchor.Top);
				else
					textFormatterChatter.SetText(str, Width, FontScale, false, TextFormatter.Justify.Left, TextFormatter.Anchor.Centre | TextFormatter.Anchor.Top);
	
	            // Each wrapped line becomes its own HudChatterLineText, queued in order, so each
	            // one gets its own timer and fade.
	            for (int lineIndex = 0; lineIndex < textFormatterChatter.NumberOfLines(); lineIndex++)
	            {
					TextLine l = textFormatterChatter.GetLine(lineIndex);
					HudChatterLine hudChatterLineText = new HudChatterLineText(l);
					Add(hudChatterLineText);
	            }
			}
			
			// Removed even when no text was produced, so an image-only or empty entry does not
			// block the queue.
			m_QueuedChatter.RemoveAt(0);
		}
	}
	
	
	private void Add(HudChatterLine line)
	{
		m_QueuedMessages.Add(line);
	}
	
	/// <summary>
	/// True only when no wrapped lines are waiting or shown. Raw strings still in m_QueuedChatter
	/// are not counted.
	/// </summary>
	public bool IsEmpty()
	{
		return m_QueuedMessages.Count == 0 && m_VisibleMessages.Count == 0;
	}
}

//-----------------------------------------------------------------------------

/// Line of chatter.  Only text is currently supported
public class HudChatterLine
{
	private const float MESSAGE_TIME = 5; // 5 seconds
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
	/// Each line starts fading in with a five-second life as soon as it is created, even while it
	/// is still queued.
	/// </summary>
	public HudChatterLine()
	{
		m_Time = MESSAGE_TIME;
		m_Transition.FadeIn();
	}
	
	/// <summary>
	/// The fade always advances, but the life timer runs only when first_line is true. At zero the
	/// timer is pinned and the line fades out, which makes IsExpiring true at once and IsExpired
	/// true once the fade completes.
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
	
	/// <summary>
	/// The base line draws nothing and reports zero size. HudChatterLineText supplies the text.
	/// </summary>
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

public class HudChatterLineText : HudChatterLine
{
	private TextLine m_Text;

    /// <summary>
    /// The setter writes through to the wrapped TextLine. Update uses it to strip the marker from
    /// queued text.
    /// </summary>
    public string Text
    {
        get { return m_Text.Text; }
        set { m_Text.Text = value; }
    }
	
	public HudChatterLineText(TextLine text)
	{
        m_Text = text;
    }

    public override void Render(Vector2 pos, float alpha)
    {
        App.sDrawing.SetLayer(Drawing.Layers.HudText);                              
        // Alpha is the line's own fade times the panel alpha passed in, so either fade hides the
        // text.
        App.sDrawing.DrawText(m_Text.Text, pos, 1.0f, new Color(1f, 1f, 1f, FadeAlpha * alpha));
	}

	public override float Width() { return m_Text.Width; }
    public override float Height() { return m_Text.Height; }
}
