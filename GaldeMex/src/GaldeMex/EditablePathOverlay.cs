/*
 * Turns the route being edited into GL drawing objects. Each waypoint gets a red pin, with the
 * selected one in blue, and consecutive points are joined by red geodesic legs. Compass mode adds
 * a geodesic circle from the first two points, and a dragged mark gets white legs to its
 * neighbours. The result is cached and reused until the path editor reports a change. Static
 * helpers give great-circle distance in metres and initial bearing in degrees.
 */
using System;
using System.Collections.Generic;
using GLWorldView;
using NGraphics;

namespace GaldeMex
{
    public class EditablePathOverlay : IWorldOverlay, IGlobalGLOverlay
    {
        bool isCompass;
        List<GlobalGLObject> drawing;

        public EditablePathOverlay(bool isCompass, bool isQuick = false)
        {
            this.isCompass = isCompass;
        }

        /// <summary>
        /// Switches compass mode on, starts a new route in the shared editor and drops the cache so
        /// the next Draw rebuilds.
        /// </summary>
        public void CompassMode()
        {
            isCompass = true;
            Controller.PathEdit.NewRoute();
            drawing = null;
        }

        public int GetOrder()
        {
            return 300;
        }

        public List<GlobalGLObject> Draw(WorldEngine engine, double currentZoom, bool isDetailed, bool isVector)
        {
            var edit = Controller.PathEdit;
            // The cache is reused only when the editor reports no change; a null cache forces a
            // rebuild even then.
            if (!edit.IsModified() && drawing != null)
                return drawing;
            var res = new List<GlobalGLObject>();
            var pts = edit.current;
            WayPoint sel = edit.selected, mark = edit.movingMark;
            for (int i = 0; i < pts.Count; i++)
            {
                if (i > 0)
                    res.Add(new GWGeodesic(pts[i - 1].lat, pts[i - 1].lng, pts[i].lat, pts[i].lng, Colors.Red, false));
                res.Add(new GWPin(pts[i].lat, pts[i].lng, pts[i] == sel ? Colors.Blue : Colors.Red, pts[i] == sel ? 4 : 3, 1.02));
            }
            if (isCompass && pts.Count > 1)
            {
                // While a mark is dragged and the selected point is the first or second, the mark
                // stands in for it, so the circle follows the drag.
                var c = mark != null && sel == pts[0] ? mark : pts[0];
                var t = mark != null && sel == pts[1] ? mark : pts[1];
                res.Add(new GWGeodesicCircle(c.lat, c.lng, t.lat, t.lng, Colors.Red, true));
            }
            // idx is -1 when nothing is selected, and then no drag preview is drawn. The preview
            // joins the mark to the selected point's neighbours, skipping the missing side at
            // either end.
            int idx = pts.IndexOf(sel);
            if (mark != null && idx >= 0)
            {
                if (idx > 0)
                    res.Add(new GWGeodesic(pts[idx - 1].lat, pts[idx - 1].lng, mark.lat, mark.lng, Colors.White, true));
                if (idx < pts.Count - 1)
                    res.Add(new GWGeodesic(mark.lat, mark.lng, pts[idx + 1].lat, pts[idx + 1].lng, Colors.White, true));
                res.Add(new GWPin(mark.lat, mark.lng, Colors.White, 4, 1.02));
            }
            drawing = res;
            return res;
        }

        public static double deg2rad(double deg)
        {
            return deg * Math.PI / 180.0;
        }

        public static double rad2deg(double rad)
        {
            return rad * 180.0 / Math.PI;
        }

        /// <summary>
        /// Haversine formula on a sphere of radius 6371000 m; Min(1, a) keeps rounding above 1 out
        /// of Asin. E.g. points one degree of latitude apart give about 111195 m.
        /// </summary>
        public static double Distance(double lat1, double lng1, double lat2, double lng2)
        {
            double sLat = Math.Sin(deg2rad(lat2 - lat1) / 2), sLng = Math.Sin(deg2rad(lng2 - lng1) / 2);
            double a = sLat * sLat + Math.Cos(deg2rad(lat1)) * Math.Cos(deg2rad(lat2)) * sLng * sLng;
            return 2 * 6371000 * Math.Asin(Math.Sqrt(Math.Min(1, a)));
        }

        /// <summary>
        /// Atan2 returns -180..180 degrees, and adding 360 before the modulo maps this to 0..360,
        /// e.g. due west -90 becomes 270.
        /// </summary>
        public static double DegreeBearing(double lat1, double lng1, double lat2, double lng2)
        {
            double dLng = deg2rad(lng2 - lng1), p1 = deg2rad(lat1), p2 = deg2rad(lat2);
            double y = Math.Sin(dLng) * Math.Cos(p2);
            double x = Math.Cos(p1) * Math.Sin(p2) - Math.Sin(p1) * Math.Cos(p2) * Math.Cos(dLng);
            return (rad2deg(Math.Atan2(y, x)) + 360) % 360;
        }

        public static double ComputeDistance(WayPoint a, WayPoint b)
        {
            return Distance(a.lat, a.lng, b.lat, b.lng);
        }

        public static double ComputeBearing(WayPoint a, WayPoint b)
        {
            return DegreeBearing(a.lat, a.lng, b.lat, b.lng);
        }
    }
}
