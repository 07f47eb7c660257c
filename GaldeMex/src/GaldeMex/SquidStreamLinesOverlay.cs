/*
 * SquidStreamLinesOverlay draws the direction field as stream lines with small arrowheads. The
 * lines go into an off-screen buffer, which is redrawn only when the zoom or the map location
 * changes or the area is resized; every call composites the buffer. On a redraw, seeds on a grid
 * of normalized positions are traced by the recursive DrawStream. Each trace follows the rounded
 * direction from OverlayHelper and stops when it enters a cell already crossed, recorded in a fine
 * grid of steps and a coarse grid that blocks later seeds. The seed spacing then adapts through
 * the static increase; when it changes, Draw returns true and the next call redraws.
 */
using System;
using System.Collections.Generic;
using GLWorldView;
using NGraphics;
using NGraphicsExt;
using System.Linq;

using System.Net.Http;
using SquidShared;

namespace GaldeMex
{
    public class SquidStreamLinesOverlay : IGlobalOverlay
    {
        /// <summary>
        /// Holds the last rendered lines, so an unchanged view costs only one image draw.
        /// </summary>
        private NGraphics.IImageCanvas buffer;

        private Size currentSize = Size.Zero;

        /// <summary>
        /// The pixel length of one trace step, 1/160 of the smaller side of the area.
        /// </summary>
        private double stepLength;

        /// <summary>
        /// A larger spacing gives a smaller seed step and so more seeds: with spacing 1 and
        /// increase 1 the step is 1/30, about 30 seeds per axis.
        /// </summary>
        private double spacing;

        /// <summary>
        /// Static, so every instance shares it; it scales the seed step.
        /// </summary>
        static double increase = 1;

        private Tuple<double, double> lastLoc = new Tuple<double, double>(0,0);
        /// <summary>
        /// Grid resolutions for normalized coordinates, recomputed on each Draw. For an 800×600
        /// area the start grid is 100 and the step grid 200.
        /// </summary>
        private int startAvoidance = 128;
        private int stepAvoidance = 256;

        protected SquidShared.FormatedDataValues values;

        private bool withGradient;
        private double lastZoom;

        public SquidStreamLinesOverlay(SquidShared.FormatedDataValues inValues, bool inWithGradient, double inSpacing)
        {
            values = inValues;
            spacing = inSpacing;
            withGradient = inWithGradient;
        }

        public bool Draw(ICanvas canvas, Rect area, WorldEngine engine, double currentZoom, bool isDetailed, bool isVector, double factor)
        {
            bool result = false;
            startAvoidance = (int)Math.Min(128,Math.Max(area.Width,area.Height)/8);
            stepAvoidance = startAvoidance * 2;
            if (currentZoom < 1)
            {

				return false;
            }
            if (area.Size != currentSize) {
                currentSize = area.Size;
				buffer = NGraphicsHelper.OverlayCanvas(currentSize);
				lastZoom = -1; // the new buffer is drawn
            }

			bool viewUnchanged = true;
			if (currentZoom != lastZoom)
			{
				lastZoom = currentZoom;
				viewUnchanged = false;
			}
			Tuple<double, double> loc = engine.GetLocation();
			if (loc.Item1 != lastLoc.Item1 || loc.Item2 != lastLoc.Item2)
			{
				lastLoc = loc;
				viewUnchanged = false;
			}
            // draw in buffer
            if (!viewUnchanged)
            {
                // Both grids are rebuilt on each redraw, so collisions are only checked among
                // lines of the same render.
                buffer.CleanCanvas();
				List<PathOp> ops = new List<PathOp>();
				// compute number of segments that should be drawn

                double xStep = increase * 1.0 / (24 + 6 * spacing);
                double yStep = increase * 1.0 / (24 + 6 * spacing);
				// compute length of each step
                stepLength = Math.Min(area.Width, area.Height)/160;

                Dictionary<Tuple<int, int>, bool> takenSteps = new Dictionary<Tuple<int, int>, bool>();
                Dictionary<Tuple<int, int>, bool> takenStarts = new Dictionary<Tuple<int, int>, bool>();


                double minX = 1;
                double minY = 1;
                double maxX = 0;
                double maxY = 0;


                for (double x = 0; x < 1; x += xStep)
                {
                    for (double y = 0; y < 1; y += yStep)
                    {
						ops.Add(new MoveTo(new Point(x * area.Width, y * area.Height)));
                        // A seed is skipped when any earlier line has passed through its coarse
                        // cell.
                        Tuple<int, int> start = new Tuple<int, int>((int)Math.Round(x * startAvoidance), (int)Math.Round(y * startAvoidance));
                        if (!takenStarts.ContainsKey(start) && DrawStream(ops, x, y, 500, engine, takenSteps,takenStarts, area))
                        {

                            // Tracks the bounding box of the seeds that produced a line.
                            if (x < minX)
                            {
                                minX = x;
                            }
                            if (y < minY)
                            {
                                minY = y;
                            }
                            if (x > maxX)
                            {
                                maxX = x;
                            }
                            if (y > maxY)
                            {
                                maxY = y;
                            }
                        }
                    }
                }

                // The new scale is the larger extent of that box, at least 0.5; with no line drawn
                // the extents are negative, so it becomes 0.5. Seeds spanning 0.2–0.6 in x give
                // 0.4, so the scale is raised to 0.5, which halves the step compared with increase
                // 1.
                var newIncrease = Math.Max(Math.Max(maxX - minX, maxY - minY), 0.5);
                if (Math.Abs(increase - newIncrease) > 0.1)
                {
                    increase = newIncrease;
                    result = true;
                    // Forces a redraw at the new density on the next call; Draw returns true only
                    // in this case.
                    lastZoom = -1;
                }

                Pen streamPen = withGradient || !isDetailed || isVector ? Pens.White : Pens.Black;

            buffer.DrawPath(ops, streamPen.WithWidth(factor));
            }
            // draw buffer
            canvas.DrawImage(buffer.GetImage(), area,1);

            return result;
        }

        // remaining : number of remaining iterations
        // path : list of path points
        public bool DrawStream(List<PathOp> path, double x, double y, int remaining, WorldEngine engine, Dictionary<Tuple<int, int>, bool> takenSteps, Dictionary<Tuple<int, int>, bool> takenStarts, Rect area)
        {
            // x and y are fractions of the area, converted in place to coordinates; the return
            // value tells whether the point maps onto the world.
            double lat = x;
            double lng = y;
            bool addedLine = false;
            var inBounds = engine.ControlToCoord(ref lat, ref lng);
			if (inBounds)
			{
                // Wraps the longitude into the range at or below 180.
                while (lng > 180) { lng -= 360;}
				var direction = OverlayHelper.GetRoundedDirection(lat,lng,values);
				if (direction != null)
				{
					// compute norm of the direction
					double norm = Math.Sqrt(direction[0] * direction[0] + direction[1] * direction[1]);

					// if a significant enough direction is available
					if (norm > 0.005)
					{
                        // The return value reports only whether this first step drew; the
                        // recursive calls' results are ignored.
                        addedLine = true;
						// normalize direction
						double dirX = direction[0] / norm;
						// After normalizing, the step length is the same for any field strength
						// above the threshold.
						double dirY = direction[1] / norm;

						// compute next point
						double nextX = (x * area.Width + stepLength * dirX)/area.Width;
						// The y component is subtracted because screen y grows downward.
						double nextY = (y * area.Height - stepLength * dirY) / area.Height;

                            Tuple<int, int> last = new Tuple<int, int>((int)Math.Round(x * stepAvoidance), (int)Math.Round(y * stepAvoidance));

                            // Samples ten points from 10% of the way to the next point up to the
                            // next point itself. Each sample blocks its coarse cell for later
                            // seeds and, on entering a new fine cell, claims it. If that cell was
                            // already claimed, the line is cut at the sample and recursion stops.
                            for (double s = 9; s >= 0; s--)
                            {
                                double ix = (x * s + nextX * (10 - s)) / 10.0;
                                double iy = (y * s + nextY * (10 - s)) / 10.0;
                                Tuple<int, int> current = new Tuple<int, int>((int)Math.Round(ix * stepAvoidance), (int)Math.Round(iy * stepAvoidance));

                                Tuple<int, int> start = new Tuple<int, int>((int)Math.Round(ix * startAvoidance), (int)Math.Round(iy * startAvoidance));
                                if (!takenStarts.ContainsKey(start))
                                {
                                    takenStarts.Add(start, true);
                                }
                                if (current.Item1 != last.Item1 || current.Item2 != last.Item2)
                                {
                                    last = current;
                                    if (!takenSteps.ContainsKey(current))
                                    {
                                        takenSteps.Add(current, true);
                                    }
                                    else
                                    {
                                        nextX = ix;
                                        nextY = iy;
                                        remaining = 0;
                                        break;
                                    }
                                }
                            }
						
						// Adds the step to the path as a line to the next point, which is the cut
						// point if a collision was found.
						path.Add(new LineTo(new Point(nextX*area.Width, nextY*area.Height)));

						// draw arrow each 20 points
						if (remaining % 20 == 10)
						{
                            // Arrows appear where remaining % 20 == 10: starting from 500 they
                            // fall at 490, 470 and so on, and never on a cut step. Both wing ends
                            // lie 7 px further along the step direction and 2.1 px to either side,
                            // and meet at the step's end point.
                            int arrowLength = 7;
                            double arrowWidth = 0.3;
						
							double offsetx = (arrowLength / area.Width) * dirY * arrowWidth;
							double offsety = (arrowLength / area.Height) * dirX * arrowWidth;
							double offsetAbsx = (arrowLength / area.Width) * dirX;
							double offsetAbsy = (-arrowLength / area.Height) * dirY;
							path.Add(new MoveTo(new Point((nextX + offsetAbsx - offsetx)*area.Width, (nextY + offsetAbsy - offsety) * area.Height)));
							path.Add(new LineTo(new Point((nextX) * area.Width, (nextY ) * area.Height)));
							path.Add(new LineTo(new Point((nextX + offsetAbsx + offsetx)*area.Width, (nextY + offsetAbsy + offsety) * area.Height)));

                            // Moves back to the end point so that the next step continues from
                            // there.
                            path.Add(new MoveTo(new Point((nextX) * area.Width, (nextY) * area.Height)));

                        }

						// if should pursue computing the line
						if (remaining > 0)
						{
							// Each level of recursion adds one step, so a line takes at most about
							// 500 steps and the recursion is just as deep.
							DrawStream(path, nextX, nextY, remaining-1, engine, takenSteps,takenStarts, area);
						}
					}
				}
			}
            return addedLine;

        }

        public int GetOrder()
        {
            // All three overlays return 300 here.
            return 300;
        }
    }
}
