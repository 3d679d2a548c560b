/*
 * Loads a binary string table into a dictionary and looks up display text by ID. The file holds an
 * Int32 count followed by entries, each an Int16-length-prefixed ASCII ID and an
 * Int16-length-prefixed UTF-8 text, with literal backslash-n turned into newlines. Load returns
 * false on a truncated entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ZalsaLix
{
	public class Locale
	{
		Dictionary<string, string> m_Book;

		public Locale()
		{
			m_Book = new Dictionary<string, string>();
		}

		/// <summary>
		/// Entries accumulate across calls, a duplicate ID makes Add throw, and on a false return
		/// earlier entries stay loaded.
		/// </summary>
		public bool Load(string filename)
		{
			using (BinaryReader reader = new BinaryReader(File.OpenRead(filename)))
			{
				long fileLength = reader.BaseStream.Length;

				int numEntries = reader.ReadInt32();
				for (int i = 0; i <= numEntries; i++)
				{
					// Get ID.
					int idSize = reader.ReadInt16();
					byte[] idBytes = reader.ReadBytes(idSize);

					if (idBytes.Length != idSize)
					{
						return false;
					}

					// Get Text.
					int textSize = reader.ReadInt16();
					byte[] textBytes = reader.ReadBytes(textSize);
					
					if (textBytes.Length != textSize)
					{
						return false;
					}

					string id = Encoding.ASCII.GetString(idBytes);
					string text = Encoding.UTF8.GetString(textBytes);
					
					if (text.Contains("\\n"))
					{
						text = text.Replace("\\n", "\n");
					}

					m_Book.Add(id, text);
				}
			}

			return true;
		}

		/// <summary>
		/// An unknown ID is returned as its own text, with backslash-n sequences converted.
		/// </summary>
		public string GetText(string id)
		{
			if (m_Book.ContainsKey(id))
			{
				return m_Book[id];
			}

			if (id.Contains("\\n"))
			{
				id = id.Replace("\\n", "\n");
			}

			return id;
		}

		/// <summary>
		/// Checks only for an exact key, with no backslash-n conversion.
		/// </summary>
		public bool Contains(string id)
		{
			if (m_Book.ContainsKey(id))
			{
				return true;
			}

			return false;
		}
	}
}
