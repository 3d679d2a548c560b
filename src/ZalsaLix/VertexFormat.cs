/*
 * Describes a vertex layout as element counts and element types for position, colour, normal and
 * texture coordinates, with value equality so separately built formats with matching fields
 * compare equal and hash alike.
 */
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core;

namespace ZalsaLix {
	public class VertexFormat {
		public int m_VertexSize;
		public int m_ColourSize;
		public int m_NormalSize;
		public int m_TextureSize;
		
		public VertexType m_VertexType;
		public VertexType m_ColourType;
		public VertexType m_NormalType;
		public VertexType m_TextureType;

		public enum VertexType {
			Float = 0
		}

		public VertexFormat (int vertex_elements, VertexType vertex_type,
		                       int colour_elements, VertexType colour_type,
		                       int normal_elements, VertexType normal_type,
		                       int texcoord_elements, VertexType texcoord_type) {
			m_VertexSize = vertex_elements;
			m_ColourSize = colour_elements;
			m_NormalSize = normal_elements;
			m_TextureSize = texcoord_elements;
			
			m_VertexType = vertex_type;
			m_ColourType = colour_type;
			m_NormalType = normal_type;
			m_TextureType = texcoord_type;
		}
		public override int GetHashCode() {
			// unchecked lets the multiply-by-31 chain wrap on overflow instead of throwing; fields
			// fold in order, so vertex 3 colour 4 and vertex 4 colour 3 hash differently.
			unchecked {
				int hash = 17;
				hash = hash * 31 + m_VertexSize;
				hash = hash * 31 + m_ColourSize;
				hash = hash * 31 + m_NormalSize;
				hash = hash * 31 + m_TextureSize;
				hash = hash * 31 + (int)m_VertexType;
				hash = hash * 31 + (int)m_ColourType;
				hash = hash * 31 + (int)m_NormalType;
				hash = hash * 31 + (int)m_TextureType;
				return hash;
			}
		}

		/// <summary>
		/// Null or any other type gives false; otherwise operator == compares all eight fields.
		/// </summary>
		public override bool Equals (object other) {
			if (!(other is VertexFormat)) {
				return false;
			}
			return (this == (VertexFormat)other);
		}
		public static bool operator == (VertexFormat lhs, VertexFormat rhs) {
			// Comparing references first also makes null == null true; ReferenceEquals avoids
			// calling this operator recursively.
			if (object.ReferenceEquals (lhs, rhs)) {
				return true;
			}
			if (object.ReferenceEquals (lhs, null) || object.ReferenceEquals (rhs, null)) {
				return false;
			}
			if (lhs.m_VertexSize != rhs.m_VertexSize || lhs.m_ColourSize != rhs.m_ColourSize) {
				return false;
			}
			if (lhs.m_NormalSize != rhs.m_NormalSize || lhs.m_TextureSize != rhs.m_TextureSize) {
				return false;
			}
			if (lhs.m_VertexType != rhs.m_VertexType || lhs.m_ColourType != rhs.m_ColourType) {
				return false;
			}
			if (lhs.m_NormalType != rhs.m_NormalType || lhs.m_TextureType != rhs.m_TextureType) {
				return false;
			}
			return true;
		}
		/// <summary>
		/// Exact negation of ==, so the two never disagree.
		/// </summary>
		public static bool operator != (VertexFormat lhs, VertexFormat rhs) {
			return !(lhs == rhs);
		}
		
	}
}
