namespace ZalsaLix
{
	/// <summary>
	/// RGBA colour with 0..1 float components held in fields, so they can be assigned, scaled in
	/// place and passed as out arguments.
	/// </summary>
	public struct Color
	{
		public float r;
		public float g;
		public float b;
		public float a;

		public static readonly Color white = new Color(1.0f, 1.0f, 1.0f, 1.0f);
		public static readonly Color black = new Color(0.0f, 0.0f, 0.0f, 1.0f);
		public static readonly Color grey = new Color(0.5f, 0.5f, 0.5f, 1.0f);
		public static readonly Color red = new Color(1.0f, 0.0f, 0.0f, 1.0f);
		public static readonly Color green = new Color(0.0f, 1.0f, 0.0f, 1.0f);
		public static readonly Color blue = new Color(0.0f, 0.0f, 1.0f, 1.0f);
		public static readonly Color yellow = new Color(1.0f, 1.0f, 0.0f, 1.0f);
		public static readonly Color cyan = new Color(0.0f, 1.0f, 1.0f, 1.0f);
		public static readonly Color magenta = new Color(1.0f, 0.0f, 1.0f, 1.0f);
		public static readonly Color clear = new Color(0.0f, 0.0f, 0.0f, 0.0f);

		/// <summary>
		/// Opaque colour.
		/// </summary>
		public Color(float r, float g, float b)
			: this(r, g, b, 1.0f)
		{
		}

		public Color(float r, float g, float b, float a)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}

		/// <summary>
		/// Multiplies r, g and b by a, in place.
		/// </summary>
		public void PreMultiplyAlpha()
		{
			r *= a;
			g *= a;
			b *= a;
		}

		/// <summary>
		/// Limits every component to 0..1, in place.
		/// </summary>
		public void Clamp()
		{
			r = Clamp01(r);
			g = Clamp01(g);
			b = Clamp01(b);
			a = Clamp01(a);
		}

		private static float Clamp01(float v)
		{
			return v < 0.0f ? 0.0f : (v > 1.0f ? 1.0f : v);
		}

		public static Color operator +(Color x, Color y) { return new Color(x.r + y.r, x.g + y.g, x.b + y.b, x.a + y.a); }
		public static Color operator -(Color x, Color y) { return new Color(x.r - y.r, x.g - y.g, x.b - y.b, x.a - y.a); }
		public static Color operator *(Color x, float d) { return new Color(x.r * d, x.g * d, x.b * d, x.a * d); }
		public static bool operator ==(Color x, Color y) { return x.r == y.r && x.g == y.g && x.b == y.b && x.a == y.a; }
		public static bool operator !=(Color x, Color y) { return !(x == y); }

		/// <summary>
		/// Shader uniform forms: (r, g, b, a) and (r, g, b).
		/// </summary>
		public static implicit operator Sce.PlayStation.Core.Vector4(Color c) { return new Sce.PlayStation.Core.Vector4(c.r, c.g, c.b, c.a); }
		public static implicit operator Sce.PlayStation.Core.Vector3(Color c) { return new Sce.PlayStation.Core.Vector3(c.r, c.g, c.b); }

		public override bool Equals(object obj) { return obj is Color && this == (Color)obj; }
		public override int GetHashCode() { return r.GetHashCode() ^ (g.GetHashCode() << 2) ^ (b.GetHashCode() >> 2) ^ (a.GetHashCode() >> 1); }
	}
}
