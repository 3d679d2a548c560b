/*
 * Gathers quads into CPU-side float arrays, one per vertex stream (position, colour, normal and
 * texture), and uploads them to a single platform VertexBuffer, which draws them as indexed
 * triangles. Callers either copy whole quads in with AddQuad, or write straight into the arrays
 * from GetArrays and advance with PushElements; each push moves every stream cursor forward by one
 * primitive. As the count nears capacity the batch grows through Extend, which copies the arrays
 * and recreates the vertex buffer, up to a fixed ceiling. Render uploads the filled range and,
 * when it has changed, the shared index table, then draws and by default flushes the cursors back
 * to zero.
 */
using System;
using System.Collections.Generic;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Tuna;
using SceVertexFormat = Sce.PlayStation.Core.Graphics.VertexFormat;

namespace ZalsaLix
{
	public class Batch : IDisposable
	{
		public enum PrimitiveType
		{
			/// <summary>
			/// The only kind of primitive; each quad is drawn as two triangles.
			/// </summary>
			Quads = 0
		}

		public int MaxPrimitives
		{
			get { return m_MaxPrimitives; }
		}

		public bool Full
		{
			// Turns true MAX_PRIMITIVES_PER_DRAW primitives before real capacity, leaving headroom
			// so callers can push a few more quads before checking again.
			get { return m_PrimitivesCount >= m_MaxPrimitivesSafe; }
		}

		public bool Empty
		{
			get { return m_PrimitivesCount == 0; }
		}

		public VertexFormat VertexFormat
		{
			get { return m_Format; }
		}

		public VertexFormat Format
		{
			get { return m_Format; }
		}

		public int VertexIndex
		{
			get { return m_VertexIndex; }
		}

		public int ColourIndex
		{
			get { return m_ColourIndex; }
		}

		public int NormalIndex
		{
			get { return m_NormalIndex; }
		}

		public int TextureIndex
		{
			get { return m_TextureIndex; }
		}

		public int PrimitiveSize
		{
			get { return m_PrimitiveSize; }
		}

		/// <summary>
		/// Grows the batch first if it is full, so the returned arrays may be new ones, and
		/// references from earlier calls are stale after any Extend.
		/// </summary>
		public void GetArrays(out float[] vertices, out float[] colours, out float[] normals, out float[] texcoords)
		{
			if (Full)
			{
				Extend();
			}
			vertices = m_Vertices;
			colours = m_Colours;
			normals = m_Normals;
			texcoords = m_TexCoords;
		}

		/// <summary>
		/// Headroom kept below capacity before Full turns true.
		/// </summary>
		private const int MAX_PRIMITIVES_PER_DRAW = 9;
		/// <summary>
		/// Length of the index table; 16-bit indices cannot address vertices past 65535.
		/// </summary>
		private const int MAX_INDICES = 65536;
		private const int INDICES_PER_PRIMITIVE = 6;
		/// <summary>
		/// Growth ceiling; 10912 quads need 65472 indices, which fits in the MAX_INDICES table.
		/// </summary>
		private const int PRIMITIVE_COUNT_MAX = 10912;

		/// <summary>
		/// Indexed by component type, then component count: entry 0 stands for an absent stream,
		/// and counts 1 to 4 pick Float through Float4. There is only one row, so every type must
		/// cast to 0.
		/// </summary>
		private static readonly SceVertexFormat[][] SonyVertexFormat = new[]
		{
			new[] {default(SceVertexFormat), SceVertexFormat.Float, SceVertexFormat.Float2, SceVertexFormat.Float3, SceVertexFormat.Float4}
		};

		/// <summary>
		/// Static, so all batches share one index table and index size, and each constructor
		/// rebuilds both.
		/// </summary>
		private static ushort[] m_Indexes = null;
		private static int m_IndexSize = 0;

		private VertexBuffer m_VertexBuffer = null;
		private float[] m_Vertices = null;
		private float[] m_Colours = null;
		private float[] m_Normals = null;
		private float[] m_TexCoords = null;
		private VertexFormat m_Format = null;
		private int m_MaxPrimitives = 0;
		private int m_MaxPrimitivesSafe = 0; // for speed, to eliminate subtraction every check
		private int m_PrimitiveSize;
		private DrawMode m_PrimitiveType = DrawMode.Triangles;
		private PrimitiveType m_ReferencePrimitiveType = PrimitiveType.Quads;

		private int m_ElementsCount = 0;
		private int m_PrimitivesCount = 0;
		private int m_VertexIndex = 0;
		private int m_ColourIndex = 0;
		private int m_NormalIndex = 0;
		private int m_TextureIndex = 0;
		private bool m_IndexesChanged = false;

		public Batch(VertexFormat format, PrimitiveType primitive_type, int max_primitives)
		{
			m_Vertices = null;
			m_Colours = null;
			m_Normals = null;
			m_TexCoords = null;
			m_Format = format;
			m_ReferencePrimitiveType = primitive_type;
			m_MaxPrimitives = max_primitives;
			// e.g. max_primitives 64 gives a safe limit of 55.
			m_MaxPrimitivesSafe = m_MaxPrimitives - MAX_PRIMITIVES_PER_DRAW;

			switch (m_ReferencePrimitiveType)
			{
				case PrimitiveType.Quads:
					m_PrimitiveType = DrawMode.Triangles;
					m_PrimitiveSize = 4;
					m_IndexSize = INDICES_PER_PRIMITIVE;
					break;
				default:
					m_PrimitiveType = DrawMode.Points;
					m_PrimitiveSize = 0;
					m_IndexSize = 0;
					break;
			}
			m_ElementsCount = m_PrimitivesCount = 0;
			m_VertexIndex = m_ColourIndex = m_NormalIndex = m_TextureIndex = 0;

			// Create VertexFormat List
			List<SceVertexFormat> vfl = new List<SceVertexFormat>();

			// Only streams with a non-zero component count get an array and a format entry, in the
			// fixed order vertex, colour, normal, texture, which Render relies on when numbering
			// streams.
			if (m_Format.m_VertexSize != 0)
			{
				// Four points per quad times components times quads; e.g. 64 quads of 2D positions
				// need 4*2*64 = 512 floats.
				m_Vertices = new float[m_PrimitiveSize * m_Format.m_VertexSize * m_MaxPrimitives];
				vfl.Add(SonyVertexFormat[(int)m_Format.m_VertexType][m_Format.m_VertexSize]);
			}
			if (m_Format.m_ColourSize != 0)
			{
				m_Colours = new float[m_PrimitiveSize * m_Format.m_ColourSize * m_MaxPrimitives];
				vfl.Add(SonyVertexFormat[(int)m_Format.m_ColourType][m_Format.m_ColourSize]);
			}
			if (m_Format.m_NormalSize != 0)
			{
				m_Normals = new float[m_PrimitiveSize * m_Format.m_NormalSize * m_MaxPrimitives];
				vfl.Add(SonyVertexFormat[(int)m_Format.m_NormalType][m_Format.m_NormalSize]);
			}
			if (m_Format.m_TextureSize != 0)
			{
				m_TexCoords = new float[m_PrimitiveSize * m_Format.m_TextureSize * m_MaxPrimitives];
				vfl.Add(SonyVertexFormat[(int)m_Format.m_TextureType][m_Format.m_TextureSize]);
			}

			// Create an Index Buffer
			m_Indexes = new ushort[MAX_INDICES];
			int offset = 0;

			// Quad n uses vertices 4n to 4n+3 as triangles (0,1,2) and (1,2,3); the loop stops
			// before another six indices would overrun the table.
			for (int i = 0; i <= MAX_INDICES - m_IndexSize; i += m_IndexSize)
			{
				// note this stuff depends on the specific index size
				m_Indexes[i + 0] = (ushort)(offset + 0);
				m_Indexes[i + 1] = (ushort)(offset + 1);
				m_Indexes[i + 2] = (ushort)(offset + 2);
				m_Indexes[i + 3] = (ushort)(offset + 1);
				m_Indexes[i + 4] = (ushort)(offset + 2);
				m_Indexes[i + 5] = (ushort)(offset + 3);
				offset += 4;
			}
			m_IndexesChanged = true;

			// Create our vertex buffer
			m_VertexBuffer = new VertexBuffer(m_PrimitiveSize * m_MaxPrimitives, m_IndexSize * m_MaxPrimitives, vfl.ToArray());
		}

		public void Dispose()
		{
			// Only the vertex buffer is disposed; the float arrays and the static index table are
			// left alone.
			TTUtils.SafeDispose(ref m_VertexBuffer);
		}

		/// <summary>
		/// Copies one quad per supplied stream at the current cursors, then advances every cursor,
		/// including those of streams passed as null, whose slots keep their old contents. It never
		/// checks Full or grows the batch, so capacity must be checked first.
		/// </summary>
		public void AddQuad(float[] vertices, float[] colours, float[] normals, float[] texcoords)
		{
			if (vertices != null)
			{
				for (int counter = 0; counter < m_PrimitiveSize * m_Format.m_VertexSize; counter++)
				{
					m_Vertices[m_VertexIndex + counter] = vertices[counter];
				}
			}
			if (colours != null)
			{
				for (int counter = 0; counter < m_PrimitiveSize * m_Format.m_ColourSize; counter++)
				{
					m_Colours[m_ColourIndex + counter] = colours[counter];
				}
			}
			if (normals != null)
			{
				for (int counter = 0; counter < m_PrimitiveSize * m_Format.m_NormalSize; counter++)
				{
					m_Normals[m_NormalIndex + counter] = normals[counter];
				}
			}
			if (texcoords != null)
			{
				for (int counter = 0; counter < m_PrimitiveSize * m_Format.m_TextureSize; counter++)
				{
					m_TexCoords[m_TextureIndex + counter] = texcoords[counter];
				}
			}

			PushElements();
		}

		public void PushElements()
		{
			PushElements(m_PrimitiveSize);
		}

		/// <summary>
		/// Advances one quad and, if that fills the batch, grows it and passes the new arrays back
		/// through the ref parameters; returns false at the growth ceiling, and in that case the
		/// arrays are not refreshed.
		/// </summary>
		public bool PushElements(ref float[] vertices, ref float[] colours, ref float[] normals, ref float[] texcoords)
		{
			PushElements(m_PrimitiveSize);
			if (Full)
			{
				if (!Extend())
				{
					return false;
				}
				vertices = m_Vertices;
				colours = m_Colours;
				normals = m_Normals;
				texcoords = m_TexCoords;
			}
			return true;
		}

		/// <summary>
		/// Each cursor moves by element_count points times its own component count, so all streams
		/// stay aligned on the same primitive.
		/// </summary>
		private void PushElements(int element_count)
		{
			m_ElementsCount += element_count;
			m_PrimitivesCount++;
			m_VertexIndex += element_count * m_Format.m_VertexSize;
			m_ColourIndex += element_count * m_Format.m_ColourSize;
			m_NormalIndex += element_count * m_Format.m_NormalSize;
			m_TextureIndex += element_count * m_Format.m_TextureSize;
		}

		/// <summary>
		/// Resets only the cursors; array contents and capacity stay, and later writes overwrite
		/// them.
		/// </summary>
		public void Flush()
		{
			m_ElementsCount = m_PrimitivesCount = 0;
			m_VertexIndex = m_ColourIndex = m_NormalIndex = m_TextureIndex = 0;
		}

		public bool Extend()
		{
			// Already at the ceiling, so nothing changes and callers must stop adding.
			if (m_MaxPrimitives >= PRIMITIVE_COUNT_MAX)
			{
				return false;
			}

			// New capacity is TTMathf.NextPowerOfTwo of one more than the current value, capped at
			// PRIMITIVE_COUNT_MAX, and the safe limit follows it.
			m_MaxPrimitives = TTMathf.Min(PRIMITIVE_COUNT_MAX, TTMathf.NextPowerOfTwo(m_MaxPrimitives + 1));
			m_MaxPrimitivesSafe = m_MaxPrimitives - MAX_PRIMITIVES_PER_DRAW;

			TTUtils.SafeDispose(ref m_VertexBuffer);

			List<SceVertexFormat> vfl = new List<SceVertexFormat>();
			// All four formats are looked up, but only streams that have arrays are added, in the
			// same order the constructor uses.
			SceVertexFormat vf0 = SonyVertexFormat[(int)m_Format.m_VertexType][m_Format.m_VertexSize];
			SceVertexFormat vf1 = SonyVertexFormat[(int)m_Format.m_ColourType][m_Format.m_ColourSize];
			SceVertexFormat vf2 = SonyVertexFormat[(int)m_Format.m_NormalType][m_Format.m_NormalSize];
			SceVertexFormat vf3 = SonyVertexFormat[(int)m_Format.m_TextureType][m_Format.m_TextureSize];

			if (m_Vertices != null)
			{
				float[] na = new float[m_PrimitiveSize * m_Format.m_VertexSize * m_MaxPrimitives];
				// BlockCopy counts bytes, hence the length times four for floats; old contents,
				// including quads pushed past the safe limit, carry over.
				Buffer.BlockCopy(m_Vertices, 0, na, 0, m_Vertices.Length * 4);
				m_Vertices = na;
				vfl.Add(vf0);
			}

			if (m_Colours != null)
			{
				float[] na = new float[m_PrimitiveSize * m_Format.m_ColourSize * m_MaxPrimitives];
				Buffer.BlockCopy(m_Colours, 0, na, 0, m_Colours.Length * 4);
				m_Colours = na;
				vfl.Add(vf1);
			}

			if (m_Normals != null)
			{
				float[] na = new float[m_PrimitiveSize * m_Format.m_NormalSize * m_MaxPrimitives];
				Buffer.BlockCopy(m_Normals, 0, na, 0, m_Normals.Length * 4);
				m_Normals = na;
				vfl.Add(vf2);
			}

			if (m_TexCoords != null)
			{
				float[] na = new float[m_PrimitiveSize * m_Format.m_TextureSize * m_MaxPrimitives];
				Buffer.BlockCopy(m_TexCoords, 0, na, 0, m_TexCoords.Length * 4);
				m_TexCoords = na;
				vfl.Add(vf3);
			}

			// The new buffer holds no indices yet, so the table is flagged for upload on the next
			// Render.
			m_IndexesChanged = true;

			// Create our vertex buffer
			m_VertexBuffer = new VertexBuffer(m_PrimitiveSize * m_MaxPrimitives, m_IndexSize * m_MaxPrimitives, vfl.ToArray());
			return true;
		}

		public void Render(bool flush = true)
		{
			GraphicsContext gc = App.sGraphics;

			// Stream numbers skip absent streams in the same order the format list was built, so
			// slot i matches the buffer's i-th format.
			int i = 0;
			if (m_Vertices != null)
				m_VertexBuffer.SetVertices(i++, m_Vertices, 0, 0, m_ElementsCount);
			if (m_Colours != null)
				m_VertexBuffer.SetVertices(i++, m_Colours, 0, 0, m_ElementsCount);
			if (m_Normals != null)
				m_VertexBuffer.SetVertices(i++, m_Normals, 0, 0, m_ElementsCount);
			if (m_TexCoords != null)
				m_VertexBuffer.SetVertices(i++, m_TexCoords, 0, 0, m_ElementsCount);

			if (m_Indexes != null)
			{
				if (m_IndexesChanged == true)
				{
					m_IndexesChanged = false;
					// Indices for the full capacity are uploaded once per change, not once per
					// draw.
					m_VertexBuffer.SetIndices(m_Indexes, 0, 0, m_MaxPrimitives * m_IndexSize);
				}
			}

			gc.SetVertexBuffer(0, m_VertexBuffer);
			// The count is in indices, six per quad; e.g. 10 quads draw 60 indices.
			gc.DrawArrays(m_PrimitiveType, 0, m_PrimitivesCount * m_IndexSize);

			// Pass false to keep the contents after drawing, for example to draw them again or
			// keep appending.
			if (flush == true)
			{
				 Flush();
			}
		}

		/// <summary>
		/// memory is the byte size of all stream arrays at the current capacity,
		/// primitive_footprint the bytes per quad and point_footprint the bytes per point; e.g. 2
		/// position, 4 colour and 2 texture floats give 32 bytes per point and 128 per quad.
		/// shared_memory is a fixed figure, not measured.
		/// </summary>
		public void GetMetrics(out int max_primitives, out int elements_count, out int primitives_count, out int memory, out int shared_memory, out int primitive_footprint, out int point_footprint)
		{
			max_primitives = m_MaxPrimitives;
			elements_count = m_ElementsCount;
			primitives_count = m_PrimitivesCount;
			memory = (m_PrimitiveSize * m_Format.m_VertexSize * sizeof(float) * m_MaxPrimitives) + (m_PrimitiveSize * m_Format.m_ColourSize * sizeof(float) * m_MaxPrimitives) +
					 (m_PrimitiveSize * m_Format.m_NormalSize * sizeof(float) * m_MaxPrimitives) + (m_PrimitiveSize * m_Format.m_TextureSize * sizeof(float) * m_MaxPrimitives);
			shared_memory = 262144;
			primitive_footprint = (m_PrimitiveSize * m_Format.m_VertexSize * sizeof(float)) + (m_PrimitiveSize * m_Format.m_ColourSize * sizeof(float)) +
					 (m_PrimitiveSize * m_Format.m_NormalSize * sizeof(float)) + (m_PrimitiveSize * m_Format.m_TextureSize * sizeof(float));
			point_footprint = (m_Format.m_VertexSize * sizeof(float)) + (m_Format.m_ColourSize * sizeof(float)) + (m_Format.m_NormalSize * sizeof(float)) + (m_Format.m_TextureSize * sizeof(float));
		}

	}
}
