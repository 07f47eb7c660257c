// Stands in for the forecast server's GRIB cutter: an analytic weather (a low drifting east, trades and westerlies) written as GRIB2.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using Microsoft.AspNetCore.Http;

namespace SquidServer
{
    public static class Grib
    {
        // Today's 00Z run.
        public static DateTime Run => DateTime.UtcNow.Date;

        // name -> discipline, category, number, decimal scale
        static readonly Dictionary<string, (int d, int c, int n, int D)> Codes = new Dictionary<string, (int, int, int, int)>
        {
            ["UGRD"] = (0, 2, 2, 1), ["VGRD"] = (0, 2, 3, 1), ["GUST"] = (0, 2, 22, 1), ["PRMSL"] = (0, 3, 1, 0),
            ["TMP"] = (0, 0, 0, 1), ["APCP"] = (0, 1, 8, 1), ["HTSGW"] = (10, 0, 3, 2), ["UOGRD"] = (10, 1, 2, 2), ["VOGRD"] = (10, 1, 3, 2),
        };

        static double Wrap(double lon) => lon - 360 * Math.Floor((lon + 180) / 360);

        // Distance to the low's centre in units of its radius (8 degrees), and the offsets east/north in degrees.
        static (double q, double dx, double dy) Low(double lat, double lon, double t)
        {
            double dy = lat - (50 + 4 * Math.Sin(t / 40)), dx = Wrap(lon - Wrap(-20 + 0.4 * t)) * Math.Cos(lat * Math.PI / 180);
            return (Math.Sqrt(dx * dx + dy * dy) / 8, dx, dy);
        }

        // Wind in m/s, t hours after the run: counter-clockwise round the low, easterlies in the tropics, westerlies further out.
        public static (double u, double v) Wind(double lat, double lon, double t)
        {
            var (q, dx, dy) = Low(lat, lon, t);
            double u = -7 * Math.Cos(3 * lat * Math.PI / 180), v = 0;
            if (q > 1e-9)
            {
                double s = 18 * q * Math.Exp(0.5 * (1 - q * q)) / (q * 8);
                u -= s * dy;
                v += s * dx;
            }
            return (u, v);
        }

        public static double Value(string p, double lat, double lon, double t)
        {
            double f = lat * Math.PI / 180, l = lon * Math.PI / 180;
            var (u, v) = Wind(lat, lon, t);
            double ws = Math.Sqrt(u * u + v * v);
            return p switch
            {
                "UGRD" => u,
                "VGRD" => v,
                "GUST" => 1.35 * ws + 1,
                "PRMSL" => 101000 + 600 * Math.Pow(Math.Sin(2 * f), 2) - 2800 * Math.Exp(-Math.Pow(Low(lat, lon, t).q, 2)),
                "TMP" => 273.15 + 28 - 45 * Math.Pow(Math.Sin(f), 2) + 3 * Math.Sin(2 * Math.PI * t / 24 + l),
                "APCP" => t * 1.2 * Math.Exp(-Math.Pow(Low(lat, lon, t / 2).q, 2)),
                "HTSGW" => 0.3 + 0.022 * ws * ws,
                "UOGRD" => 0.4 * Math.Cos(3 * f),
                "VOGRD" => 0.15 * Math.Sin(2 * l),
                _ => 0
            };
        }

        public static IResult Request(HttpContext c, Dictionary<string, string> form)
        {
            XElement x;
            try
            {
                x = XElement.Parse(form["xml"]);
            }
            catch
            {
                return Results.BadRequest();
            }
            // Only these parts of the request are read: the area's name and bounds, the steps,
            // param1 and param2 with their level and type_level, and the compression. The model
            // tag and the variable ids and aliases are ignored.
            var a = x.Element("area");
            double D(string n) => double.Parse((string)a.Attribute(n), CultureInfo.InvariantCulture);
            var zone = Server.Rows("forecastArea").FirstOrDefault(z => z["name"].GetString() == (string)a?.Attribute("name"));
            if (zone == null)
                return Results.NotFound();
            if (!Server.Licensed(zone))
                return Results.StatusCode(403);
            var licence = Server.Rows("forecastLicense").Where(r => r["forecastAreaId"].GetInt32() == zone["id"].GetInt32()).ToList();
            // The grid spacing comes from the model of the zone's first licence row, whatever
            // model the request names.
            var model = Server.Rows("weatherModel").First(m => m["id"].GetInt32() == licence[0]["weatherModelId"].GetInt32());
            double res = model["resolution"].GetDouble();
            var steps = ((string)x.Element("steps") ?? "0").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(s => int.Parse(s.Trim())).Distinct().OrderBy(s => s).ToList();
            var fields = x.Elements("variable").SelectMany(v => new[] { (string)v.Attribute("param1"), (string)v.Attribute("param2") }
                .Where(p => !string.IsNullOrEmpty(p) && Codes.ContainsKey(p.ToUpperInvariant()))
                .Select(p => (p: p.ToUpperInvariant(), type: (int)v.Attribute("type_level"), level: (int)v.Attribute("level")))).Distinct().ToList();

            double zt = zone["top"].GetDouble(), zl = zone["left"].GetDouble(), zb = zone["bottom"].GetDouble(), zr = zone["right"].GetDouble();
            double left = D("left"), right = D("right");
            if (right < left)
                right += 360;
            bool global = zr - zl >= 360 - 1e-9;
            int maxI = (int)Math.Round((zr - zl) / res) - (global ? 1 : 0), maxJ = (int)Math.Round((zt - zb) / res);
            int i0 = (int)Math.Floor((left - zl) / res + 1e-9), i1 = (int)Math.Ceiling((right - zl) / res - 1e-9);
            int j0 = (int)Math.Floor((zt - D("top")) / res + 1e-9), j1 = (int)Math.Ceiling((zt - D("bottom")) / res - 1e-9);
            if (global)
                i1 = Math.Min(i1, i0 + maxI);
            else
                (i0, i1) = (Math.Clamp(i0, 0, maxI), Math.Clamp(i1, 0, maxI));
            (j0, j1) = (Math.Clamp(j0, 0, maxJ), Math.Clamp(j1, 0, maxJ));
            if (i1 == i0) { if (i1 < maxI || global) i1++; else i0--; }
            if (j1 == j0) { if (j1 < maxJ) j1++; else j0--; }
            int nx = i1 - i0 + 1, ny = j1 - j0 + 1;
            double lon1 = zl + i0 * res, lat1 = zt - j0 * res;

            var ms = new MemoryStream();
            DateTime run = Run;
            // Every value comes from the formulas above at the step's hour, not from any stored
            // forecast.
            foreach (int step in steps)
                foreach (var f in fields)
                {
                    var vals = new double[nx * ny];
                    for (int j = 0; j < ny; j++)
                        for (int i = 0; i < nx; i++)
                            vals[j * nx + i] = Value(f.p, lat1 - j * res, Wrap(lon1 + i * res), step);
                    ms.Write(Message(f.p, f.type, f.level, run, step, nx, ny, lat1, lon1, res, vals));
                }
            byte[] data = ms.ToArray();
            string name = zone["name"].GetString() + "_" + run.ToString("yyyyMMddHH") + ".grb2";
            if ((string)x.Element("compression") == "gz")
            {
                var gz = new MemoryStream();
                using (var z = new GZipStream(gz, CompressionLevel.Optimal))
                    z.Write(data);
                data = gz.ToArray();
                name += ".gz";
            }
            Server.Keep(form.GetValueOrDefault("resume_id"), data);
            return Server.Attachment(c, data, name);
        }

        static void Put(List<byte> b, long v, int n)
        {
            for (int i = n - 1; i >= 0; i--)
                b.Add((byte)(v >> (8 * i)));
        }

        // Sign and magnitude, in millionths of a degree.
        static long Deg(double v) => v < 0 ? (long)Math.Round(-v * 1e6) | 1L << 31 : (long)Math.Round(v * 1e6);

        static void Time(List<byte> b, DateTime t)
        {
            Put(b, t.Year, 2);
            b.AddRange(new[] { (byte)t.Month, (byte)t.Day, (byte)t.Hour, (byte)t.Minute, (byte)t.Second });
        }

        // One GRIB2 message: grid 3.0 (row 0 north), product 4.0 (4.8 for the accumulation from the run), simple packing 5.0, no bitmap.
        public static byte[] Message(string p, int type, int level, DateTime run, int step, int nx, int ny, double lat1, double lon1, double res, double[] vals)
        {
            var (d, cat, num, dec) = Codes[p];
            bool acc = p == "APCP";
            var b = new List<byte>();
            Put(b, 21, 4); b.Add(1); Put(b, 255, 2); Put(b, 0, 2); b.Add(2); b.Add(0); b.Add(1); Time(b, run); b.Add(0); b.Add(1);
            Put(b, 72, 4); b.Add(3); b.Add(0); Put(b, nx * ny, 4); b.Add(0); b.Add(0); Put(b, 0, 2);
            b.Add(6); b.Add(0); Put(b, 0, 4); b.Add(0); Put(b, 0, 4); b.Add(0); Put(b, 0, 4);
            Put(b, nx, 4); Put(b, ny, 4); Put(b, 0, 4); Put(b, 0xFFFFFFFF, 4);
            Put(b, Deg(lat1), 4); Put(b, Deg((lon1 % 360 + 360) % 360), 4); b.Add(0x30);
            Put(b, Deg(lat1 - (ny - 1) * res), 4); Put(b, Deg(((lon1 + (nx - 1) * res) % 360 + 360) % 360), 4);
            Put(b, Deg(res), 4); Put(b, Deg(res), 4); b.Add(0);
            Put(b, acc ? 58 : 34, 4); b.Add(4); Put(b, 0, 2); Put(b, acc ? 8 : 0, 2); b.Add((byte)cat); b.Add((byte)num);
            b.Add(2); b.Add(0); b.Add(255); Put(b, 0, 2); b.Add(0); b.Add(1); Put(b, acc ? 0 : step, 4); b.Add((byte)type);
            if (type == 103) { b.Add(0); Put(b, level, 4); } else { b.Add(255); Put(b, 0xFFFFFFFF, 4); }
            b.Add(255); b.Add(255); Put(b, 0xFFFFFFFF, 4);
            if (acc)
            {
                Time(b, run.AddHours(step)); b.Add(1); Put(b, 0, 4); b.Add(1); b.Add(2); b.Add(1); Put(b, step, 4); b.Add(255); Put(b, 0, 4);
            }
            double k = Math.Pow(10, dec), min = Math.Floor(vals.Min() * k);
            long[] xs = vals.Select(v => (long)Math.Round(v * k - min)).ToArray();
            long mx = xs.Max();
            int nb = 0;
            while ((1L << nb) <= mx)
                nb++;
            Put(b, 21, 4); b.Add(5); Put(b, nx * ny, 4); Put(b, 0, 2); Put(b, BitConverter.SingleToInt32Bits((float)min), 4);
            Put(b, 0, 2); Put(b, dec, 2); b.Add((byte)nb); b.Add(0);
            Put(b, 6, 4); b.Add(6); b.Add(255);
            var packed = new byte[(xs.Length * nb + 7) / 8];
            long bit = 0;
            foreach (long v in xs)
                for (int i = nb - 1; i >= 0; i--, bit++)
                    if ((v >> i & 1) != 0)
                        packed[bit >> 3] |= (byte)(0x80 >> (int)(bit & 7));
            Put(b, 5 + packed.Length, 4); b.Add(7); b.AddRange(packed);
            b.AddRange("7777"u8.ToArray());
            var m = new List<byte>(b.Count + 16);
            m.AddRange("GRIB"u8.ToArray()); m.Add(0); m.Add(0); m.Add((byte)d); m.Add(2); Put(m, b.Count + 16, 8);
            m.AddRange(b);
            return m.ToArray();
        }
    }
}
