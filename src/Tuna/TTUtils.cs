using System;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Threading;
using Tuna;
using ZalsaLix;

namespace Tuna
{
	public static class TTUtils
	{
		#region FAST SQUARE ROOT
		static float[] sFastSqr128P4; //acheive 4 decimal places, but only to 128
		
		static float[] sFastSqr32P32;
		
		static float[] sFastSqr2P1024;

		static volatile bool sFastSqrReady;

		public static void PreInitialiseGame()
		{
			// Tables fill on a pool thread; lookups made before they are filled use the exact
			// root instead.
			ThreadPool.QueueUserWorkItem(stateInfo => {
            	// 128*128*4 = 65536 entries: sqrt of 0..16384 in steps of 0.25.
            	sFastSqr128P4 = new float[128*128*4];

				{
					int count = 0;
					for (float i = 0; i < 128*128; i += 0.25f)
					{
						sFastSqr128P4[count++] = TTMathf.Sqrt(i);
					}
				}
				
				// 32768 entries: sqrt of 0..1024 in steps of 1/32.
				sFastSqr32P32 = new float[32*32*32];

				{
					int count = 0;
					for (float i = 0; i < 32*32; i += 0.03125f)
					{
						sFastSqr32P32[count++] = TTMathf.Sqrt(i);
					}
				}
				
				// 4096 entries: sqrt of 0..4 in steps of 1/1024.
				sFastSqr2P1024 = new float[4*1024];
				
				{
					int count = 0;
					for (float i = 0; i < 4; i += 0.0009765625f)
					{
						sFastSqr2P1024[count++] = TTMathf.Sqrt(i);
					}
				}
				sFastSqrReady = true;
			});
		}
		
		/// <summary> FAST SQUARE ROOT </summary>
		/// @param value
		/// @return
		///
		public static float FastSqr(float value)
		{
			return (float)FastSqr_2P1024_32P32_128P4(value);
		}
		
		/// <summary> FAST SQUARE ROOT : 3 bands (to 128) </summary>
		/// <param name="value">
		/// A <see cref="System.Single"/>
		/// </param>
		/// <returns>
		/// A <see cref="System.Single"/>
		/// </returns>
		///
		public static float FastSqr_2P1024_32P32_128P4(float value)
		{
			if (sFastSqrReady && value < 128*128)
			{
				// Index is in 1/1024 units so one value picks the band: e.g. 10 gives 10240, then
				// /32 = 320 in the 1/32 table, which is sqrt(10).
				int index = TTMathf.RoundToInt(value * 1024);
				if (index < 4 * 1024)
				{
					return sFastSqr2P1024[index];
				}
				else if (index < 1024*1024)
				{
					// 1/1024 to 1/32 steps needs a divide by 32; the next band divides by 256 for
					// 1/4 steps.
					index /= 32;
					return sFastSqr32P32[index];
				}
				else
				{
					index /= 256;
					return sFastSqr128P4[index];
				}
			}
			else
			{
				// At or above 16384 the tables end, so the exact root is taken.
				return TTMathf.Sqrt(value);
			}
		}
		
		/// <summary> FAST SQUARE ROOT TO 128 with 6/10 decimal places. </summary>
		/// <param name="value">
		/// A <see cref="System.Single"/>
		/// </param>
		/// <returns>
		/// A <see cref="System.Single"/>
		/// </returns>
		/// @@deprecated
		public static float FastSqr128P4(float value)
		{
			// Values under 1 skip the table, where 0.25 steps would be too coarse.
			if (value >= 1f)
			{
				int index = TTMathf.RoundToInt(value * 4);
				if (index < 128*128*4)
				{
					return sFastSqr128P4[index];
				}
			}
			
			return TTMathf.Sqrt(value);
		}
	
		/// <summary> FAST SQUARE ROOT : with 6/10 decimal places (capped at 128)</summary>
		/// <param name="value">
		/// A <see cref="System.Single"/>
		/// </param>
		/// <returns>
		/// A <see cref="System.Single"/>
		/// </returns>
		public static float FastSqr128P4Capped(float value)
		{
			if (value >= 1f)
			{
				int index = TTMathf.RoundToInt(value * 4);
				if (index < 128*128*4)
				{
					return sFastSqr128P4[index];
				}

				// Inputs at or above 16384 return 128, the square root of that limit.
				return 128;
			}
			
			return TTMathf.Sqrt(value);
		}
		#endregion
		
		#region FAST NORMALISE
		public static Vector2 FastNormalise(Vector2 v)
		{
			float mag = FastSqr(v.x * v.x + v.y * v.y);
			// Near-zero lengths return zero rather than dividing by a tiny magnitude.
			if (mag > 1e-05f)
				return v / mag;
			return Vector2.zero;
		}

		/// <summary> FASTNORMALISE : fast normalisation of a square root with 6/10 decimal places (capped at 128)</summary>
		/// <param name="v">
		/// A <see cref="Vector2"/>
		/// to be normalised
		/// </param>
		/// <param name="magnitudeSq">
		/// A <see cref="System.Single"/>
		/// which is the square-length of the Vector to be normalised
		/// </param>
		/// <returns>
		/// A <see cref="Vector2"/>
		/// </returns>
		/// @@deprecated
		public static Vector2 FastNormalise(Vector2 v, float magnitudeSq)
		{
			// Takes a precomputed squared length so a caller that already has it avoids
			// recomputing it.
			float mag = FastSqr(magnitudeSq);
			if (mag > 1e-05f)
				return v / mag;
			return Vector2.zero;
		}
		#endregion


		/// <summary> SAFE DISPOSE :  Make sure we dispose IDisposable's and set them to null after.</summary>
		/// @param value
		/// @return
		///
		public static void SafeDispose<T>(ref T disposable) where T : IDisposable
		{
			if (disposable != null)
			{
				disposable.Dispose();
				// Resets the caller's variable so a second call does not dispose twice.
				disposable = default(T);
			}
		}
		
		#region hex colour
		/// <summary> HEX STRING TO COLOUR : convert string of FF FF FF to Color</summary>
		/// <param name="hexColor">
		/// A <see cref="System.String"/>
		/// </param>
		/// <param name="color">
		/// A <see cref="Color"/>
		/// </param>
		/// <returns>
		/// A <see cref="System.Boolean"/>
		/// </returns>
		public static bool HexStringToColor(string hexColor, out Vector3 color)
		{
			color = Vector3.zero;
			
			// strip out problem chars
			string newColor = ExtractHexDigits(hexColor);
			
			if (newColor.Length != 6)
			{
				// Error
				return false;
			}
			
			string bytes1 = newColor.Substring(0, 2);
			string bytes2 = newColor.Substring(2, 2);
			string bytes3 = newColor.Substring(4, 2);
			
			try
			{
				// Convert the HEX colors into INT values that can be applied to the Sprite.Color
				int red = int.Parse(bytes1, NumberStyles.HexNumber);
				int green = int.Parse(bytes2, NumberStyles.HexNumber);
				int blue = int.Parse(bytes3,  NumberStyles.HexNumber);
				
				// Divides by 256, so FF gives 255/256, just under 1.
				color = new Vector3(red/256f, green/256f, blue/256f);
			}
			catch
			{
				return false;
			}
			return true;
		}
		
		private static string ExtractHexDigits(string input)
		{
			Regex isHexDigit = new Regex("[abcdefABCDEF\\d]+", RegexOptions.IgnoreCase);
			string newnum = "";
			foreach (char c in input)
			{
				if (isHexDigit.IsMatch(c.ToString()))
				{
					newnum += c.ToString();
				}
			}
			return newnum;
		}
		#endregion

		#region HSL colour conversions
		/// <summary> HSL to RGB conversion</summary>
		/// <param name="h">
		/// A <see cref="System.Single"/>
		/// </param>
		/// <param name="s">
		/// A <see cref="System.Single"/>
		/// </param>
		/// <param name="l">
		/// A <see cref="System.Single"/>
		/// </param>
		/// <returns>
		/// A <see cref="Color"/>
		/// </returns>
		public static Color HSL2RGB(float h, float s, float l)
		{
			float r = l;
			float g = l;
			float b = l;
			
			// v is the largest channel value for the given lightness and saturation.
			float v = (l <= 0.5f) ? (l * (1f + s)) : (l + s - l * s);
			
			if (v > 0)
			{
				float m = l + l - v;
				float sv = (v - m ) / v;
				h = (h == 1f) ? 0f : h * 6.0f;
				// h is expected in 0..1; after scaling, the integer part picks one of six hue
				// sectors and h = 1 wraps to 0, the same hue.
				int sextant = (int)h;
				float fract = h - sextant;
				float vsf = v * sv * fract;
				float mid1 = m + vsf;
				float mid2 = v - vsf;
				
				switch (sextant)
				{
				case 0:
					r = v;
					g = mid1;
					b = m;
					break;
				case 1:
					r = mid2;
					g = v;
					b = m;
					break;
				case 2:
					r = m;
					g = v;
					b = mid1;
					break;
				case 3:
					r = m;
					g = mid2;
					b = v;
					break;
				case 4:
					r = mid1;
					g = m;
					b = v;
					break;
				case 5:
					r = v;
					g = m;
					b = mid2;
					break;
				default:
					break;
				}
			}
			
			return new Color(r, g, b);
		}
		
		/// <summary> RGB to HSL conversion</summary>
		/// <param name="rgb">
		/// A <see cref="Color"/>
		/// </param>
		/// <param name="h">
		/// A <see cref="System.Single"/>
		/// </param>
		/// <param name="s">
		/// A <see cref="System.Single"/>
		/// </param>
		/// <param name="l">
		/// A <see cref="System.Single"/>
		/// </param>
		public static void RGB2HSL(Color rgb, out float h, out float s, out float l)
		{
			float r = rgb.r;
			float g = rgb.g;
			float b = rgb.b;
			
			h = 0;
			s = 0;
			l = 0;
			
			// Max. value of RGB
			float min = TTMathf.Max(r, g);
			min = TTMathf.Max(min, b);
			
			// Min. value of RGB
			float max = TTMathf.Min(r, g);
			max = TTMathf.Min(max, b);
			
			// Luminosity is the average of the max and min rgb color intensities.
			l = (max + min)/2.0f;
			
			// saturation
			float delta = min - max;
			
			// check for colorless
			if (l <= 0.0f)
			{ // Black
				return;
			}
			
			// We know it's not Black
			s = delta;
			
			if (s > 0f)
			{
				// Lightness of 0.5 or less divides by max+min, otherwise by 2-max-min.
				s = s / ((l <= 0.5f) ? (min + max) : (2f - min - max));
			}
			else
			{
				return; // it's white
			}
			
			// chroma
			float rr = (min - r) / delta;
			float gg = (min - g) / delta;
			float bb = (min - b) / delta;
			
			if (r == min)
			{
				h = (g == max) ? (5f + bb) : (1f - gg);
			}
			else if (g == min)
			{
				h = (b == max) ? (1f + rr) : (3f - bb);
			}
			else
			{
				h = (r == max) ? (3f + gg) : (5f - rr);
			}
			
			// h comes out in 0..6 sector units and is scaled to 0..1.
			h = h/6f;
		}

		#endregion

	}
}
