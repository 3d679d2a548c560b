/*
 * Builds a 512×512 debug texture that packs the raw core distance field and a block-occupancy flag
 * into separate bytes of each pixel, and draws it on one quad with a single shader that receives
 * the selected mode as a uniform. Initialise must run before Generate or Render because it creates
 * the texture, vertex buffer and program. SetMode stores the mode and rebuilds the texture at
 * once.
 */
using System;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Tuna;
using ZalsaLix;
using Vector2 = ZalsaLix.Vector2;
using Vector3 = ZalsaLix.Vector3;

/// <summary>
/// Raw debug view of the distance field and other analysis maps.
/// </summary>
public class MapEffectDebug : MapEffect
{
	/// <summary>
	/// Side of the texture and of the drawn quad. Generate also uses it as the row width of the
	/// distance field array, so the field is read as 512 cells wide.
	/// </summary>
	private const int TextureSize = 512;
	/// <summary>
	/// Names are returned by GetModes, and the ordinal is what the shader's Mode uniform receives,
	/// so reordering changes what the shader sees.
	/// </summary>
	enum Modes
	{
		DistanceField,
		BlockMap,
		Both,
	}
	Modes currentMode;

	public override int Mode { get { return (int)currentMode; } }
	public override string SettingName { get { return null; } }
	public override Texture2D TextureColonyColour { get { return null; } }
	public override string[] GetModes() { return Enum.GetNames(typeof(Modes)); }

	enum Programs
	{
		DistanceFieldDebug,
	}
	ShaderProgram[] programs = new ShaderProgram[Enum.GetValues(typeof(Programs)).Length];

	Texture2D textureBuffer;
	float[] quadVertices = new float[12];
	float[] quadUVs = new float[8];
	VertexBuffer quadVertexBuffer;

	public override void Initialise()
	{
		int i = 0;
		programs[i] = new ShaderProgram("/Application/Shaders/BG" + Enum.GetName(typeof(Programs), (Programs)i) + ".cgx");
		programs[i].SetUniformBinding(0, "WorldViewProj");
		programs[i].SetUniformBinding(1, "Mode");
		programs[i].SetAttributeBinding(0, "a_Position");
		programs[i].SetAttributeBinding(1, "a_TexCoord");

		int v = 0;
		// The quad spans 0 to TextureSize on both axes with UVs 0 to 1, so each texel covers one
		// world unit.
		PolyUtils.AddTexturedQuad(quadVertices, quadUVs, ref v, Vector3.zero, new Vector3(TextureSize, TextureSize, 0.0f), Vector2.zero, Vector2.one);

		quadVertexBuffer = new VertexBuffer(4,
			Sce.PlayStation.Core.Graphics.VertexFormat.Float3,
			Sce.PlayStation.Core.Graphics.VertexFormat.Float2);
		quadVertexBuffer.SetVertices(0, quadVertices);
		quadVertexBuffer.SetVertices(1, quadUVs);

		textureBuffer = new Texture2D(TextureSize, TextureSize, false, PixelFormat.Rgba);
		textureBuffer.SetWrap(TextureWrapMode.Repeat);
		textureBuffer.SetFilter(TextureFilterMode.Linear);
	}

	public override void ReadParams(bool liveUpdate = false) { }

	public override void Dispose()
	{
		TTUtils.SafeDispose(ref quadVertexBuffer);
		TTUtils.SafeDispose(ref textureBuffer);
		for (int i = 0; i < programs.Length; i++)
			TTUtils.SafeDispose(ref programs[i]);
	}

	public override void FixedUpdate(float time) { }
	public override void Render()
	{
		var gc = App.sGraphics;

		var program = programs[0];
		gc.SetShaderProgram(program);
		gc.SetTexture(0, textureBuffer);
		
		gc.SetVertexBuffer(0, quadVertexBuffer);

		program.SetUniformValue(0, ref App.sGame.mCamera.mProjectionMatrix);
		program.SetUniformValue(1, (int)currentMode);

		gc.DrawArrays(DrawMode.TriangleStrip, 0, 4);
	}

	public override void SetMode(int mode)
	{
		currentMode = (Modes)mode;
		Generate();
	}

	public override void Generate()
	{
		uint[] texturePixelData = new uint[TextureSize * TextureSize];

		var distanceField = App.sGame.mLevelManager.mDistanceField;
		byte[] field = distanceField.mCoreField;
		int width = TextureSize;
		// Both terms are 512, so the scale is 1 and x and y step one field cell per texel.
		float texelScale = (float)width / (float)TextureSize;
		
		var blockMap = App.sGame.mLevelManager.mBlockMap;
		blockMap.Border = false;

		float y = 0;
		int i = 0;
		for (int row = 0; row < TextureSize; row++)
		{
			float x = 0;
			int fieldOffset = ((int)y * width);
			for (int col = 0; col < TextureSize; col++)
			{
				uint fieldOut = field[fieldOffset + (int)x];
				
				uint mapOut = 0;
				// The block map is sampled at half resolution: col 511 maps to (511*256)/512 =
				// 255, so each block cell covers two by two texels.
				if (blockMap[(col * 256) / TextureSize, (row * 256) / TextureSize] > 0)
					mapOut = 255;
				
				// The raw field value goes in the low byte and the block flag (0 or 255) in the
				// next byte. The top two bytes stay zero.
				texturePixelData[i++] = mapOut << 8 | fieldOut;

				x += texelScale;
			}
			y += texelScale;
		}

		textureBuffer.SetPixels(0, texturePixelData);
	}
}
