/*
 * Draws a latitude/longitude grid on map tiles at zoom 3 and above, choosing the line spacing from
 * a fixed list to suit the tile's extent. Lines run from edge to edge of the drawing area at
 * positions projected into the tile's texture space. Overlay tiles use a light 2-wide pen and
 * other tiles a darker 1-wide pen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GLWorldView;
using NGraphics;
using SquidShared;
using Tuple = System.Tuple;

namespace GaldeMex
{
    public class RulerOverlay : IWorldOverlay, ITileOverlay
    {
        private Pen penLight;
        private Pen penDark;
        /// <summary>
        /// Allowed spacings in degrees, in ascending order, which the First/Last checks in Draw
        /// rely on.
        /// </summary>
        readonly double[] spacings = new double[] { 0.5, 1.0, 2.5, 5, 10, 30 };

        public RulerOverlay()
        {
            penLight = new Pen(new Color(1.0, 0.49), 2);
            penDark = new Pen(new Color(0.5, 0.7), 1);
        }

        public int GetOrder()
        {
            return 100;
        }

        public bool CoversArea(TileDescription description)
        {
            if (description.z >= 3)
            {
                return true;
            }

            return false;
        }

        public void Draw(ICanvas canvas, Rect area, TileDescription description)
        {
            Tuple<float, float, float, float> coords = WorldProjection.TileToWorld(description);
            // Item2 and Item4 are used as the tile's longitude bounds, so size is the tile's width
            // in degrees.
            float size = Math.Abs(coords.Item2 - coords.Item4);

            // The spacing becomes the largest listed value not above 1.3 times the width, bounded
            // to 0.5–30. For example, a 3° tile gives 3.9, which becomes 2.5.
            double degs = size * 1.3;

            if (degs > spacings.Last())
            {
                degs = spacings.Last();
            }
            else if (degs > spacings.First())
            {
                degs = spacings.Where(t => t <= degs).Max();
            }
            else
            {
                degs = spacings.First();
            }


            double startLng = Math.Min(coords.Item2, coords.Item4);
            bool negativeStart = startLng < 0;
            // Snaps the start to a multiple of the spacing. The cast truncates toward zero, so a
            // negative start steps back one more spacing; e.g. -3.7 with spacing 1 becomes -3,
            // then -4.
            startLng = (int)(startLng / degs) * degs;
            if (negativeStart)
            {
                startLng -= degs;
            }

            double endLng = Math.Max(coords.Item2, coords.Item4);

            double startLat = Math.Min(coords.Item1, coords.Item3);
            double endLat = Math.Max(coords.Item1, coords.Item3);
            startLat = (int)(startLat / degs) * degs;

            var ops = new List<PathOp>();

            for (double t = startLng; t <= endLng; t += degs)
            {
                // Meridians are drawn only when the whole longitude range lies within -180..180.
                if (startLng >= -180 && endLng <= 180)
                {
                    Tuple<float, float> b = WorldProjection.WorldToTexture((float)t, (float)startLat,
                        description.x, description.y, description.z, false);
                    ops.Add(new MoveTo(b.Item1 * area.Width, 0));
                    ops.Add(new LineTo(b.Item1 * area.Width, area.Height));
                }
            }

            for (double t = startLat; t <= endLat; t += degs)
            {
                Tuple<float, float> d = WorldProjection.WorldToTexture((float)startLng, (float)t,
                    description.x, description.y, description.z, false);
                ops.Add(new MoveTo(0, d.Item2 * area.Height));
                ops.Add(new LineTo(area.Width, d.Item2 * area.Height));
            }

            Pen pen = description.type == TileType.Overlay ? penLight : penDark;

            canvas.DrawPath(ops.ToArray(), pen, null);
        }
    }
}
