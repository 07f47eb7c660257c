/*
 * Drives the running app's GRIB request workflow end to end: page actions run on the UI thread
 * through AppHost.OnUI and waits poll with AppHost.WaitFor. ServerLog subscribes to ASP.NET Core
 * hosting diagnostics and records, for each request, its method, path, query, Range header, the
 * body its endpoint read, and the status and length of the answer. Helpers open the GRIB page from
 * the globe's download button, set the area by dragging the corners of the box editor, and pick a
 * model, steps and variables. Every test snapshots the touched preferences with Prefs first and
 * calls Cleanup in finally, because the app's singletons, event handlers and stored requests
 * persist from one test to the next.
 */
using System;
using System.Collections.Generic;
using DiagnosticListener = System.Diagnostics.DiagnosticListener;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.AspNetCore.Http;
using GaldeMex;
using SquidShared;
using Xamarin.Forms;
using Xunit;

using static Squid.Tests.AppHost;

namespace Squid.Tests
{
    // What reached the in-process stand-in server: each request, the body its endpoint read, and the answer.
    sealed class ServerLog : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>, IDisposable
    {
        /// <summary>
        /// One entry per request. The fields are set at BeginRequest; Status and Length are filled
        /// in at EndRequest; Body grows while the endpoint reads.
        /// </summary>
        public sealed class Hit
        {
            public string Method, Path, Query, Range;
            public int Status;
            public long? Length;
            public readonly MemoryStream Body = new MemoryStream();
            /// <summary>
            /// Takes the same lock on Body that Tee takes when it writes, because server threads
            /// may still be appending while a test reads; the bytes are decoded as ASCII.
            /// </summary>
            public string Text { get { lock (Body) return Encoding.ASCII.GetString(Body.ToArray()); } }
        }

        /// <summary>
        /// Both lists are locked, because diagnostic events arrive on server threads while tests
        /// read the hits.
        /// </summary>
        readonly List<Hit> hits = new List<Hit>();
        readonly List<IDisposable> subscriptions = new List<IDisposable>();

        /// <summary>
        /// AllListeners calls OnNext(DiagnosticListener) for each listener that exists now and for
        /// any created later; the subscription is kept so Dispose can end it.
        /// </summary>
        public ServerLog() => subscriptions.Add(DiagnosticListener.AllListeners.Subscribe(this));

        public List<Hit> Hits(string path) { lock (hits) return hits.Where(h => h.Path == path).ToList(); }

        public void OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "Microsoft.AspNetCore")
                lock (subscriptions) subscriptions.Add(listener.Subscribe(this, n => n.EndsWith("Hosting.BeginRequest") || n.EndsWith("Hosting.EndRequest")));
        }

        public void OnNext(KeyValuePair<string, object> e)
        {
            // The event payload exposes its HttpContext as a property named httpContext. The
            // property is read by reflection, ignoring case.
            var c = (HttpContext)e.Value.GetType().GetProperty("httpContext", BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase).GetValue(e.Value);
            if (e.Key.EndsWith("BeginRequest"))
            {
                var h = new Hit { Method = c.Request.Method, Path = c.Request.Path, Query = c.Request.QueryString.Value, Range = c.Request.Headers.Range };
                // The Hit is keyed by this ServerLog instance in the request's Items, so
                // EndRequest finds its own Hit even if other logs are attached.
                c.Items[this] = h;
                // The body is swapped for a Tee before the endpoint runs, so only the bytes the
                // endpoint actually reads are copied; a body it never reads is not recorded.
                c.Request.Body = new Tee(c.Request.Body, h.Body);
                lock (hits) hits.Add(h);
            }
            else if (c.Items.TryGetValue(this, out object o))
            {
                var h = (Hit)o;
                (h.Status, h.Length) = (c.Response.StatusCode, c.Response.ContentLength);
            }
        }

        public void OnCompleted() { }
        public void OnError(Exception error) { }

        public void Dispose()
        {
            // Disposes the AllListeners subscription and every per-listener one, so no events
            // reach the log after the test.
            lock (subscriptions) subscriptions.ForEach(s => s.Dispose());
        }

        // Hands on what the endpoint reads and keeps a copy.
        sealed class Tee : Stream
        {
            readonly Stream inner; readonly MemoryStream copy;
            public Tee(Stream inner, MemoryStream copy) => (this.inner, this.copy) = (inner, copy);
            /// <summary>
            /// Writes under the lock on copy, which is the same MemoryStream whose lock Hit.Text
            /// takes.
            /// </summary>
            void Keep(ReadOnlySpan<byte> b) { lock (copy) copy.Write(b); }
            /// <summary>
            /// At end of stream n is 0, so an empty span is kept and nothing is added.
            /// </summary>
            public override int Read(byte[] buffer, int offset, int count) { int n = inner.Read(buffer, offset, count); Keep(buffer.AsSpan(offset, n)); return n; }
            public override async ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken token = default) { int n = await inner.ReadAsync(buffer, token); Keep(buffer.Span.Slice(0, n)); return n; }
            /// <summary>
            /// The array overload goes through the Memory overload, so both async paths copy.
            /// </summary>
            public override Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken token) => ReadAsync(buffer.AsMemory(offset, count), token).AsTask();
            public override bool CanRead => true;
            public override bool CanSeek => false;
            public override bool CanWrite => false;
            public override long Length => throw new NotSupportedException();
            public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
            public override void Flush() { }
            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
            public override void SetLength(long value) => throw new NotSupportedException();
            public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        }
    }

    [Collection("app")]
    public class GribRequestTests
    {
        /// <summary>
        /// SendClicked raises the button's Clicked handlers directly, with no tap on a rendered
        /// control.
        /// </summary>
        static void Click(Button b) => ((IButtonController)b).SendClicked();
        static IReadOnlyList<Page> Modals() => Application.Current.MainPage.Navigation.ModalStack;
        /// <summary>
        /// The topmost modal SquidPage with this title, or null when none is open; this null is
        /// what the waits test for.
        /// </summary>
        static SquidPage Sheet(string title) => Modals().OfType<SquidPage>().LastOrDefault(p => p.FindByName<Label>("lblTitle").Text == title);

        // Opens the GRIB page as the download button does, sets the area with the box editor on the
        // globe (EditArea, corners dragged as DragHandling hands them on), and opens the page again.
        static GribPage OpenOn(double nwLat, double nwLng, double seLat, double seLng)
        {
            Download();
            // The small button beside lblMap closes the GRIB page and shows the box editor on the
            // globe, which the next wait checks.
            AppHost.OnUI(() => Tap(((StackLayout)GribPage.Instance.FindByName<Label>("lblMap").Parent).Children.OfType<SquidButtonSmall>().Single().buttonImage));
            AppHost.WaitFor(() => Sheet(Translate.GRIB) == null && MainPage.Instance.boxOver != null, "the box editor");
            AppHost.OnUI(() =>
            {
                var box = MainPage.Instance.boxOver;
                // The box is drawn before each corner is dragged. Each corner is first dragged
                // onto itself and then to its target, and every drag must report true.
                box.Draw(null, 1, false, false);
                var q = Controller.CurrentQuery;
                Assert.True(BoxEditorOverlay.Drag(q.LatitudeNW, q.LongitudeNW, q.LatitudeNW, q.LongitudeNW, 100));
                Assert.True(BoxEditorOverlay.Drag(q.LatitudeNW, q.LongitudeNW, nwLat, nwLng, 100));
                // Drawn again after the north-west corner has moved and before the south-east
                // corner is taken.
                box.Draw(null, 1, false, false);
                Assert.True(BoxEditorOverlay.Drag(q.LatitudeSE, q.LongitudeSE, q.LatitudeSE, q.LongitudeSE, 100));
                Assert.True(BoxEditorOverlay.Drag(q.LatitudeSE, q.LongitudeSE, seLat, seLng, 100));
            });
            // Opening the page again gives the GribPage instance that now shows the new area.
            return Download();
        }

        // The globe's download button; the GRIB page it opens.
        static GribPage Download()
        {
            // Waits until the previous GRIB page has left openPages, so the tap below opens a new
            // page.
            AppHost.WaitFor(() => !SquidPage.openPages.ContainsKey(Translate.GRIB), "the GRIB page to be closed");
            // The download button is the SquidButton in OverlayBase whose icon is download.png.
            AppHost.OnUI(() => Tap(MainPage.Instance.FindByName<RelativeLayout>("OverlayBase").Children.OfType<SquidButton>().First(b => b.Icon == "download.png").buttonImage));
            AppHost.WaitFor(() => Sheet(Translate.GRIB) != null, "the GRIB page");
            return AppHost.OnUI(() => GribPage.Instance);
        }

        static void Pick(GribPage page, string model)
        {
            var picker = page.FindByName<Picker>("pckModelName");
            // The picker lists models by CleanName. Single throws if the LIB matches no model or
            // more than one.
            picker.SelectedIndex = picker.Items.IndexOf(Model.All.Single(m => m.LIB == model).CleanName);
        }

        // In place of the stand-in server until disposed: every answer is the same error page, with or
        // without its length.
        static IDisposable ErrorPages(bool withLength)
        {
            // Binding to port 0 lets the system choose a free port; the listener is stopped and
            // that port is given to the HttpListener.
            var free = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            free.Start();
            string url = "http://127.0.0.1:" + ((System.Net.IPEndPoint)free.LocalEndpoint).Port + "/";
            free.Stop();
            var listener = new System.Net.HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            Task.Run(async () =>
            {
                // Serves until Stop. After Stop, GetContextAsync throws; the catch swallows it,
                // and the loop ends because IsListening is false.
                while (listener.IsListening)
                {
                    try
                    {
                        var c = await listener.GetContextAsync();
                        byte[] page = Encoding.ASCII.GetBytes("No forecast here");
                        // With a length the client sees Content-Length; otherwise the answer is
                        // chunked and announces no length.
                        if (withLength) c.Response.ContentLength64 = page.Length; else c.Response.SendChunked = true;
                        c.Response.OutputStream.Write(page);
                        c.Response.Close();
                    }
                    catch { }
                }
            });
            string server = Environment.GetEnvironmentVariable("SQUID_SERVER");
            // SQUID_SERVER is pointed at this listener. The Undo restores the earlier value, and
            // an earlier null removes the variable again.
            Environment.SetEnvironmentVariable("SQUID_SERVER", url.TrimEnd('/'));
            return new AppHost.Undo(() =>
            {
                Environment.SetEnvironmentVariable("SQUID_SERVER", server);
                listener.Stop();
            });
        }

        /// <summary>
        /// The body is form-encoded. Everything after the first "&amp;xml=" (5 characters) is
        /// unescaped and parsed, so xml has to be the last field.
        /// </summary>
        static XElement RequestXml(ServerLog.Hit h) => XElement.Parse(Uri.UnescapeDataString(h.Text.Substring(h.Text.IndexOf("&xml=") + 5)));

        // The request's page button (Save, Download, Download with Iridium).
        static void Press(GribPage page, string text) => AppHost.OnUI(() => Click(page.FindByName<StackLayout>("stackButtons").Children.OfType<Button>().Single(b => b.Text == text)));

        // The preferences these jobs change, as found.
        static readonly PreferenceItem[] Touched = { PreferenceItem.Key_SelectedSteps, PreferenceItem.Key_MailCompression, PreferenceItem.Key_EnableIridium, PreferenceItem.Key_AutoDownload, PreferenceItem.Key_AutoDownloadCenteredOnGPS };
        /// <summary>
        /// Read on the UI thread so the snapshot matches what the app holds.
        /// </summary>
        static Dictionary<PreferenceItem, string> Prefs() => AppHost.OnUI(() => Touched.ToDictionary(k => k, k => SquidPreferences.Instance.GetString(k)));

        // Leaves the app as found: no download going on, the pages of this job closed, the request
        // deleted, the preferences back.
        static void Cleanup(int id, Dictionary<PreferenceItem, string> prefs)
        {
            // Any download is aborted first. Then the top modal is closed for as long as it is the
            // GRIB, steps or variables page, waiting each time for it to leave the stack; the loop
            // stops at the first modal with any other title or when none is left.
            AppHost.OnUI(CommonDownload.AbortDownload);
            var titles = new[] { Translate.GRIB, Translate.Selectyoursteps, Translate.Selectyourvariables };
            for (SquidPage top; (top = AppHost.OnUI(() => Modals().LastOrDefault() as SquidPage)) != null && titles.Contains(AppHost.OnUI(() => top.FindByName<Label>("lblTitle").Text));)
            {
                Close(AppHost.OnUI(() => top.FindByName<Label>("lblTitle").Text));
                AppHost.WaitFor(() => !Modals().Contains(top), "the page to close");
            }
            AppHost.OnUI(() =>
            {
                // Every stored request with this id is deleted through Controller. The list is
                // copied first because deleting changes Query.All.
                foreach (var q in Query.All.Where(t => t.id == id).ToList())
                    Controller.DeleteQuery(q);
                foreach (var p in prefs)
                    SquidPreferences.Instance.SetPref(p.Key, p.Value);
                // Saving makes the restored values persist, not just the values held in memory.
                SquidPreferences.Instance.SavePrefs();
            });
        }

        // The list of the variables page opened from the GRIB page.
        static ListView VariableList(GribPage page)
        {
            AppHost.OnUI(() => Tap(page.FindByName<TextButton>("txtVariable")));
            AppHost.WaitFor(() => Sheet(Translate.Selectyourvariables) != null, "the variables page");
            // The variables page sits inside the sheet's baseView ContentView; its lstVariableName
            // list holds the VariableAdapter rows.
            return AppHost.OnUI(() => ((VariablesPage)((ContentView)Sheet(Translate.Selectyourvariables).FindByName<ContentView>("baseView").Content).Content).FindByName<ListView>("lstVariableName"));
        }

        // The variables page: None, then the variables of these aliases.
        static void Variables(GribPage page, params string[] aliases)
        {
            var list = VariableList(page);
            AppHost.OnUI(() =>
            {
                // The last Button in the first StackLayout beside the list is pressed as None.
                // Then every adapter whose alias is listed is checked, so calling this with no
                // aliases leaves no variable selected.
                Click(((StackLayout)list.Parent).Children.OfType<StackLayout>().First().Children.OfType<Button>().Last());
                foreach (var a in ((IEnumerable<VariableAdapter>)list.ItemsSource).Where(a => aliases.Contains(a.myVar.Alias)))
                    a.isChecked = true;
            });
            Ok(Translate.Selectyourvariables);
        }

        /// <summary>
        /// The close control is the first ImageButton among the logical children of the title
        /// label's parent.
        /// </summary>
        static void Close(string title) => AppHost.OnUI(() => Tap(Sheet(title).FindByName<Label>("lblTitle").Parent.LogicalChildren.OfType<GaldeMex.ImageButton>().First()));
        static void Ok(string title) => AppHost.OnUI(() => Tap(Sheet(title).FindByName<TextButton>("txtButton")));

        // Job 3: the area from the box editor, a model, the 48h preset then custom steps, two variables
        // and a name give the estimate shown; Save stores the request (and a copy of its own for
        // auto-download) and lists it, and the variables page
        // shows its variables on and takes one off; the listed request
        // loads back over an edited one and its trash deletes it from the table and the store.
        [Fact]
        public void RequestIsComposedSavedListedLoadedAndDeleted()
        {
            AppHost.Ready();
            var prefs = Prefs();
            int id = -1;
            // The box editor sets the area to 48N 8W to 42N 2E, and the assertion just below
            // checks that the query took it.
            GribPage page = OpenOn(48, -8, 42, 2);
            try
            {
                AppHost.OnUI(() =>
                {
                    var q = Controller.CurrentQuery;
                    Assert.Equal((48.0, -8.0, 42.0, 2.0), (q.LatitudeNW, q.LongitudeNW, q.LatitudeSE, q.LongitudeSE));
                    Pick(page, "GLOBAL");
                    Click(page.FindByName<Button>("fortyeight"));
                    // The 48 h preset gives 17 steps, 0 to 48 every 3, joined with ", ".
                    Assert.Equal(string.Join(", ", Enumerable.Range(0, 17).Select(i => i * 3)), Controller.CurrentQuery.Steps);
                    // The last button beside "all" opens the steps page.
                    Click(page.FindByName<Button>("all").Parent.LogicalChildren.OfType<Button>().Last());
                });
                AppHost.WaitFor(() => Sheet(Translate.Selectyoursteps) != null, "the steps page");
                AppHost.OnUI(() =>
                {
                    var sp = (StepsPage)((ContentView)Sheet(Translate.Selectyoursteps).FindByName<ContentView>("baseView").Content).Content;
                    // Every switch is turned off before four are turned on, so only 0, 6, 12 and
                    // 84 remain.
                    foreach (var sw in sp.StepSwitchDic.Values)
                        sw.IsToggled = false;
                    foreach (int h in new[] { 0, 6, 12, 84 })
                        sp.StepSwitchDic[h].IsToggled = true;
                });
                Ok(Translate.Selectyoursteps);
                Variables(page, "10u,10v", "prmsl");
                AppHost.OnUI(() =>
                {
                    page.FindByName<Entry>("entName").Text = "Biscay";
                    Assert.Equal("0, 6, 12, 84", Controller.CurrentQuery.Steps);
                    // The estimate label must read exactly 830B for this area, model, these steps
                    // and two variables.
                    Assert.Equal(Translate.Estimate + "830B", page.FindByName<Label>("lblEstim").Text);
                    // With auto-download on, Save stores a second request with its own id for
                    // auto-download; that is why finally runs Cleanup for it as well.
                    page.FindByName<Switch>("swtAutoDownload").IsToggled = true;
                    Click(page.FindByName<StackLayout>("stackButtons").Children.OfType<Button>().Single(b => b.Text == Translate.Save));
                    Query saved = Query.All.Single(t => t.Name == "Biscay");
                    id = saved.id;
                    Assert.NotEqual(id, Query.All.Single(t => t.IsAutoDownload).id);
                    Assert.Equal((48.0, -8.0, 42.0, 2.0, "GLOBAL", "0, 6, 12, 84"), (saved.LatitudeNW, saved.LongitudeNW, saved.LatitudeSE, saved.LongitudeSE, saved.model.LIB, saved.Steps));
                    Assert.Equal(new[] { "10u,10v", "prmsl" }, saved.Variables.Select(v => v.Alias));
                    Assert.Contains(DBManager.LoadTable<Query>(), t => t.Name == "Biscay");
                    // Exactly one QueryView in the list is bound to the saved request.
                    Assert.Single(page.FindByName<StackLayout>("stkViewSearch").Children.OfType<QueryView>(), v => v.BindingContext == saved);
                });
                var list = VariableList(page);
                AppHost.OnUI(() =>
                {
                    var items = (IEnumerable<VariableAdapter>)list.ItemsSource;
                    Assert.Equal(new[] { "10u,10v", "prmsl" }, items.Where(a => a.isChecked).Select(a => a.myVar.Alias));
                    items.Single(a => a.myVar.Alias == "prmsl").isChecked = false;
                    // Unchecking a row changes CurrentQuery at once, before OK is pressed.
                    Assert.Equal(new[] { "10u,10v" }, Controller.CurrentQuery.Variables.Select(v => v.Alias));
                });
                Ok(Translate.Selectyourvariables);
                AppHost.OnUI(() =>
                {
                    page.FindByName<Entry>("entName").Text = "edited";
                    // The name and the steps are changed, so loading the saved request shows up in
                    // both.
                    Click(page.FindByName<Button>("twentyfour"));
                });
                // The first child of the listed request's view holds its controls: child 0 loads
                // the request and child 1 is its trash.
                var row = AppHost.OnUI(() => (StackLayout)((StackLayout)page.FindByName<StackLayout>("stkViewSearch").Children.OfType<QueryView>().Single(v => ((Query)v.BindingContext).Name == "Biscay").Content).Children[0]);
                using (AppHost.Answering(true))
                {
                    AppHost.OnUI(() => Tap(row.Children[0]));
                    AppHost.WaitFor(() => page.FindByName<Entry>("entName").Text == "Biscay", "the saved request to load");
                    Assert.Equal("0, 6, 12, 84", AppHost.OnUI(() => Controller.CurrentQuery.Steps));
                    AppHost.OnUI(() => Tap(row.Children[1]));
                    AppHost.WaitFor(() => !Query.All.Any(t => t.Name == "Biscay"), "the request to be deleted");
                }
                AppHost.OnUI(() =>
                {
                    Assert.DoesNotContain(page.FindByName<StackLayout>("stkViewSearch").Children.OfType<QueryView>(), v => ((Query)v.BindingContext).Name == "Biscay");
                    Assert.DoesNotContain(DBManager.LoadTable<Query>(), t => t.Name == "Biscay");
                });
            }
            finally
            {
                // The auto-download request's id was never captured, so it is looked up before the
                // saved request is cleaned up.
                Cleanup(AppHost.OnUI(() => Query.All.FirstOrDefault(t => t.IsAutoDownload)?.id ?? -1), prefs);
                Cleanup(id, prefs);
            }
        }

        // Job 4: Download sends the request the page holds (area, steps, variables); the answer is shown
        // as progress up to its length, written under GribPath, recorded under the request and loaded;
        // the GRIB page lists it under its request, and its trash deletes and unloads it.
        [Fact]
        public void DownloadedFileIsWrittenListedAndLoaded()
        {
            AppHost.Ready();
            var prefs = Prefs();
            using var log = new ServerLog();
            var progress = new List<int>();
            // Every progress report is collected under a lock, because the handler can run off the
            // UI thread.
            CommonDownload.PBarIncreaseDelegate seen = (p, m) => { lock (progress) progress.Add(p); };
            CommonDownload.pBarMove += seen;
            int id = -1;
            try
            {
                GribPage page = OpenOn(47, -6, 44, -1);
                List<string> vars = AppHost.OnUI(() =>
                {
                    Pick(page, "GLOBAL");
                    Click(page.FindByName<Button>("twentyfour"));
                    return Controller.CurrentQuery.Variables.Select(v => v.Alias).ToList();
                });
                Press(page, Translate.Download);
                id = AppHost.OnUI(() => Controller.CurrentQuery.id);
                // Waits for the stored file record and for a loaded file whose key ends with that
                // record's filename.
                AppHost.WaitFor(() => GribFile.All.Any(f => f.queryID == id) && SquidMultipleFiles.Instance.ListOfLoadedGribFiles.Keys.Any(k => k.EndsWith(GribFile.All.First(f => f.queryID == id).filename)), "the file to be loaded");

                // Exactly one POST may reach the request endpoint.
                var post = log.Hits("/squidmobile/gribrequest.php").Single();
                XElement xml = RequestXml(post);
                var area = xml.Element("area");
                // The area attributes repeat the OpenOn arguments: top 47, left -6, bottom 44,
                // right -1.
                Assert.Equal(new[] { "World", "47", "-6", "44", "-1" }, new[] { "name", "top", "left", "bottom", "right" }.Select(a => (string)area.Attribute(a)));
                // The 24 h preset sends 9 steps, 0 to 24 every 3. In the XML they are joined
                // without spaces, unlike Query.Steps.
                Assert.Equal("0,3,6,9,12,15,18,21,24", (string)xml.Element("steps"));
                Assert.Equal(vars, xml.Elements("variable").Select(v => (string)v.Attribute("alias")));
                // The highest progress value must equal the Content-Length the server answered
                // with.
                Assert.Equal(post.Length, progress.Max());

                GribFile file = AppHost.OnUI(() => GribFile.All.Single(f => f.queryID == id));
                string path = Path.Combine(Constants.GribPath, file.filename);
                // The name starts with the area name and an underscore.
                Assert.StartsWith("World_20", file.filename);
                Assert.True(File.Exists(path));
                AppHost.OnUI(() =>
                {
                    DorroZaGribManager m = SquidMultipleFiles.Instance.ListOfLoadedGribFiles[path];
                    // The loaded file holds all 9 requested steps and exactly the requested
                    // variables.
                    Assert.Equal(9, m.ListOfSteps.Count);
                    Assert.Equal(vars.OrderBy(v => v), m.ListOfAvailableVariable.Select(v => v.Alias).OrderBy(v => v));
                    Area a = m.GetGribArea();
                    Assert.Equal((47.0, -6.0, 44.0, -1.0), (a.nwLat, a.nwLon, a.seLat, a.seLon));
                });

                page = Download();
                // Among the request's rows, the one with a label showing the file's name; its last
                // child is the trash.
                var row = AppHost.OnUI(() => ((StackLayout)page.FindByName<StackLayout>("stkViewSearch").Children.OfType<QueryView>().Single(v => ((Query)v.BindingContext).id == id).Content)
                    .Children.OfType<StackLayout>().Single(r => r.Children.OfType<Label>().Any(l => l.Text == file.name)));
                using (AppHost.Answering(true))
                {
                    AppHost.OnUI(() => Tap(row.Children.Last()));
                    // Deleting must remove the file from disk and unload it.
                    AppHost.WaitFor(() => !File.Exists(path) && !SquidMultipleFiles.Instance.ListOfLoadedGribFiles.ContainsKey(path), "the file to be deleted");
                }
                Close(Translate.GRIB);
            }
            finally
            {
                // pBarMove is a static event, so the handler has to be removed or it would keep
                // running in later tests.
                CommonDownload.pBarMove -= seen;
                Cleanup(id, prefs);
            }
        }

        // The progress panel the download shows on the globe, and its Pause/Resume and Cancel buttons.
        static SquidProgress Progress() => MainPage.Instance.FindByName<RelativeLayout>("OverlayBase").Children.OfType<SquidProgress>().LastOrDefault();
        // Runs act once, with the bytes received, when the transfer is under way (the first report is the length).
        static CommonDownload.PBarIncreaseDelegate UnderWay(Action<int> act)
        {
            // The closure state lives in the returned handler. The first report with no message
            // while total is 0 is taken as the length. A later report strictly between 0 and total
            // runs act once, and Interlocked.Exchange keeps concurrent reports from running it
            // twice. For example, reports of 5000, 0, 1200 and 3000 give act(1200) only; reports
            // carrying a message are ignored.
            int total = 0, done = 0;
            return (p, m) =>
            {
                if (m == null && total == 0)
                    total = p;
                else if (m == null && p > 0 && p < total && Interlocked.Exchange(ref done, 1) == 0)
                    act(p);
            };
        }

        /// <summary>
        /// The third child of the progress panel holds its TextButtons: 0 is Pause/Resume and 1 is
        /// Cancel.
        /// </summary>
        static TextButton ProgressButton(int i) => ((StackLayout)((StackLayout)Progress().Content).Children[2]).Children.OfType<TextButton>().ElementAt(i);

        // Job 4: Pause on the progress panel during the transfer stops it without a file; Resume asks
        // the server only for the rest (Range from the offset reached, one resume id, the one the
        // request was posted with) and the whole file is written and loaded. Cancel leaves no file.
        [Fact]
        public void PausedDownloadResumesFromItsOffsetAndCancelLeavesNothing()
        {
            AppHost.Ready();
            var prefs = Prefs();
            using var log = new ServerLog();
            // paused is written by the download's progress handler and polled by WaitFor.
            int paused = 0, id = -1;
            // Taps a progress button once the transfer is under way.
            CommonDownload.PBarIncreaseDelegate At(int button) => UnderWay(p =>
            {
                paused = p;
                AppHost.OnUI(() => Tap(ProgressButton(button)));
            });
            CommonDownload.PBarIncreaseDelegate pause = At(0);
            try
            {
                GribPage page = OpenOn(60, -40, 20, 20);
                AppHost.OnUI(() =>
                {
                    Pick(page, "GLOBAL");
                    Click(page.FindByName<Button>("all"));
                });
                CommonDownload.pBarMove += pause;
                Press(page, Translate.Download);
                id = AppHost.OnUI(() => Controller.CurrentQuery.id);
                // The pause has taken effect once the first button reads Resume.
                AppHost.WaitFor(() => paused > 0 && Progress() != null && ProgressButton(0).Text == Translate.Resume, "the pause");
                // The 1.5 s sleep gives a stray resume call or file write time to appear before
                // the three assertions.
                Thread.Sleep(1500);
                var post = log.Hits("/squidmobile/gribrequest.php").Single();
                Assert.True(paused < post.Length);
                Assert.Empty(log.Hits("/squidmobile/resumedownload.php"));
                Assert.DoesNotContain(GribFile.All.ToList(), f => f.queryID == id);

                AppHost.OnUI(() => Tap(ProgressButton(0)));
                AppHost.WaitFor(() => GribFile.All.Any(f => f.queryID == id), "the resumed file");
                var get = log.Hits("/squidmobile/resumedownload.php").Single();
                // The resume id is the posted resume_id field; Substring(10) skips "resume_id=".
                string resumeId = post.Text.Split('&').Single(f => f.StartsWith("resume_id=")).Substring(10);
                // The resume call's query must be exactly an empty resume_id followed by the
                // posted one.
                Assert.Equal("?resume_id=&resume_id=" + resumeId, get.Query);
                // The Range header "bytes=N-" yields N, which must be positive and no more than
                // the bytes reached at the pause.
                long from = long.Parse(get.Range.Substring("bytes=".Length).TrimEnd('-'));
                Assert.True(from > 0 && from <= paused);
                // The server answers 206 with only the rest: 50000 bytes in all, resumed from
                // 20000, gives a length of 30000.
                Assert.Equal((206, post.Length - from), (get.Status, get.Length));
                string path = Path.Combine(Constants.GribPath, GribFile.All.Single(f => f.queryID == id).filename);
                AppHost.WaitFor(() => SquidMultipleFiles.Instance.ListOfLoadedGribFiles.ContainsKey(path), "the resumed file to be loaded");
                // With every step requested, the loaded file holds as many steps as the model's
                // StepList.
                Assert.Equal(AppHost.OnUI(() => Model.All.Single(m => m.LIB == "GLOBAL").StepList.Count()), AppHost.OnUI(() => SquidMultipleFiles.Instance.ListOfLoadedGribFiles[path].ListOfSteps.Count));
                // The first request is cleaned up here so the second run starts from an empty
                // page.
                Cleanup(id, prefs);

                paused = 0;
                CommonDownload.pBarMove -= pause;
                // The handler is swapped for one that taps Cancel (button 1) instead of Pause.
                pause = At(1);
                CommonDownload.pBarMove += pause;
                page = Download();
                Press(page, Translate.Download);
                id = AppHost.OnUI(() => Controller.CurrentQuery.id);
                AppHost.WaitFor(() => paused > 0 && Progress() == null, "the download to be cancelled");
                Thread.Sleep(1500);
                // The cancelled run posted once more, making 2 posts, and left no file.
                Assert.Equal(2, log.Hits("/squidmobile/gribrequest.php").Count);
                Assert.DoesNotContain(GribFile.All.ToList(), f => f.queryID == id);

                // Paused, then cancelled: the download ends there, with no file and nothing more asked.
                paused = 0;
                CommonDownload.pBarMove -= pause;
                pause = At(0);
                CommonDownload.pBarMove += pause;
                // DownloadQuery is called directly to get its Task. It is paused and then
                // cancelled while paused, and the Task must finish within 10 s. The counts become
                // 3 posts with still only 1 resume call.
                var download = AppHost.OnUI(() => Controller.DownloadQuery(Controller.CurrentQuery, false));
                AppHost.WaitFor(() => paused > 0 && Progress() != null && ProgressButton(0).Text == Translate.Resume, "the pause");
                AppHost.OnUI(() => Tap(ProgressButton(1)));
                Assert.True(download.Wait(TimeSpan.FromSeconds(10)), "the cancelled download still waits");
                Assert.Equal((3, 1), (log.Hits("/squidmobile/gribrequest.php").Count, log.Hits("/squidmobile/resumedownload.php").Count));
                Assert.DoesNotContain(GribFile.All.ToList(), f => f.queryID == id);
            }
            finally
            {
                CommonDownload.pBarMove -= pause;
                Cleanup(id, prefs);
            }
        }

        static string Outbox => Path.Combine(AppHost.Home, "outbox");

        // Job 4: GribMail is closed to the shared free account; for an account of its own the request
        // goes as a mail (one uncompressed grib_request per zone) to $HOME/outbox, not to the server.
        [Fact]
        public void GribMailGoesToTheOutbox()
        {
            AppHost.Ready();
            var prefs = Prefs();
            using var log = new ServerLog();
            string email = AppHost.OnUI(() => CommonParam.Instance.EMAIL);
            int id = -1;
            // Mail files already present are noted, so only the new one is read.
            var before = Directory.Exists(Outbox) ? Directory.GetFiles(Outbox, "mail-*") : new string[0];
            try
            {
                // With the shared free account set, both the mail switch and its options stack
                // must be disabled.
                AppHost.OnUI(() => CommonParam.Instance.EMAIL = "freeapp@mail.example");
                GribPage page = Download();
                Assert.False(AppHost.OnUI(() => page.FindByName<Switch>("swtMail").IsEnabled || page.FindByName<StackLayout>("stkGBMail").IsEnabled));
                Close(Translate.GRIB);

                AppHost.OnUI(() => CommonParam.Instance.EMAIL = "skipper@example.org");
                page = OpenOn(47, -6, 44, -1);
                AppHost.OnUI(() =>
                {
                    Assert.True(page.FindByName<Switch>("swtMail").IsEnabled);
                    page.FindByName<Switch>("swtMail").IsToggled = true;
                    Assert.True(page.FindByName<StackLayout>("stkCompression").IsVisible);
                    // Compression is switched on and then off again, so the mail must say "no".
                    page.FindByName<Switch>("swtCompression").IsToggled = true;
                    page.FindByName<Switch>("swtCompression").IsToggled = false;
                    Pick(page, "GLOBAL");
                    Click(page.FindByName<Button>("twentyfour"));
                });
                Press(page, Translate.Download);
                id = AppHost.OnUI(() => Controller.CurrentQuery.id);
                AppHost.WaitFor(() => Directory.Exists(Outbox) && Directory.GetFiles(Outbox, "mail-*").Except(before).Any(), "the mail");
                string mail = File.ReadAllText(Directory.GetFiles(Outbox, "mail-*").Except(before).Single());
                // The headers are matched exactly, with \n line ends.
                Assert.Contains("To: gribmail@mail.example\nSubject: GribMail\n", mail);
                // The XML starts at <gribmail>; everything before it is mail header.
                XElement xml = XElement.Parse(mail.Substring(mail.IndexOf("<gribmail>")).Trim());
                // This area gives one zone, so exactly one grib_request.
                var area = xml.Elements("grib_request").Single().Element("area");
                Assert.Equal(new[] { "World", "47", "-6", "44", "-1" }, new[] { "name", "top", "left", "bottom", "right" }.Select(a => (string)area.Attribute(a)));
                Assert.Equal("no", (string)xml.Element("grib_request").Element("compression"));
                Assert.Equal("0,3,6,9,12,15,18,21,24", (string)xml.Element("grib_request").Element("steps"));
                // A mail request must post nothing to the server.
                Assert.Empty(log.Hits("/squidmobile/gribrequest.php"));
            }
            finally
            {
                // Restores the email and clears isMail on the current query, so later downloads go
                // to the server.
                AppHost.OnUI(() => (CommonParam.Instance.EMAIL, Controller.CurrentQuery.isMail) = (email, false));
                Cleanup(id, prefs);
            }
        }

        // Job 4: with Iridium on in the preferences the page offers the Iridium download; it opens the
        // GO box's internet call (performTask "set state" true) before the request goes out through it,
        // closes the call afterwards, and the file is loaded as usual.
        [Fact]
        public void IridiumDownloadGoesThroughTheGoBox()
        {
            AppHost.Ready();
            var prefs = Prefs();
            using var log = new ServerLog();
            int id = -1, larger = -1;
            try
            {
                AppHost.OnUI(() =>
                {
                    // Saved before the page opens, so the page shows btnDownloadIridium.
                    SquidPreferences.Instance.SetPref(PreferenceItem.Key_EnableIridium, "true");
                    SquidPreferences.Instance.SavePrefs();
                });
                GribPage page = OpenOn(47, -6, 44, -1);
                AppHost.OnUI(() =>
                {
                    Assert.True(page.FindByName<Button>("btnDownloadIridium").IsVisible);
                    Pick(page, "GLOBAL");
                    Click(page.FindByName<Button>("twentyfour"));
                });
                Press(page, Translate.DownloadIridium);
                id = AppHost.OnUI(() => Controller.CurrentQuery.id);
                AppHost.WaitFor(() => GribFile.All.Any(f => f.queryID == id), "the file through Iridium", 60);
                // The call counts as closed once an sdk.php body sets "set state" to false,
                // matched on the exact XML layout.
                AppHost.WaitFor(() => log.Hits("/sdk/sdk.php").Any(h => h.Text.Contains("set state</name>") && h.Text.Contains("<value>false</value>\n            <dataType>boolean</dataType>\n          </options>\n        </requestList>")), "the call to be closed");

                var all = log.Hits("/sdk/sdk.php").Concat(log.Hits("/squidmobile/gribrequest.php")).ToList();
                int open = all.FindIndex(h => h.Text.Contains("<name>set state</name>\n            <value>true</value>"));
                int post = all.FindIndex(h => h.Path == "/squidmobile/gribrequest.php");
                Assert.True(open >= 0 && open < post, "the internet call opened before the request");
                // The request sent during the call is the usual one for the World area.
                Assert.Equal("World", (string)RequestXml(all[post]).Element("area").Attribute("name"));
                string path = Path.Combine(Constants.GribPath, AppHost.OnUI(() => GribFile.All.Single(f => f.queryID == id).filename));
                AppHost.WaitFor(() => SquidMultipleFiles.Instance.ListOfLoadedGribFiles.ContainsKey(path), "the file to be loaded");

                // Cancel tapped twice during the transfer of a larger one: it ends with no file.
                bool cancelled = false;
                Exception tapped = null;
                CommonDownload.PBarIncreaseDelegate twice = UnderWay(p =>
                {
                    cancelled = true;
                    // Cancel is tapped twice in one UI action. An exception there would be thrown
                    // on the download's thread, so it is caught and checked by Assert.Null below.
                    try { AppHost.OnUI(() => { Tap(ProgressButton(1)); Tap(ProgressButton(1)); }); } catch (Exception e) { tapped = e; }
                });
                CommonDownload.pBarMove += twice;
                try
                {
                    page = OpenOn(60, -40, 20, 20);
                    // "all" steps on the large area make the transfer long enough to cancel.
                    AppHost.OnUI(() => Click(page.FindByName<Button>("all")));
                    Press(page, Translate.DownloadIridium);
                    larger = AppHost.OnUI(() => Controller.CurrentQuery.id);
                    AppHost.WaitFor(() => cancelled && Progress() == null, "the download to be cancelled", 60);
                }
                finally
                {
                    CommonDownload.pBarMove -= twice;
                }
                Assert.Null(tapped);
                // The 1.5 s sleep gives a late write time to appear before checking that no file
                // was recorded.
                Thread.Sleep(1500);
                Assert.DoesNotContain(GribFile.All.ToList(), f => f.queryID == larger);
            }
            finally
            {
                // Both requests are cleaned up; an id of -1 is passed when that download never
                // started.
                Cleanup(larger, prefs);
                Cleanup(id, prefs);
            }
        }

        // Job 3: asked at start with a GPS position, yes turns auto-download on and downloads a
        // 10x10 degree area round the position (the finest model within the size budget, wind and
        // temperature, 3-hourly steps to 48 h); a later start reuses that file without a new request.
        [Fact]
        public void AutoDownloadAskedAtStartDownloadsAroundThePosition()
        {
            AppHost.Ready();
            var prefs = Prefs();
            using var log = new ServerLog();
            // The earlier SQUID_GPS value and position are kept so finally can restore them.
            string gps = Environment.GetEnvironmentVariable("SQUID_GPS");
            var (lat, lng) = AppHost.OnUI(() => (NMEAGPSController.Latitude, NMEAGPSController.Longitude));
            Query query = null;
            try
            {
                Environment.SetEnvironmentVariable("SQUID_GPS", "45.5,-5.25");
                // The GPS controller has to pick up the new variable before AlreadyLogged reads
                // the position.
                AppHost.WaitFor(() => NMEAGPSController.Latitude == 45.5 && NMEAGPSController.Longitude == -5.25, "the GPS to take the position");
                using (AppHost.Answering(true))
                    AppHost.OnUI(() =>
                    {
                        SquidPreferences.Instance.SetPref(PreferenceItem.Key_AutoDownloadCenteredOnGPS, "true");
                        SquidPreferences.Instance.SetPref(PreferenceItem.Key_AutoDownload, "false");
                        // Auto-download off and the proposed version at 0 make AlreadyLogged offer
                        // auto-download again; the question is answered yes.
                        CommonParam.Instance.proposedAutoDownloadVersion = 0;
                        MainPage.Instance.AlreadyLogged();
                    });
                // Polls, storing the found request in query, until it has exactly one file and
                // that file is loaded.
                AppHost.WaitFor(() => (query = Query.All.FirstOrDefault(q => q.IsAutoDownload)) != null && query.GribList.Count == 1
                    && SquidMultipleFiles.Instance.ListOfLoadedGribFiles.ContainsKey(Path.Combine(Constants.GribPath, query.GribList[0].filename)), "the auto-download", 60);
                // Waits until no modal page is left open.
                AppHost.WaitFor(() => !Application.Current.MainPage.Navigation.ModalStack.Any(), "the catalogue update to close", 60);
                AppHost.OnUI(() =>
                {
                    Assert.Equal("true", SquidPreferences.Instance.GetString(PreferenceItem.Key_AutoDownload));
                    // A 10x10 degree box centred on 45.5, -5.25: 45.5 ± 5 gives 50.5 and 40.5, and
                    // -5.25 ± 5 gives -10.25 and -0.25.
                    Assert.Equal((50.5, -10.25, 40.5, -0.25, "EUROPE"), (query.LatitudeNW, query.LongitudeNW, query.LatitudeSE, query.LongitudeSE, query.model.LIB));
                });
                XElement xml = RequestXml(log.Hits("/squidmobile/gribrequest.php").Single());
                Assert.Equal(new[] { "Europe", "50.5", "-10.25", "40.5", "-0.25" }, new[] { "name", "top", "left", "bottom", "right" }.Select(a => (string)xml.Element("area").Attribute(a)));
                // 17 steps, 0 to 48 every 3.
                Assert.Equal(string.Join(",", Enumerable.Range(0, 17).Select(i => i * 3)), (string)xml.Element("steps"));
                Assert.Equal(new[] { "10u,10v", "2t" }, xml.Elements("variable").Select(v => (string)v.Attribute("alias")));

                // Another start's auto-download must finish without a second POST and keep the
                // very same query object current.
                Task again = AppHost.OnUI(() => MainPage.Instance.LaunchAutoDownload());
                AppHost.WaitFor(() => again.IsCompleted, "the next start's auto-download");
                Assert.Single(log.Hits("/squidmobile/gribrequest.php"));
                Assert.Same(query, AppHost.OnUI(() => Controller.CurrentQuery));
            }
            finally
            {
                Environment.SetEnvironmentVariable("SQUID_GPS", gps);
                Cleanup(query?.id ?? -1, prefs);
                AppHost.OnUI(() =>
                {
                    // CurrentQuery, the position and proposedAutoDownloadVersion are set back, and
                    // CommonParam is saved with DBManager.
                    Controller.CurrentQuery = null;
                    (NMEAGPSController.Latitude, NMEAGPSController.Longitude) = (lat, lng);
                    CommonParam.Instance.proposedAutoDownloadVersion = 28;
                    DBManager.SaveItem(CommonParam.Instance);
                });
            }
        }

        // Rules: an incomplete request (no variable) or an unnamed Save is refused with its message and
        // nothing is sent; a zone the server refuses (paid Mediterranean, set paid here) ends in the
        // download problem message with the server's answer, after the free zone's file was written.
        [Fact]
        public void IncompleteRequestAndRefusedZoneGiveTheirMessages()
        {
            AppHost.Ready();
            var prefs = Prefs();
            using var log = new ServerLog();
            IDisposable paid = null;
            int id = -1;
            try
            {
                GribPage page = OpenOn(44, 5, 40, 10);
                // Later alerts are compared from this count, since AppHost.Alerts keeps growing
                // across tests.
                int alerts = AppHost.Alerts.Count;
                // No variable and an empty name: Save must refuse for lack of a name, then
                // Download for the incomplete request, in that order, and the page stays open.
                Variables(page);
                AppHost.OnUI(() => page.FindByName<Entry>("entName").Text = "");
                Press(page, Translate.Save);
                Press(page, Translate.Download);
                AppHost.WaitFor(() => AppHost.Alerts.Count >= alerts + 2, "the two messages");
                Assert.Equal(new[] { Translate.Attention + ": " + Translate.Ifyouwanttosavethequerypleasegiveitaname, Translate.Attention + ": " + Translate.Pleasefillalllines }, AppHost.Alerts.Skip(alerts));
                Assert.NotNull(AppHost.OnUI(() => Sheet(Translate.GRIB)));
                Close(Translate.GRIB);

                // The paid subscription is an IDisposable and is undone in finally.
                paid = AppHost.PaidSubscription();
                page = OpenOn(44, 5, 40, 10);
                AppHost.OnUI(() =>
                {
                    Pick(page, "EUROPE");
                    Click(page.FindByName<Button>("twentyfour"));
                });
                Variables(page, "10u,10v");
                Press(page, Translate.Download);
                id = AppHost.OnUI(() => Controller.CurrentQuery.id);
                AppHost.WaitFor(() => AppHost.Alerts.Count > alerts + 2, "the download problem");
                Assert.Equal(Translate.Downloadproblem + ": There is a communication error with the server.\nForbidden \n please try later.", AppHost.Alerts.Last());
                var posts = log.Hits("/squidmobile/gribrequest.php");
                // With EUROPE, this area is posted as two zones in order: Europe is answered 200
                // and Mediterranean 403.
                Assert.Equal(new[] { ("Europe", 200), ("Mediterranean", 403) }, posts.Select(h => ((string)RequestXml(h).Element("area").Attribute("name"), h.Status)));
                AppHost.WaitFor(() => GribFile.All.Any(f => f.queryID == id), "the Europe file");
                // The Europe file is still written before the refusal.
                Assert.StartsWith("Europe_20", AppHost.OnUI(() => GribFile.All.Single(f => f.queryID == id).filename));

                // A server answering with an error page: one with no file name is kept as error.txt; one of
                // no announced length ends in the download problem message.
                string error = Path.Combine(Constants.GribPath, "error.txt");
                using (ErrorPages(true))
                    Assert.True(AppHost.OnUI(() => Controller.DownloadQuery(Controller.CurrentQuery, false)).Wait(TimeSpan.FromSeconds(30)), "the download still goes on");
                Assert.Equal("No forecast here", File.ReadAllText(error));
                File.Delete(error);
                alerts = AppHost.Alerts.Count;
                using (ErrorPages(false))
                    Assert.True(AppHost.OnUI(() => Controller.DownloadQuery(Controller.CurrentQuery, false)).Wait(TimeSpan.FromSeconds(30)), "the download still goes on");
                AppHost.WaitFor(() => AppHost.Alerts.Count > alerts, "the download problem");
                Assert.Equal(Translate.Downloadproblem + ": Impossible to receive data.", AppHost.Alerts.Last());
            }
            finally
            {
                paid?.Dispose();
                Cleanup(id, prefs);
            }
        }
    }
}
