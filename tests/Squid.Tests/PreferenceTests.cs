/*
 * Drives the settings page of the running app the way a user does and checks that each choice
 * reaches the place the app reads it from. Each test calls AppHost.Ready and takes a snapshot of
 * the state it will change, such as stored preferences, table rows or files. A finally block puts
 * that state back after CloseSettings, because all the tests share one app. The helpers open the
 * page through the toolbox's PrepareSettings handler, find controls by walking the visual tree
 * from a label, and treat the page as closed once the modal stack and SquidPage.openPages are both
 * empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using GaldeMex;
using GaldeMex.Shared.Data;
using GLWorldView;
using SquidShared;
using Xamarin.Forms;
using Xunit;

using static Squid.Tests.AppHost;

namespace Squid.Tests
{
    /// <summary>
    /// Being in the "app" collection keeps xUnit from running these tests in parallel with the
    /// other tests of that collection.
    /// </summary>
    [Collection("app")]
    public class PreferenceTests
    {


        // The settings page as the toolbox's cog opens it.
        static PreferencePage OpenSettings()
        {
            // Runs the handler the cog's tap runs, with no sender. The page may not be there when
            // the call returns, so the code waits for a SquidPage on top of the modal stack before
            // searching its tree for the PreferencePage.
            AppHost.OnUI(() => FloatingToolbox.Instance.PrepareSettings(null, EventArgs.Empty));
            AppHost.WaitFor(() => Application.Current.MainPage.Navigation.ModalStack.LastOrDefault() is SquidPage, "the settings page");
            return AppHost.OnUI(() => Tree(Application.Current.MainPage.Navigation.ModalStack.Last()).OfType<PreferencePage>().First());
        }

        /// <summary>
        /// Closed means two things: no modal page is left, and no SquidPage is still registered in
        /// openPages.
        /// </summary>
        static void WaitClosed(PreferencePage page) =>
            AppHost.WaitFor(() => !Application.Current.MainPage.Navigation.ModalStack.Any() && !SquidPage.openPages.Any(), "the settings page to close");

        /// <summary>
        /// Clicks the first button whose text equals the given, already translated, text through
        /// IButtonController.SendClicked, as a tap would. First throws when no button matches.
        /// </summary>
        static void Press(PreferencePage page, string text) => AppHost.OnUI(() => ((IButtonController)Tree(page).OfType<Button>().First(b => b.Text == text)).SendClicked());

        // The control shown under a preference's label.
        static T Control<T>(PreferencePage page, string label) where T : View =>
            Tree(page).OfType<Label>().Where(l => l.Text == label && l.Parent is StackLayout s && s.Children.OfType<T>().Any())
                .Select(l => ((StackLayout)l.Parent).Children.OfType<T>().First()).First();

        /// <summary>
        /// Selects a picker item by its text. When the text is not among the items, IndexOf gives
        /// -1, the picker ends up with no selection, and the assertion fails the test.
        /// </summary>
        static void Choose(PreferencePage page, string label, string choice) => AppHost.OnUI(() =>
        {
            var picker = Control<Picker>(page, label);
            picker.SelectedIndex = picker.Items.IndexOf(choice);
            Assert.NotEqual(-1, picker.SelectedIndex);
        });

        /// <summary>
        /// Works whether or not the page is still open: it pops only when a SquidPage is on top,
        /// and in every case it then waits for openPages to be empty.
        /// </summary>
        static void CloseSettings()
        {
            AppHost.OnUI(() => { if (Application.Current.MainPage.Navigation.ModalStack.LastOrDefault() is SquidPage) Application.Current.MainPage.Navigation.PopModalAsync(); });
            AppHost.WaitFor(() => !SquidPage.openPages.Any(), "the settings page to close");
        }

        /// <summary>
        /// Null stored prefs become an empty dictionary, so a later RestorePrefs writes an empty
        /// set back instead of null.
        /// </summary>
        static Dictionary<string, string> StoredPrefs() => DBManager.LoadItem<PrefStorage>().prefs ?? new Dictionary<string, string>();

        /// <summary>
        /// Saving the dictionary is not enough on its own. The catalog, the interface language
        /// ("Auto" when the snapshot has no language key) and the main page are reloaded from it,
        /// so the running app matches the disk again.
        /// </summary>
        static void RestorePrefs(Dictionary<string, string> prefs) => AppHost.OnUI(() =>
        {
            DBManager.SaveItem(new PrefStorage { prefs = prefs });
            new SquidPreferences().GetPrefCatalog();
            Controller.ReloadPreferences(prefs.GetValueOrDefault(nameof(PreferenceItem.Key_Interface_Language), "Auto"));
            MainPage.Instance.UpdatePreferences();
        });

        // Units, coordinates, time steps, language and earth colour chosen on the settings page as the
        // user does, saved when the page closes, reach the places the app reads them: unit conversion,
        // coordinate strings, the play button's step delay, the vector map colour, the translations.
        [Fact]
        public void SettingsChosenOnThePageReachWhereTheAppReadsThem()
        {
            AppHost.Ready();
            // The preferences on disk before the test, written back in finally so these choices
            // don't carry over into later tests.
            var saved = StoredPrefs();
            try
            {
                var page = OpenSettings();
                Choose(page, Translate.WindSpeed, Translate.Kilometerhour);
                Choose(page, Translate.Temperature, Translate.Fahrenheit);
                Choose(page, Translate.Coordinatesformat, Translate.DegreesDecimal);
                Choose(page, Translate.TimeBetweenSteps, Translate.Slow);
                Choose(page, Translate.Language, Translate.French);
                // The colour picker is looked up while its section is still closed. It has no size
                // until the Map title is tapped, hence the wait for a positive width and height.
                var picker = AppHost.OnUI(() => Control<XColorP.XColorPicker>(page, Translate.EarthColor));
                AppHost.OnUI(() => Tap(Tree(page).OfType<SquidTitle>().First(t => t.Text == Translate.Map)));
                AppHost.WaitFor(() => picker.Width > 0 && picker.Height > 0, "the map section to open");
                string picked = AppHost.OnUI(() =>
                {
                    // Lifting a touch at 80% across and 30% down the picker's area picks a colour.
                    // GetColor then returns it as the string compared later with the vector map
                    // colour.
                    picker.TouchesEnded(new[] { new NGraphics.Point(picker.Width * 0.8, picker.Height * 0.3) });
                    return picker.GetColor();
                });
                // The pick must be an upper-case #RRGGBB string other than #79d13b.
                Assert.Matches("^#[0-9A-F]{6}$", picked);
                Assert.NotEqual("#79d13b", picked, StringComparer.OrdinalIgnoreCase);
                // Sentinel: closing the page with a new language must overwrite this text, and the
                // check after closing looks for that.
                Translate.Meteogram = "not reloaded";

                // Leaves the page through the first ImageButton in the top modal's tree, as the
                // user does. Closing is what saves the choices.
                AppHost.OnUI(() => Tap(Tree(Application.Current.MainPage.Navigation.ModalStack.Last()).OfType<GaldeMex.ImageButton>().First()));
                WaitClosed(page);

                // Worked values: 10 m/s is 36 km/h; 273.15 K is 32 °F to six decimals; 43.5, -8.25
                // in decimal degrees reads 43.50000°N - 8.25000°W, with the negative longitude
                // shown as W.
                Assert.Equal(36, UserPreferencesConvertedValues.ConvertToPreferred("m/s wind", 10, out string unit));
                Assert.Equal("km/h", unit);
                Assert.Equal(32, UserPreferencesConvertedValues.ConvertToPreferred("K", 273.15, out unit), 6);
                Assert.Equal("°F", unit);
                Assert.Equal("43.50000°N - 8.25000°W", UserPreferencesConvertedValues.GetUserPreferenceCoordinateFormat(43.5, -8.25));

                // Play starts the animation with the chosen step delay, read from WorldView's
                // private AnimatedOverlayDelay field. Pause stops it again right after. Slow must
                // give 5000.
                int delay = AppHost.OnUI(() =>
                {
                    Tap(FloatingTime.Instance.FindByName<GaldeMex.ImageButton>("playBtn"));
                    int d = (int)typeof(WorldView).GetField("AnimatedOverlayDelay", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(MainPage.Instance.glView);
                    Tap(FloatingTime.Instance.FindByName<TextButton>("pauseBtn"));
                    return d;
                });
                Assert.Equal(5000, delay);

                // The static earthColor of VectorTileProvider is turned back into #RRGGBB with
                // upper-case hex, so it compares equal to the picker's string.
                var earth = (NGraphics.Color)typeof(VectorTileProvider).GetField("earthColor", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                Assert.Equal(picked, "#" + earth.R.ToString("X2") + earth.G.ToString("X2") + earth.B.ToString("X2"));

                Assert.NotEqual("not reloaded", Translate.Meteogram);
                Assert.Equal("FR", Controller.ActiveLanguageKey);
                // On disk the choices are stored as codes: FR, km/h, °F, Dd for decimal degrees,
                // 5000 for Slow, and the picked colour string.
                var stored = StoredPrefs();
                Assert.Equal(("FR", "km/h", "°F", "Dd", "5000", picked), (stored["Key_Interface_Language"], stored["Key_Variable_Wind_Speed"],
                    stored["Key_Variable_Temp"], stored["Key_Map_Coordinate_Format"], stored["Key_TimeSteps"], stored["Key_EarthColor"]));
            }
            finally
            {
                // Runs after a failed assertion too: the page may still be open, and the
                // preferences must go back for the other tests.
                CloseSettings();
                RestorePrefs(saved);
            }
        }

        // French chosen on the settings page and the page closed as the user does: the app's texts,
        // the settings page opened again included, are those of translateFR.json.
        [Fact]
        public void FrenchChosenInSettingsTranslatesTheApp()
        {
            AppHost.Ready();
            var saved = StoredPrefs();
            // The expected texts come from translateFR.json in the Assets folder next to the test
            // binaries, so the test follows that file rather than fixed strings.
            var french = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Assets", "translateFR.json")));
            try
            {
                var page = OpenSettings();
                Choose(page, Translate.Language, Translate.French);
                AppHost.OnUI(() => Tap(Tree(Application.Current.MainPage.Navigation.ModalStack.Last()).OfType<GaldeMex.ImageButton>().First()));
                WaitClosed(page);

                // Both the active language key and a translated text must change:
                // Translate.Settings equals the file's Settings entry.
                Assert.Equal(("FR", (string)french["Settings"]), (Controller.ActiveLanguageKey, Translate.Settings));
                // Opened again after the change, the page builds its labels in French, the
                // Language label among them.
                page = OpenSettings();
                AppHost.OnUI(() => Assert.Contains(Tree(page).OfType<Label>(), l => l.Text == (string)french["Language"]));
            }
            finally
            {
                CloseSettings();
                RestorePrefs(saved);
            }
        }

        // The reset button puts every preference back to its default, on disk too, and closes the page.
        [Fact]
        public void ResetPreferencesButtonBringsBackTheDefaults()
        {
            AppHost.Ready();
            var saved = StoredPrefs();
            try
            {
                AppHost.OnUI(() =>
                {
                    // Non-default values are set and saved first, so the reset has something to
                    // undo both in memory and on disk.
                    SquidPreferences.Instance.SetPref(PreferenceItem.Key_Variable_Wind_Speed, "bf");
                    SquidPreferences.Instance.SetPref(PreferenceItem.Key_Map_Coordinate_Format, "Dd");
                    SquidPreferences.Instance.SavePrefs();
                });
                var page = OpenSettings();
                Press(page, Translate.ResetPrefs);
                WaitClosed(page);

                // After the reset, wind speed is kts and coordinates are DMS. 43.5, -8.25 then
                // reads 43°30'00"N - 008°15'00"W: 0.5° is 30', 0.25° is 15', and the longitude
                // degrees are padded to three digits.
                Assert.Equal(("kts", "DMS"), (SquidPreferences.Instance.GetString(PreferenceItem.Key_Variable_Wind_Speed),
                    SquidPreferences.Instance.GetString(PreferenceItem.Key_Map_Coordinate_Format)));
                Assert.Equal("43°30'00\"N - 008°15'00\"W", UserPreferencesConvertedValues.GetUserPreferenceCoordinateFormat(43.5, -8.25));
                // A new SquidPreferences reads what was saved, so this shows the reset reached the
                // disk and not only the shared instance.
                var fresh = AppHost.OnUI(() => new SquidPreferences());
                Assert.Equal(("kts", "DMS"), (fresh.GetString(PreferenceItem.Key_Variable_Wind_Speed), fresh.GetString(PreferenceItem.Key_Map_Coordinate_Format)));
            }
            finally
            {
                CloseSettings();
                RestorePrefs(saved);
            }
        }

        // "Delete all files" with several GRIB files, two requests, a route and a routing KML: every
        // file is gone from the folder and every record from the tables, on disk too.
        [Fact]
        public void DeleteAllFilesRemovesEveryFileAndRecord()
        {
            AppHost.Ready();
            // The GRIB folder's existing .grb2 and .kml files are moved into a new temporary
            // folder. The delete can't reach them there, and the emptiness checks see only the
            // files the test writes.
            string dir = Constants.GribPath, aside = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "pref-aside-" + Guid.NewGuid().ToString("N"))).FullName;
            var keep = Directory.GetFiles(dir, "*.grb2").Concat(Directory.GetFiles(dir, "*.kml")).ToList();
            keep.ForEach(f => File.Move(f, Path.Combine(aside, Path.GetFileName(f))));
            // Snapshots of four in-memory tables, put back in finally. AreaDownloadFile is not set
            // up by the test but is restored and saved as well.
            var (routes, queries, gribs, areas) = AppHost.OnUI(() => (Route.All.ToList(), Query.All.ToList(), GribFile.All.ToList(), AreaDownloadFile.All.ToList()));
            try
            {
                AppHost.OnUI(() =>
                {
                    // Two queries with three GRIB files each (pref_0_0.grb2 to pref_1_2.grb2, six
                    // files), plus orphan.grb2 with no GribFile record, route.kml and one Route
                    // row.
                    for (int q = 0; q < 2; q++)
                    {
                        var query = new Query { id = Query.CreateID(), Name = "pref" + q, Variables = new List<Variable>() };
                        Query.All.Add(query);
                        for (int i = 0; i < 3; i++)
                        {
                            string name = $"pref_{q}_{i}.grb2";
                            File.Copy(Data("t_simple.grb2"), Path.Combine(dir, name));
                            GribFile.All.Add(new GribFile { id = GribFile.CreateID(), filename = name, name = name, when = DateTime.Now, queryID = query.id });
                        }
                    }
                    File.Copy(Data("t_simple.grb2"), Path.Combine(dir, "orphan.grb2"));
                    File.WriteAllText(Path.Combine(dir, "route.kml"), "<kml/>");
                    Route.All.Add(new Route { id = Route.CreateID(), Name = "pref" });
                    // The tables are saved so there are records on disk for the delete to remove;
                    // the LoadTable checks afterwards read the disk.
                    DBManager.SaveTable<Query>();
                    DBManager.SaveTable<GribFile>();
                    DBManager.SaveTable<Route>();
                });
                var page = OpenSettings();
                Press(page, Translate.DeleteAllFiles);
                WaitClosed(page);

                Assert.Empty(Directory.GetFiles(dir, "*.grb2"));
                Assert.Empty(Directory.GetFiles(dir, "*.kml"));
                AppHost.OnUI(() =>
                {
                    // Route, Query and GribFile counts must be zero, first in memory and then in
                    // the tables loaded from disk.
                    Assert.Equal((0, 0, 0), (Route.All.Count, Query.All.Count, GribFile.All.Count));
                    Assert.Equal((0, 0, 0), (DBManager.LoadTable<Route>().Count, DBManager.LoadTable<Query>().Count, DBManager.LoadTable<GribFile>().Count));
                });
            }
            finally
            {
                CloseSettings();
                // The moved files return to their places, overwriting any file with the same name.
                // The temporary folder is empty by then and is deleted.
                keep.ForEach(f => File.Move(Path.Combine(aside, Path.GetFileName(f)), f, true));
                Directory.Delete(aside);
                AppHost.OnUI(() =>
                {
                    Route.All.Clear(); Route.All.AddRange(routes); DBManager.SaveTable<Route>();
                    Query.All.Clear(); Query.All.AddRange(queries);
                    GribFile.All.Clear(); GribFile.All.AddRange(gribs);
                    AreaDownloadFile.All.Clear(); AreaDownloadFile.All.AddRange(areas); DBManager.SaveTable<AreaDownloadFile>();
                    Controller.CleanUpGrib();
                    DBManager.SaveTable<Query>();
                    DBManager.SaveTable<GribFile>();
                });
            }
        }

        // "Clean cache" empties the map tile cache and the catalogue versions, so the next update
        // fetches the whole catalogue again.
        [Fact]
        public void CleanCacheEmptiesTileCacheAndCatalogueVersions()
        {
            AppHost.Ready();
            // Catalogue versions must exist beforehand, or their removal would show nothing. They
            // are put back in finally.
            var versions = AppHost.OnUI(() => UpdateVersion.All.ToList());
            Assert.NotEmpty(versions);
            try
            {
                // Five dummy files in the tile cache folder, which the clean must remove.
                for (int i = 0; i < 5; i++)
                    File.WriteAllText(Path.Combine(WorldMapProvider.documents, $"pref-{i}.png"), "tile");
                var page = OpenSettings();
                // One second of margin before the press, so a tile rewritten within the same
                // second as the press still counts as written after it.
                DateTime pressed = DateTime.Now.AddSeconds(-1);
                Press(page, Translate.CleanCache);
                WaitClosed(page);

                // the globe fetches the tiles it shows again at once: only files written after the press remain
                Assert.All(Directory.GetFiles(WorldMapProvider.documents), f => Assert.True(File.GetLastWriteTime(f) >= pressed, f));
                // UpdateVersion must be empty both in memory and in the table on disk.
                AppHost.OnUI(() => Assert.Equal((0, 0), (UpdateVersion.All.Count, DBManager.LoadTable<UpdateVersion>().Count)));
            }
            finally
            {
                CloseSettings();
                AppHost.OnUI(() => { UpdateVersion.All.Clear(); UpdateVersion.All.AddRange(versions); DBManager.SaveTable<UpdateVersion>(); });
            }
        }

        // A crash reaches the crash collector as the app hooks it (MainActivity): a UI-thread exception
        // through AndroidEnvironment.UnhandledExceptionRaiser (as the host raises it), and a task fault
        // nobody observed.
        [Fact]
        public void CrashReportsReachTheServer()
        {
            AppHost.Ready();
            // Crash reports appear as crash-*.json files in the outbox under AppHost.Home.
            string outbox = Path.Combine(AppHost.Home, "outbox");
            // A report counts only if it names KeyNotFoundException as the raised exception, has
            // SquidPreferences.GetPrefType in its trace, and contains the given frame, which tells
            // the two crashes apart.
            bool Arrived(string frame) => Directory.Exists(outbox) && Directory.GetFiles(outbox, "crash-*.json").Select(File.ReadAllText)
                .Any(r => r.Contains("\"ExceptionRaised\":\"System.Collections.Generic.KeyNotFoundException\"") && r.Contains("SquidPreferences.GetPrefType") && r.Contains(frame));

            Exception thrown = null;
            // The report must show KeyNotFoundException from GetPrefType for this value. The call
            // is made on the test's own thread, so the trace holds this test method's name.
            try { SquidPreferences.Instance.GetPrefType((PreferenceItem)999); }
            catch (Exception e) { thrown = e; }
            // AndroidEnvironment's non-public Raise is invoked by reflection with the caught
            // exception, as the host raises an unhandled UI-thread exception. Its result tells
            // whether a handler marked the exception handled.
            var raise = typeof(Android.Runtime.AndroidEnvironment).GetMethod("Raise", BindingFlags.NonPublic | BindingFlags.Static);
            Assert.False((bool)raise.Invoke(null, new object[] { thrown })); // not handled: on a phone the app then closes
            Assert.True(Arrived(nameof(CrashReportsReachTheServer)), "UI-thread crash report");

            // The second crash: a task that faults and is never awaited or observed.
            Fault();
            // An unobserved task fault is reported only once the faulted task is finalized. Each
            // round forces a collection and runs finalizers, for up to 50 rounds of 100 ms, about
            // five seconds.
            for (int i = 0; i < 50 && !Arrived("<Fault>"); i++)
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
                System.Threading.Thread.Sleep(100);
            }
            Assert.True(Arrived("<Fault>"), "unobserved task fault report");
        }

        /// <summary>
        /// NoInlining keeps Fault a method of its own, so the trace of the task's lambda carries
        /// the Fault name that Arrived looks for as "&lt;Fault&gt;". Nothing keeps the task alive
        /// after Fault returns, so it can be collected.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static void Fault() => Task.Run(() => SquidPreferences.Instance.GetPrefType((PreferenceItem)998));
    }
}
