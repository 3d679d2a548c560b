/*
 * Defines XML-serializable classes that mirror a bitmap-font descriptor: a font root with info and
 * common sections, texture pages, per-character glyph records and kerning pairs, plus two small
 * internal point and rectangle structs. XmlSerializer maps each property to the element or
 * attribute named in its attribute, so those names, not the property names, must match the file
 * being read.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace BmFont
{
	struct Point
	{
		public int X;
		public int Y;

		public Point(int x, int y)
		{
			this.X = x;
			this.Y = y;
		}
	}

	struct Rectangle
	{
		public int X;
		public int Y;
		public int Width;
		public int Height;

		public Rectangle(int x, int y, int width, int height)
		{
			this.X = x;
			this.Y = y;
			this.Width = width;
			this.Height = height;
		}
	}

	/// <summary>
	/// The root element must be named font, and Pages, Chars and Kernings are read from wrapper
	/// elements whose children are page, char and kerning.
	/// </summary>
	[Serializable, XmlRoot("font")]
	public class FontFile
	{
		[XmlElement("info")]
		public FontInfo Info { get; set; }
		[XmlElement("common")]
		public FontCommon Common { get; set; }
		[XmlArray("pages"), XmlArrayItem("page")]
		public List<FontPage> Pages { get; set; }
		[XmlArray("chars"), XmlArrayItem("char")]
		public List<FontChar> Chars { get; set; }
		[XmlArray("kernings"), XmlArrayItem("kerning")]
		public List<FontKerning> Kernings { get; set; }
	}

	[Serializable]
	public class FontPage
	{
		[XmlAttribute("id")]
		public int ID { get; set; }
		[XmlAttribute("file")]
		public string File { get; set; }
	}

	[Serializable]
	public class FontChar
	{
		/// <summary>
		/// Every property is read from a same-named attribute of a char element, except Channel,
		/// which comes from chnl.
		/// </summary>
		[XmlAttribute("id")]
		public int ID { get; set; }
		[XmlAttribute("x")]
		public int X { get; set; }
		[XmlAttribute("y")]
		public int Y { get; set; }
		[XmlAttribute("width")]
		public int Width { get; set; }
		[XmlAttribute("height")]
		public int Height { get; set; }
		[XmlAttribute("xoffset")]
		public int XOffset { get; set; }
		[XmlAttribute("yoffset")]
		public int YOffset { get; set; }
		[XmlAttribute("xadvance")]
		public int XAdvance { get; set; }
		[XmlAttribute("page")]
		public int Page { get; set; }
		[XmlAttribute("chnl")]
		public int Channel { get; set; }
	}

	[Serializable]
	public class FontKerning
	{
		/// <summary>
		/// First and Second hold character IDs, and Amount holds the value read from the amount
		/// attribute.
		/// </summary>
		[XmlAttribute("first")]
		public int First { get; set; }
		[XmlAttribute("second")]
		public int Second { get; set; }
		[XmlAttribute("amount")]
		public int Amount { get; set; }
	}
}
