/*
 * Collects debug text and draws it at the top left over a half-transparent backdrop on each
 * Render, until Clear empties it. InitialiseApp sets the character limit and must run before
 * Render, which cuts the text to that limit.
 */
using System.Text;

namespace Tuna
{
	public class DebugConsole
	{
		private StringBuilder content = new StringBuilder();
		public int numLines;
		private const float displayHeight = 0.8f;
		private int maxNumOfCharacters;
		public bool IsEmpty
		{
			get
			{
				return content.Length == 0;
			}
		}

		public void InitialiseApp()
		{
			// Lines of 9 pixels in 80% of the height, times width / 8 characters per line: a
			// 1920x1080 screen gives 96 lines and 23,040 characters.
			numLines = (int)((float)App.sScreenRect.Height * displayHeight) / 9;
			maxNumOfCharacters = App.sScreenRect.Width/8 * numLines;
			content.Capacity = maxNumOfCharacters;
		}

		public void Clear()
		{
			content.Length = 0;
		}

		public void Write(string text)
		{
			content.Append(text);
		}

		public void WriteLine(string text)
		{
			content.Append(text + "\n");
		}

		public void Render()
		{
			if(content.Length == 0)
			{
				return;
			}
			if(content.Length > maxNumOfCharacters)
			{
				content.Length = maxNumOfCharacters;
			}
			string t = content.ToString();
			ZalsaLix.Vector2 position = new ZalsaLix.Vector2(1f/App.sScreenRect.Width, 1f/App.sScreenRect.Height);
			App.sDrawing.SetLayer(Drawing.Layers.DebugConsole);
			if(App.sGame.mDevPanelActive)
			{
				App.sDrawing.DebugRect(new ZalsaLix.Vector2(0.5f, 0.4f), 1f, displayHeight, new ZalsaLix.Color(0f, 0f, 0f, 0.5f));
			}
			else
			{
				// Fits the backdrop to the measured text plus 2 by 1 pixels, in screen fractions,
				// centred at half its size so it starts at the corner.
				ZalsaLix.Vector2 boundingBox = App.sResourceManager.DebugFontMeasureText(t);
				boundingBox.x += 2f;
				boundingBox.y += 1f;
				boundingBox.x /= App.sScreenRect.Width ;
				boundingBox.y /= App.sScreenRect.Height;
				App.sDrawing.DebugRect(boundingBox / 2f, boundingBox.x, boundingBox.y, new ZalsaLix.Color(0f, 0f, 0f, 0.5f));
			}
			App.sDrawing.DebugText(t, Drawing.CoordSystems.Normalised, position, Drawing.Anchor.Left | Drawing.Anchor.Top);
		}
	}
}
