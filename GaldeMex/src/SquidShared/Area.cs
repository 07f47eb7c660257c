/*
 * Models a latitude/longitude box given by its north-west and south-east corners, and normalises
 * those corners when it is built. Callers can test whether a coordinate lies inside, including
 * boxes that cross the antimeridian, and can get the overlap of two boxes as a new Area or null.
 * The overlap code turns each box into corner Points, with x as longitude and y as latitude, and
 * checks which corners of one box lie inside the other. It then builds the result through
 * getAreaFromPoint, which runs the normalising constructor again.
 */
namespace SquidShared
{
    public class Area
    {
        public double nwLat { get; private set; }
        public double nwLon { get; private set; }
        public double seLat { get; private set; }
        public double seLon { get; private set; }
        public string areaName { get; private set; }
        public string areaRoutingName { get; private set; }

        public Area()
        {
        }

        /// <summary>
        /// Inverted latitudes widen to the poles: (10, 0, 20, 5) becomes nwLat 90, seLat -90. A
        /// west longitude above 180 shifts down by 360, so 190 becomes -170. An east longitude more
        /// than 360 past the west edge shifts down by 360.
        /// </summary>
        public Area(double nwLat, double nwLon, double seLat, double seLon)
        {
            this.nwLat=nwLat<seLat?90:nwLat;
            this.nwLon=nwLon>180?nwLon-360:nwLon;
            this.seLat=seLat>nwLat?-90:seLat;
            this.seLon=seLon>this.nwLon+360?seLon-360:seLon;

            this.nwLat=this.nwLat>90?90:this.nwLat;
            this.seLat=this.seLat<-90?-90:this.seLat;

            // This test uses the raw arguments. A box whose east edge is exactly 360 past its west
            // edge covers every longitude, so it is stored as -180 to 180.
            if(nwLon+360==seLon)
            {
                this.nwLon=-180;
                this.seLon=180;
            }
        }

        /// <summary>
        /// Copies only the four coordinates, so areaName and areaRoutingName stay null.
        /// </summary>
        public Area(Area area)
            : this(area.nwLat, area.nwLon, area.seLat, area.seLon)
        {
        }

        public Area(string areaName, double nwLat, double nwLon, double seLat, double seLon, string areaRoutingName=null)
            : this(nwLat, nwLon, seLat, seLon)
        {
            this.areaName=areaName;
            this.areaRoutingName=areaRoutingName;
        }

        public override string ToString()
        {
            return string.Format("{0} {1} {2} {3}", changeDoubleSeparator(nwLat), changeDoubleSeparator(nwLon),
                                                    changeDoubleSeparator(seLat), changeDoubleSeparator(seLon));
        }
        
        public Point[] getOtherPoints()
        {
            return new Point[]{new Point(seLon, nwLat), new Point(nwLon, seLat)};
        }

        /// <summary>
        /// en-GB formatting keeps '.' as the decimal separator whatever the current culture, so
        /// 51.5 is never written as 51,5.
        /// </summary>
        private string changeDoubleSeparator(double value)
        {
            return value.ToString(System.Globalization.CultureInfo.GetCultureInfo("en-GB"));
        }

        public Point getInfLeftPoint()
        {
            return new Point(nwLon, seLat);
        }

        public Point getSupRightPoint()
        {
            return new Point(seLon, nwLat);
        }

        /// <summary>
        /// Example: this (10, 0, 0, 10) and other (5, 5, -5, 15). No earlier test matches. At the
        /// sixth test, pt1 (5,5) lies in this and p2 (10,0) lies in other, so the result is nwLat
        /// 5, nwLon 5, seLat 0, seLon 10.
        /// </summary>
        public Area getIntersectionArea(Area other)
        {
            var p1 = new Point(nwLon, nwLat);
            var p2 = new Point(seLon, seLat);
            var p3 = getSupRightPoint();
            var p4 = getInfLeftPoint();

            var pt1 = new Point(other.nwLon, other.nwLat);
            var pt2 = new Point(other.seLon, other.seLat);
            var pt3 = other.getSupRightPoint();
            var pt4 = other.getInfLeftPoint();

            // If one box's south edge is above the other's north edge, they cannot overlap.
            if(p4.y>pt1.y)
                return null;

            if(pt4.y>p1.y)
                return null;

            // The first two tests cover one box lying wholly inside the other. The later ones
            // match the corner pairs of partial overlaps.
            if(IsPointInArea(pt4, p4, p3, true)&&IsPointInArea(pt3, p4, p3, true))
                return getAreaFromPoint(pt4, pt3, true);

            if(IsPointInArea(p4, pt4, pt3, true)&&IsPointInArea(p3, pt4, pt3, true))
                return getAreaFromPoint(p4, p3, true);

            if(IsPointInArea(pt3, p4, p3, true)&&IsPointInArea(p4, pt4, pt3, true))
                return getAreaFromPoint(p4, pt3, true);

            if(IsPointInArea(p3, pt4, pt3, true)&&IsPointInArea(pt4, p4, p3, true))
                return getAreaFromPoint(pt4, p3, true);

            if(IsPointInArea(p1, pt4, pt3, true)&&IsPointInArea(pt2, p4, p3, true))
                return getAreaFromPoint(pt2, p1, false);

            if(IsPointInArea(pt1, p4, p3, true)&&IsPointInArea(p2, pt4, pt3, true))
                return getAreaFromPoint(p2, pt1, false);

            if(IsPointInArea(pt2, p4, p3, true)&&IsPointInArea(pt3, p4, p3, true))
                return getAreaFromPoint(pt2, new Point(p4.x, pt3.y), false);

            if(IsPointInArea(pt4, p4, p3, true)&&IsPointInArea(pt1, p4, p3, true))
                return getAreaFromPoint(pt4, new Point(p2.x, pt3.y), true);

            if(IsPointInArea(pt4, p4, p3, true)&&IsPointInArea(pt2, p4, p3, true))
                return getAreaFromPoint(pt4, new Point(pt2.x, p3.y), true);

            if(IsPointInArea(pt1, p4, p3, true)&&IsPointInArea(pt3, p4, p3, true))
                return getAreaFromPoint(new Point(pt3.x, p4.y), pt1, false);

            if(IsPointInArea(p2, pt4, pt3, true)&&IsPointInArea(p3, pt4, pt3, true))
                return getAreaFromPoint(p2, new Point(pt4.x, p3.y), false);

            if(IsPointInArea(p4, pt4, pt3, true)&&IsPointInArea(p1, pt4, pt3, true))
                return getAreaFromPoint(p4, new Point(pt2.x, p3.y), true);

            if(IsPointInArea(p4, pt4, pt3, true)&&IsPointInArea(p2, pt4, pt3, true))
                return getAreaFromPoint(p4, new Point(p2.x, pt3.y), true);

            if(IsPointInArea(p1, pt4, pt3, true)&&IsPointInArea(p3, pt4, pt3, true))
                return getAreaFromPoint(new Point(p3.x, pt4.y), p1, false);



            // These tests cover cross-shaped overlaps, where neither box holds a corner of the
            // other. The result takes the latitudes from one box and the longitudes from the
            // other.
            if(pt1.x<p1.x&&pt2.x>p2.x)
                return new Area(pt1.y, p1.x, pt2.y, p2.x);

            if(pt4.y>p1.y&&pt2.y<p2.y)
                return new Area(p1.y, pt1.x, p2.y, pt2.x);

            if(p1.x<pt1.x&&p2.x>pt2.x)
                return new Area(p1.y, pt1.x, p2.y, pt2.x);

            if(p4.y>pt1.y&&p2.y<pt2.y)
                return new Area(pt1.y, p1.x, pt2.y, p2.x);

            return null;
        }

        /// <summary>
        /// Bounds are inclusive, so boxes that only touch at an edge or corner still produce an
        /// intersection. With isLeftToRight false, sup gives the western bound and inf the eastern
        /// bound.
        /// </summary>
        private bool IsPointInArea(Point p, Point inf, Point sup, bool isLeftToRight)
        {
            if(isLeftToRight)
                return inf.x<=p.x&&p.x<=sup.x&&inf.y<=p.y&&p.y<=sup.y;
            else
                return sup.x<=p.x&&p.x<=inf.x&&inf.y<=p.y&&p.y<=sup.y;
        }
        
        /// <summary>
        /// Example: nwLon 170, seLon -170, longitude -175. The loop lifts it to 185, which lies
        /// within 170 to 190, so the point is inside.
        /// </summary>
        public bool IsPointInArea(double latitude, double longitude)
        {
            while(longitude<nwLon)
                longitude+=360;
            if(seLon>nwLon)
            {
                while(longitude>seLon)
                    longitude-=360;
                return latitude<=nwLat&&latitude>=seLat&&longitude>=nwLon&&longitude<=seLon;
            }
            else
                return (latitude<=nwLat&&latitude>=seLat&&longitude>=nwLon&&longitude<=(seLon+360))
                       ||
                       (latitude<=nwLat&&latitude>=seLat&&longitude>=(nwLon-360)&&longitude<=seLon);
        }

        /// <summary>
        /// With isLeftToRight, inf supplies the west longitude and south latitude. Otherwise sup.x
        /// is the west edge and inf.x the east edge.
        /// </summary>
        private static Area getAreaFromPoint(Point inf, Point sup, bool isLeftToRight)
        {
            if(isLeftToRight)
                return new Area(sup.y, inf.x, inf.y, sup.x);
            else
                return new Area(sup.y, sup.x, inf.y, inf.x);
        }

        public override bool Equals(object obj)
        {
            // The exact type check means instances of a subclass never equal an Area. Names are
            // ignored.
            if(obj==null||obj.GetType()!=typeof(Area))
                return false;

            Area other=(Area)obj;
            return nwLat==other.nwLat&&
                   nwLon==other.nwLon&&
                   seLat==other.seLat&&
                   seLon==other.seLon;
        }

        public override int GetHashCode()
        {
            // Equal coordinates give equal hashes, which keeps this consistent with Equals.
            return nwLat.GetHashCode()^nwLon.GetHashCode()^seLat.GetHashCode()^seLon.GetHashCode();
        }

        /// <summary>
        /// Mutable corner used by the intersection code, with x as longitude and y as latitude.
        /// </summary>
        public class Point
        {
            public double x{get; set;}
            public double y{get; set;}

            public Point(double x, double y)
            {
                this.x=x;
                this.y=y;
            }
        }
    }
}
