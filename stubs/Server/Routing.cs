// Stands in for the routing server: no isochrone search, the boat follows the waypoints at the speed its polar gives in the analytic wind.
using System;
using System.Collections.Generic;
using System.Formats.Tar;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Microsoft.AspNetCore.Http;

namespace SquidServer
{
    public static class Routing
    {
        const double R = 3440.065, Rad = Math.PI / 180;
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public static IResult Request(HttpContext c, Dictionary<string, string> form)
        {
            string name, text;
            try
            {
                (name, text) = Route(XElement.Parse(form["xml"]), Server.Account(form.GetValueOrDefault("email"), form.GetValueOrDefault("password"), form.GetValueOrDefault("token")));
            }
            catch (Exception e)
            {
                (name, text) = ("result.err", e is ArgumentException ? e.Message : "The routing request could not be read");
            }
            var ms = new MemoryStream();
            using (var tar = new TarWriter(new GZipStream(ms, CompressionLevel.Optimal)))
                tar.WriteEntry(new UstarTarEntry(TarEntryType.RegularFile, name) { DataStream = new MemoryStream(Encoding.UTF8.GetBytes(text)) });
            byte[] data = ms.ToArray();
            Server.Keep(form.GetValueOrDefault("resume_id"), data);
            return Server.Attachment(c, data, "result.tgz");
        }

        static double Num(XElement e, string n, double def) => double.TryParse((string)e.Descendants(n).FirstOrDefault(), NumberStyles.Float, Inv, out double v) ? v : def;

        static (string, string) Route(XElement x, string account)
        {
            if (account == null)
                throw new ArgumentException("The account is not known: log in again");
            var pe = x.Element("polar");
            var rows = ((string)pe).Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Select(r => r.Split(',').Select(v => double.Parse(v, Inv)).ToArray()).ToList();
            double[] tws = rows[0].Skip(1).ToArray();
            var twa = rows.Skip(1).OrderBy(r => r[0]).ToList();
            if (tws.Length == 0 || !twa.Any(r => r.Skip(1).Any(v => v > 0)))
                throw new ArgumentException("The polar is empty");
            double polarFactor = double.Parse((string)pe.Attribute("factor") ?? "1", Inv);
            var route = x.Element("route");
            var pts = route.Descendants().Where(e => e.Attribute("latitude") != null)
                .Select(e => (lat: double.Parse((string)e.Attribute("latitude"), Inv), lon: double.Parse((string)e.Attribute("longitude"), Inv))).ToList();
            if (pts.Count < 2 || route.Element("departure") == null || route.Element("arrival") == null)
                throw new ArgumentException("A route needs a departure and an arrival");
            var models = x.Descendants("model").Select(m => (string)m).Where(m => m != "").ToList();
            var zone = Server.Rows("forecastArea").FirstOrDefault(z => models.Contains(z["routingName"].GetString()));
            if (zone == null)
                throw new ArgumentException("No weather model covers this route");
            if (!Server.Licensed(zone))
                throw new ArgumentException("No subscription of this account licenses the area " + zone["label"].GetString());
            double zt = zone["top"].GetDouble(), zl = zone["left"].GetDouble(), zb = zone["bottom"].GetDouble(), zr = zone["right"].GetDouble();
            if (pts.Any(p => p.lat > zt || p.lat < zb || (p.lon - zl + 720) % 360 > zr - zl))
                throw new ArgumentException("The route leaves the area of the weather model");
            DateTime start = DateTime.ParseExact(((string)x.Descendants("start").FirstOrDefault() ?? "").Trim(), "yyyyMMddHHmm", Inv, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
            // isochrone_dt only spaces the track points and the updates of wind and bearing,
            // clamped to 300 to 21600 seconds.
            double dt = Math.Clamp(Num(x, "isochrone_dt", 3600), 300, 21600), windFactor = Num(x, "wind_factor", 1);
            bool motor = ((string)x.Descendants("motor_flag").FirstOrDefault() ?? "").Equals("True", StringComparison.OrdinalIgnoreCase);
            double motorMin = Num(x, "motor_min_speed", 0), motorSpeed = Num(x, "motor_speed", 0);

            // Boat speed (kts) at a true wind angle and speed, bilinear in the table, 0 at 0 degrees.
            double Polar(double a, double s)
            {
                double Row(double[] r)
                {
                    if (s <= tws[0]) return r[1] * s / Math.Max(tws[0], 1e-9);
                    int k = Array.FindLastIndex(tws, w => w <= s);
                    if (k >= tws.Length - 1) return r[tws.Length];
                    return r[k + 1] + (r[k + 2] - r[k + 1]) * (s - tws[k]) / (tws[k + 1] - tws[k]);
                }
                var lo = twa.LastOrDefault(r => r[0] <= a) ?? new double[tws.Length + 1];
                var hi = twa.FirstOrDefault(r => r[0] > a) ?? lo;
                double vl = Row(lo), vh = Row(hi);
                return hi == lo || hi[0] == lo[0] ? vl : vl + (vh - vl) * (a - lo[0]) / (hi[0] - lo[0]);
            }
            // Speed made good along the course: the best heading within 90 degrees (tacking or gybing when that is faster).
            double Speed(double a, double s) => Enumerable.Range(0, 181).Where(h => Math.Abs(h - a) < 90).Max(h => Polar(h, s) * Math.Cos((h - a) * Rad));

            var marks = new List<(DateTime t, double lat, double lon)> { (start, pts[0].lat, pts[0].lon) };
            var pos = pts[0];
            DateTime t = start;
            // No land or obstacle is checked. The boat heads straight for the next waypoint on the
            // great circle and re-aims only at each dt step or waypoint.
            for (int leg = 1; leg < pts.Count;)
            {
                double rem = dt;
                while (rem > 0 && leg < pts.Count)
                {
                    var (u, v) = Grib.Wind(pos.lat, pos.lon, (t - Grib.Run).TotalHours);
                    double s = Math.Sqrt(u * u + v * v) * windFactor * 3600 / 1852, twd = Math.Atan2(-u, -v) / Rad;
                    double brg = Bearing(pos, pts[leg]), dist = Distance(pos, pts[leg]);
                    double a = Math.Abs((brg - twd + 540) % 360 - 180), spd = Speed(a, s) * polarFactor;
                    if (motor && spd < motorMin)
                        spd = motorSpeed;
                    double need = spd > 0.01 ? dist / spd * 3600 : double.MaxValue;
                    if (need <= rem)
                    {
                        pos = pts[leg++];
                        rem -= need;
                        t = t.AddSeconds(need);
                        marks.Add((t, pos.lat, pos.lon));
                    }
                    else
                    {
                        pos = Move(pos, brg, spd * rem / 3600);
                        t = t.AddSeconds(rem);
                        rem = 0;
                        marks.Add((t, pos.lat, pos.lon));
                    }
                }
                if ((t - start).TotalDays > 30)
                    throw new ArgumentException("The arrival cannot be reached with this polar");
            }

            var k = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<kml xmlns=\"http://www.opengis.net/kml/2.2\" xmlns:gc=\"http://www.example.org/gc\">\n<Document>\n<name>Route</name>\n<ExtendedData><gc:models>");
            foreach (var m in models)
                k.Append("<gc:model>").Append(m).Append("</gc:model>");
            k.Append($"</gc:models><gc:polar factor=\"{polarFactor.ToString("0.00", Inv)}\">{new XText((string)pe.Attribute("name") ?? "")}</gc:polar><gc:WindFactor>{windFactor.ToString("0.00", Inv)}</gc:WindFactor></ExtendedData>\n");
            k.Append($"<Folder><name>{new XText((string)route.Attribute("name") ?? "")}</name>\n");
            foreach (var p in pts)
                k.Append($"<Placemark><Point><coordinates>{P(p.lon)},{P(p.lat)}</coordinates></Point></Placemark>\n");
            k.Append("</Folder>\n<Folder><name>Result</name>\n");
            foreach (var m in marks)
            {
                // Each result point carries only 10u and 10v. The request's variables are never
                // read.
                var (u, v) = Grib.Wind(m.lat, m.lon, (m.t - Grib.Run).TotalHours);
                k.Append($"<Placemark><TimeStamp><when>{m.t.ToString("yyyy-MM-ddTHH:mm:ssZ", Inv)}</when></TimeStamp><Point><coordinates>{P(m.lon)},{P(m.lat)}</coordinates></Point>")
                    .Append($"<ExtendedData><gc:WeatherVariable name=\"10u\">{P(u)}</gc:WeatherVariable><gc:WeatherVariable name=\"10v\">{P(v)}</gc:WeatherVariable></ExtendedData></Placemark>\n");
            }
            k.Append("</Folder>\n</Document>\n</kml>\n");
            return ("route_" + DateTime.UtcNow.ToString("yyyyMMdd_HHmmss", Inv) + ".kml", k.ToString());
        }

        static string P(double v) => v.ToString("0.00000", Inv);

        static double Distance((double lat, double lon) a, (double lat, double lon) b)
        {
            double h = Math.Pow(Math.Sin((b.lat - a.lat) * Rad / 2), 2) + Math.Cos(a.lat * Rad) * Math.Cos(b.lat * Rad) * Math.Pow(Math.Sin((b.lon - a.lon) * Rad / 2), 2);
            return 2 * R * Math.Asin(Math.Min(1, Math.Sqrt(h)));
        }

        static double Bearing((double lat, double lon) a, (double lat, double lon) b)
        {
            double dl = (b.lon - a.lon) * Rad;
            return Math.Atan2(Math.Sin(dl) * Math.Cos(b.lat * Rad), Math.Cos(a.lat * Rad) * Math.Sin(b.lat * Rad) - Math.Sin(a.lat * Rad) * Math.Cos(b.lat * Rad) * Math.Cos(dl)) / Rad;
        }

        static (double lat, double lon) Move((double lat, double lon) a, double brg, double nm)
        {
            double d = nm / R, f = a.lat * Rad, b = brg * Rad;
            double f2 = Math.Asin(Math.Sin(f) * Math.Cos(d) + Math.Cos(f) * Math.Sin(d) * Math.Cos(b));
            double l2 = a.lon * Rad + Math.Atan2(Math.Sin(b) * Math.Sin(d) * Math.Cos(f), Math.Cos(d) - Math.Sin(f) * Math.Sin(f2));
            return (f2 / Rad, (l2 / Rad + 540) % 360 - 180);
        }
    }
}
