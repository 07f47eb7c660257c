/*
 * Draws a boat speed polar diagram as a half disc opening to the right of a left-side origin, with
 * angle measured clockwise from straight up. Each Draw call reloads the polar from
 * Controller.PathEdit and computes the origin and radius in PrepareScales. It then paints the
 * grid, one curve per wind speed, a gray mask over angles outside the PathEdit TWA range, and the
 * speed and wind legends, in that order so the mask covers the curves. The origin, radius and
 * polar fields are shared state set at the start of Draw and read by every drawing helper.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using NGraphics;
using NControl;
using NControl.Abstractions;
using SquidShared;

namespace GaldeMex
{
    public class PolarView : NControlView
    {
        /// <summary>
        /// Reloaded on every Draw; when null, the curves and legend are skipped but the grid and
        /// mask still draw.
        /// </summary>
        Polar polar;
        public PolarView()
        {
            // Field initializers run before this body, so margin is 60 here and becomes 60 times
            // the display density, e.g. 120 at density 2; the font size is scaled the same way.
            screenFactor = Droid.DeviceInfo.Density;
            margin = (int)(margin * screenFactor);
            font = new Font("ArialMT", 12 * screenFactor);
            // Keeps the view square by requesting a height equal to the current width after each
            // resize.
            SizeChanged += delegate {
                HeightRequest  = Width;
            };
        }
        double screenFactor = 1;
        /// <summary>
        /// Radius headroom: the outer grid ring stands for 1.2 times the polar's maximum speed, so
        /// the fastest curve point reaches about 83% of the radius.
        /// </summary>
        double effectiveScaleFactor;
        int margin = 60;

        public override void Draw(ICanvas canvas, Rect rect)
        {
            base.Draw(canvas, rect);
            polar = Controller.PathEdit.GetPolar();
            this.effectiveScaleFactor = 1.2;

            PrepareScales(rect);

            DrawGrid(canvas, rect);
            DrawPolar(canvas, rect);
            DrawMask(canvas, rect);
            DrawLegend(canvas, rect);
        }

        double zeroX;
        double zeroY;
        double diam;
        /// <summary>
        /// Puts the origin at the left margin and vertically centred; the radius is half the
        /// smaller side minus half the margin, e.g. 600x400 with margin 60 gives 200 - 30 = 170.
        /// </summary>
        void PrepareScales(Rect rect)
        {
            zeroX = margin;
            zeroY = rect.Height / 2.0;
            diam = Math.Min(rect.Height, rect.Width) / 2.0 - margin / 2.0;
        }

        /// <summary>
        /// Walks 2 degree wedges from 0 to 180 and fills in gray every wedge not wholly inside
        /// minTWA..maxTWA, e.g. minTWA 40 masks the wedges from 0-2 through 38-40.
        /// </summary>
        void DrawMask(ICanvas canvas, Rect rect)
        {
            int subAngle = 2;
            int angle = 0;
            while (angle < 180)
            {
                double subRad1 = (90 - angle) * Math.PI / 180;
                double subRad2 = (90 - angle - subAngle) * Math.PI / 180;

                double x1 = diam * Math.Cos(subRad1);
                double y1 = diam * Math.Sin(subRad1);

                double x2 = diam * Math.Cos(subRad2);
                double y2 = diam * Math.Sin(subRad2);
                // Scale is only ever 1 or 0; at 0 the last two points collapse onto the origin, so
                // the filled shape is the wedge's triangle.
                double scale = 1;
                if (Controller.PathEdit.minTWA > angle || Controller.PathEdit.maxTWA < angle + subAngle)
                {
                    scale = 0;
                }
                if (scale < 1)
                {
                    List<PathOp> operations = new List<PathOp>();
                    operations.Add(new MoveTo(zeroX + x1, zeroY - y1));
                    operations.Add(new LineTo(zeroX + x2, zeroY - y2));
                    operations.Add(new LineTo(zeroX + x2 * scale, zeroY - y2 * scale));
                    operations.Add(new LineTo(zeroX + x1 * scale, zeroY - y1 * scale));
                    operations.Add(new ClosePath());
                    canvas.DrawPath(operations, Pens.LightGray, Brushes.LightGray);
                }
                angle += subAngle;
            }
        }

        /// <summary>
        /// Places text beside a point: with isLeft the box ends at x, otherwise it starts there; in
        /// both cases the box is shifted down by half the text height.
        /// </summary>
        void TextNextToPoint(ICanvas canvas, double x, double y, string inText, Font inFont, Pen inPen, bool isLeft)
        {
            Size textSize = canvas.MeasureText(inText, inFont);

            Rect txtRect;

            double dotAdj = Math.Abs(textSize.Height/2);

            if (isLeft)
            {
                txtRect = new Rect(x - textSize.Width, y + dotAdj , textSize.Width, textSize.Height);
            }
            else
            {
                txtRect = new Rect(x, y + dotAdj, textSize.Width, textSize.Height);
            }
            canvas.DrawText(inText, txtRect, inFont, TextAlignment.Center, inPen, new SolidBrush(inPen.Color));
        }

        Font font;
        /// <summary>
        /// Maps 0..1 onto hue 0.7 down to 0, so the highest fraction gets hue 0, at full saturation
        /// and 0.8 brightness.
        /// </summary>
        Color GetPolarColor(double input)
        {
            return Color.FromHSB((1 - input) * 0.7, 1, 0.8, 1);

        }
        void DrawLegend(ICanvas canvas, Rect rect)
        {
            if (polar != null)
            {
                // Nine labels at W = -1..1 in steps of 0.25 along the vertical axis; because of
                // Abs, points above and below the origin show the same speed, e.g. W 0.5 reads
                // half of 1.2 times maxSpeed.
                for (double W = -1; W <= 1; W += 0.25)
                {
                    string unit = "";
                    double boatSpeed = UserPreferencesConvertedValues.ConvertToPreferred("m/s", polar.maxSpeed * Math.Abs(W) * this.effectiveScaleFactor, out unit);
                    TextNextToPoint(canvas, zeroX - 5 * screenFactor, zeroY - diam * W, ($"{boatSpeed:F1}{unit}"), font, Pens.Black, true);
                }


                // The colour bar count follows the height, e.g. height 600 and margin 60 give 21,
                // so 20 boxes whose fractions run from 20/20 down to 1/20 of the largest wind
                // speed, top to bottom.
                int numSegments = (int)(rect.Height / margin * 2) + 1;
                for (int i = 1; i < numSegments; i++)
                {
                    Color color = GetPolarColor((numSegments - i) / ((double)numSegments - 1d));
                    canvas.DrawRectangle(new Rect(rect.Width - margin, margin + i * rect.Height / (numSegments + 5), margin / 3, rect.Height / (numSegments + 5)), null, new SolidBrush(color));
                    string unit = "";

                    double windS = UserPreferencesConvertedValues.ConvertToPreferred("m/s wind", polar.windSpeeds.Max() * (numSegments - i) / ((double)numSegments - 1d), out unit);
                    TextNextToPoint(canvas, rect.Width - margin - 5 * screenFactor, margin + (i + .5) * rect.Height / (numSegments + 5), ($"{windS:F1}{unit}"), font, Pens.Black, true);
                }

            }

        }
        void DrawGrid(ICanvas canvas, Rect rect)
        {
            // Radial spokes every 10 degrees; between them, rings at a quarter, half, three
            // quarters and the full radius are drawn as straight chords of 2.5 degrees.
            for (int angle = 0; angle <= 180; angle += 10)
            {
                double rad = (90 - angle) * Math.PI / 180;
                double x = diam * Math.Cos(rad);
                double y = diam * Math.Sin(rad);
                canvas.DrawLine(zeroX, zeroY, zeroX + x, zeroY - y, Colors.LightGray, 1);
                if (angle < 180)
                {
                    for (int subAngle = 0; subAngle < 4; subAngle++)
                    {
                        for (double W = 0.25; W <= 1;W+=0.25)
                        {
                        double rad1 = (90 - (angle + subAngle * 2.5)) * Math.PI / 180;
                        double x1= diam * W* Math.Cos(rad1);
                        double y1 = diam * W* Math.Sin(rad1);
                        double rad2 = (90 - (angle + (subAngle + 1) * 2.5)) * Math.PI / 180;
                        double x2 = diam * W* Math.Cos(rad2);
                        double y2 = diam * W* Math.Sin(rad2);
                        canvas.DrawLine(zeroX + x1, zeroY - y1, zeroX + x2, zeroY - y2, Colors.LightGray, 1);
                        }
                    }
                }
            }
        }

        void DrawPolar(ICanvas canvas, Rect rect)
        {
            if (polar != null)
            {
                int numSegments = 0;
                // The counter advances before the skip test, so each wind speed keeps its colour
                // whether or not higher ones are hidden; a maxWindSpeed of zero or less hides
                // none.
                foreach (var windspeed in polar.windSpeeds)
                {
                    numSegments++;
                    if (Controller.PathEdit.maxWindSpeed > 0 && windspeed > Controller.PathEdit.maxWindSpeed)
                        continue;
                    double alpha = numSegments * 1.0 / (polar.windSpeeds.Count);
                    Color color = GetPolarColor(alpha);
                    List<PathOp> operations = new List<PathOp>();
                    // Each curve starts at the origin, pointing straight up with zero radius, so
                    // the first segment is swept from there to the first data point.
                    double angle = Math.PI / 2;
                    double strength = 0;
                    operations.Add(new MoveTo(zeroX, zeroY));
                    foreach (var tuple in polar.data[windspeed])
                    {
                        double previousAngle = angle;
                        double previousStrength = strength;
                        angle = (90 - tuple.Item1) * Math.PI / 180;
                        // The radius scales the speed by percentPolar and by the 1.2 headroom,
                        // e.g. speed 6, percent 100, maxSpeed 10 and diam 170 give 6/12*170 = 85.
                        strength = tuple.Item2 * Controller.PathEdit.percentPolar / 100 / (polar.maxSpeed * effectiveScaleFactor) * diam;
                        DrawCurve(operations, previousAngle, previousStrength, angle, strength);
                    }
                    canvas.DrawPath(operations, new Pen(color, 1));
                }
            }
        }

        /// <summary>
        /// Recursively halves any step wider than pi/40 (4.5 degrees), interpolating the radius
        /// linearly with the angle, so a 10 degree step becomes four 2.5 degree line segments; only
        /// the far end of each piece is emitted.
        /// </summary>
        void DrawCurve(List<PathOp> operations, double previousAngle, double previousStrength, double angle, double strength)
        {
            if (Math.Abs(angle - previousAngle) > Math.PI / 40)
            {
                DrawCurve(operations, previousAngle, previousStrength, (angle + previousAngle) / 2, (strength + previousStrength) / 2);
                DrawCurve(operations, (angle + previousAngle) / 2, (strength + previousStrength) / 2, angle, strength);
            }
            else
            {
                double x = zeroX + Math.Cos(angle) * strength;
                double y = zeroY - Math.Sin(angle) * strength;
                operations.Add(new LineTo(new Point(x, y)));
            }
        }
   }
}
