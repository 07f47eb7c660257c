/*
 * Builds and runs the main map screen: a WorldView map under a toolbar, with floating panels,
 * buttons and popups placed in the OverlayBase layout by constraints tied to the parent, the
 * toolbar, the deadZone inset view and the floatingInfo panel. After construction the page is
 * driven by events. Download events show, update and dismiss a modal progress popup tracked in
 * popupItems. SquidMultipleFiles refresh and file events rebuild the map overlays from the loaded
 * GRIB managers and routing files. Map taps and drags go to the route, compass or area editors.
 * The screen mode (Weather, FollowBoat, RouteEdit) is stored by SetMode and applied by
 * SetModeInternal, which swaps overlays and control visibility. An import requested through
 * TriggerLoadImportedFile is deferred until the next OnAppearing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using GLWorldView;
using NGraphics;
using SquidShared;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace GaldeMex
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Assigned at the start of the constructor, so it holds the most recently constructed
        /// page; SetMode and the tap handler reach the page through it.
        /// </summary>
        public static MainPage Instance;

        #region Variables
        /// <summary>
        /// The map view. Its Overlays list is rebuilt by SetModeInternal, UpdatePreferences and
        /// RefreshDisplay, and ConnectEvents wires its tap, drag and fresh-data events.
        /// </summary>
        public WorldView glView;

        SquidButton meteogramButton;
        SquidButton downloadButton, variableButton;

        /// <summary>
        /// Hidden at start; TimeStepsClicked fades them in while time-step playback is on, and they
        /// step the loaded files one time step forward or back.
        /// </summary>
        LargeSquidButton forwardButton, rewindButton;

        FloatingInfo floatingInfo;
        FloatingBoatInfo floatingBoatInfo;
        /// <summary>
        /// Starts hidden; when clicked it makes floatingInfo switch its view. It is centered just
        /// above the panel's top edge.
        /// </summary>
        public ImageButton floatingInfoButton;
        Image loadImage;

        /// <summary>
        /// Caps the floatingInfo panel's height as a fraction of the page height; for example, on
        /// an 800-point-tall page the panel is at most 600 tall.
        /// </summary>
        double ToolboxFactor = 0.75;

        /// <summary>
        /// Read by SetModeInternal, DragHandling and TapHandling to decide which controls show and
        /// where map input goes.
        /// </summary>
        public SquidMode currentMode;

        /// <summary>
        /// Quick routing flag, passed to FloatingRoutingTools and EditablePathOverlay; in
        /// TapHandling it makes the second tapped point start a route computation.
        /// </summary>
        public bool isQuick;
        FloatingRoutingTools routingTools;
        /// <summary>
        /// routingOver exists only while RouteEdit is applied. A non-null compassOver means the
        /// compass is active, which IsCompasActive reports and which lets taps and drags reach the
        /// path editor in Weather mode.
        /// </summary>
        EditablePathOverlay routingOver, compassOver;
        /// <summary>
        /// Non-null while ShowBoat(true) is in effect; SetupStaticOverlays adds it back each time
        /// the overlays are rebuilt.
        /// </summary>
        SquidBoatOverlay boatOver;
        /// <summary>
        /// The area editor. While it is non-null, drags go to BoxEditorOverlay, and PrepareDownload
        /// keeps the existing query instead of building one from the visible map area.
        /// </summary>
        public BoxEditorOverlay boxOver;
        MainToolbar toolbar;
        /// <summary>
        /// Invisible view sized in UpdateBorders to the left and bottom safe insets plus one; many
        /// constraints use its Width as a margin from the screen edge.
        /// </summary>
        ContentView deadZone;

        /// <summary>
        /// Set by TriggerLoadImportedFile and consumed once by OnAppearing.
        /// </summary>
        bool shouldImportFile = false;
        /// <summary>
        /// Guards LaunchAutoDownload against a second run while the first is suspended at an await.
        /// </summary>
        bool isLaunchingAuto;
        /// <summary>
        /// isCurrentlyAnimating is set by AnimateTimeStep and cleared at the end of RefreshDisplay,
        /// so at most one automatic step is in flight per refresh. RefreshDisplay sets
        /// isTimeStepAvailable, and ShowTimeStepSelector checks it.
        /// </summary>
        bool isCurrentlyAnimating, isTimeStepAvailable;

        /// <summary>
        /// Starts at MinValue, so the first LoadImportedFileInternal call with no imported file
        /// starts an auto-download; after that, it starts one at most once per hour.
        /// </summary>
        public DateTime LastDownload = DateTime.MinValue;

        #endregion Variables

        /// <summary>
        /// Only raises a flag. The import itself runs on the page's next OnAppearing, which lets a
        /// login modal pushed by CheckLogin close first.
        /// </summary>
        public void TriggerLoadImportedFile()
        {
            this.shouldImportFile = true;
        }

        /// <summary>
        /// Refreshes the safe-area borders on every appearance, then runs a pending import, then
        /// applies the safe-zone padding.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            UpdateBorders();
            // Only the first of the four side flags is enabled on SafeZone; UpdatePadding at the
            // end of this method applies the setting.
            this.SafeZone.SetSides(true, false, false, false);
            if (this.shouldImportFile == true)
            {
                // The flag is cleared before loading, so each trigger produces a single import
                // attempt.
                this.shouldImportFile = false;
                this.LoadImportedFileInternal();
            }
            this.SafeZone.UpdatePadding();
        }

        /// <summary>
        /// Reads the safe insets on all four sides. The toolbar is padded left and right only, and
        /// deadZone becomes one point larger than the left and bottom insets; for example, a
        /// 44-point left inset gives a width of 45, and no insets give a 1x1 view. It also runs on
        /// every SizeChanged event.
        /// </summary>
        private void UpdateBorders()
        {
            var padding = XSafeZoneHelper.GetSafeThickness(true, true, true, true);
            this.toolbar.Padding = new Thickness(padding.Left, 0, padding.Right, 0);
            this.deadZone.WidthRequest = padding.Left + 1;
            this.deadZone.HeightRequest = padding.Bottom + 1;
        }

        #region Constructor

        /// <summary>
        /// Child order matters because later constraints refer to views already added: the toolbar
        /// comes before glView, deadZone comes before the edge-anchored controls, and floatingInfo
        /// comes before the buttons placed relative to it. Events are connected, login is checked
        /// and the mode is applied only after every control exists, because SetModeInternal changes
        /// their visibility.
        /// </summary>
        public MainPage()
        {
            // Assigned before any child view is created or any handler is attached.
            Instance = this;

            InitializeComponent();
            deadZone = new ContentView();
            toolbar = new MainToolbar();
            // The toolbar is pinned to the top-left at full width; no height is given, so it uses
            // its own requested height.
            OverlayBase.Children.Add(toolbar, Constraint.RelativeToParent(parent => 0),
                Constraint.RelativeToParent(parent => 0),
                Constraint.RelativeToParent(parent => parent.Width));
            //Map
            glView = new WorldView();
            // Placed at the origin with no size constraints; its size comes from the WidthRequest
            // and HeightRequest set in UpdateBorders.
            OverlayBase.Children.Add(deadZone,
                Constraint.RelativeToParent(parent => 0),
                Constraint.RelativeToParent(parent => 0));
            // The map fills everything below the toolbar: y is the toolbar height and height is
            // the parent height minus it. For example, a page 800 tall with a 60-tall toolbar
            // gives y 60 and height 740.
            OverlayBase.Children.Add(glView,
                Constraint.RelativeToParent(parent => 0),
                Constraint.RelativeToView(toolbar, (parent, sibling) =>
                sibling.Height),
                Constraint.RelativeToParent(parent => parent.Width),
                Constraint.RelativeToView(toolbar, (parent, sibling) =>
                parent.Height - sibling.Height));
            //Load Image
            loadImage = new Image { Source = ImageSource.FromFile("loading.png"), HeightRequest = 64, WidthRequest = 64 };
            // Hidden until HeavyLoad(true). The 64-point image is centered in glView by offsetting
            // the center by 32 on each axis.
            loadImage.Opacity = 0.8;
            loadImage.IsVisible = false;
            OverlayBase.Children.Add(loadImage,
                Constraint.RelativeToView(glView, (parent, sibling) =>
                sibling.Width / 2 - 32),
                Constraint.RelativeToView(glView, (parent, sibling) =>
                sibling.Y + sibling.Height / 2 - 32),
                Constraint.RelativeToParent(parent => 64),
                Constraint.RelativeToParent(parent => 64));
            //Floating Info
            floatingInfo = new FloatingInfo();
            // The panel sits 5 points right of the left inset. Its width is its requested width at
            // min(W/2, 200), and its height is that request capped by ToolboxFactor. Its bottom
            // sits 15 points above the page bottom. Example: a 400x800 page gives a measuring
            // width of 200; a requested height of 300 gives height min(600, 300) = 300 and y = 800
            // - 300 - 15 = 485.
            OverlayBase.Children.Add(floatingInfo,
                Constraint.RelativeToView(deadZone, (parent, sibling) =>
                5 + sibling.Width),
                Constraint.RelativeToParent(parent =>
              parent.Height
              - Math.Min(parent.Height * ToolboxFactor, floatingInfo.GetSizeRequest(Math.Min(parent.Width / 2, 200), parent.Height).Request.Height) - 15),
                Constraint.RelativeToParent(parent =>
                floatingInfo.GetSizeRequest(Math.Min(parent.Width / 2, 200), parent.Height).Request.Width),
                Constraint.RelativeToParent(parent =>
                Math.Min(parent.Height * ToolboxFactor, floatingInfo.GetSizeRequest(Math.Min(parent.Width / 2, 200), parent.Height).Request.Height)));

            //Floating Info Boat View
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                // Tablet only, so floatingBoatInfo stays null on other idioms. Its width is
                // min(W/3, 300), and it is right-aligned inside the inset: for W = 1200 and a
                // deadZone width of 1, the width is 300 and x = 1200 - (5 + 1 + 300) = 894. It
                // starts visible only in GPS mode.
                floatingBoatInfo = new FloatingBoatInfo();
                OverlayBase.Children.Add(floatingBoatInfo,
                    Constraint.RelativeToView(deadZone, (parent, sibling) =>
                    parent.Width - (5 + sibling.Width + Math.Min(parent.Width / 3, 300))),
                    Constraint.RelativeToView(glView, (parent, sibling) => sibling.Y + 5),
                    Constraint.RelativeToParent(parent => Math.Min(parent.Width / 3, 300)));
                floatingBoatInfo.IsVisible = Controller.GPSMode;
            }

            //Floating Time
            var floatingTime = new FloatingTime();
            // The time bar is pinned to the top of the map at full page width.
            OverlayBase.Children.Add(floatingTime,
                Constraint.RelativeToView(glView, (parent, sibling) => 0),
                Constraint.RelativeToView(glView, (parent, sibling) => sibling.Y),
                Constraint.RelativeToParent(parent => parent.Width));

            //Meteogram Button
            meteogramButton = new SquidButton { Icon = "statistics.png" };
            // Left-aligned with floatingInfo, 55 points above the page bottom and 48 tall.
            OverlayBase.Children.Add(meteogramButton,
                Constraint.RelativeToView(floatingInfo, (parent, sibling) =>
                 sibling.X),
                Constraint.RelativeToParent(parent =>
                parent.Height - 55),
                null,
                Constraint.RelativeToParent(parent => 48));
            // PrepareMeteogram opens the meteogram only when the map center has loaded data.
            meteogramButton.Clicked += (sender, e) =>
                {
                    this.PrepareMeteogram();
                };

            //Show / Hide Floating Info
            this.floatingInfoButton = new ImageButton();
            // Centered horizontally on floatingInfo (center minus half of its 32-point width) and
            // raised 20 points above the panel's top edge. The close icon is rotated 45 degrees.
            OverlayBase.Children.Add(floatingInfoButton,
                Constraint.RelativeToView(floatingInfo, (parent, sibling) =>
                 sibling.X + sibling.Width / 2 - 16),
                Constraint.RelativeToView(floatingInfo, (parent, sibling) =>
                 sibling.Y - 20));
            floatingInfoButton.Source = ImageSource.FromFile("close.png");
            floatingInfoButton.WidthRequest = 32;
            floatingInfoButton.HeightRequest = 32;
            floatingInfoButton.Rotation = 45;
            floatingInfoButton.IsVisible = false;
            floatingInfoButton.Clicked += (sender, e) =>
                {
                    this.floatingInfo.SwitchView();
                };

            //Download Button
            downloadButton = new SquidButton { Icon = "download.png" };
            // Right-aligned: 55 points in from the right edge plus the deadZone width, on the same
            // bottom row as the meteogram button.
            OverlayBase.Children.Add(downloadButton,
                Constraint.RelativeToView(deadZone, (parent, sibling) =>
                 parent.Width - 55 - sibling.Width),
                Constraint.RelativeToParent(parent =>
                parent.Height - 55),
                null,
                Constraint.RelativeToParent(parent => 48));
            downloadButton.Clicked += (sender, e) =>
                {
                    this.PrepareDownload();
                };

            //Variable Button
            variableButton = new SquidButton { Icon = "variables.png" };
            variableButton.Clicked += VariableClicked;
            // Centered on the page at W/2 - 24 unless floatingInfo's right edge plus 50 would
            // reach that spot; in that case it moves to W - 110. Example: with W = 400 and the
            // panel at x 6 and width 200, 256 > 176, so x = 290. With W = 1000, 256 < 476, so it
            // stays at 476.
            OverlayBase.Children.Add(variableButton,
                Constraint.RelativeToView(floatingInfo, (parent, sibling) =>
                {
                    var firstOption = parent.Width / 2 - 24;
                    if ((sibling.X + sibling.Width) + 50 > firstOption)
                        return parent.Width - 110;
                    else
                        return firstOption;
                }),
                Constraint.RelativeToParent(parent =>
                parent.Height - 55),
                null,
                Constraint.RelativeToParent(parent => 48));

            //ForTesting only
            if (CommonParam.Instance.EMAIL == "tester@company.example")
            {
                // Added only when the common parameters' email matches one fixed account; its
                // click handler throws a plain Exception from the UI event.
                var fake = new SquidButton { Icon = "Send error" };
                OverlayBase.Children.Add(fake,
                    Constraint.RelativeToView(floatingInfo, (parent, sibling) =>
                     5),
                    Constraint.RelativeToParent(parent =>
                    200),
                    null,
                    Constraint.RelativeToParent(parent => 48));
                fake.Clicked += (s, e) =>
                    {
                        throw new Exception();
                    };
            }

            //Floating Buttons
            var toolbox = new FloatingToolbox { IsVisible = false };
            // Landscape (W > H) gives a 60-tall horizontal strip that spans the width between the
            // insets minus 5 points. Portrait gives a 60-wide column on the right, 65 in from the
            // edge plus the inset, that reaches 80 points above the bottom. In both cases the top
            // is 5 points below the toolbar.
            OverlayBase.Children.Add(toolbox,
                 Constraint.RelativeToView(deadZone, (parent, sibling) =>
                 parent.Width > parent.Height ? sibling.Width : parent.Width - sibling.Width - 65),
                Constraint.RelativeToView(toolbar, (parent, sibling) =>
                sibling.Height + 5),
                Constraint.RelativeToView(deadZone, (parent, sibling) =>
                 parent.Width > parent.Height ? parent.Width - 5 - 2 * sibling.Width : 60),
                Constraint.RelativeToView(toolbar, (parent, sibling) =>
                 parent.Width > parent.Height ? 60 : parent.Height - sibling.Height - 80));

            // Starts hidden; TimeStepsClicked reveals it during playback.
            forwardButton = new LargeSquidButton { IsVisible = false, Icon = "forward.png" };
            forwardButton.Clicked += (sender, e) =>
                {
                    this.NextStep();
                };
            // Right side, 65 in from the edge plus the inset. Its y is min(H/2 - 34,
            // floatingInfo.Y - 65), but never less than 65. Example: H = 800 and a panel at y 485
            // give min(366, 420) = 366.
            OverlayBase.Children.Add(forwardButton,
                Constraint.RelativeToView(deadZone, (parent, sibling) =>
                 parent.Width - 65 - sibling.Width),
                Constraint.RelativeToView(floatingInfo, (parent, sibling) =>
                 Math.Max(65, Math.Min(parent.Height / 2 - 34, sibling.Y - 65))));

            // Left counterpart of forwardButton, placed just right of the left inset at the same
            // height.
            rewindButton = new LargeSquidButton { IsVisible = false, Icon = "rewind.png" };
            rewindButton.Clicked += (sender, e) =>
                {
                    this.PreviousStep();
                };
            OverlayBase.Children.Add(rewindButton,
                Constraint.RelativeToView(deadZone, (parent, sibling) =>
                 sibling.Width),
                Constraint.RelativeToView(floatingInfo, (parent, sibling) =>
                 Math.Max(65, Math.Min(parent.Height / 2 - 34, sibling.Y - 65))));

            //Variable List
            var variables = new VariableDrawer { IsVisible = false };
            // Width is min(500, W), centered; height is min(500, 4H/5), anchored to the bottom.
            // Example: 400x800 gives x 0, width 400, height 500 and y 300.
            OverlayBase.Children.Add(variables,
                Constraint.RelativeToParent(parent => (parent.Width - Math.Min(500, parent.Width)) / 2),
                Constraint.RelativeToParent(parent => parent.Height - Math.Min(500, parent.Height * 4 / 5)),
                Constraint.RelativeToParent(parent => Math.Min(500, parent.Width)),
                Constraint.RelativeToParent(parent => Math.Min(500, parent.Height * 4 / 5)));
            // Handlers are attached before CheckLogin, so downloads or loads that start during
            // login reach them. CheckLogin is async void and returns at its first await. The time
            // display is then reset with null, the static overlays and preference-driven map
            // settings are applied, and SetModeInternal applies currentMode, which still holds its
            // default value here.
            ConnectEvents();
            CheckLogin();
            FloatingTime.Instance.UpdateCurrent(null);
            this.UpdatePreferences();
            SetModeInternal();
            this.UpdateAlpha();
        }

        /// <summary>
        /// Copies the controller's alpha value onto the map.
        /// </summary>
        public void UpdateAlpha()
        {
            this.glView.SetAlpha(Controller.GetAlpha());
        }

        /// <summary>
        /// Adds or removes the trace file and the boat overlay. The overlay reference and
        /// UpdatePreferences, which rebuilds the static overlays, change only when the state
        /// actually flips; removing the trace file happens on every hide call.
        /// </summary>
        public void ShowBoat(bool shouldShow)
        {
            if (shouldShow == false)
            {
                SquidMultipleFiles.Instance.Remove(Constants.TracePath);
                if (boatOver != null)
                {
                    this.boatOver = null;
                    this.UpdatePreferences();
                }
            }
            else
            {
                if (boatOver == null)
                {
                    this.boatOver = new SquidBoatOverlay();
                    SquidMultipleFiles.Instance.AddTraceFile(Constants.TracePath);
                    this.UpdatePreferences();
                }
            }
        }

        /// <summary>
        /// Picks the handler from the imported file's extension, ignoring case. .grb2 clears the
        /// loaded GRIB files and loads this one. .pol reloads the path editor's polars, and its
        /// success alert shows even when there is no path editor. .kml loads a route. Any other
        /// extension gets an alert. With no imported file, an auto-download starts if the last one
        /// is over an hour old.
        /// </summary>
        public void LoadImportedFileInternal()
        {
            if (Controller.ImportedFile != null)
            {
                string imported = Controller.ImportedFile;
                try
                {
                    // Cleared before any work, so a failing import is not retried on the next
                    // appearance.
                    Controller.ImportedFile = null;
                    List<string> toLoad = new List<string>();
                    toLoad.Add(imported);
                    if (imported.ToLower().EndsWith(".grb2"))
                    {
                        Controller.CleanUpGrib();
                        SquidMultipleFiles.Instance.AddGrib(toLoad);
                    }
                    else if (imported.ToLower().EndsWith(".pol"))
                    {
                        if (Controller.PathEdit != null)
                            Controller.PathEdit.LoadPolars();
                        this.DisplayAlert("Imported", "File successfully imported", "OK");
                    }
                    else if (imported.ToLower().EndsWith(".kml"))
                    {
                        // Both a parse failure and a route-loading failure end in this format
                        // alert. The inner catch means the outer handler, which deletes the file,
                        // does not run for KML errors.
                        try
                        {
                            SquidRoutingFile rte = new SquidRoutingFile(imported);
                            Controller.PathEdit.LoadRouteFile(rte);
                        }
                        catch (Exception)
                        {
                            this.DisplayAlert("KML", "Wrong KML route format - missing gc extensions.", "Cancel");
                        }
                    }
                    else
                    {
                        this.DisplayAlert("Impossible", "Could not import file. " + imported, "Cancel");
                    }
                }
                catch
                {
                    try
                    {
                        // A best-effort delete of the rejected file; any error from the deletion
                        // is ignored.
                        System.IO.File.Delete(imported);
                    }
                    catch { }
                    this.DisplayAlert("Error", "Incompatible file.", "Cancel");
                }
            }
            else if (LastDownload < DateTime.Now.AddHours(-1))
            {
                // The timestamp is updated before launching, so another call within the hour skips
                // the download even if this one fails. The task is not awaited.
                LastDownload = DateTime.Now;
                LaunchAutoDownload();
            }
        }

        /// <summary>
        /// Runs only when auto-download is enabled and no run is in progress. It builds a square
        /// area around a center point, downloads it if no auto-download already covers that center,
        /// then centers the map on the query. Exceptions are written to the console, and the guard
        /// flag is always cleared at the end.
        /// </summary>
        public async Task LaunchAutoDownload()
        {
            if (!this.isLaunchingAuto)
            {
                this.isLaunchingAuto = true;
                if (Controller.ShouldAutoDownload())
                {
                    try
                    {
                        // Polls every 200 ms with no time limit until the catalog is loaded and at
                        // least one Model exists; until then the method stays suspended and
                        // isLaunchingAuto stays true.
                        while (!Catalog.IsLoaded || ISquidTable<Model>.All.Count == 0)
                        {
                            await Task.Delay(200);
                        }
                        // The default center is the last queried position; GPS replaces it only
                        // when a location is available and the GPS-centered preference is "true".
                        double myLat = CommonParam.Instance.latestQueryLat, myLng = CommonParam.Instance.latestQueryLng;
                        if (await NMEAGPSController.IsLocationAvailable()
                            && SquidPreferences.Instance.GetString(PreferenceItem.Key_AutoDownloadCenteredOnGPS) == "true")
                        {
                            try
                            {
                                // A failure while waiting for or reading the GPS fix is swallowed,
                                // and the earlier center is kept.
                                await NMEAGPSController.WaitForLocation();
                                myLat = NMEAGPSController.Latitude.Value;
                                myLng = NMEAGPSController.Longitude.Value;
                            }
                            catch { }
                        }
                        if (!Controller.AutoDownloadExists(myLat, myLng))
                        {
                            // The area preference is parsed as a whole number and halved to give
                            // the half-span. A non-numeric value throws here, and the outer catch
                            // logs it. Example: "20" and a center of 45, -5 give north 55, west
                            // -15, south 35, east 5.
                            double areaSize = int.Parse(SquidPreferences.Instance.GetString(PreferenceItem.Key_AutoDownloadArea)) / 2.0;
                            if (SquidPreferences.Instance.GetString(PreferenceItem.Key_AutoDownloadCenteredOnGPS) == "true")
                            {
                                // Latitudes are clamped to ±90; longitudes are passed unclamped.
                                Controller.GenerateAutoDownloadQuery(Math.Min(90, myLat + areaSize),
                                    myLng - areaSize,
                                    Math.Max(-90, myLat - areaSize),
                                    myLng + areaSize);
                            }
                            else
                            {
                                Controller.GetAutoDownloadQuery(Math.Min(90, myLat + areaSize),
                                   myLng - areaSize,
                                   Math.Max(-90, myLat - areaSize),
                                   myLng + areaSize);
                            }
                            // Starts the download of Controller.CurrentQuery. The same query
                            // supplies the map position below.
                            Controller.DownloadQuery(Controller.CurrentQuery, false);
                        }
                        // Centers on the midpoint of the current query, even when no download was
                        // needed. Zoom is 100 divided by the latitude span; for example, a
                        // 20-degree span gives zoom 5.
                        myLat = (Controller.CurrentQuery.LatitudeNW + Controller.CurrentQuery.LatitudeSE) / 2;
                        myLng = (Controller.CurrentQuery.LongitudeNW + Controller.CurrentQuery.LongitudeSE) / 2;
                        double latDiff = Math.Abs(Controller.CurrentQuery.LatitudeNW - Controller.CurrentQuery.LatitudeSE);
                        double myZoom = 100 / latDiff;
                        glView.SetLocation(myLat, myLng, myZoom, false);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Problem with auto-download " + e.Message);
                    }
                }
                this.isLaunchingAuto = false;
            }
        }

        #endregion Constructor

        #region Zooms

        public void ZoomOut()
        {
            glView.ZoomOut();
        }

        #endregion Zooms

        #region Modes

        /// <summary>
        /// Writes the mode through Instance rather than this, then applies it.
        /// </summary>
        public void SetMode(SquidMode inMode, bool isQuick = false)
        {
            MainPage.Instance.currentMode = inMode;
            MainPage.Instance.isQuick = isQuick;
            MainPage.Instance.SetModeInternal();
        }

        /// <summary>
        /// Acts only in Weather or FollowBoat. Turning the compass off also clears the path
        /// editor's selection. SetModeInternal re-applies the mode afterwards.
        /// </summary>
        public void SwitchCompass()
        {
            if (currentMode == SquidMode.Weather || currentMode == SquidMode.FollowBoat)
            {
                if (compassOver == null)
                {
                    var tmp = new EditablePathOverlay(true);
                    tmp.CompassMode();
                    compassOver = tmp;
                    glView.Overlays.Add(compassOver);
                    glView.RefreshOverlays();
                }
                else
                {
                    glView.Overlays.Remove(compassOver);
                    glView.RefreshOverlays();
                    compassOver = null;
                    Controller.PathEdit.Select(null);
                }
                SetModeInternal();
            }
        }


        /// <summary>
        /// Removes the area editor from the map without refreshing overlays; callers that need a
        /// redraw must trigger one.
        /// </summary>
        public void HideAreaEditor()
        {
            if (boxOver != null)
            {
                glView.Overlays.Remove(boxOver);
                boxOver = null;
            }
        }

        /// <summary>
        /// Always creates a new editor that replaces the reference. An active compass is switched
        /// off first. A generated area also zooms the map out.
        /// </summary>
        public void ShowAreaEditor(bool isGenerated)
        {
            boxOver = new BoxEditorOverlay();
            if (compassOver != null)
                SwitchCompass();
            glView.Overlays.Add(boxOver);
            if (isGenerated)
                glView.ZoomOut();
        }

        public bool IsCompasActive()
        {
            return this.compassOver != null;
        }

        /// <summary>
        /// The toolbar and info panel get the mode first. Weather and FollowBoat remove the route
        /// editor and routing tools and show the weather controls. RouteEdit does its work only
        /// when the tools are not already shown: it hides the weather controls, adds the tools over
        /// the top of the map, drops the compass, clears every overlay and rebuilds with the route
        /// editor plus the static overlays.
        /// </summary>
        private void SetModeInternal()
        {
            MainToolbar.Instance.UpdateMode(currentMode);
            FloatingInfo.Instance.UpdateMode(currentMode);
            switch (MainPage.Instance.currentMode)
            {
                case SquidMode.Weather:
                case SquidMode.FollowBoat:
                    if (this.routingOver != null)
                    {
                        glView.Overlays.Remove(routingOver);
                        this.routingOver = null;
                    }
                    FloatingTime.Instance.IsVisible = true;
                    meteogramButton.IsVisible = true;
                    variableButton.IsVisible = true;
                    downloadButton.IsVisible = true;
                    if (this.routingTools != null)
                    {
                        this.OverlayBase.Children.Remove(this.routingTools);
                        this.routingTools = null;
                        this.glView.RefreshOverlays();
                    }
                    break;
                case SquidMode.RouteEdit:
                    if (this.routingTools == null)
                    {
                        FloatingTime.Instance.PlayMode(true);
                        VariableDrawer.Instance.IsVisible = false;
                        FloatingTime.Instance.IsVisible = false;
                        meteogramButton.IsVisible = false;
                        variableButton.IsVisible = false;
                        downloadButton.IsVisible = false;
                        this.routingTools = new FloatingRoutingTools();
                        this.routingTools.SetQuickMode(this.isQuick);
                        this.OverlayBase.Children.Add(this.routingTools,
                            Constraint.RelativeToView(this.glView, (parent, sibling) => sibling.X),
                            Constraint.RelativeToView(this.glView, (parent, sibling) => sibling.Y + 10),
                            Constraint.RelativeToView(this.glView, (parent, sibling) => sibling.Width));
                        this.routingOver = new EditablePathOverlay(false, this.isQuick);
                        // The compass reference is cleared before SetupStaticOverlays, so the
                        // compass is not re-added in route editing.
                        this.compassOver = null;
                        this.glView.Overlays.Clear();
                        glView.Overlays.Add(routingOver);
                        this.SetupStaticOverlays();
                        this.glView.RefreshOverlays();
                    }
                    break;
            }
        }

        /// <summary>
        /// Only adds overlays, in order: meridian ruler, cities, compass, boat. Callers clear or
        /// remove the earlier copies first.
        /// </summary>
        void SetupStaticOverlays()
        {
            if (SquidPreferences.Instance.GetString(PreferenceItem.Key_ShowMeridians) == "true")
                glView.Overlays.Add(new RulerOverlay());
            var extendedView = SquidPreferences.Instance.GetString(PreferenceItem.Key_CapitalOnly) == "true";
            glView.Overlays.Add(new MainCitiesOverlay(extendedView));
            if (this.compassOver != null)
                glView.Overlays.Add(this.compassOver);
            if (this.boatOver != null)
                glView.Overlays.Add(this.boatOver);
        }

        /// <summary>
        /// Takes the visible bounds as longitude and latitude limits; the body does nothing with
        /// them.
        /// </summary>
        public void HideStaticLabels(double minLong, double maxLong, double minLat, double maxLat)
        {
        }

        #endregion Modes

        #region Update

        /// <summary>
        /// Removes the ruler, city and boat overlays by type, and SetupStaticOverlays adds back
        /// those that the preferences and fields now call for. It then applies the map colors, the
        /// vector mode and the GPS and tracking switches from the preferences.
        /// </summary>
        public void UpdatePreferences()
        {
            this.glView.Overlays.RemoveAll(t => t is RulerOverlay || t is MainCitiesOverlay || t is SquidBoatOverlay);
            this.SetupStaticOverlays();
            this.glView.RefreshOverlays();
            this.glView.SetVectorColors(SquidPreferences.Instance.GetString(PreferenceItem.Key_EarthColor), SquidPreferences.Instance.GetString(PreferenceItem.Key_SeaColor));
            this.glView.ForceVector(SquidPreferences.Instance.GetString(PreferenceItem.Key_VectorMap) == "true");
            Controller.SwitchGPS(true, SquidPreferences.Instance.GetString(PreferenceItem.Key_GPSActive) == "true");
            Controller.SwitchGPS(true, SquidPreferences.Instance.GetString(PreferenceItem.Key_RecordTrace) == "true");
            Controller.SwitchGPS(true, SquidPreferences.Instance.GetString(PreferenceItem.Key_RoseActive) == "true");
            Controller.TrackBoat(true, SquidPreferences.Instance.GetString(PreferenceItem.Key_Tracked) == "true");
        }

        /// <summary>
        /// A null zoom is passed through to SetLocation unchanged.
        /// </summary>
        public void UpdateMap(double inLatitude, double inLongitude, double? inZoom, bool withAnim = true)
        {
            glView.SetLocation(inLatitude, inLongitude, inZoom, withAnim);
        }

        private void NextStep()
        {
            SquidMultipleFiles.Instance.MoveToNextStep();
        }

        private void PreviousStep()
        {
            SquidMultipleFiles.Instance.MoveToPreviousStep();
        }

        private void PrepareMeteogram()
        {
            // Checks the map's current center location for loaded meteogram data before opening
            // the page; otherwise it shows an alert.
            var curLoc = this.glView.GetLocation();
            if (Controller.IsMeteogramAvailable(curLoc.Item1, curLoc.Item2))
            {
                SquidPage.Show(this, new MeteogramPage(), Translate.Meteogram, "");
            }
            else
            {
                this.DisplayAlert(Translate.Nodataavailable, Translate.YoucanonlyseeameteogramwhenyourcentercursorisonanareaforwhichyouhavealoadedGribfile, Translate.Back);
            }
        }

        /// <summary>
        /// Inverts the toolbar's vector state, stores it as "true" or "false" in the preferences,
        /// saves them, and then applies the value to the map and the toolbar.
        /// </summary>
        public void SwitchMapMode()
        {
            var isVectorActive = !MainToolbar.Instance.IsVectorActive;
            // The preference catalog is loaded before the value is set and saved.
            SquidPreferences.Instance.GetPrefCatalog();
            if (isVectorActive)
            {
                SquidPreferences.Instance.SetPref(PreferenceItem.Key_VectorMap, "true");
            }
            else
            {
                SquidPreferences.Instance.SetPref(PreferenceItem.Key_VectorMap, "false");
            }
            SquidPreferences.Instance.SavePrefs();
            this.glView.ForceVector(isVectorActive);
            MainToolbar.Instance.SetStatus(null, null, isVectorActive, null);
        }

        /// <summary>
        /// Requires login; otherwise it runs CheckLogin. Without a current query or an area editor,
        /// it builds a query from the visible area and requests splitting. Otherwise it keeps the
        /// edited query with its east longitude normalized. The area editor is always hidden before
        /// the GRIB page opens.
        /// </summary>
        private async void PrepareDownload()
        {
            if (await Controller.LoggedIn())
            {
                bool shouldSplit;
                if (Controller.CurrentQuery == null || this.boxOver == null)
                {
                    var area = MainPage.Instance.glView.GetArea();
                    // The first and third area values, used as the north and south latitudes, are
                    // clamped to within 45 degrees of their midpoint. Example: 80 and -20 give a
                    // midpoint of 30, so they become 75 and -15.
                    double middleLat = (area.Item1 + area.Item3) / 2;
                    Controller.GenerateQuery(Math.Min(middleLat + 45, Math.Max(middleLat - 45, area.Item1)),
                        area.Item2,
                        Math.Min(middleLat + 45, Math.Max(middleLat - 45, area.Item3)),
                        area.Item4);
                    shouldSplit = true;
                }
                else
                {
                    // Subtracts 360 until the value is at most 180; for example, 200 becomes -160.
                    while (Controller.CurrentQuery.LongitudeSE > 180)
                    {
                        Controller.CurrentQuery.LongitudeSE -= 360;
                    }
                    shouldSplit = false;
                }
                this.HideAreaEditor();
                SquidPage.Show(this, new GribPage(shouldSplit), Translate.GRIB, Translate.Download);
            }
            else
            {
                this.CheckLogin();
            }
        }

        /// <summary>
        /// Removes every popup view, including the dark backdrop from SealView, and empties the
        /// list.
        /// </summary>
        public void DismissPopup()
        {
            foreach (var item in this.popupItems)
            {
                this.OverlayBase.Children.Remove(item);
            }
            this.popupItems.Clear();
        }



        #endregion

        #region Events and Click

        /// <summary>
        /// The CommonDownload, SquidMultipleFiles and Controller events are accessed through their
        /// type names, so the handlers are attached to static events; the map events and
        /// SizeChanged belong to this page's own views.
        /// </summary>
        private void ConnectEvents()
        {
            CommonDownload.pBarMove += UpdateProgress;
            CommonDownload.endOfDownload += EndOfDownload;
            CommonDownload.downloadProblem += DownloadProblem;
            CommonDownload.downloadStart += DownloadStart;
            SquidMultipleFiles.RefreshDisplay_Event += RefreshDisplay;
            SquidMultipleFiles.CurrentFileLoadedChanged_Event += ChangedFile;
            SquidMultipleFiles.HeavyLoad_Event += HeavyLoad;
            Controller.DisplayAlertEvent += DisplayAlertWrapper;
            glView.GetFreshData += AnimateTimeStep;
            glView.DidTap += TapHandling;
            glView.DidDrag += DragHandling;
            this.SizeChanged += (sender, e) =>
                {
                    this.UpdateBorders();
                };
        }

        /// <summary>
        /// Returns false, leaving the drag unhandled, unless the mode is RouteEdit, the compass is
        /// on or the area editor is shown. The area editor takes priority; otherwise the path
        /// editor moves the point, and the info panel refreshes only when that succeeds.
        /// </summary>
        private bool DragHandling(double oldLat, double oldLong, double newLat, double newLong, double zoom, bool isDone)
        {
            if (currentMode != SquidMode.RouteEdit && this.compassOver == null && this.boxOver == null)
                return false;
            if (this.boxOver != null)
                return BoxEditorOverlay.Drag(oldLat, oldLong, newLat, newLong, zoom);
            else
            {
                var result = Controller.PathEdit.DragPoint(oldLat, oldLong, newLat, newLong, zoom, currentMode, isDone);
                if (result)
                    FloatingInfo.Instance.RefreshDragValue();
                return result;
            }
        }

        private bool TapHandling(double newLat, double newLong, double zoom)
        {
            // Weather mode without the compass ignores taps; FollowBoat and RouteEdit always pass
            // them to the path editor, with a flag for the compass.
            if (this.currentMode == SquidMode.Weather && this.compassOver == null)
                return false;
            Controller.PathEdit.TapPoint(newLat, newLong, zoom, currentMode, this.compassOver != null);

            // In quick route mode, the second tapped point ends editing. The mode goes back to
            // Weather, the start becomes now in UTC and mail is turned off. The route is saved and
            // computed only when a wind model and a polar name are set. Missing settings, or an
            // exception from saving or computing, open the route page instead.
            if (this.currentMode == SquidMode.RouteEdit && this.isQuick == true && Controller.PathEdit.current.Count() == 2)
            {
                MainPage.Instance.SetMode(SquidMode.Weather);
                Controller.PathEdit.start = DateTime.UtcNow;
                Controller.PathEdit.isMail = false;
                try
                {
                    if (Controller.PathEdit.windModel == null)
                    {
                        throw new Exception("Incomplete");
                    }
                    else if (string.IsNullOrEmpty(Controller.PathEdit.polarName))
                    {
                        throw new Exception("Incomplete");
                    }
                    else
                    {
                        Controller.PathEdit.SaveRoute();
                        Controller.PathEdit.ComputeRoute(false);
                    }
                }
                catch (Exception)
                {
                    SquidPage.Show(MainPage.Instance, new RoutePage(), "Routing", "");
                }
            }
            // The info panel list is refreshed after every handled tap.
            FloatingInfo.Instance.UpdateList();
            return true;
        }

        /// <summary>
        /// On start, the image is made visible at opacity 0 and shows only after 2 seconds, then
        /// spins by -1000 degrees over 5 seconds; loads shorter than the delay never appear. On
        /// stop, it is hidden on the main thread. The delayed continuation still runs after a stop
        /// but changes a hidden view.
        /// </summary>
        private void HeavyLoad(bool isOn)
        {
            if (isOn)
            {
                this.loadImage.IsVisible = true;
                this.loadImage.Opacity = 0;
                Device.BeginInvokeOnMainThread(new Action(() =>
                    {
                            Task.Delay(2000).ContinueWith((t) =>
                            {
                                this.loadImage.Opacity = 0.8;
                                this.loadImage.RelRotateTo(-1000, 5000);
                            }, TaskScheduler.FromCurrentSynchronizationContext());
                    }));
            }
            else
            {
                Device.BeginInvokeOnMainThread(new Action(() =>
                    {
                        this.loadImage.IsVisible = false;
                    }));
            }
        }

        /// <summary>
        /// Moves to the next step, wrapping around, only if the previous automatic step has been
        /// drawn; RefreshDisplay clears the flag.
        /// </summary>
        private void AnimateTimeStep()
        {
            if (this.isCurrentlyAnimating == false)
            {
                this.isCurrentlyAnimating = true;
                SquidMultipleFiles.Instance.MoveToNextStepCyclic();
            }
        }

        /// <summary>
        /// Marshals alerts from Controller onto the main thread; the alert's task is not awaited.
        /// </summary>
        void DisplayAlertWrapper(string header, string content, string button)
        {
            Device.BeginInvokeOnMainThread(new Action(() =>
                {
                    this.DisplayAlert(header, content, button);
                }));
        }

        /// <summary>
        /// Serializes RefreshDisplay so two rebuilds of the overlay list cannot interleave.
        /// </summary>
        object refreshLock = new object();
        /// <summary>
        /// Rebuilds the whole map overlay list: static overlays first, then one overlay for each
        /// display representation of each in-frame GRIB manager whose variable has formatted data,
        /// then route overlays. The mode switches between Weather and FollowBoat according to
        /// whether a loaded route is tracked. The time label updates on the main thread.
        /// </summary>
        void RefreshDisplay()
        {
            bool shouldResetColoring = false;
            bool isBarbeShown = false;

            lock (refreshLock)
            {
                FloatingInfo.Instance.UpdateList();
                this.glView.Overlays.Clear();
                this.SetupStaticOverlays();

                // Copies of the loaded dictionaries are iterated, so changes made by other code
                // during the rebuild do not affect the loops.
                var routingFiles = new Dictionary<string, SquidRoutingFile>(SquidMultipleFiles.Instance.ListOfLoadedRoutingFiles);

                var gribsInView = new Dictionary<string, DorroZaGribManager>(SquidMultipleFiles.Instance.ListOfLoadedGribFiles);

                foreach (var gribKey in gribsInView.Keys)
                {
                    var curMan = gribsInView[gribKey];
                    if (curMan.InFrame == true)
                    {
                        foreach (var displayedVar in curMan.ListOfDisplay.Keys)
                        {
                            foreach (var curRep in curMan.ListOfDisplay[displayedVar])
                            {
                                if (curMan.DicOfFormatedDataValues.ContainsKey(displayedVar))
                                {
                                    IWorldOverlay computedOverlay = null;
                                    switch (curRep)
                                    {
                                        case VariableRepresentation.DirectGradient:
                                            computedOverlay = new SquidGradientOverlay(curMan.DicOfFormatedDataValues[displayedVar]);
                                            break;
                                        case VariableRepresentation.Barb:
                                            // The second argument is true when this variable has
                                            // just one representation; a barb also sets the flag
                                            // that controls route drawing below.
                                            computedOverlay = new SquidWindBarbOverlay(curMan.DicOfFormatedDataValues[displayedVar], curMan.ListOfDisplay[displayedVar].Count == 1);
                                            isBarbeShown = true;
                                            break;
                                        case VariableRepresentation.IsoLine:
                                            computedOverlay = new SquidIsoOverlay(curMan.DicOfFormatedDataValues[displayedVar], curMan.ListOfDisplay[displayedVar].Count == 1, displayedVar.isoSpacing);
                                            break;
                                        case VariableRepresentation.Current:
                                            computedOverlay = new SquidCurrentOverlay(curMan.DicOfFormatedDataValues[displayedVar], false, curMan.ListOfDisplay[displayedVar].Count == 1);
                                            break;
                                        case VariableRepresentation.Direction:
                                            computedOverlay = new SquidCurrentOverlay(curMan.DicOfFormatedDataValues[displayedVar], true, false);
                                            break;
                                        case VariableRepresentation.StreamLines:
                                            // Stream lines are drawn filled when the same variable
                                            // also shows a direct gradient.
                                            bool filledLines = curMan.ListOfDisplay[displayedVar].Contains(VariableRepresentation.DirectGradient);
                                            computedOverlay = new SquidStreamLinesOverlay(curMan.DicOfFormatedDataValues[displayedVar], filledLines, displayedVar.viewDensity);
                                            break;
                                        case VariableRepresentation.DynamicStream:
                                            bool filled = curMan.ListOfDisplay[displayedVar].Contains(VariableRepresentation.DirectGradient);
                                            computedOverlay = new SquidDynamicStreamOverlay(curMan.DicOfFormatedDataValues[displayedVar], filled);
                                            break;
                                    }
                                    if (computedOverlay != null)
                                    {
                                        if (computedOverlay is IMultipleIdenticalOverlay)
                                        {
                                            // Counts every loaded manager that shows the same
                                            // variable with the same representation, including
                                            // those not in frame. With more than one, each overlay
                                            // gets its manager's color and the colors are kept.
                                            var itemMatched = gribsInView.Values.Where(t =>
                                                t.ListOfDisplay.ContainsKey(
                                                displayedVar) &&
                                                t.ListOfDisplay[displayedVar].Contains(curRep));
                                            if (itemMatched.Count() > 1)
                                            {
                                                ((IMultipleIdenticalOverlay)computedOverlay).SetMultipleIdentical(GetManagerColor(curMan));
                                                shouldResetColoring = true;
                                            }
                                        }

                                        this.glView.Overlays.Add(computedOverlay);
                                    }
                                }
                            }
                        }
                    }
                }

                // With no routes, or nothing tracked, FollowBoat falls back to Weather. With
                // tracked routes, Weather switches to FollowBoat. RouteEdit is left alone.
                if (routingFiles.Count == 0 || SquidMultipleFiles.Instance.Tracked == null)
                {
                    if (this.currentMode == SquidMode.FollowBoat)
                        this.SetMode(SquidMode.Weather);
                }
                else if (this.currentMode == SquidMode.Weather)
                    this.SetMode(SquidMode.FollowBoat);

                foreach (var route in routingFiles.Keys)
                {
                    var currentRoute = routingFiles[route];
                    // Assigns a color to each route that has none before its overlay is built.
                    GetRouteColor(currentRoute);
                    // The second argument is true only when no wind barb overlay was added above.
                    var result = new KMLRoute(currentRoute, !isBarbeShown, currentRoute.IsInputRouteVisible);
                    this.glView.Overlays.Add(result);
                }
                // When no overlay needed a distinguishing color, manager colors are cleared, so
                // later shared displays take fresh colors from the sequence.
                if (shouldResetColoring == false)
                    foreach (var curMan in SquidMultipleFiles.Instance.ListOfLoadedGribFiles.Values)
                    {
                        curMan.managerColor = null;
                    }
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        FloatingTime.Instance.UpdateCurrent(SquidMultipleFiles.Instance.CurrentStep);
                    });

                this.glView.RefreshOverlays();
            }// lock (refreshLock)

            // Set after the lock is released. The next automatic step may now proceed, and the
            // time-step selector is available only when a current step exists.
            this.isCurrentlyAnimating = false;
            isTimeStepAvailable = SquidMultipleFiles.Instance.CurrentStep != null;
        }

        /// <summary>
        /// Gives a manager a color from the sequence on first use and returns the same color
        /// afterwards.
        /// </summary>
        public static NGraphics.Color GetManagerColor(DorroZaGribManager inManager)
        {
            if (inManager.managerColor == null)
                inManager.managerColor = GetSequentialColor();
            return inManager.managerColor.Value;
        }

        /// <summary>
        /// Same lazy assignment for routes; routes and managers draw from the one shared sequence.
        /// </summary>
        public static NGraphics.Color GetRouteColor(SquidRoutingFile inRoute)
        {
            if (inRoute.routeColor == null)
                inRoute.routeColor = GetSequentialColor();
            return inRoute.routeColor.Value;
        }

        /// <summary>
        /// Shared by all managers and routes; it stays in 0..5 because it changes only through the
        /// modulo below.
        /// </summary>
        static int colorIndex = 0;

        /// <summary>
        /// Returns one of six fixed colors in turn, so the seventh call returns the first color
        /// again. The White default is never returned, because the index is always 0 to 5.
        /// </summary>
        public static NGraphics.Color GetSequentialColor()
        {
            NGraphics.Color tmpColor = Colors.White;
            switch (colorIndex)
            {
                case 0:
                    tmpColor = new NGraphics.Color("#cb0808");
                    break;
                case 1:
                    tmpColor = new NGraphics.Color("#8c60cf");
                    break;
                case 2:
                    tmpColor = new NGraphics.Color("#209eb9");
                    break;
                case 3:
                    tmpColor = new NGraphics.Color("#c2c860");
                    break;
                case 4:
                    tmpColor = new NGraphics.Color("#da6303");
                    break;
                case 5:
                    tmpColor = new NGraphics.Color("#128412");
                    break;
                default:
                    break;
            }
            colorIndex = (colorIndex + 1) % 6;

            return tmpColor;
        }

        /// <summary>
        /// An empty or null path while playing calls TimeStepsClicked to turn off the playback
        /// controls. On a tablet, loading a file while not playing calls it to turn them on.
        /// </summary>
        private void ChangedFile(string filepath)
        {
            if (filepath == null || filepath == "")
            {
                if (FloatingTime.Instance.isPlay == true)
                {
                    this.TimeStepsClicked();
                    return;
                }
            }
            else
            {
                if (Device.Idiom == TargetIdiom.Tablet && FloatingTime.Instance.isPlay == false)
                {
                    this.TimeStepsClicked();
                    return;
                }
            }
        }

        #endregion Events and Click

        #region SquidProgress
        /// <summary>
        /// Runs on the main thread. It closes any popup, replaces an error message about a
        /// zero-size output file with the "try later" text, and shows the error.
        /// </summary>
        private void DownloadProblem(string error)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (popupItems.Count > 0)
                {
                    DismissPopup();
                }
                if (error != null && error.Contains("Output file size equals 0"))
                {
                    error = Translate.TryLater;
                }
                this.DisplayAlert(Translate.Downloadproblem, error, Translate.Close);
            });
        }
        /// <summary>
        /// Shows the progress popup unless the newest popup is already one, so repeated start
        /// events do not stack popups.
        /// </summary>
        private void DownloadStart()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (popupItems.Count == 0 || !(popupItems.Last() is SquidProgress))
                {
                    this.ShowProgress();
                }
            });
        }
        /// <summary>
        /// Creates the progress popup if needed; ShowProgress always adds it as the last item, so
        /// the cast below finds it.
        /// </summary>
        private void UpdateProgress(int progress, string msg)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (popupItems.Count == 0 || !(popupItems.Last() is SquidProgress))
                {
                    this.ShowProgress();
                }
                (popupItems.Last() as SquidProgress).SetProgress(progress, msg);
            });
        }

        /// <summary>
        /// Closes any popup and then picks the finisher from the first file's name. A name
        /// containing ".grb2" sends the whole list to the GRIB finisher; otherwise the first file
        /// goes to the route finisher. The review check runs even when nothing was downloaded.
        /// </summary>
        private void EndOfDownload(List<string> downloadedFiles)
        {
            Device.BeginInvokeOnMainThread(() =>
                {
                    if (popupItems.Count > 0)
                    {
                        DismissPopup();
                    }
                    if (downloadedFiles != null && downloadedFiles.Count > 0)
                    {
                        if (downloadedFiles.First().ToLower().Contains(".grb2"))
                            Controller.FinalizeDownload(downloadedFiles);
                        else
                            Controller.PathEdit.FinalizeRouteDownload(downloadedFiles.First());
                    }
                    Controller.CheckIfReview();
                });
        }

        /// <summary>
        /// Views shown as the current modal popup: the dark backdrop from SealView first, then the
        /// popup itself last.
        /// </summary>
        List<View> popupItems = new List<View>();
        /// <summary>
        /// Replaces any existing popup, then adds a backdrop and a progress panel min(W, 300) wide,
        /// centered horizontally, a third of the way down.
        /// </summary>
        public void ShowProgress()
        {
            if (popupItems.Count != 0)
                DismissPopup();
            this.SealView();
            var myProgress = new SquidProgress();
            OverlayBase.Children.Add(myProgress,
                Constraint.RelativeToParent(parent => (parent.Width - Math.Min(parent.Width, 300)) / 2),
                Constraint.RelativeToParent(parent => parent.Height / 3),
                Constraint.RelativeToParent(parent => Math.Min(parent.Width, 300)));
            popupItems.Add(myProgress);
        }

        /// <summary>
        /// Opens only when no popup is showing and a time step exists. The selector is min(W, 200)
        /// wide and its height is its requested height capped at half the page; for example, a
        /// 700-tall request on an 800 page gives 400.
        /// </summary>
        public void ShowTimeStepSelector()
        {
            if (popupItems.Count == 0 && this.isTimeStepAvailable == true)
            {
                this.SealView();
                var mySelector = new TimestepSelector();
                OverlayBase.Children.Add(mySelector,
                    Constraint.RelativeToParent(parent => (parent.Width - Math.Min(parent.Width, 200)) / 2),
                    Constraint.RelativeToParent(parent => parent.Height / 4),
                    Constraint.RelativeToParent(parent => Math.Min(parent.Width, 200)),
                    Constraint.RelativeToParent(parent => Math.Min(parent.Height / 2, mySelector.GetSizeRequest(Math.Min(parent.Width, 200), 1000).Request.Height)));
                popupItems.Add(mySelector);
            }
        }

        /// <summary>
        /// A dark, partly transparent label (alpha 175 of 255) that covers the page below a 5-point
        /// top margin. It is not input-transparent, so it catches taps meant for the map. Because
        /// it is added before the popup, the popup sits above it, and DismissPopup removes it.
        /// </summary>
        private void SealView()
        {
            Label backgroundZone = new Label
            {
                BackgroundColor = Xamarin.Forms.Color.FromRgba(0, 0, 0, 175),
                InputTransparent = false,
            };
            OverlayBase.Children.Add(backgroundZone,
                Constraint.RelativeToParent(parent => 0),
                Constraint.RelativeToParent(parent => 5),
                Constraint.RelativeToParent(parent => parent.Width),
                Constraint.RelativeToParent(parent => parent.Height - 5));
            popupItems.Add(backgroundZone);
        }
        #endregion SquidProgress

        #region Logged and Auto Download and Update

        /// <summary>
        /// When not logged in, the login page is pushed modally on the main thread; otherwise the
        /// logged-in setup runs. Errors are only logged. The import flag is raised in every case.
        /// </summary>
        public async void CheckLogin()
        {
            try
            {
                if (!await Controller.LoggedIn())
                {
                    Device.BeginInvokeOnMainThread(() =>
                        {
                            this.Navigation.PushModalAsync(new LoginPage());
                        });
                }
                else
                {
                    this.AlreadyLogged();
                }
            }
            catch (Exception)
            {
                Console.WriteLine("Error while checking login");
            }
            this.TriggerLoadImportedFile();
        }

        /// <summary>
        /// When the controller asks for it, the user is offered auto-download. It is activated and
        /// started only after a yes and when a location is available. The launch is not awaited,
        /// and its polling loop waits for the catalog. Then either the catalog update page opens or
        /// the catalog is prepared.
        /// </summary>
        public async void AlreadyLogged()
        {
            if (Controller.ShouldAskForAutoDownload())
            {
                if (await this.DisplayAlert("Auto-download", Translate.AskAutoDownload, Translate.YES, Translate.NO))
                {
                    if (await NMEAGPSController.IsLocationAvailable())
                    {
                        Controller.ActivateAutoDownload();
                        this.LaunchAutoDownload();
                    }
                }
            }
            if (Controller.ShouldUpdateCatalog())
            {
                Device.BeginInvokeOnMainThread(() =>
                    {
                        this.Navigation.PushModalAsync(new UpdatePage());
                    });
            }
            else
                Catalog.PrepareCatalog();
        }


        #endregion Logged and Auto Download and Update

        #region EventsMenu
        /// <summary>
        /// Toggles the variable drawer and closes any area editor.
        /// </summary>
        public void VariableClicked(object sender, EventArgs e)
        {
            VariableDrawer.Instance.ShowHide();
            this.HideAreaEditor();
        }

        /// <summary>
        /// When playback is on, it updates the toolbar, hides the toolbox and fades the step
        /// buttons from 0 to 0.5 opacity on phones, or 1.0 otherwise, over 500 ms. When playback is
        /// off, it hides them.
        /// </summary>
        public void TimeStepsClicked()
        {
            var itIsPlaying = FloatingTime.Instance.PlayMode();
            double opac = Device.Idiom == TargetIdiom.Phone ? 0.5 : 1.0;
            if (itIsPlaying == true)
            {
                MainToolbar.Instance.SetStatus(null, true, null, null);
                FloatingToolbox.Instance.IsVisible = false;
                forwardButton.Opacity = 0;
                forwardButton.IsVisible = true;
                forwardButton.FadeTo(opac, 500);
                rewindButton.Opacity = 0;
                rewindButton.IsVisible = true;
                rewindButton.FadeTo(opac, 500);
            }
            else
            {
                MainToolbar.Instance.SetStatus(null, false, null, null);
                forwardButton.IsVisible = false;
                rewindButton.IsVisible = false;
            }
        }

        /// <summary>
        /// Toggles the toolbox and closes any area editor. Showing the toolbox also turns off the
        /// playback state and hides the step buttons.
        /// </summary>
        public void MoreClicked()
        {
            FloatingToolbox.Instance.SwitchVisible();
            this.HideAreaEditor();
            if (FloatingToolbox.Instance.IsVisible)
            {
                MainToolbar.Instance.SetStatus(null, false, null, null);
                FloatingTime.Instance.PlayMode(true);
                forwardButton.IsVisible = false;
                rewindButton.IsVisible = false;
            }
        }
        #endregion EventsMenu
    }
}
