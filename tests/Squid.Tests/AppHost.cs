using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content;
using GaldeMex;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace Squid.Tests
{
    // Starts the app once per test run as the launcher does: HOME in a fresh folder, the MainLauncher
    // activity on a UI thread running the host loop. Tests that touch app state share the "app" collection.
    public static class AppHost
    {
        /// <summary>
        /// Serialises Start and StartServer, so two first callers cannot start the app or the
        /// server twice.
        /// </summary>
        static readonly object gate = new object();
        static bool started;

        /// <summary>
        /// Created during type initialisation; the GUID gives each test run a folder of its own.
        /// </summary>
        public static string Home { get; } = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "squid-" + Guid.NewGuid().ToString("N"))).FullName;

        /// <summary>
        /// The static constructor runs before any member of AppHost is used, so HOME already points
        /// at Home when Start launches the app.
        /// </summary>
        static AppHost() => Environment.SetEnvironmentVariable("HOME", Home);

        public static void Start()
        {
            lock (gate)
            {
                // started is set before the thread starts, so later calls return at once even
                // while the app is still starting; Ready's waits cover that gap.
                if (started) return;
                started = true;
                // The launcher is the activity whose ActivityAttribute has MainLauncher set; First
                // throws if there is none.
                var main = typeof(GaldeMex.Constants).Assembly.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
                new Thread(() =>
                {
                    // Init, the alert recorder and the queued launch are all set up before
                    // Host.Run is called, last, on this thread; the thread is a background thread,
                    // so it does not keep the test process alive.
                    Host.Init();
                    // Records each alert as "title: message", taking a lock on Alerts because
                    // tests read the list from their own thread.
                    MessagingCenter.Subscribe<Page, AlertArguments>(recorder, Page.AlertSignalName, (p, a) => { lock (Alerts) Alerts.Add(a.Title + ": " + a.Message); });
                    Host.Post(() => Activity.Launch(main, new Intent("android.intent.action.MAIN")));
                    Host.Run();
                }) { IsBackground = true }.Start();
            }
        }

        // The stand-in server in this process on a free loopback port, SQUID_SERVER pointed at it.
        public static void StartServer()
        {
            lock (gate)
            {
                // Does nothing when SQUID_SERVER is already set, whether by an earlier call or by
                // the environment the tests run in.
                if (Environment.GetEnvironmentVariable("SQUID_SERVER") != null) return;
                // Port 0 lets the system choose a free port; the address is read from Urls only
                // after StartAsync has finished.
                var server = SquidServer.Server.Create(new[] { "--urls", "http://127.0.0.1:0" });
                server.StartAsync().Wait();
                Environment.SetEnvironmentVariable("SQUID_SERVER", server.Urls.First());
            }
        }

        // Server, app and the start's catalogue update done: the state every job test begins from.
        public static void Ready()
        {
            // The server starts first, so SQUID_SERVER is already set when the app starts.
            StartServer();
            Start();
            WaitFor(() => Application.Current?.MainPage is MainPage, "the main page");
            // LastUpdate stays at DateTime.MinValue until an update has finished; this wait allows
            // up to 60 s.
            WaitFor(() => UpdatePage.LastUpdate != DateTime.MinValue && !Application.Current.MainPage.Navigation.ModalStack.Any(), "the start's update to close", 60);
        }

        // The dialogs the app showed, "title: message", in order.
        public static readonly System.Collections.Generic.List<string> Alerts = new System.Collections.Generic.List<string>();
        /// <summary>
        /// The recorder and answerer keys are kept separate, so Answering can remove its own
        /// handlers without removing the alert recorder.
        /// </summary>
        static readonly object recorder = new object(), answerer = new object();

        // Answers the app's dialogs in place of the host, which dismisses them, until disposed.
        public static IDisposable Answering(bool accept, string sheetChoice = null)
        {
            OnUI(() =>
            {
                // The application's own handlers, which dismiss dialogs, are removed first;
                // afterwards alerts are answered with accept, and action sheets with sheetChoice,
                // or with Cancel when sheetChoice is null.
                MessagingCenter.Unsubscribe<Page, AlertArguments>(Application.Current, Page.AlertSignalName);
                MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(Application.Current, Page.ActionSheetSignalName);
                MessagingCenter.Subscribe<Page, AlertArguments>(answerer, Page.AlertSignalName, (p, a) => a.SetResult(accept));
                MessagingCenter.Subscribe<Page, ActionSheetArguments>(answerer, Page.ActionSheetSignalName, (p, a) => a.SetResult(sheetChoice ?? a.Cancel));
            });
            return new Undo(() => OnUI(() =>
            {
                MessagingCenter.Unsubscribe<Page, AlertArguments>(answerer, Page.AlertSignalName);
                MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(answerer, Page.ActionSheetSignalName);
                // On dispose, dismissing handlers are subscribed again under Application.Current:
                // alerts get false and action sheets get Cancel.
                MessagingCenter.Subscribe<Page, AlertArguments>(Application.Current, Page.AlertSignalName, (p, a) => a.SetResult(false));
                MessagingCenter.Subscribe<Page, ActionSheetArguments>(Application.Current, Page.ActionSheetSignalName, (p, a) => a.SetResult(a.Cancel));
            }));
        }

        /// <summary>
        /// Runs its action on every call to Dispose.
        /// </summary>
        internal sealed class Undo : IDisposable
        {
            readonly Action action;
            public Undo(Action action) => this.action = action;
            public void Dispose() => action();
        }

        // A paid subscription held by the test only (the billing stand-in never grants one), removed on dispose.
        public static IDisposable PaidSubscription()
        {
            var sub = OnUI(() =>
            {
                // Subscription type 2, not free, ending 30 days from now; it is only added to
                // UserSub.All, and nothing here saves it.
                var s = new SquidShared.UserSub { id = SquidShared.UserSub.CreateID(), ID_SUB_FK = 2, isFree = false, FIN = DateTime.UtcNow.AddDays(30) };
                SquidShared.UserSub.All.Add(s);
                return s;
            });
            // Removes the very instance that was added.
            return new Undo(() => OnUI(() => SquidShared.UserSub.All.Remove(sub)));
        }

        // The view made on a screen of density 2 and drawn twice (the second time settled), with what
        // its second drawing drew.
        public static (T view, DrawnCanvas drawn) DrawnAtDensity2<T>(Func<T> make, double width, double height) where T : NControl.Abstractions.NControlView
        {
            // The old density is restored in finally, even when make or Draw throws.
            float density = GaldeMex.Droid.DeviceInfo.Density;
            try
            {
                GaldeMex.Droid.DeviceInfo.Density = 2;
                return OnUI(() =>
                {
                    var view = make();
                    var drawn = new DrawnCanvas();
                    // The first drawing goes to a throwaway canvas; only the second drawing, made
                    // after the view has settled, is recorded and returned.
                    view.Draw(new DrawnCanvas(), new NGraphics.Rect(0, 0, width, height));
                    view.Draw(drawn, new NGraphics.Rect(0, 0, width, height));
                    return (view, drawn);
                });
            }
            finally
            {
                GaldeMex.Droid.DeviceInfo.Density = density;
            }
        }

        public static string Data(string name) => Path.Combine(AppContext.BaseDirectory, "data", name);

        /// <summary>
        /// Uses the first tap recognizer on the view; First throws if the view has none.
        /// </summary>
        public static void Tap(View v) => v.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(v);

        // The element and everything below it.
        public static System.Collections.Generic.IEnumerable<Element> Tree(Element e) => new[] { e }.Concat(((IElementController)e).LogicalChildren.SelectMany(Tree));

        /// <summary>
        /// Posts f to the host loop and waits up to 30 s for it to finish; an exception thrown by f
        /// is rethrown here on the calling thread, and a timeout fails the test.
        /// </summary>
        public static T OnUI<T>(Func<T> f)
        {
            T result = default;
            Exception error = null;
            using var done = new ManualResetEventSlim();
            Host.Post(() => { try { result = f(); } catch (Exception e) { error = e; } done.Set(); });
            Assert.True(done.Wait(TimeSpan.FromSeconds(30)), "UI thread did not answer");
            if (error != null) throw error;
            return result;
        }

        /// <summary>
        /// Runs the action through the Func overload; the 0 it returns is discarded.
        /// </summary>
        public static void OnUI(Action a) => OnUI(() => { a(); return 0; });

        public static void WaitFor(Func<bool> condition, string what, int seconds = 30)
        {
            // The condition is checked on the UI thread every 100 ms, and the test fails once the
            // deadline passes with the condition still false; the default of 30 s allows about 300
            // checks.
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!OnUI(condition))
            {
                Assert.True(DateTime.UtcNow < end, "timed out waiting for " + what);
                Thread.Sleep(100);
            }
        }
    }

    // The texts and rectangles a view draws, in device pixels (text measured by a real canvas).
    public sealed class DrawnCanvas : NGraphics.ICanvas
    {
        /// <summary>
        /// A 1 by 1 image canvas used only for MeasureText, so the measured text sizes are real.
        /// </summary>
        readonly NGraphics.ICanvas measure = NGraphics.Platforms.Current.CreateImageCanvas(new NGraphics.Size(1, 1));
        public readonly System.Collections.Generic.List<(string text, NGraphics.Rect frame)> Texts = new System.Collections.Generic.List<(string, NGraphics.Rect)>();
        public readonly System.Collections.Generic.List<(NGraphics.Rect frame, NGraphics.Brush brush)> Rectangles = new System.Collections.Generic.List<(NGraphics.Rect, NGraphics.Brush)>();

        /// <summary>
        /// Saving, restoring and rotating do nothing here, so recorded frames are not transformed;
        /// only text and rectangles are kept.
        /// </summary>
        public void SaveState() { }
        public void RestoreState() { }
        public void Rotate(double degrees) { }
        public NGraphics.Size MeasureText(string text, NGraphics.Font font) => measure.MeasureText(text, font);
        /// <summary>
        /// Keeps only the text and its frame; the font, alignment, pen and brush are dropped.
        /// </summary>
        public void DrawText(string text, NGraphics.Rect frame, NGraphics.Font font, NGraphics.TextAlignment alignment = NGraphics.TextAlignment.Left, NGraphics.Pen pen = null, NGraphics.Brush brush = null) => Texts.Add((text, frame));
        public void DrawPath(System.Collections.Generic.IEnumerable<NGraphics.PathOp> ops, NGraphics.Pen pen = null, NGraphics.Brush brush = null) { }
        /// <summary>
        /// Both DrawRectangle overloads record the frame and brush; the corner size and pen are
        /// dropped.
        /// </summary>
        public void DrawRectangle(NGraphics.Rect frame, NGraphics.Size corner, NGraphics.Pen pen = null, NGraphics.Brush brush = null) => Rectangles.Add((frame, brush));
        public void DrawRectangle(NGraphics.Rect frame, NGraphics.Pen pen = null, NGraphics.Brush brush = null) => Rectangles.Add((frame, brush));
        public void DrawEllipse(NGraphics.Rect frame, NGraphics.Pen pen = null, NGraphics.Brush brush = null) { }
        public void DrawImage(NGraphics.IImage image, NGraphics.Rect frame, double alpha = 1) { }
    }

    /// <summary>
    /// DisableParallelization keeps the tests in the "app" collection from running alongside each
    /// other.
    /// </summary>
    [CollectionDefinition("app", DisableParallelization = true)]
    public class AppCollection { }
}
