// Stand-in for the NGraphics canvas and its Android platform (BitmapCanvas, BitmapImage), drawn by SkiaSharp
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using SkiaSharp;

namespace NGraphics
{
    public interface IImage
    {
        void SaveAsPng(string path);
    }

    public interface ICanvas
    {
        void SaveState();
        void RestoreState();
        void Rotate(double degrees);
        Size MeasureText(string text, Font font);
        void DrawText(string text, Rect frame, Font font, TextAlignment alignment = TextAlignment.Left, Pen pen = null, Brush brush = null);
        void DrawPath(IEnumerable<PathOp> ops, Pen pen = null, Brush brush = null);
        void DrawRectangle(Rect frame, Size corner, Pen pen = null, Brush brush = null);
        void DrawRectangle(Rect frame, Pen pen = null, Brush brush = null);
        void DrawEllipse(Rect frame, Pen pen = null, Brush brush = null);
        void DrawImage(IImage image, Rect frame, double alpha = 1);
    }

    public interface IImageCanvas : ICanvas
    {
        IImage GetImage();
        Size Size { get; }
    }

    public static class CanvasExtensions
    {
        public static void DrawLine(this ICanvas canvas, double x1, double y1, double x2, double y2, Color color, double width = 1)
        {
            canvas.DrawPath(new PathOp[] { new MoveTo(x1, y1), new LineTo(x2, y2) }, new Pen(color, width));
        }
    }

    public class Platform
    {
        public IImageCanvas CreateImageCanvas(Size size, double scale = 1, bool transparency = true)
        {
            var image = new BitmapImage((int)Math.Ceiling(size.Width * scale), (int)Math.Ceiling(size.Height * scale));
            return new BitmapCanvas(image, size, scale);
        }

        public IImage LoadImage(string path)
        {
            using var codec = SKCodec.Create(path);
            if (codec == null)
            {
                return null;
            }
            var image = new BitmapImage(codec.Info.Width, codec.Info.Height);
            var r = codec.GetPixels(image.Skia.Info, image.Skia.GetPixels());
            return r == SKCodecResult.Success || r == SKCodecResult.IncompleteInput ? image : null;
        }
    }

    public static class Platforms
    {
        public static readonly Platform Current = new Platform();
    }

    public class BitmapImage : IImage
    {
        public readonly Android.Graphics.Bitmap Bitmap;
        internal readonly SKBitmap Skia = new SKBitmap();
        GCHandle pin;

        public BitmapImage(int width, int height)
        {
            Bitmap = Android.Graphics.Bitmap.CreateBitmap(Math.Max(1, width), Math.Max(1, height), Android.Graphics.Bitmap.Config.Argb8888);
            pin = GCHandle.Alloc(Bitmap.Pixels, GCHandleType.Pinned);
            // Skia draws straight into the Android bitmap's pinned RGBA bytes, where NGraphics on
            // Android draws through an Android Canvas. The pin is freed only by the finalizer.
            Skia.InstallPixels(new SKImageInfo(Bitmap.Width, Bitmap.Height, SKColorType.Rgba8888, SKAlphaType.Premul), pin.AddrOfPinnedObject(), Bitmap.Width * 4);
        }

        ~BitmapImage()
        {
            pin.Free();
        }

        public void SaveAsPng(string path)
        {
            using var pixels = Skia.PeekPixels();
            using var data = pixels.Encode(SKEncodedImageFormat.Png, 100);
            File.WriteAllBytes(path, data.ToArray());
        }
    }

    public class BitmapCanvas : IImageCanvas
    {
        static readonly Dictionary<string, SKTypeface> faces = new Dictionary<string, SKTypeface>();
        readonly BitmapImage image;
        readonly SKCanvas canvas;

        public Size Size { get; }

        public BitmapCanvas(BitmapImage image, Size size, double scale)
        {
            this.image = image;
            Size = size;
            canvas = new SKCanvas(image.Skia);
            canvas.Scale((float)scale);
        }

        public IImage GetImage() => image;

        public void SaveState() => canvas.Save();

        public void RestoreState() => canvas.Restore();

        public void Rotate(double degrees) => canvas.RotateDegrees((float)degrees);

        static SKColor ToSk(Color c) => new SKColor(c.R, c.G, c.B, c.A);

        static SKRect ToSk(Rect r) => new SKRect((float)r.X, (float)r.Y, (float)(r.X + r.Width), (float)(r.Y + r.Height));

        static SKFont ToSk(Font font)
        {
            SKTypeface face;
            lock (faces)
            {
                var family = font.Family ?? "";
                if (!faces.TryGetValue(family, out face))
                {
                    face = faces[family] = SKFontManager.Default.MatchFamily(family) ?? SKTypeface.Default;
                }
            }
            return new SKFont(face, (float)font.Size);
        }

        /// <summary>
        /// A SolidBrush fill is drawn first, then the pen's stroke over it. The gradient brushes
        /// NGraphics offers get no fill here.
        /// </summary>
        void Paint(Pen pen, Brush brush, Action<SKPaint> draw)
        {
            using var paint = new SKPaint { IsAntialias = true };
            if (brush is SolidBrush solid)
            {
                paint.Color = ToSk(solid.Color);
                draw(paint);
            }
            if (pen != null)
            {
                paint.Style = SKPaintStyle.Stroke;
                paint.StrokeWidth = (float)pen.Width;
                paint.Color = ToSk(pen.Color);
                draw(paint);
            }
        }

        public Size MeasureText(string text, Font font)
        {
            using var f = ToSk(font);
            var cap = f.Metrics.CapHeight;
            return new Size(f.MeasureText(text), cap > 0 ? cap : font.Size * 0.7);
        }

        public void DrawText(string text, Rect frame, Font font, TextAlignment alignment = TextAlignment.Left, Pen pen = null, Brush brush = null)
        {
            if (!(brush is SolidBrush solid) || string.IsNullOrEmpty(text))
            {
                return;
            }
            using var f = ToSk(font);
            using var paint = new SKPaint { IsAntialias = true, Color = ToSk(solid.Color) };
            bool center = alignment == TextAlignment.Center;
            canvas.DrawText(text, (float)(center ? frame.X + frame.Width / 2 : frame.X), (float)frame.Y, center ? SKTextAlign.Center : SKTextAlign.Left, f, paint);
        }

        public void DrawPath(IEnumerable<PathOp> ops, Pen pen = null, Brush brush = null)
        {
            using var path = new SKPath();
            foreach (var op in ops)
            {
                // Only these four ops are drawn; any other PathOp, such as NGraphics's ArcTo, is
                // skipped without error.
                switch (op)
                {
                    case MoveTo m: path.MoveTo((float)m.Point.X, (float)m.Point.Y); break;
                    case LineTo l: path.LineTo((float)l.Point.X, (float)l.Point.Y); break;
                    case CurveTo c:
                        path.CubicTo((float)c.Control1.X, (float)c.Control1.Y, (float)c.Control2.X, (float)c.Control2.Y, (float)c.Point.X, (float)c.Point.Y);
                        break;
                    case ClosePath: path.Close(); break;
                }
            }
            Paint(pen, brush, p => canvas.DrawPath(path, p));
        }

        public void DrawRectangle(Rect frame, Size corner, Pen pen = null, Brush brush = null)
        {
            Paint(pen, brush, p => canvas.DrawRoundRect(ToSk(frame), (float)corner.Width, (float)corner.Height, p));
        }

        public void DrawRectangle(Rect frame, Pen pen = null, Brush brush = null) => DrawRectangle(frame, Size.Zero, pen, brush);

        public void DrawEllipse(Rect frame, Pen pen = null, Brush brush = null)
        {
            Paint(pen, brush, p => canvas.DrawOval(ToSk(frame), p));
        }

        public void DrawImage(IImage image, Rect frame, double alpha = 1)
        {
            var src = ((BitmapImage)image).Skia;
            using var pixels = src.PeekPixels();
            using var img = SKImage.FromPixels(pixels);
            using var paint = new SKPaint { Color = SKColors.White.WithAlpha((byte)Math.Round(Math.Clamp(alpha, 0, 1) * 255)) };
            canvas.DrawImage(img, ToSk(frame), new SKSamplingOptions(SKFilterMode.Linear), paint);
        }
    }
}
