using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using GaldeMex;
using GaldeMex.Shared.Data;
using GLWorldView;
using SquidShared;
using Xamarin.Forms;
using Xunit;

using static Squid.Tests.AppHost;

namespace Squid.Tests
{
    [Collection("app")]
    public class ImportAndAreaTests
    {
        static string Personal => Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        static string AreaDir(int id) => Path.Combine(Personal, "Area", id.ToString());
        static string[] TilesOf(int id) => Directory.Exists(AreaDir(id)) ? Directory.GetFiles(AreaDir(id)) : new string[0];


        // What Android does when a file is opened with the app: the splash activity gets the file's
        // Intent (it copies the file into the app's folder and sets Controller.ImportedFile), then ends.
        static string OpenWithApp(string file) => AppHost.OnUI(() =>
        {
            var intent = new Intent(Intent.ActionView) { Data = Android.Net.Uri.FromFile(new Java.IO.File(file)) };
            Activity.Launch(typeof(GaldeMex.Droid.SplashScreen), intent).Finish();
            return Controller.ImportedFile;
        });

        // Imports through the app's own path, each kind ending where it is listed: the splash sets the
        // file, MainPage is told to load it (as after its login check) and loads it when it appears
        // again (a modal closing, as the start's catalogue update does). The GRIB is loaded and listed
        // under the imported request, the route file is loaded, tracked and in the routing page's list
        // of route files, the polar is in the polar list with the "imported" message.
        [Fact]
        public void GribRouteAndPolarFilesAreImported()
        {
            AppHost.Ready();
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "squid-import-" + Guid.NewGuid().ToString("N"))).FullName;
            File.Copy(Data("t_simple.grb2"), Path.Combine(dir, "Imported_Forecast.grb2"));
            var imported = new List<string>();
            try
            {
                foreach (var name in new[] { "Imported_Forecast.grb2", "Channel_Crossing.kml", "My_Dinghy.pol" })
                {
                    string source = File.Exists(Path.Combine(dir, name)) ? Path.Combine(dir, name) : Data(name);
                    string path = OpenWithApp(source);
                    Assert.Equal(Path.Combine(Personal, name), path);
                    imported.Add(path);
                    Assert.Equal(File.ReadAllBytes(source), File.ReadAllBytes(path));
                    AppHost.OnUI(() =>
                    {
                        var main = MainPage.Instance;
                        main.TriggerLoadImportedFile();
                        main.Navigation.PushModalAsync(new ContentPage());
                        main.Navigation.PopModalAsync();
                    });
                    AppHost.WaitFor(() => Controller.ImportedFile == null, "the import of " + name);
                }

                string grib = imported[0], route = imported[1];
                AppHost.OnUI(() =>
                {
                    var files = SquidMultipleFiles.Instance;
                    Assert.True(files.ListOfLoadedGribFiles.ContainsKey(grib));
                    Assert.Contains("Imported_Forecast.grb2", ISquidTable<Query>.All.Single(q => q.isImported).GribList.Select(g => g.filename));
                    Assert.True(files.ListOfLoadedRoutingFiles.ContainsKey(route));
                    Assert.Equal("Channel Crossing", files.Tracked.Name);
                    Assert.Equal(3, files.Tracked.marks.Count);
                    Assert.Contains(Controller.PathEdit.GetFiles(), f => f.filePath == route && f.Name == "Channel Crossing");
                    Assert.Contains(Translate.CustomPrefix + "My Dinghy", PathEditorController.polarList);
                });
                Assert.Contains("Imported: File successfully imported", AppHost.Alerts);
            }
            finally
            {
                AppHost.OnUI(() =>
                {
                    // in the order "delete all files" unloads them: the GRIB first queues an info panel update
                    // (BoatInfoView.Update) that runs after the tracked route is gone
                    foreach (var f in imported)
                    {
                        SquidMultipleFiles.Instance.Remove(f);
                        File.Delete(f);
                    }
                    Controller.PathEdit.LoadPolars();
                    Controller.CleanUpGrib();
                });
                AppHost.OnUI(() => Assert.Null(SquidMultipleFiles.Instance.Tracked));
                Directory.Delete(dir, true);
            }
        }

        // A file the app cannot take is removed again: a polar whose listed name is already taken
        // ("My-Dinghy" beside an imported "My_Dinghy") makes the import fail while the app runs; the
        // app says so and deletes that file, so the polar list loads again at the next start.
        [Fact]
        public void FailedImportIsRemoved()
        {
            AppHost.Ready();
            string first = Path.Combine(Personal, "My_Dinghy.pol");
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "squid-import-" + Guid.NewGuid().ToString("N"))).FullName;
            File.Copy(Data("My_Dinghy.pol"), first);
            File.Copy(first, Path.Combine(dir, "My-Dinghy.pol"));
            string second = null;
            try
            {
                AppHost.OnUI(() => Controller.PathEdit.LoadPolars());
                second = OpenWithApp(Path.Combine(dir, "My-Dinghy.pol"));
                // back from the splash to the running app: paused and resumed
                AppHost.OnUI(() => { var main = Activity.Current; main.Pause(); main.Resume(); });
                AppHost.WaitFor(() => Controller.ImportedFile == null, "the import");
                Assert.Contains("Error: Incompatible file.", AppHost.Alerts);
                Assert.False(File.Exists(second));
                AppHost.OnUI(() => Controller.PathEdit.LoadPolars());
                Assert.Contains(Translate.CustomPrefix + "My Dinghy", PathEditorController.polarList);
            }
            finally
            {
                File.Delete(first);
                if (second != null) File.Delete(second);
                AppHost.OnUI(() => Controller.PathEdit.LoadPolars());
                Directory.Delete(dir, true);
            }
        }

        // The globe is not drawn in tests: the tile it would show is put where its drawing puts it.
        static ConcurrentDictionary<Tuple<int, int, int>, bool> Globe() =>
            (ConcurrentDictionary<Tuple<int, int, int>, bool>)typeof(WorldEngine).GetField("UseFullTiles", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(WorldEngine.Instance);

        static Tuple<int, int, int> TileAt(float lat, float lng)
        {
            var t = WorldProjection.WorldToTile(lng, lat, 10);
            return Tuple.Create(t.Item1, t.Item2, 10);
        }

        // Choosing the area as a user does (the area box over the globe showing tile t, the box's
        // corners in the current query), then the toolbox's "download map area".
        static AreaDownloadsPage Open(Tuple<int, int, int> t)
        {
            AppHost.OnUI(() =>
            {
                var w = WorldProjection.TileToWorld(t.Item1, t.Item2, t.Item3);
                Globe().Clear();
                Globe()[t] = true;
                Controller.GenerateQuery(w.Item1 - 0.01, w.Item2 + 0.01, w.Item3 + 0.01, w.Item4 - 0.01);
                MainPage.Instance.ShowAreaEditor(false);
                FloatingToolbox.Instance.OpenAreaDownloads(null, EventArgs.Empty);
            });
            AppHost.WaitFor(() => Sheet() != null, "the map area page");
            return AppHost.OnUI(() => Tree(Sheet()).OfType<AreaDownloadsPage>().Single());
        }

        static SquidPage Sheet() => Application.Current.MainPage.Navigation.ModalStack.OfType<SquidPage>().LastOrDefault(p => p.FindByName<Label>("lblTitle").Text == Translate.DownloadMapArea);

        static void Close()
        {
            AppHost.WaitFor(() => !AreaDownloadsPage.isDownloading, "the area download to end", 60);
            AppHost.OnUI(() => Tap(Sheet().FindByName<Label>("lblTitle").Parent.LogicalChildren.OfType<GaldeMex.ImageButton>().First()));
            AppHost.WaitFor(() => Sheet() == null, "the map area page to close");
        }

        // The rows of the page's list of areas with that name: the row's views, delete icon first.
        static List<IList<View>> Rows(AreaDownloadsPage page, string name) => AppHost.OnUI(() => Tree(page).OfType<SquidFrame>()
            .Select(f => f.Content as StackLayout).Where(s => s != null && s.Children.Any(c => c.GetType() == typeof(Label) && ((Label)c).Text == name))
            .Select(s => (IList<View>)s.Children.ToList()).ToList());

        static AreaDownloadFile Row(int id) => ISquidTable<AreaDownloadFile>.All.Single(a => a.id == id);

        static void Download(AreaDownloadsPage page, string name) => AppHost.OnUI(() =>
        {
            Tree(page).OfType<Entry>().Single().Text = name;
            ((IButtonController)Tree(page).OfType<Button>().Single(b => b.Text == Translate.Download)).SendClicked();
        });

        static int Newest(string name) => AppHost.OnUI(() => ISquidTable<AreaDownloadFile>.All.Last(a => a.name == name).id);

        static void Restore(Query query, IEnumerable<string> names) => AppHost.OnUI(() =>
        {
            foreach (var a in ISquidTable<AreaDownloadFile>.All.Where(a => names.Contains(a.name)).ToList())
            {
                ISquidTable<AreaDownloadFile>.All.Remove(a);
                if (Directory.Exists(AreaDir(a.id))) Directory.Delete(AreaDir(a.id), true);
            }
            DBManager.SaveTable<AreaDownloadFile>();
            MainPage.Instance.HideAreaEditor();
            Globe().Clear();
            WorldEngine.Instance.ForceRedraw();
            Controller.CurrentQuery = query;
        });

        // A map area for offline use: chosen with the area box, downloaded from the tile server (the
        // area's tile and its descendants down to zoom 12, and its parents) into the area's folder,
        // listed as done when the page opens again, and deleted from there with its tiles.
        [Fact]
        public void MapAreaIsDownloadedListedAndDeleted()
        {
            AppHost.Ready();
            var query = AppHost.OnUI(() => Controller.CurrentQuery);
            var t = TileAt(50.2f, -1.2f);
            try
            {
                AppHost.OnUI(() => Controller.CurrentQuery = null);
                var page = Open(t);
                Download(page, "Solent");
                int id = Newest("Solent");
                AppHost.WaitFor(() => Row(id).percentage == 1 && !AreaDownloadsPage.isDownloading, "the area download", 60);
                byte[] tile = File.ReadAllBytes(Path.Combine(AreaDir(id), $"map.10-{t.Item1}-{t.Item2}.png"));
                Assert.Equal(new byte[] { 137, 80, 78, 71 }, tile.Take(4));
                for (int i = 0; i < 4; i++)
                    for (int j = 0; j < 4; j++)
                        Assert.True(File.Exists(Path.Combine(AreaDir(id), $"map.12-{t.Item1 * 4 + i}-{t.Item2 * 4 + j}.png")));
                Assert.True(File.Exists(Path.Combine(AreaDir(id), $"map.9-{t.Item1 / 2}-{t.Item2 / 2}.png")));
                Assert.True(File.Exists(Path.Combine(AreaDir(id), $"map.5-{t.Item1 / 32}-{t.Item2 / 32}.jpg")));
                Close();

                page = Open(t);
                var row = Rows(page, "Solent").Single();
                Assert.Equal(2, row.Count);
                using (AppHost.Answering(true))
                {
                    AppHost.OnUI(() => Tap(row[0]));
                    AppHost.WaitFor(() => Row(id).isDeleted, "the area's deletion");
                }
                Assert.Empty(TilesOf(id));
                Assert.Empty(Rows(page, "Solent"));
                Close();
            }
            finally
            {
                if (AppHost.OnUI(Sheet) != null) Close();
                Restore(query, new[] { "Solent" });
            }
        }

        // Resume and cancel act on their own row: of two interrupted downloads, resuming the first
        // completes that one (the other keeps its progress); cancelling a new download that bears the
        // name of an older area deletes the new one and leaves the older area and its tiles; a new name
        // then makes a new area with its own tiles.
        [Fact]
        public void ResumeAndCancelActOnTheirOwnArea()
        {
            AppHost.Ready();
            var query = AppHost.OnUI(() => Controller.CurrentQuery);
            Tuple<int, int, int> harbour = TileAt(50.2f, -1.2f), bay = TileAt(43.3f, 5.3f), other = TileAt(50.2f, -0.5f);
            int a = 0, b = 0;
            try
            {
                AppHost.OnUI(() =>
                {
                    Controller.CurrentQuery = null;
                    var all = ISquidTable<AreaDownloadFile>.All;
                    all.Add(new AreaDownloadFile { id = a = ISquidTable<AreaDownloadFile>.CreateID(), name = "Harbour", percentage = 0.4, firstTiles = new List<Tuple<int, int, int>> { harbour } });
                    all.Add(new AreaDownloadFile { id = b = ISquidTable<AreaDownloadFile>.CreateID(), name = "Bay", percentage = 0.2, firstTiles = new List<Tuple<int, int, int>> { bay } });
                    DBManager.SaveTable<AreaDownloadFile>();
                });
                var page = Open(other);
                var resume = Rows(page, "Harbour").Single()[2];
                AppHost.OnUI(() => Tap(resume));
                AppHost.WaitFor(() => !AreaDownloadsPage.isDownloading, "the resumed download", 60);
                Assert.Equal(1, Row(a).percentage);
                Assert.Equal(0.2, Row(b).percentage);
                Assert.True(File.Exists(Path.Combine(AreaDir(a), $"map.10-{harbour.Item1}-{harbour.Item2}.png")));
                Close();

                page = Open(other);
                Download(page, "Harbour");
                int c = Newest("Harbour");
                Assert.NotEqual(a, c);
                using (AppHost.Answering(true))
                {
                    var cancel = Rows(page, "Harbour").Last()[0];
                    AppHost.OnUI(() => Tap(cancel));
                    AppHost.WaitFor(() => Row(a).isDeleted || Row(c).isDeleted, "the cancelled area's deletion", 60);
                }
                Assert.True(Row(c).isDeleted);
                Assert.False(Row(a).isDeleted);
                Assert.Empty(TilesOf(c));
                Assert.True(File.Exists(Path.Combine(AreaDir(a), $"map.10-{harbour.Item1}-{harbour.Item2}.png")));
                Download(page, "Cove");
                int d = Newest("Cove");
                AppHost.WaitFor(() => Row(d).percentage == 1 && !AreaDownloadsPage.isDownloading, "the new area", 60);
                Assert.True(File.Exists(Path.Combine(AreaDir(d), $"map.10-{other.Item1}-{other.Item2}.png")));
                Assert.Single(Rows(page, "Cove"));
                Close();
            }
            finally
            {
                if (AppHost.OnUI(Sheet) != null) Close();
                Restore(query, new[] { "Harbour", "Bay", "Cove" });
            }
        }
    }
}
