using System;

namespace Tuna
{
	/// <summary>
	/// Float maths in the style of Unity's Mathf. Angles are radians; the constants are spelt
	/// several ways because different parts of the game were written against different names.
	/// </summary>
	public static class TTMathf
	{
		public const float Pi = 3.14159265358979f;
		public const float PI = Pi;
		public const float kPI = Pi;
		public const float cPI = Pi;

		/// <summary> A full turn, 2 pi. </summary>
		public const float Pi2 = Pi * 2f;
		public const float k2PI = Pi2;
		public const float TWO_PI = Pi2;
		public const float cTau = Pi2;

		public const float HalfPi = Pi * 0.5f;
		public const float PI_OVER_4 = Pi * 0.25f;

		public const float Deg2Rad = Pi / 180f;
		public const float kDegToRad = Deg2Rad;

		public static float Sin(float f) { return (float)Math.Sin(f); }
		public static float Cos(float f) { return (float)Math.Cos(f); }
		public static float Acos(float f) { return (float)Math.Acos(f); }
		public static float Atan2(float y, float x) { return (float)Math.Atan2(y, x); }
		public static float Sqrt(float f) { return (float)Math.Sqrt(f); }
		public static float Pow(float f, float p) { return (float)Math.Pow(f, p); }
		public static float Log(float f) { return (float)Math.Log(f); }
		public static float Abs(float f) { return Math.Abs(f); }
		public static float Floor(float f) { return (float)Math.Floor(f); }
		public static float Ceil(float f) { return (float)Math.Ceiling(f); }
		public static int RoundToInt(float f) { return (int)Math.Round(f); }

		public static float Min(float a, float b) { return a < b ? a : b; }
		public static int Min(int a, int b) { return a < b ? a : b; }
		public static float Max(float a, float b) { return a > b ? a : b; }
		public static int Max(int a, int b) { return a > b ? a : b; }

		public static float Clamp(float value, float min, float max)
		{
			return value < min ? min : (value > max ? max : value);
		}

		public static int Clamp(int value, int min, int max)
		{
			return value < min ? min : (value > max ? max : value);
		}

		public static float Clamp01(float value)
		{
			return Clamp(value, 0f, 1f);
		}

		/// <summary> Interpolates from a to b, with t clamped to 0..1. </summary>
		public static float Lerp(float a, float b, float t)
		{
			return a + (b - a) * Clamp01(t);
		}

		/// <summary> True when a and b differ by no more than float rounding would. </summary>
		public static bool Approximately(float a, float b)
		{
			return Abs(b - a) < Max(1e-06f * Max(Abs(a), Abs(b)), float.Epsilon * 8f);
		}

		/// <summary> The smallest power of two at or above value (1 for 0 and below). </summary>
		public static int NextPowerOfTwo(int value)
		{
			int result = 1;
			while (result < value)
				result <<= 1;
			return result;
		}

		/// <summary>
		/// Signed smallest turn from b to a, wrapped to -Pi..Pi: positive when a lies clockwise of b.
		/// </summary>
		public static float AngularDifference(float a, float b)
		{
			float difference = (a - b) % Pi2;
			if (difference > Pi)
				difference -= Pi2;
			else if (difference < -Pi)
				difference += Pi2;
			return difference;
		}

		/// <summary>
		/// Critically damped spring towards target, reaching it in about smoothTime seconds and
		/// moving no faster than maxSpeed. velocity carries the spring state between calls; deltaTime
		/// defaults to the fixed game step.
		/// </summary>
		public static float SmoothDamp(float current, float target, ref float velocity, float smoothTime,
			float maxSpeed = float.PositiveInfinity, float deltaTime = App.FixedDeltaTime)
		{
			smoothTime = Max(0.0001f, smoothTime);
			float omega = 2f / smoothTime;
			float x = omega * deltaTime;
			float exp = 1f / (1f + x + 0.48f * x * x + 0.235f * x * x * x);

			float maxChange = maxSpeed * smoothTime;
			float change = Clamp(current - target, -maxChange, maxChange);
			float goal = target;
			target = current - change;

			float temp = (velocity + omega * change) * deltaTime;
			velocity = (velocity - omega * temp) * exp;
			float result = target + (change + temp) * exp;

			// Never overshoot the goal.
			if ((goal - current > 0f) == (result > goal))
			{
				result = goal;
				velocity = 0f;
			}
			return result;
		}

		/// <summary>
		/// SmoothDamp for an angle in radians: heads for target the short way round. The result is
		/// not wrapped, so it may leave -Pi..Pi.
		/// </summary>
		public static float SmoothDampAngleRadians(float current, float target, ref float velocity, float smoothTime,
			float maxSpeed = float.PositiveInfinity, float deltaTime = App.FixedDeltaTime)
		{
			target = current + AngularDifference(target, current);
			return SmoothDamp(current, target, ref velocity, smoothTime, maxSpeed, deltaTime);
		}
	}
}
