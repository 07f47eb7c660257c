using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using GaldeMex;
using GLWorldView;
using SquidShared;
using Xamarin.Forms;
using Xunit;

using static Squid.Tests.AppHost;

namespace Squid.Tests
{
    [Collection("app")]
    public class RoutingTests
    {
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        // Routing is paid: a paid subscription held by the test only (the billing stand-in never grants one).
        // Undone on dispose with everything the routing jobs change: routes loaded and saved, route files,
        // the editor's settings, the mode, the compass and the toolbox.
        static IDisposable Routing(bool paid = true)
        {
            var e = Controller.PathEdit;
            var settings = DBManager.LoadItem<RoutingSettings>();
            var (wind, sea, polar, maxTWA, mail) = (e.windModel, e.seaModel, e.polarName, e.maxTWA, e.isMail);
            var routes = Route.All.ToList();
            var files = Directory.GetFiles(Constants.GribPath, "*.kml").ToList();
            bool toolbox = AppHost.OnUI(() => FloatingToolbox.Instance.IsVisible);
            var sub = paid ? AppHost.PaidSubscription() : null;
            return new Undo(() =>
            {
                sub?.Dispose();
                AppHost.OnUI(() =>
                {
                    var nav = Application.Current.MainPage.Navigation;
                    foreach (var page in nav.ModalStack.OfType<SquidPage>().Reverse())
                        nav.PopModalAsync();
                    FloatingToolbox.Instance.IsVisible = toolbox;
                    if (MainPage.Instance.IsCompasActive())
                        MainPage.Instance.SwitchCompass();
                    foreach (var f in SquidMultipleFiles.Instance.ListOfLoadedRoutingFiles.Keys.ToList())
                        SquidMultipleFiles.Instance.Remove(f);
                    MainPage.Instance.SetMode(SquidMode.Weather);
                    foreach (var f in Directory.GetFiles(Constants.GribPath, "*.kml").Except(files))
                        File.Delete(f);
                    Route.All.RemoveAll(r => !routes.Contains(r));
                    DBManager.SaveTable<Route>();
                    e.NewRoute();
                    (e.windModel, e.seaModel, e.polarName, e.maxTWA, e.isMail) = (wind, sea, polar, maxTWA, mail);
                    DBManager.SaveItem(settings);
                });
            });
        }

        // Presses the button or text button showing this text.
        static void Click(Element root, string text)
        {
            var v = Tree(root).OfType<View>().First(b => (b as Button)?.Text == text || (b is TextButton t && t.Text == text));
            if (v is Button b)
                ((IButtonController)b).SendClicked();
            else
                Tap(v);
        }

        // Visible label texts in order.
        static List<string> Texts(Element e) => Tree(e).OfType<Label>().Where(l => l.IsVisible && ((View)l.Parent).IsVisible).Select(l => l.Text).ToList();

        // The text after a row's caption.
        static string Row(List<string> texts, string caption) => texts[texts.IndexOf(caption) + 1];

        // A tap on the globe at a position, as the globe's touch handling reports it to the page.
        static void TapGlobe(double lat, double lng)
        {
            var engine = typeof(WorldView).GetField("glWorld", Private).GetValue(MainPage.Instance.glView);
            ((WorldView.WorldTapDelegate)typeof(WorldEngine).GetField("DidTap", Private).GetValue(engine))(lat, lng, 10);
        }

        // The view a SquidPage on the modal stack shows.
        static T Shown<T>() where T : View => Application.Current.MainPage.Navigation.ModalStack.OfType<SquidPage>()
            .Select(p => (p.FindByName<ContentView>("baseView").Content as ContentView)?.Content).OfType<T>().LastOrDefault();

        static List<View> RoutingTools() =>
            ((StackLayout)((StackLayout)((ContentView)typeof(MainPage).GetField("routingTools", Private).GetValue(MainPage.Instance)).Content).Children[0]).Children.ToList();

        static StackLayout InfoPanel() =>
            ((FloatingInfo)typeof(MainPage).GetField("floatingInfo", Private).GetValue(MainPage.Instance)).FindByName<StackLayout>("stkVariables");

        // Taps a button of the toolbox.
        static void Toolbox(string name)
        {
            var v = FloatingToolbox.Instance.FindByName<View>(name);
            Tap(v is SquidButton b ? b.buttonImage : v);
        }

        static double Nm(string s) => double.Parse(s, CultureInfo.InvariantCulture);

        // Draws a route on the globe from the routing page, sets the wind model and polar on the routing
        // page and computes it there.
        static RoutePage DrawRoute(params (double lat, double lng)[] points)
        {
            AppHost.OnUI(() => Toolbox("routeBtn"));
            AppHost.WaitFor(() => Shown<RoutePage>() != null, "the routing page");
            AppHost.OnUI(() => Click(Shown<RoutePage>(), Translate.CreateNewPath));
            AppHost.WaitFor(() => Shown<RoutePage>() == null && MainPage.Instance.currentMode == SquidMode.RouteEdit, "route editing");
            AppHost.OnUI(() => { foreach (var p in points) TapGlobe(p.lat, p.lng); });
            AppHost.OnUI(() => Tap(RoutingTools().Last()));
            AppHost.WaitFor(() => Shown<RoutePage>() != null, "the routing page for the missing settings");
            var page = Shown<RoutePage>();
            AppHost.OnUI(() =>
            {
                var wind = page.FindByName<Picker>("pckModelWindName");
                wind.SelectedIndex = wind.Items.IndexOf("Europe 0.25°");
                Controller.PathEdit.polarName = "Cruiser 32";
            });
            return page;
        }

        // Job 3: a route drawn on the globe goes to the server, which sails it with the polar in its
        // wind; the result comes back as a route file, drawn, tracked along the time steps by the boat
        // panel, with its road book; the routing page lists the file to select, share and delete.
        [Fact]
        public void DrawnRouteIsComputedDrawnTrackedAndKeptAsAFile()
        {
            AppHost.Ready();
            using var state = Routing();
            var page = DrawRoute((46.2, -5.0), (45.0, -7.5), (43.8, -9.2));
            AppHost.OnUI(() => Click(page, Translate.ComputeRoute));
            AppHost.WaitFor(() => SquidMultipleFiles.Instance.Tracked != null, "the computed route", 60);

            var route = SquidMultipleFiles.Instance.Tracked;
            var path = Controller.PathEdit.current;
            Assert.True(File.Exists(route.filePath) && route.filePath.EndsWith(".kml"));
            Assert.Equal(("Cruiser 32", 1.0), (route.Polar, route.PolarFactor));
            Assert.Equal(new[] { (46.2, -5.0), (45.0, -7.5), (43.8, -9.2) }, route.originalPath.Select(p => (p.lat, p.lng)));
            Assert.Equal((46.2, -5.0), (route.marks[0].lat, route.marks[0].lng));
            Assert.Equal(Controller.PathEdit.start.Value.AddTicks(-Controller.PathEdit.start.Value.Ticks % TimeSpan.TicksPerMinute), route.marks[0].date);
            Assert.Contains(route.marks, m => (m.lat, m.lng) == (45.0, -7.5));
            Assert.Equal((43.8, -9.2), (route.marks.Last().lat, route.marks.Last().lng));
            // Sailed at the polar's speeds (Cruiser 32 tops at 7.3 kts), not teleported.
            var sog = route.marks.Skip(1).Select(m => m.deltaTotalDist / m.deltaTime * 3600 / 1852).ToList();
            Assert.All(sog, s => Assert.InRange(s, 1, 7.31));
            Assert.Equal(path.Last().Distance, route.marks.Last().totalDist, 50.0);
            AppHost.WaitFor(() => MainPage.Instance.glView.Overlays.OfType<KMLRoute>().Any(), "the route on the globe");

            // Leaving route editing follows the boat along the route: the panel shows where it is at each step.
            AppHost.OnUI(() => Tap(RoutingTools()[0]));
            AppHost.WaitFor(() => MainPage.Instance.currentMode == SquidMode.FollowBoat && InfoPanel().Children.Contains(BoatInfoView.Instance), "following the boat");
            AppHost.WaitFor(() => Texts(BoatInfoView.Instance).Contains("46°12'00\"N"), "the boat at the departure");
            AppHost.OnUI(() => { SquidMultipleFiles.Instance.MoveToNextStep(); SquidMultipleFiles.Instance.MoveToNextStep(); });
            var third = route.marks[2];
            AppHost.WaitFor(() => Row(Texts(BoatInfoView.Instance), "Dist.") == (third.totalDist / 1852).ToString("0.0"), "the boat two steps on");
            Assert.Equal(third.date, route.effectiveDate);

            // The road book opens from the boat panel, its summary giving the route's total.
            AppHost.OnUI(() => Click(BoatInfoView.Instance, Translate.RoadBook));
            AppHost.WaitFor(() => Shown<RoadBookPage>() is RoadBookPage rb && Texts(rb).Contains("Total Dist.  "), "the road book's summary laid out");
            var summary = AppHost.OnUI(() => Texts(Shown<RoadBookPage>()));
            Assert.Equal(path.Last().Distance / 1852, Nm(Row(summary, "Total Dist.  ")), 0.1);
            Assert.Equal("New path", Row(summary, Translate.Path + "  "));
            // On a screen of density 2 the road book opens with the boat's row under its header, and each
            // column is as wide in DIPs: the row's highlight runs through the columns at their widths.
            var (book, drawn) = DrawnAtDensity2(() => new RoadBookView(route), 3000, 1200);
            var highlight = drawn.Rectangles.Where(r => r.brush is NGraphics.SolidBrush b && b.Color.R == 211 && b.Color.G == 211).Select(r => r.frame).ToList();
            var widths = (double[])typeof(RoadBookView).GetField("columnWidths", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(book);
            double header = (double)typeof(RoadBookView).GetField("mainHeader", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(book);
            Assert.Equal(widths.Length, highlight.Count);
            Assert.All(highlight, r => Assert.Equal(header * 2, r.Y, 3));
            Assert.All(highlight.Zip(widths), c => Assert.Equal(c.Second * 2, c.First.Width, 3));

            // An organised layout like the summary's, once emptied, shows none of its old items.
            var organised = AppHost.OnUI(() => new XOrganized.XOrganizedLayout());
            AppHost.OnUI(() => { foreach (var t in summary) organised.Children.Add(new Label { Text = t }); });
            AppHost.WaitFor(() => ((AbsoluteLayout)organised.Content).Children.Count > 0, "the items laid out");
            AppHost.OnUI(() => organised.Children.Clear());
            System.Threading.Thread.Sleep(300);
            Assert.Empty(AppHost.OnUI(() => ((AbsoluteLayout)organised.Content).Children.ToList()));
            AppHost.OnUI(() => Application.Current.MainPage.Navigation.PopModalAsync());
            AppHost.WaitFor(() => !Application.Current.MainPage.Navigation.ModalStack.Any(), "the road book to close");

            // The routing page lists the file: share it, select it back after unloading, delete it.
            AppHost.OnUI(() => SquidMultipleFiles.Instance.Remove(route.filePath));
            AppHost.OnUI(() => Toolbox("routeBtn"));
            AppHost.WaitFor(() => Shown<RoutePage>() != null, "the routing page");
            RouteFileView Row0() => Shown<RoutePage>().FindByName<StackLayout>("stkViewOld").Children.OfType<RouteFileView>().Single(v => ((SquidRoutingFile)v.BindingContext).filePath == route.filePath);
            AppHost.OnUI(() => Click(Row0(), "Share"));
            Assert.Equal(File.ReadAllText(route.filePath), File.ReadAllText(Path.Combine(AppHost.Home, "outbox", Path.GetFileName(route.filePath))));
            AppHost.OnUI(() => Click(Row0(), "New path"));
            AppHost.WaitFor(() => Shown<RoutePage>() == null && SquidMultipleFiles.Instance.Tracked?.filePath == route.filePath, "the selected file loaded");
            AppHost.OnUI(() => Toolbox("routeBtn"));
            AppHost.WaitFor(() => Shown<RoutePage>() != null, "the routing page");
            AppHost.OnUI(() => Tap(Tree(Row0()).OfType<SquidButtonSmall>().Single().buttonImage));
            Assert.False(File.Exists(route.filePath));
            Assert.Empty(AppHost.OnUI(() => Shown<RoutePage>().FindByName<StackLayout>("stkViewOld").Children.OfType<RouteFileView>()
                .Where(v => ((SquidRoutingFile)v.BindingContext).filePath == route.filePath)));
            AppHost.OnUI(() => Application.Current.MainPage.Navigation.PopModalAsync());
            AppHost.WaitFor(() => !Application.Current.MainPage.Navigation.ModalStack.Any(), "the routing page to close");
        }

        // The server's refusal comes back as an .err answer: the app shows its reason, removes the file and
        // loads nothing.
        [Fact]
        public void RefusedRouteShowsTheServersReason()
        {
            AppHost.Ready();
            using var state = Routing();
            var page = DrawRoute((46.2, -5.0), (43.8, -9.2));
            // Under a TWA limit of 20 degrees the boat cannot sail: what is left of the polar is empty.
            AppHost.OnUI(() => { Controller.PathEdit.maxTWA = 20; Click(page, Translate.ComputeRoute); });
            string alert = Translate.ErrorWithRoute + ": " + string.Format(Translate.RoutingErrorRetry, "The polar is empty");
            AppHost.WaitFor(() => { lock (AppHost.Alerts) return AppHost.Alerts.Contains(alert); }, "the server's reason", 60);
            Assert.Empty(Directory.GetFiles(Constants.GribPath, "*.err"));
            Assert.Empty(SquidMultipleFiles.Instance.ListOfLoadedRoutingFiles);
        }

        // The app counts on its paid subscription alone, whose Mediterranean the server does not license
        // to the account (it grants the free one only): the route is refused with that reason.
        [Fact]
        public void RouteInAnAreaTheAccountDoesNotLicenseIsRefused()
        {
            AppHost.Ready();
            using var state = Routing();
            var free = AppHost.OnUI(() => UserSub.All.Where(s => s.ID_SUB_FK == 1).ToList());
            AppHost.OnUI(() => UserSub.All.RemoveAll(free.Contains));
            using var back = new Undo(() => AppHost.OnUI(() => UserSub.All.AddRange(free)));
            var page = DrawRoute((43.0, 5.0), (41.0, 9.0));
            AppHost.OnUI(() => Click(page, Translate.ComputeRoute));
            string alert = Translate.ErrorWithRoute + ": " + string.Format(Translate.RoutingErrorRetry, "No subscription of this account licenses the area Mediterranean");
            AppHost.WaitFor(() => { lock (AppHost.Alerts) return AppHost.Alerts.Contains(alert); }, "the licence reason", 60);
            Assert.Empty(SquidMultipleFiles.Instance.ListOfLoadedRoutingFiles);
        }

        // Job 4: with the boat tracked by GPS, quick routing starts the route at its position; the tap on
        // the destination computes it at once with the routing settings already chosen, and the boat
        // follows the result.
        [Fact]
        public void QuickRouteStartsAtTheGpsPositionAndComputesOnTheDestinationTap()
        {
            AppHost.Ready();
            using var state = Routing();
            string gps = Environment.GetEnvironmentVariable("SQUID_GPS");
            bool tracked = Controller.TrackMode;
            Environment.SetEnvironmentVariable("SQUID_GPS", "46.2,-5.0");
            try
            {
                if (!tracked)
                    AppHost.OnUI(() => Controller.TrackBoat());
                AppHost.WaitFor(() => Controller.BoatControl.recentSpeed.LastOrDefault() is RecordPoint p && (p.lat, p.lng) == (46.2, -5.0), "the GPS position");
                AppHost.OnUI(() =>
                {
                    Controller.PathEdit.windModel = Model.All.Single(m => m.CleanName == "Europe 0.25°");
                    Controller.PathEdit.polarName = "Cruiser 32";
                    Toolbox("quickRouteBtn");
                });
                AppHost.WaitFor(() => MainPage.Instance.currentMode == SquidMode.RouteEdit && MainPage.Instance.isQuick, "quick routing");
                Assert.Equal(new[] { (46.2, -5.0) }, Controller.PathEdit.current.Select(w => (w.lat, w.lng)));
                AppHost.OnUI(() => TapGlobe(45.0, -7.5));
                AppHost.WaitFor(() => SquidMultipleFiles.Instance.Tracked != null, "the quick route", 60);
                var route = SquidMultipleFiles.Instance.Tracked;
                Assert.Equal(new[] { (46.2, -5.0), (45.0, -7.5) }, route.originalPath.Select(p => (p.lat, p.lng)));
                Assert.Equal((45.0, -7.5), (route.marks.Last().lat, route.marks.Last().lng));
                AppHost.WaitFor(() => MainPage.Instance.currentMode == SquidMode.FollowBoat, "following the boat");
            }
            finally
            {
                if (!tracked)
                    AppHost.OnUI(() => Controller.TrackBoat());
                Environment.SetEnvironmentVariable("SQUID_GPS", gps);
            }
        }

        // Job 4: the compass measures from an origin to a target tapped on the globe; the waypoint panel
        // gives bearing and distance as computed by hand on the sphere of 6371 km:
        // (45N 0) to (45N 10E): cos c = sin²45 + cos²45·cos10 = 0.992404, c = 7.0666° = 785.77 km = 424.3 nm;
        // tan θ = sin10 / (sin45·(1 − cos10)) = 16.16, θ = 86.5° (a great circle, not the parallel's 90°).
        // (0 179.5W) to (0 179.5E), west over the date line: 270.0° (not -90), 1° of the equator = 60.0 nm.
        [Fact]
        public void CompassGivesBearingAndDistanceOfTheTarget()
        {
            AppHost.Ready();
            using var state = Routing(paid: false);
            List<string> Panel() => InfoPanel().Children.Contains(WPInfoView.Instance) ? Texts(WPInfoView.Instance) : new List<string>();

            AppHost.OnUI(() => Toolbox("compassBtn"));
            AppHost.OnUI(() => { TapGlobe(45, 0); TapGlobe(45, 10); });
            AppHost.WaitFor(() => Panel().FirstOrDefault() == Translate.Target, "the target in the panel");
            var t = AppHost.OnUI(Panel);
            Assert.Equal(("86.5", "424.3"), (Row(t, "∠"), Row(t, "∆")));
            Assert.DoesNotContain("∑", t);
            // The compass holds two points: further taps only let go of the target.
            AppHost.OnUI(() => { TapGlobe(30, 30); TapGlobe(20, 40); });
            Assert.Equal(new[] { (45.0, 0.0), (45.0, 10.0) }, Controller.PathEdit.current.Select(w => (w.lat, w.lng)));
            AppHost.OnUI(() => TapGlobe(45, 0));
            AppHost.WaitFor(() => Panel().FirstOrDefault() == Translate.Origin, "the origin in the panel");
            t = AppHost.OnUI(Panel);
            Assert.Equal(("86.5", "424.3"), (Row(t, "∠"), Row(t, "∆")));
            // OK on the panel closes the compass.
            AppHost.OnUI(() => Click(WPInfoView.Instance, Translate.OK));
            Assert.False(AppHost.OnUI(() => MainPage.Instance.IsCompasActive()));

            AppHost.OnUI(() => { Toolbox("compassBtn"); TapGlobe(0, -179.5); TapGlobe(0, 179.5); });
            AppHost.WaitFor(() => Panel().FirstOrDefault() == Translate.Target, "the target over the date line");
            t = AppHost.OnUI(Panel);
            Assert.Equal(("270.0", "60.0"), (Row(t, "∠"), Row(t, "∆")));
        }
    }
}
