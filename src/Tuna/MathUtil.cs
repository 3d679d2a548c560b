namespace Tuna
{
	/// <summary> Angle constants under the names Grass uses; the values are TTMathf's. </summary>
	public static class MathUtil
	{
		public const float cTwoPi = TTMathf.Pi2;
	}
}
