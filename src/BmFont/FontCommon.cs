using System;
using System.Xml.Serialization;

namespace BmFont
{
	/// <summary>
	/// The &lt;info&gt; element (face, size, style). Nothing in the game reads it, so no attribute is mapped.
	/// </summary>
	[Serializable]
	public class FontInfo
	{
	}

	/// <summary>
	/// The &lt;common&gt; element: the line spacing and the size of the page textures, in pixels.
	/// </summary>
	[Serializable]
	public class FontCommon
	{
		[XmlAttribute("lineHeight")]
		public int LineHeight { get; set; }
		[XmlAttribute("scaleW")]
		public int ScaleW { get; set; }
		[XmlAttribute("scaleH")]
		public int ScaleH { get; set; }
	}
}
