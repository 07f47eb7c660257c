/*
 * Converts between latitude/longitude, Web Mercator tile grid positions and points on a unit
 * sphere. Tiles follow the usual scheme of 2^z columns and rows, x counted east from longitude
 * −180 and y south from the top. The world-to-tile functions clamp latitude to ±85 and, except
 * WorldToTexture with isNorm off, wrap longitude into −180..180 before converting.
 */
using System;
using OpenTK;

namespace GLWorldView
{
    public static class WorldProjection
    {
        public static bool TileContains(TileDescription description, float inLat, float inLng)
        {
            var asWorld = TileToWorld(description);

            // Edges count as inside, so a point on a shared border belongs to both tiles.
            if (asWorld.Item3 > inLat) return false;
            if (asWorld.Item1 < inLat) return false;

            if (asWorld.Item2 > inLng) return false;
            if (asWorld.Item4 < inLng) return false;
            return true;
        }

        public static float TileAngle(int x, int y, int z)
        {
            var asWorld = TileToWorld(x,y,z);

            // Smaller of the latitude and longitude spans in degrees; for z=1, x=0, y=0 the spans
            // are about 85.05 and 180, giving about 85.05.
            return Math.Min(Math.Abs(asWorld.Item3 - asWorld.Item1), Math.Abs(asWorld.Item4 - asWorld.Item2));
        }
        
        public static Tuple<float,float,float,float> TileToWorld(TileDescription inTileDesc)
        {
            return TileToWorld(inTileDesc.x, inTileDesc.y, inTileDesc.z);
        }

        /// <summary>
        /// Returns (north latitude, west longitude, south latitude, east longitude): row y gives
        /// the top edge, y+1 the bottom. Example z=1, x=0, y=0: about (85.05, −180, 0, 0).
        /// </summary>
        public static Tuple<float, float, float, float> TileToWorld(int x,int y, int z)
        {
            double lat = Math.PI - 2 * Math.PI * y / Math.Pow(2, z);
            double lon = x / Math.Pow(2, z) * 360.0 - 180.0;

            double lat0 = 180 / Math.PI * Math.Atan(Math.Sinh(lat));

            lat = Math.PI - 2 * Math.PI * (y + 1) / Math.Pow(2, z);
            double lon1 = (x + 1) / Math.Pow(2, z) * 360.0 - 180.0;
            double lat1 = 180 / Math.PI * Math.Atan(Math.Sinh(lat));

            return new Tuple<float, float, float, float>((float)lat0, (float)lon, (float)lat1, (float)lon1);
        }


        /// <summary>
        /// Deltas are fractions of a tile from its top-left corner and the result is (lat, lon);
        /// z=0 with 0.5, 0.5 gives (0, 0).
        /// </summary>
        public static Tuple<float, float> TextureToWorld(TileDescription inTileDesc,double deltaX, double deltaY)
        {
            double tileX = inTileDesc.x + deltaX;
            var lat = Math.PI - 2 * Math.PI * (inTileDesc.y + deltaY) / Math.Pow(2, inTileDesc.z);
            double lon = tileX / Math.Pow(2, inTileDesc.z) * 360.0 - 180.0;
            lat = 180/Math.PI * Math.Atan(Math.Sinh(lat));
            return new Tuple<float, float>((float)lat, (float)lon);
        }

        public static Tuple<float, float> WorldToTileTex(Tuple<float, float> inLatLng, int z)
        {
            // The tuple is (lat, lng), so its items are swapped into the (lon, lat) order of the
            // other overload.
            return WorldToTileTex(inLatLng.Item2, inLatLng.Item1, z);
        }

        public static Tuple<float, float> WorldToTileTex(float lon, float lat, int z)
        {

            if (lat > 85) return WorldToTileTex(lon, 85, z);
            if (lat < -85) return WorldToTileTex(lon, -85, z);

            // Longitude exactly 180 is nudged to 179.9999 so it lands in the last column rather
            // than column 2^z.
            if (lon == 180) return WorldToTileTex(179.9999f, lat, z);

            if (lon > 180) return WorldToTileTex(lon - 360, lat, z);
            if (lon < -180) return WorldToTileTex(lon + 360, lat, z);
            float xtile = (float)((lon + 180.0) / 360.0 * (1 << z));
            float ytile = (float)((1.0 - Math.Log(Math.Tan(lat * Math.PI / 180.0) + 1 / Math.Cos(lat * Math.PI / 180.0)) / Math.PI) / 2.0 * (1 << z));

            return new Tuple<float, float>(xtile, ytile);

        }
        

        public static Tuple<int, int> WorldToTile(Tuple<float, float> inLatLng, int z)
        {
            return WorldToTile(inLatLng.Item2, inLatLng.Item1, z);
        }

        public static Tuple<int, int> WorldToTile(float lon, float lat, int z)
        {

            if (lat > 85) return WorldToTile(lon, 85, z);
            if (lat < -85) return WorldToTile(lon, -85, z);

            if (lon == 180) return WorldToTile(179.9999f, lat, z);

            if (lon > 180) return WorldToTile(lon - 360, lat, z);
            if (lon < -180) return WorldToTile(lon + 360, lat, z);
            // Truncation picks the containing tile: z=1, lon 90, lat 45 gives x 1.5 → 1 and y
            // about 0.72 → 0.
            int xtile = (int)((lon + 180.0) / 360.0 * (1 << z));
            int ytile = (int)((1.0 - Math.Log(Math.Tan(lat * Math.PI / 180.0) + 1 / Math.Cos(lat * Math.PI / 180.0)) / Math.PI) / 2.0 * (1 << z));

            return new Tuple<int, int>(xtile, ytile);

        }



        public static Tuple<float, float> WorldToTexture(float lon, float lat, int tileX, int tileY, int z, bool isNorm = true)
        {

            if (lat > 85) return WorldToTexture(lon, 85, tileX, tileY, z, isNorm);
            if (lat < -85) return WorldToTexture(lon, -85, tileX, tileY, z, isNorm);

            if (lon == 180) return WorldToTexture(179.9999f, lat, tileX, tileY, z, isNorm);

            // With isNorm off, longitude is not wrapped and the result is not clamped, so it can
            // fall outside 0..1.
            if (isNorm)
            {
                if (lon > 180) return WorldToTexture(lon - 360, lat, tileX, tileY, z, true);
                if (lon < -180) return WorldToTexture(lon + 360, lat, tileX, tileY, z, true);
            }

            float xtile = (float)((lon + 180.0) / 360.0 * (1 << z));
            float ytile = (float)((1.0 - Math.Log(Math.Tan(lat * Math.PI / 180.0) + 1 / Math.Cos(lat * Math.PI / 180.0)) / Math.PI) / 2.0 * (1 << z));
            // Subtracting the tile's x and y leaves the position within that tile, 0..1 when the
            // point lies inside it.
            xtile -= tileX;
            ytile -= tileY;
            if (isNorm)
            {
                if (xtile < 0) xtile = 0;
                if (ytile < 0) ytile = 0;
                if (xtile > 1) xtile = 1;
                if (ytile > 1) ytile = 1;
            }

            return new Tuple<float, float>(xtile, ytile);

        }

        public static Tuple<float, float, float> Project(Tuple<float, float> inCoords)
        {
            return Project(inCoords.Item1, inCoords.Item2);
        }


        public static Vector3 ProjectV(float inLat, float inLng)
        {
            var projected = Project(inLat, inLng);

            return new Vector3(projected.Item1, projected.Item2, projected.Item3);
        }

        /// <summary>
        /// Inverse of Project on the unit sphere: y gives latitude, x/cos(lat) the sine of
        /// longitude, throwing outside ±1. z &lt; 0 means longitude between −90 and 90; otherwise
        /// 180 minus the arcsine is returned, so −135 comes back as 225.
        /// </summary>
        public static Tuple<float, float> Unproject(float x, float y, float z)
        {
            var pitch = Math.Asin(y);
            var temproll = x / Math.Cos(pitch);          
            if (temproll > 1 || temproll < -1) throw new Exception("Not on a sphere!");
            var roll = Math.Asin(temproll);

            if (z < 0)
            {
                return new Tuple<float, float>(ToDegrees((float)pitch), ToDegrees((float)roll));
            }
            return new Tuple<float, float>(ToDegrees((float)pitch), 180 - ToDegrees((float)roll));
        }

        /// <summary>
        /// Latitude 0, longitude 0 maps to (0,0,−1), longitude 90 to (1,0,0) and the north pole to
        /// (0,1,0).
        /// </summary>
        public static Tuple<float, float, float> Project(float inLat, float inLng)
        {
            double th = ToRadiansD(inLat);
            double roll = ToRadiansD(inLng);

            var x = (float)(Math.Sin(roll) * Math.Cos(th));
            var y = (float)Math.Sin(th);
            var z = -(float)(Math.Cos(roll) * Math.Cos(th));

            return new Tuple<float, float, float>(x, y, z);
        }

        /// <summary>
        /// Same mapping as Project, kept in double precision throughout.
        /// </summary>
        public static Tuple<double, double, double> ProjectD(double inLat, double inLng)
        {
            double th = ToRadiansD(inLat);
            double roll = ToRadiansD(inLng);

            var x = Math.Sin(roll) * Math.Cos(th);
            var y = Math.Sin(th);
            var z = -(Math.Cos(roll) * Math.Cos(th));

            return new Tuple<double, double, double>(x, y, z);
        }

        public static float ToRadians(float inDegree)
        {
            return (float)(inDegree * Math.PI / 180.0);
        }

        public static double ToRadiansD(float inDegree)
        {
            return inDegree * Math.PI / 180.0;
        }

        public static double ToRadiansD(double inDegree)
        {
            return (inDegree * Math.PI / 180.0);
        }

        public static float ToDegrees(float inRads)
        {
            return (float)(inRads * 180.0 / Math.PI);
        }

        public static double ToDegreesD(double inRads)
        {
            return inRads * 180.0 / Math.PI;
        }
    }
}
