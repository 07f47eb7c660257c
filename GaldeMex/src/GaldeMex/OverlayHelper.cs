/*
 * Builds, for each variable, a 4000-entry lookup table that turns a data value into an
 * interpolated color, a percentile of gradient stops passed and the value itself, and interpolates
 * grid data at a coordinate. LoadGradient must run for a variable before GetColor, GetPercentile
 * or GetGradientLevels, which read the static dictionaries it fills and throw KeyNotFoundException
 * otherwise. GetRoundedValue and GetRoundedDirection find the grid cell returned for a point, take
 * the three neighbours on the point's side and blend the four bilinearly. They return null when
 * the point is off-grid, a corner is undefined or anything throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NGraphics;
using SquidShared;

namespace GaldeMex
{
    public static class OverlayHelper
    {
        /// <summary>
        /// Number of table entries. LoadGradient scales by 3999 so that the last stop lands on
        /// index 3999, the final entry.
        /// </summary>
        static double gradientSize = 4000;
        /// <summary>
        /// Per variable: table index to (color, percentile of stops passed, converted value at that
        /// index).
        /// </summary>
        static Dictionary<Variable, Dictionary<int, Tuple<Color, int, double>>> precomputedGradients = new Dictionary<Variable, Dictionary<int, Tuple<Color, int, double>>>();
        /// <summary>
        /// Per variable: (first converted stop value, table entries per unit of converted value),
        /// used to turn a value into a table index.
        /// </summary>
        static Dictionary<Variable, Tuple<double, double>> mappingGradients = new Dictionary<Variable, Tuple<double, double>>();
        /// <summary>
        /// Per variable: the converted stop values, in order of raw value.
        /// </summary>
        static Dictionary<Variable, double[]> levelGradients = new Dictionary<Variable, double[]>();

        public static void LoadGradient(Variable inVariable)
        {
            // Loading is cached per variable, so a second call does nothing and the converter and
            // gradient seen on the first call stay in effect.
            if (precomputedGradients.ContainsKey(inVariable) == false)
            {
                if (inVariable.Converter == null)
                {
                    // A null converter is replaced with the identity and written back onto the
                    // variable.
                    inVariable.Converter = Identity;
                }

                // Levels are sorted by raw VAL before conversion, so a decreasing converter yields
                // descending levels. The table below is sorted by converted value instead.
                levelGradients.Add(inVariable, inVariable.GetGradient().Colors.OrderBy(t => t.VAL).Select(t => inVariable.Converter(t.VAL)).ToArray());

                precomputedGradients.Add(inVariable, new Dictionary<int, Tuple<Color, int, double>>());
                var consideredColors = inVariable.GetGradient().Colors.OrderBy(t => inVariable.Converter(t.VAL)).ToList();
                // The stops' alpha is used only when at least one stop is translucent. Otherwise
                // every entry is forced opaque.
                var colorsHaveAlpha = consideredColors.Where(t => t.A < 255).FirstOrDefault() != null;

                var startValue = consideredColors.Select(t => inVariable.Converter(t.VAL)).First();

                // Maps the converted range onto indices 0..3999. For example, stops converting to
                // 0 and 40 give a scale of 99.975, so the value 20 maps to index 1999. An empty
                // gradient makes First throw.
                var gradientScale = 3999.0 / (consideredColors.Select(t => inVariable.Converter(t.VAL)).Last() - startValue);
                mappingGradients.Add(inVariable, new Tuple<double, double>(startValue, gradientScale));

                ColVal previous = consideredColors[0];
                int gradientMaxIndex = consideredColors.Count() - 1;
                // previous is the stop below the current value and consideredColors[0] the stop
                // above. gradientIndex counts the stops passed and becomes the percentile.
                int gradientIndex = 0;
                for (int i = 0; i < gradientSize; i++)
                {
                    var thisValue = i / gradientScale + startValue;

                    // Check if we keep the lower end color
                    if (inVariable.Converter(consideredColors[0].VAL) < thisValue && consideredColors.Count > 1)
                    {
                        // When the value passes the lowest remaining stop, that stop becomes the
                        // lower end. At most one stop is passed per entry, and the last stop is
                        // never removed, so consideredColors[0] always exists.
                        previous = consideredColors[0];
                        consideredColors.RemoveAt(0);
                        gradientIndex++;
                    }

                    var colorSpan = Math.Abs(inVariable.Converter(previous.VAL) - inVariable.Converter(consideredColors[0].VAL));
                    // ratio is the distance to the upper stop over the span, so 1 gives the lower
                    // stop's color and 0 the upper one's. For example, stops at 10 and 20 with
                    // value 12.5 give 0.75. Stops with equal values give 1.
                    double ratio = colorSpan == 0 ? 1 : Math.Abs(thisValue - inVariable.Converter(consideredColors[0].VAL)) / colorSpan;

                    var valueR = previous.R * ratio + consideredColors[0].R * (1 - ratio);
                    var valueG = previous.G * ratio + consideredColors[0].G * (1 - ratio);
                    var valueB = previous.B * ratio + consideredColors[0].B * (1 - ratio);
                    // The blended alpha is halved, so translucent gradients draw at half the
                    // stops' opacity. Opaque gradients are set to 255 below.
                    var alphaValue = (previous.A * ratio + consideredColors[0].A * (1 - ratio)) / 2;

                    if (colorsHaveAlpha == false)
                    {
                        alphaValue = 255;
                    }

                    // Create a tupple for a coded color, the percentile, and the actual value
                    precomputedGradients[inVariable].Add(i,
                        new Tuple<Color, int, double>(new Color(valueR / 255, valueG / 255, valueB / 255, alphaValue / 255),
                            (int)(gradientIndex * 100.0 / gradientMaxIndex),
                            thisValue));
                }
            }
        }

        static double Identity(double a)
        {
            return a;
        }

        /// <summary>
        /// Returns the stored array itself. Throws for a variable that has not been loaded.
        /// </summary>
        public static double[] GetGradientLevels(Variable inVar)
        {
            return levelGradients[inVar];
        }

        static Tuple<Color, int, double> GetGradientItem(Variable inVar, double value)
        {
            var g = precomputedGradients[inVar];
            double startValue = mappingGradients[inVar].Item1;
            double scale = mappingGradients[inVar].Item2;
            // The offset times the scale is truncated, then clamped to the table. With start 0 and
            // scale 99.975, the value 50 gives 4998, which is clamped to 3999, and -5 gives -499,
            // which is clamped to 0.
            int index = (int)((value - startValue) * scale);

            if (index < 0)
            {
                index = 0;
            }

            if (index >= g.Count)
            {
                index = g.Count - 1;
            }

            return g[index];
        }


        /// <summary>
        /// The nullable result always holds a value. Only the missing-variable case fails, and it
        /// throws instead.
        /// </summary>
        public static int? GetPercentile(Variable inVar, double value)
        {
            return GetGradientItem(inVar, value).Item2;
        }

        public static Color? GetColor(Variable inVar, double value)
        {
            return GetGradientItem(inVar, value).Item1;
        }

        /// <summary>
        /// Out-of-range cell indices are clamped into the grid before use. xy[0] indexes the first
        /// array dimension and xy[1] the second.
        /// </summary>
        public static double? GetRoundedValue(double lat, double lng, FormatedDataValues values)
        {
            try
            {
                var xy = values.DorroZaGrib.Get2dPositionDataWithCoordinates(lat, lng);
                if (xy == null)
                {
                    return null;
                }

                int xsup = 0;
                int ysup = 0;

                if (xy[0] < 0)
                {
                    xy[0] = 0;
                }

                if (xy[0] >= values.Values.GetLength(0))
                {
                    xy[0] = values.Values.GetLength(0) - 1;
                }

                if (xy[1] < 0)
                {
                    xy[1] = 0;
                }

                if (xy[1] >= values.Values.GetLength(1))
                {
                    xy[1] = values.Values.GetLength(1) - 1;
                }

                var t = values.Values[xy[0], xy[1]];
                // When grid longitudes run past 180 and the query is west of 0, the query is
                // shifted into the 0–360 range; e.g. -10 becomes 350.
                if (t.Longitude > 180 && lng < 0)
                {
                    lng += 360;
                }

                // xsup and ysup step from the found cell toward the point. The signs treat the row
                // index as growing with falling latitude and the column index as growing with
                // rising longitude.
                if (t.Latitude < lat)
                {
                    xsup = -1;
                }

                if (t.Latitude > lat)
                {
                    xsup = +1;
                }

                if (t.Longitude < lng)
                {
                    ysup = +1;
                }

                if (t.Longitude > lng)
                {
                    ysup = -1;
                }

                // At a grid edge the step is dropped, so the neighbours coincide with the found
                // cell and the blend uses edge values only.
                if (xy[0] + xsup < 0 || xy[0] + xsup >= values.Values.GetLength(0))
                {
                    xsup = 0;
                }

                if (xy[1] + ysup < 0 || xy[1] + ysup >= values.Values.GetLength(1))
                {
                    ysup = 0;
                }

                var tx = values.Values[xy[0], xy[1] + ysup];
                var t2x = values.Values[xy[0] + xsup, xy[1] + ysup];
                var tx2 = values.Values[xy[0] + xsup, xy[1]];

                // If any of the four corners is undefined, the result is null rather than a blend
                // of partial data.
                if (t.IsDefined == false ||
                    tx.IsDefined == false ||
                    t2x.IsDefined == false ||
                    tx2.IsDefined == false)
                {
                    return null;
                }

                var dlat = Math.Abs(t2x.Latitude - t.Latitude);
                // ratiolat is the point's distance from the neighbour row over the row gap, so it
                // weights the found cell's row. For example, rows at 10 and 11 with lat 10.25 give
                // 0.75. A zero gap from a dropped step weights both rows equally.
                var ratiolat = dlat == 0 ? 0.5 : Math.Abs(t2x.Latitude - lat) / dlat;

                var dlng = Math.Abs(t2x.Longitude - t.Longitude);
                var ratiolng = dlng == 0 ? 0.5 : Math.Abs(t2x.Longitude - lng) / dlng;

                // val1 blends the two rows in the found cell's column and val2 the two rows in the
                // neighbour column. ratiolng then weights val1 by closeness in longitude.
                var val1 = t.Value * ratiolat + tx2.Value * (1 - ratiolat);
                var val2 = tx.Value * ratiolat + t2x.Value * (1 - ratiolat);

                return val1 * ratiolng + val2 * (1 - ratiolng);
            }
            catch (Exception e)
            {
                // Any exception while reading the grid yields null, the same as an off-grid point.
                return null;
            }
        }

        /// <summary>
        /// Uses the same cells and weights as GetRoundedValue but blends vectors. Each corner's
        /// Value and Direction in degrees become u = Value·sin and v = Value·cos before blending,
        /// so directions such as 359° and 1° average correctly. Returns [u, v], or null in the same
        /// cases.
        /// </summary>
        public static double[] GetRoundedDirection(double lat, double lng, FormatedDataValues values)
        {
            double[] result = new double[2];
            try
            {
                var xy = values.DorroZaGrib.Get2dPositionDataWithCoordinates(lat, lng);
                if (xy == null)
                {
                    return null;
                }

                int xsup = 0;
                int ysup = 0;

                if (xy[0] < 0)
                {
                    xy[0] = 0;
                }

                if (xy[0] >= values.Values.GetLength(0))
                {
                    xy[0] = values.Values.GetLength(0) - 1;
                }

                if (xy[1] < 0)
                {
                    xy[1] = 0;
                }

                if (xy[1] >= values.Values.GetLength(1))
                {
                    xy[1] = values.Values.GetLength(1) - 1;
                }

                var t = values.Values[xy[0], xy[1]];
                if (t.Longitude > 180 && lng < 0)
                {
                    lng += 360;
                }

                if (t.Latitude < lat)
                {
                    xsup = -1;
                }

                if (t.Latitude > lat)
                {
                    xsup = +1;
                }

                if (t.Longitude < lng)
                {
                    ysup = +1;
                }

                if (t.Longitude > lng)
                {
                    ysup = -1;
                }

                if (xy[0] + xsup < 0 || xy[0] + xsup >= values.Values.GetLength(0))
                {
                    xsup = 0;
                }

                if (xy[1] + ysup < 0 || xy[1] + ysup >= values.Values.GetLength(1))
                {
                    ysup = 0;
                }

                var tx = values.Values[xy[0], xy[1] + ysup];
                var t2x = values.Values[xy[0] + xsup, xy[1] + ysup];
                var tx2 = values.Values[xy[0] + xsup, xy[1]];

                if (t.IsDefined == false ||
                    tx.IsDefined == false ||
                    t2x.IsDefined == false ||
                    tx2.IsDefined == false)
                {
                    return null;
                }

                var dlat = Math.Abs(t2x.Latitude - t.Latitude);
                var ratiolat = dlat == 0 ? 0.5 : Math.Abs(t2x.Latitude - lat) / dlat;

                var dlng = Math.Abs(t2x.Longitude - t.Longitude);
                var ratiolng = dlng == 0 ? 0.5 : Math.Abs(t2x.Longitude - lng) / dlng;

                // For example, Value 10 at Direction 90 gives u 10 and v about 0.
                double ut = t.Value * Math.Sin(t.Direction * Math.PI / 180);
                double vt = t.Value * Math.Cos(t.Direction * Math.PI / 180);

                double ux = tx.Value * Math.Sin(tx.Direction * Math.PI / 180);
                double vx = tx.Value * Math.Cos(tx.Direction * Math.PI / 180);

                double u2x = tx2.Value * Math.Sin(tx2.Direction * Math.PI / 180);
                double v2x = tx2.Value * Math.Cos(tx2.Direction * Math.PI / 180);

                double ut2x = t2x.Value * Math.Sin(t2x.Direction * Math.PI / 180);
                double vt2x = t2x.Value * Math.Cos(t2x.Direction * Math.PI / 180);

                var u1 = ut * ratiolat + u2x * (1 - ratiolat);
                var u2 = ux *ratiolat + ut2x *(1-ratiolat);

                var v1 = vt * ratiolat + v2x * (1 - ratiolat);
                var v2 = vx *ratiolat + vt2x *(1-ratiolat);


                var u = u1 * ratiolng + u2 * (1 - ratiolng);
                var v = v1 * ratiolng + v2 * (1 - ratiolng);

                result[0] = u;
                result[1] = v;
            }
            catch (Exception e)
            {
                return null;
            }

            return result;
        }

    }
}
