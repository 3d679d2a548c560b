// Stand-in for the PlayStation Mobile host: Sce.PlayStation.Core.Graphics. Headless: nothing is drawn
// and no device is opened; it keeps only what the game reads back (screen size, texture sizes,
// enabled render states).
using System;
using System.IO;
using Sce.PlayStation.Core.Imaging;
using StbImageSharp;

namespace Sce.PlayStation.Core.Graphics
{
    public enum BlendFuncMode
    {
        Add,
        Subtract,
        ReverseSubtract
    }

    public enum BlendFuncFactor
    {
        Zero,
        One,
        SrcColor,
        OneMinusSrcColor,
        SrcAlpha,
        OneMinusSrcAlpha,
        DstColor,
        OneMinusDstColor,
        DstAlpha,
        OneMinusDstAlpha
    }

    [Flags]
    public enum ClearMask
    {
        None = 0,
        Color = 1 << 0,
        Depth = 1 << 1,
        Stencil = 1 << 2,
        All = Color | Depth | Stencil
    }

    public enum DepthFuncMode
    {
        Never,
        Equal,
        Less,
        LEqual,
        Greater,
        GEqual,
        NotEqual,
        Always
    }

    public enum DrawMode
    {
        Points,
        Lines,
        LineStrip,
        Triangles,
        TriangleStrip,
        TriangleFan
    }

    [Flags]
    public enum EnableMode
    {
        None = 0,
        ScissorTest = 1 << 0,
        CullFace = 1 << 1,
        Blend = 1 << 2,
        DepthTest = 1 << 3,
        PolygonOffsetFill = 1 << 4,
        StencilTest = 1 << 5,
        Dither = 1 << 6
    }

    public enum PixelFormat
    {
        None,
        Rgba,
        Luminance
    }

    public enum TextureFilterMode
    {
        Nearest,
        Linear
    }

    public enum TextureWrapMode
    {
        ClampToEdge,
        Repeat
    }

    public enum VertexFormat
    {
        None,
        Float,
        Float2,
        Float3,
        Float4
    }

    public class FrameBuffer
    {
        public ImageRect Rectangle { get; private set; }

        public FrameBuffer(int width, int height)
        {
            Rectangle = new ImageRect(0, 0, width, height);
        }
    }

    /// <summary>The device context; its screen is a fixed 960x544.</summary>
    public class GraphicsContext : IDisposable
    {
        EnableMode mEnabled;

        public FrameBuffer Screen { get; private set; }

        public GraphicsContext()
        {
            Screen = new FrameBuffer(960, 544);
        }

        public bool IsEnabled(EnableMode mode)
        {
            return (mEnabled & mode) == mode;
        }

        public void Enable(EnableMode mode, bool status = true)
        {
            mEnabled = status ? mEnabled | mode : mEnabled & ~mode;
        }

        public void Disable(EnableMode mode)
        {
            mEnabled &= ~mode;
        }

        /// <summary>
        /// Each of these calls does nothing here, whereas the device's context clears, draws or
        /// changes its render state; only the Enable/Disable flags above are kept.
        /// </summary>
        public void Clear(ClearMask mask) { }
        public void SetClearColor(int r, int g, int b, int a) { }
        public void SetClearDepth(float depth) { }
        public void SetBlendFunc(BlendFuncMode mode, BlendFuncFactor srcFactor, BlendFuncFactor dstFactor) { }
        public void SetDepthFunc(DepthFuncMode mode, bool writeMask) { }
        public void SetScissor(int x, int y, int w, int h) { }
        public void SetViewport(int x, int y, int w, int h) { }
        public void SetShaderProgram(ShaderProgram program) { }
        public void SetTexture(int index, Texture texture) { }
        public void SetVertexBuffer(int index, VertexBuffer buffer) { }
        public void DrawArrays(DrawMode mode, int first, int count) { }
        public void SwapBuffers() { }
        public void Dispose() { }
    }

    public abstract class Texture : IDisposable
    {
        /// <summary>
        /// Wrap and filter modes are ignored here, whereas the device's texture applies them when
        /// it is sampled.
        /// </summary>
        public void SetWrap(TextureWrapMode mode) { }
        public void SetFilter(TextureFilterMode mode) { }
        public void Dispose() { }
    }

    public class Texture2D : Texture
    {
        public int Width { get; private set; }
        public int Height { get; private set; }

        /// <summary>
        /// Only the size is kept; no texture memory exists behind it.
        /// </summary>
        public Texture2D(int width, int height, bool mipmap, PixelFormat format)
        {
            Width = width;
            Height = height;
        }

        /// <summary>Takes its size from the PNG; a missing file throws, as on the device.</summary>
        public Texture2D(string filename, bool mipmap, PixelFormat format)
        {
            using (FileStream stream = File.OpenRead(filename))
            {
                ImageInfo info = ImageInfo.FromStream(stream).Value;
                Width = info.Width;
                Height = info.Height;
            }
        }

        /// <summary>
        /// The pixels are discarded here, whereas the device's texture uploads them.
        /// </summary>
        public void SetPixels(int level, Array pixels) { }
        public void SetPixels(int level, Array pixels, PixelFormat format) { }
    }

    /// <summary>Loads nothing: the compiled shader file is not needed headless.</summary>
    public class ShaderProgram : IDisposable
    {
        public ShaderProgram(string filename) { }

        public void SetUniformBinding(int index, string name) { }
        public void SetAttributeBinding(int index, string name) { }
        public void SetUniformValue(int index, float value) { }
        public void SetUniformValue(int index, int value) { }
        public void SetUniformValue(int index, ref Matrix4 value) { }
        public void SetUniformValue(int index, ref Vector2 value) { }
        public void SetUniformValue(int index, ref Vector3 value) { }
        public void SetUniformValue(int index, ref Vector4 value) { }
        public void Dispose() { }
    }

    public class VertexBuffer : IDisposable
    {
        /// <summary>
        /// Vertex buffers hold nothing here: the formats, vertices and indices passed in are
        /// dropped, whereas the device's buffer stores them for DrawArrays.
        /// </summary>
        public VertexBuffer(int vertexCount, params VertexFormat[] formats) { }
        public VertexBuffer(int vertexCount, int indexCount, params VertexFormat[] formats) { }

        public void SetVertices(int stream, Array vertices) { }
        public void SetVertices(int stream, Array vertices, int to, int from, int count) { }
        public void SetIndices(ushort[] indices, int to, int from, int count) { }
        public void Dispose() { }
    }
}
