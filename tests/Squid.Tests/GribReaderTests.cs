/*
 * Checks that GribInput and its records decode the GRIB fixtures in the test output's data folder.
 * Each test opens a file, compares grid size, bounds and record metadata as tuples, and passes
 * each record's 231 values to Check. Check compares them with a formula over row and column. Other
 * tests cover missing points from bitmaps, accumulation steps, the reference time as Unix seconds,
 * a JPEG2000 record read without a decoder, and non-GRIB or wrong-edition input that must throw.
 */
using System;
using System.IO;
using Tortedex.GribCS;
using Tortedex.GribCS.Grib2;
using Xunit;

namespace Squid.Tests
{
    // Fixtures from make_test_gribs.py: value = base + 100*row + col, 21x11, 50N..40N, 350E..10E.
    public class GribReaderTests
    {
        /// <summary>
        /// Paths are resolved against the test binary folder, so the fixtures must be copied to the
        /// build output under data.
        /// </summary>
        private static string Data(string name) => Path.Combine(AppContext.BaseDirectory, "data", name);

        private static GribInput Open(string name)
        {
            // The stream is disposed as soon as Open returns, so GribInput has to read what it
            // needs while it is being built; the tests below call GetRecord and getValues after
            // that.
            using var fs = new FileStream(Data(name), FileMode.Open, FileAccess.Read);
            return new GribInput(fs, Data(name));
        }

        /// <summary>
        /// There are 231 points, 21 columns by 11 rows, in row order: index i is row i / 21, column
        /// i % 21, so i = 45 is row 2, column 3. An expected -9999 marks a missing point and must
        /// match exactly; any other value passes within 0.06.
        /// </summary>
        private static void Check(float[] v, Func<int, int, double> expected)
        {
            Assert.Equal(231, v.Length);
            for (int i = 0; i < v.Length; i++)
            {
                double e = expected(i / 21, i % 21);
                Assert.True(e == -9999 ? v[i] == -9999f : Math.Abs(v[i] - e) < 0.06, $"point {i}: {v[i]} != {e}");
            }
        }

        [Theory]
        [InlineData("t_simple.grb2")]
        [InlineData("t_complex.grb2")]
        [InlineData("t_spdiff.grb2")]
        [InlineData("t_scan64.grb2")]
        public void Grib2FieldsDecode(string file)
        {
            GribInput g = Open(file);
            Assert.Equal(11, g.getRecordCount());
            Assert.Equal((21, 11, 50.0, 40.0, 350.0, 10.0, 1f, 1f), (g.getDataMatrixXSize(), g.getDataMatrixYSize(),
                g.getUpperLeftLatitude(), g.getLowerRightLatitude(), g.getUpperLeftLongitude(), g.getLowerRightLongitude(),
                g.getLatResolution(), g.getLongResolution()));
            for (int i = 0; i < 11; i++)
            {
                GribRecord r = g.GetRecord(i);
                // Records 0 to 2 are kinds 0 to 2 at step 0; after that the four kinds repeat with
                // step s = (i + 1) / 4 * 3. For example, i = 3 gives kind 0 at step 3, i = 6 gives
                // kind 3 at step 3, i = 7 gives kind 0 at step 6 and i = 10 gives kind 3 at step
                // 6.
                int k = i < 3 ? i : (i - 3) % 4, s = i < 3 ? 0 : (i + 1) / 4 * 3;
                // Each array is indexed by kind, so one tuple holds discipline, category, number,
                // surface type, surface value and forecast time for all four kinds.
                Assert.Equal((0, new[] { 2, 2, 3, 1 }[k], new[] { 2, 3, 1, 8 }[k], new[] { 103, 103, 101, 1 }[k], new[] { 10, 10, 0, 0 }[k], s),
                    (r.getDiscipline(), r.getParameterCategory(), r.getParameterNumber(), r.getTypeFirstFixedSurface(), r.getValueFirstFixedSurface(), r.getForcastTime()));
                // Kind 1 is stored negated, kind 2 is offset by 1e5 and kind 3 is in tenths; each
                // also carries the step s, so records of the same kind still differ by step.
                Check(r.getValues(), (y, x) => new[] { 1 + s + 100 * y + x, -(2 + s + 100 * y + x), 1e5 + s + 100 * y + x, (s + 100 * y + x) / 10.0 }[k]);
            }
        }

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        public void Grib2BitmapGivesMissing(int record)
        {
            GribRecord r = Open("t_bitmap.grb2").GetRecord(record);
            Assert.Equal((10, 3, 0), (r.getDiscipline(), r.getParameterCategory(), r.getParameterNumber()));
            // Rows 3 to 5 and columns 8 to 12, 15 points in all, are cleared by the bitmap and
            // must come back as -9999.
            Check(r.getValues(), (y, x) => y >= 3 && y <= 5 && x >= 8 && x <= 12 ? -9999 : 280 + y + x / 100.0);
        }

        [Fact]
        public void Grib1WithBitmap()
        {
            GribInput g = Open("t_grib1.grb");
            Assert.Equal(14, g.getRecordCount());
            // This is the same grid as the GRIB2 fixtures, but the GRIB1 reader gives the western
            // edge as -10 where the GRIB2 reader gives 350.
            Assert.Equal((21, 11, 50.0, 40.0, -10.0, 10.0, 1f, 1f), (g.getDataMatrixXSize(), g.getDataMatrixYSize(),
                g.getUpperLeftLatitude(), g.getLowerRightLatitude(), g.getUpperLeftLongitude(), g.getLowerRightLongitude(),
                g.getLatResolution(), g.getLongResolution()));
            GribRecord u = g.GetRecord(0), t = g.GetRecord(13);
            Assert.Equal((33, 105, 10, 0), (u.getParameterNumber(), u.getTypeFirstFixedSurface(), u.getValueFirstFixedSurface(), u.getForcastTime()));
            Check(u.getValues(), (y, x) => 1 + 100 * y + x);
            Assert.Equal((80, 1, 6), (t.getParameterNumber(), t.getTypeFirstFixedSurface(), t.getForcastTime()));
            Check(t.getValues(), (y, x) => y >= 3 && y <= 5 && x >= 8 && x <= 12 ? -9999 : 280 + 10 * y + x / 10.0);
        }

        [Theory]
        [InlineData("t_simple.grb2", 6, 8, 3)]
        [InlineData("t_simple.grb2", 10, 8, 6)]
        [InlineData("t_grib1.grb", 7, 61, 3)]
        [InlineData("t_grib1.grb", 12, 61, 6)]
        public void AccumulationEndsInterval(string file, int record, int parameter, int hours)
        {
            GribRecord r = Open(file).GetRecord(record);
            Assert.Equal((parameter, hours), (r.getParameterNumber(), r.getForcastTime()));
            // The forecast time of an accumulation is the end of its interval. Its values are
            // (hours + 100 * row + col) / 10, so at 6 hours point (1, 2) is 10.8.
            Check(r.getValues(), (y, x) => (hours + 100 * y + x) / 10.0);
        }

        [Theory]
        [InlineData("t_simple.grb2")]
        [InlineData("t_grib1.grb")]
        public void RefTimeIsUnixUtc(string file)
        {
            GribInput g = Open(file);
            // The run time of the file and the reference time of its last record must both equal
            // this same number of seconds since the Unix epoch, for both editions.
            Assert.Equal(1705298400L, g.getRunTime());
            Assert.Equal(1705298400L, g.GetRecord(g.getRecordCount() - 1).getRefTime());
        }

        [Fact]
        public void Jpeg2000WithoutDecoderGivesZeros()
        {
            // With no JPEG2000 decoder the record still yields 231 values, all zero.
            Assert.Equal(new float[231], Open("t_jpeg.grb2").GetRecord(0).getValues());
        }

        [Fact]
        public void NonGribThrows()
        {
            string p = Path.GetTempFileName();
            File.WriteAllText(p, "no weather here");
            using (var fs = new FileStream(p, FileMode.Open, FileAccess.Read))
                Assert.ThrowsAny<Exception>(() => new GribInput(fs, p));
            File.Delete(p);
            using var g1 = new FileStream(Data("t_grib1.grb"), FileMode.Open, FileAccess.Read);
            // A GRIB1 file handed to the GRIB2 reader must throw when it is scanned.
            Assert.ThrowsAny<Exception>(() => new Grib2Input(g1).scan(false, false));
        }
    }
}
