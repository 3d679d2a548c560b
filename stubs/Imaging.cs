// Stand-in for the PlayStation Mobile host: Sce.PlayStation.Core.Imaging. Images really decode,
// through the NuGet package StbImageSharp; paths are the device's absolute paths, used as they are.
using System;
using System.IO;
using StbImageSharp;

namespace Sce.PlayStation.Core.Imaging
{
    public enum FontAlias
    {
        System
    }

    public enum FontStyle
    {
        Regular,
        Bold
    }

    public struct ImageSize
    {
        public int Width;
        public int Height;

        public ImageSize(int width, int height)
        {
            Width = width;
            Height = height;
        }
    }

    public struct ImageRect
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;

        public ImageRect(int x, int y, int width, int height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }
    }

    /// <summary>
    /// An RGBA image. Size is read from the file's header on construction; the pixels are decoded
    /// by Decode. A file that is missing or not an image gives a 0x0 image with no pixels, which is
    /// how callers detect a failed load.
    /// </summary>
    public class Image : IDisposable
    {
        string mPath;
        ImageSize mSize;
        byte[] mPixels;

        public Image(string filename)
        {
            mPath = filename;
            if (File.Exists(filename))
            {
                using (FileStream stream = File.OpenRead(filename))
                {
                    ImageInfo? info = ImageInfo.FromStream(stream);
                    if (info != null)
                        mSize = new ImageSize(info.Value.Width, info.Value.Height);
                }
            }
        }

        Image(ImageSize size, byte[] pixels)
        {
            mSize = size;
            mPixels = pixels;
        }

        public ImageSize Size
        {
            get { return mSize; }
        }

        public void Decode()
        {
            if (mPixels != null || mSize.Width == 0)
                return;
            using (FileStream stream = File.OpenRead(mPath))
                mPixels = ImageResult.FromStream(stream, ColorComponents.RedGreenBlueAlpha).Data;
        }

        /// <summary>A copy of the decoded pixels, row by row, 4 bytes (RGBA) per pixel.</summary>
        public byte[] ToBuffer()
        {
            return mPixels != null ? (byte[])mPixels.Clone() : new byte[0];
        }

        /// <summary>A new, decoded image of the given size, resampled by nearest pixel.</summary>
        public Image Resize(ImageSize size)
        {
            Decode();
            byte[] pixels = new byte[size.Width * size.Height * 4];
            if (mPixels != null)
            {
                for (int y = 0; y < size.Height; y++)
                {
                    int sy = y * mSize.Height / size.Height;
                    for (int x = 0; x < size.Width; x++)
                    {
                        int sx = x * mSize.Width / size.Width;
                        Buffer.BlockCopy(mPixels, (sy * mSize.Width + sx) * 4, pixels, (y * size.Width + x) * 4, 4);
                    }
                }
            }
            return new Image(size, pixels);
        }

        public void Dispose()
        {
            mPixels = null;
        }
    }
}
