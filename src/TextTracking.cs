/*
 * Lays out and animates text drawn with a bitmap font. TextFormatter word-wraps localized text
 * into TextLine rows of equal height using the font's advance widths, then draws them anchored and
 * justified, or as a scrolled window of lines. TextTracking uses a TextFormatter only for layout:
 * on its first Update after SetText it turns the lines into per-character positions centred on
 * m_Position. It then reveals one character per delay tick, each shrinking from the maximum size
 * to normal, waits, fades the colour out and deactivates. SetSize must come before that first
 * Update to affect layout, while SetTime and SetPosition take effect whenever they are called.
 */
using System.Collections.Generic;

public class TextTracking
{
    // enums

    private enum TextState : int
	{
        Idle = 0,
        Drawing = 1,
        Wait = 2,
        FadeOut = 3,
        Complete = 4,
	};

    // Member data


    private int m_Index;
	/// <summary>
	/// m_Length counts the laid-out characters and bounds m_Index, the next character NextCharacter
	/// will reveal.
	/// </summary>
	private int m_Length;
    /// <summary>
    /// m_Time is a countdown: Update subtracts the frame time and steps the state only when it
    /// reaches zero or below.
    /// </summary>
    private float m_Time;
    private float m_TimeDelay;
    private float m_TimeWait;
    private float m_TimeFade;
    private bool m_Initialised;
    private bool m_Active;
    private string m_Text;
    /// <summary>
    /// Filled in reading order by PreProcessText and revealed in that order, so the active
    /// characters always form a prefix of the list.
    /// </summary>
    private List<CharTracking> m_Chars;
	private ZalsaLix.Color m_Colour;
    private ZalsaLix.Vector2 m_Position = ZalsaLix.Vector2.zero;
    private float m_Width = 1.0f;
    private float m_FontSize = 1.0f;
    private float m_MaxFontSize = 2.0f;
    private float m_LineHeight;
    private TextState m_State = TextState.Idle;

    // Public

    public bool IsComplete
    {
        get
        {
            return (m_State == TextState.Complete);
        }
    }

	/// <summary>
	/// Leaves text, timings and m_Initialised as they are; nothing updates or draws again until
	/// another SetText.
	/// </summary>
	public void	Reset()
	{
		m_Active = false;
        if (m_Chars != null)
        {
            m_Chars.Clear();
        }
		m_State = TextState.Idle;
	}

	public void SetText(string text, float width = 1.0f)
	{
        // Empty text is ignored and leaves any current animation running; null text throws here.
        if (text.Length == 0)
        {
            return;
        }
		m_Active = false;
		m_Text = text;
		m_Index = 0;
		m_Length = 0;
		m_Time = 0.0f;
		m_Active = true;
        // A new list replaces the old one; its characters are produced at the first Update,
        // because clearing m_Initialised defers layout.
        m_Chars = new List<CharTracking>(text.Length);
		m_Width = width;
		m_Colour = new ZalsaLix.Color(1.0f, 1.0f, 1.0f, 1.0f);
        m_Initialised = false;
        m_State = TextState.Drawing;
	}
	
	public void	SetTime(float time_delay, float time_wait, float time_fade)
	{
		m_TimeDelay = time_delay;
        m_TimeWait = time_wait;
		m_TimeFade = time_fade;
		// With the countdown at zero, the next Update steps the state machine at once, since
		// m_Time is then zero or below after subtraction.
		m_Time = 0.0f;
	}
	
	public void	SetSize(float font_size, float max_font_size)
	{
		m_FontSize = font_size;
		// The start scale of each character is max_font_size.
		m_MaxFontSize = max_font_size;
	}

    public void SetPosition(ZalsaLix.Vector2 positon)
    {
        m_Position = positon;
    }
	
    /// <summary>
    /// m_LineHeight is the measured height of a single space at the current font size.
    /// </summary>
    private void PreCalculate()
    {
        float tw, th;
        App.sDrawing.MeasureText(" ", m_FontSize, out tw, out th);
        m_LineHeight = th;
    }

    private void PreProcessText()
    {
        // start coords
        ZalsaLix.Vector2 s = new ZalsaLix.Vector2();
        // current position
        ZalsaLix.Vector2 p = new ZalsaLix.Vector2();
        // process text to break by word and position in created rect

        TextFormatter tf = new TextFormatter(ResourceManager.sFonts);

        // Wraps at m_Width with m_FontSize as the formatter scale; this method computes positions
        // itself, taking from the formatter only the line texts, the first line's height and the
        // total height.
        tf.SetText(m_Text, m_Width, m_FontSize, true, TextFormatter.Justify.Centre, TextFormatter.Anchor.Centre | TextFormatter.Anchor.Top);

        // Every line is spaced by the first line's height, stacked downward from the top of a
        // block centred vertically on the origin.
        float lh = tf.GetLine(0).Height;

        m_Length = 0;
        for (int l = 0; l < tf.NumberOfLines(); l++)
        {
            string line = tf.GetLine(l).Text;
            float tw, th;
            App.sDrawing.MeasureText(line, m_FontSize, out tw, out th);

            s.x = -(tw / 2.0f);
            s.y = -(tf.Height / 2.0f) + (l * lh);
            
            p.x = s.x;
            p.y = s.y;

            float hash_count = line.Length;
	        for (int i = 0; i < hash_count; ++i)
            {
                CharTracking ch = new CharTracking();
				string character = line.Substring(i, 1);
				ch.m_Character = character[0];
				ch.m_X = p.x;
				ch.m_Y = p.y;
				// Every character starts at m_MaxFontSize, and Update shrinks it to 1.0 once it is
				// revealed.
				ch.m_Scale = m_MaxFontSize;

				m_Chars.Add(ch);

				App.sDrawing.MeasureText(character, m_FontSize, out tw, out th);

				ZalsaLix.Vector2 character_size = new ZalsaLix.Vector2(tw, th);
				
                // Each character's x is the line start plus the single-character widths measured
                // before it on that line.
                p.x = p.x + character_size.x;
				
                m_Length++;
            }
		}
    }

    public void Update(float time)
    {
        if (!m_Active) { return; }

        // Layout runs once, on the first active Update, using the font size in effect at that
        // moment.
        if (m_Initialised == false)
        {
            PreCalculate();
            PreProcessText();
            m_Initialised = true;
        }

        // process scales
        for (int i = 0; i < m_Chars.Count; i++)
        {
            CharTracking character = m_Chars[i];
            // Stops at the first hidden character, because revealed characters form a prefix.
            if (character.m_Active == false) { break; }
            if (character.m_Scale > 1.0f)
            {
                // Shrinks by 5 scale units per unit of time and clamps at 1.0; from the default
                // maximum of 2.0 that takes 0.2.
                character.m_Scale -= (5.0f * time);
                if (character.m_Scale <= 1.0f)
                {
                    character.m_Scale = 1.0f;
                }
                m_Chars[i] = character;
            }
        }


        // process states

        switch (m_State)
        {
            case TextState.FadeOut:
                // Alpha is the remaining fraction of the fade time, going from 1 down to 0.
                m_Colour.a = m_Time / m_TimeFade;
                break;
        }

        // While Drawing, each expiry of the countdown reveals one character and adds the delay
        // back, so leftover negative time carries over; a frame that overshoots by several delays
        // is followed by one reveal per frame until the countdown is positive again.
        m_Time -= time;
        if (m_Time > 0.0f)
        {
            return;
        }

        switch (m_State)
        {
            case TextState.Drawing:
                {
                    // Once NextCharacter finds nothing left, the fully drawn text holds for
                    // m_TimeWait.
                    bool result = NextCharacter();
                    if (result == false)
                    {
                        m_State = TextState.Wait;
                        m_Time = m_TimeWait;
                    }
                }
                break;
            case TextState.Wait:
                {
                    m_State = TextState.FadeOut;
                    // The first FadeOut Update computes alpha as m_TimeFade / m_TimeFade = 1,
                    // because alpha is set before m_Time is reduced.
                    m_Time = m_TimeFade;
                }
                break;
            case TextState.FadeOut:
                {
                    m_State = TextState.Complete;
                    m_Time = 0.0f;
					// Complete also deactivates, so IsComplete turns true and Render stops drawing
					// in the same Update.
					m_Active = false;
                }
                break;
        }
    }

    public void Render()
    {
        if (!m_Active) { return; }

        App.sDrawing.SetLayer(Drawing.Layers.HudBackground);
        for (int i = 0; i < m_Chars.Count; i++)
        {
            CharTracking character = m_Chars[i];
            // Returning at the first hidden character draws only the revealed prefix.
            if (character.m_Active == false) { return; }

            // A just-revealed character at scale 2.0 with font size 0.5 is drawn at size 1.0 and
            // shrinks back to 0.5.
            float s = (m_FontSize * character.m_Scale);
            ZalsaLix.Vector2 p = new ZalsaLix.Vector2(character.m_X, character.m_Y);
            p += m_Position;
            App.sDrawing.DrawTextCharacter(character.m_Character, p, s, m_Colour);
        }
    }

    private bool NextCharacter()
    {
        // Returns false once every laid-out character is visible, which moves Update from Drawing
        // to Wait; with an empty layout this happens on the first tick.
        if (m_Index >= m_Length)
        {
            return false;
        }

        CharTracking character = m_Chars[m_Index];
        character.m_Active = true;
        m_Chars[m_Index] = character;

        m_Index += 1;
        // Adding to m_Time instead of assigning keeps any overshoot, so the average reveal rate
        // matches m_TimeDelay.
        m_Time += m_TimeDelay;

        return true;
    }
};


public class TextLine
{
    // Member Data

    private string m_Text;
    private float m_Width;
    private float m_Height;

    // Access

    public string Text { get { return m_Text; } set { m_Text = value; } }
    public float Width { get { return m_Width; } }
    public float Height { get { return m_Height; } }

    // Construct

    public TextLine(string text, float width, float height)
    {
        m_Text = text;
        m_Width = width;
        m_Height = height;
    }
};

public class TextFormatter
{
    // Constants

    private const int MAX_BUFFER = 1024;

    // Member Data

    private static System.Text.StringBuilder s_Builder = new System.Text.StringBuilder(MAX_BUFFER);
    private BmFont.FontFile m_Font;
    private float m_Width;
    private float m_Height;
    private Justify m_Justify;
    private Anchor m_Anchor;
    /// <summary>
    /// m_MaxWidth is the wrap width from SetText and the box that Draw and DrawRange justify lines
    /// within; m_Width and m_Height hold the widest wrapped line and the summed line heights.
    /// </summary>
    private float m_MaxWidth;
    public float Width { get { return m_Width; } }
    public float Height { get { return m_Height; } }

    // scale modifier for the layout.
    private float m_Scale = 1.0f;
    private List<TextLine> m_TextLines = new List<TextLine>();
    private ZalsaLix.Color m_Colour = ZalsaLix.Color.white;

    // Flags

    [System.Flags]
    public enum Justify
    {
        /// <summary>
        /// Only Left, Centre and Right are tested by the drawing code, with the first match winning
        /// in that order; the vertical values are not read in this class.
        /// </summary>
        Left     = (1 << 0),
        Centre   = (1 << 1),
        Right    = (1 << 2),
        Top      = (1 << 3),
        Middle   = (1 << 4),
        Bottom   = (1 << 5),
    }

    [System.Flags]
    public enum Anchor
    {
        /// <summary>
        /// Horizontal and vertical flags combine: Draw tests Centre before Right and Middle before
        /// Bottom, and Left and Top leave the origin unshifted.
        /// </summary>
        Left   = (1 << 0),
        Centre = (1 << 1),
        Right  = (1 << 2),
        Top    = (1 << 3),
        Middle = (1 << 4),
        Bottom = (1 << 5),
    }

    // Public

    public TextFormatter(BmFont.FontFile font)
    {
        m_Font = font;
    }

    public void SetText(string text, float width, float scale, bool strip_page_makers = true,Justify justify = Justify.Left, Anchor anchor = Anchor.Left | Anchor.Top)
    {
        m_Scale = scale;
        m_Justify = justify;
        m_Anchor = anchor;
        m_MaxWidth = width;
        
        // The emptiness check and the wrapping apply to what App.sLocale.GetText returns, not to
        // the argument.
        text = App.sLocale.GetText(text);

        // On empty text or a non-positive width Parse is skipped, so lines, Width and Height from
        // an earlier SetText remain, while the new scale, justify and anchor already apply.
        if (text == "" || width <= 0.0f)
        {
            return;
        }

        if (strip_page_makers)
        {
            // The pattern is the two characters backslash and r, not a carriage return, because
            // "\\r" escapes the backslash.
            text = text.Replace("\\r", "");
        }
        Parse(text, width);
    }

    public void SetColour(ZalsaLix.Color colour)
    {
        m_Colour = colour;
    }

    public void Draw(ZalsaLix.Vector2 position)
    {
        // The anchor moves the origin to the box's left edge: with Centre and a max width of 0.8,
        // x moves left by 0.4; Middle subtracts half the total height from y and Bottom all of it.
        if ((m_Anchor & Anchor.Centre) != 0)
        {
            position.x -= (m_MaxWidth / 2.0f);
        }
        else if ((m_Anchor & Anchor.Right) != 0)
        {
            position.x -= (m_MaxWidth);
        }

        if ((m_Anchor & Anchor.Middle) != 0)
        {
            position.y = position.y - (m_Height / 2.0f);
        }
        else if ((m_Anchor & Anchor.Bottom) != 0)
        {
            position.y = position.y - (m_Height);
        }

        foreach (TextLine line in m_TextLines)
        {
            ZalsaLix.Vector2 pos = position;
            // Justify places each line inside the max-width box: Centre with a box of 0.8 and a
            // line of 0.5 adds 0.15.
            if ((m_Justify & Justify.Left) != 0)
            {
                pos.x = position.x;
            }
            else if ((m_Justify & Justify.Centre) != 0)
            {
                pos.x = position.x + ((m_MaxWidth - line.Width) / 2.0f);
            }
            else if ((m_Justify & Justify.Right) != 0)
            {
                pos.x = position.x + (m_MaxWidth - line.Width);
            }
            // Empty lines are not drawn but still advance y by their height.
            if (line.Text != "")
            {
				App.sDrawing.DrawText(line.Text, pos, m_Scale, m_Colour);
            }
            position.y += line.Height;
        }
    }

    /// <summary>
    /// Draws the lines that fall in a window of the given height, starting scroll_offset below
    /// position; no anchor is applied here, only justification.
    /// </summary>
    public void DrawRange(ZalsaLix.Vector2 position, float scroll_offset, float height, bool clipview = false)
    {
        // do not draw outside of the clip height!
        float offset = scroll_offset;
        foreach (TextLine line in m_TextLines)
        {
            if (!clipview)
            {
                if (offset < 0)
                {
                    offset += line.Height;
                    continue;
                }
                // Stops at the first line whose bottom passes the window, with 0.001 slack for
                // float rounding; with clipview true neither check runs and every line is drawn.
                if (offset + line.Height > height + 0.001f)
                {
                    break;
                }
            }

            ZalsaLix.Vector2 pos = position;
            pos.y += offset;
            if ((m_Justify & Justify.Left) != 0)
            {
                pos.x = position.x;
            }
            else if ((m_Justify & Justify.Centre) != 0)
            {
                pos.x = position.x + ((m_MaxWidth - line.Width) / 2.0f);
            }
            else if ((m_Justify & Justify.Right) != 0)
            {
                pos.x = position.x + (m_MaxWidth - line.Width);
            }
            if (line.Text != "")
            {
                App.sDrawing.DrawText(line.Text, pos, m_Scale, m_Colour);
            }

            offset += line.Height;
        }
    }

    public int NumberOfLines()
    {
        return m_TextLines.Count;
    }

    public TextLine GetLine(int line)
    {
        // Indexes the list directly, so any index outside 0 to NumberOfLines() - 1 throws.
        return m_TextLines[line];
    }

    // Private

    private void Parse(string text, float width)
    {
        // Converts font pixel metrics to display units: scale times the font-to-display factor,
        // divided by the screen height.
        float aspect_ratio = m_Scale * App.sResourceManager.mFontToDisplayScaler / App.sScreenRect.Height;

        m_TextLines.Clear();

        BmFont.FontCommon common = m_Font.Common;

        float rw = 0.0f;
        // current width
        float cw = 0.0f;
        // current height
        float ch = common.LineHeight * aspect_ratio;
        // rw tracks the widest finished line and rh the summed height; every line gets the same
        // height ch.
        float rh = 0.0f;

        char[] split = { ' ', '\t' };
        // Runs of spaces and tabs collapse, since empty entries are dropped and words are rejoined
        // with single spaces.
        string[] splits = text.Split(split, System.StringSplitOptions.RemoveEmptyEntries);
        
        float space_width, space_height;
        Measure(" ", out space_width, out space_height);
        // spacing_offset is the width of the space owed before the next piece: zero at the start
        // of a line, space_width after a piece.
        float spacing_offset = 0.0f;

        // The builder is static and shared by every formatter; Parse clears it before use and
        // after flushing the last line.
        s_Builder.Clear();
        foreach(string spl in splits)
        {
            // A word containing '\n' splits into pieces, and each piece after the first starts a
            // new line because newline_given is true by then; "a\nb" puts "a" and "b" on separate
            // lines.
            string[] nls = spl.Split('\n');
            bool newline_given = false;

            foreach (string nln in nls)
            {
                float tw, th;
                Measure(nln, out tw, out th);
                bool togglebreak = false;
                // A piece narrower than the wrap width is never split; it goes whole onto the
                // current or the next line.
                if (tw < width)
                {
                    togglebreak = true;
                }
                // Only a piece at least as wide as the wrap width gets here, and for it the
                // condition always holds, so it is broken character by character, ending a line
                // whenever the next character would reach the width.
                if (((cw + tw + spacing_offset)) >= width && togglebreak == false)
                {
                    tw = 0;
                    for (int c = 0; c < nln.Length; ++c)
                    {
                        Measure(nln[c].ToString(), out tw, out th);
                        if ((cw + tw + spacing_offset) >= width)
                        {
                            if (cw > rw)
                            {
                                rw = cw;
                            }
                            m_TextLines.Add(new TextLine(s_Builder.ToString(), cw, ch));
                            s_Builder.Clear();
                            cw = 0;
                            spacing_offset = 0;
                            rh += ch;
                        }
                        if (spacing_offset > 0)
                        {
                            s_Builder.Append(" ");
                        }
                        spacing_offset = 0;
                        s_Builder.Append(nln[c].ToString());
                        cw += tw + spacing_offset;
                    }
                    // After a broken piece, the next piece owes a space, and newline_given puts
                    // the next piece of the same word on a new line.
                    spacing_offset = space_width;
                    newline_given = true;
                }
                else
                {

                    // A new line starts when the piece plus its leading space would reach the
                    // width, or when it follows a '\n'. Example: width 1.0, line at 0.7, space
                    // 0.05 and a 0.3 word give 1.05 ≥ 1.0, so the word starts the next line.
                    if ((cw + tw + spacing_offset ) >= width || newline_given == true)
                    {
                        if (cw > rw)
                        {
                            rw = cw;
                        }
                        m_TextLines.Add(new TextLine(s_Builder.ToString(), cw, ch));
                        s_Builder.Clear();
                        cw = 0;
                        spacing_offset = 0;
                        rh += ch;
                    }
                    if (spacing_offset > 0)
                    {
                        s_Builder.Append(" ");
                    }
                    s_Builder.Append(nln);
                    cw += tw + spacing_offset;
                    spacing_offset = space_width;
                    newline_given = true;
                }
            }
        }

        // Flushes the last partial line; text that yields no pieces leaves m_TextLines empty with
        // Width and Height 0.
        if (s_Builder.Length > 0)
        {
            m_TextLines.Add(new TextLine(s_Builder.ToString(), cw, ch));
            s_Builder.Clear();
            if (cw > rw)
            {
                rw = cw;
            }
            rh += ch;
        }

        m_Width = rw;
        m_Height = rh;
	}

    private void Measure(string text, out float tw, out float th)
    {
		float ar = App.sDisplaySettings.AspectRatio();
		float aspect_ratio = m_Scale * App.sResourceManager.mFontToDisplayScaler / App.sScreenRect.Height;

		tw = 0;

		List<BmFont.FontChar> chars = m_Font.Chars;
		for (int i = 0; i < text.Length; ++i)
		{
			// Maps a character to an entry of Chars: codes 32 to 126 use code minus 32, so 'A'
			// (65) reads entry 33, and control codes below 32 read entry 0.
			int index = text[i];
			if (index < 127)
			{
				if (index < 32)
				{
                    index = 0;
				}
				else
				{
					index -= 32;
				}
			}
			else
			{
				// the char is out of range but maybe in the FontChar.ID data 
				bool found = false;
				// Codes from 127 up are found by matching FontChar.ID, falling back to entry 0
				// when the font lacks them.
				for (int j = 0; j < chars.Count; ++j)
				{
					if (index == chars[j].ID)
					{
						index = j;
						found = true;
						break;
					}
				}
				if (!found)
				{
					index = 0;
				}

			}

            BmFont.FontChar character = chars[index];

			// The width sums each character's XAdvance converted to display units.
			float character_width = character.XAdvance * aspect_ratio;
			tw += character_width;
		}

        BmFont.FontCommon common = m_Font.Common;
		th = common.LineHeight * aspect_ratio;
		// Only the width is divided by the display aspect ratio; the height stays the scaled line
		// height.
		tw = tw / ar;
    }

}
