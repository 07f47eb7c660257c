/*
 * Draws a wind barb at each sampled grid point, taking speed from Value in metres per second
 * converted to knots and direction in degrees. Each barb is drawn twice, first with a wide dark
 * pen and then with a narrower colored pen on top, which gives it an outline. By default the color
 * is light. When coloring is on it comes from the variable's gradient, and SetMultipleIdentical
 * sets it from a given color.
 */
using System;
using GLWorldView;
using NGraphics;
using SquidShared;
using Pen = NGraphics.Pen;

namespace GaldeMex
{
    public class SquidWindBarbOverlay : SquidRegularGridOverlay, IMultipleIdenticalOverlay
    {
        private bool isColored;

        private Color colorLight = new Color(1.0, 1.0);
        private Color bottomDark = new Color(0.0, 0.8);

        public static float BarbLength = 12;

        public SquidWindBarbOverlay(FormatedDataValues inValues, bool inUseColor) : base(inValues)
        {
            isColored = inUseColor;
            if (isColored)
            {
                // If loading the gradient throws, coloring is turned off, so DrawItem falls back
                // to the light color.
                try
                {
                    OverlayHelper.LoadGradient(inValues.Variable);
                }
                catch
                {
                    isColored = false;
                }
            }
        }

        public override void DrawItem(FormatedDataItem value, double x, double y, ICanvas canvas, bool isDetailed)
        {
            var colorItem = colorLight;
            if (isColored)
            {
                // Relies on the gradient loaded in the constructor. GetColor always returns a
                // value, so .Value does not throw.
                colorItem = OverlayHelper.GetColor(values.Variable, value.Value).Value;
            }

            double windGridRadian = value.Direction * Math.PI / 180;
            double windSpeedKts = ConversionUnits.Speed_MPS_to_KTS(value.Value);

            DrawBarb(canvas, windSpeedKts, windGridRadian, x, y, new Pen(bottomDark, 3));
            DrawBarb(canvas, windSpeedKts, windGridRadian, x, y, new Pen(colorItem, 2));
        }

        public void SetMultipleIdentical(Color inColor)
        {
            // Scales each channel by 1.2 to brighten the given color.
            colorLight = new Color(inColor.Red * 1.2,
                inColor.Green * 1.2,
                inColor.Blue * 1.2);
        }

        /// <summary>
        /// Draw a standard wind barb.
        /// </summary>
        /// <param name="windSpeedKts">Wind Speed in knots</param>
        /// <param name="windDirectionRadian">Wind direction in clockwise Radians</param>
        /// <param name="x">Canvas X Axis</param>
        /// <param name="y">Canvas Y Axis</param>
        public static void DrawBarb(ICanvas canvas, double windSpeedKts, double windDirectionRadian,
            double x, double y, Pen pen)
        {
            // At 1 knot or less, a filled dot is drawn instead of a barb.
            if (windSpeedKts > 1)
            {
                // Sine gives the x offset and cosine the y offset, so 0 rad points up the screen
                // and angles turn clockwise; e.g. π/2 points right.
                double barbCostheta = BarbLength * Math.Sin(windDirectionRadian);
                double barbSintheta = BarbLength * Math.Cos(windDirectionRadian);

                //create a wind barb, a flag overlapping on shaft small flags for barbs
                x = x + barbCostheta;
                // The anchor moves one barb length along the direction. The shaft then runs from
                // the grid point to two barb lengths out, and flags and feathers are placed from
                // this new midpoint.
                y = y - barbSintheta;
                float xs = (float)(x - barbCostheta);
                float ys = (float)(y + barbSintheta);
                float xd = (float)(x + barbCostheta);
                float yd = (float)(y - barbSintheta);
                DrawLine(canvas,
                    xs, ys, xd, yd, pen);

                double singleBarbLength = BarbLength * 0.8;
                // The +2.5 rounds the speed to the nearest 5 kt. Each 50 kt is a flag and each
                // remaining 10 kt a full feather; e.g. 67 kt gives 1 flag and floor(6.95) - 5 = 1
                // feather.
                int flagCount = (int)Math.Floor((Math.Max(0, windSpeedKts + 2.5) / 50));
                int barbCount = (int)Math.Floor((windSpeedKts + 2.5) / 10) - 5 * flagCount;
                int halfFeatherCount = 0;

                // A half feather is added when the speed mod 10 lies strictly between 2.5 and 7.5;
                // e.g. 14 kt leaves 4, giving one full and one half feather.
                if (windSpeedKts % 10 > 2.5 && windSpeedKts % 10 < 7.5)
                {
                    halfFeatherCount = 1;
                }

                int curPos = 0;
                // Positions start 9.6 units past the midpoint and step 3.84 inward per position. A
                // flag takes two positions and a feather one.
                double offset = singleBarbLength / 2.5;

                //draw each flag in turn
                for (curPos = 0; curPos < flagCount * 2; curPos += 2)
                {
                    drawTriangle(canvas, x, y,
                        singleBarbLength - curPos * offset,
                        singleBarbLength * 1.0,
                        windDirectionRadian, pen);
                }

                for (curPos = flagCount * 2; curPos < barbCount + flagCount * 2; curPos += 1)
                {
                    drawFeather(canvas, x, y,
                        singleBarbLength - curPos * offset,
                        singleBarbLength * 1.0,
                        windDirectionRadian, pen);
                }

                // After the loops, curPos is the next free position, so the half feather follows
                // the full marks at half their length.
                if (halfFeatherCount == 1 && windSpeedKts > 2.5)
                {
                    //move up if this is the first feather on the shaft
                    if (curPos == 0)
                    {
                        curPos = 1;
                    }

                    drawFeather(canvas, x, y,
                        singleBarbLength - curPos * offset,
                        singleBarbLength * 0.5,
                        windDirectionRadian, pen);
                }
            }
            else
            {
                drawCircle(canvas, x, y, pen);
            }
        }

        private static void drawCircle(ICanvas canvas, double x, double y, Pen pen)
        {
            // The dot's radius is 0.45 of the barb length, and it is filled with the pen's color.
            float radius = (float)(BarbLength * 0.45);
            Rect rect = new Rect(x - radius, y - radius, 2 * radius, 2 * radius);
            canvas.DrawEllipse(rect, pen, new SolidBrush(pen.Color));
        }

        private static void drawTriangle(ICanvas canvas, double cx, double cy, double l, double fl, double wgrd, Pen pen)
        {
            double barbCostheta = l * Math.Sin(wgrd);
            double barbSintheta = l * Math.Cos(wgrd);

            // The flag's base lies along the shaft from distance l to 0.6·l from the anchor.
            double singleBarbCostheta = (l - l / 2.5) * Math.Sin(wgrd);
            double singleBarbSintheta = (l - l / 2.5) * Math.Cos(wgrd);

            float xs = (float)(cx + barbCostheta);
            float ys = (float)(cy - barbSintheta);
            float xd = (float)(cx + singleBarbCostheta);
            float yd = (float)(cy - singleBarbSintheta);

            //draw the flag
            double flagAngle = wgrd + Math.PI / 2.5;
            double flagSinTheta = fl * Math.Sin(flagAngle);
            double flagCosTheta = fl * Math.Cos(flagAngle);

            float xs2 = (float)(xs + flagSinTheta);
            float ys2 = (float)(ys - flagCosTheta);
            PathOp[] ops = new PathOp[]
            {
                new MoveTo(xs, ys),
                new LineTo(xs2, ys2),
                new LineTo(xd, yd),
                new LineTo(xs, ys),
                new ClosePath()
            };
            canvas.DrawPath(ops, pen, new SolidBrush(pen.Color));
        }

        private static void drawFeather(ICanvas canvas, double cx, double cy, double l, double fl, double wgrd, Pen pen)
        {
            double barbCostheta = l * Math.Sin(wgrd);
            double barbSintheta = l * Math.Cos(wgrd);

            float xs = (float)(cx + barbCostheta);
            float ys = (float)(cy - barbSintheta);

            //draw the feather
            double flagAngle = wgrd + Math.PI / 2.5;
            double flagSinTheta = fl * Math.Sin(flagAngle);
            double flagCosTheta = fl * Math.Cos(flagAngle);

            float xs2 = (float)(xs + flagSinTheta);
            float ys2 = (float)(ys - flagCosTheta);

            DrawLine(canvas, xs, ys, xs2, ys2, pen);
        }
    }
}
