/*
 * Overlay base that covers a latitude/longitude box: the constructor normalizes the longitudes so
 * the box never runs backwards, CoversArea tests a tile's world bounds against that box (and
 * against the box shifted by 360 degrees), and subclasses supply the drawing through Draw.
 */
using System;
using GLWorldView;
using NGraphics;

namespace GaldeMex
{
    public class BoxedTileOverlay : IWorldOverlay, ITileOverlay
    {
        /// <summary>
        /// Box edges in degrees; a minLng above 180 is shifted down once by 360, and maxLng always
        /// ends up within [minLng, minLng + 360].
        /// </summary>
        protected double minLat;
        protected double minLng;
        protected double maxLat;
        protected double maxLng;

        public virtual bool IsAnimated
        {
            get { return false; }
        }

        protected BoxedTileOverlay()
        {
        }

        public BoxedTileOverlay(double inMinLat, double inMinLng,double inMaxLat, double inMaxLng)
        {
            minLat = inMinLat;
            minLng = inMinLng;
            maxLat = inMaxLat;
            maxLng = inMaxLng;

            if (minLng > 180)
            {
                minLng -= 360;
            }

            // Example: minLng 170 and maxLng -170, a box across the antimeridian, become 170..190.
            while (maxLng < minLng)
            {
                maxLng += 360;
            }
            while (maxLng > minLng + 360)
            {
                maxLng -= 360;
            }
        }


        public virtual int GetOrder()
        {
            return 50;
        }

        public virtual bool CoversArea(TileDescription description)
        {
            // Item1 and Item3 act as the tile's upper and lower latitude and Item2 and Item4 as
            // its west and east longitude; the box misses when it lies wholly above or below the
            // tile.
            Tuple<float, float, float, float> loc = WorldProjection.TileToWorld(description);
            if (maxLat < loc.Item3)
            {
                return false;
            }
            if (minLat > loc.Item1)
            {
                return false;
            }

            if (maxLng >= loc.Item2 && minLng <= loc.Item4)
            {
                return true;
            }

            // A box pushed past 180 by the constructor, such as 170..190, is retried as -190..-170
            // so tiles just east of the antimeridian still match.
            if (maxLng > 180)
            {
                var nMaxLng = maxLng - 360;
                var nMinLng = minLng - 360;
                if (nMaxLng >= loc.Item2 && nMinLng <= loc.Item4)
                {
                    return true;
                }
            }
            return false;
        }

        public virtual void Draw(NGraphics.ICanvas canvas, Rect area, TileDescription description)
        {
            throw new Exception("Should Implement Draw");
        }
    }
}
