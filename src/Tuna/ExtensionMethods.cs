using System;
using ZalsaLix;

namespace Tuna
{
	/// <summary>
	/// Random-number helpers on System.Random, plus small helpers on float and Vector2. Integer
	/// ranges exclude their upper bound; float ranges run from the first value to the second.
	/// </summary>
	public static class ExtensionMethods
	{
		/// <summary> An int in [0, max). </summary>
		public static int Rand(this Random random, int max)
		{
			return random.Next(max);
		}

		/// <summary> A float in [0, 1). </summary>
		public static float Randf(this Random random)
		{
			return random.NextSingle();
		}

		/// <summary> A float in [0, max); a negative max gives (max, 0]. </summary>
		public static float Randf(this Random random, float max)
		{
			return random.NextSingle() * max;
		}

		/// <summary> An int in [min, max). </summary>
		public static int Range(this Random random, int min, int max)
		{
			return random.Next(min, max);
		}

		/// <summary> A float between min and max. </summary>
		public static float Range(this Random random, float min, float max)
		{
			return min + random.NextSingle() * (max - min);
		}

		/// <summary> A float between range.x and range.y. </summary>
		public static float Range(this Random random, Vector2 range)
		{
			return Range(random, range.x, range.y);
		}

		/// <summary> Any one of the values of enum T. </summary>
		public static T RandomEnum<T>(this Random random) where T : struct, Enum
		{
			T[] values = Enum.GetValues<T>();
			return values[random.Next(values.Length)];
		}

		/// <summary> TTUtils.FastSqr128P4Capped as an extension on float. </summary>
		public static float FastSqr128P4Capped(this float value)
		{
			return TTUtils.FastSqr128P4Capped(value);
		}

		public static bool IsZero(this Vector2 v)
		{
			return v.x == 0f && v.y == 0f;
		}
	}
}
