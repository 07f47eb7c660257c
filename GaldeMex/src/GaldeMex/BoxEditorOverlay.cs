/*
 * Lets the user edit a latitude/longitude rectangle on the globe by dragging nine handles: four
 * corners, four edge midpoints and the centre. Draw rebuilds the red edge arcs and handle pins
 * whenever the box in Controller.CurrentQuery differs from the static copy, and records each
 * handle's id and position in pts. Drag is called with a gesture origin and the current point. A
 * new origin runs a hit test against pts that remembers the grabbed handle and a snapshot of the
 * box; later calls with the same origin move the edges that handle controls. Drag writes only to
 * CurrentQuery, and the static fields catch up on the next Draw through Clean.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using GLWorldView;
using NGraphics;
using Xamarin.Forms;

namespace GaldeMex
{
    /// <summary>
    /// All box and drag state is static, so every instance shares one box, and constructing any
    /// instance resets it.
    /// </summary>
    public class BoxEditorOverlay : IWorldOverlay, IGlobalGLOverlay
    {
        //Comportement du déplacement des points selon le point sélectionné
        static Dictionary<int, Tuple<bool, bool, bool, bool, bool>> actions = null;

        //Indique les points de sélection de la boîte et leur type de déplacement : NW, NE, SW, SE, CENTER pour le déplacement de tout
        static List<Tuple<int, double, double>> pts = new List<Tuple<int, double, double>>();
        //Nord-Ouest
        public static double LatitudeNW;
        /// <summary>
        /// Clean keeps LongitudeNW within [-180, 180].
        /// </summary>
        public static double LongitudeNW;
        //Sud-Est
        public static double LatitudeSE;
        /// <summary>
        /// Kept within [LongitudeNW, LongitudeNW + 360], so the east edge is never numerically
        /// below the west edge.
        /// </summary>
        public static double LongitudeSE;
        //Longitude peut dépasser 180. Par exemple, alors NW = (-20, -20) et SE = (20, 20) alors si div 360 -> NW = (-20, 340) et SE = (20, 20)

        public int GetOrder()
        {
            return 300;
        }

        /// <summary>
        /// Reused list: Draw clears and refills it only when the box changes, and otherwise returns
        /// this same instance.
        /// </summary>
        public List<GlobalGLObject> drawing = new List<GlobalGLObject>();

        public BoxEditorOverlay()
        {
            // The handle table is built once and shared by all instances; the flags are (north,
            // west, south, east, whole box).
            if (actions == null)
            {
                actions = new Dictionary<int, Tuple<bool, bool, bool, bool, bool>>();
                // Ids match those Draw stores in pts. Corners 1 NW, 2 NE, 3 SW and 4 SE move two
                // edges each, 5 is the centre and moves everything, and midpoints 6 north, 7 east,
                // 8 west and 9 south move one edge each.
                actions.Add(1, new Tuple<bool, bool, bool, bool, bool>(true, true, false, false, false));
                actions.Add(2, new Tuple<bool, bool, bool, bool, bool>(true, false, false, true, false));
                actions.Add(3, new Tuple<bool, bool, bool, bool, bool>(false, true, true, false, false));
                actions.Add(4, new Tuple<bool, bool, bool, bool, bool>(false, false, true, true, false));
                actions.Add(5, new Tuple<bool, bool, bool, bool, bool>(false, false, false, false, true));
                actions.Add(6, new Tuple<bool, bool, bool, bool, bool>(true, false, false, false, false));
                actions.Add(7, new Tuple<bool, bool, bool, bool, bool>(false, false, false, true, false));
                actions.Add(8, new Tuple<bool, bool, bool, bool, bool>(false, true, false, false, false));
                actions.Add(9, new Tuple<bool, bool, bool, bool, bool>(false, false, true, false, false));
            }
            // -1000 is outside any latitude, so the first Drag call never matches the reference
            // and always goes through the hit test.
            refLat = -1000;
            refLng = -1000;
            refLatitudeNW = 0;
            refLongitudeNW = 0;
            refLatitudeSE = 0;
            refLongitudeSE = 0;
            // Zeroing the box makes the next Draw see a difference from the query and rebuild,
            // unless the query box is also all zeros.
            LatitudeNW = 0;
            LongitudeNW = 0;
            LatitudeSE = 0;
            LongitudeSE = 0;
        }

        static double refLatitudeNW, refLongitudeNW, refLatitudeSE, refLongitudeSE;
        static double refLat = 0, refLng = 0;
        static int refPnt = 0;

        /// <summary>
        /// Returns true when a handle is grabbed or moved, and false when a new origin hits no
        /// handle. oldLat/oldLng must stay the gesture's start point across calls, because the
        /// whole-box move adds newLat - oldLat to the snapshot taken at grab time.
        /// </summary>
        public static bool Drag(double oldLat, double oldLng, double newLat, double newLng, double zoom)
        {
            // A different origin starts a new gesture: this call only runs the hit test and does
            // not move the box.
            if (refLat != oldLat || refLng != oldLng)
                return UpdateRefPoint(oldLat, oldLng, zoom);

            Tuple<bool, bool, bool, bool, bool> deplacements = actions[refPnt];

            double latNW = LatitudeNW;
            double lngNW = LongitudeNW;
            double latSE = LatitudeSE;
            double lngSE = LongitudeSE;

            // Normalizes a working copy by shifting both longitudes together until NW is in [-180,
            // 180], then wrapping SE into [NW, NW + 360]; for example, NW 200 and SE 210 become
            // -160 and -150.
            while (lngNW > 180)
            {
                lngNW -= 360;
                lngSE -= 360;
            }
            while (lngNW < -180)
            {
                lngNW += 360;
                lngSE += 360;
            }

            while (lngSE > lngNW + 360)
                lngSE -= 360;

            while (lngSE < lngNW)
                lngSE += 360;




            if (deplacements.Item1) //N bouge
            {
                latNW = newLat;
                // The north edge cannot drop below the south edge; dragging it lower collapses the
                // box to zero height.
                latNW = Math.Max(latNW, latSE);
            }
            if (deplacements.Item2) //W
            {
                while (newLng > 180) newLng -= 360;
                while (newLng < -180) newLng += 360;
                // The new west edge is wrapped to [-180, 180], and the east edge is re-wrapped
                // relative to it, so the box can cross the 180 meridian instead of inverting.
                lngNW = newLng;

                while (lngSE > lngNW + 360)
                    lngSE -= 360;

                while (lngSE < lngNW)
                    lngSE += 360;

                lngNW = Math.Min(lngNW, lngSE);
            }
            if (deplacements.Item3) //S
            {
                latSE = newLat;
                // The south edge cannot rise above the north edge.
                latSE = Math.Min(latNW, latSE);
            }
            if (deplacements.Item4) //E
            {
                // The east edge is wrapped into [lngNW, lngNW + 360]. For example, lngNW 170 and
                // newLng -175 give lngSE 185, a box 15 degrees wide across the 180 meridian.
                lngSE = newLng;
                while (lngSE > lngNW + 360)
                    lngSE -= 360;

                while (lngSE < lngNW)
                    lngSE += 360;

                lngSE = Math.Max(lngNW, lngSE);
            }
            if (deplacements.Item5) //Tout
            {
                // Offsets are measured from the gesture origin and added to the snapshot from
                // UpdateRefPoint, not to the current box, so repeated calls do not accumulate.
                double dLat = newLat - oldLat;
                double dLng = newLng - oldLng;

                latNW = refLatitudeNW + dLat;
                lngNW = refLongitudeNW + dLng;
                latSE = refLatitudeSE + dLat;
                lngSE = refLongitudeSE + dLng;
            }

            // A whole-box move can push NW past ±180, so NW is normalized again and SE is shifted
            // by the same amount.
            while (lngNW > 180)
            {
                lngNW -= 360;
                lngSE -= 360;
            }
            while (lngNW < -180)
            {
                lngNW += 360;
                lngSE += 360;
            }
            // Latitudes are only clamped to the poles here; Clean later narrows them to ±86.
            latNW = Math.Min(90, latNW);
            latSE = Math.Max(-90, latSE);

            // Only the query is updated; Draw notices the difference, runs Clean and redraws.
            Controller.CurrentQuery.LatitudeNW = latNW;
            Controller.CurrentQuery.LongitudeNW = lngNW;
            Controller.CurrentQuery.LatitudeSE = latSE;
            Controller.CurrentQuery.LongitudeSE = lngSE;

            return true;
        }

        /// <summary>
        /// Checks each handle in pts in list order and grabs the first whose Manhattan distance in
        /// degrees, multiplied by zoomRatio, is under the threshold. For example, with zoomRatio 4
        /// on a phone, offsets of 2 and 2.5 degrees give 18 &lt; 20, a hit. Returns false when pts
        /// is empty or no handle is close.
        /// </summary>
        static bool UpdateRefPoint(double oldLat, double oldLng, double zoomRatio)
        {
            double pixelDistance = Device.Idiom == TargetIdiom.Phone ? 20 : 10;
            foreach (Tuple<int, double, double> pt in pts)
            {
                // The touch longitude is shifted by 360 to within 180 of the handle, so a handle
                // at 179 is still found from -179.
                double oldLngUs = oldLng;
                while (oldLngUs > pt.Item3 + 180)
                    oldLngUs -= 360;
                while (oldLngUs < pt.Item3 - 180)
                    oldLngUs += 360;
                if ((Math.Abs(pt.Item2 - oldLat) + Math.Abs(pt.Item3 - oldLngUs)) * zoomRatio < pixelDistance)
                {
                    // Stores the gesture origin, the handle id and a snapshot of the box for the
                    // following Drag calls.
                    refLat = oldLat;
                    refLng = oldLng;
                    refPnt = pt.Item1;
                    refLatitudeNW = LatitudeNW;
                    refLongitudeNW = LongitudeNW;
                    refLatitudeSE = LatitudeSE;
                    refLongitudeSE = LongitudeSE;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Copies the query box into the static fields, clamping latitudes to [-86, 86] and
        /// normalizing longitudes as Drag does, then writes the result back. Afterwards the query
        /// and the statics compare equal, so Draw does not rebuild on every frame.
        /// </summary>
        void Clean()
        {
            LatitudeNW = Math.Max(-86, Math.Min(86, Controller.CurrentQuery.LatitudeNW));
            LongitudeNW = Controller.CurrentQuery.LongitudeNW;

            LatitudeSE = Math.Max(-86, Math.Min(86, Controller.CurrentQuery.LatitudeSE));
            LongitudeSE = Controller.CurrentQuery.LongitudeSE;


            while (LongitudeNW > 180)
            {
                LongitudeNW -= 360;
                LongitudeSE -= 360;
            }
            while (LongitudeNW < -180)
            {
                LongitudeNW += 360;
                LongitudeSE += 360;
            }
            while (LongitudeSE > LongitudeNW + 360)
                LongitudeSE -= 360;

            while (LongitudeSE < LongitudeNW)
                LongitudeSE += 360;

            Controller.CurrentQuery.LatitudeNW = LatitudeNW;
            Controller.CurrentQuery.LongitudeNW = LongitudeNW;

            Controller.CurrentQuery.LatitudeSE = LatitudeSE;
            Controller.CurrentQuery.LongitudeSE = LongitudeSE;
        }

        /// <summary>
        /// Returns the cached shapes unless the query box changed since the last rebuild; with no
        /// query it returns an empty list.
        /// </summary>
        public List<GlobalGLObject> Draw(WorldEngine engine, double currentZoom, bool isDetailed, bool isVector)
        {
            if (Controller.CurrentQuery == null)
            {
                drawing.Clear();
                return drawing;
            }

            if (LatitudeNW != Controller.CurrentQuery.LatitudeNW
            || LongitudeNW != Controller.CurrentQuery.LongitudeNW
            || LatitudeSE != Controller.CurrentQuery.LatitudeSE
            || LongitudeSE != Controller.CurrentQuery.LongitudeSE)
            {
                drawing.Clear();
                pts.Clear();
                Clean();
                // The edges are drawn in order west, north, south and east, each as a red arc
                // between two corners.
                drawing.Add(new GWArc(LatitudeNW, LongitudeNW, LatitudeSE, LongitudeNW, NGraphics.Colors.Red));
                drawing.Add(new GWArc(LatitudeNW, LongitudeNW, LatitudeNW, LongitudeSE, NGraphics.Colors.Red));
                drawing.Add(new GWArc(LatitudeSE, LongitudeNW, LatitudeSE, LongitudeSE, NGraphics.Colors.Red));
                drawing.Add(new GWArc(LatitudeNW, LongitudeSE, LatitudeSE, LongitudeSE, NGraphics.Colors.Red));

                //Mettre les pts au end
                drawing.Add(new GWPin(LatitudeNW, LongitudeNW, NGraphics.Colors.Red, 3, 1.02));
                // Ids stored here are the keys of actions, and each position must match its pin so
                // the hit test finds what is drawn.
                pts.Add(new Tuple<int, double, double>(1, LatitudeNW, LongitudeNW));
                drawing.Add(new GWPin(LatitudeNW, LongitudeSE, NGraphics.Colors.Red, 3, 1.02));
                pts.Add(new Tuple<int, double, double>(2, LatitudeNW, LongitudeSE));
                drawing.Add(new GWPin(LatitudeSE, LongitudeNW, NGraphics.Colors.Red, 3, 1.02));
                pts.Add(new Tuple<int, double, double>(3, LatitudeSE, LongitudeNW));
                drawing.Add(new GWPin(LatitudeSE, LongitudeSE, NGraphics.Colors.Red, 3, 1.02));
                pts.Add(new Tuple<int, double, double>(4, LatitudeSE, LongitudeSE));
                drawing.Add(new GWPin((LatitudeNW + LatitudeSE) / 2, (LongitudeNW + LongitudeSE) / 2, NGraphics.Colors.Red, 3, 1.02));
                drawing.Add(new GWPin(LatitudeNW, (LongitudeNW + LongitudeSE) / 2, NGraphics.Colors.Red, 3, 1.02));
                pts.Add(new Tuple<int, double, double>(6, LatitudeNW, (LongitudeNW + LongitudeSE) / 2));
                drawing.Add(new GWPin((LatitudeNW + LatitudeSE) / 2, LongitudeSE, NGraphics.Colors.Red, 3, 1.02));
                pts.Add(new Tuple<int, double, double>(7, (LatitudeNW + LatitudeSE) / 2, LongitudeSE));
                drawing.Add(new GWPin((LatitudeNW + LatitudeSE) / 2, LongitudeNW, NGraphics.Colors.Red, 3, 1.02));
                pts.Add(new Tuple<int, double, double>(8, (LatitudeNW + LatitudeSE) / 2, LongitudeNW));
                drawing.Add(new GWPin(LatitudeSE, (LongitudeNW + LongitudeSE) / 2, NGraphics.Colors.Red, 3, 1.02));
                pts.Add(new Tuple<int, double, double>(9, LatitudeSE, (LongitudeNW + LongitudeSE) / 2));

                // The centre handle goes into pts last, though its pin is drawn fifth, so when
                // handles overlap on a small box the hit test prefers corners and edges over
                // moving the whole box.
                pts.Add(new Tuple<int, double, double>(5, (LatitudeNW + LatitudeSE) / 2, (LongitudeNW + LongitudeSE) / 2));
            }
            return drawing;
        }
    }
}
