/*
 * Reads a GRIB file of either edition through one facade. GribInput probes a stream as edition 2
 * and falls back to edition 1, then answers grid-size, extent, resolution and run-time queries
 * from record 0. GribRecord wraps one record with the file path and reopens that file to decode
 * values when asked. Each wrapper constructor sets one edition field and nulls the other, and
 * every accessor branches on whether the edition 2 field is null. Jpeg2000Decoder unpacks JPEG
 * 2000 data through a native library, and two exception types carry error messages.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Tortedex.GribCS.Grib1;
using Tortedex.GribCS.Grib2;

namespace Tortedex.GribCS
{
    public class GribInput
    {
        private Grib2Input Grib2Input;
        private Grib1Input Grib1Input;

        /// <summary>
        /// File path rather than the stream itself. It is handed to every GribRecord so each record
        /// can reopen the file on its own.
        /// </summary>
        private string gribFs;

        public GribInput(Grib2Input Input, string gribFs)
        {
            Grib2Input = Input;
            Grib1Input = null;
            this.gribFs = gribFs;
        }
        public GribInput(Grib1Input Input, string gribFs)
        {
            Grib1Input = Input;
            Grib2Input = null;
            this.gribFs = gribFs;
        }

        /// <summary>
        /// Any exception from the edition 2 attempt, not only a format mismatch, triggers the
        /// edition 1 attempt. If edition 1 also throws, that exception leaves the constructor.
        /// </summary>
        public GribInput(FileStream fs, string gribFs)
        {
            // Test for Grib 2
            try
            {
                // This local has the same name as the field, so the field is assigned only after
                // scan succeeds. A failed probe therefore leaves the edition 2 field unset.
                Grib2Input Grib2Input = new Grib2Input(fs);
                Grib2Input.scan(false, false);
                this.Grib2Input = Grib2Input;
                this.Grib1Input = null;
                this.gribFs = gribFs;
            }
            catch (Exception)
            {
                // Not grib 2
                fs.Seek(0, SeekOrigin.Begin);
                // The stream was rewound just before this because the failed edition 2 scan may
                // have moved its position.
                Grib1Input grib1Input = new Grib1Input(fs);
                grib1Input.scan(false, false);
                this.Grib2Input = null;
                this.Grib1Input = grib1Input;
                this.gribFs = gribFs;
            }
        }

        /// <summary>
        /// Returns the same value as GetRecordCount.
        /// </summary>
        public int getRecordCount()
        {
            if (Grib2Input != null)
            {
                return Grib2Input.RecordsCount;
            }
            else
            {
                return Grib1Input.RecordsCount;
            }
        }

        /// <summary>
        /// Grid size and the other geometry getters read only record 0, so a file whose records use
        /// different grids reports the first grid.
        /// </summary>
        public int getDataMatrixXSize()
        {
            if (Grib2Input != null)
            {
                return Grib2Input.GetRecord(0).GDS.Nx;
            }
            else
            {
                return Grib1Input.GetRecord(0).GDS.Nx;
            }
        }

        public int getDataMatrixYSize()
        {
            if (Grib2Input != null)
            {
                return Grib2Input.GetRecord(0).GDS.Ny;
            }
            else
            {
                return Grib1Input.GetRecord(0).GDS.Ny;
            }
        }

        public float getLatResolution()
        {
            if (Grib2Input != null)
            {
                return Grib2Input.GetRecord(0).GDS.Dy;
            }
            else
            {
                // Edition 1 stores this value as a non-float type, and the explicit cast narrows
                // it to the float return type.
                return (float)Grib1Input.GetRecord(0).GDS.Dy;
            }
        }

        public float getLongResolution()
        {
            if (Grib2Input != null)
            {
                return Grib2Input.GetRecord(0).GDS.Dx;
            }
            else
            {
                return (float)Grib1Input.GetRecord(0).GDS.Dx;
            }
        }

        public double getUpperLeftLongitude()
        {
            if (Grib2Input != null)
            {
                return Grib2Input.GetRecord(0).GDS.Lo1;
            }
            else
            {
                return Grib1Input.GetRecord(0).GDS.Lo1;
            }
        }

        public double getUpperLeftLatitude()
        {
            if (Grib2Input != null)
            {
                return Grib2Input.GetRecord(0).GDS.La1;
            }
            else
            {
                return Grib1Input.GetRecord(0).GDS.La1;
            }
        }

        public double getLowerRightLongitude()
        {
            if (Grib2Input != null)
            {
                return Grib2Input.GetRecord(0).GDS.Lo2;
            }
            else
            {
                return Grib1Input.GetRecord(0).GDS.Lo2;
            }
        }

        public double getLowerRightLatitude()
        {
            if (Grib2Input != null)
            {
                return Grib2Input.GetRecord(0).GDS.La2;
            }
            else
            {
                return Grib1Input.GetRecord(0).GDS.La2;
            }
        }

        /// <summary>
        /// The reference time comes from the identification section in edition 2 and from the
        /// product definition section in edition 1.
        /// </summary>
        public long getRunTime()
        {
            if (Grib2Input != null)
            {
                return Grib2Input.GetRecord(0).ID.RefTimeT;
            }
            else
            {
                return Grib1Input.GetRecord(0).PDS.RefTimeT;
            }
        }

        /// <summary>
        /// Each call builds a new wrapper around the scanned record, passing the stored path for
        /// later value decoding.
        /// </summary>
        public GribRecord GetRecord(int i)
        {
            if (Grib2Input != null)
            {
                return new GribRecord(Grib2Input.GetRecord(i), gribFs);
            }
            else
            {
                return new GribRecord(Grib1Input.GetRecord(i), gribFs);
            }
        }

        public int GetRecordCount()
        {
            if (Grib2Input != null)
            {
                return Grib2Input.RecordsCount;
            }
            else
            {
                return Grib1Input.RecordsCount;
            }
        }
    }
}

namespace Tortedex.GribCS
{
    public class GribRecord
    {
        private IGrib2Record Grib2Record;
        private IGrib1Record Grib1Record;


        public GribRecord(IGrib2Record record, String gribFs)
        {
            this.Grib2Record = record;
            this.Grib1Record = null;
            this.gribFs = gribFs;
        }
        public GribRecord(IGrib1Record record, String gribFs)
        {
            this.Grib1Record = record;
            this.Grib2Record = null;
            this.gribFs = gribFs;
        }

        /// <summary>
        /// -1 marks an edition 1 record. getBandTypeLabel relies on this value to choose how to
        /// build its Parameter.
        /// </summary>
        public int getDiscipline()
        {
            if (Grib2Record != null)
            {
                return Grib2Record.Is.Discipline;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Also -1 for edition 1, paired with getDiscipline.
        /// </summary>
        public int getParameterCategory()
        {
            if (Grib2Record != null)
            {
                return Grib2Record.PDS.ParameterCategory;
            }
            else
            {
                return -1;
            }
        }

        public int getParameterNumber()
        {
            if (Grib2Record != null)
            {
                return Grib2Record.PDS.ParameterNumber;
            }
            else
            {
                return Grib1Record.PDS.ParameterNumber;
            }
        }

        public int getForcastTime()
        {
            if (Grib2Record != null)
            {
                return Grib2Record.PDS.ForecastTime;
            }
            else
            {
                return Grib1Record.PDS.ForecastTime;
            }
        }

        /// <summary>
        /// The edition 2 value is explicitly narrowed to int. Edition 1 returns its level value as
        /// is.
        /// </summary>
        public int getValueFirstFixedSurface()
        {
            if (Grib2Record != null)
            {
                return (int)Grib2Record.PDS.ValueFirstFixedSurface;
            }
            else
            {
                return Grib1Record.PDS.LevelValue1;
            }
        }

        public int getTypeFirstFixedSurface()
        {
            if (Grib2Record != null)
            {
                return Grib2Record.PDS.TypeFirstFixedSurface;
            }
            else
            {
                return Grib1Record.PDS.LevelType;
            }
        }

        public long getRefTime()
        {
            if (Grib2Record != null)
            {
                return Grib2Record.ID.RefTimeT;
            }
            else
            {
                return Grib1Record.PDS.RefTimeT;
            }
        }

        /// <summary>
        /// Discipline and category both being -1 means an edition 1 record. For example, an edition
        /// 1 record with parameter 11 becomes new Parameter(11), while edition 2 passes number,
        /// category and discipline together. The resulting name is trimmed of surrounding
        /// whitespace.
        /// </summary>
        public String getBandTypeLabel()
        {
            int d = getDiscipline();
            int c = getParameterCategory();
            int p = getParameterNumber();

            Parameter param;

            if (d == -1 && c == -1)
            {
                param = new Parameter(p);
            }
            else
            {
                param = new Parameter(p, c, d);
            }

            return param.Name.Trim();
        }

        /// <summary>
        /// Path set by both constructors and opened by getValues.
        /// </summary>
        public string gribFs;

        /// <summary>
        /// Opens the file anew on every call, read-only and shared for reading so other readers can
        /// keep it open. Edition 2 decodes from the record's GDS and PDS offsets. Edition 1 uses
        /// the data offset, the decimal scale and whether a bitmap section exists.
        /// </summary>
        public float[] getValues()
        {
            float[] dataValues = null;

            using (FileStream fs = new FileStream(gribFs, FileMode.Open, FileAccess.Read, FileShare.Read))
            {

                if (Grib2Record != null)
                {
                    Grib2Data grib2Data = new Grib2Data(fs);
                    try
                    {
                        dataValues = grib2Data.getData(Grib2Record.getGdsOffset(), Grib2Record.getPdsOffset());
                    }
                    catch (GribDataException)
                    {
                        // When decoding fails, callers get a zero-filled array of the declared
                        // point count instead of an exception. Such an array cannot be told apart
                        // from real zero data.
                        dataValues = new float[Grib2Record.DRS.DataPoints];
                    }
                }
                else
                {
                    Grib1Data grib1Data = new Grib1Data(fs);
                    IGrib1Record grib1Record = Grib1Record;
                    dataValues = grib1Data.getData(grib1Record.DataOffset, grib1Record.PDS.DecimalScale,
                            grib1Record.PDS.bmsExists());
                }

                fs.Close();
            }

            return dataValues;
        }

    }
}

namespace Tortedex.GribCS
{
    [ComVisible(false)]
    class Jpeg2000Decoder
    {
        public class JpcDecoder
        {
            /// <summary>
            /// Native entry point. It takes the encoded bytes and their length and writes through
            /// the pointer passed by reference, returning a status where 0 is treated as success.
            /// </summary>
            [DllImport("jpcdecoder.dll")]
            public static extern int dec_jpeg2000(byte[] injpc, int bufsize, ref System.IntPtr outfld);
        }
        /// <summary>
        /// Holds the most recent result and is replaced on each Decode call.
        /// </summary>
        private int[] _decodedData;
        /// <summary>
        /// Throws ArgumentOutOfRangeException for a negative count.
        /// </summary>
        public int[] Decode(byte[] streamBuf, int dataCount)
        {
            if (dataCount < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(dataCount));
            }
            // Marshal.SizeOf(dataCount) is the size of an int, 4 bytes, so 1000 values need 4000
            // bytes. checked makes an overflowing product throw OverflowException instead of
            // wrapping.
            int bufferSize = checked(System.Runtime.InteropServices.Marshal.SizeOf(dataCount) * dataCount);
            _decodedData = new int[dataCount];
            System.IntPtr outf = System.Runtime.InteropServices.Marshal.AllocCoTaskMem(bufferSize);
            int status;
            try
            {
                // Because outf is passed by ref, both the copy and the free in finally use
                // whatever pointer the native call leaves in it.
                status = JpcDecoder.dec_jpeg2000(streamBuf, streamBuf.Length, ref outf);
                // The copy runs before the status is checked, and a nonzero status then discards
                // the copied data by returning null.
                Marshal.Copy(outf, _decodedData, 0, dataCount);
            }
            finally
            {
                // Runs even if the native call or the copy throws, so the unmanaged buffer is
                // released on every path.
                System.Runtime.InteropServices.Marshal.FreeCoTaskMem(outf);
            }
            if (status != 0) _decodedData = null;
            return _decodedData;
        }
    }
}

namespace Tortedex.GribCS
{
    /// <summary>
    /// Inside this namespace the unqualified name resolves to this type instead of
    /// System.NotSupportedException.
    /// </summary>
    [ComVisible(false)]
    [Serializable]
    public sealed class NotSupportedException : Exception
    {
        public NotSupportedException(string msg)
            : base(msg)
        {
        }
    }
}

namespace Tortedex.GribCS
{
    /// <summary>
    /// Carries only a message and adds no members beyond Exception.
    /// </summary>
    [ComVisible(false)]
    [Serializable]
    public sealed class NoValidGribException : Exception
    {
        public NoValidGribException(string msg)
            : base(msg)
        {
        }
    }
}
