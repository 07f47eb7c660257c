/*
 * Base overlay that draws one symbol at each sampled point of a gridded data field on map tiles;
 * subclasses supply DrawItem. The constructor sets the inherited bounds from the GRIB input's
 * corners and normalizes the longitudes. Draw thins the grid to about six samples across a tile
 * and finds the index range covering the tile. It then projects each defined point into tile
 * coordinates and hands it to DrawItem.
 */
using System;
using System.Linq;
using GLWorldView;
using NGraphics;
using SquidShared;
using Pen = NGraphics.Pen;

namespace GaldeMex
{
    public class SquidRegularGridOverlay : BoxedTileOverlay
    {
        protected FormatedDataValues values;

        public SquidRegularGridOverlay(FormatedDataValues inValues)
        {
            values = inValues;
            // The box is widened by one cell of resolution at the south and east edges.
            minLat = inValues.DorroZaGrib.GribInput.getLowerRightLatitude() - inValues.DorroZaGrib.GribInput.getLatResolution();
            minLng = inValues.DorroZaGrib.GribInput.getUpperLeftLongitude();
            maxLat = inValues.DorroZaGrib.GribInput.getUpperLeftLatitude();
            maxLng = inValues.DorroZaGrib.GribInput.getLowerRightLongitude() + inValues.DorroZaGrib.GribInput.getLongResolution();

            // Grids given in 0–360 are shifted west so minLng is at or below 180. The loops then
            // keep maxLng above minLng by at most 360; e.g. 200..220 becomes -160..-140.
            if (minLng > 180)
            {
                minLng -= 360;
                maxLng -= 360;
            }

            while (maxLng < minLng)
            {
                maxLng += 360;
            }

            while (maxLng > minLng + 360)
            {
                maxLng -= 360;
            }
        }

        public override int GetOrder()
        {
            return 200;
        }

        public override bool CoversArea(TileDescription description)
        {
            // Below zoom 3 nothing is drawn, whatever the bounds.
            if (description.z < 3)
            {
                return false;
            }

            return base.CoversArea(description);
        }

        public override void Draw(ICanvas canvas, Rect area, TileDescription description)
        {
            try
            {
                float deltaLat = values.DorroZaGrib.GribInput.getLatResolution();
                float deltaLng = values.DorroZaGrib.GribInput.getLongResolution();

                var coords = WorldProjection.TileToWorld(description);
                // xWidth is the column stride that puts about six samples across the tile width;
                // e.g. a 10° tile on a 0.25° grid gives round(6.67) = 7. yWidth converts that
                // stride to rows at the same spacing in degrees, truncated, with a minimum of 1.
                int xWidth = (int)Math.Round(Math.Abs(coords.Item2 - coords.Item4) / deltaLng / 6);
                if (xWidth < 1)
                {
                    xWidth = 1;
                }

                int yWidth = (int)(deltaLat * xWidth / deltaLng);
                if (yWidth < 1)
                {
                    yWidth = 1;
                }

                int[] xy1 = values.DorroZaGrib.Get2dPositionDataWithCoordinates(coords.Item1, coords.Item2);
                int[] xy2 = values.DorroZaGrib.Get2dPositionDataWithCoordinates(coords.Item3, coords.Item4);

                // When both corners of the first diagonal are off-grid, the other diagonal is
                // tried. Missing ends fall back to extreme indices, and the row indices of the two
                // results are swapped.
                if (xy1 == null && xy2 == null)
                {
                    xy1 = values.DorroZaGrib.Get2dPositionDataWithCoordinates(coords.Item3, coords.Item2);
                    xy2 = values.DorroZaGrib.Get2dPositionDataWithCoordinates(coords.Item1, coords.Item4);
                    if (xy2 == null)
                    {
                        xy2 = new[] { 0, 1000000 };
                    }

                    if (xy1 == null)
                    {
                        xy1 = new[] { 1000000, 0 };
                    }

                    int k = xy1[0];
                    xy1[0] = xy2[0];
                    xy2[0] = k;
                }

                // A missing corner defaults to the grid origin or to a large index that the clamp
                // below reduces to the last row or column.
                if (xy1 == null)
                {
                    xy1 = new[] { 0, 0 };
                }

                if (xy2 == null)
                {
                    xy2 = new[] { 1000000, 1000000 };
                }

                int x1 = xy1[1];
                int y1 = xy1[0];
                int x2 = xy2[1];
                int y2 = xy2[0];

                // Widens by one stride and aligns the start to a multiple of the stride, so
                // neighbouring tiles sample the same grid indices; e.g. x1 15 with stride 7
                // becomes 8, then 7.
                x1 = Math.Max(x1 - xWidth, 0);
                y1 = Math.Max(y1 - yWidth, 0);

                x1 = x1 - x1 % xWidth;
                y1 = y1 - y1 % yWidth;

                // Column ends are clamped by the X size and row ends by the Y size.
                x2 = Math.Min(x2 + xWidth, values.DorroZaGrib.GribInput.getDataMatrixXSize() - 1);
                y2 = Math.Min(y2 + yWidth, values.DorroZaGrib.GribInput.getDataMatrixYSize() - 1);


                for (int x = x1; x <= x2; x += xWidth)
                {
                    for (int y = y1; y <= y2; y += yWidth)
                    {
                        // Values is indexed [row, column], hence [y, x].
                        var t = values.Values[y, x];
                        if (t.IsDefined == false)
                        {
                            continue;
                        }

                        float longitude = (float)t.Longitude;
                        // Longitudes past 180 are mapped into -180..180 before projection.
                        if (longitude > 180)
                        {
                            longitude -= 360;
                        }

                        Tuple<float, float> b = WorldProjection.WorldToTexture(longitude,
                            (float)t.Latitude,
                            description.x, description.y, description.z, false);

                        // Texture coordinates are scaled by 255 to get the canvas position,
                        // independent of area.
                        DrawItem(t, b.Item1 * 255, b.Item2 * 255, canvas, description.IsDetailed);
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, including the base DrawItem throwing, is logged to the console, and
                // the tile keeps whatever was drawn before it.
                Console.WriteLine("Problem with regular grid " + e.Message);
            }
        }

        public virtual void DrawItem(FormatedDataItem value, double x, double y, ICanvas canvas, bool isDetailed)
        {
            // Subclasses must override this. Draw's catch turns a missing override into a log
            // line.
            throw new Exception("Should be subclassed");
        }

        /// <summary>
        /// Strokes one straight segment with no fill.
        /// </summary>
        public static void DrawLine(ICanvas canvas, double x1, double y1, double x2, double y2, Pen pen)
        {
            PathOp[] ops = new PathOp[] { new MoveTo(x1, y1), new LineTo(x2, y2) };
            canvas.DrawPath(ops, pen, null);
        }
    }
}
