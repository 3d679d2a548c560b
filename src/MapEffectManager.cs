/*
 * Holds the selected map background effect and provides shared helpers that build textures on the
 * CPU for effects. Select creates the effect class named after a Types value, then has it read its
 * parameters and generate; FixedUpdate and Render forward to that effect, and Render wraps the
 * call in a fixed depth and blend state. The static helpers build tinted background and foreground
 * images, a border image resampled from the level's 512-square distance field, colony zone index
 * and palette textures, and Gaussian blurs. Several helpers split rows or columns into
 * App.sMaxThreads batches, queue all but the last on the thread pool, run the last on the calling
 * thread, and spin until a shared counter returns to zero.
 */
using System;
using System.Linq;

using Sce.PlayStation.Core;
 using Sce.PlayStation.Core.Graphics;
using Tuna;

/// <summary>
/// Dispose releases only the current effect; textures built by the static helpers are handed back
/// through ref parameters, so they belong to the caller.
/// </summary>
public class MapEffectManager : IDisposable
{
	/// <summary>
	/// Every value other than None needs a matching MapEffect class for Select to build; with None,
	/// Render clears the colour buffer instead of drawing an effect.
	/// </summary>
	public enum Types
	{
		None,
		Classic,
		Blocky,
		DistanceField,
		Debug
	}
	
	/// <summary>
	/// Select compares against this to decide whether to rebuild, so setting it directly would make
	/// the next Select with that type skip creating an effect.
	/// </summary>
	public Types mMapEffectType;
	/// <summary>
	/// Null whenever the type is None; Select replaces it and Dispose releases it.
	/// </summary>
	public MapEffect mCurrentEffect;
	
	public bool mDebugOverlayDistanceField = false;
	
	public void LoadGameConfiguration()
	{
		App.sGlobalParser.Load("/Application/Settings/MapEffects.cfg");
	}
	
	public void InitialisePostPopulate()
	{
		Types selected = Types.None;
		try
		{
			// This Enum.Parse overload is case-sensitive and also accepts a numeric string, so "2"
			// selects Blocky. An unknown name throws ArgumentException, and a null string throws
			// ArgumentNullException, which derives from it and is caught as well.
			selected = (Types)Enum.Parse(typeof(Types), TTScript.Get("level.mapEffect.selected").String);
		}
		catch (ArgumentException e)
		{
			TTDebug.Error("MapEffect not recognised: " + TTScript.Get("level.mapEffect.selected").String);
		}
		
		// After a parse failure selected stays None, so any effect left over from before is
		// disposed rather than kept.
		Select(selected);
	}
	
	/// <summary>
	/// Only the effect is released here; mMapEffectType keeps its value.
	/// </summary>
	public void Dispose()
	{
		TTUtils.SafeDispose(ref mCurrentEffect);
	}
	
	public void CleanUpLevel()
	{
		// Selecting None disposes the effect and resets the type, so the next level's Select
		// always builds a fresh instance instead of only regenerating the old one.
		Select(Types.None);
	}
	
	public void FixedUpdate(float time)
	{
		// Null when the type is None or before the first selection.
		if (mCurrentEffect != null)
			mCurrentEffect.FixedUpdate(time);
	}

	public void Render()
	{
		GraphicsContext gc = App.sGraphics;
		
		// The palette flag is cleared before the upload whether or not a colour texture exists, so
		// a change made while no effect holds that texture is not applied later.
		if (Colony.sColoniesClutChanged)
		{
			Colony.sColoniesClutChanged = false;
			Texture2D texture = mCurrentEffect != null ? mCurrentEffect.TextureColonyColour : null;
			if (texture != null)
				texture.SetPixels(0, Colony.sColoniesClut, PixelFormat.Rgba);
		}

		// The depth test state is saved so it can be restored exactly; blending and depth writes
		// are not saved and are switched back on afterwards regardless of their earlier state.
		bool depthBufferEnabledState = gc.IsEnabled(EnableMode.DepthTest);
		gc.Disable(EnableMode.DepthTest);
		// Depth writes stay off while the effect draws across the full-screen viewport, and
		// blending is off so its pixels replace what is already there.
		gc.SetDepthFunc(DepthFuncMode.GEqual, false);
		gc.Disable(EnableMode.Blend);
		gc.SetViewport(0, 0, App.sScreenRect.Width, App.sScreenRect.Height);
		
		// Both checks are needed: a type other than None with a null effect still falls through to
		// the clear.
		if (mCurrentEffect != null && mMapEffectType != Types.None)
			mCurrentEffect.Render();
		else
			gc.Clear(ClearMask.Color);

		gc.Enable(EnableMode.Blend);
		gc.SetDepthFunc(DepthFuncMode.GEqual, true);
		gc.Enable(EnableMode.DepthTest, depthBufferEnabledState);
	}
	
	/// <summary>
	/// Rebuilds the effect only when the type changes, but always calls ReadParams and Generate
	/// afterwards, so selecting the current type again regenerates it with freshly read parameters.
	/// Initialise runs once, on creation, before the first ReadParams and Generate.
	/// </summary>
	public void Select(Types type)
	{
		if (type != mMapEffectType)
		{
			if (mCurrentEffect != null)
				TTUtils.SafeDispose(ref mCurrentEffect);
			
			mMapEffectType = type;
			
			if (mMapEffectType != Types.None)
			{
				string effectType = Enum.GetName(typeof(Types), mMapEffectType);
				// The effect class is found by name: "MapEffect" followed by the enum name, such
				// as MapEffectClassic, global or in ZalsaLix. Renaming either one breaks the lookup.
				mCurrentEffect = Activator.CreateInstance(Type.GetType("MapEffect" + effectType) ?? Type.GetType("ZalsaLix.MapEffect" + effectType)) as MapEffect;
				mCurrentEffect.Initialise();
			}
			else
				mCurrentEffect = null;
		}
		
		if (mCurrentEffect != null)
		{
			mCurrentEffect.ReadParams();
			mCurrentEffect.Generate();
		}
	}
	
	/// <summary>
	/// Replaces both textures. Each one is either tinted from a decoded level image or loaded
	/// straight from a PNG under /Application/Textures/BgFgs/. A missing PNG is logged and not
	/// rethrown, so the method always goes on to the foreground and the final FreeLevelTextures
	/// call.
	/// </summary>
	public static void LoadBgFg(
		ref Texture2D textureBackground,
		ref Texture2D textureForeground,
		string bgTextureName,
		string fgTextureName,
		ZalsaLix.Color bgColour,
		ZalsaLix.Color fgColour,
		bool tintBackground,
		bool tintForeground)
	{
		// The previous textures are released first, so they are not kept as a fallback if a load
		// below fails.
		TTUtils.SafeDispose(ref textureBackground);
		TTUtils.SafeDispose(ref textureForeground);
		
		int i;
		
		if (tintBackground)
		{
			// Load and create a tinted background texture
			ResourceManager.LevelTexture lt = App.sResourceManager.GetBgFgTexture(ResourceManager.LevelTextureTypes.Background, bgTextureName);
			// The tint is applied in place to the resource manager's buffer, so afterwards that
			// buffer no longer holds the untinted pixels.
			byte[] textureBuffer = lt.mBuffer;
			
			long threadCount = 0;
			int height = lt.mImage.Size.Height;
			// Rows are split evenly and the remainder goes to the calling thread: height 1003 with
			// four threads gives three queued batches of 250 rows starting at 0, 250 and 500, and
			// the caller tints rows 750 to 1002.
			int workItemsBatchSize = height / App.sMaxThreads;
			
			for (i=0; i<App.sMaxThreads-1; i++)
			{
				// The counter is raised before the work is queued, so the wait below cannot see
				// zero before a queued batch has started.
				System.Threading.Interlocked.Increment(ref threadCount);
				// Declared inside the loop so each delegate captures its own start value;
				// capturing i instead would let batches read a later value of the shared loop
				// variable.
				int workItemsBatchStart = i * workItemsBatchSize;
				System.Threading.ThreadPool.QueueUserWorkItem
				(
					new System.Threading.WaitCallback
					(
						delegate(object stateInfo)
						{
							TintImage(textureBuffer, workItemsBatchStart, workItemsBatchSize, lt.mImage.Size.Width, bgColour);
							System.Threading.Interlocked.Decrement(ref threadCount);
						}
					)
				);
			}
			
			// After the loop i equals App.sMaxThreads - 1, so this call covers the last batch plus
			// any rows left over from the integer division.
			TintImage(textureBuffer, i * workItemsBatchSize, height - (i * workItemsBatchSize), lt.mImage.Size.Width, bgColour);
			
			// Wait for all threads to complete
			do { } while (System.Threading.Interlocked.Read(ref threadCount) > 0);
			
			// Create the texture from the pixels
			textureBackground = new Texture2D(lt.mImage.Size.Width, lt.mImage.Size.Height, false, PixelFormat.Rgba);
			textureBackground.SetPixels(0, textureBuffer, PixelFormat.Rgba);
			textureBackground.SetWrap(TextureWrapMode.Repeat);
			textureBackground.SetFilter(TextureFilterMode.Linear);
		}
		else
		{
			// Load the background from PNG
			try
			{
				textureBackground = new Texture2D(@"/Application/Textures/BgFgs/" + bgTextureName + ".png", false, PixelFormat.Rgba);
				textureBackground.SetWrap(TextureWrapMode.Repeat);
				textureBackground.SetFilter(TextureFilterMode.Linear);		
			}
			catch (Exception)
			{
				TTDebug.LogLine("Texture not found:" + bgTextureName);
			}
		}
		
		// The foreground takes the same steps as the background with its own buffer and counter;
		// the loop below resets i.
		if (tintForeground)
		{
			// Load and create a tinted foreground texture
			ResourceManager.LevelTexture lt = App.sResourceManager.GetBgFgTexture(ResourceManager.LevelTextureTypes.Foreground, fgTextureName);
			byte[] textureBuffer = lt.mBuffer;
			
			long threadCount = 0;
			int height = lt.mImage.Size.Height;
			int workItemsBatchSize = height / App.sMaxThreads;
			
			for (i=0; i<App.sMaxThreads-1; i++)
			{
				System.Threading.Interlocked.Increment(ref threadCount);
				int workItemsBatchStart = i * workItemsBatchSize;
				System.Threading.ThreadPool.QueueUserWorkItem
				(
					new System.Threading.WaitCallback
					(
						delegate(object stateInfo)
						{
							TintImage(textureBuffer, workItemsBatchStart, workItemsBatchSize, lt.mImage.Size.Width, fgColour);
							System.Threading.Interlocked.Decrement(ref threadCount);
						}
					)
				);
			}
			
			TintImage(textureBuffer, i * workItemsBatchSize, height - (i * workItemsBatchSize), lt.mImage.Size.Width, fgColour);
			
			// Wait for all threads to complete
			do { } while (System.Threading.Interlocked.Read(ref threadCount) > 0);

			// Create the texture from the pixels
			textureForeground = new Texture2D(lt.mImage.Size.Width, lt.mImage.Size.Height, false, PixelFormat.Rgba);
			textureForeground.SetPixels(0, textureBuffer, PixelFormat.Rgba);
			textureForeground.SetWrap(TextureWrapMode.Repeat);
			textureForeground.SetFilter(TextureFilterMode.Linear);
		}
		else
		{
			// Load the foreground from PNG
			try
			{
				textureForeground = new Texture2D(@"/Application/Textures/BgFgs/" + @fgTextureName + @".png", false, PixelFormat.Rgba);
				textureForeground.SetWrap(TextureWrapMode.Repeat);
				textureForeground.SetFilter(TextureFilterMode.Linear);		
			}
			catch (Exception)
			{
				TTDebug.LogLine("Texture not found:" + fgTextureName);
			}
		}
		
		// Runs only after both textures are built, because the tint paths read the level buffers
		// right up to their upload.
		App.sResourceManager.FreeLevelTextures();
	}

	/// <summary>
	/// Multiplies the red, green and blue bytes of rows startRows to startRows + numRows - 1 by the
	/// tint channels and leaves every fourth byte, alpha, unchanged; pixels are four bytes each,
	/// stored row by row. Each assignment writes back to the byte it read, because the left-hand
	/// index is evaluated before offset++ on the right advances it. For example, a red byte of 200
	/// with tint.r 0.5 becomes 100.
	/// </summary>
	private static void TintImage(byte[] pixels, int startRows, int numRows, int width, ZalsaLix.Color tint)
	{
		int offset = startRows * width * 4;
		for (int row = startRows ; row < startRows + numRows ; ++row)
		{
			for(int x = 0; x < width; x++)
			{
				pixels[offset] = (byte)(pixels[offset++] * tint.r);
				pixels[offset] = (byte)(pixels[offset++] * tint.g);
				pixels[offset] = (byte)(pixels[offset++] * tint.b);
				offset++;
			}
		}
	}

	/// <summary>
	/// Fills output, textureSize by textureSize, with border values sampled from the distance field
	/// in parallel row batches, then blurs it with GaussianBlurFast; output2 serves as scratch
	/// space and the blurred result ends up in output.
	/// </summary>
	public static void CreateBorder(uint[] output, uint[] output2, int textureSize, int borderScale)
	{
		long threadCount = 0;

		int size = textureSize;
		int workItemsBatchSize = size / App.sMaxThreads;

		TTDebug.StartProfile(TTDebug.ProfileCat.MapEffect);
		int i;
		for (i=0; i<App.sMaxThreads-1; i++)
		{
			System.Threading.Interlocked.Increment(ref threadCount);
			int workItemsBatchStart = i * workItemsBatchSize;
			System.Threading.ThreadPool.QueueUserWorkItem
			(
				new System.Threading.WaitCallback
				(
					delegate(object stateInfo)
					{
						CreateBorder(output, workItemsBatchStart, workItemsBatchSize, textureSize, borderScale);
						System.Threading.Interlocked.Decrement(ref threadCount);
					}
				)
			);
		}
		
		CreateBorder(output, i * workItemsBatchSize, size - (i * workItemsBatchSize), textureSize, borderScale);
		
		// Wait for all threads to complete
		do { } while (System.Threading.Interlocked.Read(ref threadCount) > 0);

		// Blur the border
		GaussianBlurFast(output, output2, textureSize);
		TTDebug.Profile("Border");
	}
	
	/// <summary>
	/// Resamples rows of the 512 by 512 core field into texels with step 512 / textureSize, so a
	/// 256 texture reads every second cell in each direction. Each sample is re-centred on 128,
	/// scaled by borderScale / 4 using integer division, and clamped to 0..255. With borderScale 8
	/// the factor is 2: a cell of 140 gives 12 * 2 + 128 = 152, and a cell of 20 gives -88, which
	/// is clamped to 0. A borderScale below 4 gives factor 0 and every texel 128.
	/// </summary>
	public static void CreateBorder(uint[] output, int startRows, int numRows, int textureSize, int borderScale)
	{
		DistanceField distanceField = App.sGame.mLevelManager.mDistanceField;
		
		int fieldSize = 512;
		byte[] mapData = distanceField.mCoreField;
		float offset = (float)fieldSize / textureSize;
		int borderShift = borderScale / 4;

		// Convert to border texture
		float y = startRows * offset;
		// Each batch derives its source row and output index from startRows, so batches write
		// disjoint ranges of output.
		int index = startRows * textureSize;
		for (int row = startRows ; row < startRows + numRows ; ++row)
		{
			float x = 0.0f;
			// Source coordinates are truncated at each sample, and y grows by offset each row
			// instead of being recomputed from row.
			int lookup = (int)y * fieldSize;
			for (int column = 0; column < textureSize; ++column)
			{
				int pixelValue = mapData[lookup + (int)x] - 128;
				pixelValue = (pixelValue * borderShift) + 128;
				if (pixelValue < 0)
					pixelValue = 0;
				else if (pixelValue > 255)
					pixelValue = 255;
				output[index++] = (uint)(pixelValue);
				x += offset;
			}
			y += offset;
		}
	}

	/// <summary>
	/// Builds a textureSize-square luminance texture of colony zone values, resampled from
	/// Colony.sColonyZones like the border, plus a 256 by 1 RGBA palette from Colony.sColoniesClut.
	/// Render re-uploads sColoniesClut into the effect's TextureColonyColour when the palette flag
	/// is set.
	/// </summary>
	public static void CreateColonyTextures(ref Sce.PlayStation.Core.Graphics.Texture2D textureColonyIndex, ref Sce.PlayStation.Core.Graphics.Texture2D textureColonyColour, int textureSize)
	{
		long threadCount = 0;
		
		int size = textureSize;
		int workItemsBatchSize = size / App.sMaxThreads;
		
		TTUtils.SafeDispose(ref textureColonyIndex);
		TTUtils.SafeDispose(ref textureColonyColour);

		byte[] colonyZonesOutput = new byte[Colony.sColonyZones.Length];
		
		int i;
		for (i=0; i<App.sMaxThreads-1; i++)
		{
			System.Threading.Interlocked.Increment(ref threadCount);
			int workItemsBatchStart = i * workItemsBatchSize;
			System.Threading.ThreadPool.QueueUserWorkItem
			(
				new System.Threading.WaitCallback
				(
					delegate(object stateInfo)
					{
						CreateColonyTextures(colonyZonesOutput, workItemsBatchStart, workItemsBatchSize, textureSize);
						System.Threading.Interlocked.Decrement(ref threadCount);
					}
				)
			);
		}
		
		CreateColonyTextures(colonyZonesOutput, i * workItemsBatchSize, size - (i * workItemsBatchSize), textureSize);
		
		// Wait for all threads to complete
		do { } while (System.Threading.Interlocked.Read(ref threadCount) > 0);

		// Convert byte array to bitmap
		textureColonyIndex = new Texture2D(textureSize, textureSize, false, PixelFormat.Luminance);
		textureColonyIndex.SetPixels(0, colonyZonesOutput, PixelFormat.Luminance);

		textureColonyColour = new Texture2D(256, 1, false, PixelFormat.Rgba);
		textureColonyColour.SetPixels(0, Colony.sColoniesClut, PixelFormat.Rgba);

		textureColonyIndex.SetWrap(TextureWrapMode.ClampToEdge);
		// Nearest filtering with clamping keeps zone values and palette entries from being blended
		// with their neighbours or wrapped across edges.
		textureColonyIndex.SetFilter(TextureFilterMode.Nearest);
		textureColonyColour.SetWrap(TextureWrapMode.ClampToEdge);
		textureColonyColour.SetFilter(TextureFilterMode.Nearest);
	}
	
	/// <summary>
	/// Copies zone bytes by nearest sampling over the 512-wide source grid; unlike CreateBorder it
	/// applies no scaling, so each texel holds the raw zone value.
	/// </summary>
	public static void CreateColonyTextures(byte[] colonyZonesOutput, int startRows, int numRows, int textureSize)
	{
		DistanceField distanceField = App.sGame.mLevelManager.mDistanceField;
		
		int fieldSize = 512;
		float offset = (float)fieldSize / textureSize;
		
		// Convert to colony zone texture
		float y = startRows * offset;
		int index = startRows * textureSize;
		for (int row = startRows ; row < startRows + numRows ; ++row)
		{
			float x = 0.0f;
			int lookup = (int)y * fieldSize;
			for (int column = 0; column < textureSize; ++column)
			{
				byte pixelValue = Colony.sColonyZones[lookup + (int)x];
				colonyZonesOutput[index++] = pixelValue;
				x += offset;
			}
			y += offset;
		}
	}
	
	/// <summary>
	/// Single-threaded separable 9-tap blur with taps blurBorder texels apart; the weights 0.06,
	/// 0.09, 0.12, 0.15 and 0.16 sum to 1, so flat areas keep their value. The first pass offsets
	/// the row index into output2, and the second offsets the column index back into output. Tap
	/// positions are clamped, then truncated: with blurBorder 1.5 at row 0, the upper taps all read
	/// row 0 and the lower ones read rows 1, 3, 4 and 6.
	/// </summary>
	public static void GaussianBlur(uint[] output, uint[] output2, int textureSize, float blurBorder)
	{
		// Horizontal
		float maxTextureSize = textureSize - 1;
		for (int y = 0; y < textureSize; y++)
		{
			for (int x = 0; x < textureSize; x++)
			{
				int v = x;
				int u = y;
				
				float val = output[(int)TTMathf.Clamp(u - 4.0f * blurBorder, 0.0f, maxTextureSize) * textureSize + v] * 0.06f;
				val += output[(int)TTMathf.Clamp(u - 3.0f * blurBorder, 0.0f, maxTextureSize) * textureSize + v] * 0.09f;
				val += output[(int)TTMathf.Clamp(u - 2.0f * blurBorder, 0.0f, maxTextureSize) * textureSize + v] * 0.12f;
				val += output[(int)TTMathf.Clamp(u - 1.0f * blurBorder, 0.0f, maxTextureSize) * textureSize + v] * 0.15f;
				val += output[(int)TTMathf.Clamp((float)u, 0.0f, maxTextureSize) * textureSize + v] * 0.16f;
				val += output[(int)TTMathf.Clamp(u + 1.0f * blurBorder, 0.0f, maxTextureSize) * textureSize + v] * 0.15f;
				val += output[(int)TTMathf.Clamp(u + 2.0f * blurBorder, 0.0f, maxTextureSize) * textureSize + v] * 0.12f;
				val += output[(int)TTMathf.Clamp(u + 3.0f * blurBorder, 0.0f, maxTextureSize) * textureSize + v] * 0.09f;
				val += output[(int)TTMathf.Clamp(u + 4.0f * blurBorder, 0.0f, maxTextureSize) * textureSize + v] * 0.06f;

				output2[y * textureSize + x] = (uint)val;
			}
		}

		// Vertical
		for (int y = 0; y < textureSize; y++)
		{
			for (int x = 0; x < textureSize; x++)
			{
				int v = x;
				int u = y;
				
				float val = output2[u * textureSize + (int)TTMathf.Clamp(v - 4.0f * blurBorder, 0.0f, maxTextureSize)] * 0.06f;
				val += output2[u * textureSize + (int)TTMathf.Clamp(v - 3.0f * blurBorder, 0.0f, maxTextureSize)] * 0.09f;
				val += output2[u * textureSize + (int)TTMathf.Clamp(v - 2.0f * blurBorder, 0.0f, maxTextureSize)] * 0.12f;
				val += output2[u * textureSize + (int)TTMathf.Clamp(v - 1.0f * blurBorder, 0.0f, maxTextureSize)] * 0.15f;
				val += output2[u * textureSize + (int)TTMathf.Clamp((float)v, 0.0f, maxTextureSize)] * 0.16f;
				val += output2[u * textureSize + (int)TTMathf.Clamp(v + 1.0f * blurBorder, 0.0f, maxTextureSize)] * 0.15f;
				val += output2[u * textureSize + (int)TTMathf.Clamp(v + 2.0f * blurBorder, 0.0f, maxTextureSize)] * 0.12f;
				val += output2[u * textureSize + (int)TTMathf.Clamp(v + 3.0f * blurBorder, 0.0f, maxTextureSize)] * 0.09f;
				val += output2[u * textureSize + (int)TTMathf.Clamp(v + 4.0f * blurBorder, 0.0f, maxTextureSize)] * 0.06f;
				
				output[y * textureSize + x] = (uint)val;
			}
		}
	}
	
	/// <summary>
	/// Five-tap blur with integer weights, run in two parallel passes. The vertical pass reads
	/// output into output2 with workers splitting the columns; the horizontal pass reads output2
	/// back into output with workers splitting the rows. The wait between passes is needed because
	/// every horizontal row depends on all columns being finished.
	/// </summary>
	public static void GaussianBlurFast(uint[] output, uint[] output2, int textureSize)
	{
		long threadCount = 0;

		// Vertical
		int size = textureSize;
		int workItemsBatchSize = size / App.sMaxThreads;
		
		int i;
		for (i=0; i<App.sMaxThreads-1; i++)
		{
			System.Threading.Interlocked.Increment(ref threadCount);
			int workItemsBatchStart = i * workItemsBatchSize;
			System.Threading.ThreadPool.QueueUserWorkItem
			(
				new System.Threading.WaitCallback
				(
					delegate(object stateInfo)
					{
						GaussianBlurFastVertical(output, output2, workItemsBatchStart, workItemsBatchSize, textureSize);
						System.Threading.Interlocked.Decrement(ref threadCount);
					}
				)
			);
		}
		
		GaussianBlurFastVertical(output, output2, i * workItemsBatchSize, size - (i * workItemsBatchSize), textureSize);
		
		// Wait for all threads to complete
		do { } while (System.Threading.Interlocked.Read(ref threadCount) > 0);
		
		// Horizontal
		for (i=0; i<App.sMaxThreads-1; i++)
		{
			// The counter is back at zero after the first wait, so the same variable serves the
			// second pass.
			System.Threading.Interlocked.Increment(ref threadCount);
			int workItemsBatchStart = i * workItemsBatchSize;
			System.Threading.ThreadPool.QueueUserWorkItem
			(
				new System.Threading.WaitCallback
				(
					delegate(object stateInfo)
					{
						GaussianBlurFastHorizontal(output2, output, workItemsBatchStart, workItemsBatchSize, textureSize);
						System.Threading.Interlocked.Decrement(ref threadCount);
					}
				)
			);
		}
		
		GaussianBlurFastHorizontal(output2, output, i * workItemsBatchSize, size - (i * workItemsBatchSize), textureSize);
		
		// Wait for all threads to complete
		do { } while (System.Threading.Interlocked.Read(ref threadCount) > 0);
	}
	
	/// <summary>
	/// Blurs columns startColumns to startColumns + numColumns - 1 down every row, weighting rows
	/// y-2 to y+2 by 6, 21, 31, 27 and 15. These sum to 100, so dividing by 100 keeps a flat value:
	/// five inputs of 200 give 20000 / 100 = 200. i walks output row by row and skips the columns
	/// owned by other batches at each end of a row.
	/// </summary>
	static private void GaussianBlurFastVertical(uint[] input, uint[] output, int startColumns, int numColumns, int textureSize)
	{
		// Offset of the start of the last row; the edge loops clamp row offsets to 0..this value,
		// so rows above the top repeat row 0 and rows below the bottom repeat the last row.
		int maxTextureSize = textureSize * (textureSize - 1);
		
		int i = 0;
		
		// First rows
		for (int y = 0; y < 2; y++)
		{
			int u = (y - 2) * textureSize;
			
			i += startColumns;
			for (int x = startColumns; x < startColumns + numColumns; x++)
			{
				int v = x;
				int k = u;
				uint val = input[TTMathf.Clamp(k, 0, maxTextureSize) + v] * 6;
				k += textureSize;
				val += input[TTMathf.Clamp(k, 0, maxTextureSize) + v] * 21;
				k += textureSize;
				val += input[TTMathf.Clamp(k, 0, maxTextureSize) + v] * 31;
				k += textureSize;
				val += input[TTMathf.Clamp(k, 0, maxTextureSize) + v] * 27;
				k += textureSize;
				val += input[TTMathf.Clamp(k, 0, maxTextureSize) + v] * 15;

				output[i++] = (uint)val / 100;
			}
			i += textureSize - startColumns - numColumns;
		}
		
		// Middle rows with no bounds check
		for (int y = 2; y < textureSize - 2; y++)
		{
			// In middle rows all five source rows lie inside the image, so the clamps are dropped.
			int u = (y - 2) * textureSize;
			
			i += startColumns;
			for (int x = startColumns; x < startColumns + numColumns; x++)
			{
				int v = x;
				int k = u;
				uint val = input[k + v] * 6;
				k += textureSize;
				val += input[k + v] * 21;
				k += textureSize;
				val += input[k + v] * 31;
				k += textureSize;
				val += input[k + v] * 27;
				k += textureSize;
				val += input[k + v] * 15;
				
				output[i++] = (uint)val / 100;
			}
			i += textureSize - startColumns - numColumns;
		}
		
		// Last rows
		for (int y = textureSize - 2; y < textureSize; y++)
		{
			int u = (y - 2) * textureSize;
			
			i += startColumns;
			for (int x = startColumns; x < startColumns + numColumns; x++)
			{
				int v = x;
				int k = u;
				uint val = input[TTMathf.Clamp(k, 0, maxTextureSize) + v] * 6;
				k += textureSize;
				val += input[TTMathf.Clamp(k, 0, maxTextureSize) + v] * 21;
				k += textureSize;
				val += input[TTMathf.Clamp(k, 0, maxTextureSize) + v] * 31;
				k += textureSize;
				val += input[TTMathf.Clamp(k, 0, maxTextureSize) + v] * 27;
				k += textureSize;
				val += input[TTMathf.Clamp(k, 0, maxTextureSize) + v] * 15;
				
				output[i++] = (uint)val / 100;
			}
			i += textureSize - startColumns - numColumns;
		}
	}

	/// <summary>
	/// Blurs whole rows startRow to startRow + numRows - 1 with the same 6, 21, 31, 27, 15 weights
	/// over columns x-2 to x+2; i is the start of the current input row and index the matching
	/// output position.
	/// </summary>
	static private void GaussianBlurFastHorizontal(uint[] input, uint[] output, int startRow, int numRows, int textureSize)
	{
		int maxTextureSize = textureSize - 1;
		int i = startRow * textureSize;
		int last = i + numRows * textureSize;
			
		// First columns
		int index = startRow * textureSize;
		for (; i < last; i += textureSize)
		{
			for (int x = 0; x < 2; x++)
			{
				// At x = 0 the taps clamp to columns 0, 0, 0, 1 and 2; the last two columns clamp
				// their right-hand taps to textureSize - 1 in the same way.
				int v = x - 2;
				uint val = input[i + TTMathf.Clamp(v++, 0, maxTextureSize)] * 6;
				val += input[i + TTMathf.Clamp(v++, 0, maxTextureSize)] * 21;
				val += input[i + TTMathf.Clamp(v++, 0, maxTextureSize)] * 31;
				val += input[i + TTMathf.Clamp(v++, 0, maxTextureSize)] * 27;
				val += input[i + TTMathf.Clamp(v, 0, maxTextureSize)] * 15;
				
				output[index++] = (uint)val / 100;
			}

			// Middle columns with no bounds check
			for (int x = 2; x < textureSize - 2; x++)
			{
				int v = x - 2;
				uint val = input[i + v++] * 6;
				val += input[i + v++] * 21;
				val += input[i + v++] * 31;
				val += input[i + v++] * 27;
				val += input[i + v] * 15;
				
				output[index++] = (uint)val / 100;
			}
				
			// Last columns
			for (int x = textureSize - 2; x < textureSize; x++)
			{
				int v = x - 2;
				uint val = input[i + TTMathf.Clamp(v++, 0, maxTextureSize)] * 6;
				val += input[i + TTMathf.Clamp(v++, 0, maxTextureSize)] * 21;
				val += input[i + TTMathf.Clamp(v++, 0, maxTextureSize)] * 31;
				val += input[i + TTMathf.Clamp(v++, 0, maxTextureSize)] * 27;
				val += input[i + TTMathf.Clamp(v, 0, maxTextureSize)] * 15;
				
				output[index++] = (uint)val / 100;
			}
		}
	}
	
	/// <summary>
	/// Same two passes as the uint overload, on bytes; each pass truncates to byte, so values round
	/// down twice.
	/// </summary>
	public static void GaussianBlur(byte[] output, byte[] output2, int textureSize, float blurBorder)
	{
		// Horizontal
		float maxTextureSize = textureSize - 1;
		for (int y = 0; y < textureSize; y++)
		{
			for (int x = 0; x < textureSize; x++)
			{
				int v = x;
				int u = y;
				
				float val = output[(int)TTMathf.Clamp(u - 4.0f * blurBorder, 0.0f, maxTextureSize) * textureSize + v] * 0.06f;
				val += output[(int)TTMathf.Clamp(u - 3.0f * blurBorder, 0.0f, maxTextureSize) * textureSize + v] * 0.09f;
				val += output[(int)TTMathf.Clamp(u - 2.0f * blurBorder, 0.0f, maxTextureSize) * textureSize + v] * 0.12f;
				val += output[(int)TTMathf.Clamp(u - 1.0f * blurBorder, 0.0f, maxTextureSize) * textureSize + v] * 0.15f;
				val += output[(int)TTMathf.Clamp((float)u, 0.0f, maxTextureSize) * textureSize + v] * 0.16f;
				val += output[(int)TTMathf.Clamp(u + 1.0f * blurBorder, 0.0f, maxTextureSize) * textureSize + v] * 0.15f;
				val += output[(int)TTMathf.Clamp(u + 2.0f * blurBorder, 0.0f, maxTextureSize) * textureSize + v] * 0.12f;
				val += output[(int)TTMathf.Clamp(u + 3.0f * blurBorder, 0.0f, maxTextureSize) * textureSize + v] * 0.09f;
				val += output[(int)TTMathf.Clamp(u + 4.0f * blurBorder, 0.0f, maxTextureSize) * textureSize + v] * 0.06f;

				output2[y * textureSize + x] = (byte)val;
			}
		}

		// Vertical
		for (int y = 0; y < textureSize; y++)
		{
			for (int x = 0; x < textureSize; x++)
			{
				int v = x;
				int u = y;
				
				float val = output2[u * textureSize + (int)TTMathf.Clamp(v - 4.0f * blurBorder, 0.0f, maxTextureSize)] * 0.06f;
				val += output2[u * textureSize + (int)TTMathf.Clamp(v - 3.0f * blurBorder, 0.0f, maxTextureSize)] * 0.09f;
				val += output2[u * textureSize + (int)TTMathf.Clamp(v - 2.0f * blurBorder, 0.0f, maxTextureSize)] * 0.12f;
				val += output2[u * textureSize + (int)TTMathf.Clamp(v - 1.0f * blurBorder, 0.0f, maxTextureSize)] * 0.15f;
				val += output2[u * textureSize + (int)TTMathf.Clamp((float)v, 0.0f, maxTextureSize)] * 0.16f;
				val += output2[u * textureSize + (int)TTMathf.Clamp(v + 1.0f * blurBorder, 0.0f, maxTextureSize)] * 0.15f;
				val += output2[u * textureSize + (int)TTMathf.Clamp(v + 2.0f * blurBorder, 0.0f, maxTextureSize)] * 0.12f;
				val += output2[u * textureSize + (int)TTMathf.Clamp(v + 3.0f * blurBorder, 0.0f, maxTextureSize)] * 0.09f;
				val += output2[u * textureSize + (int)TTMathf.Clamp(v + 4.0f * blurBorder, 0.0f, maxTextureSize)] * 0.06f;
				
				output[y * textureSize + x] = (byte)val;
			}
		}
	}
	
	/// <summary>
	/// Same pass order, scratch use and batching as the uint overload, on byte buffers.
	/// </summary>
	public static void GaussianBlurFast(byte[] output, byte[] output2, int textureSize)
	{
		long threadCount = 0;

		// Vertical
		int size = textureSize;
		int workItemsBatchSize = size / App.sMaxThreads;
		
		int i;
		for (i=0; i<App.sMaxThreads-1; i++)
		{
			System.Threading.Interlocked.Increment(ref threadCount);
			int workItemsBatchStart = i * workItemsBatchSize;
			System.Threading.ThreadPool.QueueUserWorkItem
			(
				new System.Threading.WaitCallback
				(
					delegate(object stateInfo)
					{
						GaussianBlurFastVertical(output, output2, workItemsBatchStart, workItemsBatchSize, textureSize);
						System.Threading.Interlocked.Decrement(ref threadCount);
					}
				)
			);
		}
		
		GaussianBlurFastVertical(output, output2, i * workItemsBatchSize, size - (i * workItemsBatchSize), textureSize);
		
		// Wait for all threads to complete
		do { } while (System.Threading.Interlocked.Read(ref threadCount) > 0);
		
		// Horizontal
		for (i=0; i<App.sMaxThreads-1; i++)
		{
			System.Threading.Interlocked.Increment(ref threadCount);
			int workItemsBatchStart = i * workItemsBatchSize;
			System.Threading.ThreadPool.QueueUserWorkItem
			(
				new System.Threading.WaitCallback
				(
					delegate(object stateInfo)
					{
						GaussianBlurFastHorizontal(output2, output, workItemsBatchStart, workItemsBatchSize, textureSize);
						System.Threading.Interlocked.Decrement(ref threadCount);
					}
				)
			);
		}
		
		GaussianBlurFastHorizontal(output2, output, i * workItemsBatchSize, size - (i * workItemsBatchSize), textureSize);
		
		// Wait for all threads to complete
		do { } while (System.Threading.Interlocked.Read(ref threadCount) > 0);
	}
	
	/// <summary>
	/// Sums are accumulated in uint, so the largest, 255 * 100 = 25500, fits, and the value after
	/// dividing by 100 stays within a byte.
	/// </summary>
	static private void GaussianBlurFastVertical(byte[] input, byte[] output, int startColumns, int numColumns, int textureSize)
	{
		int maxTextureSize = textureSize * (textureSize - 1);
		
		int i = 0;
		
		// First rows
		for (int y = 0; y < 2; y++)
		{
			int u = (y - 2) * textureSize;
			
			i += startColumns;
			for (int x = startColumns; x < startColumns + numColumns; x++)
			{
				int v = x;
				int k = u;
				uint val = input[TTMathf.Clamp(k, 0, maxTextureSize) + v] * 6u;
				k += textureSize;
				val += input[TTMathf.Clamp(k, 0, maxTextureSize) + v] * 21u;
				k += textureSize;
				val += input[TTMathf.Clamp(k, 0, maxTextureSize) + v] * 31u;
				k += textureSize;
				val += input[TTMathf.Clamp(k, 0, maxTextureSize) + v] * 27u;
				k += textureSize;
				val += input[TTMathf.Clamp(k, 0, maxTextureSize) + v] * 15u;

				output[i++] = (byte)(val / 100);
			}
			i += textureSize - startColumns - numColumns;
		}
		
		// Middle rows with no bounds check
		for (int y = 2; y < textureSize - 2; y++)
		{
			int u = (y - 2) * textureSize;
			
			i += startColumns;
			for (int x = startColumns; x < startColumns + numColumns; x++)
			{
				int v = x;
				int k = u;
				uint val = input[k + v] * 6u;
				k += textureSize;
				val += input[k + v] * 21u;
				k += textureSize;
				val += input[k + v] * 31u;
				k += textureSize;
				val += input[k + v] * 27u;
				k += textureSize;
				val += input[k + v] * 15u;
				
				output[i++] = (byte)(val / 100);
			}
			i += textureSize - startColumns - numColumns;
		}
		
		// Last rows
		for (int y = textureSize - 2; y < textureSize; y++)
		{
			int u = (y - 2) * textureSize;
			
			i += startColumns;
			for (int x = startColumns; x < startColumns + numColumns; x++)
			{
				int v = x;
				int k = u;
				uint val = input[TTMathf.Clamp(k, 0, maxTextureSize) + v] * 6u;
				k += textureSize;
				val += input[TTMathf.Clamp(k, 0, maxTextureSize) + v] * 21u;
				k += textureSize;
				val += input[TTMathf.Clamp(k, 0, maxTextureSize) + v] * 31u;
				k += textureSize;
				val += input[TTMathf.Clamp(k, 0, maxTextureSize) + v] * 27u;
				k += textureSize;
				val += input[TTMathf.Clamp(k, 0, maxTextureSize) + v] * 15u;
				
				output[i++] = (byte)(val / 100);
			}
			i += textureSize - startColumns - numColumns;
		}
	}

	/// <summary>
	/// Byte counterpart of the uint horizontal pass, with the same clamped edge columns and
	/// unclamped middle columns.
	/// </summary>
	static private void GaussianBlurFastHorizontal(byte[] input, byte[] output, int startRow, int numRows, int textureSize)
	{
		int maxTextureSize = textureSize - 1;
		int i = startRow * textureSize;
		int last = i + numRows * textureSize;
			
		// First columns
		int index = startRow * textureSize;
		for (; i < last; i += textureSize)
		{
			for (int x = 0; x < 2; x++)
			{
				int v = x - 2;
				uint val = input[i + TTMathf.Clamp(v++, 0, maxTextureSize)] * 6u;
				val += input[i + TTMathf.Clamp(v++, 0, maxTextureSize)] * 21u;
				val += input[i + TTMathf.Clamp(v++, 0, maxTextureSize)] * 31u;
				val += input[i + TTMathf.Clamp(v++, 0, maxTextureSize)] * 27u;
				val += input[i + TTMathf.Clamp(v, 0, maxTextureSize)] * 15u;
				
				output[index++] = (byte)(val / 100);
			}

			// Middle columns with no bounds check
			for (int x = 2; x < textureSize - 2; x++)
			{
				int v = x - 2;
				uint val = input[i + v++] * 6u;
				val += input[i + v++] * 21u;
				val += input[i + v++] * 31u;
				val += input[i + v++] * 27u;
				val += input[i + v] * 15u;
				
				output[index++] = (byte)(val / 100);
			}
				
			// Last columns
			for (int x = textureSize - 2; x < textureSize; x++)
			{
				int v = x - 2;
				uint val = input[i + TTMathf.Clamp(v++, 0, maxTextureSize)] * 6u;
				val += input[i + TTMathf.Clamp(v++, 0, maxTextureSize)] * 21u;
				val += input[i + TTMathf.Clamp(v++, 0, maxTextureSize)] * 31u;
				val += input[i + TTMathf.Clamp(v++, 0, maxTextureSize)] * 27u;
				val += input[i + TTMathf.Clamp(v, 0, maxTextureSize)] * 15u;
				
				output[index++] = (byte)(val / 100);
			}
		}
	}
}
