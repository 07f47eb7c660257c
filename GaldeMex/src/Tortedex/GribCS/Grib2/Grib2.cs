// Stands in for the missing GRIB2 reader: sections 0-8, grid 3.0, products 4.0/4.8, packing 5.0/5.2/5.3/5.40.
using System;
using System.Collections.Generic;
using System.IO;
using static Tortedex.GribCS.GribBits;

namespace Tortedex.GribCS.Grib2
{
    /// <summary>
    /// Parsed GRIB2 field: the sections met before its data section, plus the GDS and PDS offsets
    /// that Grib2Data.getData needs to decode the values later.
    /// </summary>
    public interface IGrib2Record
    {
        Grib2IndicatorSection Is { get; }
        Grib2IdentificationSection ID { get; }
        Grib2GridDefinitionSection GDS { get; }
        Grib2ProductDefinitionSection PDS { get; }
        Grib2DataRepresentationSection DRS { get; }
        long getGdsOffset();
        long getPdsOffset();
    }

    public class Grib2IndicatorSection
    {
        public int Discipline { get; }
        public long Length { get; }

        internal Grib2IndicatorSection(byte[] b)
        {
            Discipline = b[6];
            // The total length spans the whole message, indicator and end marker included, and
            // scan uses it to step to the next message.
            Length = U(b, 9, 8);
        }
    }

    public class Grib2IdentificationSection
    {
        public long RefTimeT { get; }

        internal Grib2IdentificationSection(byte[] b)
        {
            // Reference time is built from year, month, day, hour, minute and second. PDS template
            // 4.8 measures its forecast time from it.
            RefTimeT = Time(U(b, 13, 2), b[14], b[15], b[16], b[17], b[18]);
        }
    }

    public class Grib2GridDefinitionSection
    {
        public int Nx { get; }
        public int Ny { get; }
        public float Dx { get; }
        public float Dy { get; }
        public double La1 { get; }
        public double Lo1 { get; }
        public double La2 { get; }
        public double Lo2 { get; }
        public int ScanMode { get; }

        internal Grib2GridDefinitionSection(byte[] b)
        {
            int t = (int)U(b, 13, 2);
            // Only template 3.0, a regular latitude/longitude grid, is read. Any other template
            // throws from scan and ends the scan of the whole file.
            if (t != 0) throw new NotSupportedException("GRIB2 grid template 3." + t);
            Nx = (int)U(b, 31, 4);
            Ny = (int)U(b, 35, 4);
            long basic = U(b, 39, 4);
            // Angles are in millionths of a degree unless a basic angle and subdivisions are
            // given, in which case they are in basic/subdivisions degrees. E.g. basic 1 with 1000
            // subdivisions makes k = 1000, so 45500 reads as 45.5.
            double k = basic == 0 || basic == 0xFFFFFFFF ? 1e6 : U(b, 43, 4) / (double)basic;
            double la1 = S(b, 47, 4) / k, la2 = S(b, 56, 4) / k;
            ScanMode = b[71];
            // With bit 0x40 set (rows run south to north), the first and last latitudes swap, so
            // La1 is the northern row in both scan orders.
            bool south = (ScanMode & 0x40) != 0;
            La1 = south ? la2 : la1;
            La2 = south ? la1 : la2;
            Lo1 = S(b, 51, 4) / k;
            Lo2 = S(b, 60, 4) / k;
            Dx = (float)(U(b, 64, 4) / k);
            Dy = (float)(U(b, 68, 4) / k);
        }
    }

    public class Grib2ProductDefinitionSection
    {
        public int ParameterCategory { get; }
        public int ParameterNumber { get; }
        public int ForecastTime { get; }
        public int TypeFirstFixedSurface { get; }
        public double ValueFirstFixedSurface { get; }

        internal Grib2ProductDefinitionSection(byte[] b, long refTime)
        {
            ParameterCategory = b[9];
            ParameterNumber = b[10];
            // The forecast time is the signed count times the unit's hours; e.g. 2 in unit 11
            // gives 12 hours.
            ForecastTime = (int)(S(b, 19, 4) * Hours(b[17]));
            TypeFirstFixedSurface = b[22];
            // A missing surface type, scale factor or value gives level 0. Otherwise the level is
            // value / 10^scale, so 20 with scale 1 gives 2.0.
            bool missing = b[22] == 255 || b[23] == 255 || U(b, 25, 4) == 0xFFFFFFFF;
            ValueFirstFixedSurface = missing ? 0 : S(b, 25, 4) / Math.Pow(10, S(b, 24, 1));
            // For template 4.8, the forecast time becomes the hours from the reference time to the
            // end of the overall interval, so a 0–6 h accumulation reports 6 rather than 0.
            if (U(b, 8, 2) == 8)
                ForecastTime = (int)((Time(U(b, 35, 2), b[36], b[37], b[38], b[39], b[40]) - refTime) / 3600);
        }

        /// <summary>
        /// Hours per unit code; code 13 counts as seconds, and any code not listed counts as hours.
        /// </summary>
        private static double Hours(int unit)
        {
            switch (unit)
            {
                case 0: return 1 / 60.0;
                case 2: return 24;
                case 10: return 3;
                case 11: return 6;
                case 12: return 12;
                case 13: return 1 / 3600.0;
                default: return 1;
            }
        }
    }

    public class Grib2DataRepresentationSection
    {
        public int DataPoints { get; }

        internal Grib2DataRepresentationSection(byte[] b)
        {
            // Number of points that carry values, which can be fewer than Nx·Ny when a bitmap is
            // present.
            DataPoints = (int)U(b, 6, 4);
        }
    }

    internal sealed class Grib2Record : IGrib2Record
    {
        public Grib2IndicatorSection Is { get; set; }
        public Grib2IdentificationSection ID { get; set; }
        public Grib2GridDefinitionSection GDS { get; set; }
        public Grib2ProductDefinitionSection PDS { get; set; }
        public Grib2DataRepresentationSection DRS { get; set; }
        /// <summary>
        /// Byte positions of this field's grid and product sections in the file.
        /// </summary>
        internal long GdsOffset, PdsOffset;
        public long getGdsOffset() => GdsOffset;
        public long getPdsOffset() => PdsOffset;
    }

    public class Grib2Input
    {
        private readonly FileStream fs;
        private readonly List<IGrib2Record> records = new List<IGrib2Record>();

        public Grib2Input(FileStream fs)
        {
            this.fs = fs;
        }

        public int RecordsCount => records.Count;

        public IGrib2Record GetRecord(int i) => records[i];

        public void scan(bool productsOnly, bool oneRecord)
        {
            long pos = 0;
            while ((pos = Find(fs, pos)) >= 0)
            {
                byte[] b0 = Read(fs, pos, 16);
                if (b0[7] != 2) throw new NoValidGribException("not a GRIB2 message at " + pos);
                var ind = new Grib2IndicatorSection(b0);
                Grib2IdentificationSection id = null;
                Grib2GridDefinitionSection gds = null;
                Grib2ProductDefinitionSection pds = null;
                Grib2DataRepresentationSection drs = null;
                // end stops before the 4-byte end marker that closes each message.
                long gdsOff = 0, pdsOff = 0, end = pos + ind.Length - 4;
                // Sections are walked by their 4-byte length and section number. Section 7 closes
                // a field with the sections seen so far, so a message that repeats sections 4 to 7
                // yields one record per field, all sharing the earlier sections. Section 4 takes
                // its reference time from the section 1 already met in that message.
                for (long p = pos + 16; p < end;)
                {
                    byte[] h = Read(fs, p, 5);
                    int len = (int)U(h, 1, 4);
                    switch (h[4])
                    {
                        case 1: id = new Grib2IdentificationSection(Read(fs, p, len)); break;
                        case 3: gds = new Grib2GridDefinitionSection(Read(fs, p, len)); gdsOff = p; break;
                        case 4: pds = new Grib2ProductDefinitionSection(Read(fs, p, len), id.RefTimeT); pdsOff = p; break;
                        case 5: drs = new Grib2DataRepresentationSection(Read(fs, p, len)); break;
                        case 7:
                            records.Add(new Grib2Record { Is = ind, ID = id, GDS = gds, PDS = pds, DRS = drs, GdsOffset = gdsOff, PdsOffset = pdsOff });
                            break;
                    }
                    p += len;
                }
                pos += ind.Length;
            }
            if (records.Count == 0) throw new NoValidGribException("no GRIB2 record");
        }
    }

    public class Grib2Data
    {
        private readonly FileStream fs;

        public Grib2Data(FileStream fs)
        {
            this.fs = fs;
        }

        /// <summary>
        /// Reads the grid again at gdsOffset, and expects sections 5, 6 and 7 to follow the product
        /// section back to back.
        /// </summary>
        public float[] getData(long gdsOffset, long pdsOffset)
        {
            try
            {
                var gds = new Grib2GridDefinitionSection(Section(fs, gdsOffset, 4));
                long p = pdsOffset + U(Read(fs, pdsOffset, 4), 1, 4);
                byte[] drs = Section(fs, p, 4);
                byte[] bms = Section(fs, p += drs.Length, 4);
                byte[] data = Section(fs, p + bms.Length, 4);
                int n = (int)U(drs, 6, 4), t = (int)U(drs, 10, 2), nb = drs[19];
                double[] x;
                // Templates 5.0 (simple), 5.2/5.3 (complex) and 5.40 (JPEG 2000) are unpacked to
                // integers, with nb bits per packed value; any other template fails.
                switch (t)
                {
                    case 0: x = Simple(data, n, nb); break;
                    case 2:
                    case 3: x = Complex(drs, data, n, t); break;
                    case 40: x = Jpeg(data, n, nb); break;
                    default: throw new GribDataException("GRIB2 data template 5." + t);
                }
                // Bitmap indicator 0 means the bitmap is in this section and 255 means there is
                // none. Any other indicator, such as a predefined or previously defined bitmap, is
                // rejected.
                if (bms[5] != 0 && bms[5] != 255) throw new GribDataException("GRIB2 bitmap " + bms[5]);
                // R is the IEEE float stored in the DRS, and 2^E and 10^D come from its signed
                // scale factors; these are the factors of GRIB's (R + X·2^E)/10^D.
                return Grid(x, bms[5] == 0 ? bms : null, 7, gds.Nx, gds.Ny, (gds.ScanMode & 0x40) != 0,
                    BitConverter.Int32BitsToSingle((int)U(drs, 12, 4)), Math.Pow(2, S(drs, 16, 2)), Math.Pow(10, S(drs, 18, 2)));
            }
            catch (Exception e) when (e is not GribDataException)
            {
                // Any other failure is rethrown as GribDataException with the same message, so
                // callers need to catch only one type.
                throw new GribDataException(e.Message);
            }
        }

        private static double[] Simple(byte[] data, int n, int nb)
        {
            var r = new BitReader(data, 6);
            double[] x = new double[n];
            // The n values are read as nb-bit integers, one after another.
            for (int i = 0; i < n; i++) x[i] = r.Get(nb);
            return x;
        }

        private static double[] Complex(byte[] drs, byte[] data, int n, int t)
        {
            // mm is the missing-value management mode. Each of the ng groups has a reference, a
            // width and a length, coded relative to the DRS's width reference, length reference
            // and length increment.
            int nb = drs[19], mm = drs[22], ng = (int)U(drs, 32, 4), wbits = drs[36], lbits = drs[46];
            // Only template 5.3 has spatial differencing: its order, and the octet size ob of each
            // extra descriptor.
            int order = t == 3 ? drs[47] : 0, ob = t == 3 ? drs[48] : 0;
            long i1 = 0, i2 = 0, min = 0;
            // With differencing, the data section first holds the first one or two original values
            // and the overall minimum, ob octets each, before the group data.
            if (order > 0)
            {
                i1 = S(data, 6, ob);
                if (order == 2) i2 = S(data, 6 + ob, ob);
                min = S(data, 6 + order * ob, ob);
            }
            var r = new BitReader(data, 6 + (order > 0 ? order + 1 : 0) * ob);
            long[] refs = new long[ng], w = new long[ng], len = new long[ng];
            for (int g = 0; g < ng; g++) refs[g] = r.Get(nb);
            // GRIB pads each list of group references, widths and lengths to a whole octet, and
            // the Align calls follow that padding.
            r.Align();
            for (int g = 0; g < ng; g++) w[g] = drs[35] + r.Get(wbits);
            r.Align();
            for (int g = 0; g < ng; g++) len[g] = U(drs, 38, 4) + r.Get(lbits) * drs[41];
            r.Align();
            // The last group's length is given in full in the DRS rather than scaled.
            if (ng > 0) len[ng - 1] = U(drs, 43, 4);
            double[] x = new double[n];
            int k = 0;
            for (int g = 0; g < ng; g++)
            {
                // all is the all-ones pattern of the group's width, or of nb bits for a width-0
                // group, whose values all equal its reference. Mode 1 treats all as missing, and
                // mode 2 also treats all minus one as missing; e.g. with width 3, a packed 7
                // becomes NaN.
                long all = w[g] == 0 ? (1L << nb) - 1 : (1L << (int)w[g]) - 1;
                for (long j = 0; j < len[g]; j++)
                {
                    long v = r.Get((int)w[g]), c = w[g] == 0 ? refs[g] : v;
                    x[k++] = mm > 0 && (c == all || mm == 2 && c == all - 1) ? double.NaN : refs[g] + v;
                }
            }
            // Undoing the differencing skips missing points. E.g. with order 1, a first value of
            // 100 and a minimum of -2, stored values 3 and 0 become 101 and 99.
            if (order > 0)
            {
                double p1 = 0, p2 = 0;
                for (int i = 0, c = 0; i < n; i++)
                {
                    if (double.IsNaN(x[i])) continue;
                    // Order 2 predicts each value from twice the last value minus the one before
                    // it, then adds the stored difference and the minimum.
                    x[i] = c == 0 ? i1 : c == 1 && order == 2 ? i2 : x[i] + min + (order == 1 ? p1 : 2 * p1 - p2);
                    p2 = p1;
                    p1 = x[i];
                    c++;
                }
            }
            return x;
        }

        private static double[] Jpeg(byte[] data, int n, int nb)
        {
            // With zero bits per value the field is constant: every packed value is 0, so each
            // point gets R alone.
            if (nb == 0) return new double[n];
            int[] v;
            try
            {
                // The codestream follows the 5-byte section header.
                byte[] stream = new byte[data.Length - 5];
                Array.Copy(data, 5, stream, 0, stream.Length);
                v = new Jpeg2000Decoder().Decode(stream, n);
            }
            catch (Exception e)
            {
                throw new GribDataException("JPEG2000: " + e.Message);
            }
            if (v == null) throw new GribDataException("JPEG2000 decoding failed");
            return Array.ConvertAll(v, i => (double)i);
        }
    }
}
