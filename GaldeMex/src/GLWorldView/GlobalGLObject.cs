/*
 * Builds vertex buffers for objects drawn on a globe view: straight lat/lng arcs, great-circle
 * segments, geodesic circles and pins. GlobalGLObject holds a colour, a lat/lng anchor and a
 * rotation matrix that Process derives from that anchor. Its two AddVertex helpers pack each
 * vertex as nine floats into a GlobalObjectGeometry. Each subclass overrides GetShape to fill a
 * buffer sized exactly for its largest vertex count and records the floats actually written in
 * actualSize. The arc, geodesic and circle build their buffer once and then return it, while pins
 * share a static cache that is rebuilt when the zoom moves.
 */
using OpenTK;
using System.Collections.Generic;
using System;
using OpenTK.Graphics.ES20;

namespace GLWorldView
{
    /// <summary>
    /// Buffer filled through AddVertex with nine floats per vertex; actualSize counts the floats
    /// written, which can be less than data.Length, since a dashed geodesic fills only half of its
    /// array.
    /// </summary>
    public class GlobalObjectGeometry
    {
        public float[] data;
        public int actualSize;
        public BeginMode mode;

        public GlobalObjectGeometry(BeginMode inMode)
        {
            mode = inMode;
        }
    }
    public class GlobalGLObject
    {
        /// <summary>
        /// Factor of 1.01 applied by the two-coordinate AddVertex and by the arc and geodesic code
        /// to every projected point.
        /// </summary>
        public const float overGround = 1.01f;
        public float r;
        public float g;
        public float b;
        public double lat;
        public double lng;
        
        /// <summary>
        /// Assigned only by Process; every constructor shown calls Process before returning.
        /// </summary>
        private Matrix4 rot;

        public GlobalGLObject()
        {
        }

        public Matrix4 GetRotationMatrix()
        {
            return rot;
        }

        /// <summary>
        /// The base class has no geometry and ignores the zoom; subclasses return their own buffer.
        /// </summary>
        public virtual GlobalObjectGeometry GetShape(double inZoom)
        {
            return null;
        }

        public virtual int GetLineWidth(double inZoom)
        {
            return 1;
        }

        /// <summary>
        /// The product is a rotation about X by lat times a rotation about Y by the negated lng,
        /// both passed through WorldProjection.ToRadians; with OpenTK's row-vector convention, a
        /// vertex multiplied by this matrix gets the X rotation first.
        /// </summary>
        protected void Process()
        {
            rot = Matrix4.Mult(Matrix4.CreateRotationX(WorldProjection.ToRadians((float)lat)),
                                    Matrix4.CreateRotationY(-WorldProjection.ToRadians((float)lng)));
        }

        /// <summary>
        /// Writes vertex idx at offset idx*9: x and y scaled by overGround, z fixed at -overGround,
        /// w = 1, then the same three values again and two zeros; data must hold at least (idx+1)*9
        /// floats or the write throws IndexOutOfRangeException.
        /// </summary>
        protected void AddVertex(GlobalObjectGeometry shape, int idx, double x, double y)
        {
            shape.data[idx * 9] = (float)x * overGround;
            shape.data[idx * 9 + 1] = (float)y * overGround;
            shape.data[idx * 9 + 2] = -overGround;
            shape.data[idx * 9 + 3] = 1;
            shape.data[idx * 9 + 4] = (float)x * overGround;
            shape.data[idx * 9 + 5] = (float)y * overGround;
            shape.data[idx * 9 + 6] = -overGround;
            shape.data[idx * 9 + 7] = 0;
            shape.data[idx * 9 + 8] = 0;
        }

        /// <summary>
        /// Same nine-float layout without scaling; only slot 6 changes with is3D, holding
        /// z*factor3D while slot 2 keeps the raw z, e.g. z = -1.01 with the default factor gives
        /// -0.0303.
        /// </summary>
        protected void AddVertex(GlobalObjectGeometry shape, int idx, double x, double y, double z, bool is3D = false, float factor3D = 0.03f)
        {
            shape.data[idx * 9] = (float)x;
            shape.data[idx * 9 + 1] = (float)y;
            shape.data[idx * 9 + 2] = (float)z;
            shape.data[idx * 9 + 3] = 1;
            shape.data[idx * 9 + 4] = (float)x;
            shape.data[idx * 9 + 5] = (float)y;

            if (is3D)
            {
                shape.data[idx * 9 + 6] = (float)z * factor3D;
            }
            else
            {
                shape.data[idx * 9 + 6] = (float)z;
            }

            shape.data[idx * 9 + 7] = 0;
            shape.data[idx * 9 + 8] = 0;
        }
    }

    /// <summary>
    /// Line between two points, split by plain lat/lng averaging rather than along a great circle,
    /// and built once on the first GetShape call.
    /// </summary>
    public class GWArc : GlobalGLObject
    {
        public double lat2;
        public double lng2;
        /// <summary>
        /// Write cursor into internalShape; reset to 0 before a build and left at the vertex count
        /// afterwards.
        /// </summary>
        public int idx;
        protected GlobalObjectGeometry internalShape;

        public GWArc(double inLat, double inLng, double inLat2, double inLng2, NGraphics.Color inColor)
        {
            // Process runs while lat and lng are still zero, so rot comes from zero angles; the
            // endpoints are assigned only afterwards and reach the vertices through
            // WorldProjection.ProjectD.
            lat = 0;
            lng = 0;

            Process();

            lat = inLat;
            lng = inLng;
            lat2 = inLat2;
            lng2 = inLng2;
            r = (float)inColor.Red;
            g = (float)inColor.Green;
            b = (float)inColor.Blue;
        }

        /// <summary>
        /// Halves the lat/lng span by averaging until steps drops to 1, and each leaf emits one
        /// two-vertex segment; a power of two yields exactly steps segments (32 gives 64 vertices),
        /// while integer halving loses leaves for other counts, e.g. steps 3 gives 2 segments.
        /// </summary>
        public void DrawArc(double inLat1,
            double inLng1,      
            double inLat2,
            double inLng2,
            int steps)
        {
            if (steps > 1)
            {
                double lat = (inLat1 + inLat2) / 2;
                double lng = (inLng1 + inLng2) / 2;
                DrawArc(inLat1, inLng1, lat, lng, steps / 2);
                DrawArc(lat, lng, inLat2, inLng2, steps / 2);
            }
            else
            {
                Tuple<double, double, double> point = WorldProjection.ProjectD((float)inLat1, (float)inLng1);
                AddVertex(internalShape, idx++, point.Item1 * overGround, point.Item2 * overGround, point.Item3 * overGround, false);
                point = WorldProjection.ProjectD((float)inLat2, (float)inLng2);
                AddVertex(internalShape, idx++, point.Item1 * overGround, point.Item2 * overGround, point.Item3 * overGround, false);
            }
        }

        public override GlobalObjectGeometry GetShape(double inZoom)
        {
            if (internalShape == null)
            {
                idx = 0;
                internalShape = new GlobalObjectGeometry(BeginMode.Lines);
                // 576 floats = 32 segments × 2 vertices × 9, exactly what DrawArc(…, 32) writes.
                internalShape.data = new float[32 * 3 * 6];
                DrawArc(lat, lng, lat2, lng2, 32);
                internalShape.actualSize = idx * 9;
            }

            return internalShape;
        }
    }

    /// <summary>
    /// Great-circle segment between two points, optionally dashed, split into 16 pieces and built
    /// once on the first GetShape call.
    /// </summary>
    public class GWGeodesic : GlobalGLObject
    {
        public double lat2;
        public double lng2;
        public int idx;
        protected bool isDashed;
        protected GlobalObjectGeometry internalShape;

        /// <summary>
        /// Splits at the great-circle midpoint; progress is the index of the first leaf in this
        /// span, so the left half keeps it and the right half starts at progress + steps/2. From
        /// steps 16 and progress 0 the leaves get indices 0 to 15, and dashed mode draws only the
        /// odd ones, 8 of 16.
        /// </summary>
        public void DrawGeo(double inLat1,
                                double inLng1,
                                double inLat2,
                                double inLng2,
                                int steps, 
                                int progress)
        {
            if (steps > 1)
            {
                //midpoint between points
                double brng = WorldProjection.ToRadiansD(inLng2 - inLng1);
                // brng holds the longitude difference in radians; together with the two latitudes
                // it feeds the spherical midpoint formula below.
                double lat1R = WorldProjection.ToRadiansD(inLat1);
                double lat2R = WorldProjection.ToRadiansD(inLat2);
                double lon1R = WorldProjection.ToRadiansD(inLng1);

                double x = Math.Cos(lat2R) * Math.Cos(brng);
                double y = Math.Cos(lat2R) * Math.Sin(brng);
                // Latitude = atan2(sinφ1 + sinφ2, √((cosφ1 + x)² + y²)) and longitude = λ1 +
                // atan2(y, cosφ1 + x); for (0,0) and (0,90), x = 0 and y = 1, giving (0, 45).
                double lat3R = Math.Atan2(Math.Sin(lat1R) + Math.Sin(lat2R), Math.Sqrt((Math.Cos(lat1R) + x) * (Math.Cos(lat1R) + x) + y * y));
                double lon3R = lon1R + Math.Atan2(y, Math.Cos(lat1R) + x);

                double lat3 = WorldProjection.ToDegreesD(lat3R);
                double lon3 = WorldProjection.ToDegreesD(lon3R);
                DrawGeo(inLat1, inLng1, lat3, lon3, steps / 2, progress);
                DrawGeo(lat3, lon3, inLat2, inLng2, steps / 2, progress + steps / 2);
            }
            else
            {
                // A solid line draws every leaf; a dashed one skips even progress values, so gaps
                // alternate with drawn segments.
                if ((!isDashed) || (progress % 2 > 0))
                {
                    Tuple<double, double, double> point = WorldProjection.ProjectD((float)inLat1, (float)inLng1);
                    AddVertex(internalShape, idx++, point.Item1 * overGround, point.Item2 * overGround, point.Item3 * overGround, false);
                    point = WorldProjection.ProjectD((float)inLat2, (float)inLng2);
                    AddVertex(internalShape, idx++, point.Item1 * overGround, point.Item2 * overGround, point.Item3 * overGround, false);
                }
            }
        }

        /// <summary>
        /// As in GWArc, rot is computed from zero angles before the real endpoints are stored.
        /// </summary>
        public GWGeodesic(double inLat, double inLng, double inLat2, double inLng2, NGraphics.Color inColor, bool inIsDashed)
        {
            lat = 0;
            lng = 0;

            Process();

            lat = inLat;
            lng = inLng;
            lat2 = inLat2;
            lng2 = inLng2;
            r = (float)inColor.Red;
            g = (float)inColor.Green;
            b = (float)inColor.Blue;
            isDashed = inIsDashed;
        }

        public override GlobalObjectGeometry GetShape(double inZoom)
        {
            if (internalShape == null)
            {
                idx = 0;
                internalShape = new GlobalObjectGeometry(BeginMode.Lines);
                // 288 floats = 16 segments × 2 vertices × 9; dashed builds use only the first
                // half.
                internalShape.data = new float[16 * 3 * 6];
                DrawGeo(lat, lng, lat2, lng2, 16, 0);
                internalShape.actualSize = idx * 9;
            }

            return internalShape;
        }
    }

    /// <summary>
    /// Circle at a fixed angular radius around (lat, lng), traced in local coordinates around a
    /// fixed axis, with rot computed from the centre.
    /// </summary>
    public class GWGeodesicCircle : GWGeodesic
    {
        protected double radiusDeg;
        /// <summary>
        /// Central angle from the spherical law of cosines, in degrees, multiplied by 110574.2727;
        /// equal points give acos(1) = 0.
        /// </summary>
        public static double Distance(double lat1, double lon1, double lat2, double lon2)
        {
            double theta = lon1 - lon2;
            double dist = rad2deg(Math.Acos(Math.Sin(deg2rad(lat1)) * Math.Sin(deg2rad(lat2)) + Math.Cos(deg2rad(lat1)) * Math.Cos(deg2rad(lat2)) * Math.Cos(deg2rad(theta))))*110574.2727;
            return (dist);
        }

        static double deg2rad(double deg)
        {
            return (deg * Math.PI / 180.0);
        }

        static double rad2deg(double rad)
        {
            return (rad / Math.PI * 180.0);
        }

        /// <summary>
        /// The base constructor runs Process with zero angles; lat and lng are then reset to the
        /// centre and Process runs again, so rot ends up built from the centre.
        /// </summary>
        public GWGeodesicCircle(double inLat, double inLng, double inLat2, double inLng2, NGraphics.Color inColor, bool inIsDashed) : base(inLat, inLng, inLat2, inLng2, inColor, inIsDashed)
        {
            lat = inLat;
            lng = inLng;

            // Dividing by the same constant used in Distance leaves the central angle in degrees,
            // e.g. centre (0,0) and edge (0,10) give 10.
            radiusDeg = Distance(inLat, inLng, inLat2, inLng2)/110574.2727;

            Process();
        }

        public override GlobalObjectGeometry GetShape(double inZoom)
        {
            if (internalShape == null)
            {
                idx = 0;
                internalShape = new GlobalObjectGeometry(BeginMode.Lines);
                // 2160 floats = 120 chords of 3 degrees × 2 vertices × 9.
                internalShape.data = new float[120 * 2 * 9];
                DrawCircle();
                internalShape.actualSize = idx * 9;
            }

            return internalShape;
        }

        /// <summary>
        /// Projects the point at lat 0, lng radiusDeg, and uses its first component as the radius
        /// and its third as the plane's z, so all 120 chords lie in one plane.
        /// </summary>
        private void DrawCircle()
        {
            Tuple<double, double, double> centerInitialPoint = WorldProjection.ProjectD(0, radiusDeg);
            double radiusOnSphere = centerInitialPoint.Item1;
            int step = 3;
            
            int stepCount = 0;
            for (int i = 0; i < 360; i += step)
            {
                stepCount++;
                // stepCount cycles 1, 2, 3, 4, 0; dashed mode draws only at 2, 3 and 4, so 3 of
                // every 5 chords (72 of 120).
                stepCount %= 5;
                if (stepCount>1 || !isDashed)
                {
                    double x = radiusOnSphere * Math.Sin(deg2rad(i));
                    double y = radiusOnSphere * Math.Cos(deg2rad(i));

                    int iPlusStep = i + step;
                    double xNext = radiusOnSphere * Math.Sin(deg2rad(iPlusStep));
                    double yNext = radiusOnSphere * Math.Cos(deg2rad(iPlusStep));

                    AddVertex(internalShape, idx++, x * overGround, y * overGround, centerInitialPoint.Item3 * overGround, false, 0.03f);
                    AddVertex(internalShape, idx++, xNext * overGround, yNext * overGround, centerInitialPoint.Item3 * overGround, false, 0.03f);
                }
            }
        }

        /// <summary>
        /// Circles draw at width 2, while the base class returns 1.
        /// </summary>
        public override int GetLineWidth(double inZoom)
        {
            return 2;
        }
    }

    /// <summary>
    /// Pin drawn as a flat twelve-wedge disc whose buffer is shared through a static cache keyed by
    /// size.
    /// </summary>
    public class GWPin : GlobalGLObject
    {
        /// <summary>
        /// Shared by every GWPin and keyed by mySize, so pins of equal size reuse one buffer.
        /// </summary>
        private static Dictionary<double, GlobalObjectGeometry> internalShape = new Dictionary<double, GlobalObjectGeometry>();
        private double mySize;
        private double alt;
        /// <summary>
        /// Zoom at which the cache was last rebuilt; static like the cache, and starts at 1.0.
        /// </summary>
        private static double currentZoom = 1.0;
        private bool is3D;

        public GWPin(double inLat, double inLng, NGraphics.Color inColor, double inSize = 1.0, double inAltitude = overGround, bool inIs3D = false)
        {
            lat = inLat;
            lng = inLng;
            r = (float)inColor.Red;
            g = (float)inColor.Green;
            b = (float)inColor.Blue;
            Process();

            // inSize 1 becomes 0.01.
            mySize = inSize * 0.01;
            alt = inAltitude;
            is3D = inIs3D;
        }

        /// <summary>
        /// Rebuilds when inZoom differs from currentZoom by more than a factor of 1.1 either way,
        /// or when no buffer exists for this size. With currentZoom 1, a zoom of 1.11 or 0.90
        /// rebuilds but 1.05 does not. A zoom jump clears the whole cache, so every size is then
        /// rebuilt on its next call.
        /// </summary>
        public override GlobalObjectGeometry GetShape(double inZoom)
        {
            int idx = 0;
            if (currentZoom>inZoom*1.1 || currentZoom<inZoom/1.1 || !internalShape.ContainsKey(mySize))
            {
                if (currentZoom > inZoom * 1.1 || currentZoom < inZoom / 1.1)
                {
                    internalShape.Clear();
                }
                currentZoom = inZoom;
                
                if (!internalShape.ContainsKey(mySize))
                {
                    internalShape.Add(mySize, new GlobalObjectGeometry(BeginMode.Triangles));
                    // 324 floats = 12 wedges × 3 vertices × 9.
                    internalShape[mySize].data = new float[3 * 6 * 18];
                    internalShape[mySize].actualSize = 3 * 6 * 18;
                }

                // The size never exceeds mySize: zoom 4 with mySize 0.01 gives 0.0025, while zoom
                // 0.5 keeps 0.01.
                float size = (float)Math.Min(mySize, mySize / inZoom);
                // Each 30-degree wedge is a triangle made of the centre (0,0,-alt) and two rim
                // points scaled by size*alt; the rim points pass is3D, so their slot 6 holds
                // -alt*0.03.
                for (double i = 0; i < 360; i += 30)
                {
                    double angle = (i * Math.PI) / 180;
                    double angle2 = ((i + 30) * Math.PI) / 180;
                    AddVertex(internalShape[mySize], idx++, 0, 0, -alt, false);
                    AddVertex(internalShape[mySize], idx++, size * Math.Sin(angle2) * alt, size * Math.Cos(angle2) * alt, -alt, true);
                    AddVertex(internalShape[mySize], idx++, size * Math.Sin(angle) * alt, size * Math.Cos(angle) * alt, -alt, true);
                }
            }

            return internalShape[mySize];
        }
    }
}
