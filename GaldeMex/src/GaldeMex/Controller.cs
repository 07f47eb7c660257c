/*
 * Central static controller for the forecast app: it prepares the local tables and preferences,
 * logs the user in, and creates, saves, estimates and downloads area requests. Init loads
 * translations, runs migration and file cleanup, then restores the saved editor, GRIB and boat
 * settings. Most methods share CurrentQuery as the request being edited: GenerateQuery or the
 * auto-download methods set it, SaveQuery stores it, and DownloadQuery and FinalizeDownload turn
 * it into files. The in-memory tables (ISquidTable) are written back through DBManager after each
 * change. The GRIB file records are reconciled with the .grb2 files on disk. Login state is cached
 * in IsLoggedIn until ResetLoginCheck clears it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using GLWorldView;
using Newtonsoft.Json;
using SquidData;
using GaldeMex.Shared.Data;
using SquidShared;
using Xamarin.Forms;

namespace GaldeMex
{
    public static class Controller
    {
        /// <summary>
        /// Signature of the subscribers that DisplayAlert and the mail path of DownloadQuery
        /// notify, so the controller can raise an alert without holding a page.
        /// </summary>
        public delegate void DisplayAlertHandler(string title, string message, string cancel);

        public static event DisplayAlertHandler DisplayAlertEvent;

        /// <summary>
        /// Translation set loaded by GetTranslations; it is replaced whenever the language changes.
        /// </summary>
        public static Translate translate;
        /// <summary>
        /// Set by GetToken when the login call throws, and cleared only by CheckLogin with
        /// validateCred. While it is set, ShouldUpdateCatalog skips the update unless no model
        /// exists yet.
        /// </summary>
        public static bool isOffline = false;
        /// <summary>
        /// The request being edited or downloaded. It is shared by the query, auto-download and
        /// download methods, and FinalizeDownload reads its id and model.
        /// </summary>
        public static Query CurrentQuery = null;
        public static string ImportedFile = null;
        /// <summary>
        /// Reason for the last failed token request, written by GetToken.
        /// </summary>
        public static string LoginProblem = "";
        /// <summary>
        /// True when no paid subscription ends today or later in UTC. For example, a paid entry
        /// whose FIN falls yesterday no longer counts, so the app is treated as free.
        /// </summary>
        public static bool isFree
        {
            get
            {
                return ISquidTable<UserSub>.All.Where(t => !t.isFree && t.FIN.Date >= DateTime.UtcNow.Date).FirstOrDefault() == null;
            }
        }
        /// <summary>
        /// Pseudo-query that holds GRIB files on disk whose request is unknown. CleanUpGrib creates
        /// it and drops it again when it ends up empty.
        /// </summary>
        private static Query Imported;

        /// <summary>
        /// Makes ShouldTryToSell answer true at most once while the process runs.
        /// </summary>
        private static bool didTryToSell = false;

        /// <summary>
        /// Translations are first loaded from the system language. Once the database and
        /// preferences are loaded, a language preference other than "Auto" reloads them and
        /// rebuilds the preference catalog with the chosen language.
        /// </summary>
        public static void Init()
        {
            GetTranslations("Auto");
            InitializeDB();
            if (SquidPreferences.Instance.GetString(PreferenceItem.Key_Interface_Language) != "Auto")
            {
                GetTranslations(SquidPreferences.Instance.GetString(PreferenceItem.Key_Interface_Language));
                SquidPreferences.Instance.ResetPrefCatalog();
            }
            PathEdit = new PathEditorController();
            GribParams = DBManager.LoadItem<GribSettings>();
            BoatControl = DBManager.LoadItem<BoatController>();
        }
        public static PathEditorController PathEdit;
        public static GribSettings GribParams;
        public static BoatController BoatControl;

        /// <summary>
        /// Answers true only on the first call of the session, and only for a free user.
        /// </summary>
        public static bool ShouldTryToSell()
        {
            if (!didTryToSell && isFree)
            {
                didTryToSell = true;
                return true;
            }
            return false;
        }

        public static bool ShouldAutoDownload()
        {
            return SquidPreferences.Instance.GetString(PreferenceItem.Key_AutoDownload) == "true";
        }

        /// <summary>
        /// Reuses the stored auto-download request when it was used within the last 24 hours and
        /// holds exactly one GRIB file. When auto-download is centred on the GPS, the position must
        /// also fall inside its area. On success the file is loaded and the request becomes
        /// CurrentQuery. Otherwise the caller has to generate a new download.
        /// </summary>
        public static bool AutoDownloadExists(double lat, double lng)
        {
            var query = ISquidTable<Query>.All.Where(t => t.IsAutoDownload).FirstOrDefault();
            if (query != null)
            {
                if (query.LastUsed > DateTime.Now.AddDays(-1) && query.GribList.Count == 1)
                {
                    if (SquidPreferences.Instance.GetString(PreferenceItem.Key_AutoDownloadCenteredOnGPS) == "true")
                    {
                        if (!query.area.IsPointInArea(lat, lng))
                        {
                            return false;
                        }
                    }
                    LoadGrib(query.GribList.First());
                    CurrentQuery = query;
                    return true;
                }
            }
            return false;
        }

        public static void ActivateAutoDownload()
        {
            SquidPreferences.Instance.SetPref(PreferenceItem.Key_AutoDownload, "true");
            SquidPreferences.Instance.SavePrefs();
        }


        public static void DisplayAlert(string title, string message, string cancel)
        {
            DisplayAlertEvent?.Invoke(title, message, cancel);
        }
        /// <summary>
        /// CommonParam and SquidPreferences are loaded first because migration, old-file removal
        /// and GRIB cleanup all read them.
        /// </summary>
        public static void InitializeDB()
        {
            DBManager.LoadItem<CommonParam>();
            DBManager.LoadItem<SquidPreferences>();
            Migrate();
            DeleteOld();
            CleanUpGrib();
        }

        /// <summary>
        /// Runs only when the preference to empty old data is on. It deletes every file except .pol
        /// files that was created more than a month ago in the GRIB folder. Any I/O error ends the
        /// loop silently, so the files after the failing one are left for the next start.
        /// </summary>
        private static void DeleteOld()
        {
            SquidPreferences.Instance.GetPrefCatalog();
            if (SquidPreferences.Instance.GetString(PreferenceItem.Key_Empty_Old) == "true")
            {
                try
                {
                    foreach (string file in System.IO.Directory.GetFiles(Constants.GribPath))
                    {
                        FileInfo fi = new FileInfo(file);
                        if (!fi.Name.EndsWith(".pol"))
                            if (fi.CreationTime < DateTime.Now.AddMonths(-1))
                                fi.Delete();
                    }
                }
                catch
                {

                }
                // Old world-map cache entries are cleared in the same pass, with 3 as the cleanup
                // argument.
                WorldMapProvider.CleanOldCache(3);
            }
        }
        /// <summary>
        /// Brings stored data up to local database version 28. Version 1 skips the step migrations
        /// and is only stamped. Older versions run every step whose threshold they are below. For
        /// example, version 11 gets the distance unit, the sea and earth colours, a catalog update,
        /// a map cache clean and the removal of .kml and .err files, while version 26 only gets the
        /// cache clean.
        /// </summary>
        private static void Migrate()
        {
            bool clean = false;
            bool update = false;
            CommonParam.Instance.versionCode = Constants.kCurrentBuild;
            CommonParam.Instance.versionName = Constants.kCurrentVersionName;
            // An empty model catalog forces the update-version reset whatever the stored version
            // is.
            if (ISquidTable<Model>.All.Count == 0)
            {
                update = true;
            }
            if (CommonParam.Instance.localDBVersion != 28)
            {
                if (CommonParam.Instance.localDBVersion != 1)
                {
                    SquidPreferences.Instance.GetPrefCatalog();
                    if (CommonParam.Instance.localDBVersion < 13)
                    {
                        SquidPreferences.Instance.SetPref(PreferenceItem.Key_Variable_Distance, "nm");
                        SquidPreferences.Instance.SavePrefs();
                    }

                    if (CommonParam.Instance.localDBVersion < 15)
                    {
                        SquidPreferences.Instance.SetPref(PreferenceItem.Key_SeaColor, "#2d7ffa");
                        SquidPreferences.Instance.SetPref(PreferenceItem.Key_EarthColor, "#79d13b");
                        SquidPreferences.Instance.SavePrefs();
                    }

                    if (CommonParam.Instance.localDBVersion < 27)
                    {
                        clean = true;
                    }
                    if (CommonParam.Instance.localDBVersion < 26)
                    {
                        update = true;
                    }
                    if (CommonParam.Instance.localDBVersion < 12)
                    {
                        System.IO.Directory.GetFiles(Constants.GribPath, "*.kml").ToList().ForEach(t => System.IO.File.Delete(t));
                        System.IO.Directory.GetFiles(Constants.GribPath, "*.err").ToList().ForEach(t => System.IO.File.Delete(t));
                    }
                }
                // The version is stamped and saved before the table reset and cache clean run, so
                // a failure in those does not repeat the step migrations on the next start.
                CommonParam.Instance.localDBVersion = 28;
                DBManager.SaveItem(CommonParam.Instance);
            }
            if (update)
            {
                DBManager.ResetTable<UpdateVersion>();
                DBManager.SaveTable<UpdateVersion>();
            }
            if (clean)
            {
                WorldMapProvider.CleanCache();
            }
        }

        /// <summary>
        /// Resetting the UpdateVersion table makes the next catalog update fetch everything again.
        /// The map tile cache is cleared as well.
        /// </summary>
        public static void ResetCache()
        {
            DBManager.ResetTable<UpdateVersion>();
            DBManager.SaveTable<UpdateVersion>();
            WorldMapProvider.CleanCache();
        }

        /// <summary>
        /// Loaded GRIB data is unloaded before the stored preferences are reset. The language falls
        /// back to "Auto", the main page redraws with the new preferences, and then the routing and
        /// GRIB settings, the path editor and the boat trace are reset too.
        /// </summary>
        public static void ResetPreferences()
        {
            SquidMultipleFiles.Instance.UnloadAll();
            DBManager.ResetItem<PrefStorage>();
            DBManager.ResetItem<SquidPreferences>();
            ReloadPreferences("Auto");
            MainPage.Instance.UpdatePreferences();
            DBManager.ResetItem<RoutingSettings>();
            DBManager.ResetItem<GribSettings>();
            PathEdit = new PathEditorController();
            BoatControl.ResetTrace();
        }

        /// <summary>
        /// Deletes every downloaded .grb2 file and empties the route, request and area-download
        /// tables. CleanUpGrib then finds no file on disk, so it drops every GRIB record, and the
        /// GribFile table is saved afterwards. Last, the .kml files are deleted.
        /// </summary>
        public static void ResetAllUserFiles()
        {
            SquidMultipleFiles.Instance.UnloadAll();
            string[] files = Directory.GetFiles(Constants.GribPath, "*.grb2");
            foreach (string file in files)
            {
                System.IO.File.Delete(file);
            }
            ISquidTable<Route>.All.Clear();
            DBManager.SaveTable<Route>();

            ISquidTable<Query>.All.Clear();
            DBManager.SaveTable<Query>();

            ISquidTable<AreaDownloadFile>.All.Clear();
            DBManager.SaveTable<AreaDownloadFile>();

            CleanUpGrib();
            DBManager.SaveTable<GribFile>();

            files = Directory.GetFiles(Constants.GribPath, "*.kml");
            foreach (string file in files)
            {
                System.IO.File.Delete(file);
            }
        }
        /// <summary>
        /// Asks for a store review once. It asks only after more than 4 GRIB files in total are
        /// linked to saved requests. The flag is saved even when the review call throws, so the
        /// prompt is never retried.
        /// </summary>
        public static void CheckIfReview()
        {
            if (CommonParam.Instance.requestReviewPoppedUp == false)
            {
                int nbGrib = ISquidTable<Query>.All.Select(t => t.GribList.Count).Sum();
                if (nbGrib > 4)
                {
                    try
                    {
                        XReview.AskReview();
                    }
                    catch
                    {

                    }
                    CommonParam.Instance.requestReviewPoppedUp = true;
                    DBManager.SaveItem(CommonParam.Instance);
                }
            }
        }
        /// <summary>
        /// With force, the mode is set to the given value without being saved; this restores a
        /// state that was already saved. Without force, the current mode is toggled and the new
        /// state is saved. The floating boat panel and the toolbar are updated before GPSMode
        /// changes, and nothing happens when the value is unchanged.
        /// </summary>
        public static void SwitchGPS(bool force = false, bool mode = false)
        {
            bool newVal = force ? mode : !GPSMode;
            if (newVal != GPSMode)
            {
                if (force == false)
                {
                    SquidPreferences.Instance.SetPref(PreferenceItem.Key_RoseActive, newVal ? "true" : "false");
                    SquidPreferences.Instance.SavePrefs();
                }

                if (FloatingBoatInfo.Instance != null)
                    FloatingBoatInfo.Instance.IsVisible = newVal;
                
                MainToolbar.Instance.SetStatus(GPSMode: newVal);
                GPSMode = newVal;
            }
        }

        private static void ShowLocation(bool newMode)
        {
        }

        /// <summary>
        /// Follows the same force and toggle rules as SwitchGPS for the tracked flag. Turning
        /// tracking on shows the boat, then centres the map on it at zoom 100 once a GPS fix
        /// arrives, but only if both coordinates are known. Track is called even when the mode did
        /// not change, so a forced call always reapplies the tracking state.
        /// </summary>
        public static void TrackBoat(bool force = false, bool mode = false)
        {
            bool newVal = force ? mode : !TrackMode;
            if (newVal != TrackMode)
            {
                if (force == false)
                {
                    SquidPreferences.Instance.SetPref(PreferenceItem.Key_Tracked, newVal ? "true" : "false");
                    SquidPreferences.Instance.SavePrefs();
                }
                MainToolbar.Instance.SetStatus(Tracked: newVal);
                TrackMode = newVal;
                if (newVal == true)
                {
                    MainPage.Instance.ShowBoat(true);
                    NMEAGPSController.WaitForLocation().ContinueWith(t =>
                    {
                        if (NMEAGPSController.Latitude.HasValue && NMEAGPSController.Longitude.HasValue)
                            MainPage.Instance.UpdateMap(NMEAGPSController.Latitude.Value, NMEAGPSController.Longitude.Value, 100);
                    });
                }
                else
                {
                    MainPage.Instance.ShowBoat(false);
                }
            }
            NMEAGPSController.Track(newVal);
        }

        /// <summary>
        /// Reconciles the GribFile records with the .grb2 files in the GRIB folder. A record whose
        /// file is missing is dropped. A record whose request no longer exists moves to the
        /// Imported pseudo-query and is renamed after its file. A file with no record gets a new
        /// record under Imported. This method does not save the tables; callers such as
        /// ResetAllUserFiles save them.
        /// </summary>
        public static void CleanUpGrib()
        {
            Imported = ISquidTable<Query>.All.Where(t => t.isImported == true).FirstOrDefault();
            if (Imported == null)
            {
                Imported = new Query() { isImported = true, id = 9999 };
                Imported.Name = Translate.ImportedGribs;
                ISquidTable<Query>.All.Add(Imported);
            }
            var containedGrib = Directory.GetFiles(Constants.GribPath, "*.grb2").Select(t => Path.GetFileName(t)).ToList();
            foreach (GribFile file in ISquidTable<GribFile>.All)
            {
                if (containedGrib.Contains(file.filename))
                {
                    // Each matched file name is removed from the list, so at the end the list
                    // holds only files with no record.
                    containedGrib.Remove(file.filename);
                    file.isDeleted = false;
                    if (ISquidTable<Query>.All.Where(t => t.id == file.queryID).FirstOrDefault() == null)
                    {
                        file.queryID = Imported.id;
                        file.name = Path.GetFileName(file.filename);
                    }
                }
                else
                {
                    file.isDeleted = true;
                }
            }
            ISquidTable<GribFile>.All.RemoveAll(t => t.isDeleted == true);
            foreach (string f in containedGrib)
            {
                GribFile toAdd = new GribFile() { filename = Path.GetFileName(f), name = Path.GetFileName(f), when = File.GetCreationTime(f), queryID = Imported.id };
                ISquidTable<GribFile>.All.Add(toAdd);
            }
            // Imported was created up front so orphans have a home. It is removed again when no
            // file ended up in it, which keeps an empty "imported" entry out of the request list.
            if (Imported.GribList.Count == 0)
            {
                ISquidTable<Query>.All.Remove(Imported);
                Imported = null;
            }
        }

        public static IEnumerable<Variable> FilterVariables(Model inModel)
        {
            return null;
        }

        /// <summary>
        /// The catalog is refreshed whenever the app is online. When offline, it is refreshed only
        /// if there is no model yet.
        /// </summary>
        public static bool ShouldUpdateCatalog()
        {
            return (isOffline == false) || (ISquidTable<Model>.All.Count == 0);
        }

        /// <summary>
        /// The catalog counts as ready when offline, or once UpdatePage has recorded an update
        /// time.
        /// </summary>
        private static bool IsCatalogReady()
        {
            if (isOffline == true)
            {
                return true;
            }
            else
            {
                if (UpdatePage.LastUpdate > DateTime.MinValue)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Polls once a second for up to 60 tries, about one minute. It returns after that whether
        /// or not the catalog became ready.
        /// </summary>
        public static async Task WaitForCatalogReady()
        {
            for (int i = 0; i < 60; i++)
            {
                if (IsCatalogReady())
                {
                    break;
                }
                await Task.Delay(1000);
            }
        }

        /// <summary>
        /// Offers auto-download once for marker version 28. The marker is saved even when
        /// auto-download is already on, so the question never comes back after this call.
        /// </summary>
        public static bool ShouldAskForAutoDownload()
        {
            if (CommonParam.Instance.proposedAutoDownloadVersion < 28)
            {
                CommonParam.Instance.proposedAutoDownloadVersion = 28;
                DBManager.SaveItem(CommonParam.Instance);
                if (SquidShared.SquidPreferences.Instance.GetString(PreferenceItem.Key_AutoDownload) != "true")
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The one-second delay starts together with the update and is awaited afterwards, so the
        /// call takes at least a second. Update errors are only logged, and the catalog is prepared
        /// from whatever data exists.
        /// </summary>
        public static async Task UpdateCatalog()
        {
            try
            {
                var minDelay = Task.Delay(1000);
                await SquidShared.Update.StartUpdate();
                await minDelay;
            }
            catch (Exception e)
            {
                Console.WriteLine("Error while updating : " + e.Message);
            }
            SquidShared.Catalog.PrepareCatalog();
        }

        /// <summary>
        /// The connection of the last token request. It stays referenced while its ready event is
        /// awaited.
        /// </summary>
        private static LogInConnection logIn;

        /// <summary>
        /// Cached login result: null means not checked yet. LoggedIn fills it, and ResetLoginCheck
        /// clears it to force a new check.
        /// </summary>
        private static bool? IsLoggedIn = null;

        public static void ResetLoginCheck()
        {
            IsLoggedIn = null;
        }

        /// <summary>
        /// Stores the given credentials and drops the old token. With validateCred, offline mode is
        /// cleared and a token must be obtained, or the call fails. The result also requires still
        /// being online, so an offline fallback success from GetToken counts as failure here.
        /// </summary>
        public static async Task<bool> CheckLogin(string email, string pass, bool validateCred)
        {
            CommonParam.Instance.EMAIL = email;
            CommonParam.Instance.PASSWORD = pass;
            CommonParam.Instance.TOKEN = null;
            if (validateCred)
            {
                isOffline = false;
                if (!await GetToken(false))
                {
                    return false;
                }
            }
            ResetLoginCheck();
            return (await LoggedIn() && !isOffline);
        }

        /// <summary>
        /// When no e-mail is stored, it tries the stored app-store credentials and forgets them if
        /// they are refused. If there is still no e-mail, it uses the built-in free account. It
        /// then logs in with the password when there is no token, or refreshes the existing token.
        /// A refused password clears the credentials and starts the check again, which leads to the
        /// next fallback; a refused free account, the last one, ends the check as not logged in.
        /// </summary>
        public static async Task<bool> LoggedIn()
        {
            if (IsLoggedIn == null)
            {
                if (string.IsNullOrWhiteSpace(CommonParam.Instance.EMAIL))
                {
                    var getoken = !string.IsNullOrWhiteSpace(CommonParam.Instance.APPSTOREEMAIL) && !string.IsNullOrWhiteSpace(CommonParam.Instance.APPSTOREPASSWORD);

                    if (getoken)
                    {
                        CommonParam.Instance.EMAIL = CommonParam.Instance.APPSTOREEMAIL;
                        CommonParam.Instance.PASSWORD = CommonParam.Instance.APPSTOREPASSWORD;
                        CommonParam.Instance.TOKEN = null;

                        if (!await GetToken(false))
                        {
                            CommonParam.Instance.APPSTOREEMAIL = null;
                            CommonParam.Instance.APPSTOREPASSWORD = null;
                            CommonParam.Instance.EMAIL = null;
                            CommonParam.Instance.PASSWORD = null;
                        }
                        else
                        {
                            IsLoggedIn = true;
                            return true;
                        }
                    }

                    if (string.IsNullOrWhiteSpace(CommonParam.Instance.EMAIL))
                    {
                        CommonParam.Instance.EMAIL = "freeapp@mail.example";
                        CommonParam.Instance.PASSWORD = "FREE_ACCOUNT_PASSWORD";
                        CommonParam.Instance.TOKEN = null;
                    }
                }

                if (CommonParam.Instance.TOKEN == null && !string.IsNullOrWhiteSpace(CommonParam.Instance.EMAIL) && !string.IsNullOrWhiteSpace(CommonParam.Instance.PASSWORD))
                {
                    if (!await GetToken(false))
                    {
                        bool wasFree = CommonParam.Instance.EMAIL == "freeapp@mail.example";
                        CommonParam.Instance.EMAIL = null;
                        CommonParam.Instance.PASSWORD = null;
                        CommonParam.Instance.TOKEN = null;

                        if (wasFree)
                        {
                            IsLoggedIn = false;
                            return false;
                        }
                        return await LoggedIn();
                    }
                    else
                    {
                        IsLoggedIn = true;
                        return true;
                    }
                }
                else if (await GetToken(true))
                {
                    IsLoggedIn = true;
                    return true;
                }
                else
                {
                    IsLoggedIn = false;
                }
            }
            return IsLoggedIn.Value;
        }

        /// <summary>
        /// Reads the cached result only, with no network call. It is false while the check has not
        /// run.
        /// </summary>
        public static bool DirectLoggedIn()
        {
            return IsLoggedIn != null && IsLoggedIn.Value == true;
        }

        /// <summary>
        /// Checks the inputs first: the e-mail is always needed, the password for a new login, and
        /// the token for a refresh. The connection reports through its ready event, which is
        /// awaited through EA while CheckUserInfo runs on a worker task. On acceptance the token
        /// replaces the password, the subscriptions are refreshed and the parameters are saved.
        /// </summary>
        public static async Task<bool> GetToken(bool refresh)
        {
            if (string.IsNullOrWhiteSpace(CommonParam.Instance.EMAIL))
            {
                LoginProblem = "Blank Email";
                return false;
            }
            if (!refresh && string.IsNullOrWhiteSpace(CommonParam.Instance.PASSWORD))
            {
                LoginProblem = "Blank Password";
                return false;
            }
            if (refresh && string.IsNullOrWhiteSpace(CommonParam.Instance.TOKEN))
            {
                LoginProblem = "Blank Token";
                return false;
            }
            try
            {
                if (refresh)
                {
                    logIn = new LogInConnection(CommonParam.Instance.TOKEN);
                }
                else
                {
                    logIn = new LogInConnection(CommonParam.Instance.EMAIL, CommonParam.Instance.PASSWORD);
                }
                // The event arguments are the token, whether the user was accepted, and the end
                // date of each subscription ID.
                var EA = new EventAwaiter<string, bool, Dictionary<int, DateTime>>(5000);
                LogInConnection.LogInInfoReadyDelegate handler = (token, isUserOk, subInfo) =>
                {
                    EA.Handler(token, isUserOk, subInfo);
                };
                logIn.ready += handler;
                var t = Task.Factory.StartNew(() =>
                {
                    try
                    {
                        logIn.CheckUserInfo();
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Impossible to connect for login " + e.Message);
                    }
                });

                var result = await EA.AwaitableResult();
                if (result.Item2 == true)
                {
                    CommonParam.Instance.TOKEN = result.Item1;
                    CommonParam.Instance.PASSWORD = null;
                    UpdateSubscriptions(result.Item3);
                    DBManager.SaveItem(CommonParam.Instance);
                }
                if (result.Item2 == false)
                {
                    LoginProblem = "Backend reject";
                }
                return result.Item2;
            }
            catch (Exception e)
            {
                isOffline = true;
                LoginProblem = e.Message;
                if (CommonParam.Instance.EMAIL != null && (CommonParam.Instance.PASSWORD != null || CommonParam.Instance.TOKEN != null))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Records each downloaded file that has no GribFile record yet under CurrentQuery, named
        /// after the model and the current time. CurrentQuery must be set. Every path is then
        /// handed to the loader, including files that already had a record.
        /// </summary>
        public static void FinalizeDownload(List<string> allGribs)
        {
            foreach (string gribPath in allGribs)
            {
                if (ISquidTable<GribFile>.All.Where(t => t.filename == Path.GetFileName(gribPath)).FirstOrDefault() == null)
                {
                    GribFile newGrib = new GribFile() { when = DateTime.Now, queryID = CurrentQuery.id, filename = Path.GetFileName(gribPath), name = CurrentQuery.model.CleanName + " " + DateTime.Now.ToString() };
                    ISquidTable<GribFile>.All.Add(newGrib);
                    Console.WriteLine("Added GRIB file " + Path.GetFileName(gribPath) + " for query " + CurrentQuery.Name);
                }
            }
            DBManager.SaveTable<GribFile>();
            SquidMultipleFiles.Instance.AddGrib(allGribs);
        }

        /// <summary>
        /// Rebuilds the subscription table from the login answer. Each subscription gets its end
        /// date, and IDs below 2 are marked free. For the built-in free account, every paid entry
        /// is removed, so isFree stays true.
        /// </summary>
        private static void UpdateSubscriptions(Dictionary<int, DateTime> subInfo)
        {
            User user = ISquidTable<User>.All.FirstOrDefault();
            if (user == null)
            {
                user = new User() { id = 1 };
                ISquidTable<User>.All.Add(user);
            }
            ISquidTable<UserSub>.All.Clear();
            foreach (int subID in subInfo.Keys)
            {
                var usersub = user.Subscriptions.Where(t => t.ID_SUB_FK == subID).FirstOrDefault();
                if (usersub == null)
                {
                    usersub = new UserSub() { id = ISquidTable<UserSub>.CreateID(), ID_SUB_FK = subID, ID_USER_FK = 1 };
                    ISquidTable<UserSub>.All.Add(usersub);
                    if (usersub.ID_SUB_FK < 2)
                    {
                        usersub.isFree = true;
                    }
                    else
                    {
                        usersub.isFree = false;
                    }
                }
                usersub.FIN = subInfo[subID];
            }
            if (CommonParam.Instance.EMAIL == "freeapp@mail.example")
            {
                ISquidTable<UserSub>.All.RemoveAll(t => t.isFree == false);
            }
            DBManager.SaveTable<UserSub>();
            DBManager.SaveTable<User>();
        }
        /// <summary>
        /// Turns off GPS centring, deletes any earlier auto-download requests together with their
        /// files, and stores a JSON copy of CurrentQuery as the new auto-download request with no
        /// files. Because it is a copy, later edits to CurrentQuery do not change it. ToList is
        /// needed because DeleteQuery removes items from the table being enumerated.
        /// </summary>
        public static void SaveAutoDownloadParams()
        {
            if (SquidPreferences.Instance.GetString(PreferenceItem.Key_AutoDownloadCenteredOnGPS) == "true")
            {
                SquidPreferences.Instance.SetPref(PreferenceItem.Key_AutoDownloadCenteredOnGPS, "false");
                SquidPreferences.Instance.SavePrefs();
            }
            foreach (var query in ISquidTable<Query>.All.Where(t => t.IsAutoDownload).ToList())
            {
                DeleteQuery(query);
            }
            Query newQuery = CopyQuery(CurrentQuery);
            newQuery.id = ISquidTable<Query>.CreateID();
            newQuery.IsAutoDownload = true;
            newQuery.Name = "AutoDownload";
            newQuery.GribList.Clear();
            ISquidTable<Query>.All.Add(newQuery);
            DBManager.SaveTable<Query>();
            DBManager.SaveTable<GribFile>();
        }

        /// <summary>
        /// Reuses or creates the single auto-download request and sets its area. It then picks the
        /// model from a size budget. It starts from the cost of one step over a side-by-side area
        /// at precision 1. Each round multiplies that cost by 1.44 and divides the precision by 1.2
        /// until one more round would exceed the budget.
        /// </summary>
        public static void GenerateAutoDownloadQuery(double latNW, double longNW, double latSE, double longSE)
        {
            CurrentQuery = ISquidTable<Query>.All.Where(t => t.IsAutoDownload).FirstOrDefault();
            if (CurrentQuery == null)
            {
                CurrentQuery = new Query()
                {
                    IsAutoDownload = true,
                    id = ISquidTable<Query>.CreateID()
                };
                ISquidTable<Query>.All.Add(CurrentQuery);
            }
            CurrentQuery.LatitudeNW = latNW;
            CurrentQuery.LongitudeNW = longNW;
            CurrentQuery.LatitudeSE = latSE;
            CurrentQuery.LongitudeSE = longSE;
            CurrentQuery.Name = "AutoDownload";
            int side = int.Parse(SquidPreferences.Instance.GetString(PreferenceItem.Key_AutoDownloadArea));

            // Example: side 10 gives 10*10*17*2.8*1.2307, about 5858. With a maximum-size
            // preference of 20 the limit is 20480, and the loop stops once the cost reaches
            // 20480/1.44, about 14222. Three rounds run (8436, 12148, 17493), which leaves
            // precision 1/1.2^3, about 0.579.
            double takenSizeForOneStep = side * side * 17 * 2.8 * 1.2307; // with overhead for all computing
            double precision = 1.0;

            double limit = int.Parse(SquidPreferences.Instance.GetString(PreferenceItem.Key_AutoDownloadMaxSize)) * 1024;
            double decreaseForPrecisionFactor = 1.2;
            double decreaseTimeFactor = decreaseForPrecisionFactor * decreaseForPrecisionFactor;
            while (takenSizeForOneStep < (limit / decreaseTimeFactor))
            {
                takenSizeForOneStep *= decreaseTimeFactor;
                precision /= decreaseForPrecisionFactor;
            }

            var availableModels = GetAvailableModels(CurrentQuery, true);
            // Among the models that cover the whole area, it keeps those with a temperature
            // variable, a two-component wind and forecasts reaching 48 hours, whose precision is
            // at least the budgeted value. The smallest such precision, the finest grid the budget
            // allows, wins.
            CurrentQuery.model = availableModels
                .Where(m => m.Variables.Where(t => t.Family == VariableFamily.Temp).Count() > 0)
                .Where(m => m.Variables.Where(t => t.Family == VariableFamily.Wind && t.HasTwoParam).Count() > 0)
                .Where(t => t.PRECISION >= precision)
                .Where(t => (t.StepList.Last() >= 48))
                .OrderBy(t => t.PRECISION).FirstOrDefault();

            var wind = CurrentQuery.model.Variables.Where(t => t.Family == VariableFamily.Wind).First();
            var temp = CurrentQuery.model.Variables.Where(t => t.Family == VariableFamily.Temp).First();
            CurrentQuery.Variables = new List<Variable>();
            CurrentQuery.Variables.Add(wind);
            CurrentQuery.Variables.Add(temp);

            // Steps up to 48 hours are thinned so that each kept step is at least 3 hours after
            // the previous kept one. For example, 0,1,2,3,4,6,9,12 becomes "0, 3, 6, 9, 12",
            // because removals shift the list and each value is compared with the last kept one.
            var allSteps = CurrentQuery.model.StepList.Where(t => t <= 48).ToList();
            for (int i = 1; i < allSteps.Count; i++)
            {
                while (i < allSteps.Count && allSteps[i] < allSteps[i - 1] + 3)
                {
                    allSteps.RemoveAt(i);
                }
            }
            CurrentQuery.Steps = String.Join(", ", allSteps);

            // Keep only one autodownload query
            var allDbQuery = ISquidTable<Query>.All.Where(t => t.IsAutoDownload && t.id != CurrentQuery.id).ToList();
            foreach (var q in allDbQuery)
            {
                DeleteQuery(q);
            }
            // Files from earlier runs are deleted so the coming download replaces them.
            CurrentQuery.LastUsed = DateTime.Now;
            foreach (var file in CurrentQuery.GribList)
            {
                DeleteGrib(file);
            }
            DBManager.SaveTable<Query>();
        }

        /// <summary>
        /// When an auto-download request exists, its stored area and settings are reused and the
        /// given corners are ignored. Only its files are deleted before the new download. Otherwise
        /// a new request is generated from the corners.
        /// </summary>
        public static void GetAutoDownloadQuery(double latNW, double longNW, double latSE, double longSE)
        {
            CurrentQuery = ISquidTable<Query>.All.Where(t => t.IsAutoDownload).FirstOrDefault();
            if (CurrentQuery == null)
            {
                GenerateAutoDownloadQuery(latNW, longNW, latSE, longSE);
            }
            else
            {
                CurrentQuery.LastUsed = DateTime.Now;
                foreach (var file in CurrentQuery.GribList)
                {
                    DeleteGrib(file);
                }
                DBManager.SaveTable<Query>();
            }
        }
        /// <summary>
        /// A new request is started when there is none or when the current one is the auto-download
        /// request. Otherwise the model, variables and steps of the current request are kept. The
        /// id -1 marks the request as unsaved, and clearing the name lets SaveQuery store it as a
        /// new entry instead of overwriting the one it came from.
        /// </summary>
        public static void GenerateQuery(double latNW, double longNW, double latSE, double longSE)
        {
            if (CurrentQuery == null || CurrentQuery.IsAutoDownload == true)
            {
                CurrentQuery = new Query();
                CurrentQuery.Variables = new List<Variable>();
            }
            if (CurrentQuery.id != -1)
            {
                CurrentQuery.id = -1;
                CurrentQuery.Name = null;
            }

            CurrentQuery.LatitudeNW = latNW;
            CurrentQuery.LongitudeNW = longNW;
            CurrentQuery.LatitudeSE = latSE;
            CurrentQuery.LongitudeSE = longSE;
        }

        /// <summary>
        /// The file is first removed from the loaded set. The record is flagged deleted only when
        /// the disk delete succeeds, and it stays in the table until a caller removes flagged
        /// records, as DeleteQuery does. Any failure is swallowed.
        /// </summary>
        public static void DeleteGrib(GribFile file)
        {
            try
            {
                string toDelete = Constants.GribPath + "/" + file.filename;
                SquidMultipleFiles.Instance.Remove(toDelete);
                try
                {
                    File.Delete(toDelete);
                    file.isDeleted = true;
                }
                catch
                {

                }
                DBManager.SaveTable<GribFile>();
            }
            catch
            {
            }
            return;
        }

        /// <summary>
        /// Returns the name of the request that owns a file. A file with no record, or one whose
        /// request no longer exists, is reported under the imported label.
        /// </summary>
        public static string GetCorrespondingQuery(string fileName)
        {
            GribFile currentFile = ISquidTable<GribFile>.All.Where(t => t.filename == fileName).FirstOrDefault();
            if (currentFile == null)
            {
                return Translate.ImportedGribs;
            }
            Query q = ISquidTable<Query>.All.Where(t => t.id == currentFile.queryID).FirstOrDefault();
            if (q == null)
            {
                return Translate.ImportedGribs;
            }
            return q.Name;
        }

        /// <summary>
        /// Deletes every file of the request, then the request itself, and drops the flagged file
        /// records. Clearing Imported when it is the request being deleted makes CleanUpGrib create
        /// a new one next time.
        /// </summary>
        public static void DeleteQuery(Query inQuery)
        {
            foreach (var file in inQuery.GribList)
            {
                DeleteGrib(file);
            }
            if (inQuery == Imported)
            {
                Imported = null;
            }
            ISquidTable<Query>.All.Remove(inQuery);
            ISquidTable<GribFile>.All.RemoveAll(t=>t.isDeleted == true);
            DBManager.SaveTable<GribFile>();
            DBManager.SaveTable<Query>();
        }

        /// <summary>
        /// Deep copy made by a JSON round trip with the shared settings, so the copy shares no
        /// lists with the original.
        /// </summary>
        public static Query CopyQuery(Query inQuery)
        {

            return JsonConvert.DeserializeObject<Query>(JsonConvert.SerializeObject(inQuery,
                  Constants.jsonSettings), Constants.jsonSettings);
        }

        /// <summary>
        /// Returns the active models usable on mobile that have at least one area intersecting the
        /// request, ordered by display index. With coversAll, the intersection's width and height
        /// must each be within 10% of the request's. For example, a 20-degree-wide request clipped
        /// to 17 degrees gives a ratio of 0.85 and is rejected.
        /// </summary>
        public static List<Model> GetAvailableModels(Query inQuery, bool coversAll = false)
        {

            List<Model> toRet = new List<Model>();
            Area queryArea = inQuery.area;
            foreach (Model t in ISquidTable<Model>.All)
            {
                if (t.Active != null && t.Active.isOkForSquidMobile)
                {
                    foreach (Area area in t.ModelAreas)
                    {
                        Area result = queryArea.getIntersectionArea(area);
                        if (result != null)
                        {
                            if (coversAll == true)
                            {
                                double queryLongRange = queryArea.seLon - queryArea.nwLon;
                                double queryLatRange = queryArea.nwLat - queryArea.seLat;
                                double resultLongRange = result.seLon - result.nwLon;
                                double resultLatRange = result.nwLat - result.seLat;
                                bool okRange = Math.Abs(Math.Abs(resultLongRange / queryLongRange) - 1.0) < 0.1 &&
                                    Math.Abs(Math.Abs(resultLatRange / queryLatRange) - 1.0) < 0.1;
                                if (okRange == true)
                                {
                                    toRet.Add(t);
                                    break;
                                }
                            }
                            else
                            {
                                toRet.Add(t);
                                break;
                            }
                        }
                    }
                }
            }
            return toRet.OrderBy(t => t.Active.DisplayIndex).ToList();
        }

        /// <summary>
        /// A request needs a model, at least one variable and some steps, or it is not saved.
        /// Unsaved requests get a new ID. Earlier "latest" entries are removed, and an unnamed
        /// request becomes the new latest, so saving unnamed requests repeatedly keeps only one of
        /// them.
        /// </summary>
        public static bool SaveQuery()
        {
            if (CurrentQuery.model == null || CurrentQuery.Variables == null || CurrentQuery.Variables.Count == 0
                || CurrentQuery.Steps == null || CurrentQuery.Steps == "")
            {
                return false;
            }

            if (CurrentQuery.id == -1)
            {
                CurrentQuery.id = ISquidTable<Query>.CreateID();
            }
            for (int i = 0; i < ISquidTable<Query>.All.Count; i++)
            {
                if (ISquidTable<Query>.All[i].IsLatest == true)
                {
                    ISquidTable<Query>.All.RemoveAt(i);
                    i--;
                }
            }

            if ((CurrentQuery.Name == null || CurrentQuery.Name == ""))
            {
                CurrentQuery.Name = Translate.LatestQuery;
                CurrentQuery.IsLatest = true;
            }

            // A latest request that was given its own name becomes a normal saved request.
            if (CurrentQuery.IsLatest == true && CurrentQuery.Name != Translate.LatestQuery)
            {
                CurrentQuery.IsLatest = false;
            }

            CurrentQuery.LastUsed = DateTime.Now;
            // An entry with the same ID is replaced. The stored object is then detached from
            // editing by making CurrentQuery a copy of it.
            Query toRemove = ISquidTable<Query>.All.Where(t => t.id == CurrentQuery.id).FirstOrDefault();
            if (toRemove != null)
            {
                ISquidTable<Query>.All.Remove(toRemove);
            }
            ISquidTable<Query>.All.Add(CurrentQuery);
            CurrentQuery = CopyQuery(CurrentQuery);
            DBManager.SaveTable<Query>();
            return true;
        }
        private static double SigDigit(double inData, int sig)
        {
            // I'm removing any rounding errors first,
            //  by testing up to 4 digits after decimal.
            double checkNum = inData * 10000;

            int decade = ((int)Math.Floor(Math.Log10(checkNum)));

            // i'm dividing by one after the decimal.  if I don't  then decade will
            // always be one to small, giving me extra digits.

            double dividend = Math.Pow(10, Math.Max(0, decade + 1 - sig));

            return Math.Ceiling(checkNum / dividend) * dividend / 10000;
        }
        /// <summary>
        /// Estimates the download size in bytes as grid points times distinct step entries times a
        /// weighted variable count raised to 1.1 times 1.2307. Each axis is truncated to whole grid
        /// cells before the two are multiplied. Any failure, such as a missing model or steps,
        /// gives 0.
        /// </summary>
        private static double GetEstimate(Query query)
        {
            try
            {
                double taillePoint = 1.2307;
                double nbVariables = query.Variables.Select(t => t.HasTwoParam ? 1.55 : 1.0).Sum();
                double nbStep = query.Steps.Split(',').Distinct().Count();
                // Example: a 10-by-20-degree area at precision 0.5 gives 20*40 = 800 points. Steps
                // "0, 3, 6" give 3 entries. A two-component wind (1.55) plus temperature (1.0)
                // gives 2.55^1.1, about 2.80. The estimate is about 800*3*2.80*1.2307, roughly
                // 8270 bytes.
                double nbPoints = (int)(Math.Abs(query.LatitudeNW - query.LatitudeSE) / query.model.PRECISION) *
                    (int)(Math.Abs(query.LongitudeSE - query.LongitudeNW) / query.model.PRECISION);
                return nbPoints * nbStep * Math.Pow(nbVariables, 1.1) * taillePoint;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Zero is shown as "N/A". Each unit step needs a value strictly above 1024, so 1024 stays
        /// in bytes. The value is rounded up to 2 significant digits. For example, 8270 bytes
        /// becomes 8.08, which SigDigit raises to 8.1, shown as "8.1kB".
        /// </summary>
        public static string HumanReadable(double bytes)
        {
            string unit;
            if (bytes == 0)
                return "N/A";
            else if (bytes > 1024)
            {
                bytes /= 1024;
                if (bytes > 1024)
                {
                    bytes /= 1024;
                    unit = "MB";
                }
                else
                    unit = "kB";
            }
            else
                unit = "B";
            return SigDigit(bytes, 2).ToString() + unit;
        }

        public static string GetTextEstimate(Query query)
        {
            return HumanReadable(GetEstimate(query));
        }

        /// <summary>
        /// Stores the centre of the area as the latest request position. It then downloads directly
        /// on a worker task, or mails the request. The steps are split on commas and trimmed before
        /// the request is built.
        /// </summary>
        public static async Task DownloadQuery(Query query, bool useIridium)
        {
            CommonParam.Instance.latestQueryLat = (query.LatitudeNW + query.LatitudeSE) / 2;
            CommonParam.Instance.latestQueryLng = (query.LongitudeNW + query.LongitudeSE) / 2;
            DBManager.SaveItem(CommonParam.Instance);


            GribRequest req = new GribRequest(query.isMail, query.Variables, query.Steps.Split(',').Select(t => t.Trim()).ToList(),
                query.area, query.model.ModelAreas);
            if (!query.isMail)
            {
                await Task.Factory.StartNew(() =>
                {
                    new CommonDownload(req, Constants.GribPath, useIridium);
                });
            }
            else
            {
                // The mail path waits 250 ms and then runs on the caller's synchronization
                // context, so the mail composer and any alert are shown from that context.
                await Task.Delay(250)
               .ContinueWith(t =>
               {
                   string xmlIris = "<gribmail>";
                   foreach (var xml in req.getAllXmlRequest())
                   {
                       // For uncompressed requests, every "gz" in each XML request is replaced by
                       // "no" before the requests are wrapped in one gribmail element.
                       if (!query.isCompressed)
                       {
                           xmlIris += Regex.Replace(xml, "gz", "no");
                       }
                       else
                       {
                           xmlIris += xml;
                       }
                   }
                   xmlIris += "</gribmail>";
                   if (!PlatformHelper.SendMail("GribMail", "gribmail@mail.example", xmlIris))
                   {
                       DisplayAlertEvent("GribMail", "Problem with GribMail, please try again later.", "Cancel");
                   }
               }, TaskScheduler.FromCurrentSynchronizationContext());
            }
        }

        /// <summary>
        /// Answers true when a grid step is loaded and a loaded grid covers the point.
        /// </summary>
        public static bool IsMeteogramAvailable(double latitude, double longitude)
        {
            if (SquidMultipleFiles.Instance.AllAvailableGRIDSteps != null &&
                SquidMultipleFiles.Instance.AllAvailableGRIDSteps.Count > 0 &&
                SquidMultipleFiles.Instance.ListOfLoadedGribFiles.Values.Any(t => t.GribFile.Get2dPositionDataWithCoordinates(latitude, longitude) != null))
            {
                return true;
            }
            return false;
        }

        public static void LoadGrib(GribFile grib)
        {
            List<string> toLoad = new List<string>();
            toLoad.Add(Constants.GribPath + "/" + grib.filename);
            SquidMultipleFiles.Instance.AddGrib(toLoad);
        }

        /// <summary>
        /// Lists the distinct variable names separated by commas. It returns null for a null or
        /// empty list.
        /// </summary>
        public static string SetVariablesToString(List<Variable> variables)
        {
            if (variables != null && variables.Count > 0)
            {
                return String.Join(", ", variables.Distinct().Select(t => t.CleanName));
            }
            return null;
        }

        /// <summary>
        /// Resets the preference catalog and reloads translations for the language. The path editor
        /// is then rebuilt so it picks up the new texts.
        /// </summary>
        public static void ReloadPreferences(string language)
        {
            SquidPreferences.Instance.ResetPrefCatalog();
            GetTranslations(language);
            PathEdit = new PathEditorController();
        }

        /// <summary>
        /// "Auto" takes the part of the UI culture name before the first '-' and upper-cases it.
        /// For example, "fr-FR" loads translateFR.json. An empty key loads the English file. Any
        /// failure retries with "EN", and ActiveLanguageKey then ends as "EN".
        /// </summary>
        public static void GetTranslations(string language)
        {
            try
            {
                if (language == "Auto")
                {

                    string str;
                    try
                    {
                        str = System.Globalization.CultureInfo.CurrentUICulture.Name.Split(new char[] { '-' }).First().ToUpper();
                    }
                    catch
                    {
                        str = "EN";
                    }
                    language = str;
                }
                                                                            
                ActiveLanguageKey = language;
                translate = JsonConvert.DeserializeObject<Translate>(SquidDataReader.ReadFile(string.IsNullOrEmpty(language) ? $"translateEN.json" : $"translate{language}.json"), Constants.jsonSettings);
            }
            catch (Exception e)
            {
                GetTranslations("EN");
            }
        }

        public static string ActiveLanguageKey = "EN";

        /// <summary>
        /// Opacity is kept between 0.3 and 1, so a stored 0.1 is read as 0.3 and 1.5 as 1.
        /// </summary>
        public static double GetAlpha()
        {
            return Math.Min(1, Math.Max(0.3, GribParams.Alpha));
        }

        public static void SetAlpha(double alpha)
        {
            GribParams.Alpha = Math.Min(1, Math.Max(0.3, alpha));
            DBManager.SaveItem(GribParams);
        }

        /// <summary>
        /// Maps each representation to a display label. Direction and Current share one label, and
        /// any representation not listed falls back to its enum name.
        /// </summary>
        public static string GetVariableRepresentationName(VariableRepresentation inRep)
        {
            switch (inRep)
            {
                case VariableRepresentation.Barb:
                    return Translate.Barb;
                case VariableRepresentation.DirectGradient:
                    return Translate.Gradient;
                case VariableRepresentation.IsoLine:
                    return Translate.Isoline;
                case VariableRepresentation.Direction:
                case VariableRepresentation.Current:
                    return Translate.Direction;
                case VariableRepresentation.StreamLines:
                    return "Streamlines";
                case VariableRepresentation.DynamicStream:
                    return "Dynamic Streamlines";
            }
            return inRep.ToString();
        }
        /// <summary>
        /// Current GPS-display and tracking states, changed only by SwitchGPS and TrackBoat.
        /// </summary>
        public static bool GPSMode = false;
        public static bool TrackMode = false;
    }
}
