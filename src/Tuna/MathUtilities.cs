namespace Tuna
{
	/// <summary> Conversion factors under the names the sprite loader uses; the values are TTMathf's. </summary>
	public static class MathUtilities
	{
		/// <summary> Multiply degrees by this to get radians. </summary>
		public static readonly float sDegsToRads = TTMathf.Deg2Rad;
	}
}
