/*
 * Lays out a 12-column grid from a whitespace-separated markup string and turns it into a list of
 * positioned Settings entries for text, images and sprites. Parse reads the words in order as a
 * small state machine. A | word opens a cell and wraps to a new row once 12 columns are used.
 * Span, height, colour and justification words set the state for that cell. Content words emit a
 * Settings that carries the current position, width, height, justification and colour. Quoted text
 * that runs over several words is gathered in a shared static StringBuilder until the closing
 * quote.
 */
using System;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Input;
using System.Collections.Generic;
using Color = ZalsaLix.Color;
using System.Text;


public class Column12
{
	private const int MAX_BUFFER = 1024;

	private const float C12_ROW_HEIGHT = 0.25f;
	private const float C12_ROW_GUTTER = 0.01f;

	private const float C12_MARGIN = 0.03f;
	private const float C12_COLUMN = 0.0525f;

	private const float C12_X_SKIP = 0.02f;

	static private System.Text.StringBuilder s_Builder = new System.Text.StringBuilder(MAX_BUFFER);

	/// <summary>
	/// Returns the width of a run of columns, including the margins between them. For example, 3
	/// columns give 3*0.0525 + 2*0.03 = 0.2175, and Parse computes the same value for span words.
	/// </summary>
	static public float GetColumnsWidth(int col_value)
	{
		float margin = C12_MARGIN;
		float col = C12_COLUMN;

		return (col_value * col) + ((col_value - 1) * margin);
	}

	/// <summary>
	/// Returns one Settings per content word or quoted string, in the order read. Through
	/// total_height it gives the y of the last row plus that row's height.
	/// </summary>
	static public List<Settings> Parse(string text, out float total_height, float scale_x = 1.0f)
	{
		List<Settings> settings = new List<Settings>();

		const float DEFAULT_ROW_HEIGHT = C12_ROW_HEIGHT;
		const float DEFAULT_ROW_GUTTER = C12_ROW_GUTTER;
		const float MARGIN = C12_MARGIN;
		const float COLUMN = C12_COLUMN;
		const float XSKIP = C12_X_SKIP;

		float row_height_percentage = DEFAULT_ROW_HEIGHT;
		float row_gutter_percentage = DEFAULT_ROW_GUTTER;
		char[] delim = new char[]{' ', '\t', '\n'};
		string[] words = text.Split(delim);

		bool is_row_init = false;
		int column_count = 0;

		// Cells start at the XSKIP left offset. next_start_x holds the width of the cell being
		// filled and is added to current_x when the next | is read.
		float current_x = XSKIP;
		float current_y = 0.0f;
		float next_start_x = 0.0f;

		// Justification
		TextFormatter.Justify justification_type = 0;

		int colour_r = 255;
		int colour_g = 255;
		int colour_b = 255;
		int colour_a = 255;

		bool is_quote_string = false;

		foreach (string w in words)
		{
			// Colour parsing mode
			// -------------
			if (!is_quote_string)
			{
				if (w == "|")
				{
					s_Builder.Clear();

					justification_type = 0;

					colour_r = colour_g = colour_b = colour_a = 255;

					// A full row wraps only when the next | arrives, so the cell that reaches 12
					// columns still sits on the current row. Row height is not reset here, so a
					// height word carries on into later rows.
					if (is_row_init && column_count >= 12)
					{
						column_count = 0;
						current_x = XSKIP;
						current_y += (row_height_percentage + row_gutter_percentage);

						next_start_x = 0.0f;

						is_row_init = false;
					}

					// margin goes here
					current_x += next_start_x;
					if (next_start_x > 0.0f)
					{
						current_x += MARGIN;
					}

					is_row_init = true;

					continue;
				}

				if (w.Contains("span"))
				{
					// Strips the leading span keyword. An unparsable number leaves span_width at
					// 0.
					string span_width_string = w.Substring(4);

					int span_width = 0;
					int.TryParse(span_width_string, out span_width);
				
					column_count += span_width;

					next_start_x = (span_width * COLUMN) + ((span_width - 1) * MARGIN);

					if (column_count > 12)
					{
						Tuna.TTDebug.Error("More than 12 columns in set");
					}

					continue;
				}

				if (w.Contains("height"))
				{
					string height_string = w.Substring(6);
					float height_value = 0;
					float.TryParse(height_string, out height_value);

					// The value is a percentage, so height50 gives a row height of 0.5.
					row_height_percentage = height_value / 100.0f;

					continue;
				}

				if (w == "left")
				{
					justification_type = justification_type | TextFormatter.Justify.Left;
					continue;
				}

				if (w == "centre")
				{
					justification_type = justification_type | TextFormatter.Justify.Centre;
					continue;
				}

				if (w == "right")
				{
					justification_type = justification_type | TextFormatter.Justify.Right;
					continue;
				}

				if (w == "top")
				{
					justification_type = justification_type | TextFormatter.Justify.Top;
					continue;
				}

				if (w == "middle")
				{
					justification_type = justification_type | TextFormatter.Justify.Middle;
					continue;
				}

				if (w == "bottom")
				{
					justification_type = justification_type | TextFormatter.Justify.Bottom;
					continue;
				}

				if (w.Contains("col"))
				{
					// Expects r,g,b or r,g,b,a with values in 0-255. For example, col255,128,0
					// gives colour (1, about 0.5, 0) with alpha left at 255. Any other count of
					// parts is logged and the word is ignored.
					string col_string = w.Substring(3);

					string[] col_rgba = col_string.Split(new char[]{','});
					
					if (col_rgba.Length > 4 || col_rgba.Length < 3)
					{
						Tuna.TTDebug.Error("Incorrect colour parameters " + col_rgba.Length + " : " + col_string);
						continue;
					}

					int.TryParse(col_rgba[0], out colour_r);
					int.TryParse(col_rgba[1], out colour_g);
					int.TryParse(col_rgba[2], out colour_b);
					if (col_rgba.Length > 3)
					{
						int.TryParse(col_rgba[3], out colour_a);
					}

					continue;
				}
			}
			
			// Justification check
			if (justification_type == 0)
			{
				justification_type = TextFormatter.Justify.Left | TextFormatter.Justify.Top;
			}
			
			// Content
			if (is_quote_string || w.Contains("TEXT_")|| w.Contains("\""))
			{
				// A TEXT_ word is kept whole, with its prefix included.
				string content = w;

				// A single word with two quotes is a complete string. A word with one quote opens
				// a string that collects the following words, joined by spaces, until a word with
				// a quote closes it; the quotes are then removed.
				int num_quote = System.Text.RegularExpressions.Regex.Matches(w, "\"").Count;

				if (w.Contains("\""))
				{
					if (is_quote_string)
					{
						is_quote_string = false;
						s_Builder.Append(" ").Append(w);
						s_Builder.Replace("\"", "");

						content = s_Builder.ToString();
					}
					else
					{
						if (num_quote == 2)
						{
							is_quote_string = false;
							s_Builder.Append(w);
							s_Builder.Replace("\"", "");
							content = s_Builder.ToString();
						}
						else
						{
							is_quote_string = true;
							s_Builder.Append(w);
							continue;
						}
					}
				}
				else
				{
					if (is_quote_string)
					{
						s_Builder.Append(" ").Append(w);
						continue;
					}
				}

				Settings s = new Settings();

				s.m_Type = Settings.Types.Text;
				// Only x and width are scaled by scale_x; y and height stay unscaled.
				s.m_X = current_x * scale_x;
				s.m_Y = current_y;
				s.m_Width = next_start_x * scale_x;
				s.m_Height = row_height_percentage;
				s.m_Content = content;
				s.m_Justify = justification_type;
				s.m_Colour = new Color(colour_r / 255.0f, colour_g / 255.0f, colour_b / 255.0f, colour_a / 255.0f);

				settings.Add(s);
			}
			// Image content
			else if (w.Contains("IMAGE_"))
			{
				Settings s = new Settings();

				s.m_Type = Settings.Types.Image;
				s.m_X = current_x * scale_x;
				s.m_Y = current_y;
				s.m_Width = next_start_x * scale_x;
				s.m_Height = row_height_percentage;
				// Strips the IMAGE_ prefix, leaving only the name.
				s.m_Content = w.Substring(6);

				s.m_Justify = justification_type; 
				s.m_Colour = new Color(colour_r / 255.0f, colour_g / 255.0f, colour_b / 255.0f, colour_a / 255.0f);

				settings.Add(s);
			}
			else if (w.Contains("SPRITE_"))
			{
				Settings s = new Settings();

				s.m_Type = Settings.Types.Sprite;
				s.m_X = current_x * scale_x;
				s.m_Y = current_y;
				s.m_Width = next_start_x * scale_x;
				s.m_Height = row_height_percentage;
				// Strips the SPRITE_ prefix, leaving only the name.
				s.m_Content = w.Substring(7);

				s.m_Justify = justification_type;
				s.m_Colour = new Color(colour_r / 255.0f, colour_g / 255.0f, colour_b / 255.0f, colour_a / 255.0f);

				settings.Add(s);
			}
		}

		total_height = current_y + row_height_percentage;

		return settings;
	}

	/// <summary>
	/// Holds one laid-out element as produced by Parse. Its colour defaults to white.
	/// </summary>
	public class Settings
	{
		public enum Types {
			Text,
			Image,
			Sprite
		}

		public Types m_Type;
		public float m_X;
		public float m_Y;
		public float m_Width;
		public float m_Height;

		public string m_Content;
		public TextFormatter.Justify m_Justify;
		public Color m_Colour = Color.white;
	}
}
