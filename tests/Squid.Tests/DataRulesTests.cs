using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GaldeMex;
using GLWorldView;
using SkiaSharp;
using SquidShared;
using Xunit;

using static Squid.Tests.AppHost;

namespace Squid.Tests
{
    // The app's data as App() prepares it: HOME (AppHost), assets, Controller.Init.
    static class AppData
    {
        static AppData()
        {
            _ = AppHost.Home;
            _ = Constants.GribPath;
            GaldeMex.Droid.DeviceInfo.Assets ??= new Android.Content.Res.AssetManager();
            if (Controller.GribParams == null)
                Controller.Init();
        }

        public static void Ready() { }
    }

    [Collection("app")]
    public class DataRulesTests
    {
        [Fact]
        public void ItemsAndTablesComeBackFromAFreshLoad()
        {
            AppData.Ready();
            double lat = CommonParam.Instance.latestQueryLat;
            CommonParam.Instance.latestQueryLat = 43.25;
            DBManager.SaveItem(CommonParam.Instance);
            CommonParam item = DBManager.LoadItem<CommonParam>();
            Assert.Equal((43.25, 28), (item.latestQueryLat, item.localDBVersion));
            item.latestQueryLat = lat;
            DBManager.SaveItem(item);

            SquidPreferences p = SquidPreferences.Instance;
            p.GetPrefCatalog();
            string old = p.GetString(PreferenceItem.Key_TimeSteps);
            p.SetPref(PreferenceItem.Key_TimeSteps, "5000");
            p.SavePrefs();
            SquidPreferences fresh = new SquidPreferences();
            Assert.Equal("5000", fresh.GetString(PreferenceItem.Key_TimeSteps));
            fresh.GetPrefCatalog();
            fresh.SetPref(PreferenceItem.Key_TimeSteps, old);
            fresh.SavePrefs();

            var r = new Route { id = Route.CreateID(), Name = "t5", LastUsed = new DateTime(2024, 1, 15, 6, 0, 0, DateTimeKind.Utc) };
            r.points.Add(new WayPoint { lat = 43.5, lng = -8.25, Name = "A", isNamed = true });
            r.points.Add(new WayPoint { lat = 46, lng = -2 });
            Route.All.Add(r);
            DBManager.SaveTable<Route>();
            Route back = DBManager.LoadTable<Route>().Single(t => t.id == r.id);
            Assert.NotSame(r, back);
            Assert.Equal(("t5", r.LastUsed, 2, -8.25, "A", true, 46.0), (back.Name, back.LastUsed, back.points.Count, back.points[0].lng, back.points[0].Name, back.points[0].isNamed, back.points[1].lat));
            Route.All.Remove(r);
            DBManager.SaveTable<Route>();
            Assert.Empty(Directory.GetFiles(Constants.GribPath, "*.json"));
        }

        [Fact]
        public async Task GribFileGivesStepsVariablesValuesAndWind()
        {
            AppData.Ready();
            var model = new Model { id = Model.CreateID(), LIB = "T5" };
            Model.All.Add(model);
            var zone = new ZoneGeo { id = ZoneGeo.CreateID(), NAME = "t5zone", NW_LAT = 50, NW_LON = -10, SE_LAT = 40, SE_LON = 10 };
            ZoneGeo.All.Add(zone);
            ResZoneSubMod.All.Add(new ResZoneSubMod { id = ResZoneSubMod.CreateID(), ID_SUB_FK = 1, ID_MOD_FK = model.id, ID_ZONE_FK = zone.id });
            var sub = new UserSub { id = UserSub.CreateID(), ID_SUB_FK = 1, isFree = true, FIN = DateTime.Today.AddDays(30) };
            UserSub.All.Add(sub);
            var gradient = new ColorGradient { id = ColorGradient.CreateID(), ID_DISPLAY_TYPE_FK = ColorGradient.CreateID() + 900 };
            ColorGradient.All.Add(gradient);
            int type = gradient.ID_DISPLAY_TYPE_FK;
            ColVal.All.Add(new ColVal { id = ColVal.CreateID(), ID_COLOR_FK = gradient.id, VAL = -100, B = 255, A = 255 });
            ColVal.All.Add(new ColVal { id = ColVal.CreateID(), ID_COLOR_FK = gradient.id, VAL = 200000, R = 255, A = 255 });
            Variable Var(string label, string alias, string p1, string p2, int level, int typeLevel)
            {
                var v = new Variable { id = Variable.CreateID(), Label = label, Alias = alias, Param1 = p1, Param2 = p2, Level = level, TypeLevel = typeLevel };
                Variable.All.Insert(0, v);
                Display.All.Add(new Display { id = Display.CreateID(), ID_VAR_FK = v.id, ID_TYPE_FK = type });
                ModelVar.All.Add(new ModelVar { id = ModelVar.CreateID(), ID_MODEL_FK = model.id, ID_VAR_FK = v.id });
                return v;
            }
            Variable wind = Var("Wind 10m", "10u,10v", "UGRD", "VGRD", 10, 103), prmsl = Var("Pressure MSL", "prmsl", "PRMSL", "", 0, 101), temp = Var("Temperature 2m", "2t", "TMP", "", 2, 103);
            Catalog.PrepareCatalog();

            string name = "t5zone_20240115_06.grb2", path = Constants.GribPath + "/" + name;
            try
            {
                File.Copy(Data("t_simple.grb2"), path, true);
                OnApp(() =>
                {
                    Controller.CleanUpGrib();
                    Controller.LoadGrib(GribFile.All.Single(f => f.filename == name));
                });
                DorroZaGribManager m = SquidMultipleFiles.Instance.ListOfLoadedGribFiles[path];
                var t0 = new DateTime(2024, 1, 15, 6, 0, 0, DateTimeKind.Utc);
                Assert.Equal(new[] { t0, t0.AddHours(3), t0.AddHours(6) }, m.ListOfSteps);
                Assert.Equal(new[] { true, true, false }, new[] { wind, prmsl, temp }.Select(m.ListOfAvailableVariable.Contains));
                Assert.Same(model, m.BaseModel);
                Assert.Equal(t0.AddHours(6), SquidMultipleFiles.Instance.CurrentStep);
                for (int i = 0; i < 300 && !(m.CurrentStep == t0.AddHours(6) && m.DicOfFormatedDataValues.Count == 2); i++)
                    await Task.Delay(100);

                // Row 2 col 12 (47.5N 2.5E) and row 4 col 2 (45.5N 7.5W, west of the 350E edge).
                Assert.Equal(1e5 + 6 + 212, m.GetCurrentStepMeteogram(47.5, 2.5, prmsl).Value, 0.06);
                MeteogramItem now = m.GetCurrentStepMeteogram(45.5, -7.5, wind);
                var items = m.GetMeteogram(45.5, -7.5, wind, m.ListOfSteps).MeteogramList.Append(now).ToList();
                Assert.Equal(4, items.Count);
                for (int i = 0; i < 4; i++)
                {
                    int s = new[] { 0, 3, 6, 6 }[i];
                    double u = 1 + s + 402, v = -(2 + s + 402);
                    Assert.Equal(Math.Sqrt(u * u + v * v), items[i].Value, 0.1);
                    Assert.Equal(270 - Math.Atan2(v, u) * 180 / Math.PI, items[i].Direction, 0.02);
                }
            }
            finally
            {
                // Leave the catalogue as found: an app started later must still see it empty.
                OnApp(() => SquidMultipleFiles.Instance.Remove(path));
                File.Delete(path);
                OnApp(Controller.CleanUpGrib);
                Model.All.Remove(model);
                ZoneGeo.All.Remove(zone);
                ResZoneSubMod.All.RemoveAll(t => t.ID_MOD_FK == model.id);
                UserSub.All.Remove(sub);
                ColorGradient.All.Remove(gradient);
                ColVal.All.RemoveAll(t => t.ID_COLOR_FK == gradient.id);
                Variable.All.RemoveAll(t => t == wind || t == prmsl || t == temp);
                Display.All.RemoveAll(t => t.ID_TYPE_FK == type);
                ModelVar.All.RemoveAll(t => t.ID_MODEL_FK == model.id);
                Catalog.PrepareCatalog();
            }
        }

        // On the app's UI thread when the app runs, as its pages call it.
        private static void OnApp(Action a)
        {
            if (Xamarin.Forms.Application.Current == null)
                a();
            else
                AppHost.OnUI(() => { a(); return 0; });
        }

        [Theory]
        [InlineData("DMS", "33°30'00\"S", "070°15'00\"W")]
        [InlineData("DMd", "33°30.000'S", "070°15.000'W")]
        [InlineData("Dd", "33.50000°S", "70.25000°W")]
        public void CoordinatesSplitIntoLatAndLng(string format, string lat, string lng)
        {
            AppData.Ready();
            SquidPreferences p = SquidPreferences.Instance;
            p.GetPrefCatalog();
            string old = p.GetString(PreferenceItem.Key_Map_Coordinate_Format);
            p.SetPref(PreferenceItem.Key_Map_Coordinate_Format, format);
            try
            {
                foreach (double lon in new[] { -70.25, 289.75 })
                {
                    string s = UserPreferencesConvertedValues.GetUserPreferenceCoordinateFormat(-33.5, lon);
                    Assert.Equal(new[] { lat, lng }, s.Split('-').Select(t => t.Trim()));
                    Assert.Equal(lat + "\n" + lng, s.Replace(" - ", "\n"));
                }
            }
            finally
            {
                p.SetPref(PreferenceItem.Key_Map_Coordinate_Format, old);
            }
        }

        [Fact]
        public void CoastTileHasLandAndSeaWhereTheyAre()
        {
            AppData.Ready();
            string earth = SquidPreferences.Instance.GetString(PreferenceItem.Key_EarthColor), sea = SquidPreferences.Instance.GetString(PreferenceItem.Key_SeaColor);
            (WorldEngine.Instance ?? new WorldEngine()).SetVectorColors(earth, sea);
            string png = Path.Combine(WorldMapProvider.documents, "t5-vec.png");
            // z5 tile 15/11: 49N..41N, 11.25W..0.
            VectorTileProvider.Provide(new TileDescription { x = 15, y = 11, z = 5, type = TileType.VectorMap }, png);
            using SKBitmap bmp = SKBitmap.Decode(png);
            Near(earth, 1, bmp.GetPixel(165, 225));   // 42N 4W, Castile
            Near(sea, 0.85, bmp.GetPixel(119, 115));  // 45.5N 6W, Bay of Biscay
        }

        private static void Near(string hex, double alpha, SKColor c)
        {
            SKColor e = SKColor.Parse(hex);
            Assert.True(Math.Abs(e.Red - c.Red) <= 3 && Math.Abs(e.Green - c.Green) <= 3 && Math.Abs(e.Blue - c.Blue) <= 3 && Math.Abs(alpha * 255 - c.Alpha) <= 2, $"{c} is not {hex}/{alpha}");
        }
    }
}
