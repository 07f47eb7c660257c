/*
 * Draws one routing file on the map. The constructor builds the GL objects once: the optional
 * input route dashed, the computed marks solid, and pins at the path ends. It adds a larger pin at
 * the last mark not after the current time step, records that mark's date on the file, and updates
 * boat info when the file is the tracked one. The canvas Draw adds wind barbs at marks carrying
 * both wind components.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GLWorldView;
using NGraphics;
using SquidShared;

namespace GaldeMex
{
    public class KMLRoute : IWorldOverlay, IGlobalGLOverlay, IGlobalOverlay
    {
        SquidRoutingFile file;
        bool showBarbs;
        Color color;
        List<GlobalGLObject> drawing = new List<GlobalGLObject>();

        public KMLRoute(SquidRoutingFile inFile, bool inShowBarbs, bool inShowInputRoute)
        {
            file = inFile;
            showBarbs = inShowBarbs;
            color = inFile.routeColor ?? Colors.Red;
            if (inShowInputRoute && inFile.originalPath != null)
                AddPath(inFile.originalPath, true);
            AddPath(inFile.marks, false);
            var step = SquidMultipleFiles.Instance.CurrentStep ?? DateTime.MinValue;
            // Marks at 06:00 and 09:00 with a step of 08:00 pick the 06:00 mark. With no step,
            // MinValue matches no mark and the first is used.
            var pos = inFile.marks.LastOrDefault(t => t.date <= step) ?? inFile.marks.First();
            inFile.effectiveDate = pos.date;
            if (inFile == SquidMultipleFiles.Instance.Tracked)
                BoatInfoView.Instance.Update();
            drawing.Add(new GWPin(pos.lat, pos.lng, color, 4, 1.02));
        }

        void AddPath(List<Placemark> path, bool isDashed)
        {
            for (int i = 1; i < path.Count; i++)
                drawing.Add(new GWGeodesic(path[i - 1].lat, path[i - 1].lng, path[i].lat, path[i].lng, color, isDashed));
            foreach (var p in new[] { path.FirstOrDefault(), path.LastOrDefault() }.Where(t => t != null))
                drawing.Add(new GWPin(p.lat, p.lng, color, 2, 1.02));
        }

        public int GetOrder()
        {
            return 290;
        }

        public List<GlobalGLObject> Draw(WorldEngine engine, double zoom, bool isDetailed, bool isVector)
        {
            return drawing;
        }

        public bool Draw(ICanvas canvas, Rect area, WorldEngine engine, double zoom, bool isDetailed, bool isVector, double factor)
        {
            if (!showBarbs)
                return false;
            double lastX = -1000, lastY = -1000;
            var pen = new Pen(color, 2);
            foreach (var m in file.marks.Where(t => t.Vars.ContainsKey("10u") && t.Vars.ContainsKey("10v")))
            {
                double x = m.lng, y = m.lat;
                // Marks off-screen, or within 40*factor (summed x and y distance) of the last
                // drawn barb, are skipped to keep barbs apart.
                if (!engine.CoordToControl(ref x, ref y, factor) || Math.Abs(x - lastX) + Math.Abs(y - lastY) < 40 * factor)
                    continue;
                lastX = x;
                lastY = y;
                double u = m.Vars["10u"], v = m.Vars["10v"];
                SquidWindBarbOverlay.DrawBarb(canvas, ConversionUnits.Speed_MPS_to_KTS(DorroZaGrib.GetSpeed(v, u)), DorroZaGrib.GetDirection(v, u) * Math.PI / 180, x, y, pen);
            }
            return false;
        }
    }
}
