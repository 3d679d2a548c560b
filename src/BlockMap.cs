/*
 * Builds a 256 by 256 grid where 1 is solid and 0 is open, held in a static array that the first
 * instance creates and every instance shares. Generate either keeps a grid just loaded from a
 * texture by the MapSet script keyword, or fills the grid solid, lets the nested Digger class
 * carve seeded random tunnels and blasts, and then strips thin solid spurs. All bounds checks live
 * in the indexer: out-of-range reads return -1, out-of-range writes are dropped, and Border
 * narrows the range while diggers run.
 */
using System;
using System.Collections.Generic;

using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.HighLevel.UI;

using Tuna;

public class BlockMap
{
	/// <summary>
	/// The height of the plot box
	/// </summary>
	public const int ColumnsNum = 256;
	/// <summary>
	/// The width of the plot box
	/// </summary>
	public const int RowsNum = 256;

	public const int EdgeThickness = 4;

	/// <summary>
	/// Only the first BlockMap allocates the grid and registers MapSet; later instances reuse both.
	/// </summary>
	private static bool initialised = false;

	public Random mGenerator;

	public bool Border { get; set; }
	
	/// <summary>
	/// Get or Set a value in the plot box
	/// </summary>
	/// <value>
	/// The value in the plot box at x,y
	/// </value>
	public int this[int x, int y]
	{
		// RemoveIslands counts the -1 as solid because it is not 0, while Digger.Update treats it
		// as neither solid nor open and stops on it.
		get
		{
			// Im using a border around the edge of the map, outside this border can read but not write to.
			if (Border)
			{
				if (x < EdgeThickness || x >= (256 - EdgeThickness) || y < EdgeThickness || y >= (256 - EdgeThickness))
				{
					return (int)-1;
				}
			}
			else
			{
				if (x < 0 || x >= 256 || y < 0 || y >= 256)
				{
					return (int)-1;
				}
			}
			
			return (int)mData[x, y];
		}
		// Dropping out-of-range writes lets a blast overlap the edge and clear only the cells
		// inside.
		set
		{
			if (Border)
			{
				if (x < EdgeThickness || x >= (256 - EdgeThickness) || y < EdgeThickness || y >= (256 - EdgeThickness))
				{
					return;
				}				
			}
			else
			{
				if (x < 0 || x >= 256 || y < 0 || y >= 256)
				{
					return;
				}
			}

			mData[x, y] = (int)value;
		}
	}

	private static int[,] mData;

	bool mMapLoaded = false;

	public BlockMap()
	{
		if (!initialised)
		{
			mData = new int[RowsNum, ColumnsNum];
			
			initialised = true;
			
			TTScript.AddKeywordDelegate("MapSet", MapSetCB);
		}
	}

	/// <summary>
	/// Reseeds from Level.Seed on each call, so one seed rebuilds one map. A grid loaded by MapSet
	/// since the last call is kept once, and the flag is then cleared.
	/// </summary>
	public void Generate()
	{
		// Always use the seeded generator
		mGenerator = new Random(Level.Seed);
		
		if (mMapLoaded)
		{
			mMapLoaded = false;
		}
		else
		{
			TTSetting s = TTScript.Get("Level.Diggers");
			Digger.MaxDiggers = s.Get("MaxDiggers").Integer;
			Digger.ChanceChangeDirection = s.Get("ChanceChangeDirection").Real;
			Digger.ChanceChild = s.Get("ChanceChild").Real;
			Digger.BoomRadius = s.Get("BoomRadius").Integer;
			Digger.Thickness = s.Get("Thickness").Integer;
			
			Border = false;
			
			for (int y = 0; y < 256; ++y)
			{
				for (int x = 0; x < 256; ++x)
				{
					mData[y, x] = 1;
				}
			}
			
			TTDebug.StartProfile(0);
			
			// Reset must come before FirstDigger, because the Digger constructor draws from the
			// generator that Reset copies.
			Digger.Reset(this);

			// Next excludes its upper bound, so the start is 64 to 191 on each axis.
			Digger.FirstDigger(mGenerator.Next(64, 192), mGenerator.Next(64, 192));			
			
			// Stop other generation methods from interfering with the digging
			Border = true;
			
			Digger.UpdateAll();
			
			TTDebug.Profile("Diggers");
			
			MakeCavernous();
			
			TTDebug.Profile("MakeCavernous");
		}

		Border = false;
	}

	/// <summary>
	/// Repeats until a pass changes nothing, because opening one cell can leave a neighbour with
	/// only one solid neighbour.
	/// </summary>
	void MakeCavernous()
	{
		Border = false;
		
		while (RemoveIslands())
		{
		}
	}

	/// <summary>
	/// Removes any points that are only used for 1 exit or entrance
	/// </summary>
	bool RemoveIslands()
	{
		bool ret = false;
		
		bool[] sides = new bool[4]; // 0 = up, 1 = down, 2 = left, 3 = right;

		for (int y = 0; y < 256; ++y)
		{
			for (int x = 0; x < 256; ++x)
			{
				if (this[x, y] != 0)	// this is solid
				{
					sides[0] = (this[x, y - 1] != 0);
					sides[1] = (this[x, y + 1] != 0);
					sides[2] = (this[x - 1, y] != 0);
					sides[3] = (this[x + 1, y] != 0);
					
					int numExits = 0;
					
					int[] exits = new int[4];
					
					for (int i = 0; i < 4; ++i)
					{
						if (sides[i])
						{
							exits[numExits++] = i;
						}
					}
											
					// A solid cell with no solid neighbour, or just one, is opened in place, so
					// later cells in the same pass see the change.
					if (numExits == 0)
					{
						this[x, y] = 0;
						
						ret = true;
					}
					else if (numExits == 1)
					{
						this[x, y] = 0;
						
						ret = true;
					}
				}
			}
		}
		
		return ret;
	}
	
	/// <summary>
	/// Takes name and value pairs. Only Texture, matched case-insensitively, is accepted, and
	/// anything else throws.
	/// </summary>
	void MapSetCB(string[] parameters)
	{
		string textureName = "";
		
		string s;
		for (int i = 0; i < parameters.Length; ++i)
		{
			s = parameters[i];
			
			if (string.Compare(s, "Texture", true) == 0)
			{
				textureName = parameters[++i];
			}		
			else
			{
				throw(new Exception("Unknown Parameter:" + s));
			}
		}

		if (textureName == "")
		{
			throw(new Exception("Missing Texture parameter"));
		}

		ResourceManager.LevelTexture thisTex = App.sResourceManager.GetBgFgTexture(ResourceManager.LevelTextureTypes.Stamp, textureName);

		if (thisTex.mImage.Size.Width != RowsNum || thisTex.mImage.Size.Height != ColumnsNum)
		{
			throw(new Exception("Texture must be " + RowsNum + "x" + ColumnsNum));
		}
		
		
		// Set the blockmap
		byte[] buffer = thisTex.mBuffer;
		
		// Reads the first of each pixel's 4 bytes: non-zero becomes solid and zero becomes open.
		// The flag set below makes the next Generate keep this grid.
		for(int col = 0; col < 256; ++col)
		{
			for(int row = 0; row < 256; ++row)
			{
				byte alpha = buffer[(col * 256 + row) * 4];
				
				if (alpha != 0)
				{
					mData[row, col] = 1;
				}
				else
				{
					mData[row, col] = 0;
				}
			}
		}

		mMapLoaded = true;
	}

	/// <summary>
	/// Random-walk tunnellers that share static state. Each clears a Thickness by Thickness square
	/// whose top-left corner is mX, mY.
	/// </summary>
	class Digger
	{
		public static int MaxDiggers = 14;
		public static double ChanceChangeDirection = 0.5;
		public static double ChanceChild = 0.002;
		public static int BoomRadius = 24;
		public static int Thickness = 8;

		static int sNumCreated;

		static Random sGenerator;
		static BlockMap sBlockMap;

		enum Direction
		{
			Up = 0,
			Down,
			Left,
			Right
		}

		int mX, mY;
		Direction mDirection;
		bool mKill;
		bool mHasDug;

		static List<Digger> sDiggers = new List<Digger>();
		/// <summary>
		/// Diggers made during a pass wait here, because adding to sDiggers inside its foreach
		/// would throw.
		/// </summary>
		static List<Digger> sDiggersToAdd = new List<Digger>();

		static int sFirstDiggerPositionX;
		static int sFirstDiggerPositionY;

		public Digger(int x, int y)
		{
			mX = x;
			mY = y;
			mDirection = sGenerator.RandomEnum<Direction>();

			++sNumCreated;
		}

		public static void Reset(BlockMap blockMap)
		{
			sBlockMap = blockMap;
			sGenerator = blockMap.mGenerator;
			sNumCreated = 0;
			sDiggers.Clear();
			sDiggersToAdd.Clear();
		}

		public static Digger FirstDigger(int x, int y)
		{
			sFirstDiggerPositionX = x;
			sFirstDiggerPositionY = y;

			return AddDigger(x, y);
		}
		
		public static Digger AddDigger(int x, int y)
		{
			Digger digger = new Digger(x, y);
			
			sDiggersToAdd.Add(digger);

			return digger;
		}

		public static void UpdateAll()
		{
			// Each pass updates the live diggers, blasts and drops the flagged ones, then admits
			// the queued ones. If none remain, a digger restarts at the first position; this also
			// raises sNumCreated, so the loop still ends.
			while (sNumCreated < MaxDiggers)
			{
				foreach (Digger digger in sDiggers)
				{
					digger.Update();

					if (digger.mKill)
					{
						digger.Kill();
					}
				}
				
				sDiggers.RemoveAll(item => item.mKill);

				sDiggers.AddRange(sDiggersToAdd);

				sDiggersToAdd.Clear();

				if (sDiggers.Count == 0)
				{
					AddDigger(sFirstDiggerPositionX, sFirstDiggerPositionY);
				}
			}

			foreach (Digger digger in sDiggers)
			{
				digger.Kill();
			}
			
			sDiggers.Clear();

			foreach (Digger digger in sDiggersToAdd)
			{
				digger.Kill();
			}
			
			sDiggersToAdd.Clear();

			sGenerator = null;
			sBlockMap = null;
		}

		/// <summary>
		/// Sides mark solid cells (above 0); -1 and 0 both read false. Down and right are probed
		/// just past the square's far edge.
		/// </summary>
		public void Update()
		{
			bool[] sides = new bool[4]; // 0 = up, 1 = down, 2 = left, 3 = right;
			
			sides[0] = (sBlockMap[mX, mY - 1] > 0);
			sides[1] = (sBlockMap[mX, mY + Thickness] > 0);
			sides[2] = (sBlockMap[mX - 1, mY] > 0);
			sides[3] = (sBlockMap[mX + Thickness, mY] > 0);
			
			int numExits = 0;
			
			int[] exits = new int[4];

			for (int i = 0; i < 4; ++i)
			{
				if (sides[i])
				{
					exits[numExits++] = i;
				}
			}
			
			{
				// With several solid sides, the digger keeps its heading unless that side is open
				// or a draw at or below ChanceChangeDirection picks another solid side. It may
				// also spawn a child heading along a solid side. With one solid side, it takes
				// that side. With none, it stops only if it has already dug.
				if (numExits > 1)
				{
					if (!sides[(int)mDirection] || sGenerator.NextDouble() <= ChanceChangeDirection)
					{
						mDirection = (Direction)(exits[sGenerator.Next(numExits)]);
					}
					
					// Check if this should reproduce
					if (sGenerator.NextDouble() <= ChanceChild)
					{
						Digger child = AddDigger(mX, mY);
						
						child.mDirection = (Direction)(exits[sGenerator.Next(numExits)]);
					}
				}
				else if (numExits == 1)
				{
					mDirection = (Direction)exits[0];
				}
				else
				{
					// Check if already digging a cavern, if so finish
					if (mHasDug)
					{
						mKill = true;

						return;
					}
				}				
			}

			switch(mDirection)
			{
				case Direction.Up:
					--mY;
					break;
					
				case Direction.Down:
					++mY;
					break;
					
				case Direction.Left:
					--mX;
					break;
					
				case Direction.Right:
					++mX;
					break;
			}
			
			// Check if about to go out of bounds, abort
			for (int y = 0; y < Thickness; ++y)
			{
				for (int x = 0; x < Thickness; ++x)
				{
					// A -1 anywhere in the square after the step means it reached the border, so
					// the digger flags itself before digging.
					if (sBlockMap[mX + x, mY + y] < 0)
					{
						mKill = true;
						
						return;
					}
				}
			}
			
			// Need to dig the map here
			for (int y = 0; y < Thickness; ++y)
			{
				for (int x = 0; x < Thickness; ++x)
				{
					if (sBlockMap[mX + x, mY + y] != 0)
					{
						sBlockMap[mX + x, mY + y] = 0;
						
						mHasDug = true;
					}
				}
			}
		}

		/// <summary>
		/// Clears an ellipse around mX, mY with half-axes from 0 to BoomRadius-1; a zero on either
		/// axis means no blast. With width 3 and height 2, cell (3, 0) scores 9/9 + 0 = 1 and is
		/// cleared, while (3, 1) scores 1.25 and is not.
		/// </summary>
		public void Kill()
		{
			// Boom
			int height = sGenerator.Next(BoomRadius);
			int width = sGenerator.Next(BoomRadius);
			
			if ((height > 0) && (width > 0))
			{
				float wSquared = width * width;
				float hSquared = height * height;

				for(int y = -height ; y <= height ; ++y)
				{
					float yS = (float)y * (float)y;

					for(int x = -width ; x <= width ; ++x)
					{
						float xS = (float)x * (float)x;

						bool inside = ((xS / wSquared) + (yS / hSquared)) <= 1.0f;

						if (inside)
						{
							sBlockMap[mX + x, mY + y] = 0;
						}
					}
				}
			}
		}

		public void RandomDirection()
		{
			mDirection = sGenerator.RandomEnum<Direction>();
		}
	}
}
