// Stand-in for Android.Graphics (Color, Bitmap with real RGBA pixels), GradientDrawable and Java.Nio.ByteBuffer.
using System;

namespace Android.Graphics
{
    public struct Color
    {
        public byte R, G, B, A;
        public Color(int r, int g, int b, int a) => (R, G, B, A) = ((byte)r, (byte)g, (byte)b, (byte)a);
        public static Color Transparent => new Color(0, 0, 0, 0);
    }

    public class Bitmap
    {
        public sealed class Config
        {
            public static readonly Config Argb8888 = new Config();
        }

        Bitmap(int width, int height) => (Width, Height, Pixels) = (width, height, new byte[width * height * 4]);

        public int Width { get; }
        public int Height { get; }
        public byte[] Pixels { get; }
        public int ByteCount => Pixels.Length;

        public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap(width, height);

        /// <summary>
        /// Config and isMutable are ignored, so the copy keeps this bitmap's layout.
        /// </summary>
        public Bitmap Copy(Config config, bool isMutable)
        {
            var copy = new Bitmap(Width, Height);
            Pixels.CopyTo(copy.Pixels, 0);
            return copy;
        }

        /// <summary>
        /// A buffer that is too short fills only part of the bitmap here, while Android throws.
        /// </summary>
        public void CopyPixelsFromBuffer(Java.Nio.Buffer src) => src.Read(Pixels, 0, Pixels.Length);

        public void CopyPixelsToBuffer(Java.Nio.Buffer dst) => dst.Write(Pixels, 0, Pixels.Length);

        public void EraseColor(Color c)
        {
            for (int i = 0; i < Pixels.Length; i += 4)
            {
                Pixels[i] = c.R;
                Pixels[i + 1] = c.G;
                Pixels[i + 2] = c.B;
                Pixels[i + 3] = c.A;
            }
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable
    {
    }

    public class GradientDrawable : Drawable
    {
        /// <summary>
        /// These setters are empty in this stub; on Android they set the drawable's corners, fill
        /// and stroke.
        /// </summary>
        public void SetCornerRadius(float radius) { }
        public void SetColor(Color color) { }
        public void SetStroke(int width, Color color) { }
    }
}

namespace Java.Nio
{
    public abstract class Buffer
    {
        protected byte[] array;
        public int Position { get; set; }

        public Buffer Rewind()
        {
            Position = 0;
            return this;
        }

        internal void Read(byte[] dst, int offset, int count)
        {
            count = Math.Min(count, array.Length - Position);
            System.Array.Copy(array, Position, dst, offset, count);
            Position += count;
        }

        internal void Write(byte[] src, int offset, int count)
        {
            System.Array.Copy(src, offset, array, Position, count);
            Position += count;
        }
    }

    public class ByteBuffer : Buffer
    {
        ByteBuffer(byte[] array) => this.array = array;
        public static ByteBuffer Wrap(byte[] array) => new ByteBuffer(array);
        public static ByteBuffer Allocate(int capacity) => new ByteBuffer(new byte[capacity]);

        public ByteBuffer Get(byte[] dst, int offset, int length)
        {
            if (length > array.Length - Position) throw new IndexOutOfRangeException("BufferUnderflowException");
            Read(dst, offset, length);
            return this;
        }
    }
}
