// Stand-in for NGraphics value types (colors, pens, brushes, geometry, fonts, path operations)
using System;
using System.Globalization;

namespace NGraphics
{
    public struct Color
    {
        public byte R, G, B, A;

        public Color(double red, double green, double blue, double alpha = 1)
        {
            R = ToByte(red);
            G = ToByte(green);
            B = ToByte(blue);
            A = ToByte(alpha);
        }

        public Color(double white, double alpha = 1) : this(white, white, white, alpha)
        {
        }

        public Color(string hex)
        {
            var s = hex.TrimStart('#');
            uint v = uint.Parse(s, NumberStyles.HexNumber);
            if (s.Length <= 6)
            {
                v |= 0xFF000000;
            }
            A = (byte)(v >> 24);
            R = (byte)(v >> 16);
            G = (byte)(v >> 8);
            B = (byte)v;
        }

        static byte ToByte(double d)
        {
            return (byte)Math.Round(Math.Clamp(d, 0, 1) * 255);
        }

        public double Red { get { return R / 255.0; } set { R = ToByte(value); } }
        public double Green { get { return G / 255.0; } set { G = ToByte(value); } }
        public double Blue { get { return B / 255.0; } set { B = ToByte(value); } }
        public double Alpha { get { return A / 255.0; } }

        public Color WithAlpha(double alpha)
        {
            var c = this;
            c.A = ToByte(alpha);
            return c;
        }

        public Color BlendWith(Color other, double amount)
        {
            double k = 1 - amount;
            return new Color(Red * k + other.Red * amount, Green * k + other.Green * amount,
                Blue * k + other.Blue * amount, Alpha * k + other.Alpha * amount);
        }

        public Color WithBrightness(double brightness)
        {
            double max = Math.Max(Red, Math.Max(Green, Blue)), min = Math.Min(Red, Math.Min(Green, Blue));
            double h = 0, s = max == 0 ? 0 : (max - min) / max;
            if (max != min)
            {
                double d = max - min;
                h = max == Red ? (Green - Blue) / d : max == Green ? 2 + (Blue - Red) / d : 4 + (Red - Green) / d;
                h = (h / 6 + 1) % 1;
            }
            return FromHSB(h, s, brightness, Alpha);
        }

        public static Color FromHSB(double hue, double saturation, double brightness, double alpha = 1)
        {
            double h = (hue - Math.Floor(hue)) * 6, f = h - Math.Floor(h);
            double p = brightness * (1 - saturation), q = brightness * (1 - saturation * f), t = brightness * (1 - saturation * (1 - f));
            double v = brightness;
            switch ((int)h)
            {
                case 0: return new Color(v, t, p, alpha);
                case 1: return new Color(q, v, p, alpha);
                case 2: return new Color(p, v, t, alpha);
                case 3: return new Color(p, q, v, alpha);
                case 4: return new Color(t, p, v, alpha);
                default: return new Color(v, p, q, alpha);
            }
        }
    }

    public static class Colors
    {
        public static readonly Color Black = new Color(0, 0, 0);
        public static readonly Color White = new Color(1, 1, 1);
        public static readonly Color Red = new Color(1, 0, 0);
        public static readonly Color Blue = new Color(0, 0, 1);
        public static readonly Color LightGray = new Color("#D3D3D3");
        public static readonly Color DarkRed = new Color("#8B0000");
    }

    public class Pen
    {
        public Color Color;
        public double Width;

        public Pen(Color color, double width = 1)
        {
            Color = color;
            Width = width;
        }

        public Pen WithWidth(double width)
        {
            return new Pen(Color, width);
        }
    }

    public static class Pens
    {
        public static Pen Black => new Pen(Colors.Black);
        public static Pen White => new Pen(Colors.White);
        public static Pen Red => new Pen(Colors.Red);
        public static Pen Blue => new Pen(Colors.Blue);
        public static Pen LightGray => new Pen(Colors.LightGray);
    }

    public abstract class Brush
    {
    }

    public class SolidBrush : Brush
    {
        public Color Color;

        public SolidBrush(Color color)
        {
            Color = color;
        }
    }

    public static class Brushes
    {
        public static SolidBrush White => new SolidBrush(Colors.White);
        public static SolidBrush LightGray => new SolidBrush(Colors.LightGray);
    }

    public struct Point
    {
        public double X, Y;

        public Point(double x, double y)
        {
            X = x;
            Y = y;
        }
    }

    public struct Size
    {
        public double Width, Height;
        public static readonly Size Zero = new Size(0, 0);

        public Size(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public Size(double size) : this(size, size)
        {
        }

        public static bool operator ==(Size a, Size b) => a.Width == b.Width && a.Height == b.Height;
        public static bool operator !=(Size a, Size b) => !(a == b);
        public override bool Equals(object o) => o is Size s && s == this;
        public override int GetHashCode() => HashCode.Combine(Width, Height);
    }

    public struct Rect
    {
        public double X, Y, Width, Height;

        public Rect(double x, double y, double width, double height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public Rect(Point position, Size size) : this(position.X, position.Y, size.Width, size.Height)
        {
        }

        public Rect(Size size) : this(0, 0, size.Width, size.Height)
        {
        }

        /// <summary>
        /// This stub gives only Left and Top as edges; NGraphics's Rect also has Right and Bottom.
        /// </summary>
        public double Left => X;
        public double Top => Y;
        public Point Position => new Point(X, Y);
        public Size Size => new Size(Width, Height);
        public Point Center => new Point(X + Width / 2, Y + Height / 2);

        public bool Intersects(Rect r)
        {
            return X < r.X + r.Width && r.X < X + Width && Y < r.Y + r.Height && r.Y < Y + Height;
        }
    }

    public class Font
    {
        public string Family;
        public double Size;

        public Font(string family, double size)
        {
            Family = family;
            Size = size;
        }
    }

    public enum TextAlignment
    {
        Left,
        Center
    }

    public abstract class PathOp
    {
    }

    public class MoveTo : PathOp
    {
        public Point Point;
        public MoveTo(Point point) { Point = point; }
        public MoveTo(double x, double y) : this(new Point(x, y)) { }
    }

    public class LineTo : PathOp
    {
        public Point Point;
        public LineTo(Point point) { Point = point; }
        public LineTo(double x, double y) : this(new Point(x, y)) { }
    }

    public class CurveTo : PathOp
    {
        public Point Control1, Control2, Point;

        public CurveTo(Point control1, Point control2, Point point)
        {
            Control1 = control1;
            Control2 = control2;
            Point = point;
        }
    }

    public class ClosePath : PathOp
    {
    }
}
