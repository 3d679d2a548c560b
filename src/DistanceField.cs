/*
 * Builds a 512x512 byte signed distance field of level scenery and answers point and ray queries
 * against it. Generate copies the half-resolution block map into a buffer and warps it with a
 * perturbation texture in two passes. Level script hooks can then edit it through the MapEdit
 * keyword, a solid border is forced, and a two-pass Euclidean distance transform runs for solid
 * and for open cells. The scaled difference of the two distances is stored in mCoreField. The
 * static queries read mCoreField through the Instance set by the constructor, so Generate must
 * have run first.
 */
using System;
using System.Threading;
using Tuna;
using ZalsaLix;

public class DistanceField
{
	/// <summary>
	/// Base-2 logarithm of DistanceFieldSize: 1 &lt;&lt; 9 = 512.
	/// </summary>
	public const int DistanceFieldSizeB = 9;
	public const int DistanceFieldSize = 512;
	public const int DistanceFieldSizeMinusOne = DistanceFieldSize-1;
	public const int CoreScale = 4;
	public const float CoreScaleF = 4f;

	/// <summary>
	/// Width in cells of the solid frame Generate writes on every side; GetDFCoordsClamped reports
	/// values above 255 there instead of reading the field.
	/// </summary>
	public const int BorderThickness = 4;

	/// <summary>
	/// One byte per cell, row-major at index y * 512 + x. An edge between solid and open stores
	/// 128, and each cell of distance adds 4 inside solid or subtracts 4 in open space, clamped to
	/// 0..255. Allocated by the first Generate and reused afterwards.
	/// </summary>
	public byte[] mCoreField;
	/// <summary>
	/// Non-null only while the CustomiseMap script hook runs, pointing at the perturbed buffer so
	/// MapEditCB writes there instead of the block map.
	/// </summary>
	private uint[] mTemporaryBuffer;

	public static DistanceField Instance
	{
		get; set;
	}

	public DistanceField()
	{
		// The last constructed instance becomes the one all static queries read.
		Instance = this;
		TTScript.AddKeywordDelegate("MapEdit", MapEditCB);
	}

	/// <summary>
	/// Truncates each coordinate to an integer cell index and reads it through GetDFCoordsClamped.
	/// </summary>
	public static int GetPoint(ZalsaLix.Vector2 point)
	{
		int pointx = (int)point.x * DistanceFieldSize / DistanceFieldSize;
		int pointy = (int)point.y * DistanceFieldSize / DistanceFieldSize;
		return GetDFCoordsClamped(pointx, pointy);
	}


	/// <summary>
	/// Cells within BorderThickness of an edge return 255 plus their depth into the border, so they
	/// always read as solid: x = 1 gives 255 + (4 - 1) = 258, and x = 511 gives 255 + (511 - 508) =
	/// 258. The test uses &gt;, so x = 508 still reads the field. Any integer is accepted, because
	/// every coordinate outside 4..508 is caught before the array read.
	/// </summary>
	public static int GetDFCoordsClamped(int x, int y)
	{
		if(x < BorderThickness)
		{
			return 255 + (BorderThickness - x);
		}
		if(x > (DistanceFieldSize - BorderThickness))
		{
			return 255 + (x - (DistanceFieldSize - BorderThickness));
		}
		if(y < BorderThickness)
		{
			return 255 + (BorderThickness - y);
		}
		if(y > (DistanceFieldSize - BorderThickness))
		{
			return 255 + (y - (DistanceFieldSize - BorderThickness));
		}
		return (int)Instance.mCoreField[y * DistanceFieldSize + x];
	}

	/// <summary>
	/// The threshold of 120 plus bias sits below the 128 edge value, so open cells close to scenery
	/// count too. An open cell exactly 2 cells from solid stores 128 - 2 * 4 = 120 and passes with
	/// bias 0; a positive bias shrinks this margin.
	/// </summary>
	public static bool IsInScenery(ZalsaLix.Vector2 point, float bias=0.0f)
	{
		return GetPoint(point) >= (128 - 8) + bias;
	}

	// start is position,
	// angle is direction in rotations (i.e. 0 = straight up)
	// length is how far we'll raycast
	public static bool LineOfSight(ZalsaLix.Vector2 start, float length, float angle)
	{
		// Direction is (Sin(angle), -Cos(angle)), so angle 0 points toward negative y; the
		// endpoint lies length units along it.
		ZalsaLix.Vector2 end = start + new ZalsaLix.Vector2(TTMathf.Sin(angle), -TTMathf.Cos(angle)) * length;
		return LineOfSight(start, end);
	}

	// start is position,
	// angle is direction in rotations (i.e. 0 = straight up)
	// length is how far we'll raycast
	public static bool LineOfSightClipped(ZalsaLix.Vector2 start, float length, float angle)
	{
		// Same endpoint construction as LineOfSight above.
		ZalsaLix.Vector2 end = start + new ZalsaLix.Vector2(TTMathf.Sin(angle), -TTMathf.Cos(angle)) * length;
		return LineOfSightClipped(start, end);
	}

	// Takes line and checks if visible to the player
	// returns true of the line is visible to the player, false otherwise;
	public static bool LineOfSightClipped(ZalsaLix.Vector2 start, ZalsaLix.Vector2 end)
	{
		// Walks every cell the segment crosses with a parametric grid traversal. A ray starting
		// inside scenery may pass through it until it first reaches an open cell (byte <= 128);
		// from then on any solid cell (> 128) blocks. Leaving the 512x512 grid also returns false.
		// A cell size of 1 means world units equal field cells.
		float cellSize = 1f; //ft

		float x0 = start.x; // origin of the line
		float y0 = start.y; // origin of the line
		float x1 = end.x; // end of the line
		float y1 = end.y; // end of the line

		// which cell are we in
		int ox = (int)(x0 / cellSize);
		int oy = (int)(y0 / cellSize);
		int cx = (int)(x1 / cellSize);
		int cy = (int)(y1 / cellSize);

		// Direction to step in for ray (1 or -1 for x and y)
		int stepX = x0 < x1 ? 1 : (x0 > x1 ? -1 : 0);
		int stepY = y0 < y1 ? 1 : (y0 > y1 ? -1 : 0);

		// Find first horizontal and vertical crossing points
		float hCellX = (float)cellSize * (int)(ox);
		float vCellX = hCellX + cellSize;
		// tIntX is the fraction of the segment travelled when the ray first crosses a vertical
		// cell line. From x0 = 10.25 to x1 = 14.25 this gives (11 - 10.25) / 4 = 0.1875, and tDelX
		// = 1 / 4 = 0.25 per further cell. If x0 == x1 the float division gives infinity, so x is
		// never stepped.
		float tIntX = (x0 > x1 ? (x0 - hCellX) : (vCellX - x0)) / TTMathf.Abs(x1 - x0);

		float hCellY = (float)cellSize * (int)(oy);
		float vCellY = hCellY + cellSize;
		float tIntY = (y0 > y1 ? (y0 - hCellY) : (vCellY - y0)) / TTMathf.Abs(y1 - y0);


		// Distance along the ray between cell crossings
		float tDelX = (cellSize / TTMathf.Abs(x1 - x0));
		float tDelY = (cellSize / TTMathf.Abs(y1 - y0));

		// Rows are kept pre-multiplied by the row width so oy + ox is the array index directly;
		// the bounds test below therefore compares oy against 512 * 512.
		oy *= DistanceFieldSize;
		cy *= DistanceFieldSize;
		stepY *= DistanceFieldSize;

		// Go through uniform grid
		// Clips against opaque cells

		if(ox < 0 || ox >= DistanceFieldSize || oy < 0 || oy >= DistanceFieldSize * DistanceFieldSize)
		{
			return false;
		}


		// Records whether the ray starts in solid, so that leading solid cells can be skipped.
		bool isInScenery = Instance.mCoreField[oy + ox] > 128;


		while(true)
		{
			if(ox < 0 || ox >= DistanceFieldSize || oy < 0 || oy >= DistanceFieldSize * DistanceFieldSize)
			{
				return false;
			}

			if(isInScenery)
			{
				if(Instance.mCoreField[oy + ox] <= 128)
				{
					isInScenery = false;
				}
			}
			else
			{
				if(Instance.mCoreField[oy + ox] > 128)
				{
					return false;
				}
			}

			// Steps along whichever axis reaches its next cell line sooner. The walk stops once
			// that axis is already on the end cell, so the end cell is the last one tested. A
			// zero-length segment tests only its start cell, since both t values are infinite and
			// x is chosen.
			if(tIntX <= tIntY)
			{
				if(ox == cx) break;
				tIntX += tDelX;
				ox += stepX;
			}
			else
			{
				if(oy == cy) break;
				tIntY += tDelY;
				oy += stepY;
			}
		}

		return true;
	}

	// Takes line and checks if visible to the player
	// returns true of the line is visible to the player, false otherwise;
	public static bool LineOfSight(ZalsaLix.Vector2 start, ZalsaLix.Vector2 end)
	{
		// Same traversal as LineOfSightClipped, but the start cell is tested too, so a ray
		// starting in scenery fails at once. Both endpoints must lie inside the field, as indices
		// are not range-checked here.
		float cellSize = 1f; //ft

		float x0 = start.x; // origin of the line
		float y0 = start.y; // origin of the line
		float x1 = end.x; // end of the line
		float y1 = end.y; // end of the line

		// which cell are we in
		int ox = (int)(x0 / cellSize);
		int oy = (int)(y0 / cellSize);
		int cx = (int)(x1 / cellSize);
		int cy = (int)(y1 / cellSize);

		// Direction to step in for ray (1 or -1 for x and y)
		int stepX = x0 < x1 ? 1 : (x0 > x1 ? -1 : 0);
		int stepY = y0 < y1 ? 1 : (y0 > y1 ? -1 : 0);

		// Find first horizontal and vertical crossing points
		float hCellX = (float)cellSize * (int)(ox);
		float vCellX = hCellX + cellSize;
		float tIntX = (x0 > x1 ? (x0 - hCellX) : (vCellX - x0)) / TTMathf.Abs(x1 - x0);

		float hCellY = (float)cellSize * (int)(oy);
		float vCellY = hCellY + cellSize;
		float tIntY = (y0 > y1 ? (y0 - hCellY) : (vCellY - y0)) / TTMathf.Abs(y1 - y0);


		// Distance along the ray between cell crossings
		float tDelX = (cellSize / TTMathf.Abs(x1 - x0));
		float tDelY = (cellSize / TTMathf.Abs(y1 - y0));

		oy *= DistanceFieldSize;
		cy *= DistanceFieldSize;
		stepY *= DistanceFieldSize;

		// Go through uniform grid
		// Clips against opaque cells
		while(true)
		{
			if(Instance.mCoreField[oy + ox] > 128)
			{
				return false;
			}

			if(tIntX <= tIntY)
			{
				if(ox == cx) break;
				tIntX += tDelX;
				ox += stepX;
			}
			else
			{
				if(oy == cy) break;
				tIntY += tDelY;
				oy += stepY;
			}
		}

		return true;
	}

	/// <summary>
	/// Same traversal as LineOfSight. On reaching a solid cell it writes that cell's integer corner
	/// to intercept, with oy divided by the row width to recover the row, and returns false. When
	/// the path is clear it returns true and leaves intercept untouched.
	/// </summary>
	public static bool Intercept(ZalsaLix.Vector2 start, ZalsaLix.Vector2 end, ref ZalsaLix.Vector2 intercept)
	{
		float cellSize = 1f; //ft

		float x0 = start.x; // origin of the line
		float y0 = start.y; // origin of the line
		float x1 = end.x; // end of the line
		float y1 = end.y; // end of the line

		// which cell are we in
		int ox = (int)(x0 / cellSize);
		int oy = (int)(y0 / cellSize);
		int cx = (int)(x1 / cellSize);
		int cy = (int)(y1 / cellSize);

		// Direction to step in for ray (1 or -1 for x and y)
		int stepX = x0 < x1 ? 1 : (x0 > x1 ? -1 : 0);
		int stepY = y0 < y1 ? 1 : (y0 > y1 ? -1 : 0);

		// Find first horizontal and vertical crossing points
		float hCellX = (float)cellSize * (int)(ox);
		float vCellX = hCellX + cellSize;
		float tIntX = (x0 > x1 ? (x0 - hCellX) : (vCellX - x0)) / TTMathf.Abs(x1 - x0);

		float hCellY = (float)cellSize * (int)(oy);
		float vCellY = hCellY + cellSize;
		float tIntY = (y0 > y1 ? (y0 - hCellY) : (vCellY - y0)) / TTMathf.Abs(y1 - y0);


		// Distance along the ray between cell crossings
		float tDelX = (cellSize / TTMathf.Abs(x1 - x0));
		float tDelY = (cellSize / TTMathf.Abs(y1 - y0));

		oy *= DistanceFieldSize;
		cy *= DistanceFieldSize;
		stepY *= DistanceFieldSize;

		// Go through uniform grid
		// Clips against opaque cells
		while(true)
		{
			if(Instance.mCoreField[oy + ox] > 128)
			{
				intercept = new ZalsaLix.Vector2(ox * cellSize, oy / DistanceFieldSize * cellSize);
				return false;
			}

			if(tIntX <= tIntY)
			{
				if(ox == cx) break;
				tIntX += tDelX;
				ox += stepX;
			}
			else
			{
				if(oy == cy) break;
				tIntY += tDelY;
				oy += stepY;
			}
		}

		return true;
	}


	/// <summary>
	/// Stages run in a fixed order and each reads what the previous one wrote, which is why every
	/// stage waits for threadCount to fall back to zero before the next starts.
	/// </summary>
	public void Generate()
	{
		long threadCount = 0;
		int r;
		int rows = DistanceFieldSize;
		// Rows per pool work item; the calling thread takes all rows left after sMaxThreads - 1
		// batches. With sMaxThreads = 3 the batch is 170, the items cover rows 0-169 and 170-339,
		// and the caller covers 340-511.
		int workItemsBatchSize = rows / App.sMaxThreads ;

		uint[] buffer1 = new uint[DistanceFieldSize * DistanceFieldSize];
		uint[] buffer2 = new uint[DistanceFieldSize * DistanceFieldSize];
		TTDebug.StartProfile(0);

		// Null here makes MapEdit calls from CustomiseMapEarly write to the block map, which
		// GenerateBasicMap reads next.
		mTemporaryBuffer = null;

		if(Level.sScript.FuncExists("CustomiseMapEarly"))
		{
			Level.sScript.Call("CustomiseMapEarly", false);
		}
		TTDebug.Profile("CustomiseMapEarly");

		// Do the basic core stage into buffer 1
		for(r = 0; r < App.sMaxThreads-1; r++)
		{
			// Incremented before queueing so the spin-wait cannot see zero before a queued item
			// has run.
			Interlocked.Increment(ref threadCount);
			int workItemsBatchStart = r * workItemsBatchSize;
			// workItemsBatchStart is declared inside the loop so each delegate captures its own
			// value, while threadCount is one captured local shared by all items.
			System.Threading.ThreadPool.QueueUserWorkItem(delegate(object stateInfo)
			{
				GenerateBasicMap(buffer1, workItemsBatchStart, workItemsBatchSize);
				Interlocked.Decrement(ref threadCount);
			});

		}

		GenerateBasicMap(buffer1, r * workItemsBatchSize, rows - r * workItemsBatchSize);
		// Spins until every pool item has decremented the counter.
		while(Interlocked.Read(ref threadCount) > 0)
		{
			// nop until all threads are done
		}

		TTDebug.Profile("Basic map");

		ResourceManager.LevelTexture texture = App.sResourceManager.GetModifierTexture(ResourceManager.LevelTextureTypes.Perturbation, TTScript.Get("Level.DistanceField.PerturbationTexture").String);
		byte[] perturbationTextureBuffer = texture.mBuffer;

		int pw = texture.mImage.Size.Width;
		int ph = texture.mImage.Size.Height;

		int perturbationAmount = TTScript.Get("Level.DistanceField.PerturbationAmount").Integer;

		// Horizontal Perturbation buffer 1 -> buffer 2
		for(r = 0; r < App.sMaxThreads-1; r++)
		{
			Interlocked.Increment(ref threadCount);
			int workItemsBatchStart = r * workItemsBatchSize;
			System.Threading.ThreadPool.QueueUserWorkItem(delegate(object stateInfo)
			{

				GeneratePerturbationHorizontal(buffer1, buffer2, workItemsBatchStart, workItemsBatchSize, perturbationTextureBuffer, pw, ph, perturbationAmount);
				Interlocked.Decrement(ref threadCount);
			});
		}

		GeneratePerturbationHorizontal(buffer1, buffer2, r * workItemsBatchSize, rows - r * workItemsBatchSize, perturbationTextureBuffer, pw, ph, perturbationAmount);
		while(Interlocked.Read(ref threadCount) > 0)
		{
			// nop until all threads are done
		}

		// Vertical Perturbation buffer 2 -> buffer 1
		for(r = 0; r < App.sMaxThreads-1; r++)
		{
			Interlocked.Increment(ref threadCount);
			int workItemsBatchStart = r * workItemsBatchSize;
			System.Threading.ThreadPool.QueueUserWorkItem(delegate(object stateInfo)
			{

				GeneratePerturbationVertical(buffer2, buffer1, workItemsBatchStart, workItemsBatchSize, perturbationTextureBuffer, pw, ph, perturbationAmount);
				Interlocked.Decrement(ref threadCount);
			});
		}

		GeneratePerturbationVertical(buffer2, buffer1, r * workItemsBatchSize, rows - r * workItemsBatchSize, perturbationTextureBuffer, pw, ph, perturbationAmount);
		while(Interlocked.Read(ref threadCount) > 0)
		{
			// nop until all threads are done
		}
		TTDebug.Profile("Perturbation");

		// MapEdit calls made by CustomiseMap now edit the warped buffer directly; the field is
		// reset to null afterwards.
		mTemporaryBuffer = buffer1;
		if(Level.sScript.FuncExists("CustomiseMap"))
		{
			Level.sScript.Call("CustomiseMap", false);
		}
		mTemporaryBuffer = null;

		TTDebug.Profile("CustomiseMap");

		int i,j,k,l;

		// Ensure we always have a solid border
		for(i = 0; i < BorderThickness; i++)
		{
			for(j = 0; j < DistanceFieldSize; j++)
			{
				buffer1[i * DistanceFieldSize + j] = uint.MaxValue;
			}
		}
		for(i = 0; i < DistanceFieldSize; i++)
		{
			for(j = 0; j < BorderThickness; j++)
			{
				buffer1[i * DistanceFieldSize + j] = uint.MaxValue;
			}
			for(j = DistanceFieldSize-BorderThickness; j < DistanceFieldSize; j++)
			{
				buffer1[i * DistanceFieldSize + j] = uint.MaxValue;
			}
		}
		for(i = DistanceFieldSize-BorderThickness; i < DistanceFieldSize; i++)
		{
			for(j = 0; j < DistanceFieldSize; j++)
			{
				buffer1[i * DistanceFieldSize + j] = uint.MaxValue;
			}
		}

		// Seeds the two distance grids. grid1 has zero vectors on open cells, so it measures
		// distance from open space; grid2 has zero vectors on nonzero (solid) cells. Every other
		// cell starts at ssedEmpty.
		for(k = 0,l = 0; l < DistanceFieldSize; ++l)
		{
			for(int m=0; m<DistanceFieldSize;++m)
			{
				uint p = buffer1[k];
				if(p != 0)
				{
					grid1[k] = ssedEmpty;
					grid2[k++] = ssedInside;
				}
				else
				{
					grid1[k] = ssedInside;
					grid2[k++] = ssedEmpty;
				}
			}
		}

		TTDebug.Profile("PreSSED");

		r = 0;
		Interlocked.Increment(ref threadCount);
		// The two grids are independent, so one is transformed in the pool while the caller
		// transforms the other.
		System.Threading.ThreadPool.QueueUserWorkItem(delegate(object stateInfo)
			{

				SSEDGenerateFast(grid1);
				Interlocked.Decrement(ref threadCount);
			});

		SSEDGenerateFast(grid2);

		while(Interlocked.Read(ref threadCount) > 0)
		{
			// nop until all threads are done
		}
		TTDebug.Profile("SSEDGenerate");

		// Allocated on the first call and overwritten in place by later ones.
		if(mCoreField == null)
		{
			mCoreField = new byte[DistanceFieldSize * DistanceFieldSize];
		}
		for(r = 0; r < App.sMaxThreads-1; r++)
		{
			Interlocked.Increment(ref threadCount);
			int workItemsBatchStart = r * workItemsBatchSize;
			System.Threading.ThreadPool.QueueUserWorkItem(delegate(object stateInfo)
			{
				GenerateField(mCoreField, workItemsBatchStart, workItemsBatchSize);
				Interlocked.Decrement(ref threadCount);
			});

		}

		GenerateField(mCoreField, r * workItemsBatchSize, rows - r * workItemsBatchSize);


		while(Interlocked.Read(ref threadCount) > 0)
		{
			// nop until all threads are done
		}

		TTDebug.Profile("Field");
	}


	/// <summary>
	/// Reads the block map at half resolution: field cell (x, y) takes block cell [x / 2, y / 2].
	/// Offsets advance by 256 per cell and &gt;&gt; 9 divides by 512, so field row 5 gives 1280
	/// &gt;&gt; 9 = 2 and column 7 gives 1792 &gt;&gt; 9 = 3. Exactly numRows full rows from
	/// startRows are written, so callers with disjoint row ranges do not overlap.
	/// </summary>
	private void GenerateBasicMap(uint[] output, int startRows, int numRows)
	{
		var tempMap = App.sGame.mLevelManager.mBlockMap;
		tempMap.Border = false;

		int poff;
		int ptoff = startRows * 256;

		int putoff = ptoff + numRows * 256;
		int pdoff = startRows * DistanceFieldSize;
		for(poff = ptoff; poff < putoff; poff += 256)
		{
			for(int pux = 0; pux < 256 * 512; pux += 256)
			{
				output[pdoff++] = (uint)tempMap[pux>>9, poff>>9];
			}
		}
	}

	/// <summary>DO HORIZONTAL PERTURBATIONS FOR INPUT -> OUTPUT</summary>
	private void GeneratePerturbationHorizontal(uint[] input, uint[] output, int startRows, int numRows, byte[] perturbationTextureBuffer, int pw, int ph, int perturbationAmount)
	{
		// Each output cell copies an input cell displaced by an offset from the perturbation
		// texture; the same offset is added to both column and row, each clamped to 0..511. Only
		// the given output rows are written, but input may be read from any row, so the whole
		// input must be finished first.
		int j, k, startOutputOffset;
		const float xmax = DistanceFieldSize-1;

		startOutputOffset = startRows * DistanceFieldSize;

		for(j = startRows; j < startRows + numRows; j++)
		{
			for(k = 0; k < DistanceFieldSize; k++)
			{
				// Perturbation Calculation
				int pox = (k & (pw-1)) * 4;
				int poy = (j & (ph-1)) * pw * 4;
				int ptoff = poy + pox;

				// Maps the byte 0..255 to 0..amount-1, then centres it: amount 16 and texel 200
				// give (200 * 16) >> 8 = 12, minus 8 = 4.
				int perturbation = (perturbationTextureBuffer[ptoff] * perturbationAmount) >> 8; // Max Perturbation is fixed amount
				perturbation -= perturbationAmount / 2; // Center around 0
				int px = k + perturbation;
				float kkk = j + perturbation;

				if(px < 0)
				{
					px = 0;
				}
				else if(px >= DistanceFieldSize)
				{
					px = DistanceFieldSizeMinusOne;
				}

				output[startOutputOffset++] = input[(int)TTMathf.Clamp(kkk, 0f, xmax) * DistanceFieldSize + px];
			}
		}
	}


	/// <summary>DO VERTICAL PERTURBATIONS FOR INPUT -> OUTPUT</summary>
	private void GeneratePerturbationVertical(uint[] input, uint[] output, int startRows, int numRows, byte[] perturbationTextureBuffer, int pw, int ph, int perturbationAmount)
	{
		// Mirrors the horizontal pass with buffer2 as the source; the offset again shifts both row
		// and column.
		int j, k, startOutputOffset;
		const float ymax = DistanceFieldSize-1;
		startOutputOffset = DistanceFieldSize*startRows;

		for(j = startRows; j < startRows + numRows; j++)
		{
			for(k = 0; k < DistanceFieldSize; k++)
			{
				// Perturbation Calculation
				int pox = (k & (pw-1)) * 4;
				int poy = (j & (ph-1)) * pw * 4;
				int ptoff = poy + pox;

				int perturbation = (perturbationTextureBuffer[ptoff] * perturbationAmount) >> 8; // Max Perturbation is fixed amount
				perturbation -= perturbationAmount / 2; // Center around 0
				float px = k + perturbation;
				int py = j + perturbation;

				if(py < 0)
				{
					py = 0;
				}
				else if(py >= DistanceFieldSize)
				{
					py = DistanceFieldSizeMinusOne;
				}

				output[startOutputOffset++] = input[py * DistanceFieldSize + (int)TTMathf.Clamp(px, 0f, ymax)];
			}
		}
	}

	/// <summary>
	/// f1 is the distance to the nearest open cell and f2 the distance to the nearest solid cell,
	/// so their difference is positive inside solid and negative in open space. It is scaled by 4
	/// and offset by 128: a solid cell 2 deep gives 136, and an open cell 3 away gives 128 - 12 =
	/// 116. Beyond about 32 cells the value clamps.
	/// </summary>
	private void GenerateField(byte[] output, int startRows, int numRows)
	{
		int startOutputOffset = startRows * DistanceFieldSize;

		for(int j = startRows; j < startRows+numRows; j++)
		{
			for(int k = 0; k < DistanceFieldSize; k++)
			{
				float f1 = TTMathf.Sqrt(grid1[startOutputOffset].DistSq());
				float f2 = TTMathf.Sqrt(grid2[startOutputOffset].DistSq());
				float dist = f1 - f2;

				dist = TTMathf.Clamp(dist * 4 + 128, 0, 255);
				output[startOutputOffset++] = (byte)dist;
			}
		}
	}

	/// <summary>
	/// Seed value: zero offset, distance 0.
	/// </summary>
	private SSEDPoint ssedInside = new SSEDPoint(0, 0);
	/// <summary>
	/// Marks cells with no seed found yet; its squared length 9999^2 + 9999^2 = 199,960,002 stays
	/// within int even after one-cell adjustments.
	/// </summary>
	private SSEDPoint ssedEmpty = new SSEDPoint(9999, 9999);

    /// <summary>
    /// Two-pass sequential Euclidean distance transform. Each cell holds the offset to its nearest
    /// seed and takes a neighbour's offset, adjusted by the step to that neighbour, when that is
    /// shorter. The downward pass pulls from the left and the three cells above, then sweeps right
    /// to left pulling from the right; the upward pass mirrors it.
    /// </summary>
    private void SSEDGenerate(SSEDPoint[] grid)
    {
        for (int y = 0; y < 512; ++y)
        {
            for (int x = 0; x < 512; ++x)
            {
				SSEDPoint p = grid[y * 512 + x];

                SSEDCompare(grid, ref p, x, y, -1, 0);
                SSEDCompare(grid, ref p, x, y, 0, -1);
                SSEDCompare(grid, ref p, x, y, -1, -1);
                SSEDCompare(grid, ref p, x, y, 1, -1);
				grid[y * 512 + x] = p;
            }

            for (int x = 512 - 1; x >= 0; x--)
            {
				SSEDPoint p = grid[y * 512 + x];

                SSEDCompare(grid, ref p, x, y, 1, 0);

				grid[y * 512 + x] = p;
            }
        }

        for (int y = 512 - 1; y >= 0; y--)
        {
            for (int x = 512 - 1; x >= 0; x--)
            {
				SSEDPoint p = grid[y * 512 + x];

                SSEDCompare(grid, ref p, x, y, 1, 0);
                SSEDCompare(grid, ref p, x, y, 0, 1);
                SSEDCompare(grid, ref p, x, y, -1, 1);
                SSEDCompare(grid, ref p, x, y, 1, 1);

				grid[y * 512 + x] = p;
            }

            for (int x = 0; x < 512; ++x)
            {
				SSEDPoint p = grid[y * 512 + x];

                SSEDCompare(grid, ref p, x, y, -1, 0);

				grid[y * 512 + x] = p;
            }
        }
    }

    /// <summary>
    /// (v &amp; ~511) == 0 holds only for 0..511, since negatives have high bits set, so one test
    /// per axis bounds-checks the neighbour; outside the grid it counts as ssedEmpty. other is a
    /// struct copy, so adjusting it leaves the grid unchanged.
    /// </summary>
    void SSEDCompare(SSEDPoint[] grid, ref SSEDPoint p, int x, int y, int offsetx, int offsety)
    {
        int ox = x + offsetx;
        int oy = y + offsety;
		SSEDPoint other;
        if ((ox & ~(512 - 1)) == 0 && (oy & ~(512 - 1)) == 0)
        {
            other = grid[oy * 512 + ox];
        }
        else
        {
			other = ssedEmpty;
		}

		other.dx += offsetx;
		other.dy += offsety;

        if (other.DistSq() < p.DistSq())
        {
            p = other;
        }
    }

	/// <summary>
	/// Distance grids reused across Generate calls; each is fully reseeded before the transform.
	/// </summary>
	SSEDPoint[] grid1 = new SSEDPoint[DistanceFieldSize * DistanceFieldSize];
	SSEDPoint[] grid2 = new SSEDPoint[DistanceFieldSize * DistanceFieldSize];

	/// <summary>
	/// Same transform as SSEDGenerate, with the neighbour checks unrolled and the edge tests
	/// inline.
	/// </summary>
	private void SSEDGenerateFast(object data)
	{
		SSEDPoint[] grid = (SSEDPoint[])data;
		SSEDPoint p;
		SSEDPoint other;

		// Pass 0
		int po = 0;
		for (int y = 0; y < DistanceFieldSize; ++y)
		{
			for (int x = 0; x < DistanceFieldSize; ++x)
			{
				p = grid[po];

				if(x != 0)
				{
					other = grid[po-1];
					other.dx -= 1;
					if(other.DistSq() < p.DistSq()) 
					{
						p = other;
					}
				}
				if(y != 0)
				{
					other = grid[po-DistanceFieldSize];
					other.dy -= 1;
					if(other.DistSq() < p.DistSq()) 
					{
						p = other;
					}
					if(x != 0)
					{
						other = grid[po-1-DistanceFieldSize];
						other.dx -= 1;
						other.dy -= 1;
						if(other.DistSq() < p.DistSq()) 
						{
							p = other;
						}
					}
					if(x != DistanceFieldSizeMinusOne)
					{
						other = grid[po+1-DistanceFieldSize];
						other.dx += 1;
						other.dy -= 1;
						if(other.DistSq() < p.DistSq()) 
						{
							p = other;
						}
					}
				}
				grid[po] = p;
				po++;
			}
			// After the forward loop po is one past the row, so step back to its last cell and
			// start the right-to-left sweep from an off-grid neighbour one cell further.
			po--;

			p = grid[po];
			other = ssedEmpty;
			other.dx += 1;
			if(other.DistSq() < p.DistSq()) 
			{
				grid[po--] = other;
			}
			else
			{
				other = p;
				po--;
			}
				// other carries the best candidate from the right, either the cell just kept or
				// the vector just written, grown by one cell per step. These 511 cells leave po
				// one before the row start.
				for (int x = 510; x >= 0; x--)
				{
					p = grid[po];
					other.dx += 1;
					if(other.DistSq() < p.DistSq()) 
					{
						grid[po--] = other;
					}
					else
					{
						other = p;
						po--;
					}
				}
			// Moves from one before this row's start to the next row's start.
			po += 1+DistanceFieldSize;
		}

		// Pass 1
		po = DistanceFieldSize*DistanceFieldSize-1;
		// Mirror of pass 0, starting from the last cell: pulls from the right, below, below-left
		// and below-right, then sweeps left to right pulling from the left.
		for (int y = DistanceFieldSizeMinusOne; y >= 0; y--)
		{
			for (int x = DistanceFieldSizeMinusOne; x >= 0; x--)
			{
				p = grid[po];
				if(x != DistanceFieldSizeMinusOne)
				{
					other = grid[po+1];
					other.dx += 1;
					if(other.DistSq() < p.DistSq()) 
					{
						p = other;
					}
				}
				if(y != DistanceFieldSizeMinusOne)
				{
					other = grid[po+DistanceFieldSize];
					other.dy += 1;
					if(other.DistSq() < p.DistSq()) 
					{
						p = other;
					}
					if(x != 0)
					{
						other = grid[po-1+DistanceFieldSize];
						other.dx -= 1;
						other.dy += 1;
						if(other.DistSq() < p.DistSq()) 
						{
							p = other;
						}
					}

					if(x != DistanceFieldSizeMinusOne)
					{
						other = grid[po+1+DistanceFieldSize];
						other.dx += 1;
						other.dy += 1;
						if(other.DistSq() < p.DistSq()) 
						{
							p = other;
						}
					}
				}
				grid[po] = p;
				po--;
			}
			po++;

			p = grid[po];
			other = ssedEmpty;
			other.dx -= 1;
			if(other.DistSq() < p.DistSq()) 
			{
				grid[po++] = other;
			}
			else
			{
				other = p;
				po++;
			}
				for (int x = 1; x < DistanceFieldSize; x++)
				{
					p = grid[po];
					other.dx -= 1;
					if(other.DistSq() < p.DistSq()) 
					{
						grid[po++] = other;
					}
					else
					{
						other = p;
						po++;
					}
				}

			// Moves from one past this row's end to the previous row's last cell.
			po -= 1+DistanceFieldSize;
		}
	}




	/// <summary>
	/// Handles the MapEdit script keyword. Names match case-insensitively and each value follows
	/// its name: Size W H, Position x y (floats truncated), Repeat n and Texture file, while
	/// Rectangle and Fill take none. A failed number parse leaves 0, and an unknown name throws.
	/// Without Fill the shape writes 0, which reads as open.
	/// </summary>
	void MapEditCB(string[] parameters)
	{
		int X = 0;
		int Y = 0;
		int W = 1;
		int H = 1;
		bool shape = true;
		uint fill = 0;

		bool nh = false;

		int repeatCount = 1;

		string textureFilename = "";

		for(int j = 0; j < parameters.Length; j++)
		{
			string pName = parameters[j];

			if(string.Compare(pName, "Size", true) == 0)
			{
				int.TryParse(parameters[++j], out W);
				int.TryParse(parameters[++j], out H);
			}
			else if(string.Compare(pName, "Position", true) == 0)
			{
				float x,y;
				float.TryParse(parameters[++j], out x);
				float.TryParse(parameters[++j], out y);
				X = (int)x;
				Y = (int)y;
			}
			else if(string.Compare(pName, "Rectangle", true) == 0)
			{
				shape = false;
			}
			else if(string.Compare(pName, "Fill", true) == 0)
			{
				fill = 0xffffffff;
			}
			else if(string.Compare(pName, "Texture", true) == 0)
			{
				nh = true;
				textureFilename = parameters[++j];
			}
			else if(string.Compare(pName, "Repeat", true) == 0)
			{
				int.TryParse(parameters[++j], out repeatCount);
			}
			else
			{
				throw new Exception("Unknown Parameter:" + pName);
			}
		}

		// Before perturbation, with mTemporaryBuffer null, edits go to the block map as 0 or 1;
		// during CustomiseMap they go to the field buffer as 0 or 0xffffffff.
		if(mTemporaryBuffer == null)
		{
			// write directly out to the block map
		
			var m = App.sGame.mLevelManager.mBlockMap;
			m.Border = false;

			int f = fill == 0 ? 0 : 1;

			// The shape is centred on X, Y: X = 10 and W = 5 give columns 8 through 12. Cells
			// outside 0..511 are skipped.
			int sx = X-W/2;
			int ex = sx+W;
			int sy = Y-H/2;
			int ey = sy+H;

			if(nh)
			{
				if(textureFilename != "")
				{
					ResourceManager.LevelTexture texture = App.sResourceManager.GetModifierTexture(ResourceManager.LevelTextureTypes.Stamp, textureFilename);

					byte[] tBuffer = texture.mBuffer;

					int twidth = texture.mImage.Size.Width;
					int theight = texture.mImage.Size.Height;

					// Texture coordinates step so repeatCount copies span W cells: a 64-wide
					// texture with Repeat 2 and W 32 advances 4 texels per cell, and % wraps the
					// copies. Skipped rows and columns still advance, so the stamp stays aligned
					// with its rectangle.
					float iterationScaleX = (float)(twidth*repeatCount)/(float)(W);
					float iterationScaleY = (float)(theight*repeatCount)/(float)(H);

					float yy = 0;
					for(int j = sy; j < ey; j++)
					{
						if(j < 0 || j >= 512)
						{
							yy += iterationScaleY;
							continue;
						}
						float xx = 0;
						for(int k = sx; k < ex; k++)
						{
							if(k < 0 || k >= 512)
							{
								xx += iterationScaleX;
								continue;
							}
							int pox = ((int)xx % twidth) * 4;
							int poy = ((int)yy % theight) * twidth * 4;

							// Only the first byte of each 4-byte pixel is tested; any nonzero
							// value stamps the cell.
							uint pv = tBuffer[poy + pox];

							if(pv > 0)
							{
								m[Level.MapToGrid(k), Level.MapToGrid(j)] = f;
							}
							xx += iterationScaleX;
						}
						yy += iterationScaleY;
					}
				}
				else
				{
					throw new Exception("Missing Texture parameter");
				}
			}
			else if(shape)
			{
				// Ellipse with semi-axes W/2 and H/2, squared and truncated: W = 4 gives 4, so at
				// X = 10 column 8 on row Y sits exactly on the edge and is drawn.
				float rxs = (int)((W/2f) * (W/2f));
				float rys = (int)((H/2f) * (H/2f));

				for(int j = sy; j < ey; j++)
				{
					if(j < 0 || j >= 512)
					{
						continue;
					}
					float rys2 = j - Y;
					for(int k = sx; k < ex; k++)
					{
						if(k < 0 || k >= 512)
						{
							continue;
						}
						float rxs2 = k - X;
						bool clip = ((rys2 * rys2) / rys + (rxs2 * rxs2) / rxs) <= 1;
						if(clip)
						{
							m[Level.MapToGrid(k), Level.MapToGrid(j)] = f;
						}
					}
				}
			}
			else
			{
				for(int j = sy; j < ey; j++)
				{
					if(j < 0 || j >= 512)
					{
						continue;
					}
					for(int k = sx; k < ex; k++)
					{
						if(k < 0 || k >= 512)
						{
							continue;
						}
						m[Level.MapToGrid(k), Level.MapToGrid(j)] = f;
					}
				}
			}
		}
		else
		{
			// When rendering core field stuff we write to a different structure
			int sx = X-W/2;
			int ex = sx+W;
			int sy = Y-H/2;
			int ey = sy+H;

			if(nh)
			{
				if(textureFilename != "")
				{
					ResourceManager.LevelTexture texture = App.sResourceManager.GetModifierTexture(ResourceManager.LevelTextureTypes.Stamp, textureFilename);

					byte[] tBuffer = texture.mBuffer;

					int twidth = texture.mImage.Size.Width;
					int theight = texture.mImage.Size.Height;

					float iterationScaleX = (float)(twidth*repeatCount)/(float)(W);
					float iterationScaleY = (float)(theight*repeatCount)/(float)(H);

					float yy = 0;
					for(int j = sy; j < ey; j++)
					{
						if(j < 0 || j >= 512)
						{
							yy += iterationScaleY;
							continue;
						}
						float xx = 0;
						for(int k = sx; k < ex; k++)
						{
							if(k < 0 || k >= 512)
							{
								xx += iterationScaleX;
								continue;
							}
							int pox = ((int)xx % twidth) * 4;
							int poy = ((int)yy % theight) * twidth * 4;

							uint pv = tBuffer[poy + pox];

							if(pv > 0)
							{
								mTemporaryBuffer[j * DistanceFieldSize + k] = fill;
							}
							xx += iterationScaleX;
						}
						yy += iterationScaleY;
					}
				}
				else
				{
					throw new Exception("Missing Texture parameter");
				}
			}
			else if(shape)
			{
				float rxs = (int)((W/2f) * (W/2f));
				float rys = (int)((H/2f) * (H/2f));

				for(int j = sy; j < ey; j++)
				{
					if(j < 0 || j >= 512)
					{
						continue;
					}
					float rys2 = j - Y;
					for(int k = sx; k < ex; k++)
					{
						if(k < 0 || k >= 512)
						{
							continue;
						}
						float rxs2 = k - X;
						bool clip = ((rys2 * rys2) / rys + (rxs2 * rxs2) / rxs) <= 1;
						if(clip)
						{
							mTemporaryBuffer[j * DistanceFieldSize + k] = fill;
						}
					}
				}
			}
			else
			{
				for(int j = sy; j < ey; j++)
				{
					if(j < 0 || j >= 512)
					{
						continue;
					}
					for(int k = sx; k < ex; k++)
					{
						if(k < 0 || k >= 512)
						{
							continue;
						}
						mTemporaryBuffer[j * DistanceFieldSize + k] = fill;
					}
				}
			}
		}
	}

	/// <summary>
	/// Offset from a cell to its nearest seed found so far; only its squared length is compared, so
	/// the sign convention only needs to be consistent.
	/// </summary>
	private struct SSEDPoint
    {
        public int dx, dy;
		
        public SSEDPoint(int dx, int dy)    { this.dx = dx; this.dy = dy; }
        public int DistSq()                 { return dx * dx + dy * dy; }
    }
}
