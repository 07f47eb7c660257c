/*
 * Drives route editing and polar handling in the running app as a paid user: the toolbox, the
 * route and polar pages, touches on the globe and the polar editor. It then checks the results in
 * Controller.PathEdit, on disk and in the outbox. A paid subscription exists only inside a Paid
 * scope, whose disposal saves the earlier routing settings back, replaces the path editor and
 * returns to weather mode. Tests have no display, so FirstFrame gives the globe engine a size from
 * the view, and At uses that size to turn screen points into the coordinates the checks expect.
 * Finally blocks pop modals, hide the toolbox and delete the files the tests wrote.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using GaldeMex;
using GLWorldView;
using SquidShared;
using Xamarin.Forms;
using XTouch;
using Xunit;

using static Squid.Tests.AppHost;

namespace Squid.Tests
{
    /// <summary>
    /// Same collection as the other app tests, so xUnit does not run these in parallel with them.
    /// </summary>
    [Collection("app")]
    public class RouteEditTests
    {
        // Routing is paid: a paid subscription row only for the time of the test.
        sealed class Paid : IDisposable
        {
            /// <summary>
            /// Both fields are set when a Paid is created: the subscription begins, and the current
            /// routing settings are read so Dispose can write them back.
            /// </summary>
            readonly IDisposable sub = AppHost.PaidSubscription();
            readonly RoutingSettings settings = DBManager.LoadItem<RoutingSettings>();

            public void Dispose()
            {
                // Ends the subscription first. Then, on the UI thread, it saves the routing
                // settings read at construction, installs a new path editor and sets weather mode,
                // so route state from the test does not reach later tests.
                sub.Dispose();
                AppHost.OnUI(() =>
                {
                    DBManager.SaveItem(settings);
                    Controller.PathEdit = new PathEditorController();
                    MainPage.Instance.SetMode(SquidMode.Weather);
                });
            }
        }

        /// <summary>
        /// The first T under root that matches, or null. With no predicate, any T matches.
        /// </summary>
        static T Find<T>(Element root, Func<T, bool> match = null) where T : Element => Tree(root).OfType<T>().FirstOrDefault(match ?? (t => true));

        /// <summary>
        /// Replaces AppHost's Tap within this class. A Button is clicked through IButtonController;
        /// any other view gets its first TapGestureRecognizer fired, which throws if the view has
        /// none.
        /// </summary>
        static void Tap(View v)
        {
            if (v is Button b) ((IButtonController)b).SendClicked();
            else v.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(v);
        }

        /// <summary>
        /// The top modal page, or null when none is open. The tests read null as being back on the
        /// main page.
        /// </summary>
        static Page Top() => Application.Current.MainPage.Navigation.ModalStack.LastOrDefault();

        // The sub page of type T once the SquidPage showing it is on top.
        static T Opened<T>() where T : View
        {
            // found is assigned inside the predicate, so the element the wait succeeded on is
            // returned without a second search.
            T found = null;
            AppHost.WaitFor(() => Top() is SquidPage p && (found = Find<T>(p)) != null, typeof(T).Name);
            return found;
        }

        // Answers the number popup (XPopup) the page opened.
        static void Enter(string value)
        {
            // The popup is recognised as a ContentPage on top that is not a SquidPage and contains
            // an Entry. Its first Entry gets the value and its first Button confirms it; after
            // that a SquidPage must be on top again.
            AppHost.WaitFor(() => Top() is ContentPage p && !(p is SquidPage) && Find<Entry>(p) != null, "the number popup");
            AppHost.OnUI(() =>
            {
                Find<Entry>(Top()).Text = value;
                Tap(Find<Button>(Top()));
            });
            AppHost.WaitFor(() => Top() is SquidPage, "the popup to close");
        }

        /// <summary>
        /// Compares doubles within an absolute tolerance. The constant hash sends every pair to
        /// Equals, since two close values could otherwise land in different hash buckets.
        /// </summary>
        sealed class Near : IEqualityComparer<double>
        {
            readonly double tolerance;
            public Near(double tolerance) => this.tolerance = tolerance;
            public bool Equals(double x, double y) => Math.Abs(x - y) <= tolerance;
            public int GetHashCode(double x) => 0;
        }

        // The globe's size as its first drawn frame sets it (tests have no display).
        static (WorldEngine, Action) FirstFrame()
        {
            var view = MainPage.Instance.glView;
            // The engine sits in WorldView's private glWorld field. The six field names below line
            // up by index with the values set for them.
            var engine = (WorldEngine)typeof(WorldView).GetField("glWorld", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(view);
            var fields = new[] { "ControlWidth", "ControlHeight", "VerticalRatio", "ControlDensityFactor", "EffectiveVertRatio", "EffectiveHorizRatio" }
                .Select(n => typeof(WorldEngine).GetField(n, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance)).ToArray();
            var old = fields.Select(f => f.GetValue(engine)).ToArray();
            float w = (float)view.Width, h = (float)view.Height;
            // Example: a 400 x 800 view gives ControlWidth 400, ControlHeight 800, VerticalRatio
            // 2, density factor 1, EffectiveVertRatio 0.5 and EffectiveHorizRatio 1. A wider than
            // tall view swaps which effective ratio is 1.
            var set = new object[] { w, h, h / w, 1f, h > w ? w / h : 1f, h > w ? 1f : h / w };
            for (int i = 0; i < fields.Length; i++) fields[i].SetValue(engine, set[i]);
            // The old values are captured before the change, and the returned action writes them
            // back; the caller runs it in finally.
            return (engine, () => { for (int i = 0; i < fields.Length; i++) fields[i].SetValue(engine, old[i]); });
        }

        /// <summary>
        /// The touch surface inside the globe view, looked up again on each use.
        /// </summary>
        static XTouchView Globe => Find<XTouchView>(MainPage.Instance.glView);

        /// <summary>
        /// One gesture: Down at the first point, Move through each later point, Up at the last. A
        /// single point is a tap; several points make a drag. A 350 ms pause follows each gesture
        /// before the test goes on.
        /// </summary>
        static void TouchGlobe(params (float x, float y)[] path)
        {
            AppHost.OnUI(() =>
            {
                Globe.Touch(XTouchPhase.Down, new[] { path[0].x }, new[] { path[0].y });
                foreach (var p in path.Skip(1)) Globe.Touch(XTouchPhase.Move, new[] { p.x }, new[] { p.y });
                Globe.Touch(XTouchPhase.Up, new[] { path.Last().x }, new[] { path.Last().y });
            });
            Thread.Sleep(350);
        }

        static (double lat, double lng) At(WorldEngine engine, float x, float y)
        {
            // Pixels become fractions of the control size, and ControlToCoord turns those in place
            // into latitude and longitude. It must report that the point hits the globe. For
            // example, x at half of ControlWidth gives a = 0.5 before conversion.
            double a = x / engine.ControlWidth, b = y / engine.ControlHeight;
            Assert.True(engine.ControlToCoord(ref a, ref b));
            return (a, b);
        }

        /// <summary>
        /// A child of the first row in the floating routing tools, by position. The tests use 0 to
        /// leave route editing for weather mode, 1 as the eraser for the selected waypoint, and 3
        /// to open the route page.
        /// </summary>
        static View Tool(int index) => ((StackLayout)((StackLayout)Find<FloatingRoutingTools>(MainPage.Instance).Content).Children[0]).Children[index];

        // Route editing as a paid user does it: the toolbox's route button opens the route list, a new path
        // goes to the globe, taps there add waypoints, a tap selects one, the eraser removes it, a drag
        // moves another; the list names and saves it (Route table on disk), selecting it loads it, the
        // start date, time step and wind model go out with the computed route (by mail here), and the row's
        // delete button removes it from the table.
        [Fact]
        public void RouteIsDrawnSavedLoadedComputedAndDeleted()
        {
            AppHost.Ready();
            const string name = "route-t1";
            // The globe's size is set once on the UI thread, and restore runs in finally.
            var (engine, restore) = AppHost.OnUI(FirstFrame);
            string outbox = Path.Combine(AppHost.Home, "outbox");
            // Outbox files already present are remembered, so the test finds its own mail and
            // deletes only what it wrote.
            var before = Directory.Exists(outbox) ? Directory.GetFiles(outbox) : new string[0];
            try
            {
                using (new Paid())
                {
                    // The toolbox is made visible before its route button is tapped. CreateNewPath
                    // must then leave the app in RouteEdit mode with no modal open.
                    AppHost.OnUI(() => { FloatingToolbox.Instance.SwitchVisible(); Tap(FloatingToolbox.Instance.FindByName<View>("routeBtn")); });
                    var page = Opened<RoutePage>();
                    AppHost.OnUI(() => Tap(Find<Button>(page, b => b.Text == Translate.CreateNewPath)));
                    AppHost.WaitFor(() => MainPage.Instance.currentMode == SquidMode.RouteEdit && Top() == null, "route edit mode");

                    // Four pixel points around the control's centre. Each tap on empty globe adds
                    // a waypoint, named Departure, WP 1, WP 2 and Arrival in order.
                    float cx = engine.ControlWidth / 2, cy = engine.ControlHeight / 2;
                    var pts = new[] { (cx - 90, cy), (cx - 30, cy - 60), (cx + 30, cy + 60), (cx + 90, cy) };
                    foreach (var p in pts) TouchGlobe(p);
                    var edit = Controller.PathEdit;
                    Assert.Equal(new[] { Translate.Departure, "WP 1", "WP 2", Translate.Arrival }, AppHost.OnUI(() => edit.current.Select(w => w.Name).ToArray()));
                    var third = edit.current[2];
                    // Tapping an existing waypoint selects it instead of adding one. The eraser
                    // then removes the selected waypoint, leaving three.
                    TouchGlobe(pts[2]);
                    Assert.Same(third, edit.selected);
                    AppHost.OnUI(() => Tap(Tool(1)));
                    Assert.Equal(3, edit.current.Count);
                    Assert.DoesNotContain(third, edit.current);

                    // The first tap selects WP 1; the second gesture drags it 50 pixels down in
                    // two moves. The checks expect its new position at the point 30 pixels below
                    // the grab point, to three decimals. Its Distance must be within 50 of
                    // EditablePathOverlay.Distance from Departure.
                    TouchGlobe(pts[1]);
                    TouchGlobe(pts[1], (pts[1].Item1, pts[1].Item2 + 25), (pts[1].Item1, pts[1].Item2 + 50));
                    var moved = At(engine, pts[1].Item1, pts[1].Item2 + 30);
                    var a = At(engine, pts[0].Item1, pts[0].Item2);
                    Assert.Equal(moved.lat, edit.current[1].lat, 3);
                    Assert.Equal(moved.lng, edit.current[1].lng, 3);
                    Assert.Equal(EditablePathOverlay.Distance(a.lat, a.lng, moved.lat, moved.lng), edit.current[1].Distance, 50.0);
                    // Drawing the single editable overlay gives one pin per waypoint and one
                    // geodesic per leg: 3 pins and 2 legs.
                    var drawn = AppHost.OnUI(() => MainPage.Instance.glView.Overlays.OfType<EditablePathOverlay>().Single().Draw(engine, engine.WorldZoom, false, false));
                    Assert.Equal((3, 2), (drawn.OfType<GWPin>().Count(), drawn.OfType<GWGeodesic>().Count()));

                    // Tool 3 opens the route page with its parameters at full opacity. Entering a
                    // name and pressing Back saves the path as a Route row on disk and empties the
                    // editor.
                    AppHost.OnUI(() => Tap(Tool(3)));
                    page = Opened<RoutePage>();
                    AppHost.OnUI(() =>
                    {
                        Assert.Equal(1, page.FindByName<StackLayout>("RouteParams").Opacity);
                        page.FindByName<Entry>("entName").Text = name;
                        Tap(Find<Button>(page, b => b.Text == Translate.Back));
                    });
                    var saved = DBManager.LoadTable<Route>().Single(r => r.Name == name);
                    // The first two saved points match Departure and the moved waypoint within
                    // 1e-6.
                    Assert.Equal(new[] { a.lat, a.lng, moved.lat, moved.lng }, new[] { saved.points[0].lat, saved.points[0].lng, saved.points[1].lat, saved.points[1].lng }, new Near(1e-6));
                    Assert.Equal(3, saved.points.Count);
                    Assert.Empty(edit.current);

                    // Loaded while a waypoint of the new path is selected: a waypoint added then goes at its end.
                    AppHost.OnUI(() => { edit.AddWayPoint(44, -3); edit.Select(edit.current[0]); });
                    // The saved route's row button loads the route, replacing the waypoint added
                    // just before.
                    AppHost.OnUI(() => Tap(Find<TextButton>(Find<RouteView>(page, v => ((Route)v.BindingContext).Name == name))));
                    Assert.Equal(saved.points.Select(w => (w.lat, w.lng)), edit.current.Select(w => (w.lat, w.lng)));
                    AppHost.OnUI(() => edit.AddWayPoint(43, -4));
                    // The loaded route has three points. The point (43, -4) becomes the fourth, at
                    // the end, and no waypoint is left selected.
                    Assert.Equal((4, 43.0, (WayPoint)null), (edit.current.Count, edit.current.Last().lat, edit.selected));
                    AppHost.OnUI(() => edit.RemoveWayPoint());
                    Assert.Equal(name, AppHost.OnUI(() => page.FindByName<Entry>("entName").Text));

                    // The start is two days ahead at 13:30 view time. The mail carries it
                    // converted to UTC as yyyyMMddHHmm, the time step picker's index 3 as
                    // isochrone_dt 7200, and the GLOBAL wind model as global_1.
                    var start = DateTime.Today.AddDays(2).AddHours(13.5);
                    AppHost.OnUI(() =>
                    {
                        edit.polarName = "Cruiser 32";
                        page.FindByName<DatePicker>("dtPick").Date = start.Date;
                        page.FindByName<TimePicker>("tmPick").Time = start.TimeOfDay;
                        page.FindByName<Picker>("pckTimeSteps").SelectedIndex = 3;
                        var wind = page.FindByName<Picker>("pckModelWindName");
                        wind.SelectedIndex = wind.Items.IndexOf(Model.All.First(m => m.LIB == "GLOBAL").CleanName);
                        page.FindByName<Switch>("swtMail").IsToggled = true;
                        Tap(Find<Button>(page, b => b.Text == Translate.ComputeRoute));
                    });
                    string mail = null;
                    // The routing mail is the first mail-* file in the outbox that was not there
                    // before the test.
                    AppHost.WaitFor(() => (mail = Directory.Exists(outbox) ? Directory.GetFiles(outbox, "mail-*").Except(before).FirstOrDefault() : null) != null, "the routing mail");
                    string text = File.ReadAllText(mail);
                    DateTime utc = ConversionUnits.ConvertViewDateToUTC(start);
                    Assert.Contains("<start>" + utc.ToString("yyyyMMddHHmm") + "</start>", text);
                    Assert.Contains("<isochrone_dt>7200</isochrone_dt>", text);
                    Assert.Contains("<model>global_1</model>", text);
                    Assert.Contains("<route name=\"" + name + "\">", text);
                    // Departure's latitude is written with five decimals, formatted with the
                    // controller's own format info.
                    Assert.Contains($"<position latitude=\"{saved.points[0].lat.ToString("0.00000", PathEditorController.formatInfo)}\"", text);
                    // The start, in UTC, and the 7200 time step are saved to RoutingSettings too.
                    Assert.Equal((utc, 7200), (DBManager.LoadItem<RoutingSettings>().start, DBManager.LoadItem<RoutingSettings>().timestep));
                    AppHost.WaitFor(() => Top() == null, "the route page to close");

                    // A new empty route, then the route page again. The third child of the saved
                    // route's row is the button that deletes it from the table and from the list.
                    AppHost.OnUI(() => { edit.NewRoute(); Tap(Tool(3)); });
                    page = Opened<RoutePage>();
                    AppHost.OnUI(() => Tap(((StackLayout)Find<RouteView>(page, v => ((Route)v.BindingContext).Name == name).Content).Children[2]));
                    Assert.DoesNotContain(DBManager.LoadTable<Route>(), r => r.Name == name);
                    Assert.Null(AppHost.OnUI(() => Find<RouteView>(page, v => ((Route)v.BindingContext).Name == name)));
                    AppHost.OnUI(() => Application.Current.MainPage.Navigation.PopModalAsync());
                    AppHost.WaitFor(() => Top() == null, "the route page to close");
                    // Tool 0 leaves route editing, and weather mode must follow.
                    AppHost.OnUI(() => Tap(Tool(0)));
                    Assert.Equal(SquidMode.Weather, MainPage.Instance.currentMode);
                }
            }
            finally
            {
                AppHost.OnUI(() =>
                {
                    // Cleanup on the UI thread puts the globe's sizing fields back, drops the test
                    // route from the table if it is still there, pops every modal and hides the
                    // toolbox.
                    restore();
                    if (Route.All.RemoveAll(r => r.Name == name) > 0) DBManager.SaveTable<Route>();
                    while (Top() != null) Application.Current.MainPage.Navigation.PopModalAsync();
                    if (FloatingToolbox.Instance.IsVisible) FloatingToolbox.Instance.IsVisible = false;
                });
                // Only outbox files that were not there before the test are deleted.
                if (Directory.Exists(outbox))
                    foreach (var f in Directory.GetFiles(outbox).Except(before)) File.Delete(f);
            }
        }

        static void TapAt(View touch, float x, float y)
        {
            // Down then Up at one point of a touch view is a tap in that view's pixel coordinates.
            // The same 350 ms pause as in TouchGlobe follows.
            AppHost.OnUI(() =>
            {
                ((XTouchView)touch).Touch(XTouchPhase.Down, new[] { x }, new[] { y });
                ((XTouchView)touch).Touch(XTouchPhase.Up, new[] { x }, new[] { y });
            });
            Thread.Sleep(350);
        }

        // Routing parameters and the polar editor: the route's Parameters opens the polar page; a polar is
        // chosen, the sliders and motor set what the router gets; the editor adds a TWA row and a TWS
        // column, edits a value, deletes a row and a column picked on the table, and saves it under a new
        // name as a .pol where the app lists polars; the polar page shares it to the outbox; the editor
        // deletes it again.
        [Fact]
        public void PolarIsChosenTunedEditedSavedSharedAndDeleted()
        {
            AppHost.Ready();
            // The saved polar is expected in the GRIB folder as Test_Boat.pol. Sharing it puts a
            // copy with the same name in the outbox.
            string file = Path.Combine(Constants.GribPath, "Test_Boat.pol"), shared = Path.Combine(AppHost.Home, "outbox", "Test_Boat.pol");
            try
            {
                using (new Paid())
                {
                    AppHost.OnUI(() => { FloatingToolbox.Instance.SwitchVisible(); Tap(FloatingToolbox.Instance.FindByName<View>("routeBtn")); });
                    var route = Opened<RoutePage>();
                    AppHost.OnUI(() => Tap(Find<Button>(route, b => b.Text == Translate.CreateNewPath)));
                    AppHost.WaitFor(() => MainPage.Instance.currentMode == SquidMode.RouteEdit && Top() == null, "route edit mode");
                    var edit = Controller.PathEdit;
                    // Two waypoints are added before the route page opens again; its txtPolar
                    // button leads to the polar page.
                    AppHost.OnUI(() => { edit.AddWayPoint(45, -5); edit.AddWayPoint(44, -9); Tap(Tool(3)); });
                    route = Opened<RoutePage>();
                    AppHost.OnUI(() => Tap(route.FindByName<TextButton>("txtPolar")));
                    var page = Opened<PolarPage>();

                    // The slider values set here are the ones the next assertions turn into
                    // controller settings, such as 90 percent of the polar, 5 knots minimum speed
                    // and 6 knots motor speed. Both speeds are stored in m/s.
                    AppHost.OnUI(() =>
                    {
                        var pick = page.FindByName<Picker>("pckPolar");
                        pick.SelectedIndex = pick.Items.IndexOf("Cruiser 32");
                        page.FindByName<Slider>("sldrPolar").Value = 0.4;
                        page.FindByName<Slider>("sldrGribFactor").Value = 0.5;
                        page.FindByName<Slider>("sldrMinTWA").Value = 0.5;
                        page.FindByName<Slider>("sldrMaxTWA").Value = 0.5;
                        page.FindByName<Slider>("sldrMaxWind").Value = 0.8;
                        page.FindByName<Slider>("sldrTack").Value = 0.5;
                        page.FindByName<Switch>("swtMot").IsToggled = true;
                        page.FindByName<Slider>("sldrMotorMin").Value = 0.2;
                        page.FindByName<Slider>("sldrMotorSpeed").Value = 0.24;
                    });
                    Assert.Equal(("Cruiser 32", 90, 125, 45, 135, 20.0, 5, true), (edit.polarName, edit.percentPolar, edit.percentGRIB, edit.minTWA, edit.maxTWA, edit.maxWindSpeed, edit.tackJibePenalty, edit.motorWhenSlow));
                    Assert.Equal(ConversionUnits.Speed_KTS_to_MPS(5), edit.minSpeed, 6);
                    Assert.Equal(ConversionUnits.Speed_KTS_to_MPS(6), edit.motorSpeed, 6);
                    AppHost.OnUI(() =>
                    {
                        // The labels follow the settings: the polar percentage through
                        // Translate.PolarLimited and the minimum TWA in degrees. The motor section
                        // shows because the motor switch is on, and sharing stays hidden while
                        // Cruiser 32 is selected.
                        Assert.Equal(string.Format(Translate.PolarLimited, 90), page.FindByName<Label>("lblPercentPolar").Text);
                        Assert.Equal("Min TWA: 45°", page.FindByName<Label>("lblMinTWA").Text);
                        Assert.True(page.FindByName<StackLayout>("stkMotor").IsVisible);
                        Assert.False(page.FindByName<Button>("btnSharePolar").IsVisible);
                        Assert.Equal(Translate.Parameters + "Cruiser 32 90.0%", route.FindByName<TextButton>("txtPolar").Text);
                        Tap(Find<Button>(page, b => b.Text == Translate.EditPolar));
                    });

                    var editor = Opened<EditPolarPage>();
                    var table = Find<PolarTableView>(editor);
                    // The file lines of Cruiser 32 before editing, the base for the expected file.
                    string[] original = PathEditorController.ReadPolar("Cruiser 32");
                    AppHost.OnUI(() => Assert.False(editor.FindByName<View>("btnDelete").IsVisible));
                    // A TWA row 50 and a TWS column 18 are added through the number popup, then
                    // the edited cell is set to 5.5. The expected file has that 5.5 in row 50,
                    // column 18.
                    AppHost.OnUI(() => Tap(Find<Button>(editor, b => b.Text == Translate.AddTWA)));
                    Enter("50");
                    AppHost.OnUI(() => Tap(Find<Button>(editor, b => b.Text == Translate.AddTWS)));
                    Enter("18");
                    AppHost.OnUI(() => Tap(editor.FindByName<Button>("btnEdit")));
                    Enter("5.5");
                    AppHost.WaitFor(() => table.Image != null, "the polar table drawn");
                    // On a screen of density 2 a column is as wide in DIPs: a tap in the third one picks it.
                    var dense = AppHost.DrawnAtDensity2(() => new PolarTableView(edit.polar, () => { }, () => { }), 1400, 1400).view;
                    TapAt(dense.Content, 250, 48);
                    Assert.Equal((edit.polar.origwindAngle.First(), edit.polar.origwindSpeedsKTS.ElementAt(2)), (edit.polar.selectedTWA, edit.polar.selectedTWS));
                    // A tap at (130, 48) on the table on screen picks TWA 0 and TWS 4, the row and
                    // the column deleted next.
                    TapAt(table.Content, 130, 48);
                    Assert.Equal((0.0, 4.0), (edit.polar.selectedTWA, edit.polar.selectedTWS));
                    AppHost.OnUI(() =>
                    {
                        Tap(editor.FindByName<Button>("btnDelRow"));
                        Tap(editor.FindByName<Button>("btnDelCol"));
                        // Saved under the name "Test Boat". The file is Test_Boat.pol, and the
                        // polar list shows it as "My Test Boat".
                        editor.FindByName<Entry>("entryName").Text = "Test Boat";
                        Tap(((SquidPage)Top()).FindByName<TextButton>("txtButton"));
                    });
                    AppHost.WaitFor(() => Top() is SquidPage p && Find<PolarPage>(p) == page, "the editor to close");

                    // Expected file: the header without the deleted 4-knot column and with 18
                    // between 16 and 20. Skip(2) drops the original header and the deleted first
                    // row. Every other row loses its second cell and gets 0.0 at index 7, the new
                    // 18 column. The new row 50 goes just before row 52.
                    var expected = new List<string> { "TWA\t6\t8\t10\t12\t14\t16\t18\t20\t25\t30" };
                    foreach (var line in original.Skip(2))
                    {
                        var cells = line.Split('\t').ToList();
                        if (cells[0] == "52") expected.Add("50\t0.0\t0.0\t0.0\t0.0\t0.0\t0.0\t5.5\t0.0\t0.0\t0.0");
                        cells.RemoveAt(1);
                        cells.Insert(7, "0.0");
                        expected.Add(string.Join("\t", cells));
                    }
                    Assert.Equal(expected, File.ReadAllLines(file));
                    Assert.Equal("My Test Boat", edit.polarName);
                    Assert.Contains("My Test Boat", PathEditorController.polarList);
                    AppHost.OnUI(() =>
                    {
                        // The polar page now selects the new polar and offers sharing for it. The
                        // shared copy must have the same text as the saved file.
                        Assert.Equal("My Test Boat", page.FindByName<Picker>("pckPolar").SelectedItem);
                        Assert.True(page.FindByName<Button>("btnSharePolar").IsVisible);
                        Tap(page.FindByName<Button>("btnSharePolar"));
                    });
                    AppHost.WaitFor(() => File.Exists(shared), "the shared polar");
                    Assert.Equal(File.ReadAllText(file), File.ReadAllText(shared));

                    AppHost.OnUI(() => Tap(Find<Button>(page, b => b.Text == Translate.EditPolar)));
                    editor = Opened<EditPolarPage>();
                    AppHost.OnUI(() =>
                    {
                        // The editor opens with the short name, and delete is now shown. Deleting
                        // removes the file, clears the polar name and the list entry, and leaves
                        // the picker with no selection.
                        Assert.Equal("Test Boat", editor.FindByName<Entry>("entryName").Text);
                        Tap(editor.FindByName<View>("btnDelete"));
                    });
                    AppHost.WaitFor(() => Top() is SquidPage p && Find<PolarPage>(p) == page, "the editor to close");
                    Assert.False(File.Exists(file));
                    Assert.Null(edit.polarName);
                    Assert.DoesNotContain("My Test Boat", PathEditorController.polarList);
                    AppHost.OnUI(() => Assert.Equal(-1, page.FindByName<Picker>("pckPolar").SelectedIndex));

                    // txtButton on the top SquidPage closes the polar page back to the route page,
                    // which is then popped.
                    AppHost.OnUI(() => Tap(((SquidPage)Top()).FindByName<TextButton>("txtButton")));
                    AppHost.WaitFor(() => Top() is SquidPage p && Find<RoutePage>(p) == route, "the polar page to close");
                    AppHost.OnUI(() => Application.Current.MainPage.Navigation.PopModalAsync());
                    AppHost.WaitFor(() => Top() == null, "the route page to close");
                }
            }
            finally
            {
                AppHost.OnUI(() =>
                {
                    while (Top() != null) Application.Current.MainPage.Navigation.PopModalAsync();
                    if (FloatingToolbox.Instance.IsVisible) FloatingToolbox.Instance.IsVisible = false;
                });
                // The saved polar, its shared copy and a copy in the app's cache folder are
                // deleted where present. The polar list is then reloaded from what is left.
                foreach (var f in new[] { file, shared, Path.Combine(AppHost.Home, "cache", "Test_Boat.pol") }.Where(File.Exists))
                    File.Delete(f);
                AppHost.OnUI(() => Controller.PathEdit.LoadPolars());
            }
        }

        // Reading a custom polar where the app lists polars: a file ending in blank lines reads as its
        // rows; a row with a value that is not a number rejects the polar (no polar selected), and a
        // short row does too.
        [Fact]
        public void CustomPolarFileIsReadOrRejected()
        {
            AppHost.Ready();
            string file = Path.Combine(Constants.GribPath, "Rule_Boat.pol");
            var edit = AppHost.OnUI(() => Controller.PathEdit);
            string old = edit.polarName;
            // Each read writes the file, reloads the list, selects the polar by its listed name
            // "My Rule Boat" and clears the loaded polar, so GetPolar has to parse the file again.
            Polar Read(string text) => AppHost.OnUI(() =>
            {
                File.WriteAllText(file, text);
                edit.LoadPolars();
                edit.polarName = "My Rule Boat";
                edit.polar = null;
                return edit.GetPolar();
            });
            try
            {
                // The header gives 6 and 10 knots, the rows TWA 40 and 90, and the trailing blank
                // lines add no rows. Result: speeds 6 and 10, angles 40 and 90, and 6.5 knots at
                // TWA 90 and 10 knots, which is also the maximum speed, held in m/s.
                Polar p = Read("TWA\t6\t10\n40\t3.5\t5.0\n90\t5.0\t6.5\n\n");
                Assert.NotNull(p);
                Assert.Equal(new[] { 6.0, 10.0, 40.0, 90.0, 6.5 }, p.origwindSpeedsKTS.Concat(p.origwindAngle).Append(p.origKTS[90][10]));
                Assert.Equal(ConversionUnits.Speed_KTS_to_MPS(6.5), p.maxSpeed, 9);

                // One file has a non-number cell "x"; the other has a row with one value for two
                // speeds. Each gives no polar, clears polarName and makes the summary read
                // NoPolarSelected.
                foreach (var bad in new[] { "TWA\t6\t10\n40\t3.5\tx\n", "TWA\t6\t10\n40\t3.5\n" })
                {
                    Assert.Null(Read(bad));
                    Assert.Null(edit.polarName);
                    Assert.Equal(Translate.NoPolarSelected, AppHost.OnUI(() => edit.ParametersSummary()));
                }
            }
            finally
            {
                // Removes the file, reloads the list and restores the earlier polar name, clearing
                // the loaded polar so it is read again.
                File.Delete(file);
                AppHost.OnUI(() => { edit.LoadPolars(); edit.polarName = old; edit.polar = null; });
            }
        }
    }
}
