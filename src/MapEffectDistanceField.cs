/*
 * Draws the level background by sampling a 512×512 packed distance-field texture through one of
 * four shader variants chosen by mode, blending background and foreground across a border band,
 * with an optional debug overlay pass. ReadParams loads tuning values from script settings.
 * Generate rebuilds the packed texture on thread-pool workers plus the calling thread, then
 * reloads the background, foreground and colony textures. FixedUpdate advances the random
 * foreground displacement and the heartbeat bias, which Render uploads as uniforms. Initialise
 * must run first, and Generate reads fields that ReadParams sets.
 */
using System;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Tuna;
using ZalsaLix;
using System.Threading;
using Vector2 = ZalsaLix.Vector2;
using Vector3 = ZalsaLix.Vector3;

/// <summary>
/// Runs the main distance field shader script.
/// </summary>
public class MapEffectDistanceField : MapEffect
{
	/// <summary>
	/// Side of the packed texture. GenerateFieldData also uses it as the row width of the core
	/// distance field and of the colony mask.
	/// </summary>
	private const int TextureSize = 512;
	private const float BlurBorder = 0.5f;
	/// <summary>
	/// Field value treated as the zero line: GenerateFieldData subtracts it before doubling. It is
	/// also passed to CreateBorder.
	/// </summary>
	private const int BorderScale = 128;
	private string settingDefaultsName = "MapEffect.DistanceField";

	// Params from config
	private Color mBgColour;
	private Color mFgColour;
	private Color mDfColour;
	private Color mBorderColour;
	private Vector2 mBgOffset;
	private Sce.PlayStation.Core.Vector2 mFgOffset;
	private bool mTintTextures;
	private float mFgDisplacementTime;
	private float mFgDisplacementTimer;
	private Vector2 mFgDisplacement;
	private uint mDfBias;
	private float mDfAnimatedBias;
	private float mDfAnimatedBiasValue;
	private bool mDfInvert;
	private float mBorderThickness = 0.03f;
	private float mBorderSoftness = 0.05f;
	private float mColonyThickness = 0.1f;
	private float mBgRepeat = 4;
	private float mFgRepeat = 1;
	private float ParallaxSpeed = 0.5f;
	private float mHeartbeatTimer;
	private float mHeartbeatTime = 3.0f;
	private float mHeartbeatFadeUp = 0.1f;
	private float mHeartbeatFadeUpAcc = 10.0f;
	private float mHeartbeatFadeDown = 0.05f;
	private float mHeartbeatAngularVelocity;
	private string mFgTextureName;
	private string mBgTextureName;

	/// <summary>
	/// Ordinals must match the first four Programs entries because Render picks programs[Mode].
	/// </summary>
	enum Modes
	{
		Border,
		NoBorder,
		AnimatedBorder,
		AnimatedNoBorder,
	}
	Modes currentMode;

	public override string SettingName { get { return settingDefaultsName; } }
	public override int Mode { get { return (int)currentMode; } }
	public override Texture2D TextureColonyColour { get { return textureColonyColour; } }
	public override string[] GetModes() { return Enum.GetNames(typeof(Modes)); }

	enum Programs
	{
		DistanceField,
		DistanceFieldNoBorder,
		DistanceFieldAnimated,
		DistanceFieldAnimatedNoBorder,
		DistanceFieldDebug,
	}
	ShaderProgram[] programs = new ShaderProgram[Enum.GetValues(typeof(Programs)).Length];

	Texture2D textureBuffer;
	Texture2D textureBackground;
	Texture2D textureForeground;
	Texture2D textureColonyIndex;
	Texture2D textureColonyColour;
	float[] quadVertices = new float[12];
	float[] quadUVs = new float[8];
	VertexBuffer quadVertexBuffer;

	public override void Initialise()
	{
		int i = 0;
		programs[i] = new ShaderProgram("/Application/Shaders/BG" + Enum.GetName(typeof(Programs), (Programs)i) + ".cgx");
		programs[i].SetUniformBinding(0, "WorldViewProj");
		programs[i].SetUniformBinding(1, "bgParallax");
		programs[i].SetUniformBinding(2, "bgRepeat");
		programs[i].SetUniformBinding(3, "fgRepeat");
		programs[i].SetUniformBinding(4, "borderColour");
		programs[i].SetUniformBinding(5, "borderSoftness");
		programs[i].SetUniformBinding(6, "bgBorderEnd");
		programs[i].SetUniformBinding(7, "bgBorderStart");
		programs[i].SetUniformBinding(8, "fgBorderEnd");
		programs[i].SetUniformBinding(9, "fgBorderStart");
		programs[i].SetUniformBinding(10, "colonyRange");
		programs[i].SetUniformBinding(11, "fgDisplacement");
		programs[i].SetUniformBinding(12, "fgColour");
		programs[i].SetUniformBinding(13, "dfColour");
		programs[i].SetAttributeBinding(0, "a_Position");
		programs[i].SetAttributeBinding(1, "a_TexCoord");

		// The NoBorder variant leaves slots 4, 6 and 8 unbound, matching Render, which only sets
		// those in Border and AnimatedBorder modes.
		i = 1;
		programs[i] = new ShaderProgram("/Application/Shaders/BG" + Enum.GetName(typeof(Programs), (Programs)i) + ".cgx");
		programs[i].SetUniformBinding(0, "WorldViewProj");
		programs[i].SetUniformBinding(1, "bgParallax");
		programs[i].SetUniformBinding(2, "bgRepeat");
		programs[i].SetUniformBinding(3, "fgRepeat");
		programs[i].SetUniformBinding(5, "borderSoftness");
		programs[i].SetUniformBinding(7, "bgBorderStart");
		programs[i].SetUniformBinding(9, "fgBorderStart");
		programs[i].SetUniformBinding(10, "colonyRange");
		programs[i].SetUniformBinding(11, "fgDisplacement");
		programs[i].SetUniformBinding(12, "fgColour");
		programs[i].SetUniformBinding(13, "dfColour");
		programs[i].SetAttributeBinding(0, "a_Position");
		programs[i].SetAttributeBinding(1, "a_TexCoord");

		i = 2;
		programs[i] = new ShaderProgram("/Application/Shaders/BG" + Enum.GetName(typeof(Programs), (Programs)i) + ".cgx");
		programs[i].SetUniformBinding(0, "WorldViewProj");
		programs[i].SetUniformBinding(1, "bgParallax");
		programs[i].SetUniformBinding(2, "bgRepeat");
		programs[i].SetUniformBinding(3, "fgRepeat");
		programs[i].SetUniformBinding(4, "borderColour");
		programs[i].SetUniformBinding(5, "borderSoftness");
		programs[i].SetUniformBinding(6, "bgBorderEnd");
		programs[i].SetUniformBinding(7, "bgBorderStart");
		programs[i].SetUniformBinding(8, "fgBorderEnd");
		programs[i].SetUniformBinding(9, "fgBorderStart");
		programs[i].SetUniformBinding(10, "colonyRange");
		programs[i].SetUniformBinding(11, "fgDisplacement");
		programs[i].SetUniformBinding(12, "fgColour");
		programs[i].SetUniformBinding(13, "dfColour");
		// Only the animated variants bind slot 14, which Render fills from the heartbeat bias.
		programs[i].SetUniformBinding(14, "dfAnimatedBias");
		programs[i].SetAttributeBinding(0, "a_Position");
		programs[i].SetAttributeBinding(1, "a_TexCoord");

		i = 3;
		programs[i] = new ShaderProgram("/Application/Shaders/BG" + Enum.GetName(typeof(Programs), (Programs)i) + ".cgx");
		programs[i].SetUniformBinding(0, "WorldViewProj");
		programs[i].SetUniformBinding(1, "bgParallax");
		programs[i].SetUniformBinding(2, "bgRepeat");
		programs[i].SetUniformBinding(3, "fgRepeat");
		programs[i].SetUniformBinding(5, "borderSoftness");
		programs[i].SetUniformBinding(7, "bgBorderStart");
		programs[i].SetUniformBinding(9, "fgBorderStart");
		programs[i].SetUniformBinding(10, "colonyRange");
		programs[i].SetUniformBinding(11, "fgDisplacement");
		programs[i].SetUniformBinding(12, "fgColour");
		programs[i].SetUniformBinding(13, "dfColour");
		programs[i].SetUniformBinding(14, "dfAnimatedBias");
		programs[i].SetAttributeBinding(0, "a_Position");
		programs[i].SetAttributeBinding(1, "a_TexCoord");

		i = 4;
		// debug program
		programs[i] = new ShaderProgram("/Application/Shaders/BG" + Enum.GetName(typeof(Programs), (Programs)i) + ".cgx");
		// Only the matrix and mode slots are bound. Render draws this with the vertex buffer and
		// textures left bound from the main pass.
		programs[i].SetUniformBinding(0, "WorldViewProj");
		programs[i].SetUniformBinding(1, "Mode");

		int v = 0;
		// The quad starts one texture width before the map, and its UVs start at -1, so it covers
		// area outside the field. ClampToEdge below stretches the edge texels over that area.
		PolyUtils.AddTexturedQuad(quadVertices, quadUVs, ref v, new Vector3(-TextureSize, -TextureSize, 0.0f), new Vector3(TextureSize * 3, TextureSize * 3, 0.0f), Vector2.one * -1.0f, Vector2.one * 3.0f);

		quadVertexBuffer = new VertexBuffer(4,
			Sce.PlayStation.Core.Graphics.VertexFormat.Float3,
			Sce.PlayStation.Core.Graphics.VertexFormat.Float2);
		quadVertexBuffer.SetVertices(0, quadVertices);
		quadVertexBuffer.SetVertices(1, quadUVs);

		textureBuffer = new Texture2D(TextureSize, TextureSize, false, PixelFormat.Rgba);
		textureBuffer.SetWrap(TextureWrapMode.ClampToEdge);
		textureBuffer.SetFilter(TextureFilterMode.Linear);
	}

	public override void ReadParams(bool liveUpdate = false)
	{
		var dfSetting = TTScript.Get(settingDefaultsName);

		mFgColour = dfSetting.Get("FgColour").Color3;
		mDfColour = dfSetting.Get("DfColour").Color3;
		mBorderColour = dfSetting.Get("BorderColour").Color3;
		mBorderThickness = dfSetting.Get("BorderThickness").Real;
		mBorderSoftness = dfSetting.Get("BorderSoftness").Real;
		mColonyThickness = dfSetting.Get("ColonyThickness").Real;
		mBgRepeat = dfSetting.Get("BgRepeat").Real;
		mFgRepeat = dfSetting.Get("FgRepeat").Real;
		mBgOffset = dfSetting.Get("BgOffset").Vector2;
		mFgOffset = dfSetting.Get("FgOffset").Vector2;
		ParallaxSpeed = dfSetting.Get("ParallaxSpeed").Real;
		mFgDisplacementTime = dfSetting.Get("FgDisplacementTime").Real;
		// A time of exactly 0 disables the random foreground jitter. Any other value, negative
		// included, is raised to at least 1/60 s, so FixedUpdate's catch-up loop always ends.
		if (mFgDisplacementTime == 0)
			mFgDisplacement = Vector2.zero;
		else
			mFgDisplacementTime = TTMathf.Max(1.0f / 60.0f, mFgDisplacementTime);
		mFgDisplacementTimer = 0.0f;
		// Divided by 255, so a setting of 51 becomes 0.2. FixedUpdate eases mDfAnimatedBiasValue
		// toward this value.
		mDfAnimatedBias = dfSetting.Get("DfAnimatedBias").Real / 255.0f;
		mHeartbeatTime = dfSetting.Get("HeartbeatTime").Real;
		mHeartbeatFadeUp = dfSetting.Get("HeartbeatFadeUp").Real;
		mHeartbeatFadeUpAcc = dfSetting.Get("HeartbeatFadeUpAcc").Real;
		mHeartbeatFadeDown = dfSetting.Get("HeartbeatFadeDown").Real;
		mHeartbeatTimer = 0.0f;
		mHeartbeatAngularVelocity = 0.0f;

		if (liveUpdate)
		{
			// Some values require the map to be rebuilt
			dfSetting.Get("Mode").SetData(Enum.GetName(typeof(Modes), currentMode));
			// These six values change the generated texture. They are compared with the stored
			// copies, and Generate runs only when at least one differs.
			Color bgColour = dfSetting.Get("BgColour").Color3;
			bool bTintTextures = dfSetting.Get("TextureTint").Boolean;
			string fgTex = dfSetting.Get("ForegroundTexture").String;
			string bgTex = dfSetting.Get("BackgroundTexture").String;
			uint dfBias = (uint)dfSetting.Get("DfBias").Integer;
			bool dfInvert = dfSetting.Get("DfInvert").Boolean;

			if (mTintTextures != bTintTextures ||
				mFgTextureName != fgTex ||
				mBgTextureName != bgTex ||
				mBgColour != bgColour ||
				dfBias != mDfBias ||
				dfInvert != mDfInvert)
			{
				mBgColour = bgColour;
				mTintTextures = bTintTextures;
				mFgTextureName = fgTex;
				mBgTextureName = bgTex;
				mDfBias = dfBias;
				mDfInvert = dfInvert;
				Generate();
			}
		}
		else
		{
			// Enum.Parse throws if the string is not a Modes name. This path does not call
			// Generate, so the texture stays stale until Generate or SetMode runs.
			currentMode = (Modes)Enum.Parse(typeof(Modes), dfSetting.Get("mode").String);
			mBgColour = dfSetting.Get("BgColour").Color3;
			mTintTextures = dfSetting.Get("TextureTint").Boolean;
			mFgTextureName = dfSetting.Get("ForegroundTexture").String;
			mBgTextureName = dfSetting.Get("BackgroundTexture").String;
			mDfBias = (uint)dfSetting.Get("DfBias").Integer;
			mDfInvert = dfSetting.Get("DfInvert").Boolean;
		}
	}

	public override void Dispose()
	{
		TTUtils.SafeDispose(ref quadVertexBuffer);
		TTUtils.SafeDispose(ref textureBuffer);
		TTUtils.SafeDispose(ref textureBackground);
		TTUtils.SafeDispose(ref textureForeground);
		TTUtils.SafeDispose(ref textureColonyIndex);
		TTUtils.SafeDispose(ref textureColonyColour);
		for (int i = 0; i < programs.Length; i++)
			TTUtils.SafeDispose(ref programs[i]);
	}

	public override void FixedUpdate(float time)
	{
		if (mFgDisplacementTime > 0)
		{
			// Whole periods are added until the timer is non-negative, so a long frame still
			// leaves a valid countdown. For example, with a period of 0.5, a timer of -1.2 becomes
			// 0.3 after three additions. One new random displacement is picked per wrap.
			mFgDisplacementTimer -= time;
			if (mFgDisplacementTimer < 0)
			{
				do
				{
					mFgDisplacementTimer += mFgDisplacementTime;
				} while (mFgDisplacementTimer < 0);
				mFgDisplacement.x = App.sRandom.Randf();
				mFgDisplacement.y = App.sRandom.Randf();
			}
		}

		// Heartbeat
		if (currentMode == Modes.AnimatedBorder || currentMode == Modes.AnimatedNoBorder)
		{
			mHeartbeatTimer += time;
			if (mHeartbeatTimer >= mHeartbeatTime)
			{
				mHeartbeatTimer -= mHeartbeatTime;
				mHeartbeatAngularVelocity = 0.0f;
			}

			// The angle grows by time times the acceleration and is capped at PI, so its sine
			// rises from 0 to 1 and back to near 0 once per beat. With acceleration 10 and 1/60 s
			// steps, it reaches PI after about 19 updates, and from then on the rise term stays
			// near zero until the next beat resets the angle.
			mHeartbeatAngularVelocity = TTMathf.Min(mHeartbeatAngularVelocity + time * mHeartbeatFadeUpAcc, TTMathf.PI);

			// Run the calculation twice as we want to move at half the speed
			int i = 2;
			while (i-- != 0)
			{
				// Each pass moves the value toward the target bias by sin(angle) times the fade-up
				// fraction, then pulls it toward 0 by the fade-down fraction.
				mDfAnimatedBiasValue += (mDfAnimatedBias - mDfAnimatedBiasValue) * TTMathf.Sin(mHeartbeatAngularVelocity) * mHeartbeatFadeUp;
				mDfAnimatedBiasValue += (0 - mDfAnimatedBiasValue) * mHeartbeatFadeDown;
			}
		}
	}

	public override void Render()
	{
		var gc = App.sGraphics;

		var program = programs[Mode];
		gc.SetShaderProgram(program);
		gc.SetTexture(0, textureBuffer);
		gc.SetTexture(1, textureBackground);
		gc.SetTexture(2, textureForeground);
		gc.SetTexture(3, textureColonyIndex);
		gc.SetTexture(4, textureColonyColour);

		gc.SetVertexBuffer(0, quadVertexBuffer);

		program.SetUniformValue(0, ref App.sGame.mCamera.mProjectionMatrix);
		// Camera position in texture widths, scaled by the negative parallax speed: at x = 256 and
		// speed 0.5 the offset is -0.25 before mBgOffset is added.
		Sce.PlayStation.Core.Vector2 bgParallax = (App.sGame.mCamera.mPosition / TextureSize) * -ParallaxSpeed;
		bgParallax += mBgOffset;
		program.SetUniformValue(1, ref bgParallax);
		program.SetUniformValue(2, mBgRepeat);
		program.SetUniformValue(3, mFgRepeat);
		// Stays 0 in NoBorder modes, collapsing the border band onto the 0.5 line.
		float borderThickness = 0;
		if (currentMode == Modes.Border || currentMode == Modes.AnimatedBorder)
		{
			Sce.PlayStation.Core.Vector4 borderColour = mBorderColour;
			program.SetUniformValue(4, ref borderColour);
			borderThickness = mBorderThickness;
		}
		program.SetUniformValue(5, mBorderSoftness);
		// Band limits around 0.5: thickness 0.03 and softness 0.05 give bgBorderStart 0.42,
		// borderStart 0.47, borderEnd 0.53 and fgBorderEnd 0.58.
		float borderStart = 0.5f - borderThickness;
		float bgBorderStart = borderStart - mBorderSoftness;
		float borderEnd = 0.5f + borderThickness;
		float fgBorderEnd = borderEnd + mBorderSoftness;
		if (currentMode == Modes.Border || currentMode == Modes.AnimatedBorder)
			program.SetUniformValue(6, borderStart);
		program.SetUniformValue(7, bgBorderStart);
		if (currentMode == Modes.Border || currentMode == Modes.AnimatedBorder)
			program.SetUniformValue(8, borderEnd);
		program.SetUniformValue(9, fgBorderEnd);
		// Uses mBorderThickness in every mode, e.g. 0.5 - 0.1 - 0.03 = 0.37.
		float colonyRange = 0.5f - mColonyThickness - mBorderThickness;
		program.SetUniformValue(10, colonyRange);
		Sce.PlayStation.Core.Vector2 fgDisplacement = mFgDisplacement + mFgOffset;
		program.SetUniformValue(11, ref fgDisplacement);

		Sce.PlayStation.Core.Vector3 fgColour = mFgColour;
		program.SetUniformValue(12, ref fgColour);

		Sce.PlayStation.Core.Vector3 dfColour = mDfColour;
		program.SetUniformValue(13, ref dfColour);

		if (currentMode == Modes.AnimatedBorder || currentMode == Modes.AnimatedNoBorder)
			program.SetUniformValue(14, mDfAnimatedBiasValue);

		gc.DrawArrays(DrawMode.TriangleStrip, 0, 4);

		// Debug view
		if (App.sMapEffectManager.mDebugOverlayDistanceField)
		{
			// Blending is enabled only for the overlay and turned off afterwards, so the next draw
			// starts without it.
			gc.Enable(EnableMode.Blend);

			program = programs[(int)Programs.DistanceFieldDebug];
			gc.SetShaderProgram(program);

			program.SetUniformValue(0, ref App.sGame.mCamera.mProjectionMatrix);
			int debugMode = 3;
			program.SetUniformValue(1, debugMode);
			gc.DrawArrays(DrawMode.TriangleStrip, 0, 4);

			gc.Disable(EnableMode.Blend);
		}
	}

	public override void SetMode(int mode)
	{
		currentMode = (Modes)mode;
		Generate();
	}

	public override void Generate()
	{
		// CreateBorder fills texture1Buffer before the workers start. GenerateFieldData reads each
		// existing value back into the packed pixel, so this order is required.
		uint[] texture1Buffer = new uint[TextureSize * TextureSize];
		uint[] tempBorderBuffer = new uint[TextureSize * TextureSize];

		MapEffectManager.CreateBorder(texture1Buffer, tempBorderBuffer, TextureSize, BorderScale);

		long threadCount = 0;

		int texStart;
		int textureSize = TextureSize;
		int numRows = textureSize;
		// Rows are split into App.sMaxThreads batches. sMaxThreads - 1 queued items take batchStep
		// rows each, and the caller takes the rest. For example, 3 threads give rows 0-169 and
		// 170-339 to workers and 340-511 to the caller. With 1 thread the loop is skipped and the
		// caller does every row.
		int batchStep = numRows / App.sMaxThreads;
		var colonyMask = Colony.GenerateColonyMask();
		for (texStart = 0; texStart < App.sMaxThreads - 1; )
		{
			// The counter is incremented before queuing, so the wait below cannot see zero before
			// a worker has run.
			Interlocked.Increment(ref threadCount);

			// Copied into a per-iteration local so each closure keeps its own start row.
			int textStart1 = texStart++ * batchStep;
			ThreadPool.QueueUserWorkItem((stateInfo) =>
			{
				GenerateFieldData(texture1Buffer, textStart1, batchStep, TextureSize, colonyMask);

				Interlocked.Decrement(ref threadCount);
			});
		}
		GenerateFieldData(texture1Buffer, texStart * batchStep, numRows - texStart * batchStep, TextureSize, colonyMask);

		// Spins until every worker has decremented the counter. Batches write disjoint rows and
		// only read the shared colony mask.
		while (Interlocked.Read(ref threadCount) > 0) { }

		TTDebug.Profile("Create Map Shader Data");

		textureBuffer.SetPixels(0, texture1Buffer);

		MapEffectManager.LoadBgFg(ref textureBackground, ref textureForeground, mBgTextureName, mFgTextureName, mBgColour, mFgColour, mTintTextures, mTintTextures);

		MapEffectManager.CreateColonyTextures(ref textureColonyIndex, ref textureColonyColour, TextureSize);
	}

	/// <summary>
	/// Fills numRows rows starting at startRows. j starts at startRows * textureSize, so each batch
	/// touches only its own slice. Each pixel reads the value already in output.
	/// </summary>
	public void GenerateFieldData(uint[] output, int startRows, int numRows, int textureSize, byte[] colonyMask)
	{
		var distanceField = App.sGame.mLevelManager.mDistanceField;
		int width = TextureSize;
		byte[] field = distanceField.mCoreField;
		// Called with TextureSize, so the scale is 1 and the field, mask and output share one
		// index layout.
		float texelScale = (float)width / (float)textureSize;
		float y = startRows * texelScale;
		int j = startRows * textureSize;

		for (int row = startRows; row < (startRows + numRows); row++)
		{
			float x = 0;
			int fieldOffset = ((int)y * width);
			for (int col = 0; col < textureSize; col++)
			{
				uint fieldOut = field[fieldOffset + (int)x];
				uint oldFData = output[j];

				// Recentre the field around 0 and save.
				uint fieldOut2 = fieldOut > ((uint)BorderScale) ? fieldOut - ((uint)BorderScale) : 0u;

				// Values at or below BorderScale become 0 and the rest is doubled into 0..254,
				// e.g. 200 becomes 72 and then 144.
				fieldOut2 *= 2;

				if (mDfInvert)
					fieldOut2 = (uint)255 - fieldOut2;

				// Bias the overall field in/out
				fieldOut2 += mDfBias;
				// Unsigned, so the bias only pushes upward. The clamp keeps the value within one
				// byte for the shift by 24 below.
				if (fieldOut2 > 255)
					fieldOut2 = 255;

				if (currentMode == Modes.Border || currentMode == Modes.NoBorder)
				{
					// Smoothstep at texture space
					float v = (float)fieldOut2;
					v /= 255;
					// Quintic smootherstep of the normalised value, which then scales the value
					// instead of replacing it. For example, 144 gives v ≈ 0.565 and smootherstep ≈
					// 0.620, so 89 is stored after truncation.
					v = v * v * v * (v * (v * 6 - 15) + 10);
					fieldOut2 = (uint)((float)fieldOut2 * v);
				}

				uint colonyID = colonyMask[fieldOffset + (int)x];

				// Pack into RGBA
				uint packedData = (uint)(fieldOut2 << 24) |
								(colonyID << 16) |
								(oldFData << 8) |
								fieldOut;
				// The top byte holds the processed field and the next byte the colony ID. The
				// value from CreateBorder is shifted left by eight bits, and the raw field stays
				// in the low byte.
				output[j++] = packedData;
				x += texelScale;
			}
			y += texelScale;
		}
	}
}
