/*
 * Colors map tiles from one GRIB variable: it sets the overlay bounds from the grid and supplies
 * GetColor, which maps each rounded sample value to a gradient color.
 */
using SquidShared;
using NGraphics;

namespace GaldeMex
{
    public class SquidGradientOverlay : GradientTileOverlay
    {
        private FormatedDataValues values;

        public SquidGradientOverlay(FormatedDataValues inValues)
        {
            values = inValues;

            // The south and east edges are pushed out by one grid step, so the bounds reach a full
            // step past the last row and column.
            minLat = inValues.DorroZaGrib.GribInput.getLowerRightLatitude() - inValues.DorroZaGrib.GribInput.getLatResolution();
            minLng = inValues.DorroZaGrib.GribInput.getUpperLeftLongitude();
            maxLat = inValues.DorroZaGrib.GribInput.getUpperLeftLatitude();
            maxLng = inValues.DorroZaGrib.GribInput.getLowerRightLongitude() + inValues.DorroZaGrib.GribInput.getLongResolution();
            // A minLng above 180 is moved down by 360, and maxLng is shifted by 360 until it lies
            // within minLng..minLng + 360. For example, a grid from 170 to -170 with step 1 gives
            // maxLng -169 + 360 = 191.
            if (minLng > 180) minLng -= 360;
            while (maxLng < minLng)
                maxLng += 360;
            while (maxLng > minLng + 360)
                maxLng -= 360;
            Get = GetColor;
            OverlayHelper.LoadGradient(inValues.Variable);
        }

        private double? GetRoundedValue(double lat, double lng)
        {
            return OverlayHelper.GetRoundedValue(lat, lng, values);
        }

        private Color? GetColor(double lat, double lng)
        {
            var value = GetRoundedValue(lat, lng);
            // A sample with no value yields no color.
            if (value == null)
                return null;
            return OverlayHelper.GetColor(values.Variable, (double)value);
        }

    }
}
