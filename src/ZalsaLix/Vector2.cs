using System;

namespace ZalsaLix
{
	/// <summary>
	/// Mutable 2D vector with lower-case fields, so components can be assigned, incremented and
	/// passed by ref.
	/// </summary>
	public struct Vector2
	{
		public float x;
		public float y;

		public static readonly Vector2 zero = new Vector2(0.0f, 0.0f);
		public static readonly Vector2 one = new Vector2(1.0f, 1.0f);
		public static readonly Vector2 up = new Vector2(0.0f, 1.0f);

		public Vector2(float x, float y)
		{
			this.x = x;
			this.y = y;
		}

		public float sqrMagnitude { get { return x * x + y * y; } }
		public float magnitude { get { return (float)Math.Sqrt(x * x + y * y); } }

		/// <summary>
		/// Unit length copy; zero when the length is below 1e-5.
		/// </summary>
		public Vector2 normalized
		{
			get
			{
				Vector2 v = this;
				v.Normalize();
				return v;
			}
		}

		/// <summary>
		/// Scales this vector to unit length in place, or sets it to zero when the length is below 1e-5.
		/// </summary>
		public void Normalize()
		{
			float length = magnitude;
			if (length > 1e-5f)
			{
				x /= length;
				y /= length;
			}
			else
			{
				this = zero;
			}
		}

		public static float Dot(Vector2 a, Vector2 b)
		{
			return a.x * b.x + a.y * b.y;
		}

		public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }
		public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.x - b.x, a.y - b.y); }
		public static Vector2 operator -(Vector2 a) { return new Vector2(-a.x, -a.y); }
		public static Vector2 operator *(Vector2 a, float d) { return new Vector2(a.x * d, a.y * d); }
		public static Vector2 operator *(float d, Vector2 a) { return new Vector2(a.x * d, a.y * d); }
		public static Vector2 operator /(Vector2 a, float d) { return new Vector2(a.x / d, a.y / d); }
		public static bool operator ==(Vector2 a, Vector2 b) { return a.x == b.x && a.y == b.y; }
		public static bool operator !=(Vector2 a, Vector2 b) { return !(a == b); }

		public static explicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0.0f); }
		public static implicit operator Sce.PlayStation.Core.Vector2(Vector2 v) { return new Sce.PlayStation.Core.Vector2(v.x, v.y); }

		public override bool Equals(object obj) { return obj is Vector2 && this == (Vector2)obj; }
		public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() << 2); }
	}
}
