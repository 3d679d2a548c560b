using System.Collections.Generic;
using Sce.PlayStation.Core.Graphics;
using ZalsaLix;
using Tuna;

public partial class Drawing
{
	public class Layer : System.IDisposable
	{
		public int m_LayerIndex;
		
		//
		public Layer(int index)
		{
			m_LayerIndex = index;
		}

		//
		public virtual void Dispose()
		{

		}

		/// <summary>
		/// The base layer returns null, which every draw call treats as "skip this primitive".
		/// </summary>
		public virtual Batch GetBatch(int shaderIndex, int textureIndex)
		{
			return null;
		}
		
		public virtual Batch GetBatchDebug(int shaderIndex, int textureIndex)
		{
			return GetBatch(shaderIndex, textureIndex);
		}
	} //	class Layer

	//
	//	Batch Layer
	//
	public class BatchedLayer : Layer
	{
		//	All the active batches for this layer
		public List<ShaderBatches>	m_ShaderBatchesList;

		//	Create one shader batch per type, then sublist for each texture
		public ShaderBatches[]		m_ShaderBatches = new ShaderBatches[(int)Shaders.Utils + 1];

		//
		public BatchedLayer(int index) : base(index)
		{
			m_ShaderBatchesList = new List<ShaderBatches>(2);
		}

		/// <summary>
		/// Disposes the batches but leaves the arrays and list filled, so a later GetBatch finds
		/// the disposed entries again.
		/// </summary>
		public override void Dispose()
		{
			for (int index = 0; index < m_ShaderBatches.Length; index++)
			{
				if (m_ShaderBatches[index] != null)
				{
					TTUtils.SafeDispose(ref m_ShaderBatches[index]);
				}
			}
		}

		public override Batch GetBatch(int shaderIndex, int textureIndex)
		{
			ShaderBatches shaderBatches = m_ShaderBatches[shaderIndex];
			if (shaderBatches != null)
			{
				Batch renderBatch = shaderBatches.m_Batches[textureIndex];
				if (renderBatch != null)
				{
					// A full batch tries to grow. If it cannot, the draw is dropped and a warning
					// is logged, rather than starting a second batch for the same texture.
					if (!renderBatch.Full || renderBatch.Extend())
					{
						return renderBatch;
					}

					//	Ran out of batch memory
					TTDebug.Warning("Batch overflow: Shader: " + System.Enum.GetName(typeof(Drawing.Shaders), (int)(shaderIndex)) + " Texture:" + System.Enum.GetName(typeof(ResourceManager.Textures), textureIndex));
					return null;
				}
			}
			else
			{
				shaderBatches = new ShaderBatches(shaderIndex);
				m_ShaderBatches[shaderIndex] = shaderBatches;
				m_ShaderBatchesList.Add(shaderBatches);
			}

			//	Create a new batch
			BatchedLayer.ShaderBatches.RenderBatch renderBatch2 = new ShaderBatches.RenderBatch();
			renderBatch2.m_TextureIndex = textureIndex;

			Drawing.ShaderInfo info = App.sDrawing.m_ShaderInfos[shaderIndex];
			renderBatch2.m_Batch = new Batch(info.m_VertexFormat, Batch.PrimitiveType.Quads, (int)(PRIMITIVE_COUNT_DEFAULT));

			//	renderBatch's array mapping for fast lookup
			shaderBatches.m_RenderBatches.Add(renderBatch2);
			// Indexed by texture, so the texture index must be below ResourceManager.Textures.Max.
			shaderBatches.m_Batches[textureIndex] = renderBatch2.m_Batch;

			return renderBatch2.m_Batch;
		}

		//	ShaderBatches are an array of textures to draw with a given shader, and an index into the array so we can find
		//	a specific combination of texture-shader.
		public class ShaderBatches : System.IDisposable
		{
			public int m_ShaderIndex;

			//
			public List<RenderBatch >	m_RenderBatches;
			/// <summary>
			/// One slot per texture; a null slot means no batch has been created for that pair yet.
			/// </summary>
			public Batch[] m_Batches = new Batch[(int)(ResourceManager.Textures.Max)];

			public ShaderBatches(int index)
			{
				m_ShaderIndex	 = index;
				m_RenderBatches = new List<RenderBatch>(2);
			}
	
			public void Dispose()
			{
				for (int index = 0; index < m_Batches.Length; index++)
				{
					if (m_Batches[index] != null)
					{
						TTUtils.SafeDispose(ref m_Batches[index]);
					}
				}

				m_RenderBatches.Clear();
			}

			public class RenderBatch
			{
				public int		m_TextureIndex;
				public Batch	m_Batch;
			}

		}	//	class ShaderBatches

	}	//	class BatchedLayer

	//
	//	Immediate mode layer
	//
	public class ImmediateLayer : Layer
	{
		//	Pass Batches for batching calls into render state that uses some form of pass through with a shader
		public Drawing.ImmediateLayer.PassBatch		m_CurrentPassBatch;
		public System.Collections.Generic.List<Drawing.ImmediateLayer.PassBatch>	m_PassBatchesList;
		public System.Collections.Generic.Stack<Drawing.ImmediateLayer.PassBatch>	m_InactivePassBatches;

		//	Layer uses a state ID system to track when it needs to create new batches for CHANGES in global state. This has to keep it's state order
		public int m_ScissorStateID;
	
		//	Global order for tracking a new batch needs to be started to post a state change
		public static int m_GlobalScissorStateID;

		//	Global states for batches
		public static bool m_GlobalScissorEnabled;
		public static int m_GlobalScissorX;
		public static int m_GlobalScissorY;
		public static int m_GlobalScissorWidth;
		public static int m_GlobalScissorHeight;

		//
		public ImmediateLayer(int index) : base(index)
		{
			m_PassBatchesList	= new System.Collections.Generic.List<Drawing.ImmediateLayer.PassBatch>(8);
			m_InactivePassBatches	= new System.Collections.Generic.Stack<Drawing.ImmediateLayer.PassBatch>(8);
		}

		public static void	Reset()
		{
			m_GlobalScissorStateID	= 0;
			m_GlobalScissorEnabled	= false;
		}
		/// <summary>
		/// Per-layer counterpart of the static Reset; both must run together or stale IDs trigger
		/// spurious batch splits.
		/// </summary>
		public void	ResetLayer()
		{
			m_ScissorStateID	= 0;
		}

		public override void Dispose()
		{
			//	Release all batches, including the current batch
			m_CurrentPassBatch = null;

			foreach (PassBatch passBatch in m_PassBatchesList)
			{
				passBatch.Dispose();
			}
			m_PassBatchesList.Clear();

			foreach (PassBatch passBatch in m_InactivePassBatches)
			{
				passBatch.Dispose();
			}
			m_InactivePassBatches.Clear();
		}

		public override Batch GetBatch(int shaderIndex, int textureIndex)
		{
			// The current batch is reused only if shader, texture and scissor generation all
			// match; any change starts a new pass so draw order is kept.
			if	(
				m_CurrentPassBatch != null &&
				m_CurrentPassBatch.m_ShaderIndex == shaderIndex &&
				m_CurrentPassBatch.m_TextureIndex == textureIndex &&
				m_ScissorStateID == m_GlobalScissorStateID
				)
			{
				Batch passBatch = m_CurrentPassBatch.m_Batch;
				if (passBatch != null)
				{
					if (!passBatch.Full || passBatch.Extend())
					{
						return passBatch;
					}
					else
					{
						//	Ran out of batch memory?
						TTDebug.Warning("Batch overflow: Shader: " + System.Enum.GetName(typeof(Drawing.Shaders), (int)(shaderIndex)) + " Texture:" + System.Enum.GetName(typeof(ResourceManager.Textures), textureIndex));
						return null;
					}
				}
			}
			else
			if (m_CurrentPassBatch == null || m_CurrentPassBatch.m_ShaderIndex != -1)
			{
				//	Release existing batch and create a new one (a pending state batch is reused instead)
				m_CurrentPassBatch		= (m_InactivePassBatches.Count > 0) ? m_InactivePassBatches.Pop() : new Drawing.ImmediateLayer.PassBatch();
				m_PassBatchesList.Add(m_CurrentPassBatch);

				if (m_ScissorStateID == m_GlobalScissorStateID)
				{
					m_CurrentPassBatch.m_ScissorChanged = false;
				}
				else
				{
					//	New batch needed as state has changed
					m_ScissorStateID = m_GlobalScissorStateID;
					
					//	Store state for new batch
					m_CurrentPassBatch.m_ScissorChanged = true;
					m_CurrentPassBatch.m_ScissorEnabled = m_GlobalScissorEnabled;
					if (m_CurrentPassBatch.m_ScissorEnabled)
					{
						m_CurrentPassBatch.m_ScissorX = m_GlobalScissorX;
						m_CurrentPassBatch.m_ScissorY = m_GlobalScissorY;
						m_CurrentPassBatch.m_ScissorWidth = m_GlobalScissorWidth;
						m_CurrentPassBatch.m_ScissorHeight = m_GlobalScissorHeight;
					}
				}
			}

			//	Check to see if the vertex format has changed
			if (m_CurrentPassBatch.m_ShaderIndex != shaderIndex)
			{
				//	Does the shader even matter?
				if (m_CurrentPassBatch.m_ShaderIndex != -1)
				{
					Drawing.ShaderInfo oldShaderInfo = App.sDrawing.m_ShaderInfos[m_CurrentPassBatch.m_ShaderIndex];
					Drawing.ShaderInfo newShaderInfo = App.sDrawing.m_ShaderInfos[shaderIndex];
					// The batch is rebuilt only when the vertex formats differ; shaders that share
					// a format reuse the recycled batch's storage.
					if (oldShaderInfo.m_VertexFormat != newShaderInfo.m_VertexFormat)
					{
						//	We are completely switching stride and fundamental usage of attributes.
						//	Same batch could be used, but currently requires cross platform code to reset the descriptors
						TTUtils.SafeDispose(ref m_CurrentPassBatch.m_Batch);
					}
				}

				m_CurrentPassBatch.m_ShaderIndex = shaderIndex;
			}

			if (m_CurrentPassBatch.m_Batch == null)
			{
				Drawing.ShaderInfo info = App.sDrawing.m_ShaderInfos[shaderIndex];
				// A recycled batch whose format matched is kept as it is, otherwise a new one is
				// built with the small immediate capacity.
				m_CurrentPassBatch.m_Batch = new Batch(info.m_VertexFormat, Batch.PrimitiveType.Quads, (int)(IMMEDIATE_PRIMITIVE_COUNT_DEFAULT));
			}

			m_CurrentPassBatch.m_TextureIndex = textureIndex;
			return m_CurrentPassBatch.m_Batch;
		}

		//
		public void SetStateScissor(bool enabled, int x = 0, int y = 0, int width = 0, int height = 0)
		{
			//	New batch because of scissor state changes.
			if (m_CurrentPassBatch == null || m_CurrentPassBatch.m_Batch != null && !m_CurrentPassBatch.m_Batch.Empty)
			{
				//	Release existing batch and create a new one
				//	If we are 'switching' a state batch, it will be null
				m_CurrentPassBatch		= (m_InactivePassBatches.Count > 0) ? m_InactivePassBatches.Pop() : new Drawing.ImmediateLayer.PassBatch();
				m_PassBatchesList.Add(m_CurrentPassBatch);
			}

			// Bumping the global ID forces any other immediate layer to start a new pass at its
			// next draw and pick up this state.
			m_GlobalScissorStateID++;
			m_ScissorStateID = m_GlobalScissorStateID;

			//	N.B: If we are switching the same scissor on/off (like during debug rendering), association of a batch with no primitives *shouldn't* matter
			if (m_CurrentPassBatch.m_Batch == null)
			{
				// -1 marks a pass with no batch as state-only, which GetBatch and rendering both
				// check.
				m_CurrentPassBatch.m_ShaderIndex = -1;
			}
			m_CurrentPassBatch.m_ScissorChanged = true;
			m_CurrentPassBatch.m_ScissorEnabled = enabled;
			m_GlobalScissorEnabled = enabled;
			if (enabled)
			{
				m_CurrentPassBatch.m_ScissorX = x;
				m_CurrentPassBatch.m_ScissorY = y;
				m_CurrentPassBatch.m_ScissorWidth = width;
				m_CurrentPassBatch.m_ScissorHeight = height;
				m_GlobalScissorX = x;
				m_GlobalScissorY = y;
				m_GlobalScissorWidth = width;
				m_GlobalScissorHeight = height;
			}
		}

		//	Primitive batch with its shader / texture association and the scissor state it starts with

		public class PassBatch : System.IDisposable
		{
			public int m_ShaderIndex;
			public int m_TextureIndex;
			
			//	Currently all the passes do is shove out screen space vertices
			public Batch m_Batch;

			//	State which belongs in the primitive batch, and is changed in seperate (Sce.PlayStation.Core.Graphics) structures
			public bool m_ScissorChanged;
			public bool m_ScissorEnabled;
			public int m_ScissorX;
			public int m_ScissorY;
			public int m_ScissorWidth;
			public int m_ScissorHeight;

			public void Dispose()
			{
				TTUtils.SafeDispose(ref m_Batch);
			}
		}
	}
}
