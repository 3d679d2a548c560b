/*
 * Builds an RGBA byte buffer holding a radial alpha falloff, either a filled disc (Field) or a
 * ring with soft halos on both sides (Ring). Callers first set the size with SetSize and the shape
 * properties in 0-1 texture units. They then call ConvertCoordinates to scale those values to
 * texels, because Generate works only in texels. Reset restores a centred, zeroed shape with
 * StartAlpha 1. Generate writes only texels inside the shape's bounding square; the rest of the
 * buffer stays zero.
 */
using Tuna;

public class TextureGenerator
{
	private int mTextureWidth;
	private int mTextureHeight;

	public enum GeneratorType
	{
		Field,
		Ring
	};

	public GeneratorType Generator
	{
		get;
		set;
	}

	public ZalsaLix.Vector2 Center
	{
		get;
		set;
	}

	public float Radius
	{
		get;
		set;
	}

	public float InnerRadius
	{
		get;
		set;
	}

	public float OuterRadius
	{
		get;
		set;
	}

	public float HaloRadius
	{
		get;
		set;
	}

	public float SineStrength
	{
		get;
		set;
	}

	public float InvStrength
	{
		get;
		set;
	}

	public float InvSquareStrength
	{
		get;
		set;
	}

	public float LinearStrength
	{
		get;
		set;
	}

	public bool SineAlphaMultiplier
	{
		get;
		set;
	}

	public float StartAlpha
	{
		get;
		set;
	}

	public void Reset()
	{
		Center = new ZalsaLix.Vector2(0.5f, 0.5f);
		Radius = 0;
		InnerRadius = 0;
		OuterRadius = 0;
		HaloRadius = 0;
		SineStrength = 0;
		InvStrength = 0;
		InvSquareStrength = 0;
        LinearStrength = 0;
        SineAlphaMultiplier = false;
		StartAlpha = 1;
	}

	public void ConvertCoordinates()
	{
		// Radii scale by width only, so on a non-square texture the shape stays circular in
		// texels. Each call multiplies again, so call it once per set of values.
		Center = new ZalsaLix.Vector2(Center.x * mTextureWidth, Center.y * mTextureHeight);
		Radius *= mTextureWidth;
		InnerRadius *= mTextureWidth;
		OuterRadius *= mTextureWidth;
		HaloRadius *= mTextureWidth;
	}

	public void SetSize(int width, int height)
	{
		mTextureWidth = width;
		mTextureHeight = height;
	}

	public byte[] Generate(bool premultipliedAlpha)
	{
		int texelCount = mTextureWidth * mTextureHeight;
		byte[] buffer = new byte[texelCount * 4];

		// Variables used in the loop
		float minX, maxX, minY, maxY, radius, range, nr, al, temp, angle;
		int bufferIndex, scanline;
		ZalsaLix.Vector2 pos, delta;
		byte c;

		// Field extends out to Radius, while Ring extends to OuterRadius plus its outer halo. This
		// value sets the bounding square scanned below.
		float usedRadius = 0;

		switch (Generator)
		{
			case GeneratorType.Field:
				usedRadius = Radius;
				break;

			case GeneratorType.Ring:
				usedRadius = OuterRadius + HaloRadius;
				break;
		}

		minX = Center.x - usedRadius;
		maxX = Center.x + usedRadius;
		minY = Center.y - usedRadius;
		maxY = Center.y + usedRadius;

		// Byte offset of the first texel in the clamped bounding square, at 4 bytes per texel.
		// With width 64, minX 10 and minY 20 it is 10*4 + 20*64*4 = 5160. Each row that lies
		// inside the texture advances it by one row of bytes.
		bufferIndex = (int)TTMathf.Clamp(minX, 0, mTextureWidth) * 4 + (int)TTMathf.Clamp(minY, 0, mTextureHeight) * mTextureWidth * 4;

		pos = ZalsaLix.Vector2.zero;

		for (pos.y = minY; pos.y < maxY; pos.y += 1)
		{
			if (pos.y >= 0 && pos.y < mTextureHeight)
			{
				scanline = bufferIndex;
				bufferIndex += mTextureWidth * 4;

				for (pos.x = minX; pos.x < maxX; pos.x += 1)
				{
					if (pos.x >= 0 && pos.x < mTextureWidth)
					{
						al = 0;

						delta = Center - pos;
						radius = delta.magnitude;

						switch (Generator)
						{
							case GeneratorType.Field:

								// Inside InnerRadius the alpha is StartAlpha. Between InnerRadius
								// and Radius, nr runs from 0 to 1 across the band and four
								// weighted terms add up. Outside Radius the alpha stays 0.
								if (radius < Radius)
								{
									if (radius > InnerRadius)
									{
										range = Radius - InnerRadius;
										radius -= InnerRadius;
										nr = radius / range;

										// Fake inverse function
										temp = TTMathf.Clamp01(1 / (nr * 128));
										temp *= InvStrength;
										al += temp;

										// Fake inverse square function
										temp = TTMathf.Clamp01(1 / (nr * 128 * nr * 128));
										temp *= InvSquareStrength;
										al += temp;

										// Linear function
										temp = 1 - nr;
										temp *= LinearStrength;
										al += temp;

										// Sine function
										angle = nr * 3.1415927f;
										al += (TTMathf.Cos(angle) + 1) / 2 * SineStrength;
										if (SineAlphaMultiplier)
											al *= (TTMathf.Cos(angle) + 1) / 2;
									}
									else
										al = StartAlpha;
								}

								break;

							case GeneratorType.Ring:
								if (radius > (InnerRadius - HaloRadius) &&
									radius < (OuterRadius + HaloRadius))
								{
									// Both halos are HaloRadius wide, and nr is the distance
									// beyond the nearer ring edge divided by that width. The band
									// between InnerRadius and OuterRadius gets StartAlpha.
									range = HaloRadius;

									if (radius < InnerRadius)
									{
										radius = InnerRadius - radius;
										nr = radius / range;

										// Fake inverse function
										temp = TTMathf.Clamp01(1 / (nr * 128));
										temp *= InvStrength;
										al += temp;

										// Fake inverse square function
										temp = TTMathf.Clamp01(1 / (nr * nr * 128 * 128));
										temp *= InvSquareStrength;
										al += temp;

										// Linear function
										temp = 1 - nr;
										temp *= LinearStrength;
										al += temp;

										// Sine function
										angle = nr * 3.1415927f;
										al += (TTMathf.Cos(angle) + 1) / 2 * SineStrength;
										if (SineAlphaMultiplier)
											al *= (TTMathf.Cos(angle) + 1) / 2;
									}
									else if (radius > OuterRadius)
									{
										radius -= OuterRadius;
										nr = radius / range;

										// Fake inverse function
										temp = TTMathf.Clamp01(1 / (nr * 128));
										temp *= InvStrength;
										al += temp;

										// Fake inverse square function
										temp = TTMathf.Clamp01(1 / (nr * nr * 128 * 128));
										temp *= InvSquareStrength;
										al += temp;

										// Linear function
										temp = 1 - nr;
										temp *= LinearStrength;
										al += temp;

										// Sine function
										angle = nr * 3.1415927f;
										al += (TTMathf.Cos(angle) + 1) / 2 * SineStrength;
										if (SineAlphaMultiplier)
											al *= (TTMathf.Cos(angle) + 1) / 2;
									}
									else
										al = StartAlpha;
								}

								break;
						}

						// Alpha is clamped to 0-1 and scaled to 0-255. Without premultiplied alpha
						// the colour bytes are white. With it they equal the alpha, so al 0.5
						// gives 127 in all four bytes.
						c = 255;
						al = TTMathf.Clamp01(al) * 255;

						if (premultipliedAlpha)
						{
							c = (byte)al;
						}


						buffer[scanline++] = c;
						buffer[scanline++] = c;
						buffer[scanline++] = c;
						buffer[scanline++] = (byte)al;
					}
				}
			}
		}

		return buffer;
	}
}
