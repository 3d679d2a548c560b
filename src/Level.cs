/*
 * Static holder for the current level's script, filename and settings read from the Level script
 * node, plus a conversion from map coordinates to the coarser grid.
 */
using System;
using Tuna;

using Color = ZalsaLix.Color;

public class Level
{
	public const int MapSize = 512;
	public const int GridSize = 256;

	public static TTScript sScript;
	public static string sFilename;

	public static int MapToGrid(int value)
	{
		// Scales by 256/512 using integer arithmetic, multiplying first, so map value 300 becomes
		// grid 150 and 301 also becomes 150.
		value = (value * GridSize) / MapSize;

		return value;
	}

	// Accessors
	public static int Seed { get; set; }
	public static string Label { get; set; }
	public static Color LevelColour1 { get; set; }
	public static Color LevelColour2 { get; set; }

	public static void Reset()
	{
		Seed = 0;
	}

	public static void InitialiseLevel()
	{
		TTSetting lRoot = TTScript.Get("Level");

		Seed = lRoot.Get("Seed").Integer;
		Label = lRoot.Get("Label").String;
		LevelColour1 = lRoot.Get("LevelColour1").Color4;
		LevelColour2 = lRoot.Get("LevelColour2").Color4;
	}

	public static void CleanUpLevel()
	{
		sScript = null;
	}
}
