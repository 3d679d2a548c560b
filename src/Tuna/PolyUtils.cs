using System;
using ZalsaLix;

namespace Tuna
{
	public static class PolyUtils
	{
		/// <summary> ADD TEXTURED QUAD : control the vertices, uvs, and indices manually.</summary>
		/// <param name="vertices">
		/// A <see cref="System.Single"/>
		/// </param>
		/// <param name="uvs">
		/// A <see cref="System.Single"/>
		/// </param>
		/// <param name="offset">
		/// A <see cref="System.Single"/>
		/// </param>
		/// <param name="start">
		/// A <see cref="Vector3"/>
		/// </param>
		/// <param name="size">
		/// A <see cref="Vector3"/>
		/// </param>
		/// <param name="uv_start">
		/// A <see cref="Vector2"/>
		/// </param>
		/// <param name="uv_size">
		/// A <see cref="Vector2"/>
		/// </param>
		public static void AddTexturedQuad( float[] vertices, // this is the Vector3 position
		                                    float[] uvs, // the Vector2 uv
		                                   	ref int offset, // the 6 indexes which combine to create 2 triangles quad
		                                    Vector3 start, Vector3 size, Vector2 uv_start, Vector2 uv_size, bool flipV = false)
		{
			// offset counts vertices, so positions sit at offset*3 and uvs at offset*2.
			int vertex_index = offset * 3;
			// Corner order is top-right, bottom-right, top-left, bottom-left, matching the uv
			// order below.
			vertices[vertex_index++] = start.x + size.x;
			vertices[vertex_index++] = start.y + size.y;
			vertices[vertex_index++] = start.z;
			
			vertices[vertex_index++] = start.x + size.x;
			vertices[vertex_index++] = start.y;
			vertices[vertex_index++] = start.z;
			
			vertices[vertex_index++] = start.x;
			vertices[vertex_index++] = start.y + size.y;
			vertices[vertex_index++] = start.z;
			
			vertices[vertex_index++] = start.x;
			vertices[vertex_index++] = start.y;
			vertices[vertex_index++] = start.z;
			
			int uv_index = offset * 2;
			
			if (flipV)
			{
				uv_index = offset * 2;
				
				// Flipping swaps the v values of each corner pair, mirroring the texture
				// vertically.
				uvs[uv_index++] = uv_start.x + uv_size.x;
				uvs[uv_index++] = uv_start.y;
				
				uvs[uv_index++] = uv_start.x + uv_size.x;
				uvs[uv_index++] = uv_start.y + uv_size.y;
				
				uvs[uv_index++] = uv_start.x;
				uvs[uv_index++] = uv_start.y;
				
				uvs[uv_index++] = uv_start.x;
				uvs[uv_index++] = uv_start.y + uv_size.y;
			}
			else
			{
				uvs[uv_index++] = uv_start.x + uv_size.x;
				uvs[uv_index++] = uv_start.y + uv_size.y;
				
				uvs[uv_index++] = uv_start.x + uv_size.x;
				uvs[uv_index++] = uv_start.y;
				
				uvs[uv_index++] = uv_start.x;
				uvs[uv_index++] = uv_start.y + uv_size.y;
				
				uvs[uv_index++] = uv_start.x;
				uvs[uv_index++] = uv_start.y;
			}
			
			// Advances by the four vertices written; arrays need room for 12 floats and 8 uvs past
			// the start.
			offset += 4;
		}
	}
}
