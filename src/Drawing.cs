/*
 * Collects draw calls into quad batches and sends them to the GPU once per frame. Each draw method
 * premultiplies its colours and asks the current Layer for a Batch keyed by shader and texture,
 * which is usually the atlas page from ResourceManager. It then writes four vertices straight into
 * the batch's arrays at the batch's current offsets and calls PushElements to advance them. Layers
 * below SystemStart are BatchedLayers, which keep one growing batch per shader and texture pair;
 * later layers are ImmediateLayers, which record pass batches in call order together with scissor
 * changes. RenderBatches draws world layers with the camera projection, screen layers with a 0..1
 * orthographic projection and immediate layers with their scissor state, then recycles the pass
 * batches. InitialiseApp must run before any draw call, because it creates the layers and shader
 * programs and sets the current layer that SetLayer and SwapLayer later change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.HighLevel.UI;

using ZalsaLix;
using Tuna;
using BmFont;

using Vector2 = ZalsaLix.Vector2;
using Color = ZalsaLix.Color;
using VertexFormat = ZalsaLix.VertexFormat;

//
//	Rendering for batched and 'immediate' mode layers.
//
public partial class Drawing : IDisposable
{
	//
	//	Layers
	//
	public enum Layers
	{
		//	World space
		MidgroundParticles,
		/// <summary>
		/// Member order is draw order: RenderBatches walks the layers by ascending index, so
		/// ForegroundPlayer draws over ForegroundEnemies, and both draw over MidgroundParticles.
		/// </summary>
		ForegroundGrass,
		ForegroundBranches,
		ForegroundLeaves,
		ForegroundInteractive,
		ForegroundParticles,
		ForegroundDebugBg,
		ForegroundEnergy,
		ForegroundArtifacts,
		ForegroundEnemiesUnderlay1,
		ForegroundEnemies,
		ForegroundEnemiesOverlay1,
		ForegroundEnemiesOverlay2,
		ForegroundUI,
		ForegroundPlayerUnderlay1,
		ForegroundPlayer,
		ForegroundPlayerOverlay1,
		ForegroundPlayerOverlay2,
		ForegroundAmmo,
		ForegroundHint,
		ForegroundDebugFg,


		//	Screen space
		HudPlayer,
		HudPlayerOverlay,
		HudDebug,

		/// <summary>
		/// ScreenSpaceStart is itself a batched layer and the first one drawn with the orthographic
		/// screen projection. The Hud entries above it are still drawn in the world pass with the
		/// camera projection.
		/// </summary>
		ScreenSpaceStart,
			HudGameTransition,
			HudBackground,
			HudForeground,
			HudText,
			HudMessageBackground,
			HudMessageText,

		/// <summary>
		/// Every index from SystemStart up to Max is an ImmediateLayer. The marker entries
		/// SystemStart, GuiStart and GuiEnd are real layers and can be selected like the others.
		/// </summary>
		SystemStart,
			GuiStart,
				GuiBackground,
				GuiComponents,
				GuiText,
			Gui,
			Popup,

			GuiEnd,

			Debug,
			DebugConsole,

		/// <summary>
		/// Max is not a layer: every loop stops before it, so the extra slot it adds to m_Layers
		/// stays null.
		/// </summary>
		Max
	}

	/// <summary>
	/// Game positions are world units sized with the camera's PixelToWorld. Normalised positions
	/// are screen fractions, where one pixel is 1 / screen width horizontally and 1 / screen height
	/// vertically.
	/// </summary>
	public enum CoordSystems
	{
		Game,
		Normalised,
	}

	/// <summary>
	/// PutPosition4_XYWT and PutPosition4_SEWT store these integers as floats in the fourth
	/// position component of each vertex, so the Sprite and TaperedLine shaders receive the numeric
	/// values, not the names.
	/// </summary>
	public enum DrawTypes
	{
		RotateCenterHotspot	= 0,
		RotateBaseHotspot	= 1,
		LineStartEnd		= 3,
		SimpleQuad			= 4,
		TaperedLine			= 5,
		LineEndCap			= 6,
		LineStartCap		= 7,
	}

	/// <summary>
	/// Written into the same vertex slot for the Utils shader. LineStartEnd is 1 here but 3 in
	/// DrawTypes, so the two enums cannot be swapped for each other.
	/// </summary>
	public enum UtilsDrawTypes
	{
		RotateCenterHotspot,
		LineStartEnd,
	}

	public enum UtilsPixelModes
	{
		/// <summary>
		/// PutTexCoord3_UVP stores this as the third texture coordinate of every vertex, so
		/// DebugRect and DebugLine choose the pixel mode per quad without changing shader.
		/// </summary>
		Colour,
		Cutout,
		Texture,
		SolidPremultiplyPurple,
		SolidPremultiply,

		//	Texture preview modes (game.cs): Detect shows alpha against purple, Blur draws it plain
		Detect = SolidPremultiplyPurple,
		Blur = SolidPremultiply,
	}

	/// <summary>
	/// Texture indexes (ResourceManager.Textures) under the names the menu panels draw with. The
	/// Rect draws sample the texture centre, so the soft circle gives a solid fill.
	/// </summary>
	public enum Sprites { GuiBackground = (int)ResourceManager.Textures.UISoftCircle }
	/// <summary>
	/// Casts to the same texture index as Sprites.GuiBackground.
	/// </summary>
	public enum Tags { Solid = (int)ResourceManager.Textures.UISoftCircle }

	/// <summary>
	/// Starting quad capacity of each batch that BatchedLayer.GetBatch creates. A full batch is
	/// grown with Extend, and GetBatch returns null only when that fails.
	/// </summary>
	private const int PRIMITIVE_COUNT_DEFAULT 			= 0x00000080;		//	128
	/// <summary>
	/// Starting quad capacity of each ImmediateLayer pass batch, grown the same way.
	/// </summary>
	private const int IMMEDIATE_PRIMITIVE_COUNT_DEFAULT	= 0x00000010;		//	16

	/// <summary>
	/// While this is true SetLayer does nothing; SwapLayer does not check it.
	/// </summary>
	private bool m_LayerOverride = false;
	/// <summary>
	/// Null until InitialiseApp calls SetLayer; every draw method dereferences it without a check.
	/// </summary>
	private Layer m_CurrentLayer = null;
	/// <summary>
	/// Sized by the number of enum members, so it includes the marker entries and Max.
	/// </summary>
	private Layer[] m_Layers = new Layer[Enum.GetValues(typeof(Layers)).Length];

	/// <summary>
	/// One-shot request set by the LogBatches script keyword and cleared after the next
	/// RenderBatches that logs.
	/// </summary>
	private bool m_LogBatches = false;

	/// <summary>
	/// True while at least one SetScissorNormalised region is active.
	/// </summary>
	private bool m_HasScissor = false;
	/// <summary>
	/// Current region in pixels. Outer regions wait on m_ScissorStates so that nested regions can
	/// be restored in reverse order.
	/// </summary>
	private ClipRect m_ScissorRect = new ClipRect();
	private Stack<ClipRect> m_ScissorStates = new Stack<ClipRect>();

	//
	//	Shaders
	//

	public enum Shaders
	{
		/// <summary>
		/// Each name builds the shader file path "/Application/Shaders/&lt;name&gt;.cgx" in
		/// InitialiseApp, and each value indexes m_ShaderInfos and BatchedLayer.m_ShaderBatches. A
		/// rename or reorder must be matched by the files and the array sizes.
		/// </summary>
		TaperedLine,
		Sprite,
		ColouredTexture,
		SimpleParticle,
		Utils,
	}

	/// <summary>
	/// Vertex layout and compiled program for one shader. Batches are created with the layout, and
	/// RenderBatches binds the program.
	/// </summary>
	public class ShaderInfo
	{
		public VertexFormat m_VertexFormat;
		public ShaderProgram m_Program;
	}

	/// <summary>
	/// Sized by Utils + 1, so Utils must stay the last member of Shaders.
	/// </summary>
	private ShaderInfo[] m_ShaderInfos = new ShaderInfo[(int)Shaders.Utils + 1];

	//
	//	Initialisation
	//
	public void InitialiseApp()
	{
		// Lets a script line "LogBatches" request one full batch dump through LogBatchesCB.
		TTScript.AddKeywordDelegate("LogBatches", LogBatchesCB);

		//	Batch types
		for (int index = 0; index < (int)Layers.SystemStart; index++)
		{
			// Each batched layer gets its enum index, so logging and GetLayer can map it back to
			// the Layers name.
			m_Layers[index] = new BatchedLayer(index);
		}

		for (int index = (int)Layers.SystemStart; index < (int)Layers.Max; index++)
		{
			// Immediate layers keep draw calls in order alongside state changes, which lets the
			// GUI and debug layers use scissoring.
			m_Layers[index] = new ImmediateLayer(index);
		}

		//	Create shader info structs
		for (int index = 0; index < m_ShaderInfos.Length; index++)
		{
			// Every slot first gets an empty ShaderInfo, because the blocks below assign fields on
			// it.
			m_ShaderInfos[index] = new ShaderInfo();
		}

		// Sprite vertex layout: position holds x, y, half width and draw type. The 3-float normal
		// holds rotation, height and offset (PutNormal3_ROH) or height only (PutNormal3_H).
		// Texcoords are 2 floats.
		int shaderCode = (int)(Shaders.Sprite);
		m_ShaderInfos[shaderCode].m_VertexFormat = new VertexFormat(
			4, VertexFormat.VertexType.Float,		//	Position
			4, VertexFormat.VertexType.Float,		//	Colour
			3, VertexFormat.VertexType.Float,		//	Rotation / Height
			2, VertexFormat.VertexType.Float);		//	Texture
		m_ShaderInfos[shaderCode].m_Program = new ShaderProgram(
			"/Application/Shaders/" + Enum.GetName(typeof(Drawing.Shaders), (int)(shaderCode)) + ".cgx");
		// Uniform 0 takes the projection and uniform 1 the aspect ratio. RenderBatches sets them
		// by these indices for every shader it binds.
		m_ShaderInfos[shaderCode].m_Program.SetUniformBinding(0, "WorldViewProj");
		m_ShaderInfos[shaderCode].m_Program.SetUniformBinding(1, "AspectRatio");
		// Attribute indices follow the VertexFormat order: position, colour, normal, texcoord.
		m_ShaderInfos[shaderCode].m_Program.SetAttributeBinding(0, "a_Position");
		m_ShaderInfos[shaderCode].m_Program.SetAttributeBinding(1, "a_Colour");
		m_ShaderInfos[shaderCode].m_Program.SetAttributeBinding(2, "a_Normal");
		m_ShaderInfos[shaderCode].m_Program.SetAttributeBinding(3, "a_TexCoord");

		shaderCode = (int)(Shaders.TaperedLine);
		// Same layout as Sprite. Here the normal holds the perpendicular edge vector and either a
		// texture scale or a cap flag, from PutNormal3_EVP or PutNormal3_EVT.
		m_ShaderInfos[shaderCode].m_VertexFormat = new VertexFormat(
			4, VertexFormat.VertexType.Float,		//	Position
			4, VertexFormat.VertexType.Float,		//	Colour
			3, VertexFormat.VertexType.Float,		//	Normal / Texture Perspective
			2, VertexFormat.VertexType.Float);		//	Texture
		m_ShaderInfos[shaderCode].m_Program = new ShaderProgram(
			"/Application/Shaders/" + Enum.GetName(typeof(Drawing.Shaders), (int)(shaderCode)) + ".cgx");
		m_ShaderInfos[shaderCode].m_Program.SetUniformBinding(0, "WorldViewProj");
		m_ShaderInfos[shaderCode].m_Program.SetUniformBinding(1, "AspectRatio");
		m_ShaderInfos[shaderCode].m_Program.SetAttributeBinding(0, "a_Position");
		m_ShaderInfos[shaderCode].m_Program.SetAttributeBinding(1, "a_Colour");
		m_ShaderInfos[shaderCode].m_Program.SetAttributeBinding(2, "a_Normal");
		m_ShaderInfos[shaderCode].m_Program.SetAttributeBinding(3, "a_TexCoord");

		shaderCode = (int)(Shaders.SimpleParticle);
		// The normal entry has zero floats, so the texcoord is attribute 2 and only three
		// attributes are bound below.
		m_ShaderInfos[shaderCode].m_VertexFormat = new VertexFormat(
			4, VertexFormat.VertexType.Float,		//	Position
			4, VertexFormat.VertexType.Float,		//	Colour
			0, VertexFormat.VertexType.Float,		//	Empty
			2, VertexFormat.VertexType.Float);		//	Texture
		m_ShaderInfos[shaderCode].m_Program = new ShaderProgram(
			"/Application/Shaders/" + Enum.GetName(typeof(Drawing.Shaders), (int)(shaderCode)) + ".cgx");
		m_ShaderInfos[shaderCode].m_Program.SetUniformBinding(0, "WorldViewProj");
		m_ShaderInfos[shaderCode].m_Program.SetUniformBinding(1, "AspectRatio");
		m_ShaderInfos[shaderCode].m_Program.SetAttributeBinding(0, "a_Position");
		m_ShaderInfos[shaderCode].m_Program.SetAttributeBinding(1, "a_Colour");
		m_ShaderInfos[shaderCode].m_Program.SetAttributeBinding(2, "a_TexCoord");

		shaderCode = (int)(Shaders.ColouredTexture);
		// Plain 2D positions for Rect, GuiImage and both text renderers, which write x, y pairs
		// directly instead of using the Put helpers.
		m_ShaderInfos[shaderCode].m_VertexFormat = new VertexFormat(
			2, VertexFormat.VertexType.Float,		//	Position
			4, VertexFormat.VertexType.Float,		//	Colour
			0, VertexFormat.VertexType.Float,		//	Empty
			2, VertexFormat.VertexType.Float);		//	Texture
		m_ShaderInfos[shaderCode].m_Program = new ShaderProgram(
			"/Application/Shaders/" + Enum.GetName(typeof(Drawing.Shaders), (int)(shaderCode)) + ".cgx");
		m_ShaderInfos[shaderCode].m_Program.SetUniformBinding(0, "WorldViewProj");
		m_ShaderInfos[shaderCode].m_Program.SetUniformBinding(1, "AspectRatio");
		m_ShaderInfos[shaderCode].m_Program.SetAttributeBinding(0, "a_Position");
		m_ShaderInfos[shaderCode].m_Program.SetAttributeBinding(1, "a_Colour");
		m_ShaderInfos[shaderCode].m_Program.SetAttributeBinding(2, "a_TexCoord");

		shaderCode = (int)(Shaders.Utils);
		// Like Sprite, but with a 3-float texcoord whose third value is the UtilsPixelModes mode.
		m_ShaderInfos[shaderCode].m_VertexFormat = new VertexFormat(
			4, VertexFormat.VertexType.Float,		//	Position
			4, VertexFormat.VertexType.Float,		//	Colour
			3, VertexFormat.VertexType.Float,		//	Normal / Texture Perspective
			3, VertexFormat.VertexType.Float);		//	Texture
		m_ShaderInfos[shaderCode].m_Program = new ShaderProgram(
			"/Application/Shaders/" + Enum.GetName(typeof(Drawing.Shaders), (int)(shaderCode)) + ".cgx");
		m_ShaderInfos[shaderCode].m_Program.SetUniformBinding(0, "WorldViewProj");
		m_ShaderInfos[shaderCode].m_Program.SetUniformBinding(1, "AspectRatio");
		m_ShaderInfos[shaderCode].m_Program.SetAttributeBinding(0, "a_Position");
		m_ShaderInfos[shaderCode].m_Program.SetAttributeBinding(1, "a_Colour");
		m_ShaderInfos[shaderCode].m_Program.SetAttributeBinding(2, "a_Normal");
		m_ShaderInfos[shaderCode].m_Program.SetAttributeBinding(3, "a_TexCoord");

		// Default layer for draw calls until a caller picks another.
		SetLayer(Layers.ForegroundInteractive);
	}


	//
	public void CleanUpLevel()
	{
		// Releases the batches of every batched layer, both world and screen space. The layer
		// objects stay in m_Layers.
		for (int index = (int)Layers.MidgroundParticles; index < (int)Layers.SystemStart; index++)
		{
			m_Layers[index].Dispose();
		}
	}

	//
	public void CleanUpGui()
	{
		// Covers GuiBackground up to but not including GuiEnd: GuiBackground, GuiComponents,
		// GuiText, Gui and Popup. GuiStart, Debug and DebugConsole keep their batches.
		for (int index = (int)Layers.GuiBackground; index < (int)Layers.GuiEnd; index++)
		{
			m_Layers[index].Dispose();
		}
	}

	//
	//	IDisposable
	//
	public void Dispose()
	{
		// Disposes layers first, then shader programs. SafeDispose takes a ref so it can clear the
		// slot.
		for (int index = 0; index < m_Layers.Length; index++)
		{
			TTUtils.SafeDispose(ref m_Layers[index]);
		}

		for (int index = 0; index < m_ShaderInfos.Length; index++)
		{
			TTUtils.SafeDispose(ref m_ShaderInfos[index].m_Program);
		}
	}


	//
	public void SetLayerOverride(bool state)
	{
		m_LayerOverride = state;
	}

	public void SetLayer(Layers layerID)
	{
		// While the override is set, callers' layer changes are silently dropped, so draws keep
		// going to whichever layer was current.
		if (m_LayerOverride)
		{
			return;
		}
	
		m_CurrentLayer = m_Layers[(int)(layerID)];
	}

	public Layers GetLayer()
	{
		// Casts the stored index back to the enum.
		return (Layers)(m_CurrentLayer.m_LayerIndex);
	}

	public Layers SwapLayer(Layers layer)
	{
		// Unlike SetLayer this ignores m_LayerOverride. Callers keep the returned layer so they
		// can swap back after drawing.
		Layers oldLayer = (Layers)(m_CurrentLayer.m_LayerIndex);
		m_CurrentLayer = m_Layers[(int)(layer)];
		return oldLayer;
	}

	public ImmediateLayer GetImmediateLayer()
	{
		// Returns null when the current layer is batched. SetScissorNormalised calls
		// SetStateScissor on this result through App.sDrawing, so scissoring needs an immediate
		// layer (SystemStart or later) to be current.
		return m_CurrentLayer as ImmediateLayer;
	}


	public void SetScissorNormalised(bool enabled, float left = 0.0f, float bottom = 0.0f, float width = 0.0f, float height = 0.0f)
	{
		if (enabled)
		{
			// The arguments are screen fractions. On a 960 x 544 screen, left 0.25, bottom 0.25,
			// width 0.5 and height 0.25 become 240, 136, 480 and 136 pixels, and the flip below
			// turns bottom into 544 - 136 = 408.
			left	*= App.sScreenRect.Width;
			bottom	*= App.sScreenRect.Height;
			width	*= App.sScreenRect.Width;
			height	*= App.sScreenRect.Height;
			bottom	= App.sScreenRect.Height - bottom;	//	Bodge: Top left of scissor seems to be bottom left of screen

			if (m_HasScissor)
			{
				// Only an already active region is saved, so the first enable leaves the stack
				// empty and the matching disable turns scissoring off.
				m_ScissorStates.Push(m_ScissorRect);
			}

			m_ScissorRect = new ClipRect(left, bottom, width, height, false);

			if (m_HasScissor)
			{
				// A nested region is combined with the enclosing region taken from the top of the
				// stack.
				m_ScissorRect = m_ScissorRect.Combine(m_ScissorStates.Peek());
			}

			m_HasScissor = true;
			
			// Records the change on the current immediate layer. That layer starts a new pass
			// batch unless its current one is still empty, so quads drawn earlier keep the old
			// state.
			App.sDrawing.GetImmediateLayer().SetStateScissor(true, (int)left, (int)bottom, (int)width, (int)height);
		}
		else
		{
			// Trace: enable A, enable B, disable. The stack holds A, so A is popped and applied
			// again; the next disable finds the stack empty and turns scissoring off.
			if (m_ScissorStates.Count > 0)
			{
				m_ScissorRect = m_ScissorStates.Pop();
				// The popped rect is already in pixels, so it goes to the layer without
				// conversion.
				left	= m_ScissorRect.Left;
				bottom	= m_ScissorRect.Bottom;
				width	= m_ScissorRect.Width;
				height	= m_ScissorRect.Height;

				App.sDrawing.GetImmediateLayer().SetStateScissor(true, (int)left, (int)bottom, (int)width, (int)height);
			}
			else
			{
				App.sDrawing.GetImmediateLayer().SetStateScissor(false, 0, 0, 0, 0);
				m_HasScissor = false;
			}
		}
	}


	//
	//	main API
	//
	public void ParticleCircle(int texture_index, Vector2 centre, float halfwidthheight, Color colour)
	{
		//	Rotation is always zero
		if (halfwidthheight <= 0.001f)
		{
			// A radius at or below 0.001 draws nothing.
			return;
		}

		if (colour.a != 1.0f)
		{
			// Batches hold premultiplied colours. Premultiplying leaves an opaque colour
			// unchanged, so opaque colours skip the call.
			colour.PreMultiplyAlpha();
		}

		int shaderIndex = (int)Shaders.SimpleParticle;
		// Sprites on the same atlas page share one texture, so the batch is keyed by the page and
		// the sprite's region comes from the UVs below.
		ResourceManager.TextureInfo textureInfo = App.sResourceManager.GetTextureInfo(texture_index);
		texture_index = textureInfo.mTexturePage;

		// Null when the batch cannot grow; the draw is then dropped.
		Batch layerBatch = m_CurrentLayer.GetBatch(shaderIndex, texture_index);
		if (layerBatch == null)
		{
			return;
		}

		float[] vertices;
		float[] colours;
		float[] normals;
		float[] texcoords;
		// Gets the batch's backing arrays. The indices mark where the next quad's four vertices
		// start in each array.
		layerBatch.GetArrays(out vertices, out colours, out normals, out texcoords);
		int vi = layerBatch.VertexIndex;
		int ci = layerBatch.ColourIndex;
		int ti = layerBatch.TextureIndex;

		// All four vertices sit at the centre with plus or minus half extents in z and w, so the
		// corners are formed in the shader. This shader's format has no normal, so none is
		// written.
		PutPosition4_XYWH(centre, halfwidthheight, halfwidthheight, vertices, vi);
		PutColour4_SE(colour, colour, colours, ci);
		PutTexCoord2_UV(textureInfo, texcoords, ti);

		// Advances the batch's offsets past this quad.
		layerBatch.PushElements();
	}

	//
	public void Sprite(int texture_index, Vector2 centre, float halfwidthheight, Color colour)
	{
		//	Rotation is always zero
		if (halfwidthheight <= 0.001f)
		{
			return;
		}

		if (colour.a != 1.0f)
		{
			colour.PreMultiplyAlpha();
		}

		int shaderIndex = (int)Shaders.Sprite;
		ResourceManager.TextureInfo textureInfo = App.sResourceManager.GetTextureInfo(texture_index);
		texture_index = textureInfo.mTexturePage;

		Batch layerBatch = m_CurrentLayer.GetBatch(shaderIndex, texture_index);
		if (layerBatch == null)
		{
			return;
		}

		float[] vertices;
		float[] colours;
		float[] normals;
		float[] texcoords;
		layerBatch.GetArrays(out vertices, out colours, out normals, out texcoords);
		int vi = layerBatch.VertexIndex;
		int ci = layerBatch.ColourIndex;
		int ni = layerBatch.NormalIndex;
		int ti = layerBatch.TextureIndex;

		// Half width and the SimpleQuad type go in the position; half height goes in the normal
		// through PutNormal3_H. Both use the same value because this sprite is square.
		PutPosition4_XYWT(centre, halfwidthheight, (int)DrawTypes.SimpleQuad, vertices, vi);
		PutColour4_SE(colour, colour, colours, ci);
		// Only the first component of each vertex normal is written; rotation is taken as zero.
		PutNormal3_H(halfwidthheight, normals, ni);
		PutTexCoord2_UV(textureInfo, texcoords, ti);

		layerBatch.PushElements();
	}

	public void Sprite(int texture_index, DrawTypes drawType, Vector2 hotspot, float angle, float halfwidth, float height, Color colour_top, Color colour_bottom, float offset = 0.0f)
	{
		// A zero or negative size draws nothing.
		if (halfwidth <= 0.0f || height <= 0.0f)
		{
			return;
		}

		if (colour_top.a != 1.0f)
		{
			colour_top.PreMultiplyAlpha();
		}
		if (colour_bottom.a != 1.0f)
		{
			colour_bottom.PreMultiplyAlpha();
		}

		int shaderIndex = (int)Shaders.Sprite;
		ResourceManager.TextureInfo textureInfo = App.sResourceManager.GetTextureInfo(texture_index);

		texture_index = textureInfo.mTexturePage;

		// On the layers shown, GetBatchDebug simply forwards to GetBatch.
		Batch layerBatch = m_CurrentLayer.GetBatchDebug(shaderIndex, texture_index);
		if (layerBatch == null)
		{
			return;
		}

		float[] vertices;
		float[] colours;
		float[] normals;
		float[] texcoords;
		layerBatch.GetArrays(out vertices, out colours, out normals, out texcoords);
		int vi = layerBatch.VertexIndex;
		int ci = layerBatch.ColourIndex;
		int ni = layerBatch.NormalIndex;
		int ti = layerBatch.TextureIndex;

		// Only the centre-hotspot type halves the height before storing it. The base-hotspot and
		// line types pass it as given.
		if (drawType == DrawTypes.RotateCenterHotspot)
		{
			//	Bodge: Textures drawn from centre point have to be twice as 'tall'
			height /= 2.0f;
		}

		// The draw type is stored on every vertex for the shader. Vertices 0 and 1 get +halfwidth,
		// vertices 2 and 3 get -halfwidth.
		PutPosition4_XYWT(hotspot, halfwidth, (int)drawType, vertices, vi);
		PutColour4_SE(colour_top, colour_bottom, colours, ci);
		// The height sign runs +, -, +, -, which combines with the width signs to give each vertex
		// its own corner. colour_bottom lands on the +height vertices and colour_top on the
		// -height ones.
		PutNormal3_ROH(angle, height, offset, normals, ni);
		PutTexCoord2_UV(textureInfo, texcoords, ti);
		layerBatch.PushElements();
	}

	//
	public void SpriteLine(int texture_index, Vector2 start, Vector2 end, float halfwidth, Color colour_top, Color colour_bottom)
	{
		//	Rotation is always zero
		if (halfwidth <= 0.001f)
		{
			return;
		}

		//	line has no length? Alternative would be to draw from 'centre/hotspot' same as Sprite function
		Vector2 deltaStartEnd = start - end;
		// A squared length below 0.00001, meaning a length under about 0.0032, draws nothing.
		if (deltaStartEnd.x * deltaStartEnd.x + deltaStartEnd.y * deltaStartEnd.y < 0.00001f)
		{
			return;
		}

		if (colour_top.a != 1.0f)
		{
			colour_top.PreMultiplyAlpha();
		}
		if (colour_bottom.a != 1.0f)
		{
			colour_bottom.PreMultiplyAlpha();
		}

		int shaderIndex = (int)Shaders.Sprite;
		ResourceManager.TextureInfo textureInfo = App.sResourceManager.GetTextureInfo(texture_index);

		texture_index = textureInfo.mTexturePage;

		Batch layerBatch = m_CurrentLayer.GetBatch(shaderIndex, texture_index);
		if (layerBatch == null)
		{
			return;
		}

		float[] vertices;
		float[] colours;
		float[] normals;
		float[] texcoords;
		layerBatch.GetArrays(out vertices, out colours, out normals, out texcoords);
		int vi = layerBatch.VertexIndex;
		int ci = layerBatch.ColourIndex;
		int ni = layerBatch.NormalIndex;
		int ti = layerBatch.TextureIndex;

		// The position carries start, half width and type. The normal carries end - start, with a
		// 0 flag on vertices 0 and 2 and a 1 flag on vertices 1 and 3.
		PutPosition4_XYWT(start, halfwidth, (int)DrawTypes.LineStartEnd, vertices, vi);
		PutColour4_SE(colour_top, colour_bottom, colours, ci);
		PutNormal3_DSE(end - start, normals, ni);
		PutTexCoord2_UV(textureInfo, texcoords, ti);
		layerBatch.PushElements();
	}

	//
	public void TaperedLine(int texture_index, Vector2 start, Vector2 end, float length, float startHalfWidth, float endHalfWidth, Color colour_base, Color colour_tip, bool cap_start)
	{
		// length comes from the caller and is not recomputed from start and end.
		if (length < 0.001f)
		{
			return;
		}

		if (colour_base.a != 1.0f)
		{
			colour_base.PreMultiplyAlpha();
		}
		if (colour_tip.a != 1.0f)
		{
			colour_tip.PreMultiplyAlpha();
		}

		// Unit direction from start to end. The perpendicular is that direction turned a quarter
		// turn anticlockwise; for example (1, 0) gives (0, 1).
		Vector2 edgeVector = (end - start).normalized;
		Vector2 perpendicularVector = new Vector2(-edgeVector.y, edgeVector.x);

		int shaderIndex = (int)Shaders.TaperedLine;

		// texture_index is used as given, without the texture-page lookup that the sprite calls
		// perform.
		Batch layerBatch = m_CurrentLayer.GetBatch(shaderIndex, texture_index);
		if (layerBatch == null)
		{
			return;
		}

		float[] vertices;
		float[] colours;
		float[] normals;
		float[] texcoords;
		layerBatch.GetArrays(out vertices, out colours, out normals, out texcoords);
		int vi = layerBatch.VertexIndex;
		int ci = layerBatch.ColourIndex;
		int ni = layerBatch.NormalIndex;
		int ti = layerBatch.TextureIndex;

		// Ratio of end width to start width, for example 2 / 4 = 0.5. PutNormal3_EVP writes it on
		// the end vertices.
		float texturePerspective = endHalfWidth / startHalfWidth;

		// Body quad: vertices 0 and 2 sit at start with ±startHalfWidth, vertices 1 and 3 at end
		// with ±endHalfWidth. PutColour4_SE puts its second argument on vertices 0 and 2, so
		// colour_base goes on the start and colour_tip on the end.
		PutPosition4_SEWT(start, end, startHalfWidth, endHalfWidth, (int)DrawTypes.TaperedLine, vertices, vi);
		PutNormal3_EVP(perpendicularVector, texturePerspective, normals, ni);
		PutColour4_SE(colour_tip, colour_base, colours, ci);
		// u picks the side of the line (1 for vertices 0 and 1, 0 for vertices 2 and 3), while v
		// stays 1 along the whole body.
		texcoords[ti + 0] = 1.0f;	texcoords[ti + 1] = 1.0f;
		texcoords[ti + 2] = 1.0f;	texcoords[ti + 3] = 1.0f;
		texcoords[ti + 4] = 0.0f;	texcoords[ti + 5] = 1.0f;
		texcoords[ti + 6] = 0.0f;	texcoords[ti + 7] = 1.0f;
		layerBatch.PushElements();

		// PushElements moved the offsets, so they are read again before the next quad is written.
		vi = layerBatch.VertexIndex;
		ci = layerBatch.ColourIndex;
		ni = layerBatch.NormalIndex;
		ti = layerBatch.TextureIndex;

		// End cap: all four vertices sit at end. The 0/1 flag from PutNormal3_EVT separates
		// vertices 0 and 2 from vertices 1 and 3, v runs from 1 to 0, and colour_tip is used
		// throughout.
		PutPosition4_SEWT(end, end, endHalfWidth, endHalfWidth, (int)DrawTypes.LineEndCap, vertices, vi);
		PutNormal3_EVT(perpendicularVector, normals, ni);
		PutColour4_SE(colour_tip, colour_tip, colours, ci);
		texcoords[ti + 0] = 1.0f;	texcoords[ti + 1] = 1.0f;
		texcoords[ti + 2] = 1.0f;	texcoords[ti + 3] = 0.0f;
		texcoords[ti + 4] = 0.0f;	texcoords[ti + 5] = 1.0f;
		texcoords[ti + 6] = 0.0f;	texcoords[ti + 7] = 0.0f;
		layerBatch.PushElements();

		// The start cap mirrors the end cap at start, with u flipped and colour_base used
		// throughout.
		if (cap_start)
		{
			vi = layerBatch.VertexIndex;
			ci = layerBatch.ColourIndex;
			ni = layerBatch.NormalIndex;
			ti = layerBatch.TextureIndex;

			PutPosition4_SEWT(start, start, startHalfWidth, startHalfWidth, (int)DrawTypes.LineStartCap, vertices, vi);
			PutNormal3_EVT(perpendicularVector, normals, ni);
			PutColour4_SE(colour_base, colour_base, colours, ci);
			texcoords[ti + 0] = 0.0f;	texcoords[ti + 1] = 1.0f;
			texcoords[ti + 2] = 0.0f;	texcoords[ti + 3] = 0.0f;
			texcoords[ti + 4] = 1.0f;	texcoords[ti + 5] = 1.0f;
			texcoords[ti + 6] = 1.0f;	texcoords[ti + 7] = 0.0f;
			layerBatch.PushElements();
		}
	}

	/// <summary>
	/// Draws a debug circle at the specific location
	/// </summary>
	/// <param name="center"></param>
	/// <param name="radius"></param>
	public void DebugCircle(Vector2 center, float radius)
	{
		// Half-transparent red in Cutout mode on the DebugCircle texture. The diameter is passed
		// because DebugRect halves its sizes.
		Color colour = new Color(1, 0, 0, 0.5f);
		DebugRect(ResourceManager.Textures.DebugCircle, UtilsPixelModes.Cutout, center, 0, radius * 2, radius * 2, colour, colour);
	}

	/// <summary>
	/// Draws a debug circle at the specific location with the given colour
	/// </summary>
	/// <param name="center"></param>
	/// <param name="radius"></param>
	/// <param name="colour"></param>
	public void DebugCircle(Vector2 center, float radius, Color colour)
	{
		DebugRect(ResourceManager.Textures.DebugCircle, UtilsPixelModes.Cutout, center, 0, radius * 2, radius * 2, colour, colour);
	}

	/// <summary>
	/// Draws a debug rect at the specific location
	/// </summary>
	/// <param name="center"></param>
	/// <param name="width"></param>
	/// <param name="height"></param>
	public void DebugRect(Vector2 center, float width, float height)
	{
		// Default colour for debug shapes: red at half alpha.
		Color colour = new Color(1.0f, 0, 0, 0.5f);
		DebugRect(center, 0.0f, width, height, colour);
	}

	/// <summary>
	/// Draws a debug rect at the specific location with the given colour
	/// </summary>
	/// <param name="center"></param>
	/// <param name="width"></param>
	/// <param name="height"></param>
	/// <param name="colour"></param>
	public void DebugRect(Vector2 center, float width, float height, Color colour)
	{
		DebugRect(center, 0.0f, width, height, colour);
	}
	
	/// <summary>
	/// Draws a debug rect at the specific location with the given rotation
	/// </summary>
	/// <param name="center"></param>
	/// <param name="angle"></param>
	/// <param name="width"></param>
	/// <param name="height"></param>
	public void DebugRect(Vector2 center, float angle, float width, float height)
	{
		Color colour = new Color(1.0f, 0, 0, 0.5f);
		// Colour mode with the DebugCircle texture, going down the same call path as the textured
		// overloads.
		DebugRect(ResourceManager.Textures.DebugCircle, UtilsPixelModes.Colour, center, angle, width, height, colour, colour);
	}

	/// <summary>
	/// Draws a debug rect at the specific location with the given rotation and colour
	/// </summary>
	/// <param name="center"></param>
	/// <param name="angle"></param>
	/// <param name="width"></param>
	/// <param name="height"></param>
	/// <param name="colour"></param>
	public void DebugRect(Vector2 center, float angle, float width, float height, Color colour)
	{
		DebugRect(ResourceManager.Textures.DebugCircle, UtilsPixelModes.Colour, center, angle, width, height, colour, colour);
	}

	/// <summary>
	/// Draw a debug textured rect
	/// </summary>
	/// <param name="texture_id"></param>
	/// <param name="center"></param>
	/// <param name="width"></param>
	/// <param name="height"></param>
	public void DebugRect(ResourceManager.Textures texture_id, Vector2 center, float width, float height)
	{
		// Texture mode with white at half alpha.
		Color colour = new Color(1.0f, 1.0f, 1.0f, 0.5f);
		DebugRect(texture_id, UtilsPixelModes.Texture, center, 0.0f, width, height, colour, colour);
	}

	/// <summary>
	/// Draw a debug textured rect with the given coler
	/// </summary>
	/// <param name="texture_id"></param>
	/// <param name="center"></param>
	/// <param name="width"></param>
	/// <param name="height"></param>
	/// <param name="colour"></param>
	public void DebugRect(ResourceManager.Textures texture_id, Vector2 center, float width, float height, Color colour)
	{
		DebugRect(texture_id, UtilsPixelModes.Texture, center, 0.0f, width, height, colour, colour);
	}

	/// <summary>
	/// Draw a debug textured rect with the given rotation, colour, and texture in the given drawing mode.
	/// </summary>
	/// <param name="texture_id"></param>
	/// <param name="pixelMode"></param>
	/// <param name="center"></param>
	/// <param name="angle"></param>
	/// <param name="width"></param>
	/// <param name="height"></param>
	/// <param name="colour_top"></param>
	/// <param name="colour_bottom"></param>
	public void DebugRect(ResourceManager.Textures texture_id, UtilsPixelModes pixelMode, Vector2 center, float angle, float width, float height, Color colour_top, Color colour_bottom)
	{
		// A zero or negative size draws nothing.
		if (width <= 0.0f || height <= 0.0f)
		{
			return;
		}

		if (colour_top.a != 1.0f)
		{
			colour_top.PreMultiplyAlpha();
		}
		if (colour_bottom.a != 1.0f)
		{
			colour_bottom.PreMultiplyAlpha();
		}

		// Uses the Utils shader; the texture page is resolved the same way as in the sprite calls.
		int shaderIndex = (int)Shaders.Utils;
		ResourceManager.TextureInfo textureInfo = App.sResourceManager.GetTextureInfo((int)texture_id);

		int texture_index = textureInfo.mTexturePage;

		Batch layerBatch = m_CurrentLayer.GetBatch(shaderIndex, texture_index);
		if (layerBatch == null)
		{
			return;
		}

		float[] vertices;
		float[] colours;
		float[] normals;
		float[] texcoords;
		layerBatch.GetArrays(out vertices, out colours, out normals, out texcoords);
		int vi = layerBatch.VertexIndex;
		int ci = layerBatch.ColourIndex;
		int ni = layerBatch.NormalIndex;
		int ti = layerBatch.TextureIndex;

		// Full sizes become half sizes; for example 4 x 2 becomes ±2 by ±1 around the centre.
		width /= 2;
		height /= 2;

		PutPosition4_XYWT(center, width, (int)(UtilsDrawTypes.RotateCenterHotspot), vertices, vi);
		PutColour4_SE(colour_top, colour_bottom, colours, ci);
		// Rotation and ±half height go in the normal's first and third components; the middle
		// component is left as it was.
		PutNormal3_RH(angle, height, normals, ni);
		// The pixel mode travels as the third texture coordinate of every vertex.
		PutTexCoord3_UVP(textureInfo, texcoords, (int)pixelMode, ti);

		layerBatch.PushElements();
	}

	//
	public void DebugLine(Vector2 start, Vector2 end, CoordSystems coordSystem = CoordSystems.Game)
	{
		Color colour = new Color(1.0f, 0, 0, 0.5f);
		DebugLine(start, end, colour, coordSystem);
	}

	public void DebugLine(Vector2 start, Vector2 end, Color colour, CoordSystems coordSystem = CoordSystems.Game)
	{
		float halfwidth;
		// Game mode needs App.sGame and its camera. The value computed in either branch is passed
		// on as the line width.
		if (coordSystem == CoordSystems.Game)
		{
			//	Draw a line that is approximately 1 pixel wide on screen
			halfwidth = App.sGame.mCamera.PixelToWorld(1.0f);
		}
		else
		{
			float screenWidth = App.sScreenRect.Width;
			float screenHeight = App.sScreenRect.Height;
			// Folds the line angle into 0..π/2, so a horizontal line uses the screen height and a
			// vertical line the screen width. At 45° on a 960 x 544 screen, usedDimension = 544 +
			// 416 × 0.5 = 752, so the width is 1/752 of the screen.
			float absAngle = TTMathf.Abs(TTMathf.Atan2(end.y - start.y, end.x - start.x));
			if (absAngle >= (float)(Math.PI * 0.5))
			{
				absAngle = (float)Math.PI - absAngle;
			}
			float usedDimension = screenHeight + ((screenWidth - screenHeight) * (absAngle / (float)(Math.PI * 0.5)));
			halfwidth = (1.0f/TTMathf.Abs(usedDimension));
		}

		DebugLine(start, end, halfwidth, colour);
	}

	public void DebugLine(Vector2 start, Vector2 end, float width, Color colour_start, Color colour_end, CoordSystems coordSystem = CoordSystems.Game)
	{
		// Here width is in pixels. Game converts it with the camera; Normalised scales it by the
		// same angle-weighted pixel size as above.
		if (coordSystem == CoordSystems.Game)
		{
			//	Scale the pixel width into world space
			width = App.sGame.mCamera.PixelToWorld(width);
		}
		else
		{
			float screenWidth = App.sScreenRect.Width;
			float screenHeight = App.sScreenRect.Height;
			float absAngle = TTMathf.Abs(TTMathf.Atan2(end.y - start.y, end.x - start.x));
			if (absAngle >= (float)(Math.PI * 0.5))
			{
				absAngle = (float)Math.PI - absAngle;
			}
			float usedDimension = screenHeight + ((screenWidth - screenHeight) * (absAngle / (float)(Math.PI * 0.5)));
			width *= (1.0f/TTMathf.Abs(usedDimension));
		}

		DebugLine(start, end, width, colour_start, colour_end);
	}

	public void DebugLine(Vector2 start, Vector2 end, float width)
	{
		Color colour = new Color(1.0f, 0, 0, 0.5f);
		DebugLine(start, end, width, colour);
	}

	public void DebugLine(Vector2 start, Vector2 end, float width, Color colour)
	{
		DebugLine(ResourceManager.Textures.DebugCircle, UtilsPixelModes.Colour, start, end, width, colour, colour);
	}

	public void DebugLine(Vector2 start, Vector2 end, float width, Color colour_start, Color colour_end)
	{
		DebugLine(ResourceManager.Textures.DebugCircle, UtilsPixelModes.Colour, start, end, width, colour_start, colour_end);
	}

	public void DebugLine(ResourceManager.Textures texture_id, UtilsPixelModes pixelMode, Vector2 start, Vector2 end, float width, Color colour_start, Color colour_end)
	{
		// A width at or below 0.001 draws nothing, as does a line shorter than about 0.0032.
		if (width <= 0.001f)
		{
			return;
		}

		//	line has no length? Alternative would be to draw from 'centre/hotspot' same as Sprite function
		Vector2 deltaStartEnd = start - end;
		if (deltaStartEnd.x * deltaStartEnd.x + deltaStartEnd.y * deltaStartEnd.y < 0.00001f)
		{
			return;
		}

		if (colour_start.a != 1.0f)
		{
			colour_start.PreMultiplyAlpha();
		}
		if (colour_end.a != 1.0f)
		{
			colour_end.PreMultiplyAlpha();
		}

		int shaderIndex = (int)Shaders.Utils;
		ResourceManager.TextureInfo textureInfo = App.sResourceManager.GetTextureInfo((int)texture_id);
		int texture_index = textureInfo.mTexturePage;


		Batch layerBatch = m_CurrentLayer.GetBatch(shaderIndex, texture_index);
		if (layerBatch == null)
		{
			return;
		}

		float[] vertices;
		float[] colours;
		float[] normals;
		float[] texcoords;
		layerBatch.GetArrays(out vertices, out colours, out normals, out texcoords);
		int vi = layerBatch.VertexIndex;
		int ci = layerBatch.ColourIndex;
		int ni = layerBatch.NormalIndex;
		int ti = layerBatch.TextureIndex;

		// The shader receives half the width; for example width 0.02 gives ±0.01 around the line.
		width /= 2;

		// Uses Utils draw type 1, with end - start and the 0/1 end flag in the normal.
		PutPosition4_XYWT(start, width, (int)UtilsDrawTypes.LineStartEnd, vertices, vi);
		PutColour4_SE(colour_start, colour_end, colours, ci);
		PutNormal3_DSE(end - start, normals, ni);
		PutTexCoord3_UVP(textureInfo, texcoords, (int)pixelMode, ti);
		layerBatch.PushElements();
	}

	public void DebugBox(Vector2 start, Vector2 size, CoordSystems coordSystem = CoordSystems.Game)
	{
		Color colour = new Color(1.0f, 0, 0, 0.5f);
		DebugBox(start, size, colour, coordSystem);
	}

	public void DebugBox(Vector2 start, Vector2 size, Color colour, CoordSystems coordSystem = CoordSystems.Game)
	{
		float width;
		if (coordSystem == CoordSystems.Game)
		{
			//	Draw a line that is approximately 1 pixel wide on screen
			width = App.sGame.mCamera.PixelToWorld(1.0f);
		}
		else
		{
			// Normalised boxes use one screen-height pixel for all four edges, whatever their
			// direction.
			float screenHeight = App.sScreenRect.Height;
			width = (1.0f/screenHeight);
		}

		DebugBox(start, size, width, colour);
	}

	public void DebugBox(Vector2 start, Vector2 size, float width)
	{
		Color colour = new Color(1.0f, 0, 0, 0.5f);
		DebugBox(start, size, width, colour);
	}

	public void DebugBox(Vector2 start, Vector2 size, float width, Color colour)
	{
		// Each edge is moved inward by half the line width, so the box stays inside start..start +
		// size. With start (0, 0), size (10, 6) and width 2 the edges run (0,1)→(10,1),
		// (9,0)→(9,6), (10,5)→(0,5) and (1,6)→(1,0), giving bands y 0..2, x 8..10, y 4..6 and x
		// 0..2.
		float halfwidth = width/2.0f;
		Vector2 end;

		start.y += halfwidth;
		end = start + new Vector2(size.x, 0.0f);
		DebugLine(start, end, width, colour);

		start = end;
		start.x -= halfwidth;
		start.y -= halfwidth;
		end = start + new Vector2(0.0f, size.y);
		DebugLine(start, end, width, colour);

		start = end;
		start.x += halfwidth;
		start.y -= halfwidth;
		end = start + new Vector2(-size.x, 0.0f);
		DebugLine(start, end, width, colour);

		start = end;
		start.x += halfwidth;
		start.y += halfwidth;
		end = start + new Vector2(0.0f, -size.y);
		DebugLine(start, end, width, colour);
	}

	[Flags]
	public enum Anchor
	{
		/// <summary>
		/// Flag bits: combine one horizontal value with one vertical value, for example Center |
		/// Middle.
		/// </summary>
		Left	= 0x00000001,
		Center	= 0x00000002,
		Right	= 0x00000004,

		Top		= 0x00000008,
		Middle	= 0x00000010,
		Bottom	= 0x00000020,
	}

	public void DebugText(string text, CoordSystems coordSystem, Vector2 position, Drawing.Anchor anchor = Anchor.Left | Anchor.Top)
	{
		Color colour = Color.white;
		DebugText(text, coordSystem, position, colour, anchor);
	}

	//
	public void DebugText(string text, CoordSystems coordSystem, Vector2 position, Color colour, Drawing.Anchor anchor = Anchor.Left | Anchor.Top)
	{
		// Empty text draws nothing; null text throws on Length.
		if (text.Length < 1)
		{
			return;
		}

		// The colour is premultiplied once here; tag colours below are scaled by the same alpha
		// instead.
		if (colour.a < 1.0f)
		{
			colour.PreMultiplyAlpha();
		}

		//	Colour restored by the '!' tag
		Color reset_colour = colour;

		int shaderIndex = (int)Shaders.ColouredTexture;
		float[] vertices = null;
		float[] colours = null;
		float[] normals = null;
		float[] texcoords = null;

		// Keyed by the DebugFont texture itself, not by a texture page.
		Batch layerBatch = m_CurrentLayer.GetBatch(shaderIndex, (int)ResourceManager.Textures.DebugFont);
		if (layerBatch == null)
		{
			return;
		}

		layerBatch.GetArrays(out vertices, out colours, out normals, out texcoords);
		int vi = layerBatch.VertexIndex;
		int ci = layerBatch.ColourIndex;
		int ti = layerBatch.TextureIndex;

		// Each glyph quad is 8 x 8 screen pixels, and rows are 9 pixels apart.
		float fontPageWidth = 8.0f;
		float fontPageHeight = 8.0f;

		float rowHeight = fontPageHeight + 1.0f;		//	One pixel gap between rows

		// Size of one glyph cell in texture coordinates, as supplied by ResourceManager.
		float textureWidth = (float)App.sResourceManager.mDebugFontCharTextureWidth;
		float textureHeight = (float)App.sResourceManager.mDebugFontCharTextureHeight;

		//	Screen inverted
		Vector2 pixelSize;
		if (coordSystem == CoordSystems.Normalised)
		{
			// Normalised: one pixel is a fraction of the screen. Game: one pixel in world units
			// from the camera, the same value for x and y.
			pixelSize = new Vector2(1.0f / (float)App.sScreenRect.Width, 1.0f/(float)App.sScreenRect.Height);
		}
		else
		{
			pixelSize = new Vector2(App.sGame.mCamera.PixelToWorld(1.0f), App.sGame.mCamera.PixelToWorld(1.0f));
		}
		float pixelSizeX = fontPageWidth * pixelSize.x;
		float pixelSizeY = fontPageHeight * pixelSize.y;
		float rowSpacing = rowHeight * pixelSize.y;

		// Left | Top needs no measuring, because the text grows toward +x and +y from position.
		// Otherwise Center takes precedence over Right and Middle over Bottom; for example a
		// measured width of 0.2 with Center moves x back by 0.1.
		if ((anchor & Anchor.Left) == 0 || (anchor & Anchor.Top) == 0)
		{
			Vector2 size = App.sResourceManager.DebugFontMeasureText(text);
			size.x *= pixelSize.x;
			size.y *= pixelSize.y;

			if ((anchor & Anchor.Center) != 0)
			{
				position.x -= size.x / 2.0f;
			}
			else
			if ((anchor & Anchor.Right) != 0)
			{
				position.x -= size.x;
			}

			if ((anchor & Anchor.Middle) != 0)
			{
				position.y -= size.y / 2;
			}
			else
			if ((anchor & Anchor.Bottom) != 0)
			{
				position.y -= size.y;
			}
		}

		// xstart is kept so that each '\n' returns to the anchored left edge.
		float xstart = position.x;
		float x = xstart;
		float y = position.y;

		for (int index = 0; index < text.Length; index++)
		{
			int character = text[index];
			int char_index;

			// Codes 32 to 125 map to glyphs 0 to 93; for example 'A' (65) gives glyph 33. '~'
			// (126) is handled below as the start of a tag.
			if (character >= 32 && character < 126)
			{
				char_index = character - 32;
			}
			else
			if (character == '~')
			{
				//	Tag, e.g. ~Cr~
				character = text[++index];

				// Colour tags take the form ~Cx~ with one letter, ~C!~ to restore the caller's
				// colour, or ~C#rgb~ with three hex digits.
				if (character == 'C')
				{
					//	Take character after
					character = text[++index];

					bool colour_tag = true;
					if (character == 'r')
					{
						//	Red
						colour = Color.red;
					}
					else
					if (character == 'g')
					{
						//	Green
						colour = Color.green;
					}
					else
					if (character == 'b')
					{
						//	Blue
						colour = Color.blue;
					}
					else
					if (character == 'd')
					{
						//	Dark Grey
						colour = Color.grey;
					}
					else
					if (character == 'm')
					{
						//	Magenta
						colour = Color.magenta;
					}
					else
					if (character == 'p')
					{
						//	Purple
						colour = Color.magenta;
					}
					else
					if (character == 'c')
					{
						//	Cyan
						colour = Color.cyan;
					}
					else
					if (character == 'b')
					{
						//	Black
						colour = Color.black;
					}
					else
					if (character == 'w')
					{
						//	White
						colour = Color.white;
					}
					else
					if (character == 'y')
					{
						//	Yellow
						colour = Color.yellow;
					}
					else
					if (character == '!')
					{
						//	Reset
						colour = reset_colour;
						// ~C!~ restores the colour that was already premultiplied, so it is not
						// scaled again.
						colour_tag = false;
					}
					else
					if (character == '#')
					{
						//	#rgb
						char digit1 = text[++index];
						char digit2 = text[++index];
						char digit3 = text[++index];

						// Each hex digit 0..F is scaled to 0..1; for example '8' gives 8/15 ≈ 0.53
						// and 'F' gives 1.0.
						float colour_red	= int.Parse(digit1.ToString(), System.Globalization.NumberStyles.HexNumber) / 15.0f;
						float colour_green	= int.Parse(digit2.ToString(), System.Globalization.NumberStyles.HexNumber) / 15.0f;
						float colour_blue	= int.Parse(digit3.ToString(), System.Globalization.NumberStyles.HexNumber) / 15.0f;

						colour = new Color(colour_red, colour_green, colour_blue);
					}
					else
					{
						//	Not a valid colour
						colour_tag = false;
					}

					if (colour_tag)
					{
						// Tag colours are multiplied by the caller's alpha so that tagged text
						// keeps the same transparency as the rest.
						colour *= reset_colour.a;
					}
				}

				//	Skip to the closing '~'
				while (character != '~' && index < text.Length)
				{
					character = text[++index];
				}

				// The while loop above stops on the closing '~', and this continue steps past it.
				// No tag characters are drawn, and tags other than C are consumed the same way.
				continue;
			}
			else
			if (character == '\t')
			{
				// A tab draws glyph 0, which is one space wide.
				char_index = 0;
			}
			else
			{
				// Carriage returns are dropped. Any other character, including '\n', control codes
				// and codes 127 and above, becomes glyph 31, the '?' slot (63 - 32); '\n' is then
				// caught below.
				if (character == '\r')
				{
					continue;
				}

				char_index = 31;
			}

			// A newline draws nothing.
			if (character != '\n')
			{
				// The font texture is a grid of 16 glyphs per row; for example glyph 33 sits at
				// column 1, row 2.
				int fontCharX = char_index % 16;
				int fontCharY = char_index / 16;

				float textureX = textureWidth * fontCharX;
				float textureY = textureHeight * fontCharY;

				//	Quad
				vertices[vi + 0] = vertices[vi + 2] = x + pixelSizeX;
				// Vertex order is (x + w, y + h), (x + w, y), (x, y + h), (x, y), matching the
				// texcoords below.
				vertices[vi + 1] = vertices[vi + 5] = y + pixelSizeY;
				vertices[vi + 3] = vertices[vi + 7] = y;
				vertices[vi + 4] = vertices[vi + 6] = x;

				colours[ci + 0] = colours[ci + 4] = colours[ci + 8] = colours[ci + 12] = colour.r;
				colours[ci + 1] = colours[ci + 5] = colours[ci + 9] = colours[ci + 13] = colour.g;
				colours[ci + 2] = colours[ci + 6] = colours[ci + 10] = colours[ci + 14] = colour.b;
				colours[ci + 3] = colours[ci + 7] = colours[ci + 11] = colours[ci + 15] = colour.a;

				texcoords[ti + 0] = texcoords[ti + 2] = textureX + textureWidth;
				texcoords[ti + 1] = texcoords[ti + 5] = textureY + textureHeight;
				texcoords[ti + 3] = texcoords[ti + 7] = textureY;
				texcoords[ti + 6] = texcoords[ti + 4] = textureX;

				// This overload takes the arrays by ref so it can hand back new arrays if the
				// batch grows. False means there is no room, and the rest of the text is dropped.
				if (!layerBatch.PushElements(ref vertices, ref colours, ref normals, ref texcoords))
				{
					//	Could not create a new batch
					return;
				}

				// Advances by the glyph's kerning width plus a one-pixel gap.
				x += (ResourceManager.DebugFontKerningData[char_index] + 1) * pixelSize.x;
			}
			else
			{
				// New line: back to the starting column and one row further along +y.
				x = xstart;
				y += rowSpacing;
			}

			// Offsets are read again because PushElements moved them; after a newline they are
			// read again unchanged, ready for the next character.
			vi = layerBatch.VertexIndex;
			ci = layerBatch.ColourIndex;
			ti = layerBatch.TextureIndex;
		}
	}

	//
	//	Primitive helpers
	//
	void	PutPosition4_XYWT(Vector2 position, float halfWidth, int type, float[] vertices, int vi)
	{
		//	x, y, w, type
		vertices[vi + 0] = position.x;
		// All four vertices share position and type and differ only in the sign of the half width
		// (+, +, -, -), so the corners are formed from per-vertex values in the shader.
		vertices[vi + 1] = position.y;
		vertices[vi + 2] = halfWidth;
		vertices[vi + 3] = type;
	
		vertices[vi + 4] = position.x;
		vertices[vi + 5] = position.y;
		vertices[vi + 6] = halfWidth;
		vertices[vi + 7] = type;

		vertices[vi + 8] = position.x;
		vertices[vi + 9] = position.y;
		vertices[vi + 10] = -halfWidth;
		vertices[vi + 11] = type;

		vertices[vi + 12] = position.x;
		vertices[vi + 13] = position.y;
		vertices[vi + 14] = -halfWidth;
		vertices[vi + 15] = type;
	}

	void	PutPosition4_XYWH(Vector2 position, float halfWidth, float halfHeight, float[] vertices, int vi)
	{
		//	x, y, w, h
		vertices[vi + 0] = position.x;
		// Explicit corners in w and h: (+w, +h), (+w, -h), (-w, +h), (-w, -h). This is the same
		// order the other helpers produce.
		vertices[vi + 1] = position.y;
		vertices[vi + 2] = halfWidth;
		vertices[vi + 3] = halfHeight;

		vertices[vi + 4] = position.x;
		vertices[vi + 5] = position.y;
		vertices[vi + 6] = halfWidth;
		vertices[vi + 7] = -halfHeight;

		vertices[vi + 8] = position.x;
		vertices[vi + 9] = position.y;
		vertices[vi + 10] = -halfWidth;
		vertices[vi + 11] = halfHeight;

		vertices[vi + 12] = position.x;
		vertices[vi + 13] = position.y;
		vertices[vi + 14] = -halfWidth;
		vertices[vi + 15] = -halfHeight;
	}

	void	PutPosition4_SEWT(Vector2 start, Vector2 end, float startHalfWidth, float endHalfWidth, int type, float[] vertices, int vi)
	{
		//	Start / end / width / type
		vertices[vi + 0] = start.x;
		// Vertices 0 and 2 sit at start with ±startHalfWidth; vertices 1 and 3 sit at end with
		// ±endHalfWidth.
		vertices[vi + 1] = start.y;
		vertices[vi + 2] = startHalfWidth;
		vertices[vi + 3] = type;

		vertices[vi + 4] = end.x;
		vertices[vi + 5] = end.y;
		vertices[vi + 6] = endHalfWidth;
		vertices[vi + 7] = type;

		vertices[vi + 8] = start.x;
		vertices[vi + 9] = start.y;
		vertices[vi + 10] = -startHalfWidth;
		vertices[vi + 11] = type;

		vertices[vi + 12] = end.x;
		vertices[vi + 13] = end.y;
		vertices[vi + 14] = -endHalfWidth;
		vertices[vi + 15] = type;
	}

	void	PutNormal3_ROH(float rotation, float height, float offset, float[] normals, int ni)
	{
		//	rotation, height, offset
		normals[ni++] = rotation; normals[ni++] = height;	normals[ni++] = offset;
		// The height sign runs +, -, +, -, pairing with the width signs to give each vertex a
		// corner. Rotation and offset are the same on all four vertices.
		normals[ni++] = rotation; normals[ni++] = -height;	normals[ni++] = offset;
		normals[ni++] = rotation; normals[ni++] = height;	normals[ni++] = offset;
		normals[ni++] = rotation; normals[ni++] = -height;	normals[ni++] = offset;
	}

	void	PutNormal3_DSE(Vector2 delta, float[] normals, int ni)
	{
		//	delta x, delta y, start (0) / end (1)
		normals[ni++] = delta.x; normals[ni++] = delta.y;	normals[ni++] = 0.0f;
		// The third component flags start (0) on vertices 0 and 2 and end (1) on vertices 1 and 3,
		// matching the position helpers.
		normals[ni++] = delta.x; normals[ni++] = delta.y;	normals[ni++] = 1.0f;
		normals[ni++] = delta.x; normals[ni++] = delta.y;	normals[ni++] = 0.0f;
		normals[ni++] = delta.x; normals[ni++] = delta.y;	normals[ni++] = 1.0f;
	}

	void	PutNormal3_H(float height, float[] normals, int ni)
	{
		// Writes only the first of each vertex's three normal floats; the other two keep whatever
		// the array already held.
		normals[ni++] = height;		ni += (2); 
		normals[ni++] = -height;	ni += (2);
		normals[ni++] = height;		ni += (2);
		normals[ni++] = -height;
	}


	void	PutNormal3_EVP(Vector2 edgeVector, float perspective, float[] normals, int ni)
	{
		// Start vertices get a texture scale of 1; end vertices get the width ratio computed in
		// TaperedLine.
		normals[ni + 0] = edgeVector.x;	normals[ni + 1] = edgeVector.y;	normals[ni + 2] = 1.0f;
		normals[ni + 3] = edgeVector.x;	normals[ni + 4] = edgeVector.y;	normals[ni + 5] = perspective;		//	texture coords scale
		normals[ni + 6] = edgeVector.x;	normals[ni + 7] = edgeVector.y;	normals[ni + 8] = 1.0f;
		normals[ni + 9] = edgeVector.x;	normals[ni + 10] = edgeVector.y;	normals[ni + 11] = perspective;
	}

	void	PutNormal3_EVT(Vector2 edgeVector, float[] normals, int ni)
	{
		// Cap flag 0 on vertices 0 and 2, and 1 on vertices 1 and 3.
		normals[ni + 0] = edgeVector.x;	normals[ni + 1] = edgeVector.y;	normals[ni + 2] = 0.0f;
		normals[ni + 3] = edgeVector.x;	normals[ni + 4] = edgeVector.y;	normals[ni + 5] = 1.0f;
		normals[ni + 6] = edgeVector.x;	normals[ni + 7] = edgeVector.y;	normals[ni + 8] = 0.0f;
		normals[ni + 9] = edgeVector.x;	normals[ni + 10] = edgeVector.y;	normals[ni + 11] = 1.0f;
	}
	
	void	PutNormal3_RH(float rotation, float halfHeight, float[] normals, int ni)
	{
		//	rotation, unused, height
		normals[ni++] = rotation; ni++;	normals[ni++] = halfHeight;
		normals[ni++] = rotation; ni++;	normals[ni++] = -halfHeight;
		normals[ni++] = rotation; ni++;	normals[ni++] = halfHeight;
		normals[ni++] = rotation; ni++;	normals[ni++] = -halfHeight;
	}
	
	void	PutColour4_SE(Color start, Color end, float[] colours, int ci)
	{
		// The second argument goes on vertices 0 and 2, the first on vertices 1 and 3. With the
		// sprite helpers this puts the first colour on the -height vertices and the second on the
		// +height ones.
		colours[ci + 0] = end.r;	colours[ci + 1] = end.g;	colours[ci + 2] = end.b;	colours[ci + 3] = end.a;
		colours[ci + 4] = start.r;	colours[ci + 5] = start.g;	colours[ci + 6] = start.b;	colours[ci + 7] = start.a;
		colours[ci + 8] = end.r;	colours[ci + 9] = end.g;	colours[ci + 10] = end.b;	colours[ci + 11] = end.a;
		colours[ci + 12] = start.r;	colours[ci + 13] = start.g;	colours[ci + 14] = start.b;	colours[ci + 15] = start.a;
	}

	void	PutTexCoord2_UV(ResourceManager.TextureInfo textureInfo, float[] texcoords, int ti)
	{
		// uEnd pairs with +w and vEnd with +h, so the vertex order (+,+), (+,-), (-,+), (-,-) maps
		// the sprite's atlas rectangle onto the quad.
		texcoords[ti++] = textureInfo.mUVEnd.x;		texcoords[ti++] = textureInfo.mUVEnd.y;
		texcoords[ti++] = textureInfo.mUVEnd.x;		texcoords[ti++] = textureInfo.mUVStart.y;
		texcoords[ti++] = textureInfo.mUVStart.x;	texcoords[ti++] = textureInfo.mUVEnd.y;
		texcoords[ti++] = textureInfo.mUVStart.x;	texcoords[ti++] = textureInfo.mUVStart.y;
	}
	
	void	PutTexCoord3_UVP(ResourceManager.TextureInfo textureInfo, float[] texcoords, int pixelMode, int ti)
	{
		// Same mapping, plus the pixel mode in the third component.
		texcoords[ti++] = textureInfo.mUVEnd.x;		texcoords[ti++] = textureInfo.mUVEnd.y;		texcoords[ti++] = pixelMode;
		texcoords[ti++] = textureInfo.mUVEnd.x;		texcoords[ti++] = textureInfo.mUVStart.y;	texcoords[ti++] = pixelMode;
		texcoords[ti++] = textureInfo.mUVStart.x;	texcoords[ti++] = textureInfo.mUVEnd.y;		texcoords[ti++] = pixelMode;
		texcoords[ti++] = textureInfo.mUVStart.x;	texcoords[ti++] = textureInfo.mUVStart.y;	texcoords[ti++] = pixelMode;
	}


	//
	public void RenderBatches()
	{
		// && binds tighter than ||. This block therefore runs when logging is on and a request is
		// pending, or on every frame in developer mode, to record the stats line.
		if (TTDebug.Logging && m_LogBatches || TTDebug.DeveloperMode)
		{
			// Full per-batch logging needs TTDebug.Logging plus either the one-shot request or a
			// running, unfrozen game with DrawMetrics on. Otherwise only the totals stat line is
			// recorded.
			LogBatches(TTDebug.Logging && (m_LogBatches || (App.sGame != null && !App.sGame.IsFrozen && App.sDebugRenderOptions.DrawMetrics)));
			m_LogBatches = false;
		}

		GraphicsContext render = App.sGraphics;

		// lastShader and lastTexture let the loops skip state changes that would repeat the
		// current state. lastTexture carries over across all three passes.
		ShaderProgram lastShader = null;
		int lastTexture = -1;

		//	World space

		Matrix4 projection		= (App.sGame == null) ? Matrix4.Identity : App.sGame.mCamera.mProjectionMatrix;
		float aspectRatio		= 1.0f;

		for (int layerIndex = 0; layerIndex < (int)Layers.ScreenSpaceStart; layerIndex++)
		{
			BatchedLayer layer = (m_Layers[layerIndex]) as BatchedLayer;

			// Shader groups draw in the order each was first used on this layer, and the texture
			// batches within a group draw in creation order.
			foreach (BatchedLayer.ShaderBatches shaderBatches in layer.m_ShaderBatchesList)
			{
				//	Initialise state to shader for batch group
				bool stateInitialised = false;

				foreach (BatchedLayer.ShaderBatches.RenderBatch renderBatch in shaderBatches.m_RenderBatches)
				{
					Batch layerBatch = renderBatch.m_Batch;
					if (layerBatch.Empty)
					{
						continue;
					}
					
					// A shader is bound only for a group with at least one non-empty batch, and
					// only on the first such batch.
					if (!stateInitialised)
					{
						ShaderProgram program = m_ShaderInfos[shaderBatches.m_ShaderIndex].m_Program;
						if (program != lastShader)
						{
							render.SetShaderProgram(program);
							// Uniforms are uploaded only when the program changes. lastShader is
							// cleared at each pass change below so the new projection is sent.
							program.SetUniformValue(0, ref projection);
							program.SetUniformValue(1, aspectRatio);

							lastShader = program;
						}

						stateInitialised = true;
					}

					if (renderBatch.m_TextureIndex != lastTexture)
					{
						lastTexture = renderBatch.m_TextureIndex;
						render.SetTexture(0, App.sResourceManager.GetTexture(renderBatch.m_TextureIndex));
					}

					layerBatch.Render(true);
				}
			}
		}

		//	Screen space
		projection	= Matrix4.Ortho(0.0f, 1.0f, 1.0f, 0.0f, 0.0f, (float)(0x00008000));
		aspectRatio	= App.sDisplaySettings.AspectRatio();
		lastShader	= null;

		// Screen layers run from ScreenSpaceStart up to SystemStart.
		for (int layerIndex = (int)Layers.ScreenSpaceStart; layerIndex < (int)Layers.SystemStart; layerIndex++)
		{
			BatchedLayer layer = (m_Layers[layerIndex]) as BatchedLayer;

			foreach (BatchedLayer.ShaderBatches shaderBatches in layer.m_ShaderBatchesList)
			{
				//	Initialise state to shader for batch group
				bool stateInitialised = false;

				foreach (BatchedLayer.ShaderBatches.RenderBatch renderBatch in shaderBatches.m_RenderBatches)
				{
					Batch layerBatch = renderBatch.m_Batch;
					if (layerBatch.Empty)
					{
						continue;
					}

					if (!stateInitialised)
					{
						ShaderProgram program = m_ShaderInfos[shaderBatches.m_ShaderIndex].m_Program;
						if (program != lastShader)
						{
							render.SetShaderProgram(program);
							program.SetUniformValue(0, ref projection);
							program.SetUniformValue(1, aspectRatio);

							lastShader = program;
						}

						stateInitialised = true;
					}

					if (renderBatch.m_TextureIndex != lastTexture)
					{
						lastTexture = renderBatch.m_TextureIndex;
						render.SetTexture(0, App.sResourceManager.GetTexture(renderBatch.m_TextureIndex));
					}

					layerBatch.Render(true);
				}
			}
		}


		//	Immediate mode batches

		lastShader	= null;
		
		// Immediate layers reuse the screen projection and aspect ratio and draw their pass
		// batches in the order they were recorded.
		for (int layerIndex = (int)Layers.SystemStart; layerIndex < (int)Layers.Max; layerIndex++)
		{
			ImmediateLayer layer = (m_Layers[layerIndex]) as ImmediateLayer;

			foreach (ImmediateLayer.PassBatch passBatch in layer.m_PassBatchesList)
			{
				//	Scissor state
				if (passBatch.m_ScissorChanged)
				{
					//	The state for the batch has changed. As we are rendering immediate mode, we
					//	only care if a new state has been set
					if (passBatch.m_ScissorEnabled)
					{
						// Scissor is applied only on batches where it changed; batches without a
						// change keep the previous state.
						if (!render.IsEnabled(EnableMode.ScissorTest))
						{
							render.Enable(EnableMode.ScissorTest, true);
						}
						render.SetScissor(passBatch.m_ScissorX, passBatch.m_ScissorY, passBatch.m_ScissorWidth, passBatch.m_ScissorHeight);
					}
					else
					{
						render.Enable(EnableMode.ScissorTest, false);
					}
				}

				//	Batches (could be null when custom state batches are added)
				Batch layerBatch = passBatch.m_Batch;
				// Scissor-only pass batches created by SetStateScissor can have no batch.
				if (layerBatch == null)
				{
					continue;
				}

				if (!layerBatch.Empty)
				{
					ShaderProgram program = m_ShaderInfos[passBatch.m_ShaderIndex].m_Program;
					if (program != lastShader)
					{
						render.SetShaderProgram(program);
						program.SetUniformValue(0, ref projection);
						program.SetUniformValue(1, aspectRatio);

						lastShader = program;
					}

					if (passBatch.m_TextureIndex != lastTexture)
					{
						lastTexture = passBatch.m_TextureIndex;
						render.SetTexture(0, App.sResourceManager.GetTexture(passBatch.m_TextureIndex));
					}

					layerBatch.Render(true);
				}
			}

			// Scissor is turned off at the end of each layer so that it does not carry into the
			// next layer.
			if (render.IsEnabled(EnableMode.ScissorTest))
			{
				render.Enable(EnableMode.ScissorTest, false);
			}
		}
	
		for (int layerIndex = (int)Layers.SystemStart; layerIndex < (int)Layers.Max; layerIndex++)
		{
			ImmediateLayer layer = (m_Layers[layerIndex]) as ImmediateLayer;
			// Zeroes the layer's scissor ID to match the global reset below.
			layer.ResetLayer();
			
			//	Dump pass batches back into reusable state
			for (int i = layer.m_PassBatchesList.Count - 1; i >= 0; i--)
			{
				// Pushing in reverse makes Pop hand the pass batches back in their original order
				// next frame, with their Batch objects kept for reuse.
				layer.m_InactivePassBatches.Push(layer.m_PassBatchesList[i]);
			}
			layer.m_PassBatchesList.Clear();
			// Set to null so the next GetBatch starts a fresh pass.
			layer.m_CurrentPassBatch = null;
		}

		// Resets the global scissor ID and enabled flag. With every layer's ID also at 0, the next
		// frame's first GetBatch sees no pending change.
		ImmediateLayer.Reset();
	}

	//
	public void Rect	(int texture_index, Vector2 tl, Vector2 br, float border, Color colour)
	{
		// Converts the corners to a centre and size; for example tl (0.1, 0.2) and br (0.5, 0.4)
		// give width 0.4, height 0.2 and centre (0.3, 0.3).
		float width = br.x - tl.x;
		float height = br.y - tl.y;

		Rect(texture_index, new Vector2(tl.x + (width * 0.5f), tl.y + (height * 0.5f)), width, height, border, colour);
	}

	//
	public void Rect	(int texture_index, Vector2 centre, float width, float height, float border, Color colour)
	{
		// Builds nine quads: the body, four border strips and four corners. A zero or negative
		// size draws nothing.
		if (width <= 0.0f || height <= 0.0f)
		{
			return;
		}

		if (colour.a < 1.0f)
		{
			// A fully transparent colour draws nothing.
			if (colour.a == 0.0f)
			{
				return;
			}

			colour.PreMultiplyAlpha();
		}

		int shaderIndex = (int)Shaders.ColouredTexture;

		float[] vertices = null;
		float[] colours = null;
		float[] normals = null;
		float[] texcoords = null;
		// texture_index is used as given and is not mapped to a texture page.
		Batch layerBatch = m_CurrentLayer.GetBatch(shaderIndex, texture_index);
		if (layerBatch == null)
		{
			return;
		}

		layerBatch.GetArrays(out vertices, out colours, out normals, out texcoords);
		int vi = layerBatch.VertexIndex;
		int ci = layerBatch.ColourIndex;
		int ti = layerBatch.TextureIndex;

		float miny = centre.y - (height * 0.5f);
		float maxy = centre.y + (height * 0.5f);
		float minx = centre.x - (width * 0.5f);
		float maxx = centre.x + (width * 0.5f);

		//	Primitive 1 => Main body
		colours[ci + 0] = colours[ci + 4] = colours[ci + 8] = colours[ci + 12] = colour.r;
		colours[ci + 1] = colours[ci + 5] = colours[ci + 9] = colours[ci + 13] = colour.g;
		colours[ci + 2] = colours[ci + 6] = colours[ci + 10] = colours[ci + 14] = colour.b;
		colours[ci + 3] = colours[ci + 7] = colours[ci + 11] = colours[ci + 15] = colour.a;

		// Corner order is (maxx, maxy), (maxx, miny), (minx, maxy), (minx, miny), the same as the
		// other quads.
		vertices[vi + 0] = maxx;
		vertices[vi + 1] = maxy;
		vertices[vi + 2] = maxx;
		vertices[vi + 3] = miny;
		vertices[vi + 4] = minx;
		vertices[vi + 5] = maxy;
		vertices[vi + 6] = minx;
		vertices[vi + 7] = miny;

		// Every texcoord is 0.5, so the body samples only the centre of the texture.
		texcoords[ti + 0] = texcoords[ti + 1] = texcoords[ti + 2] = texcoords[ti + 3] = texcoords[ti + 4] = texcoords[ti + 5] = texcoords[ti + 6] = texcoords[ti + 7] = 0.5f;

		layerBatch.PushElements();

		vi = layerBatch.VertexIndex;
		ci = layerBatch.ColourIndex;
		ti = layerBatch.TextureIndex;

		//	Primitive 2 => Left border
		colours[ci + 0] = colours[ci + 4] = colours[ci + 8] = colours[ci + 12] = colour.r;
		colours[ci + 1] = colours[ci + 5] = colours[ci + 9] = colours[ci + 13] = colour.g;
		colours[ci + 2] = colours[ci + 6] = colours[ci + 10] = colours[ci + 14] = colour.b;
		colours[ci + 3] = colours[ci + 7] = colours[ci + 11] = colours[ci + 15] = colour.a;

		// The horizontal border width is divided by the display aspect ratio so it matches the
		// vertical border on screen; with aspect 1.5 and border 0.03, the side strips are 0.02
		// wide.
		float aspect_ratio = App.sDisplaySettings.AspectRatio();
		vertices[vi + 0] = minx;
		vertices[vi + 1] = maxy;
		vertices[vi + 2] = minx;
		vertices[vi + 3] = miny;
		vertices[vi + 4] = minx - border / aspect_ratio;
		vertices[vi + 5] = maxy;
		vertices[vi + 6] = minx - border / aspect_ratio;
		vertices[vi + 7] = miny;

		// The inner edge samples the centre (0.5) and the outer edge samples u = 0, so the strip
		// takes the texture's falloff from centre to edge.
		texcoords[ti + 0] = 0.5f;
		texcoords[ti + 1] = 0.5f;
		texcoords[ti + 2] = 0.5f;
		texcoords[ti + 3] = 0.5f;
		texcoords[ti + 4] = 0.0f;
		texcoords[ti + 5] = 0.5f;
		texcoords[ti + 6] = 0.0f;
		texcoords[ti + 7] = 0.5f;

		layerBatch.PushElements();

		vi = layerBatch.VertexIndex;
		ci = layerBatch.ColourIndex;
		ti = layerBatch.TextureIndex;

		//	Primitive 3 => Right border
		colours[ci + 0] = colours[ci + 4] = colours[ci + 8] = colours[ci + 12] = colour.r;
		colours[ci + 1] = colours[ci + 5] = colours[ci + 9] = colours[ci + 13] = colour.g;
		colours[ci + 2] = colours[ci + 6] = colours[ci + 10] = colours[ci + 14] = colour.b;
		colours[ci + 3] = colours[ci + 7] = colours[ci + 11] = colours[ci + 15] = colour.a;

		vertices[vi + 0] = maxx;
		vertices[vi + 1] = maxy;
		vertices[vi + 2] = maxx;
		vertices[vi + 3] = miny;
		vertices[vi + 4] = maxx + border / aspect_ratio;
		vertices[vi + 5] = maxy;
		vertices[vi + 6] = maxx + border / aspect_ratio;
		vertices[vi + 7] = miny;

		texcoords[ti + 0] = 0.5f;
		texcoords[ti + 1] = 0.5f;
		texcoords[ti + 2] = 0.5f;
		texcoords[ti + 3] = 0.5f;
		texcoords[ti + 4] = 0.0f;
		texcoords[ti + 5] = 0.5f;
		texcoords[ti + 6] = 0.0f;
		texcoords[ti + 7] = 0.5f;

		layerBatch.PushElements();

		vi = layerBatch.VertexIndex;
		ci = layerBatch.ColourIndex;
		ti = layerBatch.TextureIndex;

		//	Primitive 4 => Bottom border
		colours[ci + 0] = colours[ci + 4] = colours[ci + 8] = colours[ci + 12] = colour.r;
		colours[ci + 1] = colours[ci + 5] = colours[ci + 9] = colours[ci + 13] = colour.g;
		colours[ci + 2] = colours[ci + 6] = colours[ci + 10] = colours[ci + 14] = colour.b;
		colours[ci + 3] = colours[ci + 7] = colours[ci + 11] = colours[ci + 15] = colour.a;

		vertices[vi + 0] = maxx;
		vertices[vi + 1] = miny;
		vertices[vi + 2] = maxx;
		// Vertical borders use border without scaling; this one extends below miny.
		vertices[vi + 3] = miny - border;
		vertices[vi + 4] = minx;
		vertices[vi + 5] = miny;
		vertices[vi + 6] = minx;
		vertices[vi + 7] = miny - border;

		// v runs from 0.5 at the body edge to 0 at the outer edge.
		texcoords[ti + 0] = 0.5f;
		texcoords[ti + 1] = 0.5f;
		texcoords[ti + 2] = 0.5f;
		texcoords[ti + 3] = 0.0f;
		texcoords[ti + 4] = 0.5f;
		texcoords[ti + 5] = 0.5f;
		texcoords[ti + 6] = 0.5f;
		texcoords[ti + 7] = 0.0f;

		layerBatch.PushElements();

		vi = layerBatch.VertexIndex;
		ci = layerBatch.ColourIndex;
		ti = layerBatch.TextureIndex;

		//	Primitive 5 => Top border
		colours[ci + 0] = colours[ci + 4] = colours[ci + 8] = colours[ci + 12] = colour.r;
		colours[ci + 1] = colours[ci + 5] = colours[ci + 9] = colours[ci + 13] = colour.g;
		colours[ci + 2] = colours[ci + 6] = colours[ci + 10] = colours[ci + 14] = colour.b;
		colours[ci + 3] = colours[ci + 7] = colours[ci + 11] = colours[ci + 15] = colour.a;

		vertices[vi + 0] = maxx;
		vertices[vi + 1] = maxy;
		vertices[vi + 2] = maxx;
		// The top border extends above maxy.
		vertices[vi + 3] = maxy + border;
		vertices[vi + 4] = minx;
		vertices[vi + 5] = maxy;
		vertices[vi + 6] = minx;
		vertices[vi + 7] = maxy + border;

		texcoords[ti + 0] = 0.5f;
		texcoords[ti + 1] = 0.5f;
		texcoords[ti + 2] = 0.5f;
		texcoords[ti + 3] = 0.0f;
		texcoords[ti + 4] = 0.5f;
		texcoords[ti + 5] = 0.5f;
		texcoords[ti + 6] = 0.5f;
		texcoords[ti + 7] = 0.0f;

		layerBatch.PushElements();

		vi = layerBatch.VertexIndex;
		ci = layerBatch.ColourIndex;
		ti = layerBatch.TextureIndex;

		//	Primitive 6 => Bottom Left corner
		colours[ci + 0] = colours[ci + 4] = colours[ci + 8] = colours[ci + 12] = colour.r;
		colours[ci + 1] = colours[ci + 5] = colours[ci + 9] = colours[ci + 13] = colour.g;
		colours[ci + 2] = colours[ci + 6] = colours[ci + 10] = colours[ci + 14] = colour.b;
		colours[ci + 3] = colours[ci + 7] = colours[ci + 11] = colours[ci + 15] = colour.a;

		// Corners sample from (0.5, 0.5) at the inner corner to (0, 0) at the outer corner, so the
		// falloff bends around the corner.
		vertices[vi + 0] = minx;
		vertices[vi + 1] = miny;
		vertices[vi + 2] = minx;
		vertices[vi + 3] = miny - border;
		vertices[vi + 4] = minx - border / aspect_ratio;
		vertices[vi + 5] = miny;
		vertices[vi + 6] = minx - border / aspect_ratio;
		vertices[vi + 7] = miny - border;

		texcoords[ti + 0] = 0.5f;
		texcoords[ti + 1] = 0.5f;
		texcoords[ti + 2] = 0.5f;
		texcoords[ti + 3] = 0.0f;
		texcoords[ti + 4] = 0.0f;
		texcoords[ti + 5] = 0.5f;
		texcoords[ti + 6] = 0.0f;
		texcoords[ti + 7] = 0.0f;

		layerBatch.PushElements();

		vi = layerBatch.VertexIndex;
		ci = layerBatch.ColourIndex;
		ti = layerBatch.TextureIndex;

		//	Primitive 7 => Bottom right corner
		colours[ci + 0] = colours[ci + 4] = colours[ci + 8] = colours[ci + 12] = colour.r;
		colours[ci + 1] = colours[ci + 5] = colours[ci + 9] = colours[ci + 13] = colour.g;
		colours[ci + 2] = colours[ci + 6] = colours[ci + 10] = colours[ci + 14] = colour.b;
		colours[ci + 3] = colours[ci + 7] = colours[ci + 11] = colours[ci + 15] = colour.a;

		vertices[vi + 0] = maxx;
		vertices[vi + 1] = miny;
		vertices[vi + 2] = maxx;
		vertices[vi + 3] = miny - border;
		vertices[vi + 4] = maxx + border / aspect_ratio;
		vertices[vi + 5] = miny;
		vertices[vi + 6] = maxx + border / aspect_ratio;
		vertices[vi + 7] = miny - border;

		texcoords[ti + 0] = 0.5f;
		texcoords[ti + 1] = 0.5f;
		texcoords[ti + 2] = 0.5f;
		texcoords[ti + 3] = 0.0f;
		texcoords[ti + 4] = 0.0f;
		texcoords[ti + 5] = 0.5f;
		texcoords[ti + 6] = 0.0f;
		texcoords[ti + 7] = 0.0f;

		layerBatch.PushElements();
	
		vi = layerBatch.VertexIndex;
		ci = layerBatch.ColourIndex;
		ti = layerBatch.TextureIndex;

		//	Primitive 8 => Top Left corner
		colours[ci + 0] = colours[ci + 4] = colours[ci + 8] = colours[ci + 12] = colour.r;
		colours[ci + 1] = colours[ci + 5] = colours[ci + 9] = colours[ci + 13] = colour.g;
		colours[ci + 2] = colours[ci + 6] = colours[ci + 10] = colours[ci + 14] = colour.b;
		colours[ci + 3] = colours[ci + 7] = colours[ci + 11] = colours[ci + 15] = colour.a;

		vertices[vi + 0] = minx;
		vertices[vi + 1] = maxy;
		vertices[vi + 2] = minx;
		vertices[vi + 3] = maxy + border;
		vertices[vi + 4] = minx - border / aspect_ratio;
		vertices[vi + 5] = maxy;
		vertices[vi + 6] = minx - border / aspect_ratio;
		vertices[vi + 7] = maxy + border;

		texcoords[ti + 0] = 0.5f;
		texcoords[ti + 1] = 0.5f;
		texcoords[ti + 2] = 0.5f;
		texcoords[ti + 3] = 0.0f;
		texcoords[ti + 4] = 0.0f;
		texcoords[ti + 5] = 0.5f;
		texcoords[ti + 6] = 0.0f;
		texcoords[ti + 7] = 0.0f;

		layerBatch.PushElements();

		vi = layerBatch.VertexIndex;
		ci = layerBatch.ColourIndex;
		ti = layerBatch.TextureIndex;

		//	Primitive 9 => Top Right corner
		colours[ci + 0] = colours[ci + 4] = colours[ci + 8] = colours[ci + 12] = colour.r;
		colours[ci + 1] = colours[ci + 5] = colours[ci + 9] = colours[ci + 13] = colour.g;
		colours[ci + 2] = colours[ci + 6] = colours[ci + 10] = colours[ci + 14] = colour.b;
		colours[ci + 3] = colours[ci + 7] = colours[ci + 11] = colours[ci + 15] = colour.a;

		vertices[vi + 0] = maxx;
		vertices[vi + 1] = maxy;
		vertices[vi + 2] = maxx;
		vertices[vi + 3] = maxy + border;
		vertices[vi + 4] = maxx + border / aspect_ratio;
		vertices[vi + 5] = maxy;
		vertices[vi + 6] = maxx + border / aspect_ratio;
		vertices[vi + 7] = maxy + border;

		texcoords[ti + 0] = 0.5f;
		texcoords[ti + 1] = 0.5f;
		texcoords[ti + 2] = 0.5f;
		texcoords[ti + 3] = 0.0f;
		texcoords[ti + 4] = 0.0f;
		texcoords[ti + 5] = 0.5f;
		texcoords[ti + 6] = 0.0f;
		texcoords[ti + 7] = 0.0f;

		layerBatch.PushElements();
	}

	//
	public void Rect(int texture_index, Vector2 centre, float width, float height, Color colour)
	{
		// A single quad, the same as the body of the bordered Rect: a fill sampled from the
		// texture centre.
		if (width <= 0.0f || height <= 0.0f)
		{
			return;
		}

		if (colour.a < 1.0f)
		{
			if (colour.a == 0.0f)
			{
				return;
			}

			colour.PreMultiplyAlpha();
		}

		int shaderIndex = (int)Shaders.ColouredTexture;

		float[] vertices = null;
		float[] colours = null;
		float[] normals = null;
		float[] texcoords = null;
		Batch layerBatch = m_CurrentLayer.GetBatch(shaderIndex, texture_index);
		if (layerBatch == null)
		{
			return;
		}

		layerBatch.GetArrays(out vertices, out colours, out normals, out texcoords);
		int vi = layerBatch.VertexIndex;
		int ci = layerBatch.ColourIndex;
		int ti = layerBatch.TextureIndex;

		float miny = centre.y - (height * 0.5f);
		float maxy = centre.y + (height * 0.5f);
		float minx = centre.x - (width * 0.5f);
		float maxx = centre.x + (width * 0.5f);

		//	Primitive 1 => Main body
		colours[ci + 0] = colours[ci + 4] = colours[ci + 8] = colours[ci + 12] = colour.r;
		colours[ci + 1] = colours[ci + 5] = colours[ci + 9] = colours[ci + 13] = colour.g;
		colours[ci + 2] = colours[ci + 6] = colours[ci + 10] = colours[ci + 14] = colour.b;
		colours[ci + 3] = colours[ci + 7] = colours[ci + 11] = colours[ci + 15] = colour.a;

		vertices[vi + 0] = maxx;
		vertices[vi + 1] = maxy;
		vertices[vi + 2] = maxx;
		vertices[vi + 3] = miny;
		vertices[vi + 4] = minx;
		vertices[vi + 5] = maxy;
		vertices[vi + 6] = minx;
		vertices[vi + 7] = miny;

		texcoords[ti + 0] = texcoords[ti + 1] = texcoords[ti + 2] = texcoords[ti + 3] = texcoords[ti + 4] = texcoords[ti + 5] = texcoords[ti + 6] = texcoords[ti + 7] = 0.5f;

		layerBatch.PushElements();
	}

	//
	public void RectRounded(int texture_index, Vector2 centre, float width, float height, Color colour)
	{
		// Three quads: a body that samples the texture's vertical centre line, plus left and right
		// end caps that sample the texture's outer halves.
		if (width <= 0.0f || height <= 0.0f)
		{
			return;
		}

		if (colour.a < 1.0f)
		{
			if (colour.a == 0.0f)
			{
				return;
			}

			colour.PreMultiplyAlpha();
		}

		int shaderIndex = (int)Shaders.ColouredTexture;

		float[] vertices = null;
		float[] colours = null;
		float[] normals = null;
		float[] texcoords = null;
		Batch layerBatch = m_CurrentLayer.GetBatch(shaderIndex, texture_index);
		if (layerBatch == null)
		{
			return;
		}

		layerBatch.GetArrays(out vertices, out colours, out normals, out texcoords);
		int vi = layerBatch.VertexIndex;
		int ci = layerBatch.ColourIndex;
		int ti = layerBatch.TextureIndex;

		float miny = centre.y - (height * 0.5f);
		float maxy = centre.y + (height * 0.5f);
		float minx = centre.x - (width * 0.5f);
		float maxx = centre.x + (width * 0.5f);

		//	Primitive 1 => Main body
		colours[ci + 0] = colours[ci + 4] = colours[ci + 8] = colours[ci + 12] = colour.r;
		colours[ci + 1] = colours[ci + 5] = colours[ci + 9] = colours[ci + 13] = colour.g;
		colours[ci + 2] = colours[ci + 6] = colours[ci + 10] = colours[ci + 14] = colour.b;
		colours[ci + 3] = colours[ci + 7] = colours[ci + 11] = colours[ci + 15] = colour.a;

		vertices[vi + 0] = maxx;
		vertices[vi + 1] = maxy;
		vertices[vi + 2] = maxx;
		vertices[vi + 3] = miny;
		vertices[vi + 4] = minx;
		vertices[vi + 5] = maxy;
		vertices[vi + 6] = minx;
		vertices[vi + 7] = miny;

		// u is 0.5 across the body while v runs from 0 to 1, so the body repeats the texture's
		// middle column.
		texcoords[ti + 0] = 0.5f;
		texcoords[ti + 1] = 1.0f;
		texcoords[ti + 2] = 0.5f;
		texcoords[ti + 3] = 0.0f;
		texcoords[ti + 4] = 0.5f;
		texcoords[ti + 5] = 1.0f;
		texcoords[ti + 6] = 0.5f;
		texcoords[ti + 7] = 0.0f;

		layerBatch.PushElements();

		vi = layerBatch.VertexIndex;
		ci = layerBatch.ColourIndex;
		ti = layerBatch.TextureIndex;

		//	Primitive 2 => Right side
		colours[ci + 0] = colours[ci + 4] = colours[ci + 8] = colours[ci + 12] = colour.r;
		colours[ci + 1] = colours[ci + 5] = colours[ci + 9] = colours[ci + 13] = colour.g;
		colours[ci + 2] = colours[ci + 6] = colours[ci + 10] = colours[ci + 14] = colour.b;
		colours[ci + 3] = colours[ci + 7] = colours[ci + 11] = colours[ci + 15] = colour.a;

		float aspect_ratio = App.sDisplaySettings.AspectRatio();
		// The full height divided by the aspect ratio. Each cap is a quarter of this wide; for
		// example height 0.2 at aspect 2 gives caps 0.025 wide.
		float halfHeight = (maxy - miny) / aspect_ratio;

		vertices[vi + 0] = maxx + halfHeight * 0.25f;
		vertices[vi + 1] = maxy;
		vertices[vi + 2] = maxx + halfHeight * 0.25f;
		vertices[vi + 3] = miny;
		vertices[vi + 4] = maxx;
		vertices[vi + 5] = maxy;
		vertices[vi + 6] = maxx;
		vertices[vi + 7] = miny;

		// The right cap maps u = 1 at the outer edge to 0.5 at the body.
		texcoords[ti + 0] = 1.0f;
		texcoords[ti + 1] = 1.0f;
		texcoords[ti + 2] = 1.0f;
		texcoords[ti + 3] = 0.0f;
		texcoords[ti + 4] = 0.5f;
		texcoords[ti + 5] = 1.0f;
		texcoords[ti + 6] = 0.5f;
		texcoords[ti + 7] = 0.0f;

		layerBatch.PushElements();

		vi = layerBatch.VertexIndex;
		ci = layerBatch.ColourIndex;
		ti = layerBatch.TextureIndex;

		//	Primitive 3 => Left side
		colours[ci + 0] = colours[ci + 4] = colours[ci + 8] = colours[ci + 12] = colour.r;
		colours[ci + 1] = colours[ci + 5] = colours[ci + 9] = colours[ci + 13] = colour.g;
		colours[ci + 2] = colours[ci + 6] = colours[ci + 10] = colours[ci + 14] = colour.b;
		colours[ci + 3] = colours[ci + 7] = colours[ci + 11] = colours[ci + 15] = colour.a;

		vertices[vi + 0] = minx;
		vertices[vi + 1] = maxy;
		vertices[vi + 2] = minx;
		vertices[vi + 3] = miny;
		vertices[vi + 4] = minx - halfHeight * 0.25f;
		vertices[vi + 5] = maxy;
		vertices[vi + 6] = minx - halfHeight * 0.25f;
		vertices[vi + 7] = miny;

		// The left cap maps u = 0.5 at the body to 0 at the outer edge.
		texcoords[ti + 0] = 0.5f;
		texcoords[ti + 1] = 1.0f;
		texcoords[ti + 2] = 0.5f;
		texcoords[ti + 3] = 0.0f;
		texcoords[ti + 4] = 0.0f;
		texcoords[ti + 5] = 1.0f;
		texcoords[ti + 6] = 0.0f;
		texcoords[ti + 7] = 0.0f;

		layerBatch.PushElements();
	}

	//
	public void RectColLR(int texture_index, Vector2 centre, float width, float height, Color colour_start, Color colour_end)
	{
		//	Rotation is always zero
		if (width <= 0.0f || height <= 0.0f)
		{
			return;
		}

		// Unlike Rect, there is no early return for zero alpha.
		if (colour_start.a < 1.0f)
		{
			colour_start.PreMultiplyAlpha();
		}
		if (colour_end.a < 1.0f)
		{
			colour_end.PreMultiplyAlpha();
		}

		int shaderIndex = (int)Shaders.ColouredTexture;

		float[] vertices = null;
		float[] colours = null;
		float[] normals = null;
		float[] texcoords = null;
		Batch layerBatch = m_CurrentLayer.GetBatch(shaderIndex, texture_index);
		if (layerBatch == null)
		{
			return;
		}

		layerBatch.GetArrays(out vertices, out colours, out normals, out texcoords);
		int vi = layerBatch.VertexIndex;
		int ci = layerBatch.ColourIndex;
		int ti = layerBatch.TextureIndex;

		float miny = centre.y - (height * 0.5f);
		float maxy = centre.y + (height * 0.5f);
		float minx = centre.x - (width * 0.5f);
		float maxx = centre.x + (width * 0.5f);

		//	Primitive 1 => Main body
		colours[ci + 0] = colours[ci + 4] = colour_end.r;	colours[ci + 1] = colours[ci + 5] = colour_end.g;	colours[ci + 2] = colours[ci + 6] = colour_end.b;	colours[ci + 3] = colours[ci + 7] = colour_end.a;
		// Vertices 0 and 1 at maxx take colour_end and vertices 2 and 3 at minx take colour_start,
		// so the gradient runs from start on the left to end on the right.
		colours[ci + 8] = colours[ci + 12] = colour_start.r;	colours[ci + 9] = colours[ci + 13] = colour_start.g;	colours[ci + 10] = colours[ci + 14] = colour_start.b;	colours[ci + 11] = colours[ci + 15] = colour_start.a;

		vertices[vi + 0] = maxx;
		vertices[vi + 1] = maxy;
		vertices[vi + 2] = maxx;
		vertices[vi + 3] = miny;
		vertices[vi + 4] = minx;
		vertices[vi + 5] = maxy;
		vertices[vi + 6] = minx;
		vertices[vi + 7] = miny;

		texcoords[ti + 0] = texcoords[ti + 1] = texcoords[ti + 2] = texcoords[ti + 3] = texcoords[ti + 4] = texcoords[ti + 5] = texcoords[ti + 6] = texcoords[ti + 7] = 0.5f;

		layerBatch.PushElements();
	}


	//
	public void RectColTB(int texture_index, Vector2 centre, float width, float height, Color colour_start, Color colour_end)
	{
		//	Rotation is always zero
		if (width <= 0.0f || height <= 0.0f)
		{
			return;
		}

		if (colour_start.a < 1.0f)
		{
			colour_start.PreMultiplyAlpha();
		}
		if (colour_end.a < 1.0f)
		{
			colour_end.PreMultiplyAlpha();
		}

		int shaderIndex = (int)Shaders.ColouredTexture;

		float[] vertices = null;
		float[] colours = null;
		float[] normals = null;
		float[] texcoords = null;
		Batch layerBatch = m_CurrentLayer.GetBatch(shaderIndex, texture_index);
		if (layerBatch == null)
		{
			return;
		}

		layerBatch.GetArrays(out vertices, out colours, out normals, out texcoords);
		int vi = layerBatch.VertexIndex;
		int ci = layerBatch.ColourIndex;
		int ti = layerBatch.TextureIndex;

		float miny = centre.y - (height * 0.5f);
		float maxy = centre.y + (height * 0.5f);
		float minx = centre.x - (width * 0.5f);
		float maxx = centre.x + (width * 0.5f);

		//	Primitive 1 => Main body
		colours[ci + 4] = colours[ci + 12] = colour_start.r;	colours[ci + 5] = colours[ci + 13] = colour_start.g;	colours[ci + 6] = colours[ci + 14] = colour_start.b;	colours[ci + 7] = colours[ci + 15] = colour_start.a;
		// Vertices 1 and 3 at miny take colour_start and vertices 0 and 2 at maxy take colour_end.
		// In screen space miny is nearer the top.
		colours[ci + 0] = colours[ci + 8] = colour_end.r;	colours[ci + 1] = colours[ci + 9] = colour_end.g;	colours[ci + 2] = colours[ci + 10] = colour_end.b;	colours[ci + 3] = colours[ci + 11] = colour_end.a;

		vertices[vi + 0] = maxx;
		vertices[vi + 1] = maxy;
		vertices[vi + 2] = maxx;
		vertices[vi + 3] = miny;
		vertices[vi + 4] = minx;
		vertices[vi + 5] = maxy;
		vertices[vi + 6] = minx;
		vertices[vi + 7] = miny;

		texcoords[ti + 0] = texcoords[ti + 1] = texcoords[ti + 2] = texcoords[ti + 3] = texcoords[ti + 4] = texcoords[ti + 5] = texcoords[ti + 6] = texcoords[ti + 7] = 0.5f;

		layerBatch.PushElements();
	}


	//
	public void GuiImage(int texture_index, Vector2 centre, float width, float height, Color colour)
	{
		if (width <= 0.0f || height <= 0.0f)
		{
			return;
		}

		if (colour.a < 1.0f)
		{
			if (colour.a == 0.0f)
			{
				return;
			}

			colour.PreMultiplyAlpha();
		}

		int shaderIndex = (int)Shaders.ColouredTexture;

		float[] vertices = null;
		float[] colours = null;
		float[] normals = null;
		float[] texcoords = null;
		// Looks up the atlas region and batches by texture page, then maps the region with
		// PutTexCoord2_UV, whose vertex order matches the corners below.
		ResourceManager.TextureInfo textureInfo = App.sResourceManager.GetTextureInfo(texture_index);
		texture_index = textureInfo.mTexturePage;

		Batch layerBatch = m_CurrentLayer.GetBatch(shaderIndex, texture_index);
		if (layerBatch == null)
		{
			return;
		}

		layerBatch.GetArrays(out vertices, out colours, out normals, out texcoords);
		int vi = layerBatch.VertexIndex;
		int ci = layerBatch.ColourIndex;
		int ti = layerBatch.TextureIndex;

		float miny = centre.y - (height * 0.5f);
		float maxy = centre.y + (height * 0.5f);
		float minx = centre.x - (width * 0.5f);
		float maxx = centre.x + (width * 0.5f);

		//	Primitive 1 => Main body
		colours[ci + 0] = colours[ci + 4] = colours[ci + 8] = colours[ci + 12] = colour.r;
		colours[ci + 1] = colours[ci + 5] = colours[ci + 9] = colours[ci + 13] = colour.g;
		colours[ci + 2] = colours[ci + 6] = colours[ci + 10] = colours[ci + 14] = colour.b;
		colours[ci + 3] = colours[ci + 7] = colours[ci + 11] = colours[ci + 15] = colour.a;

		vertices[vi + 0] = maxx;
		vertices[vi + 1] = maxy;
		vertices[vi + 2] = maxx;
		vertices[vi + 3] = miny;
		vertices[vi + 4] = minx;
		vertices[vi + 5] = maxy;
		vertices[vi + 6] = minx;
		vertices[vi + 7] = miny;

		PutTexCoord2_UV(textureInfo, texcoords, ti);

		layerBatch.PushElements();
	}

	//
	//	Log
	//
	public void LogBatches(bool fullLogging)
	{
		int layer;
		int max;
		int primitives;
		int elements;
		int memory;
		int batchLayer;
		int maxPrims;
		
		// Each GetMetrics call assigns totalGraphMemory rather than adding to it, so the shared
		// memory reported is the last batch's value.
		int totalMemory = 0;
		int totalMax = 0;
		int totalPrimitives = 0;
		int totalElements = 0;
		int totalGraphMemory = 0;

		// Batched layers: counts every shader and texture batch, including empty ones.
		for (layer = 0; layer < (int)Layers.SystemStart; layer++)
		{
			BatchedLayer graphicsLayer = (m_Layers[layer]) as BatchedLayer;

			foreach (BatchedLayer.ShaderBatches shaderBatches in graphicsLayer.m_ShaderBatchesList)
			{
				foreach (BatchedLayer.ShaderBatches.RenderBatch renderBatch in shaderBatches.m_RenderBatches)
				{
					Batch layerBatch = renderBatch.m_Batch;
					int textureIndex = renderBatch.m_TextureIndex;
					layerBatch.GetMetrics(out max, out elements, out primitives, out memory, out totalGraphMemory, out batchLayer, out maxPrims);
					if (fullLogging)
					{
						TTDebug.LogLine("Layer:~Cg~" + Enum.GetName(typeof(Layers), (int)(graphicsLayer.m_LayerIndex)) + "~Cw~ Shader:" + Enum.GetName(typeof(Shaders), (int)(shaderBatches.m_ShaderIndex)));
						// Empty batches are wrapped in ~Cd~ and ~Cw~ tags.
						TTDebug.LogLine((primitives == 0 ? "~Cd~" : "") + "\tTexture:" + Enum.GetName(typeof(ResourceManager.Textures), textureIndex) + ", Primitives " + primitives + ", Elements " + elements + ", Max Prims " + max + ", Memory " + (int)((memory)/1024.0f) + "KB [" + memory + "]" + (primitives == 0 ? "~Cw~" : ""));
					}

					totalMax			+= max;
					totalElements		+= elements;
					totalPrimitives		+= primitives;
					totalMemory			+= memory;
				}
			}
		}

		for (layer = (int)Layers.SystemStart; layer < (int)Layers.Max; layer++)
		{
			ImmediateLayer graphicsLayer = (m_Layers[layer]) as ImmediateLayer;

			foreach (ImmediateLayer.PassBatch passBatch in graphicsLayer.m_PassBatchesList)
			{
				Batch layerBatch = passBatch.m_Batch;
				// Scissor-only pass batches have no batch and are skipped.
				if (layerBatch == null)
				{
					//	State batch
					continue;
				}

				int textureIndex = passBatch.m_TextureIndex;
				layerBatch.GetMetrics(out max, out elements, out primitives, out memory, out totalGraphMemory, out batchLayer, out maxPrims);
				if (fullLogging)
				{
					TTDebug.LogLine("Layer:~Cg~" + Enum.GetName(typeof(Layers), (int)(graphicsLayer.m_LayerIndex)) + "~Cw~ Shader:" + Enum.GetName(typeof(Shaders), (int)(passBatch.m_ShaderIndex)));
					TTDebug.LogLine((primitives == 0 ? "~Cd~" : "") + "\tTexture:" + Enum.GetName(typeof(ResourceManager.Textures), textureIndex) + ", Primitives " + primitives + ", Elements " + elements + ", Max Prims " + max + ", Memory " + (int)((memory)/1024.0f) + "KB [" + memory + "]" + (primitives == 0 ? "~Cw~" : ""));
				}

				totalMax			+= max;
				totalElements		+= elements;
				totalPrimitives		+= primitives;
				totalMemory			+= memory;
			}
		}

		if (fullLogging)
		{
			TTDebug.LogLine("--------------------------------------------------------------------------------");
			TTDebug.LogLine("TOTAL: Primitives " + totalPrimitives + ", Elements " + totalElements + ", Max Prims " + totalMax + ", Memory " + ((float)(totalMemory)/1024.0f) + "KB Shared Memory " + ((float)(totalGraphMemory)/1024.0f) + "KB");
			TTDebug.LogLine("--------------------------------------------------------------------------------");
		}

		// Recorded on every call, whether or not full logging is on.
		TTDebug.StatRecordLine("~Cg~Prims:~Cw~" + totalPrimitives + " ~C#ccc~(" + totalMax + ") ~Cg~Mem:~Cw~" + (int)((totalMemory + totalGraphMemory) / 1024.0f) + "KB");
	}

	//	Script Callbacks
	public void LogBatchesCB(string[] parameters)
	{
		// Ignores its parameters and sets a flag for the next RenderBatches.
		m_LogBatches = true;
	}

	public void MeasureText(string text, float scale, out float tw, out float th)
	{
		// Converts font pixels to screen-height fractions. With a display scaler of 1 on a
		// 544-pixel-high screen, scale 1 gives 1/544 per font pixel.
		scale *= App.sResourceManager.mFontToDisplayScaler;
		float aspectRatio = App.sDisplaySettings.AspectRatio();
		float pixelScale = (scale / (float)App.sScreenRect.Height);

		BmFont.FontFile fontFile = ResourceManager.sFonts;

		tw = 0.0f;
		List<FontChar> chars = fontFile.Chars;

		for (int charIndex = 0; charIndex < text.Length; charIndex++)
		{
			// Codes below 32 use glyph 0. Codes 32 to 126 index the font's char list directly at
			// code - 32. Higher codes are searched by ID and fall back to glyph 0.
			int index = text[charIndex];
			if (index < 127)
			{
				//	Ascii
				if (index < 32)
				{
					index = (int)0;
				}
				else
				{
					//	Should actually be space
					index -= 32;
				}
			}
			else
			{
				bool found = false;
				//	2-Byte?
				for (int charID = 0; charID < chars.Count; charID++)
				{
					if (index == chars[charID].ID)
					{
						index = charID;
						found = true;
						break;
					}
				}

				if (!found)
				{
					index = (int)0;
				}
			}

			FontChar cn = chars[index];
			// The width is the sum of each glyph's XAdvance; no kerning is applied.
			float cw = cn.XAdvance * pixelScale;
			tw		+= cw;
		}

		BmFont.FontCommon fontCommon = fontFile.Common;
		// The height is one line height. The width is then divided by the aspect ratio to convert
		// it to screen-width units.
		th = fontCommon.LineHeight * pixelScale;

		//	Match scaling on Width
		tw /= aspectRatio;
	}

	public void DrawText(string text, Vector2 position, float scale, Color colour)
	{
		// Uses the same scaling as MeasureText, so measured widths match drawn widths.
		scale *= App.sResourceManager.mFontToDisplayScaler;
		if (colour.a < 1.0f)
		{
			colour.PreMultiplyAlpha();
		}

		float aspectRatio = App.sDisplaySettings.AspectRatio();
		int shaderIndex = (int)Shaders.ColouredTexture;
		float pixelScale = (scale / (float)App.sScreenRect.Height);

		float[] vertices = null;
		float[] colours = null;
		float[] normals = null;
		float[] texcoords = null;

		// Batches on the Font texture.
		Batch layerBatch = m_CurrentLayer.GetBatch(shaderIndex, (int)ResourceManager.Textures.Font);
		if (layerBatch == null)
		{
			return;
		}

		layerBatch.GetArrays(out vertices, out colours, out normals, out texcoords);
		int vi = layerBatch.VertexIndex;
		int ci = layerBatch.ColourIndex;
		int ti = layerBatch.TextureIndex;

		BmFont.FontCommon fontCommon = ResourceManager.sFonts.Common;
		List<FontChar> chars = ResourceManager.sFonts.Chars;
		List<FontKerning> kernings = ResourceManager.sFonts.Kernings;

		float x = position.x;
		float y = position.y;
		float scaleW = fontCommon.ScaleW;
		float scaleH = fontCommon.ScaleH;

		for (int charIndex = 0; charIndex < text.Length; charIndex++)
		{
			// Same character mapping as MeasureText. Control characters, including '\n', become
			// glyph 0 and advance like any other glyph, so there is no line break.
			int index = text[charIndex];
			if (index < 127)
			{
				//	Ascii
				if (index < 32)
				{
					index = (int)0;
				}
				else
				{
					//	Should actually be space
					index -= 32;
				}
			}
			else
			{
				bool found = false;
				//	2-Byte?
				for (int charID = 0; charID < chars.Count; charID++)
				{
					if (index == chars[charID].ID)
					{
						index = charID;
						found = true;
						break;
					}
				}

				if (!found)
				{
					index = (int)0;
				}
			}

			FontChar cn = chars[index];

			//	Apparently uniform so dont need pow2?
			float fontPageWidth		= cn.X / scaleW;
			float fontPageHeight	= (cn.Y - 1) / scaleH;
			float fontPageWidth1	= cn.Width / scaleW;
			float fontPageHeight1	= (cn.Height + 1) / scaleH;

			// x offsets and widths are divided by the aspect ratio so glyphs keep their shape; y
			// values are not.
			float xoffset	= (cn.XOffset * pixelScale) / aspectRatio;
			float yoffset	= (cn.YOffset * pixelScale) ;
			float xadvance	= (cn.XAdvance * pixelScale);
			float width		= (cn.Width * pixelScale) / aspectRatio;
			float height	= (cn.Height * pixelScale);

			float xpos = x + xoffset;
			float ypos = y + yoffset;

			//	Quad
			vertices[vi + 0] = vertices[vi + 2] = xpos + width;
			// Same vertex order as the debug font quads: (x + w, y + h), (x + w, y), (x, y + h),
			// (x, y).
			vertices[vi + 1] = vertices[vi + 5] = ypos + height;
			vertices[vi + 3] = vertices[vi + 7] = ypos;
			vertices[vi + 4] = vertices[vi + 6] = xpos;

			colours[ci + 0] = colours[ci + 4] = colours[ci + 8] = colours[ci + 12] = colour.r;
			colours[ci + 1] = colours[ci + 5] = colours[ci + 9] = colours[ci + 13] = colour.g;
			colours[ci + 2] = colours[ci + 6] = colours[ci + 10] = colours[ci + 14] = colour.b;
			colours[ci + 3] = colours[ci + 7] = colours[ci + 11] = colours[ci + 15] = colour.a;

			texcoords[ti + 0] = texcoords[ti + 2] = fontPageWidth + fontPageWidth1;
			texcoords[ti + 1] = texcoords[ti + 5] = fontPageHeight + fontPageHeight1;
			texcoords[ti + 3] = texcoords[ti + 7] = fontPageHeight;
			texcoords[ti + 6] = texcoords[ti + 4] = fontPageWidth;

			// False means the batch could not grow, and the rest of the text is dropped.
			if (!layerBatch.PushElements(ref vertices, ref colours, ref normals, ref texcoords))
			{
				//	Could not create a new batch
				return;
			}

			// The pen moves by XAdvance converted to width units.
			x += (cn.XAdvance * pixelScale) / aspectRatio;

			vi = layerBatch.VertexIndex;
			ci = layerBatch.ColourIndex;
			ti = layerBatch.TextureIndex;
		}
	}	//	DrawText

	public void DrawTextCharacter(char glyph, Vector2 position, float scale, Color colour)
	{
		// Draws one glyph at position and advances nothing; '\n' draws nothing.
		scale *= App.sResourceManager.mFontToDisplayScaler;
		if (colour.a < 1.0f)
		{
			colour.PreMultiplyAlpha();
		}

		float aspectRatio = App.sDisplaySettings.AspectRatio();
		int shaderIndex = (int)Shaders.ColouredTexture;
		float pixelScale = (scale / (float)App.sScreenRect.Height);

		float[] vertices = null;
		float[] colours = null;
		float[] normals = null;
		float[] texcoords = null;

		Batch layerBatch = m_CurrentLayer.GetBatch(shaderIndex, (int)ResourceManager.Textures.Font);
		if (layerBatch == null)
		{
			return;
		}

		layerBatch.GetArrays(out vertices, out colours, out normals, out texcoords);
		int vi = layerBatch.VertexIndex;
		int ci = layerBatch.ColourIndex;
		int ti = layerBatch.TextureIndex;

		BmFont.FontCommon fontCommon = ResourceManager.sFonts.Common;
		List<FontChar> chars = ResourceManager.sFonts.Chars;

		float x = position.x;
		float y = position.y;
		float scaleW = fontCommon.ScaleW;
		float scaleH = fontCommon.ScaleH;

		if (glyph != '\n')
		{
			int index = glyph;
			if (index < 127)
			{
				//	Ascii
				if (index < 32)
				{
					index = (int)0;
				}
				else
				{
					//	Should actually be space
					index -= 32;
				}
			}
			else
			{
				bool found = false;
				//	2-Byte?
				for (int charID = 0; charID < chars.Count; charID++)
				{
					if (index == chars[charID].ID)
					{
						index = charID;
						found = true;
						break;
					}
				}

				if (!found)
				{
					index = (int)0;
				}
			}

			FontChar cn = chars[index];

			//	Apparently uniform so dont need pow2?
			float fontPageWidth		= cn.X / scaleW;
			float fontPageHeight	= (cn.Y - 1) / scaleH;
			float fontPageWidth1	= cn.Width / scaleW;
			float fontPageHeight1	= (cn.Height + 1) / scaleH;

			float xoffset	= (cn.XOffset * pixelScale) / aspectRatio;
			float yoffset	= (cn.YOffset * pixelScale) ;
			float width		= (cn.Width * pixelScale) / aspectRatio;
			float height	= (cn.Height * pixelScale);

			float xpos = x + xoffset;
			float ypos = y + yoffset;

			//	Quad
			vertices[vi + 0] = vertices[vi + 2] = xpos + width;
			vertices[vi + 1] = vertices[vi + 5] = ypos + height;
			vertices[vi + 3] = vertices[vi + 7] = ypos;
			vertices[vi + 4] = vertices[vi + 6] = xpos;

			colours[ci + 0] = colours[ci + 4] = colours[ci + 8] = colours[ci + 12] = colour.r;
			colours[ci + 1] = colours[ci + 5] = colours[ci + 9] = colours[ci + 13] = colour.g;
			colours[ci + 2] = colours[ci + 6] = colours[ci + 10] = colours[ci + 14] = colour.b;
			colours[ci + 3] = colours[ci + 7] = colours[ci + 11] = colours[ci + 15] = colour.a;

			texcoords[ti + 0] = texcoords[ti + 2] = fontPageWidth + fontPageWidth1;
			texcoords[ti + 1] = texcoords[ti + 5] = fontPageHeight + fontPageHeight1;
			texcoords[ti + 3] = texcoords[ti + 7] = fontPageHeight;
			texcoords[ti + 6] = texcoords[ti + 4] = fontPageWidth;

			if (!layerBatch.PushElements(ref vertices, ref colours, ref normals, ref texcoords))
			{
				//	Could not create a new batch
				return;
			}

			vi = layerBatch.VertexIndex;
			ci = layerBatch.ColourIndex;
			ti = layerBatch.TextureIndex;
		}
	}	//	DrawTextCharacter
}
