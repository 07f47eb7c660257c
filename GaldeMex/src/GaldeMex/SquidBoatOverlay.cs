/*
 * SquidBoatOverlay draws the boat's recorded trace and its current marker on the map. It reads
 * Controller.BoatControl on every Draw: the recorded points and the last entry of recentSpeed as
 * the current position. Points are converted to screen coordinates with engine.CoordToControl.
 * Each trace segment gets a wide white outline and then a pen coloured by speed, followed by a
 * dashed heading line and a dart-shaped marker. Draw also copies the speed and heading into static
 * fields, swallows any exception and always returns true.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Rect = NGraphics.Rect;
using GLWorldView;
using NGraphics;
using NGraphicsExt;
using System.Linq;

using System.Net.Http;
using Xamarin.Forms.Xaml;
using SquidShared;
using Newtonsoft.Json;


namespace GaldeMex
{
	public class SquidBoatOverlay : IGlobalOverlay
	{
        /// <summary>
        /// Overwritten on each Draw that has a position; heading is stored in radians.
        /// </summary>
        public static double speed;
        public static double heading;

        NGraphics.Pen pen = new Pen(Colors.White, 2);
        NGraphics.Brush brush = new SolidBrush(Colors.Black);

		public bool Draw(ICanvas canvas, Rect area, WorldEngine engine, double currentZoom, bool isDetailed, bool isVector, double factor)
		{
			try
			{
				double boatSize = 20 * factor;

		        // Nothing is drawn until the controller has received at least one fix.
		        RecordPoint LastOne = Controller.BoatControl.recentSpeed.LastOrDefault();
				if (LastOne != null)
				{
                    List<PathOp> ops = new List<NGraphics.PathOp>();

                    if (Controller.BoatControl.isVisible)
                    {
                        double skip = 0;
                        // While recording, the last iteration joins the final recorded point to
                        // the current position; otherwise the trace ends at the last recorded
                        // point.
                        for (int i = 0; i < (Controller.BoatControl.isRecording ? Controller.BoatControl.recorded.Count : Controller.BoatControl.recorded.Count - 1); i++)
                        {
                            double x = Controller.BoatControl.recorded[i].lng;
                            double y = Controller.BoatControl.recorded[i].lat;

                            double nextx = LastOne.lng;
                            double nexty = LastOne.lat;
                            if (i < Controller.BoatControl.recorded.Count - 1)
                            {
                                nextx = Controller.BoatControl.recorded[i + 1].lng;
                                nexty = Controller.BoatControl.recorded[i + 1].lat;
                            }

                            // The engine converts in place, taking longitude as x and latitude as
                            // y.
                            engine.CoordToControl(ref x, ref y, factor);
                            engine.CoordToControl(ref nextx, ref nexty, factor);
                            double dist = Math.Sqrt((x - nextx) * (x - nextx) + (y - nexty) * (y - nexty));
                            skip = DrawSegment(true,skip, ops, x, y, nextx, nexty, area.Width, area.Height, dist);

                            // Each segment is drawn on its own so it can use the colour of the
                            // speed stored on its starting point.
                            canvas.DrawPath(ops, NGraphics.Pens.White.WithWidth(5));
                            canvas.DrawPath(ops, GetColorPen(Controller.BoatControl.recorded[i].speed));
                            ops.Clear();
                        }
                    }


                    // convert latitude / longitude to world coordinates
                    double cx = LastOne.lng;
					double cy = LastOne.lat;
					engine.CoordToControl(ref cx, ref cy, factor);

                    // With north up and y growing downward, the line below puts the tip at (sin,
                    // -cos) times the boat size: heading 0 points up and 90 points right.
                    heading = Controller.BoatControl.lastHeading / 180 * Math.PI;
                    double dx = -Math.Cos(heading) * boatSize;
                    double dy = Math.Sin(heading) * boatSize;
                    speed = Controller.BoatControl.lastSpeed;

                    // The heading line is 4.5 boat sizes long and drawn dashed (continuous false).
                    double lineFactor = 4.5;

                    if (Device.Idiom == TargetIdiom.Tablet)
                    {
                        DrawSegment(false, 0, ops, cx, cy, cx + dy * lineFactor, cy + dx * lineFactor, area.Width, area.Height,boatSize*lineFactor);
                    }
                    else
                    {
                        DrawSegment(false, 0, ops, cx, cy, cx + dy * lineFactor, cy + dx * lineFactor, area.Width, area.Height, boatSize * lineFactor);
                    }
                    canvas.DrawPath(ops, NGraphics.Pens.White.WithWidth(4));
                    canvas.DrawPath(ops, NGraphics.Pens.Blue.WithWidth(2));
                    ops.Clear();

                    // The tip lies one boat size ahead. The two back corners lie half a size
                    // behind and half a size to each side, and the path passes through the centre
                    // between them, which forms a notched dart.
                    ops.Add(new MoveTo(cx + dy , cy + dx)); 
                    ops.Add(new LineTo(cx + dx / 2 - dy / 2, cy - dy / 2 - dx / 2));
                    ops.Add(new LineTo(cx, cy));
                    ops.Add(new LineTo(cx - dx / 2 - dy / 2, cy + dy / 2 - dx / 2));
                    ops.Add(new LineTo(cx + dy , cy + dx )); 

                    canvas.DrawPath(ops, pen, brush);
				}
            }
			catch
			{
			}
			return true;
		}

        /// <summary>
        /// Speed is converted to knots and divided by 30, and 1 minus that value, clamped at 0, is
        /// the blend amount toward blue. At 15 knots the amount is 0.5; at 30 knots or more it is
        /// 0.
        /// </summary>
        NGraphics.Pen GetColorPen(double speed)
        {
            var value = SquidShared.ConversionUnits.Speed_MPS_to_KTS(speed) / 30;
            var color = Colors.Red.BlendWith(Colors.Blue, Math.Max(0, 1 - value));
            return new NGraphics.Pen(color.WithBrightness(0.9), 2);
        }

        /// <summary>
        /// Adds dashes 10 long every 20 along the segment. skip is where the first dash starts, and
        /// the return value is how far into the next segment the following dash would start. Only
        /// dashes whose start lies strictly inside the area are kept. With continuous, one dash
        /// covers the whole segment: for dist 90 the loop runs once with offset 90 and returns 0.
        /// Dashed with dist 90 and skip 0, dashes start at 0, 20, 40, 60 and 80, and the call
        /// returns 10.
        /// </summary>
        private double DrawSegment(bool continuous, double skip, List<PathOp> ops, double startX, double startY, double endX, double endY, double maxX, double maxY, double dist)
        {
            double step = 20;
            double gap = 10;

            if (continuous) {
                step = dist;
                gap = dist; 
                    skip = 0;
            }

            double nextSkip = skip - dist;
            // When the carried skip is larger than step minus gap, the call first draws a piece at
            // the start, of length skip minus (step minus gap) and at most dist.
            if (skip > step - gap) {
                double offset = Math.Min(skip - (step - gap), dist);
                nextSkip = skip - offset;

                                double gapX = (endX - startX) * offset / dist;
                double gapY = (endY - startY) * offset / dist;
                double x = startX;
                double y = startY;
                if (x < maxX && y < maxY && x > 0 && y > 0) {
                ops.Add(new NGraphics.MoveTo(x, y));
                ops.Add(new NGraphics.LineTo(x + gapX, y + gapY));
                }
            }

            for (double j = skip; j < dist; j += step)
            {
                double offset = Math.Min(gap, dist - j);
                nextSkip = j + step - dist;
                double nextX = (endX - startX) * offset / dist;
                double nextY = (endY - startY) * offset / dist;
                double x = startX + (endX - startX) * j / dist;
                double y = startY + (endY - startY) * j / dist;
                if (x < maxX && y < maxY && x > 0 && y > 0)
                {
                    ops.Add(new NGraphics.MoveTo(x, y));
                    ops.Add(new NGraphics.LineTo(x + nextX, y + nextY));
                }
            }

            return nextSkip;
        }

        public int GetOrder()
        {
            return 300;
        }
	}
}
