// Stands in for the missing GRIB1 reader: IS, PDS, GDS type 0, BMS, BDS simple packing.
using System;
using System.Collections.Generic;
using System.IO;
using static Tortedex.GribCS.GribBits;

namespace Tortedex.GribCS.Grib1
{
    /// <summary>
    /// Parsed GRIB1 message, exposing its product and grid sections and the offset of its data
    /// section, which Grib1Data.getData takes to decode the values later.
    /// </summary>
    public interface IGrib1Record
    {
        Grib1ProductDefinitionSection PDS { get; }
        Grib1GridDefinitionSection GDS { get; }
        long DataOffset { get; }
    }

    public class Grib1ProductDefinitionSection
    {
        /// <summary>
        /// For these level types the first level value is the single octet b[10]; every other type
        /// takes the two-octet value.
        /// </summary>
        private static readonly int[] Layers = { 101, 104, 106, 108, 110, 112, 114, 116, 120, 121, 128, 141 };
        private readonly bool bms;
        internal readonly bool Gds;
        public long RefTimeT { get; }
        public int ParameterNumber { get; }
        public int ForecastTime { get; }
        public int LevelValue1 { get; }
        public int LevelType { get; }
        public int DecimalScale { get; }

        internal Grib1ProductDefinitionSection(byte[] b)
        {
            Gds = (b[7] & 0x80) != 0;
            bms = (b[7] & 0x40) != 0;
            ParameterNumber = b[8];
            LevelType = b[9];
            LevelValue1 = Array.IndexOf(Layers, LevelType) >= 0 ? b[10] : (int)U(b, 11, 2);
            // The year is rebuilt from the century octet and the year within that century as
            // (century - 1) × 100 + year.
            RefTimeT = Time((b[24] - 1) * 100 + b[12], b[13], b[14], b[15], b[16], 0);
            int tri = b[20];
            // Time range indicator 10 stores P1 in two octets, indicators 2 to 5 use P2 (the end
            // of the range), and any other uses P1. E.g. indicator 0 with P1 = 6 and unit 11 gives
            // 6 × 6 = 36 hours.
            long p = tri == 10 ? U(b, 19, 2) : tri >= 2 && tri <= 5 ? b[19] : b[18];
            ForecastTime = (int)(p * Hours(b[17]));
            DecimalScale = (int)S(b, 27, 2);
        }

        public bool bmsExists() => bms;

        /// <summary>
        /// Hours per unit of the forecast time-unit code; any code not listed counts as hours.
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
                case 13: return 0.25;
                case 14: return 0.5;
                case 254: return 1 / 3600.0;
                default: return 1;
            }
        }
    }

    public class Grib1GridDefinitionSection
    {
        public int Nx { get; }
        public int Ny { get; }
        public double Dx { get; }
        public double Dy { get; }
        public double La1 { get; }
        public double Lo1 { get; }
        public double La2 { get; }
        public double Lo2 { get; }
        public int ScanMode { get; }

        internal Grib1GridDefinitionSection(byte[] b)
        {
            // A grid of any other type throws NotSupportedException from Parse, which ends scan
            // for the whole file.
            if (b[5] != 0) throw new NotSupportedException("GRIB1 grid type " + b[5]);
            Nx = (int)U(b, 7, 2);
            Ny = (int)U(b, 9, 2);
            ScanMode = b[27];
            // With bit 0x40 set (rows run south to north), the file's first and last latitudes
            // swap, so La1 is the northern row in both scan orders. Angles are stored in
            // thousandths of a degree, so 45500 reads as 45.5.
            bool south = (ScanMode & 0x40) != 0;
            La1 = S(b, south ? 18 : 11, 3) / 1000.0;
            La2 = S(b, south ? 11 : 18, 3) / 1000.0;
            Lo1 = S(b, 14, 3) / 1000.0;
            Lo2 = S(b, 21, 3) / 1000.0;
            Dx = U(b, 24, 2) / 1000.0;
            Dy = U(b, 26, 2) / 1000.0;
        }
    }

    internal sealed class Grib1Record : IGrib1Record
    {
        public Grib1ProductDefinitionSection PDS { get; set; }
        public Grib1GridDefinitionSection GDS { get; set; }
        public long DataOffset { get; set; }
        /// <summary>
        /// Position of the bitmap section, or 0 when the record has none.
        /// </summary>
        internal long BmsOffset;
    }

    public class Grib1Input
    {
        private readonly FileStream fs;
        private readonly List<IGrib1Record> records = new List<IGrib1Record>();

        public Grib1Input(FileStream fs)
        {
            this.fs = fs;
        }

        public int RecordsCount => records.Count;

        public IGrib1Record GetRecord(int i) => records[i];

        public void scan(bool productsOnly, bool oneRecord)
        {
            long pos = 0;
            // Each search starts at the previous message's end, found from the total length in the
            // 8-byte indicator.
            while ((pos = Find(fs, pos)) >= 0)
            {
                byte[] b0 = Read(fs, pos, 8);
                if (b0[7] != 1) throw new NoValidGribException("not a GRIB1 message at " + pos);
                records.Add(Parse(fs, pos));
                pos += U(b0, 5, 3);
            }
            if (records.Count == 0) throw new NoValidGribException("no GRIB1 record");
        }

        internal static Grib1Record Parse(Stream fs, long pos)
        {
            // Sections follow the 8-byte indicator in the order PDS, GDS, optional BMS and then
            // BDS, and each is found by adding the previous section's length.
            byte[] pds = Section(fs, pos + 8, 3), gds = null;
            var pd = new Grib1ProductDefinitionSection(pds);
            if (!pd.Gds) throw new NotSupportedException("GRIB1 record without GDS");
            long p = pos + 8 + pds.Length, bms = 0;
            gds = Section(fs, p, 3);
            p += gds.Length;
            if (pd.bmsExists())
            {
                bms = p;
                p += U(Read(fs, p, 3), 1, 3);
            }
            return new Grib1Record { PDS = pd, GDS = new Grib1GridDefinitionSection(gds), DataOffset = p, BmsOffset = bms };
        }
    }

    public class Grib1Data
    {
        private readonly FileStream fs;

        public Grib1Data(FileStream fs)
        {
            this.fs = fs;
        }

        /// <summary>
        /// Instead of keeping records, this walks messages from the start of the file until one
        /// ends past dataOffset, then parses that message again for its grid and bitmap.
        /// </summary>
        public float[] getData(long dataOffset, int decimalScale, bool bmsExists)
        {
            long pos = 0, len;
            while ((pos = Find(fs, pos)) >= 0 && pos + (len = U(Read(fs, pos, 8), 5, 3)) <= dataOffset) pos += len;
            if (pos < 0) throw new GribDataException("no GRIB1 message holds offset " + dataOffset);
            Grib1Record rec = Grib1Input.Parse(fs, pos);
            byte[] bds = Section(fs, dataOffset, 3), bm = null;
            // Bits 0x80 and 0x40 of the BDS flag octet must both be clear, meaning grid-point data
            // with simple packing.
            if ((bds[3] & 0xC0) != 0) throw new GribDataException("GRIB1 packing other than simple");
            int n = rec.GDS.Nx * rec.GDS.Ny, nb = bds[10];
            // With a bitmap, only points whose bit is set carry a packed value; e.g. a 3 × 2 grid
            // with bits 110101 stores 4 values.
            if (bmsExists)
            {
                bm = Section(fs, rec.BmsOffset, 3);
                if (U(bm, 5, 2) != 0) throw new GribDataException("GRIB1 predefined bitmap");
                var br = new BitReader(bm, 7);
                int set = 0;
                for (int i = 0; i < n; i++) set += (int)br.Get(1);
                n = set;
            }
            var r = new BitReader(bds, 12);
            double[] x = new double[n];
            for (int i = 0; i < n; i++) x[i] = r.Get(nb);
            long ibm = U(bds, 7, 4);
            // The reference value R is an IBM single-precision float: a sign bit, a 7-bit base-16
            // exponent biased by 64, and a 24-bit fraction. E.g. 0x42640000 gives 16² × 0.390625 =
            // 100.
            double rv = ((ibm >> 31) != 0 ? -1 : 1) * (ibm & 0xFFFFFF) / 16777216.0 * Math.Pow(16, ((ibm >> 24) & 0x7F) - 64);
            // Passes R, 2^E and 10^D, the factors of GRIB's (R + X·2^E)/10^D, together with the
            // bitmap and the row-order flag.
            return Grid(x, bm, 7, rec.GDS.Nx, rec.GDS.Ny, (rec.GDS.ScanMode & 0x40) != 0, rv, Math.Pow(2, S(bds, 5, 2)), Math.Pow(10, decimalScale));
        }
    }
}
