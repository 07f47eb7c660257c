/*
 * Converts values held in base units into the units the user picked in SquidPreferences, and
 * reports which unit label to show. The unit string is the key: "m", "m height", "Pa", "K", "m/s
 * wind" and "m/s" each map to one preference, which is how the unit tags Catalog writes onto
 * variables steer their conversion. ChangePreferred moves a preference to its next choice through
 * MoveToNext. ConvertToPreferred then reads that choice for both the label and the conversion.
 * Units it does not list pass through unchanged.
 */
using System;
using System.Text;

namespace SquidShared
{
   public static class UserPreferencesConvertedValues
    {
        /// <summary>
        /// Null for units with no adjustable preference, such as "deg".
        /// </summary>
        private static PreferenceItem? GetPrefKey(string inUnit)
        {
            switch (inUnit)
            {
                case "m":
                    return PreferenceItem.Key_Variable_Distance;
                case "m height":
                    return PreferenceItem.Key_Variable_Height;
                case "Pa":
                    return PreferenceItem.Key_Variable_Pressure_Unit;
                case "K":
                    return PreferenceItem.Key_Variable_Temp;
                case "m/s wind":
                    return PreferenceItem.Key_Variable_Wind_Speed;
                case "m/s":
                    return PreferenceItem.Key_GPS_SpeedUnit;
                default:
                    return null;
            }
        }
        public static void ChangePreferred(string inUnit)
        {
            PreferenceItem? key = GetPrefKey(inUnit);
            if(key != null)
            {
                // Only units mapped by GetPrefKey cycle; any other unit is ignored.
                SquidPreferences.Instance.MoveToNext(key.Value);
            }
        }

        /// <summary>
        /// The label and the converted number are read from the same preference key, so the label
        /// names the unit of the returned value.
        /// </summary>
        public static double ConvertToPreferred(string inUnit, double value, out string outRealUnit)
        {
            switch (inUnit)
            {
                case "m":
                    outRealUnit = SquidPreferences.Instance.GetString(PreferenceItem.Key_Variable_Distance);
                    return GetUserPreferenceDistance(value);
                case "m height":
                    outRealUnit = SquidPreferences.Instance.GetString(PreferenceItem.Key_Variable_Height);
                    return GetUserPreferenceHeight(value);
                case "Pa":
                    outRealUnit =  SquidPreferences.Instance.GetString(PreferenceItem.Key_Variable_Pressure_Unit);
                    return GetUserPreferencePressure(value);
                case "K":
                    outRealUnit = SquidPreferences.Instance.GetString(PreferenceItem.Key_Variable_Temp);
                    return GetUserPreferenceTemp(value);
                case "m/s wind":
                    outRealUnit = SquidPreferences.Instance.GetString(PreferenceItem.Key_Variable_Wind_Speed);
                    return GetUserPreferenceWindSpeed(value);
                case "m/s":
                    outRealUnit = SquidPreferences.Instance.GetString(PreferenceItem.Key_GPS_SpeedUnit);
                    return GetUserPreferenceSpeed(value);
                case "deg":
                    outRealUnit = "°";
                    return value;
                // Turns a direction into its opposite: 90 gives 270, and 270 gives 450 % 360 = 90.
                case "deg inv":
                    outRealUnit = "°";
                    //Get inverted degrees value
                    return (value + 180) %360;
                // An unknown unit returns the value unchanged, with the input unit as its label.
                default:
                    outRealUnit = inUnit;
                    return value;
        }
        }

        //Return the coordinate and the user's preference
        public static string GetUserPreferenceCoordinateFormat(double latitude, double longitude)
        {
            // Any format other than "DMd" or "Dd" falls back to GetDMSCoordinatesString.
            switch (SquidPreferences.Instance.GetString(PreferenceItem.Key_Map_Coordinate_Format))
            {
                case "DMd":
                    return ConversionUnits.GetDMdCoordinatesString(latitude, longitude);
                case "Dd":
                    return ConversionUnits.GetDdCoordinatesString(latitude, longitude);
                default:
                    return ConversionUnits.GetDMSCoordinatesString(latitude, longitude);
            }
        }

        //Return a distance with the user's preference
        public static double GetUserPreferenceDistance(double distMeters)
        {
            //Return the result of the GPS distance in km or in nm regarding to the user's settings
            if (SquidPreferences.Instance.GetString(PreferenceItem.Key_Variable_Distance) == "km")
                return distMeters / 1000;
            else
                return distMeters / 1852;
        }

        /// <summary>
        /// Any setting other than "ft" keeps meters. In feet, 10 m becomes about 32.8.
        /// </summary>
        public static double GetUserPreferenceHeight(double distMeters)
        {
            if (SquidPreferences.Instance.GetString(PreferenceItem.Key_Variable_Height) == "ft")
                return distMeters * 3.28084;
            else
                return distMeters;
        }

        //Return the temperature in °C or °F regarding to the user temperature preference
        public static double GetUserPreferenceTemp(double temperature)
        {
            // The input is in Kelvin. Any setting other than "°F" gives Celsius.
            if (SquidPreferences.Instance.GetString(PreferenceItem.Key_Variable_Temp) == "°F")
            {
                return ConversionUnits.Temp_K_to_F(temperature);
            }
            return ConversionUnits.Temp_K_to_C(temperature);
        }

        //Return the wind speed in kn, km/h, mi/h, m/s or bf
        public static double GetUserPreferenceWindSpeed(double speed)
        {
            // An unrecognised setting falls back to knots. km/h, mi/h, m/s and knots are rounded
            // to one decimal, and "bf" to a whole number.
            switch (SquidPreferences.Instance.GetString(PreferenceItem.Key_Variable_Wind_Speed))
            {
                case "km/h":
                    return Math.Round(ConversionUnits.Speed_MPS_to_KPH(speed), 1);
                case "mi/h":
                    return Math.Round(ConversionUnits.Speed_MPS_to_MPH(speed), 1);
                case "m/s":
                    return Math.Round(speed, 1);
                case "bf":
                    return Math.Round(ConversionUnits.Speed_MPS_to_BF(speed), 0);
                default:
                    return Math.Round(ConversionUnits.Speed_MPS_to_KTS(speed), 1);
            }
        }

        //Return the preferred pressure
        public static double GetUserPreferencePressure(double pressure)
        {
            // An unrecognised setting gives hPa rounded to a whole number, so 101325 Pa becomes
            // 1013. "inHg" keeps two decimals.
            switch (SquidPreferences.Instance.GetString(PreferenceItem.Key_Variable_Pressure_Unit))
            {
                case "inHg":
                    return Math.Round(ConversionUnits.Pressure_Pa_to_InchOfMercury(pressure), 2);
                case "Pa":
                    return Math.Round(pressure, 0);
                default:
                    return Math.Round(ConversionUnits.Pressure_Pa_to_hPa(pressure), 0);
            }
        }

        //Convert speed value of to user's speed preference
        public static double GetUserPreferenceSpeed(double speedInMPS)
        {
            // Unlike the wind-speed conversion, an unrecognised setting here returns -1 rather
            // than a fallback unit.
            switch (SquidPreferences.Instance.GetString(PreferenceItem.Key_GPS_SpeedUnit))
            {
                case "kts":
                    return Math.Round(ConversionUnits.Speed_MPS_to_KTS(speedInMPS), 1);
                case "km/h":
                    return Math.Round(ConversionUnits.Speed_MPS_to_KPH(speedInMPS), 1);
                case "mi/h":
                    return Math.Round(ConversionUnits.Speed_MPS_to_MPH(speedInMPS), 1);
                case "m/s":
                    return Math.Round(speedInMPS, 1);
                default:
                    return -1;
            }
        }
    }
}
