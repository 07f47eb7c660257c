/*
 * Contours one GRIB variable, with bounds set up the same way as in the gradient overlay. Level
 * values come from that variable's gradient or are evenly spaced, and the light pass can take a
 * color for each level.
 */
using System.Linq;

using SquidShared;
using NGraphics;

namespace GaldeMex
{
    public class SquidIsoOverlay : IsoOverlay
    {
        private FormatedDataValues values;
        private bool isColored, isMultipleFile;

        public SquidIsoOverlay(FormatedDataValues inValues, bool inUseColors, double isoDelta = 0 /* 0 ? levels of the gradient : delta between level curves */)
        {
            isColored = inUseColors;
            values = inValues;

            minLat = inValues.DorroZaGrib.GribInput.getLowerRightLatitude() - inValues.DorroZaGrib.GribInput.getLatResolution();
            minLng = inValues.DorroZaGrib.GribInput.getUpperLeftLongitude();
            maxLat = inValues.DorroZaGrib.GribInput.getUpperLeftLatitude();
            maxLng = inValues.DorroZaGrib.GribInput.getLowerRightLongitude() + inValues.DorroZaGrib.GribInput.getLongResolution();
            if (minLng > 180) minLng -= 360;
            while (maxLng < minLng)
                maxLng += 360;
            while (maxLng > minLng + 360)
                maxLng -= 360;
            GetValue = GetRoundedValue;
            OverlayHelper.LoadGradient(inValues.Variable);
            // With isoDelta 0 the gradient levels are used as given. Otherwise the levels start at
            // the gradient minimum and step by isoDelta, with count floor((max - min) / isoDelta)
            // + 1; for example, levels 0..10 with isoDelta 3 give 0, 3, 6, 9. MarchingSquare
            // treats the first and last entries as the lowest and highest, which this ascending
            // list satisfies.
            if (isoDelta == 0)
                LevelCurves = OverlayHelper.GetGradientLevels(values.Variable);
            else {
                var levelArray = OverlayHelper.GetGradientLevels(values.Variable);
                var min = levelArray.Min();
                int curveCountRequired = (int)((levelArray.Max() - min) / isoDelta) + 1;
                LevelCurves = new double[curveCountRequired];

                for (int i = 0; i < curveCountRequired; i++)
                { LevelCurves[i] = min + i * isoDelta; }
            }
        }

        private double? GetRoundedValue(double lat, double lng)
        {
            return OverlayHelper.GetRoundedValue(lat, lng, values);
        }

        protected override Pen GetPen(double value, bool isLight, bool isDetailed)
        {
            // Only the light pass is colored, using a new pen in the level's gradient color; the
            // dark border and the uncolored mode keep the base pens.
            if (!isColored || !isLight)
                return base.GetPen(value, isLight, isDetailed);
            return new Pen(OverlayHelper.GetColor(values.Variable, value).Value, 2.0);
        }
    }
}
