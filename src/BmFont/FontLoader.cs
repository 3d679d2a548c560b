using System;
using System.IO;
using System.Xml.Serialization;

namespace BmFont
{
	/// <summary>
	/// Reads an AngelCode BMFont description saved in its XML format.
	/// </summary>
	public class FontLoader
	{
		public static FontFile Load(string filename)
		{
			XmlSerializer deserializer = new XmlSerializer(typeof(FontFile));
			using (TextReader reader = new StreamReader(filename))
			{
				return (FontFile)deserializer.Deserialize(reader);
			}
		}
	}
}
