using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using GaldeMex;
using GaldeMex.GraphicTemplates;
using GLWorldView;
using SkiaSharp;
using SquidShared;
using Xamarin.Forms;
using XTouch;
using Xunit;

using static Squid.Tests.AppHost;

namespace Squid.Tests
{
    // Issue 7 items 5-7: a GRIB on the globe (VariableDrawer, toolbar map modes, touch), the time panel,
    // the cursor values panel and the meteogram.
    [Collection("app")]
    public class DisplayTests
    {
        static readonly DateTime T0 = new DateTime(2024, 1, 15, 6, 0, 0, DateTimeKind.Utc);
        static MainPage Page => MainPage.Instance;
        static RelativeLayout Base => Page.FindByName<RelativeLayout>("OverlayBase");
        static WorldEngine Engine => WorldEngine.Instance;
        static SquidMultipleFiles Files => SquidMultipleFiles.Instance;

        // Fixtures copied into the app's GRIB folder under model-area names and loaded one by one as
        // GribPage's play button does (Controller.LoadGrib); on dispose unloaded and deleted, and the
        // saved display choices and opacity put back.
        sealed class Gribs : IDisposable
        {
            public readonly List<string> Paths = new List<string>();
            readonly List<GribActiveView> views = Controller.GribParams.ActiveViews.ToList();
            readonly double alpha = Controller.GribParams.Alpha;

            public Gribs(params (string fixture, string name)[] files)
            {
                foreach (var (fixture, name) in files)
                {
                    string path = Constants.GribPath + "/" + name;
                    File.Copy(Data(fixture), path, true);
                    Paths.Add(path);
                    AppHost.OnUI(() =>
                    {
                        Controller.CleanUpGrib();
                        Controller.LoadGrib(GribFile.All.Single(f => f.filename == name));
                    });
                    Idle();
                }
            }

            public DorroZaGribManager this[int i] => Files.ListOfLoadedGribFiles[Paths[i]];

            public void Dispose()
            {
                CloseDrawer();
                AppHost.OnUI(() => Paths.ForEach(p => Files.Remove(p)));
                Idle();
                Paths.ForEach(File.Delete);
                AppHost.OnUI(() =>
                {
                    Controller.CleanUpGrib();
                    Controller.GribParams.ActiveViews = views;
                    Controller.SetAlpha(alpha);
                    Page.UpdateAlpha();
                });
            }
        }

        // The loading wheel MainPage shows while files or steps load is gone.
        static void Idle() => AppHost.WaitFor(() => !Base.Children.OfType<Image>().Single(i => i.Source is FileImageSource f && f.File == "loading.png").IsVisible, "the loading to end", 60);

        static void Tap(View v) => AppHost.OnUI(() => v.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(v));
        static void Click(Button b) => AppHost.OnUI(() => ((IButtonController)b).SendClicked());
        static List<Type> Drawn() => AppHost.OnUI(() => Page.glView.Overlays.Select(o => o.GetType()).ToList());
        static T Field<T>(object o, string name) => (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);

        // What a drawn frame does besides GL (WorldView.OnDisplay sizing, then WorldEngine.Draw's move,
        // move report, rotation and map mode steps): without a display the host draws no frame.
        static void Frame(int frames = 1)
        {
            for (int i = 0; i < frames; i++)
            {
                AppHost.OnUI(() =>
                {
                    var view = Page.glView;
                    Engine.ControlWidth = (float)view.Width;
                    Engine.ControlHeight = (float)view.Height;
                    Engine.VerticalRatio = (float)(view.Height / view.Width);
                    Engine.ControlDensityFactor = 1;
                    foreach (var step in new[] { "MoveWorld", "MoveFeedback", "RotateWorld", "UpdateMode" })
                        typeof(WorldEngine).GetMethod(step, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Engine, null);
                });
                Thread.Sleep(60);
            }
        }

        // The map centred there as the app's own moves do, and the frames that report it (every 500 ms).
        static void CentreOn(double lat, double lng, double zoom)
        {
            AppHost.OnUI(() => Page.UpdateMap(lat, lng, zoom, false));
            Frame();
            Thread.Sleep(550);
            Frame();
        }

        static SKBitmap Render(int w, int h, Action<NGraphics.ICanvas> draw)
        {
            var canvas = NGraphics.Platforms.Current.CreateImageCanvas(new NGraphics.Size(w, h));
            draw(canvas);
            string png = Path.Combine(AppHost.Home, Guid.NewGuid().ToString("N") + ".png");
            canvas.GetImage().SaveAsPng(png);
            var bmp = SKBitmap.Decode(png);
            File.Delete(png);
            return bmp;
        }

        // The tile of zoom z holding (lat, lng) drawn by a tile overlay, and where the point lies in it.
        static (SKBitmap bmp, int x, int y) Tile(ITileOverlay o, double lat, double lng, int z)
        {
            var t = WorldProjection.WorldToTile((float)lng, (float)lat, z);
            var d = new TileDescription { x = t.Item1, y = t.Item2, z = z, type = TileType.Overlay };
            Assert.True(o.CoversArea(d));
            var uv = WorldProjection.WorldToTexture((float)lng, (float)lat, d.x, d.y, z, false);
            return (Render(256, 256, c => o.Draw(c, new NGraphics.Rect(0, 0, 256, 256), d)), (int)(uv.Item1 * 255), (int)(uv.Item2 * 255));
        }

        static int Painted(SKBitmap b) => Enumerable.Range(0, b.Width * b.Height).Count(i => b.GetPixel(i % b.Width, i / b.Width).Alpha > 0);

        // The drawer's switches by variable name and representation name.
        static Dictionary<(string, string), SquidSwitch> Switches() => AppHost.OnUI(() =>
        {
            var result = new Dictionary<(string, string), SquidSwitch>();
            foreach (var frame in VariableDrawer.Instance.FindByName<StackLayout>("VariableContainer").Children.OfType<Frame>())
            {
                var stack = (StackLayout)frame.Content;
                string name = ((Label)stack.Children[0]).Text;
                foreach (var row in stack.Children.OfType<StackLayout>())
                    result[(name, row.Children.OfType<Label>().First().Text)] = row.Children.OfType<SquidSwitch>().First();
            }
            return result;
        });

        // The variables button opens the drawer on the selected file, and closes it (it may be open: it
        // is read only when opened).
        static void OpenDrawer()
        {
            CloseDrawer();
            Tap(Base.Children.OfType<SquidButton>().Single(b => b.Icon == "variables.png"));
            Assert.True(AppHost.OnUI(() => VariableDrawer.Instance.IsVisible));
        }

        static void CloseDrawer()
        {
            if (AppHost.OnUI(() => VariableDrawer.Instance.IsVisible))
                Tap(Base.Children.OfType<SquidButton>().Single(b => b.Icon == "variables.png"));
            // a closing that runs late would hide the drawer opened after it
            AppHost.WaitFor(() => !VariableDrawer.Instance.IsVisible && !VariableDrawer.Instance.AnimationIsRunning("TranslateTo"), "the drawer to close");
        }

        static string Rep(VariableRepresentation r) => Controller.GetVariableRepresentationName(r);

        static void Toggle(SquidSwitch s, bool on) => AppHost.OnUI(() => s.IsToggled = on);

        static List<VariableInfoView> Views(StackLayout list) => AppHost.OnUI(() => list.Children.OfType<VariableInfoView>().ToList());
        static string Shown(VariableInfoView v) => AppHost.OnUI(() => Field<Label>(v, "lblValue").Text + " " + Field<Label>(v, "lblUnit").Text
            + (Field<Label>(v, "lblValue2").IsVisible ? Field<Label>(v, "lblValue2").Text + Field<Label>(v, "lblUnit2").Text : ""));
        static int Count(SKBitmap b, Func<SKColor, bool> match) => Enumerable.Range(0, b.Width * b.Height).Count(i => match(b.GetPixel(i % b.Width, i / b.Width)));

        // The cursor values panel at the map centre on the fixture (47.5N 4.5W = row 2, col 5, step 12h):
        // wind u 212, v -213 m/s = 584 kts from 315°, pressure 100211 Pa = 1002 hPa, rain 21.1 kg/m2;
        // its button cycles the modes (displayed variables, all variables, nothing). The meteogram
        // button opens the meteogram there: the list shows the same values, the graph draws the wind
        // curve, bars, colours and numbers as chosen; with the centre off the GRIB, or no GRIB, it
        // answers with the message.
        [Fact]
        public void CursorValuesPanelAndMeteogram()
        {
            AppHost.Ready();
            var info = FloatingInfo.Instance;
            var list = AppHost.OnUI(() => info.FindByName<StackLayout>("stkVariables"));
            var meteogramButton = AppHost.OnUI(() => Base.Children.OfType<SquidButton>().Single(b => b.Icon == "statistics.png"));
            string kts = AppHost.OnUI(() => SquidPreferences.Instance.GetString(PreferenceItem.Key_Variable_Wind_Speed));
            (SquidPage, MeteogramPage, List<GraphDisplay>) Meteogram()
            {
                Tap(meteogramButton);
                SquidPage page = null;
                AppHost.WaitFor(() => (page = Application.Current.MainPage.Navigation.ModalStack.OfType<SquidPage>().LastOrDefault()) != null, "the meteogram page");
                var shown = AppHost.OnUI(() => (MeteogramPage)Field<XSafeZoneView>(page, "content").Content);
                var list = Field<List<GraphDisplay>>(shown, "displays");
                AppHost.WaitFor(() => list.Count == 3, "the meteogram's variables");
                return (page, shown, list);
            }
            void Close(SquidPage page)
            {
                Tap(AppHost.OnUI(() => page.FindByName<StackLayout>("titleBar").Children.OfType<GaldeMex.ImageButton>().First()));
                AppHost.WaitFor(() => !Application.Current.MainPage.Navigation.ModalStack.Contains(page), "the meteogram to close");
            }
            using (var g = new Gribs(("t_simple.grb2", "Europe_20240115_06.grb2")))
            {
                CentreOn(47.5, -4.5, 3);
                Assert.Equal(UserPreferencesConvertedValues.GetUserPreferenceCoordinateFormat(47.5, -4.5).Replace(" - ", "\n"), AppHost.OnUI(() => info.FindByName<Label>("coords").Text));
                Assert.Equal(new[] { "584 " + kts + " 315°" }, Views(list).Select(Shown));

                InfoMode start = AppHost.OnUI(() => Field<InfoMode>(info, "currentMode"));
                var seen = new Dictionary<InfoMode, string[]>();
                for (int i = 0; i < 4; i++)
                {
                    Tap(Page.floatingInfoButton);
                    seen[AppHost.OnUI(() => Field<InfoMode>(info, "currentMode"))] = Views(list).Select(Shown).OrderBy(t => t).ToArray();
                }
                Assert.Equal(start, AppHost.OnUI(() => Field<InfoMode>(info, "currentMode")));
                Assert.Equal(new[] { "1002 hPa", "21.1 kg/m2", "584 " + kts + " 315°" }, seen[InfoMode.AllVariables]);
                Assert.Empty(seen[InfoMode.Nothing]);
                Assert.Equal(new[] { "584 " + kts + " 315°" }, seen[InfoMode.ActiveVariables]);

                var (sheet, met, displays) = Meteogram();
                // Shown again (a page over it closed): the same variables, their colours kept.
                var palette = Field<List<Xamarin.Forms.Color>>(met, "availableColors");
                int free = AppHost.OnUI(() => palette.Count);
                AppHost.OnUI(() =>
                {
                    met.GetType().GetField("isLoading", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(met, true);
                    ((IPageController)sheet).SendDisappearing();
                    ((IPageController)sheet).SendAppearing();
                });
                AppHost.WaitFor(() => !Field<bool>(met, "isLoading"), "the meteogram computed again");
                Assert.Equal((3, 3, free), AppHost.OnUI(() => (displays.Count, Field<StackLayout>(met, "stkVariables").Children.Count, palette.Count)));
                GraphDisplay Disp(string p1) => displays.Single(d => d.info.vari.Param1 == p1);
                Assert.Equal(new[] { "1002 hPa", "21.1 kg/m2", "584 " + kts + " 315°" }, displays.Select(d => Shown(d.info)).OrderBy(t => t));
                Assert.Equal((VisualStyle.plot, VisualStyle.none, VisualStyle.none), AppHost.OnUI(() => (Disp("UGRD").vstyle, Disp("PRMSL").vstyle, Disp("APCP").vstyle)));

                var graph = Field<GraphView>(met, "graph");
                SKBitmap Graph()
                {
                    Thread.Sleep(1100); // the graph grows into place over a second
                    return AppHost.OnUI(() => Render(700, 400, c => graph.Draw(c, new NGraphics.Rect(0, 0, 700, 400))));
                }
                bool Blue(SKColor c) => c.Red == 0 && c.Green == 0 && c.Blue == 255;
                bool Green(SKColor c) => c.Red == 0 && c.Green == 128 && c.Blue == 0;
                bool Violet(SKColor c) => c.Red > c.Green + 40 && c.Blue > c.Green + 60; // the wind gradient's top (30 m/s and more)
                Assert.True(Count(Graph(), Blue) > 50);
                void Choose(string p1, string tool)
                {
                    Tap(Disp(p1).info);
                    Tap(Field<SquidButton>(met, tool));
                }
                // Rain as bars (next colour, green); wind as colours (its gradient, blue curve gone); pressure
                // as numbers alone; none clears it.
                Choose("APCP", "barsTool");
                Assert.True(Count(Graph(), Green) > 50);
                Choose("UGRD", "colorTool");
                var colours = Graph();
                Assert.Equal(0, Count(colours, Blue));
                Assert.True(Count(colours, Violet) > 50);
                Choose("PRMSL", "numericTool");
                Assert.Equal((VisualStyle.none, VisualStyle.numeric, VisualStyle.none), AppHost.OnUI(() => (Disp("UGRD").vstyle, Disp("PRMSL").vstyle, Disp("APCP").vstyle)));
                var numbers = Graph();
                Assert.Equal(0, Count(numbers, Green) + Count(numbers, Violet));
                // On a screen of density 2 the number of every step is drawn, the first one under the header too.
                var drawn = DrawnAtDensity2(() => new GraphView(displays), 1400, 800).drawn;
                Assert.Equal(3, drawn.Texts.Count(t => t.frame.X > 240 && double.TryParse(t.text, out _)));
                Choose("PRMSL", "noneTool");
                Assert.All(displays, d => Assert.Equal(VisualStyle.none, d.vstyle));

                Close(sheet);

                // Centre off the GRIB (20N 30E): the message, no meteogram.
                CentreOn(20, 30, 3);
                NoMeteogram(meteogramButton);
            }
            NoMeteogram(meteogramButton);

            // A file whose last step holds the wind's U but not its V: the meteogram shows the wind
            // undefined there.
            string noV = Path.Combine(AppHost.Home, "t_simple_noV.grb2");
            var simple = File.ReadAllBytes(Data("t_simple.grb2"));
            File.WriteAllBytes(noV, simple.Take(4580).Concat(simple.Skip(5164)).ToArray()); // the VGRD message of step 6 h left out
            using (var g = new Gribs((noV, "Europe_20240115_06.grb2")))
            {
                CentreOn(47.5, -4.5, 3);
                var (sheet, met, displays) = Meteogram();
                Assert.Equal(new[] { true, true, false }, displays.Single(d => d.info.vari.HasTwoParam).meteo.MeteogramList.Select(m => m.IsDefined));
                Close(sheet);
            }
            CentreOn(0, 0, 1);
        }

        static void NoMeteogram(SquidButton meteogramButton)
        {
            int alerts = AppHost.Alerts.Count;
            Tap(meteogramButton);
            AppHost.WaitFor(() => AppHost.Alerts.Count > alerts, "the message");
            Assert.Equal(Translate.Nodataavailable + ": " + Translate.YoucanonlyseeameteogramwhenyourcentercursorisonanareaforwhichyouhavealoadedGribfile, AppHost.Alerts.Last());
            Assert.Empty(AppHost.OnUI(() => Application.Current.MainPage.Navigation.ModalStack.OfType<SquidPage>().ToList()));
        }

        // Sea temperature (an "sst" catalogue variable on the fixture's WTMP, in K): the panel shows
        // °C (281 K at 48.5N 9.5W = 7.85 °C, shown 7.9), N/A on the land mask, and the gradient tile paints
        // it with the colour of 7.85 °C between the 0 °C and 10 °C stops (the K = °C + 273.15 conversion).
        [Fact]
        public void TemperatureShownInCelsiusAndGradientColour()
        {
            AppHost.Ready();
            var info = FloatingInfo.Instance;
            var list = AppHost.OnUI(() => info.FindByName<StackLayout>("stkVariables"));
            var sst = new Variable { id = Variable.CreateID(), Label = "Sea temperature", Alias = "sst", Param1 = "WTMP", Param2 = "", Level = 0, TypeLevel = 1, Unit = "K" };
            AppHost.OnUI(() =>
            {
                int type = ColorGradient.All.Single(c => c.Colors.Any(v => v.VAL == -30)).ID_DISPLAY_TYPE_FK;
                Variable.All.Add(sst);
                Display.All.Add(new Display { id = Display.CreateID(), ID_VAR_FK = sst.id, ID_TYPE_FK = type });
                ActiveVariable.All.Add(new ActiveVariable { id = sst.id, isOkForSquidMobile = true, DisplayIndex = 8, scaleMax = 40, chartMode = "line,color,numeric" });
                Catalog.PrepareCatalog();
            });
            try
            {
                using var g = new Gribs(("t_bitmap.grb2", "Atlantic_20240115_06.grb2"));
                CentreOn(48.5, -9.5, 3);
                Assert.Equal(new[] { "7.9 °C" }, Views(list).Select(Shown));
                CentreOn(46.5, -1.5, 3);
                Assert.Equal(new[] { "N/A " }, Views(list).Select(Shown));

                var gradient = AppHost.OnUI(() => Page.glView.Overlays.OfType<SquidGradientOverlay>().Single());
                var (bmp, x, y) = Tile(gradient, 48.5, -9.5, 8);
                var px = bmp.GetPixel(x, y);
                double r = (10 - 7.85) / 10;
                Assert.Equal(90 * r + 120 * (1 - r), px.Red, 5.0);
                Assert.Equal(200 * r + 210 * (1 - r), px.Green, 5.0);
                Assert.Equal(240 * r + 120 * (1 - r), px.Blue, 5.0);
            }
            finally
            {
                AppHost.OnUI(() =>
                {
                    Variable.All.Remove(sst);
                    Display.All.RemoveAll(d => d.ID_VAR_FK == sst.id);
                    ActiveVariable.All.RemoveAll(a => a.id == sst.id);
                    Catalog.PrepareCatalog();
                });
                CentreOn(0, 0, 1);
            }
        }

        // Current and direction arrows, on catalogue variables read from the fixture (a current
        // "ucurr,vcurr" on its 10 m U/V, a "Direction" variable on its pressure): each drawer switch
        // draws its arrows on the tiles, and the panel gives the current's speed and the direction it
        // flows to (u 212, v -213 at 47.5N 4.5W: 300.5 m/s towards 135°).
        [Fact]
        public void CurrentAndDirectionArrows()
        {
            AppHost.Ready();
            var current = new Variable { id = Variable.CreateID(), Label = "Current test", Alias = "ucurr,vcurr", Param1 = "UGRD", Param2 = "VGRD", Level = 10, TypeLevel = 103, Unit = "m/s" };
            var direction = new Variable { id = Variable.CreateID(), Label = "Direction test", Alias = "dirtest", Param1 = "PRMSL", Param2 = "", Level = 0, TypeLevel = 101, Unit = "deg" };
            AppHost.OnUI(() =>
            {
                foreach (var v in new[] { current, direction })
                {
                    Variable.All.Insert(0, v);
                    ActiveVariable.All.Add(new ActiveVariable { id = v.id, isOkForSquidMobile = true, DisplayIndex = 9, scaleMax = 3, chartMode = "line,numeric" });
                }
                Display.All.Add(new Display { id = Display.CreateID(), ID_VAR_FK = current.id, ID_TYPE_FK = ColorGradient.All.Single(c => c.Colors.Any(v => v.VAL == 2.5)).ID_DISPLAY_TYPE_FK });
                Catalog.PrepareCatalog();
            });
            try
            {
                using var g = new Gribs(("t_simple.grb2", "Atlantic_20240115_06.grb2"));
                OpenDrawer();
                var sw = Switches();
                string arrows = Rep(VariableRepresentation.Current);
                foreach (var s in sw.Values)
                    Toggle(s, false);
                Toggle(sw[(current.CleanName, arrows)], true);
                Toggle(sw[(direction.CleanName, Rep(VariableRepresentation.Direction))], true);
                var drawn = AppHost.OnUI(() => Page.glView.Overlays.OfType<SquidCurrentOverlay>().ToList());
                Assert.Equal(2, drawn.Count);
                Assert.All(drawn, o => Assert.True(Painted(Tile(o, 45.5, 0.5, 5).bmp) > 100));

                CentreOn(47.5, -4.5, 3);
                var list = AppHost.OnUI(() => FloatingInfo.Instance.FindByName<StackLayout>("stkVariables"));
                string speedUnit = AppHost.OnUI(() => SquidPreferences.Instance.GetString(PreferenceItem.Key_GPS_SpeedUnit));
                var shown = Views(list).ToDictionary(v => v.vari, Shown);
                double speed = UserPreferencesConvertedValues.GetUserPreferenceSpeed(Math.Sqrt(212 * 212 + 213 * 213));
                Assert.Equal(Math.Round(speed).ToString() + " " + speedUnit + " 135°", shown[current]);
                CloseDrawer();
            }
            finally
            {
                AppHost.OnUI(() =>
                {
                    Variable.All.RemoveAll(v => v == current || v == direction);
                    Display.All.RemoveAll(d => d.ID_VAR_FK == current.id);
                    ActiveVariable.All.RemoveAll(a => a.id == current.id || a.id == direction.id);
                    Catalog.PrepareCatalog();
                });
                CentreOn(0, 0, 1);
            }
        }

        static XTouchView Touch => ((Grid)Page.glView.Content).Children.OfType<XTouchView>().Single();
        static void Finger(XTouchPhase phase, params (float x, float y)[] at) => AppHost.OnUI(() => Touch.Touch(phase, at.Select(p => p.x).ToArray(), at.Select(p => p.y).ToArray()));
        static Tuple<double, double> Centre() => AppHost.OnUI(() => Page.glView.GetLocation());

        static void SetPref(PreferenceItem key, string value) => AppHost.OnUI(() =>
        {
            SquidPreferences.Instance.GetPrefCatalog();
            SquidPreferences.Instance.SetPref(key, value);
            SquidPreferences.Instance.SavePrefs();
        });

        // Cities and the meridian ruler drawn over the globe, satellite map far out, detailed map once
        // pinched in, the vector map from the toolbar's map button, and tap (centres there) and drag
        // (moves the globe) through the touch view.
        [Fact]
        public void MapModesCitiesRulerAndTouch()
        {
            AppHost.Ready();
            var prefs = new[] { PreferenceItem.Key_ShowMeridians, PreferenceItem.Key_VectorMap }.ToDictionary(k => k, k => AppHost.OnUI(() => SquidPreferences.Instance.GetString(k)));
            try
            {
                SetPref(PreferenceItem.Key_ShowMeridians, "true");
                AppHost.OnUI(() => Page.UpdatePreferences());
                var overlays = AppHost.OnUI(() => Page.glView.Overlays.ToList());
                Assert.True(Painted(Tile(overlays.OfType<RulerOverlay>().Single(), 45, 0, 5).bmp) > 200);

                // Centred on Paris: London, first of the cities, has its dark red dot where the globe puts it.
                CentreOn(48.857, 2.352, 3);
                var view = AppHost.OnUI(() => (w: (int)Page.glView.Width, h: (int)Page.glView.Height));
                var cities = overlays.OfType<MainCitiesOverlay>().Single();
                var map = AppHost.OnUI(() => Render(view.w, view.h, c => cities.Draw(c, new NGraphics.Rect(0, 0, view.w, view.h), Engine, Engine.WorldZoom, Engine.isDetailedMode, false, 1)));
                double x = -0.128, y = 51.507;
                Assert.True(AppHost.OnUI(() => Engine.CoordToControl(ref x, ref y, 1)));
                var dot = map.GetPixel((int)x, (int)y);
                Assert.Equal((139, 0, 0), (dot.Red, dot.Green, dot.Blue));
                SetPref(PreferenceItem.Key_ShowMeridians, "false");
                AppHost.OnUI(() => Page.UpdatePreferences());
                Assert.DoesNotContain(typeof(RulerOverlay), Drawn());
                Assert.Contains(typeof(MainCitiesOverlay), Drawn());

                // Far out: satellite tiles (neither detailed nor vector); pinched in 100 times: detailed.
                CentreOn(45, 0, 1);
                Assert.Equal((false, false), AppHost.OnUI(() => (Engine.isDetailedMode, Engine.isOffline)));

                // Over the date line the globe's tiles are found on both sides of it.
                CentreOn(0, -179.5, 3);
                var used = AppHost.OnUI(() =>
                {
                    typeof(WorldEngine).GetMethod("WalkGeneration", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Engine, null);
                    return Field<System.Collections.Concurrent.ConcurrentDictionary<Tuple<int, int, int>, bool>>(Engine, "UseFullTiles").Where(t => t.Value).Select(t => t.Key).ToList();
                });
                Assert.Contains(used, t => t.Item1 == 0);
                Assert.Contains(used, t => t.Item1 == (1 << t.Item3) - 1);
                CentreOn(45, 0, 1);
                Finger(XTouchPhase.Down, (100, 300));
                Finger(XTouchPhase.Move, (100, 300), (102, 300));
                Finger(XTouchPhase.Move, (50, 300), (250, 300));
                Finger(XTouchPhase.Up, (50, 300));
                Assert.Equal(100, AppHost.OnUI(() => Engine.WorldZoom), 1);
                Frame();
                Assert.Equal((true, false), AppHost.OnUI(() => (Engine.isDetailedMode, Engine.isOffline)));

                // The toolbar's map button: vector map on (kept in the preferences), then off again.
                var mapButton = Field<FormsPlugin.Iconize.IconLabel>(MainToolbar.Instance, "mapBtn");
                Tap(mapButton);
                Frame();
                Assert.Equal((true, "true", false, true), AppHost.OnUI(() => (MainToolbar.Instance.IsVectorActive, SquidPreferences.Instance.GetString(PreferenceItem.Key_VectorMap), Engine.isDetailedMode, Engine.isOffline)));
                Tap(mapButton);
                Frame();
                Assert.Equal((false, "false", true, false), AppHost.OnUI(() => (MainToolbar.Instance.IsVectorActive, SquidPreferences.Instance.GetString(PreferenceItem.Key_VectorMap), Engine.isDetailedMode, Engine.isOffline)));

                // Tap right of the centre: the globe turns to put that point in the middle.
                CentreOn(45, 0, 3);
                Finger(XTouchPhase.Down, (view.w / 2f + 80, view.h / 2f));
                Finger(XTouchPhase.Up, (view.w / 2f + 80, view.h / 2f));
                Frame(30);
                var c1 = Centre();
                Assert.True(c1.Item2 > 3 && Math.Abs(c1.Item1 - 45) < 1.5, c1.ToString());

                // Drag downwards: the globe follows the finger, the centre moves north.
                Finger(XTouchPhase.Down, (view.w / 2f, view.h / 2f));
                Finger(XTouchPhase.Move, (view.w / 2f, view.h / 2f + 60));
                Finger(XTouchPhase.Up, (view.w / 2f, view.h / 2f + 60));
                var c2 = Centre();
                Assert.True(c2.Item1 > c1.Item1 + 3 && Math.Abs(c2.Item2 - c1.Item2) < 0.5, c1 + " " + c2);
            }
            finally
            {
                foreach (var p in prefs)
                    SetPref(p.Key, p.Value);
                AppHost.OnUI(() =>
                {
                    Page.UpdatePreferences();
                    MainToolbar.Instance.SetStatus(null, null, prefs[PreferenceItem.Key_VectorMap] == "true");
                });
                CentreOn(0, 0, 1);
            }
        }

        static Label Step => FloatingTime.Instance.FindByName<Label>("lblStep");
        static string StepText() => AppHost.OnUI(() => Step.Text);

        // The time panel on a GRIB of steps 06/09/12 UTC: it shows the step nearest now (the last), the
        // toolbar's clock shows rewind/forward which step back and forth, play cycles the steps and pause
        // stops, the step selector jumps to a tapped step, and its UTC/local switch shows local times.
        [Fact]
        public void TimePanelStepsPlayAndSelector()
        {
            AppHost.Ready();
            var prefs = new[] { PreferenceItem.Key_TimeMode, PreferenceItem.Key_TimeSteps }.ToDictionary(k => k, k => AppHost.OnUI(() => SquidPreferences.Instance.GetString(k)));
            string tz = Environment.GetEnvironmentVariable("TZ");
            try
            {
                SetPref(PreferenceItem.Key_TimeMode, "UTC");
                SetPref(PreferenceItem.Key_TimeSteps, "500");
                using var g = new Gribs(("t_simple.grb2", "Europe_20240115_06.grb2"));
                AppHost.WaitFor(() => Step.Text == "Mon 15 Jan 12:00", "the last step shown");

                var time = FloatingTime.Instance;
                Tap(Field<FormsPlugin.Iconize.IconLabel>(MainToolbar.Instance, "playBtn"));
                var rewind = AppHost.OnUI(() => Base.Children.OfType<LargeSquidButton>().Single(b => b.Icon == "rewind.png"));
                var forward = AppHost.OnUI(() => Base.Children.OfType<LargeSquidButton>().Single(b => b.Icon == "forward.png"));
                Assert.Equal((true, true, true), AppHost.OnUI(() => (time.isPlay, rewind.IsVisible, forward.IsVisible)));
                Tap(rewind);
                AppHost.WaitFor(() => Step.Text == "Mon 15 Jan 09:00", "one step back");
                Assert.Equal(T0.AddHours(3), AppHost.OnUI(() => g[0].CurrentStep));
                Tap(rewind);
                Tap(rewind);
                AppHost.WaitFor(() => Step.Text == "Mon 15 Jan 06:00", "the first step");
                Tap(forward);
                AppHost.WaitFor(() => Step.Text == "Mon 15 Jan 09:00", "one step on");

                // Play goes round the steps every 500 ms (the time step preference); pause stops it.
                var seen = new HashSet<string>();
                Tap(AppHost.OnUI(() => time.FindByName<GaldeMex.ImageButton>("playBtn")));
                var end = DateTime.UtcNow.AddSeconds(30);
                while (seen.Count < 3 && DateTime.UtcNow < end)
                {
                    seen.Add(StepText());
                    Thread.Sleep(100);
                }
                Assert.Equal(3, seen.Count);
                Tap(AppHost.OnUI(() => time.FindByName<TextButton>("pauseBtn")));
                Thread.Sleep(600);
                string paused = StepText();
                Thread.Sleep(2500);
                Assert.Equal(paused, StepText());
                Idle();

                // The selector lists the three steps, the current one in bold; tapping 06:00 goes there.
                Tap(Step);
                var selector = AppHost.OnUI(() => Base.Children.OfType<TimestepSelector>().Single());
                List<Label> Dates() => AppHost.OnUI(() => ((StackLayout)((StackLayout)((ScrollView)selector.Content).Content).Children[1]).Children.OfType<Label>().ToList());
                Assert.Equal(new[] { "Mon 15 Jan 06:00", "Mon 15 Jan 09:00", "Mon 15 Jan 12:00" }, Dates().Select(l => l.Text));
                Assert.Equal(new[] { paused }, Dates().Where(l => l.FontAttributes == FontAttributes.Bold).Select(l => l.Text));
                Tap(Dates()[0]);
                AppHost.WaitFor(() => Step.Text == "Mon 15 Jan 06:00", "the chosen step");
                Assert.Empty(AppHost.OnUI(() => Base.Children.OfType<TimestepSelector>().ToList()));

                // Local time on a device at UTC+3 (kept in the store): the selector's switch shows the steps 3 hours later.
                Environment.SetEnvironmentVariable("TZ", "Etc/GMT-3");
                TimeZoneInfo.ClearCachedData();
                Tap(Step);
                selector = AppHost.OnUI(() => Base.Children.OfType<TimestepSelector>().Single());
                AppHost.OnUI(() => ((StackLayout)((StackLayout)((ScrollView)selector.Content).Content).Children[0]).Children.OfType<Switch>().Single().IsToggled = true);
                Assert.Equal(("LOC", "LOC"), AppHost.OnUI(() => (SquidPreferences.Instance.GetString(PreferenceItem.Key_TimeMode), new SquidPreferences().GetString(PreferenceItem.Key_TimeMode))));
                Assert.Equal(new[] { "Mon 15 Jan 09:00", "Mon 15 Jan 12:00", "Mon 15 Jan 15:00" }, Dates().Select(l => l.Text));
                Tap(Dates()[2]);
                AppHost.WaitFor(() => Step.Text == "Mon 15 Jan 15:00", "the last step in local time");
                Assert.Equal(T0.AddHours(6), AppHost.OnUI(() => Files.CurrentStep));
                Tap(Field<FormsPlugin.Iconize.IconLabel>(MainToolbar.Instance, "playBtn"));
                Assert.Equal((false, false), AppHost.OnUI(() => (time.isPlay, rewind.IsVisible)));
                Idle();
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", tz);
                TimeZoneInfo.ClearCachedData();
                foreach (var p in prefs)
                    SetPref(p.Key, p.Value);
            }
        }

        // The variable drawer as the variables button opens it on two loaded files: each switch of the
        // selected file turns on its overlay (gradient, barbs, stream lines, dynamic stream lines,
        // isolines) and off again; the gradient and barb tiles draw the fixture's values; the isoline
        // spacing button, the opacity slider, previous/next file, share and unload do their work.
        [Fact]
        public void VariableDrawerShowsEachRepresentationAndHandlesFiles()
        {
            AppHost.Ready();
            using var g = new Gribs(("t_simple.grb2", "Europe_20240115_06.grb2"), ("t_complex.grb2", "World_20240115_06.grb2"));
            var drawer = VariableDrawer.Instance;
            OpenDrawer();
            Assert.True(AppHost.OnUI(() => drawer.IsVisible));
            Assert.Equal("World_20240115_06.grb2", AppHost.OnUI(() => drawer.FindByName<Label>("lblSubName").Text));
            Assert.Equal(Translate.ImportedGribs, AppHost.OnUI(() => drawer.FindByName<Label>("lblFileName").Text));

            var sw = Switches();
            string Barb = Rep(VariableRepresentation.Barb), Gradient = Rep(VariableRepresentation.DirectGradient), Iso = Rep(VariableRepresentation.IsoLine),
                Stream = Rep(VariableRepresentation.StreamLines), Dynamic = Rep(VariableRepresentation.DynamicStream);
            string wind = AppHost.OnUI(() => g[1].ListOfAvailableVariable.Single(v => v.HasTwoParam).CleanName);
            string pressure = AppHost.OnUI(() => g[1].ListOfAvailableVariable.Single(v => v.Param1 == "PRMSL").CleanName);
            string rain = AppHost.OnUI(() => g[1].ListOfAvailableVariable.Single(v => v.Param1 == "APCP").CleanName);
            Assert.Equal(new[] { (wind, Barb), (wind, Gradient), (wind, Stream), (wind, Dynamic), (pressure, Gradient), (pressure, Iso), (rain, Gradient) }.OrderBy(k => k),
                sw.Keys.OrderBy(k => k));
            foreach (var s in sw.Values)
                Toggle(s, false);
            Type[] grib = { typeof(SquidGradientOverlay), typeof(SquidWindBarbOverlay), typeof(SquidStreamLinesOverlay), typeof(SquidDynamicStreamOverlay), typeof(SquidIsoOverlay) };
            Assert.Empty(Drawn().Intersect(grib));
            Assert.Contains(typeof(MainCitiesOverlay), Drawn());
            var expected = new Dictionary<(string, string), Type>
            {
                [(wind, Barb)] = typeof(SquidWindBarbOverlay),
                [(wind, Gradient)] = typeof(SquidGradientOverlay),
                [(wind, Stream)] = typeof(SquidStreamLinesOverlay),
                [(wind, Dynamic)] = typeof(SquidDynamicStreamOverlay),
                [(pressure, Iso)] = typeof(SquidIsoOverlay),
            };
            foreach (var (key, type) in expected)
            {
                Toggle(sw[key], true);
                Assert.Contains(type, Drawn());
                Toggle(sw[key], false);
                Assert.DoesNotContain(type, Drawn());
            }

            // Gradient of the wind at 49.75N 4.5W (row 0, col 5; step 12h): u 12, v -13 = 17.7 m/s, between
            // the 15 (190,190,60) and 18 (230,160,40) stops of the Wind gradient; barbs drawn on the tile.
            Assert.Equal(T0.AddHours(6), AppHost.OnUI(() => Files.CurrentStep));
            Toggle(sw[(wind, Gradient)], true);
            Toggle(sw[(wind, Barb)], true);
            var overlays = AppHost.OnUI(() => Page.glView.Overlays.ToList());
            var (bmp, x, y) = Tile(overlays.OfType<SquidGradientOverlay>().Single(), 49.75, -4.5, 8);
            double speed = Math.Sqrt(12 * 12 + 13 * 13), r = (18 - speed) / 3;
            var px = bmp.GetPixel(x, y);
            Assert.Equal(190 * r + 230 * (1 - r), px.Red, 6.0);
            Assert.Equal(190 * r + 160 * (1 - r), px.Green, 6.0);
            Assert.Equal(60 * r + 40 * (1 - r), px.Blue, 6.0);
            Assert.True(Painted(Tile(overlays.OfType<SquidWindBarbOverlay>().Single(), 45.5, 0.5, 5).bmp) > 100);

            // With a second gradient on, quick tiles raise the precision of all gradients: both still draw.
            Toggle(sw[(pressure, Gradient)], true);
            var gradients = AppHost.OnUI(() => Page.glView.Overlays.OfType<SquidGradientOverlay>().ToList());
            Assert.Equal(2, gradients.Count);
            AppHost.OnUI(() =>
            {
                Engine.CheckOverlays();
                gradients[0].SetTime(1);
                Engine.CheckOverlays();
            });
            Assert.All(gradients, o => Assert.True(Painted(Tile(o, 49.75, -4.5, 8).bmp) > 1000));
            AppHost.OnUI(() =>
            {
                gradients[0].SetTime(1000);
                Engine.CheckOverlays();
            });
            Toggle(sw[(pressure, Gradient)], false);

            // Stream lines drawn again at a new size of the view, the map unmoved.
            Toggle(sw[(wind, Stream)], true);
            var stream = AppHost.OnUI(() => Page.glView.Overlays.OfType<SquidStreamLinesOverlay>().Single());
            SKBitmap Lines(int w, int h) => AppHost.OnUI(() => Render(w, h, c => stream.Draw(c, new NGraphics.Rect(0, 0, w, h), Engine, Engine.WorldZoom, false, false, 1)));
            CentreOn(47, -3, 3);
            for (int i = 0; i < 3; i++)
                Assert.True(Painted(Lines(400, 600)) > 100);
            Assert.True(Painted(Lines(600, 400)) > 100);
            Toggle(sw[(wind, Stream)], false);

            // Isoline spacing button: 100 Pa steps to 200 Pa, shown as 2 hPa, and the isolines come on.
            var isoRow = AppHost.OnUI(() => sw[(pressure, Iso)].Parent as StackLayout);
            var prmsl = AppHost.OnUI(() => g[1].ListOfAvailableVariable.Single(v => v.Param1 == "PRMSL"));
            double spacing = prmsl.isoSpacing;
            try
            {
                prmsl.isoSpacing = 100;
                Click(AppHost.OnUI(() => isoRow.Children.OfType<Button>().Single()));
                Assert.Equal(("2 hPa", 200.0), AppHost.OnUI(() => (isoRow.Children.OfType<Button>().Single().Text, prmsl.isoSpacing)));
                Assert.Contains(typeof(SquidIsoOverlay), Drawn());
            }
            finally
            {
                prmsl.isoSpacing = spacing;
            }

            // Opacity slider at its left end: the least opacity the app keeps (0.3).
            AppHost.OnUI(() => drawer.FindByName<Slider>("sldAlpha").Value = 0);
            Assert.Equal(0.3, Controller.GetAlpha(), 3);

            // Previous/next file go round the loaded files (both GRIBs and any route or trace loaded).
            string Shown() => AppHost.OnUI(() => drawer.FindByName<Label>("lblFileName").Text + "|" + drawer.FindByName<Label>("lblSubName").Text);
            var next = AppHost.OnUI(() => drawer.FindByName<GaldeMex.ImageButton>("btnNext"));
            var previous = AppHost.OnUI(() => drawer.FindByName<GaldeMex.ImageButton>("btnPrevious"));
            var all = AppHost.OnUI(() => Files.AllFiles);
            var round = new List<string>();
            for (int i = 0; i < all.Count; i++)
            {
                Tap(next);
                round.Add(AppHost.OnUI(() => Files.SelectedFile));
                if (round.Last() == g.Paths[0])
                    Assert.Equal(Translate.ImportedGribs + "|Europe_20240115_06.grb2", Shown());
            }
            Assert.Equal(all.Skip(all.IndexOf(g.Paths[1]) + 1).Concat(all.Take(all.IndexOf(g.Paths[1]) + 1)), round);
            Tap(previous);
            Assert.Equal(all[(all.IndexOf(g.Paths[1]) + all.Count - 1) % all.Count], AppHost.OnUI(() => Files.SelectedFile));
            Tap(next);
            Assert.Equal(Translate.ImportedGribs + "|World_20240115_06.grb2", Shown());
            Tap(AppHost.OnUI(() => drawer.FindByName<SquidButtonSmall>("btnShare")));
            string shared = Path.Combine(AppHost.Home, "outbox", "World_20240115_06.grb2");
            AppHost.WaitFor(() => File.Exists(shared), "the shared file");
            Assert.Equal(File.ReadAllBytes(g.Paths[1]), File.ReadAllBytes(shared));

            // Unload: each GRIB leaves in turn and the next file is shown.
            Click(AppHost.OnUI(() => drawer.FindByName<Button>("btnUnload")));
            Idle();
            Assert.Equal((g.Paths[0], Translate.ImportedGribs + "|Europe_20240115_06.grb2"), (AppHost.OnUI(() => Files.ListOfLoadedGribFiles.Keys.Single()), Shown()));
            Click(AppHost.OnUI(() => drawer.FindByName<Button>("btnUnload")));
            Idle();
            Assert.Equal(0, AppHost.OnUI(() => Files.ListOfLoadedGribFiles.Count));
            Assert.Empty(Drawn().Intersect(grib));
            CloseDrawer();
        }
    }
}
