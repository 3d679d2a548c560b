/*
 * Describes a colour either as an index into a caller-supplied palette array, optionally with its
 * own alpha, or as a direct Color. ReadSetting builds one from a setting: one value names an entry
 * of the enum given to SetPaletteEnum, which must be set first; two values add an alpha; any other
 * count is read as 0–255 components. GetColour resolves it against the palette.
 */
using System;
using Tuna;
using ZalsaLix;

namespace Tuna
{
	public class ColourDef
	{
		public ColourDef()
		{
		}
		
		public ColourDef(int index)
		{
			mIsIndexedColour = true;
			mIndex = index;
		}
		
		public ColourDef(int index, float alpha)
		{
			mIsIndexedColour = true;
			mHasCustomAlpha = true;
			mIndex = index;
			// For indexed colours only the alpha channel of mColour is used.
			mColour.a = alpha;
		}
		
		public ColourDef(Color colour)
		{
			mColour = colour;
		}
		
		public static void SetPaletteEnum(Type paletteEnum)
		{
			mPaletteEnum = paletteEnum;
		}
		
		public static ColourDef ReadSetting(TTSetting setting)
		{
			ColourDef def = new ColourDef();
			if (setting.Strings.Length == 1)
			{
				def.mIsIndexedColour = true;
				def.mIndex = (int)Enum.Parse(mPaletteEnum, setting.String);
			}
			else if (setting.Strings.Length == 2)
			{
				def.mIsIndexedColour = true;
				def.mHasCustomAlpha = true;
				def.mIndex = (int)Enum.Parse(mPaletteEnum, setting.Strings[0]);
				float.TryParse(setting.Strings[1], out def.mColour.a);
				// Alpha is divided by 256, so 255 gives about 0.996 rather than 1.
				def.mColour.a /= 256;
			}
			else
			{
				def.mColour = setting.Color4;
			}
			
			return def;
		}
		
		public Color GetColour(Color[] colours)
		{
			if (mIsIndexedColour)
			{
				// mIndex must lie within the passed array.
				Color colour = colours[mIndex];
				if (mHasCustomAlpha)
				{
					colour.a = mColour.a;
				}
				return colour;
			}
			else
			{
				return mColour;
			}
		}

		static Type mPaletteEnum = null;
		bool mIsIndexedColour = false;
		bool mHasCustomAlpha = false;
		int mIndex;
		Color mColour;
	}
}
