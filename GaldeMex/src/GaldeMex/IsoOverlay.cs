/*
 * Draws contour lines of a sampled value field onto map tiles and adjusts its own sampling density
 * from timing feedback. For each tile, Compute samples GetValue on a square grid a little larger
 * than the tile, converts the grid positions to texture coordinates and passes them to
 * MarchingSquare, which calls DrawSegment for every segment it finds. Draw then strokes the
 * collected paths for each level and empties them. SetTime and DynamicPrecision share the static
 * refTime and InternalResolution, so timing reported by any instance changes the grid size for all
 * of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NGraphics;

using static GLWorldView.WorldProjection;
using GLWorldView;

namespace GaldeMex
{

	public class IsoOverlay : BoxedTileOverlay, IDynamicOverlay
	{
        /// <summary>
        /// Grid side used by Compute; DynamicPrecision only moves it between 8, 12, 20 and 36
        /// samples.
        /// </summary>
        static float InternalResolution = 12; // 12x12 square
        /// <summary>
        /// Running average of reported durations; 0 means no sample has arrived since the last
        /// DynamicPrecision call.
        /// </summary>
        static double refTime = 0;

        /// <summary>
        /// Blends each positive duration into refTime with weight 1/100, and the first one seeds
        /// it. Example: refTime 10 and duration 110 give (990 + 110) / 100 = 11. Zero or negative
        /// durations are ignored.
        /// </summary>
        public void SetTime(long duration)
		{
            if (duration > 0) {
                if (refTime == 0)
                    refTime = duration;
                else
                    refTime = (refTime * 99 + duration) / 100;
            }
        }
        /// <summary>
        /// Grows the grid when the average is under 5 and shrinks it when the average is over 20,
        /// returning true only when the size changed. The guards stop at 36 (12 -&gt; 20 -&gt; 36)
        /// and at 8 (12 / 2 + 2), and refTime goes back to 0 on every path, so each decision uses
        /// only durations reported after the previous call.
        /// </summary>
        public bool DynamicPrecision()
        {
            System.Console.WriteLine("Iso was at " + refTime + " " + InternalResolution);

            if (refTime == 0)
                return false;
            if (refTime < 5 && InternalResolution < 36)
            {
                InternalResolution = (InternalResolution * 2) - 4; // 12 -> 20 -> 36
                System.Console.WriteLine("Upgraded to " + InternalResolution);

                refTime = 0;
          return true;
            }
            else if(refTime > 20 && InternalResolution > 8)
            {
                InternalResolution = (InternalResolution / 2) + 2; // 36 -> 20 -> 12 -> 8
                System.Console.WriteLine("Upgraded to " + InternalResolution);

                refTime = 0;
                return true;
            }

            refTime = 0;
            return false;
        }
        protected IsoOverlay()
        {
        }
        protected Func<double, double, double?> GetValue;

		protected double[,] DataArray;
		protected double[] XCoords;
		protected double[] YCoords;
		protected double[] LevelCurves;
        private MarchingSquare Marching = new MarchingSquare();

		protected Dictionary<double, PathManager> Segments = new Dictionary<double, PathManager>();

		protected Pen PenLight = new Pen(new Color(0.7, 1.0), 2.0);
		/// <summary>
		/// Wider than PenLight and drawn first, so the light line sits on a darker border.
		/// </summary>
		protected Pen PenDark = new Pen(new Color(0.0, 1.0), 3.0);

		public IsoOverlay(Func<double, double, double?> inGetValueFunc, double[] inLevelCurves, double inMinLat, double inMinLng, double inMaxLat, double inMaxLng)
			: base(inMinLat, inMinLng, inMaxLat, inMaxLng)
		{
            GetValue = inGetValueFunc;
			LevelCurves = inLevelCurves;


		}

        public override int GetOrder()
        {
            return 100;
        }

        protected void Compute(TileDescription description)
        {
            // bounds is used as Item1 max latitude, Item2 min longitude, Item3 min latitude and
            // Item4 max longitude.
            var bounds = TileToWorld(description);
            // used to avoid boundary effect
            var inflate = (InternalResolution / (InternalResolution - 4) - 1) / 2;
            var miscentDeltaLng = bounds.Item4 - bounds.Item2;
            var miscentDeltaLat = bounds.Item1 - bounds.Item3;
            var miscentMinLng = bounds.Item2 - miscentDeltaLng * inflate;
            var miscentMaxLng = bounds.Item4 + miscentDeltaLng * inflate;
            var miscentMinLat = bounds.Item3 - miscentDeltaLat * inflate;
            var miscentMaxLat = bounds.Item1 + miscentDeltaLat * inflate;

            miscentDeltaLat = miscentMaxLat - miscentMinLat;
            miscentDeltaLng = miscentMaxLng - miscentMinLng;

            var deltaX = miscentDeltaLng / InternalResolution;
            var deltaY = miscentDeltaLat / InternalResolution;
            DataArray = new double[(int)InternalResolution, (int)InternalResolution];
            XCoords = new double[(int)InternalResolution];
            YCoords = new double[(int)InternalResolution];
            double extraLng = 0;
            // When the overlay's range runs past 180 and the tile starts west of 0, sampling
            // longitudes are shifted by 360 into that range; the shift is taken off again before
            // projecting to the texture.
            if (maxLng > 180 && miscentMinLng < 0)
                extraLng = 360;
            for (int j = 0; j < InternalResolution; j++)
            {
                var lng = miscentMinLng + (j) * deltaX + extraLng;
                if (lng < minLng)
                    lng = minLng;
                if (lng > maxLng)
                    lng = maxLng;

                for (int k = 0; k < InternalResolution; k++)
                {
                    double lat = miscentMinLat + (k) * deltaY;
                    if (lat < minLat)
                        lat = minLat;
                    if (lat > maxLat)
                        lat = maxLat;
                    // A missing value becomes the 1e10 sentinel, and MarchingSquare skips any cell
                    // whose largest corner equals it.
                    var dVal = GetValue(lat, lng);
                    if (dVal != null)
                        DataArray[k, j] = (double)dVal;
                    else
                        DataArray[k, j] = 1e10;

                    var t = WorldToTexture((float)(lng - extraLng), (float)lat, description.x, description.y, description.z, false);
                    XCoords[j] = t.Item1;
                    YCoords[k] = 1.0 - t.Item2;
                }
            }
            Marching.contour(DataArray, XCoords, YCoords, LevelCurves, this);
        }
        public override bool CoversArea(TileDescription description)
		{
			if (description.z < 3)
				return false;
			return base.CoversArea(description);
		}
		public void DrawSegment(double startX, double startY, double endX, double endY, double contourLevel)
		{
			if (!Segments.ContainsKey(contourLevel))
				Segments.Add(contourLevel, new PathManager());
			// Undoes the Y flip applied in Compute and scales texture coordinates from 0..1 to
			// 0..255.
			Segments[contourLevel].Add(startX * 255.0, (1.0 - startY) * 255.0, endX * 255.0, (1.0 - endY) * 255.0);
		}

		public override void Draw(ICanvas canvas, Rect area, TileDescription description)
		{
            try
            {
                Compute(description);

                foreach (var level in Segments.Keys)
                {
                    var ops = Segments[level].GetPath();

                    if (ops.Count() > 0)
                    {
                        canvas.DrawPath(
                            ops,
                            GetPen(level, false, description.IsDetailed),
                            null);
                        canvas.DrawPath(
                            ops,
                            GetPen(level, true, description.IsDetailed),
                            null);
                        // Emptied after drawing so the next tile does not repeat this tile's
                        // segments.
                        Segments[level].Clear();

                    }
                }
            }catch(Exception e)
            {
                System.Console.WriteLine("Problem with isoOverlay : " + e.Message);
            }
        }
		protected virtual Pen GetPen(double value, bool isLight, bool isDetailed)
		{
			if (isLight)
				return PenLight;
			return PenDark;
		}
	}
}
