/*
 * Holds named teams, each with a colour palette indexed by the Colours enum and filled from
 * TeamColours script lines. PreInitialiseGame must run first: it registers the keyword and creates
 * the dictionary that TeamColoursCB fills and GetTeam reads. InitialiseApp then caches the
 * well-known teams, fills derived slots that script left unset, and writes the fixed colours.
 * InitialiseLevel copies the current level's two colours into every team.
 */
using System;
using System.Collections.Generic;
using Sce.PlayStation.Core;

using Tuna;

using dcolor = ZalsaLix.Color;

public class Team
{
	/// <summary>
	/// Slots 0 to 4 are the team-specific colours set by script. The aliases below reuse those
	/// slots, so WingsFront and Quaternary share one index. Max is the palette length used by the
	/// constructor.
	/// </summary>
	public enum Colours
	{
		Primary = 0,
		Secondary,
		Tertiary,
		Quaternary,
		Quinary,

		BranchColour = 5,
		Colony,
		Ammo,

		NoseFront,
		NoseBack,

		White,
		Black,

		Red,
		Green,
		Blue,
		Yellow,
		Cyan,
		Magenta,

		LevelColour1,
		LevelColour2,

		Max,

		// common aliases
		WingsFront = Quaternary,
		WingsBack = Quinary,
		BodyFront = Primary,
		BodyBack = Tertiary,
		MissileVerticalFront = Tertiary,
		MissileVerticalBack = Quinary,
		MissileHorizontalFront = Primary,
		MissileHorizontalBack = Primary,
		MissileDiagonalFront = Secondary,
		MissileDiagonalBack = Quinary,


	};
	public static Team.Colours[] ParticleColours = new Team.Colours[] { Team.Colours.Primary, Team.Colours.Secondary, Team.Colours.Tertiary, Team.Colours.Quaternary, Team.Colours.Quinary };

	static Dictionary<string, Team> mTeams = null;

	public static Team Default { get { return mDefaultTeam; } }
	public static Team Grey { get { return mGreyTeam; } }
	public static Team Stasis { get { return mStasisTeam; } }
	public static Team Pacified { get { return mPacifiedTeam; } }
    public static Team Player { get { return mPlayerTeam; } }

	static Team mDefaultTeam;
	static Team mGreyTeam;
	static Team mStasisTeam;
	static Team mPacifiedTeam;
	static Team mPlayerTeam;

	public string mName;
	public dcolor[] mColours;
	public bool IsGrey { get { return this == Grey; } }
	public bool IsPlayer { get; set; }

	public Team(string name)
	{
		mName = name;
		mColours = new dcolor[(int)Colours.Max];
		// This is an exact, case-sensitive comparison, so only the name "Player" sets it.
		IsPlayer = string.Equals(name, "Player");
	}



	public static void PreInitialiseGame()
	{
		TTScript.AddKeywordDelegate("TeamColours", TeamColoursCB);
		mTeams = new Dictionary<string, Team>();
	}
	public static void InitialiseApp()
	{
		// GetTeam falls back to Grey, but mGreyTeam is only assigned on the next line. A missing
		// Default team therefore yields null here.
		mDefaultTeam = GetTeam("Default");
		mGreyTeam = GetTeam("Grey");
		mStasisTeam = GetTeam("Stasis");
		mPacifiedTeam = GetTeam("Pacified");
        mPlayerTeam = GetTeam("Player");
		
		ColourDef.SetPaletteEnum(typeof(Colours));

		// A slot whose alpha is still zero counts as not given by script. In that case
		// BranchColour, Colony and Ammo copy Primary.
		foreach (var team in mTeams.Values)
		{
			if (team.mColours[5].a == 0.0f)
			{
				team.mColours[5] = team.mColours[0];
			}
			if (team.mColours[6].a == 0.0f)
			{
				team.mColours[6] = team.mColours[0];
			}
			if (team.mColours[7].a == 0.0f)
			{
				team.mColours[7] = team.mColours[0];
			}

			// Unset nose slots get full red plus Primary's green and blue scaled down. For
			// example, Primary (0.5, 1, 0.5) gives (1, 0.4, 0.1, 1).
			if (team.mColours[8].a == 0.0f)
			{
				team.mColours[8].r = 1.0f;
				team.mColours[8].g = team.mColours[0].g * 0.4f;
				team.mColours[8].b = team.mColours[0].b * 0.2f;
				team.mColours[8].a = 1.0f;
			}
			if (team.mColours[9].a == 0.0f)
			{
				team.mColours[9].r = 1.0f;
				team.mColours[9].g = team.mColours[0].g * 0.4f;
				team.mColours[9].b = team.mColours[0].b * 0.2f;
				team.mColours[9].a = 1.0f;
			}


			// Fixed colours overwrite whatever script put in these slots, for every team.
			team.mColours[(int)Colours.White] = dcolor.white;
			team.mColours[(int)Colours.Black] = dcolor.black;
			team.mColours[(int)Colours.Red] = dcolor.red;
			team.mColours[(int)Colours.Green] = dcolor.green;
			team.mColours[(int)Colours.Blue] = dcolor.blue;
			team.mColours[(int)Colours.Yellow] = dcolor.yellow;
			team.mColours[(int)Colours.Cyan] = dcolor.cyan;
			team.mColours[(int)Colours.Magenta] = dcolor.magenta;
		}
	}
	public static void InitialiseLevel()
	{
		foreach (var team in mTeams.Values)
		{
            team.mColours[(int)Colours.LevelColour1] = Level.LevelColour1;
			team.mColours[(int)Colours.LevelColour2] = Level.LevelColour2;
		}
	}
	public static Team GetTeam(string name)
	{
		Team team = null;
		if (name != null)
		{
			mTeams.TryGetValue(name, out team);
		}
		// A null or unknown name logs an error and returns Grey rather than null.
		if (team == null)
		{
			TTDebug.Error("Team not found: " + name);
			team = Grey;
		}
		return team;
	}
	static void TeamColoursCB(string[] parameters)
	{
		string teamName = "";

		// Expected layout is Name, the team name, then repeated groups of a colour name and three
		// 0-255 channels. For example, Name Red Primary 255 128 0 sets Primary to (1, 0.502, 0).
		string attribute = parameters[0];
		if (string.Compare(attribute, "Name", true) == 0)
		{
			teamName = parameters[1];
		}
		else
		{
			TTDebug.Error("TeamColoursCB: Name must be first parameter");
			return;
		}

		// Is name already in our dictionary - if not add it
		Team team;
		// A repeated name updates the existing team, so later lines override its earlier slots.
		if (!mTeams.TryGetValue(teamName, out team))
		{
			team = new Team(teamName);
			mTeams.Add(teamName, team);
		}

		// Now add colours
		dcolor[] colours = team.mColours;
		int colourIndex = 0;
		for (int paramIndex = 2; paramIndex < parameters.Length; )
		{
			attribute = parameters[paramIndex++];

			// A channel that fails to parse becomes 0. An unknown colour name throws, which leaves
			// any colours set earlier on the same line in place.
			if (FindColourType(attribute, ref colourIndex))
			{
				float r;
				float.TryParse(parameters[paramIndex++], out r);
				float g;
				float.TryParse(parameters[paramIndex++], out g);
				float b;
				float.TryParse(parameters[paramIndex++], out b);
				colours[colourIndex] = new dcolor(r / 255.0f, g / 255.0f, b / 255.0f);
			}
			else
			{
				throw new Exception("Colour reference not found:" + attribute);
			}
		}
	}
	static bool FindColourType(string param, ref int colourIndex)
	{
		try
		{
			// Enum.Parse is case-sensitive here and also accepts aliases such as WingsFront and
			// numeric strings. Any parse failure returns false.
			colourIndex = (int)Enum.Parse(typeof(Colours), param);
			return true;
		}
		catch (Exception )
		{
			return false;
		}
	}
}
