/*
 * Pure conversions of weather values, coordinates and times for display. Converters take SI
 * inputs: kelvin, metres per second and pascals. The three coordinate formats share one formatter
 * that normalizes longitude and adds hemisphere letters. The date helpers switch between UTC and
 * local time according to the TimeMode preference.
 */
using System;
using System.Globalization;

namespace SquidShared
{
    public static class ConversionUnits
    {
        public static DateTime GetDateTimeFromSeconds(long seconds)
        {
            // Seconds count from the Unix epoch, and the result has Kind Utc.
            return DateTime.UnixEpoch.AddSeconds(seconds);
        }

        public static double Temp_K_to_C(double k) => k - 273.15;
        public static double Temp_K_to_F(double k) => (k - 273.15) * 9 / 5 + 32;

        public static double Speed_MPS_to_KTS(double v) => v * 3600 / 1852;
        public static double Speed_KTS_to_MPS(double v) => v * 1852 / 3600;
        public static double Speed_MPS_to_KPH(double v) => v * 3.6;
        public static double Speed_MPS_to_MPH(double v) => v * 3600 / 1609.344;
        /// <summary>
        /// Beaufort force comes from v = 0.836·B^1.5 solved for B, then rounded and capped at 12;
        /// e.g. 10 m/s gives 11.96^(2/3) ≈ 5.23, so force 5.
        /// </summary>
        public static double Speed_MPS_to_BF(double v) => Math.Min(12, Math.Round(Math.Pow(v / 0.836, 2.0 / 3)));

        public static double Pressure_Pa_to_hPa(double p) => p / 100;
        public static double Pressure_Pa_to_InchOfMercury(double p) => p / 3386.389;

        // "lat - lng" with hemisphere letters, e.g. 45°30'15"N - 003°12'05"W
        static string Coordinates(double lat, double lng, Func<double, int, string> format)
        {
            // Wraps longitude into [-180, 180), and the extra + 360 keeps C#'s remainder
            // non-negative for negative input; e.g. 190 becomes -170 and -190 becomes 170.
            lng = ((lng + 180) % 360 + 360) % 360 - 180;
            return format(Math.Abs(lat), 2) + (lat < 0 ? "S" : "N") + " - " + format(Math.Abs(lng), 3) + (lng < 0 ? "W" : "E");
        }

        public static string GetDMSCoordinatesString(double lat, double lng)
        {
            return Coordinates(lat, lng, (v, w) =>
            {
                // Rounds to whole seconds before splitting, so 1.99999° becomes 7200 s and prints
                // as 02°00'00" rather than showing 60 seconds. w pads the degrees to 2 digits for
                // latitude and 3 for longitude.
                long s = (long)Math.Round(v * 3600);
                return string.Format(CultureInfo.InvariantCulture, "{0}°{1:00}'{2:00}\"", (s / 3600).ToString("D" + w), s / 60 % 60, s % 60);
            });
        }

        public static string GetDMdCoordinatesString(double lat, double lng)
        {
            return Coordinates(lat, lng, (v, w) =>
            {
                // Minutes are rounded to three decimals first, so 12.9999999° gives 780.000
                // minutes and prints as 13°00.000'.
                double m = Math.Round(v * 60, 3);
                return string.Format(CultureInfo.InvariantCulture, "{0}°{1:00.000}'", ((long)(m / 60)).ToString("D" + w), m % 60);
            });
        }

        public static string GetDdCoordinatesString(double lat, double lng)
        {
            return Coordinates(lat, lng, (v, w) => v.ToString("0.00000", CultureInfo.InvariantCulture) + "°");
        }

        public static DateTime ConvertUTCDateToView(this DateTime date)
        {
            // Any TimeMode other than "UTC", or no preferences instance, means local time. The
            // input is treated as UTC whatever its Kind.
            return SquidPreferences.Instance?.GetString(PreferenceItem.Key_TimeMode) == "UTC" ? date : DateTime.SpecifyKind(date, DateTimeKind.Utc).ToLocalTime();
        }

        public static DateTime ConvertViewDateToUTC(DateTime date)
        {
            // Reverses ConvertUTCDateToView: in UTC mode the shown value is stamped UTC unchanged,
            // otherwise it is read as local time and converted.
            return SquidPreferences.Instance?.GetString(PreferenceItem.Key_TimeMode) == "UTC" ? DateTime.SpecifyKind(date, DateTimeKind.Utc) : DateTime.SpecifyKind(date, DateTimeKind.Local).ToUniversalTime();
        }

        public static string GetDateTimeString(DateTime utc)
        {
            return utc.ConvertUTCDateToView().ToString("ddd d MMM HH:mm");
        }

        public static string GetShortDateTimeString(DateTime utc)
        {
            return utc.ConvertUTCDateToView().ToString("dd/MM HH:mm");
        }
    }
}
