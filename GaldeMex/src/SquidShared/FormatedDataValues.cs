/*
 * Holds a grid of FormatedDataItem cells for one variable and one GRIB file, and cuts out the part
 * of it that falls inside a requested area. A FormatedDataItem is one cell: its centre coordinates
 * plus either a value (and a direction for vector variables), or IsDefined false when the source
 * had no value. FormatedDataValues takes its Values grid by assignment after construction, shaped
 * like the array DorroZaGrib.GetFormatedDataValues returns. It relies on its DorroZaGrib reference
 * for grid size, resolution and coordinate-to-cell mapping. GetDisplayCount yields the
 * intersection area that the GetIntersectionValues overloads turn into a sub-grid, sampled every
 * step cells.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SquidShared
{
    public class FormatedDataItem
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Value { get; set; }
        public double Direction { get; set; }
        public bool IsDefined { get; set; }

        /// <summary>
        /// Always defined. Direction defaults to 0 for scalar variables.
        /// </summary>
        public FormatedDataItem(double latitude, double longitude, double value, double direction = 0)
        {
            this.Latitude = latitude;
            this.Longitude = longitude;
            this.Value = value;
            this.Direction = direction;
            this.IsDefined = true;
        }

        /// <summary>
        /// Marks the cell as having no data. Value and Direction keep their default of 0.
        /// </summary>
        public FormatedDataItem(double latitude,double longitude)
        {
            this.Latitude = latitude;
            this.Longitude = longitude;
            this.IsDefined = false;
        }
    }

    public class FormatedDataValues
    {
        public Variable Variable { get; private set; }

        /// <summary>
        /// Indexed [row, column] and null until assigned. Every method that reads cells needs it
        /// set first.
        /// </summary>
        public FormatedDataItem[,] Values;

        public DorroZaGrib DorroZaGrib;

        public FormatedDataValues(Variable variable, DorroZaGrib dorroZaGrib)
        {
            Variable = variable;
            DorroZaGrib = dorroZaGrib;
        }

        /// <summary>
        /// Copies references, so the new object shares the same Values array and DorroZaGrib as
        /// other.
        /// </summary>
        public FormatedDataValues(FormatedDataValues other)
        {
            this.DorroZaGrib = other.DorroZaGrib;
            this.Values = other.Values;
            this.Variable = other.Variable;
        }

        /// <summary>
        /// Counts the grid cells in the overlap between the file's area and projection: rows times
        /// columns, each found as the overlap size divided by the resolution. For example, 10 by 20
        /// degrees at 0.5 gives 20 * 40 = 800. Abs makes the sign of the differences irrelevant.
        /// When getIntersectionArea returns null, the count is 0.
        /// </summary>
        public int GetDisplayCount(Area projection, out Area intersection)
        {
            Area area = new Area(this.DorroZaGrib.GribInput.getUpperLeftLatitude(), 
                this.DorroZaGrib.GribInput.getUpperLeftLongitude(),
                this.DorroZaGrib.GribInput.getLowerRightLatitude(),
                this.DorroZaGrib.GribInput.getLowerRightLongitude());

            intersection = area.getIntersectionArea(projection);
            if(intersection != null)
            {
                int displayCountLat = (int) ((intersection.nwLat - intersection.seLat) / this.DorroZaGrib.GribInput.getLatResolution());
                int displayCountLon = (int) ((intersection.nwLon - intersection.seLon) / this.DorroZaGrib.GribInput.getLongResolution());
                return Math.Abs(displayCountLat * displayCountLon);
            }
            return 0;
        }

        public int[] GetPositionDataWithCoordinates(double latitude, double longitude)
        {
            // Null when the point lies outside the file's grid.
            return this.DorroZaGrib.Get2dPositionDataWithCoordinates(latitude, longitude);
        }

        public int GetDataMatrixXSize()
        {
            return this.DorroZaGrib.GribInput.getDataMatrixXSize();
        }

        public int GetDataMatrixYSize()
        {
            return this.DorroZaGrib.GribInput.getDataMatrixYSize();
        }

        public float GetLatResolution()
        {
            return this.DorroZaGrib.GribInput.getLatResolution();
        }

        public float GetLongResolution()
        {
            return this.DorroZaGrib.GribInput.getLongResolution();
        }

        public FormatedDataItem[,] GetIntersectionValues(Area intersection, int step = 1)
        {
            // A null intersection gives null, and so does either corner falling outside the grid.
            if (intersection == null) return null;

            int[] arrayNorthWest = GetPositionDataWithCoordinates(intersection.nwLat, intersection.nwLon);
            int[] arraySouthEast = GetPositionDataWithCoordinates(intersection.seLat, intersection.seLon);

            if (arrayNorthWest == null || arraySouthEast == null) return null;

            // Output size: the first dimension comes from the row span, the second from the column
            // span, each divided by step plus one. For example, rows 2 to 10 with step 2 give |2 -
            // 10 + 1| / 2 + 1 = 4, matching visits to rows 2, 4, 6 and 8.
            int lonDisplayCount = Math.Abs(arrayNorthWest[0] - arraySouthEast[0] + 1) / step + 1;
            int latDisplayCount = Math.Abs(arrayNorthWest[1] - arraySouthEast[1] + 1) / step + 1;

            int indexLon = 0;
            int indexLat = 0;
            FormatedDataItem[,] returnedValues = new FormatedDataItem[lonDisplayCount,latDisplayCount];

            // The loop bounds are exclusive, so the south-east row and column are not copied.
            // Slots the loop does not reach remain null.
            for (int i = arrayNorthWest[0]; i < arraySouthEast[0]; i += step)
            {
                for (int j = arrayNorthWest[1]; j < arraySouthEast[1]; j += step)
                {
                    returnedValues[indexLon, indexLat] = Values[i, j];
                    indexLat++;
                }
                indexLat = 0;
                indexLon++;
            }
            return returnedValues;

        }

        /// <summary>
        /// Uses the same sampling as the overload above but returns plain numbers, passed through
        /// conversionFunc when one is given. Unreached slots stay 0.
        /// </summary>
        public float[,] GetIntersectionValues(Area intersection, Func<double, double> conversionFunc, int step = 1)
        {
            if (intersection == null) return null;

            int[] arrayNorthWest = GetPositionDataWithCoordinates(intersection.nwLat, intersection.nwLon);
            int[] arraySouthEast = GetPositionDataWithCoordinates(intersection.seLat, intersection.seLon);

            if (arrayNorthWest == null || arraySouthEast == null) return null;

            int lonDisplayCount = Math.Abs(arrayNorthWest[0] - arraySouthEast[0] + 1) / step + 1;
            int latDisplayCount = Math.Abs(arrayNorthWest[1] - arraySouthEast[1] + 1) / step + 1;

            int indexLon = 0;
            int indexLat = 0;
            float[,] returnedValues = new float[lonDisplayCount, latDisplayCount];

            for (int i = arrayNorthWest[0]; i < arraySouthEast[0]; i += step)
            {
                for (int j = arrayNorthWest[1]; j < arraySouthEast[1]; j += step)
                {
                    if (conversionFunc == null)
                    {
                        // Undefined cells read as their stored Value, which is 0 for items made
                        // with the coordinates-only constructor.
                        returnedValues[indexLon, indexLat] = (float)Values[i, j].Value;
                    }
                    else {
                        returnedValues[indexLon, indexLat] = (float)conversionFunc(Values[i, j].Value);
                    }
                    indexLat++;
                }
                indexLat = 0;
                indexLon++;
            }
            return returnedValues;
        }

        /// <summary>
        /// Ignores intersection and samples the whole Values grid from [0, 0]. It also collects
        /// distinct longitudes (X) and latitudes (Y) in the order they are first seen.
        /// </summary>
        public double[,] GetAllValuesWithCoordinates(Area intersection, Func<double, double> conversionFunc, out List<double> XCoordinates, out List<double> YCoordinates, int step = 1)
        {
            int[] arrayNorthWest = new int[2];
            // Bounds are the full grid sizes, so with exclusive loops every cell at a step
            // position is visited.
            int[] arraySouthEast = {Values.GetLength(0), Values.GetLength(1)};

            int lonDisplayCount = Math.Abs(arrayNorthWest[0] - arraySouthEast[0] + 1) / step + 1;
            int latDisplayCount = Math.Abs(arrayNorthWest[1] - arraySouthEast[1] + 1) / step + 1;

            int indexLon = 0;
            int indexLat = 0;
            double[,] returnedValues = new double[lonDisplayCount, latDisplayCount];
            XCoordinates = new List<double>();
            YCoordinates = new List<double>();

            for (int i = arrayNorthWest[0]; i < arraySouthEast[0]; i += step)
            {
                for (int j = arrayNorthWest[1]; j < arraySouthEast[1]; j += step)
                {
                    if (conversionFunc == null)
                    {
                        returnedValues[indexLon, indexLat] = Values[i, j].Value;
                    }
                    else
                    {
                        returnedValues[indexLon, indexLat] = conversionFunc(Values[i, j].Value);
                    }

                    // Each coordinate is added once. Contains scans the list, so each check grows
                    // with the number of coordinates already collected.
                    if(!XCoordinates.Contains(Values[i, j].Longitude))
                    {
                        XCoordinates.Add(Values[i, j].Longitude);
                    }
                    if (!YCoordinates.Contains(Values[i, j].Latitude))
                    {
                        YCoordinates.Add(Values[i, j].Latitude);
                    }
                    indexLat++;
                }

                indexLat = 0;
                indexLon++;
            }
            return returnedValues;
        }


    }
}
