// Stands in for every remote the app names (forecast, update, billing, crash, tile servers and the Iridium GO box): one loopback app.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace SquidServer
{
    public static class Server
    {
        public static string Data = Path.Combine(AppContext.BaseDirectory, "data");
        public static readonly string Cache = Path.Combine(Path.GetTempPath(), "squid-server");
        static bool iridiumOnline;

        public static void Main(string[] args) => Create(args).Run();

        // Not started; the port comes from --urls (0 = any free one), the host is always 127.0.0.1.
        public static WebApplication Create(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            var urls = builder.Configuration["urls"];
            // Without --urls the port is 5080. When several URLs are given, only the first one
            // counts.
            int port = string.IsNullOrEmpty(urls) ? 5080 : new Uri(urls.Split(';')[0]).Port;
            builder.WebHost.UseUrls("http://127.0.0.1:" + port);
            var app = builder.Build();
            Directory.CreateDirectory(Cache);
            // One line per call in the server log (no query).
            app.Use(async (c, next) => { await next(); Console.WriteLine($"{c.Request.Method} {c.Request.Path} {c.Response.StatusCode}"); });

            app.MapPost("/squidmobile/authentication.php", async (HttpRequest c) => Authenticate(c.HttpContext, Form(await Body(c))));
            app.MapPost("/squidmobile/update.php", async (HttpRequest c) => Results.Text(Update(Form(await Body(c)).GetValueOrDefault("request")), "application/json"));
            app.MapPost("/squidmobile/gribrequest.php", async (HttpRequest c) => Grib.Request(c.HttpContext, Form(await Body(c))));
            app.MapGet("/squidmobile/resumedownload.php", Resume);
            app.MapPost("/squidmobile/routingrequest.php", async (HttpRequest c) => Routing.Request(c.HttpContext, Form(await Body(c))));
            // These three always answer ERROR_UNPAID, whatever is posted.
            foreach (var p in new[] { "createaccount.php", "mergeaccount.php", "registerpurchase.php" })
                app.MapPost("/squidmobile/" + p, () => Results.Json(new { status = "ERROR_UNPAID", data = new Dictionary<string, string>() }));
            app.MapPost("/crash/report", async (HttpRequest c) =>
            {
                string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "outbox");
                Directory.CreateDirectory(dir);
                File.WriteAllText(Path.Combine(dir, "crash-" + DateTime.UtcNow.ToString("yyyyMMdd-HHmmss-fff") + "-" + Guid.NewGuid().ToString("N")[..6] + ".json"), await Body(c));
                Console.WriteLine("crash report stored in " + dir);
                return Results.Ok();
            });
            app.MapGet("/{kind:regex(^(map2|sat|seamark)$)}/{z:int}/{x:int}/{y}", (string kind, int z, int x, string y) =>
                Results.Bytes(Png.Tile(kind, z, x, int.Parse(y.Split('.')[0])), "image/png"));
            app.MapPost("/sdk/sdk.php", async (HttpRequest c) => Results.Text(Iridium(await Body(c)), "text/xml"));
            return app;
        }

        static async Task<string> Body(HttpRequest c)
        {
            using var r = new StreamReader(c.Body);
            return await r.ReadToEndAsync();
        }

        // The app posts its fields without escaping the XML part: "xml=" takes the rest of the body.
        static Dictionary<string, string> Form(string body)
        {
            var d = new Dictionary<string, string>();
            int x = body.StartsWith("xml=") ? 0 : body.IndexOf("&xml=") + 1;
            if (x > 0 || body.StartsWith("xml="))
            {
                d["xml"] = Uri.UnescapeDataString(body.Substring(x + 4));
                body = body.Substring(0, Math.Max(0, x - 1));
            }
            foreach (var kv in body.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int e = kv.IndexOf('=');
                if (e > 0)
                    d[kv.Substring(0, e)] = Uri.UnescapeDataString(kv.Substring(e + 1));
            }
            return d;
        }

        static JsonElement Load(string name) => JsonDocument.Parse(File.ReadAllText(Path.Combine(Data, name))).RootElement;

        public static string Token(string email) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes("gc-token:" + email.ToLowerInvariant()))).ToLowerInvariant();

        // The account a token or an e-mail and password stand for, null if none.
        public static string Account(string email, string password, string token)
        {
            foreach (var a in Load("accounts.json").EnumerateArray())
            {
                string e = a.GetProperty("email").GetString();
                if (token != null ? Token(e) == token : string.Equals(e, email, StringComparison.OrdinalIgnoreCase) && a.GetProperty("password").GetString() == password)
                    return e;
            }
            return null;
        }

        // Only free subscriptions (id < 2, as the app counts them) are ever granted.
        public static readonly int[] FreeSubs = { 1 };

        // Whether a subscription an account holds licenses a catalogue zone.
        public static bool Licensed(Dictionary<string, JsonElement> zone) =>
            Rows("forecastLicense").Any(r => r["forecastAreaId"].GetInt32() == zone["id"].GetInt32() && FreeSubs.Contains(r["subscriptionId"].GetInt32()));

        static IResult Authenticate(HttpContext c, Dictionary<string, string> form)
        {
            string email = Account(form.GetValueOrDefault("email"), form.GetValueOrDefault("password"), form.GetValueOrDefault("token"));
            if (email == null)
                return Results.Text("{\"authentification\":false}", "application/json");
            c.Response.Headers["GC-Token"] = Token(email);
            string exp = DateTime.UtcNow.Date.AddYears(1).ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
            // Every known account gets the same FreeSubs list, each expiring one year after
            // today's UTC date. No subscription is read per account.
            return Results.Text("{\"authentification\":true,\"subscriptions\":[" + string.Join(",", FreeSubs.Select(s => "{\"id\":" + s + ",\"expDate\":\"" + exp + "\"}")) + "]}", "application/json");
        }

        // Catalogue rows (every row has version 1 unless it says otherwise) newer than the versions asked for.
        static string Update(string request)
        {
            var asked = new Dictionary<string, int>();
            try
            {
                foreach (var t in JsonNode.Parse(request)["tables"].AsArray())
                    asked[(string)t["name"]] = (int)t["version"];
            }
            catch { }
            var tables = new JsonArray();
            foreach (var table in Catalog.EnumerateObject())
            {
                var rows = table.Value.EnumerateArray().ToList();
                var cols = rows[0].EnumerateArray().Select(e => e.GetString()).ToList();
                var items = new JsonArray();
                foreach (var row in rows.Skip(1))
                {
                    var o = new JsonObject();
                    int i = 0;
                    foreach (var v in row.EnumerateArray())
                        o[cols[i++]] = v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
                    if (!o.ContainsKey("version"))
                        o["version"] = "1";
                    if (int.Parse((string)o["version"]) > asked.GetValueOrDefault(table.Name))
                        items.Add(new JsonObject { ["op"] = "U", ["object"] = o });
                }
                if (items.Count > 0)
                    tables.Add(new JsonObject { ["table"] = table.Name, ["data"] = items });
            }
            return new JsonObject { ["data"] = tables }.ToJsonString();
        }

        public static JsonElement Catalog => Load("catalog.json");

        // Rows of a catalogue table as column name -> value.
        public static List<Dictionary<string, JsonElement>> Rows(string table)
        {
            var rows = Catalog.GetProperty(table).EnumerateArray().ToList();
            var cols = rows[0].EnumerateArray().Select(e => e.GetString()).ToList();
            return rows.Skip(1).Select(r => r.EnumerateArray().Select((v, i) => (v, i)).ToDictionary(p => cols[p.i], p => p.v)).ToList();
        }

        public static IResult Attachment(HttpContext c, byte[] data, string name)
        {
            c.Response.Headers["Content-Disposition"] = "attachment; filename=" + name;
            return Results.Bytes(data, "application/octet-stream");
        }

        public static void Keep(string resumeId, byte[] data)
        {
            string id = new string((resumeId ?? "").Where(char.IsLetterOrDigit).ToArray());
            if (id.Length > 0)
                File.WriteAllBytes(Path.Combine(Cache, id), data);
        }

        // The rest of a file already made, from the Range the app sends; the last resume_id given names it.
        static IResult Resume(HttpContext c)
        {
            string id = new string((c.Request.Query["resume_id"].LastOrDefault() ?? "").Where(char.IsLetterOrDigit).ToArray());
            string path = Path.Combine(Cache, id);
            if (id.Length == 0 || !File.Exists(path))
                return Results.NotFound();
            return Results.Bytes(File.ReadAllBytes(path), "application/octet-stream", enableRangeProcessing: true);
        }

        // The Iridium GO box: version, signal and internet call state, and the task that opens or closes the call.
        static string Iridium(string soap)
        {
            string body;
            // The signal value is always 5. The connection value starts at 5, becomes 4 after a
            // set state with true, and goes back to 5 otherwise. Any other call, known or not,
            // answers ok.
            if (soap.Contains("<getVersion"))
                body = "<getVersionResponse><apiVersion>1.0</apiVersion><firmwareVersion>stand-in</firmwareVersion></getVersionResponse>";
            else if (soap.Contains("<getStatus"))
                body = "<getStatusResponse><status><name>Iridium signal strength</name><value>5</value></status>" +
                    "<status><name>Internet connection status</name><value>" + (iridiumOnline ? 4 : 5) + "</value></status></getStatusResponse>";
            else
            {
                if (soap.Contains("<name>set state</name>"))
                    iridiumOnline = System.Text.RegularExpressions.Regex.IsMatch(soap, @"set state</name>\s*<value>true");
                body = "<performTaskResponse><result>ok</result></performTaskResponse>";
            }
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?><s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body>" + body + "</s:Body></s:Envelope>";
        }
    }
}
