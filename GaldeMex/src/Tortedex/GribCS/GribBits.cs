// Stands in for the byte and bit helpers the missing GRIB1/GRIB2 readers shared.
using System;
using System.IO;

namespace Tortedex.GribCS
{
    internal static class GribBits
    {
        /// <summary>
        /// Returns the stream offset of the next "GRIB" at or after pos, or -1 at the end of the
        /// stream.
        /// </summary>
        internal static long Find(Stream s, long pos)
        {
            s.Seek(pos, SeekOrigin.Begin);
            int m = 0, c;
            while ((c = s.ReadByte()) >= 0)
            {
                // On a mismatch the count restarts at 1 if the byte is a 'G', so "GGRIB" is still
                // found.
                m = c == "GRIB"[m] ? m + 1 : (c == 'G' ? 1 : 0);
                if (m == 4) return s.Position - 4;
            }
            return -1;
        }

        internal static byte[] Read(Stream s, long pos, int n)
        {
            byte[] b = new byte[n];
            s.Seek(pos, SeekOrigin.Begin);
            // Throws EndOfStreamException when fewer than n bytes remain.
            s.ReadExactly(b);
            return b;
        }

        // Reads a whole section whose length is in its first n octets.
        internal static byte[] Section(Stream s, long pos, int n) => Read(s, pos, (int)U(Read(s, pos, n), 1, n));

        // Octets are numbered from 1 as in the WMO tables.
        internal static long U(byte[] b, int o, int n)
        {
            long v = 0;
            // Big-endian: octets 0x01 0x02 give 258.
            for (int i = 0; i < n; i++) v = v << 8 | b[o - 1 + i];
            return v;
        }

        // Sign and magnitude integer.
        internal static long S(byte[] b, int o, int n)
        {
            // m is the top bit of the field, so octets 0x80 0x05 give -5 and 0x00 0x05 give 5.
            long v = U(b, o, n), m = 1L << (8 * n - 1);
            return (v & m) != 0 ? -(v & (m - 1)) : v;
        }

        internal static long Time(long y, int mo, int d, int h, int mi, int s) =>
            new DateTimeOffset((int)y, mo, d, h, mi, s, TimeSpan.Zero).ToUnixTimeSeconds();

        // Packed values (NaN = missing) to a grid: bitmap, scaling, missing -9999, row 0 north.
        internal static float[] Grid(double[] x, byte[] bm, int bmOctet, int nx, int ny, bool southFirst, double r, double e2, double d10)
        {
            float[] v = new float[nx * ny];
            BitReader br = bm == null ? null : new BitReader(bm, bmOctet);
            // x holds only the present values: a bitmap bit of 1 takes the next one, and a bit of
            // 0 gives -9999.
            int k = 0;
            for (int i = 0; i < v.Length; i++)
            {
                double d = br == null || br.Get(1) == 1 ? x[k++] : double.NaN;
                // With r=100, d=3, e2=2 and d10=10 the value is (100+6)/10 = 10.6.
                v[i] = double.IsNaN(d) ? -9999f : (float)((r + d * e2) / d10);
            }
            if (southFirst)
            {
                // Swaps rows j and ny-1-j. With ny=3, rows 0 and 2 swap and row 1 stays.
                for (int j = 0; j < ny / 2; j++)
                {
                    float[] row = new float[nx];
                    Array.Copy(v, j * nx, row, 0, nx);
                    Array.Copy(v, (ny - 1 - j) * nx, v, j * nx, nx);
                    Array.Copy(row, 0, v, (ny - 1 - j) * nx, nx);
                }
            }
            return v;
        }
    }

    internal sealed class BitReader
    {
        private readonly byte[] b;
        private long bit;

        internal BitReader(byte[] b, int octet)
        {
            this.b = b;
            // Octet 1 is bit 0.
            bit = (octet - 1) * 8L;
        }

        internal long Get(int n)
        {
            long v = 0;
            // Bits run from the most significant end of each byte, so Get(3) on 0b10100000 gives
            // 5.
            for (int i = 0; i < n; i++, bit++) v = v << 1 | (uint)(b[bit >> 3] >> (7 - (int)(bit & 7)) & 1);
            return v;
        }

        /// <summary>
        /// Rounds up to a byte boundary: bit 13 becomes 16, and 16 stays.
        /// </summary>
        internal void Align() => bit = (bit + 7) & ~7L;
    }
}
