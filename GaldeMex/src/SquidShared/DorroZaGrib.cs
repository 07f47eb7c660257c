/*
 * Opens one GRIB file and answers questions about it: which forecast steps and variables it holds,
 * which grid cell a coordinate falls in, and a variable's values at one point over time or over
 * the whole grid at one step. Records are matched to stored Variables through
 * GetVariableFromRecord, which compares level type, level value and parameter label against
 * ISquidTable<Variable>.All. Step times are built as the run time plus the record's forecast hours
 * times 3600 seconds. Two-parameter variables are combined into speed and direction with GetSpeed
 * and GetDirection. The value -9999 marks a missing value throughout.
 */
using Tortedex.GribCS;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SquidShared
{
    public class DorroZaGrib
    {
        public string FileName;
        public string Filepath = "";
        public GribInput GribInput { get; private set; }

        /// <summary>
        /// The file is read here, and the stream is closed when the using block ends. All later
        /// methods work only through GribInput and never reopen the path.
        /// </summary>
        public DorroZaGrib(string filepath)
        {
            Filepath = filepath;
            using (FileStream fs = File.Open(filepath, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
                GribInput = new GribInput(fs, filepath);
				// Keeps the text after the last '/'. If the name has no '/', LastIndexOf gives -1
				// and the whole name is kept.
				FileName = fs.Name.Substring(fs.Name.LastIndexOf('/') + 1);
                fs.Close();
			}
        }

        /// <summary>
        /// Returns distinct step times in ascending order. For example, a run at 00:00 with records
        /// at forecast hours 6, 0 and 6 yields [00:00, 06:00].
        /// </summary>
        public List<DateTime> GetListOfSteps()
        {
            List<DateTime> listOfSteps = new List<DateTime>();
            for (int i = 0; i < this.GribInput.GetRecordCount(); i++)
            {
                // Forecast hours are scaled by 3600 to seconds before being added to the run time.
                DateTime currentDateTime = ConversionUnits.GetDateTimeFromSeconds(this.GribInput.getRunTime() + this.GribInput.GetRecord(i).getForcastTime() * 3600);
                if (!listOfSteps.Contains(currentDateTime))
                {
                    listOfSteps.Add(currentDateTime);
                }
            }
            listOfSteps.Sort();
            return listOfSteps;
        }

        //Return the lower step regarding to the current time
        public DateTime GetCurrentLowerStep()
        {
            //Get the now time in second
            long now = (int)System.DateTime.UtcNow.Subtract(new System.DateTime(1970, 1, 1)).TotalSeconds;
            // Starts at 0, so if no record falls at or before now, the result is whatever
            // GetDateTimeFromSeconds gives for 0.
            long minimumStep = 0;

            for (int i = 0; i < this.GribInput.GetRecordCount(); i++)
            {
                //Get the step in second
                var currentStep = this.GribInput.GetRecord(i).getRefTime() + this.GribInput.GetRecord(i).getForcastTime() * 3600;
                // Keeps the latest step that is not after now.
                if (currentStep <= now && minimumStep < currentStep)
                {
                    minimumStep = currentStep;
                }
            }

            //Return the date time from seconds
            return ConversionUnits.GetDateTimeFromSeconds(minimumStep);
        }

        //Return the upper step regarding to the current time
        public DateTime GetCurrentUpperStep()
        {
            //Get the now time in second
            long now = (int)System.DateTime.UtcNow.Subtract(new System.DateTime(1970, 1, 1)).TotalSeconds;
            // The starting bound is twice now, so any step at or after now is smaller and replaces
            // it. If no such step exists, the bound itself is returned.
            long maximumStep = now*2;

            for (int i = 0; i < this.GribInput.GetRecordCount(); i++)
            {
                var currentStep = this.GribInput.GetRecord(i).getRefTime() + this.GribInput.GetRecord(i).getForcastTime() * 3600;
                // Keeps the earliest step that is not before now. A step exactly at now is
                // returned by both this method and GetCurrentLowerStep.
                if ((currentStep >= now) && (maximumStep > currentStep))
                {
                    maximumStep = currentStep;
                }
            }

            //Return the date time from seconds
            return ConversionUnits.GetDateTimeFromSeconds(maximumStep);
        }

        /// <summary>
        /// A null band returns every record. Otherwise only records whose matched Variable equals
        /// band are kept, which for a two-parameter variable means both component records.
        /// </summary>
        public List<GribRecord> GetListOfRecordByBandType(Variable band)
        {
            List<GribRecord> records = new List<GribRecord>();
            for (int i = 0; i < this.GribInput.GetRecordCount(); i++)
            {
                Variable variable = GetVariableFromRecord(this.GribInput.GetRecord(i));
                if (band == null || band.Equals(variable))
                {
                    records.Add(this.GribInput.GetRecord(i));
                }
            }
            return records;
        }

        private Variable GetVariableFromRecord(GribRecord record)
        {
            // Level type, level value and the upper-cased parameter label together identify the
            // variable. A record matches through either Param1 or Param2, and the result is null
            // when nothing matches.
            int typeLevel = record.getTypeFirstFixedSurface();
            int level = record.getValueFirstFixedSurface();
            string param = record.getBandTypeLabel().ToUpper();

            return ISquidTable<Variable>.All.Where(t => t.Level == level && t.TypeLevel == typeLevel && (t.Param1 == param || t.Param2 == param)).FirstOrDefault();
        }

        /// <summary>
        /// step is compared with the raw forecast hours of each record, not with a DateTime.
        /// </summary>
        public List<GribRecord> GetListOfRecordByStep(int step)
        {
            List<GribRecord> records = new List<GribRecord>();
            for (int i = 0; i < this.GribInput.GetRecordCount(); i++)
            {
                if (this.GribInput.GetRecord(i).getForcastTime() == step) {
                    records.Add(this.GribInput.GetRecord(i));
                }
            }
            return records;
        }

        #region Get direction & speed
        /// <summary>
        /// Returns a direction in degrees from the two vector components. Atan only spans half the
        /// circle, so a negative ugrd shifts the result by 180 degrees.
        /// </summary>
        public static double GetDirection(double vgrd, double ugrd)
        {
            double direction = 270 - Math.Atan(vgrd / ugrd) * 180.0 / Math.PI % 360;

            if (ugrd < 0)
            {
                direction -= 180;
            }

            return direction;
        }

        public static double GetSpeed(double vgrd, double ugrd)
        {
            // Magnitude of the vector; for example, components 3 and 4 give 5.
            return Math.Sqrt(vgrd * vgrd + ugrd * ugrd);
        }
        #endregion

        //Get the position in the matrix int the GRIB data with specific coordinates
        public int[] Get2dPositionDataWithCoordinates(double latitude, double longitude)
        {
            // The bounds are widened by one resolution step to the south and east before the test,
            // so points inside the last row or column of cells still count as inside.
            Area areaOfGrib = new Area(this.GribInput.getUpperLeftLatitude(),
                    this.GribInput.getUpperLeftLongitude(),
                    this.GribInput.getLowerRightLatitude() - this.GribInput.getLatResolution(),
                    this.GribInput.getLowerRightLongitude() + this.GribInput.getLongResolution());

            if (!areaOfGrib.IsPointInArea(latitude, longitude))
            {
                return null;
            }

            double upperLeftLatitude = this.GribInput.getUpperLeftLatitude();
            double latResolution = this.GribInput.getLatResolution();
            // Row index is the number of whole resolution steps from the top edge. For example,
            // top 50, point 48.6 and resolution 0.5 give floor(2.8) = 2.
            int positionLat = (int)Math.Floor(Math.Abs(upperLeftLatitude - latitude) / latResolution);
            
            //Convert negative longitude
            double upperLeftLongitude = this.GribInput.getUpperLeftLongitude() > 180 ? this.GribInput.getUpperLeftLongitude() - 360 : this.GribInput.getUpperLeftLongitude();

            double longResolution = this.GribInput.getLongResolution();

            //Same for the longitude convert negative longitude
            double deltaLon;
            // A point west of the left edge is treated as having wrapped past 180, so 360 is added
            // first. For example, edge 170 and point -175 give |170 - 185| = 15.
            if (longitude < upperLeftLongitude)
            {
                deltaLon = Math.Abs(upperLeftLongitude - (longitude + 360));
            }
            else {
                deltaLon = Math.Abs(upperLeftLongitude - longitude);
            }
            
            int positionLon = (int)Math.Floor(deltaLon / longResolution);

            return new int[] { positionLat, positionLon };
        }

        public int GetPositionDataWithCoordinates(double latitude, double longitude)
        {
            int[] arrayLatLon = this.Get2dPositionDataWithCoordinates(latitude, longitude);
            if(arrayLatLon == null)
            {
                return -1;
            }
            // Row-major flat index: row times row length plus column. Row 2 and column 3 with an X
            // size of 10 give 23. Points outside the grid give -1.
            return arrayLatLon[0]* this.GribInput.getDataMatrixXSize() + arrayLatLon[1];
        }

        //Get the meteogram of a band for specific coordinates
        public Meteogram GetMeteogram(double latitude, double longitude, Variable variable, List<DateTime> listOfSteps = null)
        {
            // A point outside the grid returns this empty meteogram.
            Meteogram meteogram = new Meteogram(variable);

            int positionData = this.GetPositionDataWithCoordinates(latitude, longitude);

            if(positionData == -1)
            {
                return meteogram;
            }

            List<GribRecord> records = this.GetListOfRecordByBandType(variable);
            // Without a step list, every step in the file is used.
            listOfSteps = listOfSteps == null ? GetListOfSteps() : listOfSteps;

            foreach (DateTime step in listOfSteps)
            {
                MeteogramItem item;

                // Finds the Param1 record for this step at the variable's level type and level. A
                // step with no such record adds no item.
                GribRecord record = records.Find(x =>
                {
                    if (ConversionUnits.GetDateTimeFromSeconds(this.GribInput.getRunTime() + x.getForcastTime() * 3600) == step)
                    {
                        if (x.getBandTypeLabel().ToUpper().Equals(variable.Param1))
                        {
                            if (x.getTypeFirstFixedSurface().Equals(variable.TypeLevel))
                            {
                                return x.getValueFirstFixedSurface().Equals(variable.Level);
                            }
                        }
                    }
                    return false;
                });

                if (record != null)
                {
                    double value = record.getValues()[positionData];

                    if (variable.HasTwoParam)
                    {
                        // Looks up the Param2 component for the same step and level. If it is
                        // absent, value2 becomes -9999 and the item is marked undefined.
                        double value2 = records.Find(x =>
                        {
                            if (ConversionUnits.GetDateTimeFromSeconds(GribInput.getRunTime() + x.getForcastTime() * 3600) == step)
                            {
                                if (x.getBandTypeLabel().ToUpper().Equals(variable.Param2))
                                {
                                    if (x.getTypeFirstFixedSurface().Equals(variable.TypeLevel))
                                    {
                                        return x.getValueFirstFixedSurface().Equals(variable.Level);
                                    }
                                }
                            }
                            return false;
                        })?.getValues()[positionData] ?? -9999;

                        double speed = GetSpeed(value, value2);
                        // Arguments are ordered so GetDirection always gets the component whose
                        // parameter starts with "V" first, whichever of Param1 or Param2 holds it.
                        double direction = variable.Param1.ToUpper().StartsWith("V") ? GetDirection(value, value2) : GetDirection(value2, value);
                        // The item counts as defined only when neither component is -9999.
                        item = new MeteogramItem(step, variable, value != -9999 && value2 != -9999, speed, direction);
                    }
                    else
                    {
                        item = new MeteogramItem(step, variable, value != -9999, value);
                    }
                    meteogram.Add(item);
                }
            }

            meteogram.Sort();

            return meteogram;
        }

        //Return an array of data with coordinates
        public FormatedDataItem[,] GetFormatedDataValues(Variable variable, DateTime step)
        {
            List<GribRecord> records = this.GetListOfRecordByBandType(variable);

            // A record must match the step, its matched variable and the Param1 label. record2
            // below does the same for Param2.
            GribRecord record = records.Find(x => ConversionUnits.GetDateTimeFromSeconds(GribInput.getRunTime() + x.getForcastTime() * 3600) == step && GetVariableFromRecord(x).Equals(variable) && x.getBandTypeLabel().ToUpper().Equals(variable.Param1));
            GribRecord record2 = null;

            if (variable.HasTwoParam)
            {
                record2 = records.Find(x => ConversionUnits.GetDateTimeFromSeconds(GribInput.getRunTime() + x.getForcastTime() * 3600) == step && GetVariableFromRecord(x).Equals(variable) && x.getBandTypeLabel().ToUpper().Equals(variable.Param2));
            }

            float[] values = record == null ? null : record.getValues();
            float[] values2 = record2 == null ? null : record2.getValues();

            // The grid is rows by columns (Y by X), and the flat values fill it row by row.
            FormatedDataItem[,] returnedValues = new FormatedDataItem[GribInput.getDataMatrixYSize(), GribInput.getDataMatrixXSize()];

            if(record == null)
            {
                // With no Param1 record for this step, every cell becomes an undefined item that
                // carries only its coordinates.
                values = new float[returnedValues.Length];
                for(int i = 0; i < values.Length; i++)
                {
                    values[i] = -9999;
                }
            }

            for (int i = 0; i < values.Length; i++)
            {
                // Cell-centre latitude: half a cell below the top of row i / X. With top 50,
                // resolution 0.5, X size 10 and i = 23, the row is 2 and the latitude is 50 - 2.5
                // * 0.5 = 48.75.
                double latitude = GribInput.getUpperLeftLatitude() - (0.5 + i / GribInput.getDataMatrixXSize()) * GribInput.getLatResolution();
                //Convert negative longitude
                double longitude = (GribInput.getUpperLeftLongitude() > 180 ? GribInput.getUpperLeftLongitude() - 360 : GribInput.getUpperLeftLongitude()) + (i % GribInput.getDataMatrixXSize() + 0.5) * GribInput.getLongResolution();
                int yIndex = i / GribInput.getDataMatrixXSize();
                int xIndex = i % GribInput.getDataMatrixXSize();

                double v = values[i];
                if (v == -9999)
                {
                    returnedValues[yIndex, xIndex] = new FormatedDataItem(latitude, longitude);
                }
                else
                {
                    // When a second component exists, the cell holds speed and direction instead
                    // of the raw value.
                    if (record2 != null)
                    {
                        double v2 = values2[i];
                        double speed = GetSpeed(v, v2);
                        double direction = variable.Param1.ToUpper().StartsWith("V") ? GetDirection(v, v2) : GetDirection(v2, v);
                        returnedValues[yIndex, xIndex] = new FormatedDataItem(latitude, longitude, speed, direction);
                    }
                    else
                    {
                        returnedValues[yIndex, xIndex] = new FormatedDataItem(latitude, longitude, v);
                    }
                }
            }
            return returnedValues;
        }

        //Return the list of available variables
        public List<Variable> GetListOfAvailableBand()
        {
            // Each matched variable appears once, in record order, and only if
            // Catalog.ListOfExistingBand holds it. This needs PrepareCatalog to have run.
            List<Variable> returnedBandList = new List<Variable>();

            for (int i = 0; i < this.GribInput.GetRecordCount(); i++)
            {
                // Null when the record matches no stored variable; such records are skipped.
                Variable variable = GetVariableFromRecord(this.GribInput.GetRecord(i));

                //Not the same speed for each parameter of a wind, so the record has to exist in database to be added
                if (variable != null && !returnedBandList.Contains(variable) && Catalog.ListOfExistingBand.Contains(variable))
                {
                    returnedBandList.Add(variable);
                }
            }
            return returnedBandList;
        }

        //Convert the array of the data to 2 dimensional value
        private float[,] ConvertValuesToTwoDimensionValues(float[] values)
        {
            float[,] returnedValues = new float[GribInput.getDataMatrixYSize(), GribInput.getDataMatrixXSize()];
            int yIndex = 0, xIndex = 0;
            for (int i = 0; i < values.Length; ++i)
            {
                // When the column index reaches the row length, the value starts the next row at
                // column 0.
                if (xIndex < returnedValues.GetLength(1))
                {
                    returnedValues[yIndex, xIndex] = values[i];
                    xIndex++;
                }
                else
                {
                    yIndex++;
                    xIndex = 0;
                    returnedValues[yIndex, xIndex] = values[i];
                }
            }
            return returnedValues;
        }
    }
}
