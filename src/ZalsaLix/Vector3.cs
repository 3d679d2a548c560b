namespace ZalsaLix
{
	/// <summary>
	/// Mutable 3D vector with lower-case fields.
	/// </summary>
	public struct Vector3
	{
		public float x;
		public float y;
		public float z;

		public static readonly Vector3 zero = new Vector3(0.0f, 0.0f, 0.0f);

		public Vector3(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		/// <summary>
		/// Drops z.
		/// </summary>
		public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }
	}
}
