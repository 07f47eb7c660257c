/*
 * Shows a slide-in panel with display controls for whichever loaded file is currently selected.
 * The constructor wraps the XAML content in a RelativeLayout with a 16-unit inset and adds a close
 * button. ShowHide animates the panel in or out: it calls UpdateData before showing and clears the
 * built rows after hiding. UpdateData checks which of the shared trace, GRIB and routing
 * dictionaries hold the selected file and builds cards of switches for it. Those switches call the
 * SwitchToggled overloads, which add or remove displayed representations or toggle routing paths.
 */
using Plugin.Iconize;
using GaldeMex.GraphicTemplates;
using SquidShared;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GaldeMex
{
    public partial class VariableDrawer : ContentView
    {
        /// <summary>
        /// Holds the most recently constructed drawer; it stays null until the constructor has run
        /// once, and each new construction overwrites it.
        /// </summary>
        static VariableDrawer _instance;
        public static VariableDrawer Instance
        {
            get
            {
                return _instance;
            }
        }

        public VariableDrawer()
        {
            _instance = this;
            InitializeComponent();

            // Alpha 230 of 255 gives a mostly opaque white panel, so the map behind stays faintly
            // visible.
            panel.BackgroundColor = Color.FromRgba(255, 255, 255, 230);

            // Takes the content built from XAML and puts it back as a child of a new
            // RelativeLayout, so the close button can float over the same area.
            var content = Content;
            Content = new RelativeLayout();
            ((RelativeLayout)Content).Children.Add(content,
                Constraint.RelativeToParent((parent) =>
                {
                    return parent.X + 16;
                }),
                Constraint.RelativeToParent((parent) =>
                {
                    return parent.Y + 16;
                }),
                Constraint.RelativeToParent((parent) =>
                {
                    // Subtracting 32 from width and height leaves a 16-unit margin on each side,
                    // matching the +16 offsets on X and Y.
                    return parent.Width - 32;
                }),
                Constraint.RelativeToParent((parent) =>
                {
                    return parent.Height - 32;
                }));

            var btnClose = new ImageButton();
            ((RelativeLayout)Content).Children.Add(btnClose,
                Constraint.RelativeToParent((parent) =>
                {
                    // The button is 32 wide, so parent right edge minus 32 at Y = top puts it in
                    // the top-right corner, partly over the 16-unit margin.
                    return parent.X + parent.Width - 32;
                }),
                Constraint.RelativeToParent((parent) =>
                {
                    return parent.Y;
                }));
            btnClose.Source = ImageSource.FromFile("close.png");
            btnClose.WidthRequest = 32;
            btnClose.HeightRequest = 32;
            btnClose.Clicked += (sender, e) => { ShowHide(); };

            // Inverse of the mapping in AlphaChanged: a stored alpha of 0.3 gives slider 0, 1.0
            // gives slider 1, and 0.65 gives (0.65 - 0.3) / 0.7 = 0.5.
            sldAlpha.Value = (Controller.GetAlpha() - 0.3) / (1 - 0.3);
        }

        /// <summary>
        /// Toggles the panel by checking IsVisible, so calling it twice in a row opens and then
        /// closes it.
        /// </summary>
        public void ShowHide()
        {
            if (!IsVisible)
            {
                // Rows are built before the panel becomes visible, so it never slides in empty.
                UpdateData();
                IsVisible = true;
                Opacity = 0;
                // Starts one panel height below its resting place, then slides up over 300 ms
                // while fading in over 200 ms; both animations run at the same time.
                TranslationY = Height;
                this.TranslateTo(0, 0, 300);
                this.FadeTo(1, 200);
            }
            else
            {
                // The continuation runs on the UI synchronization context because it changes
                // IsVisible and layout children. Clearing the rows empties VariableContainer,
                // which forces the next UpdateData to rebuild.
                this.TranslateTo(0, Height, 300).ContinueWith((t) =>
                {
                    IsVisible = false;
                    VariableContainer.Children.Clear();
                }, TaskScheduler.FromCurrentSynchronizationContext());
                this.FadeTo(0, 300);
            }
        }

        /// <summary>
        /// File name used for the last build; UpdateData compares against it to avoid rebuilding
        /// the same rows.
        /// </summary>
        string previousFileName;
        /// <summary>
        /// Rebuilds the controls for SquidMultipleFiles.Instance.SelectedFile. It is also called
        /// after the unload, previous and next buttons change the selection.
        /// </summary>
        public void UpdateData()
        {

            header.BackgroundColor = Color.DarkGray;
            header.Padding = 1;


            // With no file loaded, the panel shows only a prompt to download a GRIB file and hides
            // every file-specific button.
            if (SquidMultipleFiles.Instance.NoLoadedFile)
            {
                lblFileName.Text = "";
                lblSubName.Text = Translate.PleaseDownloadGrib;
                btnPrevious.IsVisible = false;
                btnNext.IsVisible = false;
                btnUnload.IsVisible = false;
                VariableContainer.Children.Clear();
                btnShare.IsVisible = false;
            }
            else
            {
                btnShare.IsVisible = true;
                // The selection is validated before SelectedFile is read below.
                SquidMultipleFiles.Instance.ValidateSelection();

                var path = Path.GetFileName(SquidMultipleFiles.Instance.SelectedFile);
                // Rows are rebuilt only when the selected file name has changed or the container
                // has been emptied, for example by ShowHide closing the panel. Otherwise the
                // existing switches are kept as they are.
                if (path != previousFileName || VariableContainer.Children.Count == 0)
                {
                    previousFileName = path;
                    lblSubName.Text = path;
                    // Previous and next are offered only when more than one file is loaded.
                    btnPrevious.IsVisible = (SquidMultipleFiles.Instance.AllFiles.Count > 1);
                    btnNext.IsVisible = (SquidMultipleFiles.Instance.AllFiles.Count > 1);
                    btnUnload.IsVisible = true;

                    VariableContainer.Children.Clear();

                    // The trace, GRIB and routing checks are separate ifs, not else-ifs. A file
                    // found in more than one dictionary gets each matching section appended, and
                    // lblFileName keeps the text from the last match.
                    if (SquidMultipleFiles.Instance.ListOfLoadedTraceFiles.ContainsKey(SquidMultipleFiles.Instance.SelectedFile))
                    {
                        lblFileName.Text = "Trace";
                        lblSubName.Text = "";
                        // A trace file gets no unload button.
                        btnUnload.IsVisible = false;

                        var container = new StackLayout() { Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.FillAndExpand };

                        var containerTemp = new Frame()
                        {
                            CornerRadius = 10,
                            HasShadow = false,
                            BackgroundColor = Color.White,
                            Padding = 5
                        };

                        var lbl = new Label() { Text = Translate.RecordTrace, VerticalOptions = LayoutOptions.Center, VerticalTextAlignment = TextAlignment.Center };

                        var stkGrib = new StackLayout() { Orientation = StackOrientation.Horizontal, Padding = new Thickness(0, 0, 5, 0) };
                        var sw = GetNewSwitch();
                        // The preference is stored as the string "true" or "false"; any other
                        // value, including a missing one, shows the switch off.
                        sw.IsToggled = SquidPreferences.Instance.GetString(PreferenceItem.Key_RecordTrace) == "true";
                        // Each toggle writes the preference and saves it at once.
                        sw.Toggled += (sender, e) => { SquidPreferences.Instance.SetPref(PreferenceItem.Key_RecordTrace, (sw.IsToggled ? "true" : "false")); SquidPreferences.Instance.SavePrefs(); };
                        stkGrib.Children.Add(sw);
                        stkGrib.Children.Add(lbl);
                        container.Children.Add(stkGrib);


                        lbl = new Label() { Text = Translate.ShowTrace, VerticalOptions = LayoutOptions.Center, VerticalTextAlignment = TextAlignment.Center };
                        stkGrib = new StackLayout() { Orientation = StackOrientation.Horizontal, Padding = new Thickness(0, 0, 5, 0) };
                        var sw2 = GetNewSwitch();
                        // This switch reads and writes BoatControl.isVisible directly and does not
                        // save a preference.
                        sw2.IsToggled = Controller.BoatControl.isVisible;
                        sw2.Toggled += (sender, e) => { Controller.BoatControl.isVisible = sw2.IsToggled; };
                        stkGrib.Children.Add(sw2);
                        stkGrib.Children.Add(lbl);
                        container.Children.Add(stkGrib);

                        containerTemp.Content = container;
                        VariableContainer.Children.Add(containerTemp);

                        var btnResetTrace = new Button() { Text = Translate.ResetTrace };
                        btnResetTrace.Clicked += (sender, e) => { Controller.BoatControl.ResetTrace(); };
                        VariableContainer.Children.Add(btnResetTrace);
                    }

                    if (SquidMultipleFiles.Instance.ListOfLoadedGribFiles.ContainsKey(SquidMultipleFiles.Instance.SelectedFile))
                    {
                        lblFileName.Text = Controller.GetCorrespondingQuery(path);

                        var manager = SquidMultipleFiles.Instance.ListOfLoadedGribFiles[SquidMultipleFiles.Instance.SelectedFile];
                        // Variables appear in DisplayIndex order. ToList takes a snapshot of that
                        // order before the loop runs.
                        foreach (var v in manager.ListOfAvailableVariable.OrderBy(t => t.Active.DisplayIndex).ToList())
                        {
                            // Variables with no representations get no card at all.
                            if (ShouldDisplay(v))
                            {
                                var container = new Frame()
                                {
                                    CornerRadius = 10,
                                    HasShadow = false,
                                    Padding = 5
                                };

                                StackLayout stacklay = new StackLayout();
                                stacklay.Margin = 0;
                                stacklay.BackgroundColor = Color.White;

                                Label lbl = new Label() { Text = v.CleanName };
                                stacklay.Children.Add(lbl);

                                // These switches are remembered across the representation loop so
                                // they can be linked with BindSwitches once all rows exist.
                                SquidSwitch streamLinesSwitch = null;
                                SquidSwitch gradientSwitch = null;
                                SquidSwitch dynamicStreamSwitch = null;
                                foreach (var rep in GetReps(v))
                                {
                                    var stkGrib = new StackLayout() { Orientation = StackOrientation.Horizontal, Padding = new Thickness(0, 0, 5, 0) };
                                    lbl = new Label() { Text = Controller.GetVariableRepresentationName(rep), VerticalOptions = LayoutOptions.Center, VerticalTextAlignment = TextAlignment.Center };
                                    var sw = GetNewSwitch();
                                    // A switch starts on only when the manager already displays
                                    // this variable in this representation.
                                    if (manager.ListOfDisplay.ContainsKey(v) && manager.ListOfDisplay[v].Contains(rep))
                                    {
                                        sw.IsToggled = true;
                                    }

                                    // The handler captures this iteration's rep, v and sw, so each
                                    // switch updates only its own representation.
                                    sw.Toggled += (sender, e) =>
                                    {
                                        SwitchToggled(manager, v, rep, sw.IsToggled);
                                    };
                                    stkGrib.Children.Add(sw);
                                    stkGrib.Children.Add(lbl);

                                    // The spacing button is added only to isoline rows of
                                    // variables whose unit is "Pa".
                                    if (rep == VariableRepresentation.IsoLine && v.Unit == "Pa")
                                    {
                                        var btn = new Button();
                                        UpdateIsoButtonTxt(v.isoSpacing, btn);
                                        stkGrib.Children.Add(btn);
                                        btn.Margin = new Thickness(0, 0, 10, 0);
                                        btn.BackgroundColor = Color.FromHex("#357AB7");
                                        btn.TextColor = Color.White;
                                        btn.BorderRadius = 20;
                                        btn.WidthRequest = 40;
                                        btn.HeightRequest = 40;
                                        btn.HorizontalOptions = LayoutOptions.EndAndExpand;
                                        btn.VerticalOptions = LayoutOptions.Center;
                                        btn.Clicked += (sender, e) => ManageIsoBtn(manager, v, rep, (Button)sender, sw);
                                    }

                                    if (rep == VariableRepresentation.DirectGradient)
                                    {
                                        gradientSwitch = sw;
                                    }

                                    if (rep == VariableRepresentation.StreamLines)
                                    {
                                        streamLinesSwitch = sw;
                                        var btn = new Button();
                                        UpdateDensityButtonTxt(v.viewDensity, btn);
                                        stkGrib.Children.Add(btn);
                                        btn.HorizontalOptions = LayoutOptions.EndAndExpand;
                                        btn.BackgroundColor = Color.FromHex("#357AB7");
                                        btn.BorderRadius = 20;
                                        btn.WidthRequest = 40;
                                        btn.HeightRequest = 40;
                                        btn.Margin = new Thickness(0, 0, 10, 0);
                                        btn.TextColor = Color.White;
                                        btn.VerticalOptions = LayoutOptions.Center;
                                        btn.Clicked += (sender, e) => ManageDensityBtn(manager, v, rep, (Button)sender, sw);
                                    }


                                    if (rep == VariableRepresentation.DynamicStream)
                                    {
                                        dynamicStreamSwitch = sw;
                                    }

                                    stacklay.Children.Add(stkGrib);
                                }

                                container.Content = stacklay;
                                VariableContainer.Children.Add(container);
                                // Linking means that turning on streamlines or the dynamic stream
                                // also turns on the direct gradient of the same variable.
                                if (streamLinesSwitch != null && gradientSwitch != null)
                                {
                                    BindSwitches(streamLinesSwitch, gradientSwitch);
                                }
                                if (dynamicStreamSwitch != null && gradientSwitch != null)
                                {
                                    BindSwitches(dynamicStreamSwitch, gradientSwitch);
                                }
                            }
                        }
                    }

                    if (SquidMultipleFiles.Instance.ListOfLoadedRoutingFiles.ContainsKey(SquidMultipleFiles.Instance.SelectedFile))
                    {
                        var routFile = SquidMultipleFiles.Instance.ListOfLoadedRoutingFiles[SquidMultipleFiles.Instance.SelectedFile];

                        // A routing file's card is titled with the route file's own name.
                        lblFileName.Text = routFile.Name;

                        var container = new StackLayout() { Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.FillAndExpand };

                        var containerTemp = new Frame()
                        {
                            CornerRadius = 10,
                            HasShadow = false,
                            BackgroundColor = Color.White,
                            Padding = 5
                        };

                        var stkGrib = new StackLayout() { Orientation = StackOrientation.Horizontal };
                        var sw = GetNewSwitch();
                        var lbl = new Label() { Text = Translate.ShowInputPath, VerticalOptions = LayoutOptions.Center };
                        stkGrib.Children.Add(sw);
                        stkGrib.Children.Add(lbl);

                        if (routFile.IsInputRouteVisible)
                        {
                            sw.IsToggled = true;
                        }

                        // Uses the new state from the event arguments to show or hide the input
                        // path.
                        sw.Toggled += (sender, e) =>
                        {
                            SwitchToggled(routFile, e.Value);
                        };

                        container.Children.Add(stkGrib);

                        stkGrib = new StackLayout() { Orientation = StackOrientation.Horizontal };
                        sw = GetNewSwitch();
                        lbl = new Label() { Text = Translate.TrackedRoute, VerticalOptions = LayoutOptions.Center};
                        stkGrib.Children.Add(sw);
                        stkGrib.Children.Add(lbl);

                        // The switch starts on when this route is the one currently tracked.
                        if (SquidMultipleFiles.Instance.Tracked == routFile)
                        {
                            sw.IsToggled = true;
                        }

                        sw.Toggled += (sender, e) =>
                        {
                            SwitchTrackToggled(routFile, e.Value);
                        };

                        container.Children.Add(stkGrib);

                        containerTemp.Content = container;
                        VariableContainer.Children.Add(containerTemp);

                        var btnRoadBook = new Button() { Text = Translate.ShowRoadBook };
                        // Opens the road book page for this route on top of the main page.
                        btnRoadBook.Clicked += (sender, e) => { SquidPage.Show(MainPage.Instance, new RoadBookPage(routFile), Translate.RoadBook); };
                        VariableContainer.Children.Add(btnRoadBook);

                        VariableContainer.Children.Add(new RoadBookSummary(routFile, true) { HorizontalOptions = LayoutOptions.FillAndExpand});


                    }
                }
            }
        }

        /// <summary>
        /// Creates every switch in the drawer with the same look: scaled to 0.8, with negative side
        /// margins to pull in the space the scaling leaves.
        /// </summary>
        SquidSwitch GetNewSwitch()
        {
            return new SquidSwitch()
            {
                VerticalOptions = LayoutOptions.Center,
                Scale = 0.8,
                Margin = new Thickness(-10, 0, -10, 0)
            };
        }

        /// <summary>
        /// Links in one direction only: turning from on sets to on, while turning from off, or
        /// turning to off, changes nothing else.
        /// </summary>
        void BindSwitches(SquidSwitch from, SquidSwitch to)
        {
            from.Toggled += (sender, e) =>
            {
                if (e.Value)
                {
                    to.IsToggled = true;
                }
            };
        }

        /// <summary>
        /// Spacing is in pascals, and 0 means automatic. A non-zero value is converted to the
        /// user's preferred pressure unit and rounded to a whole number.
        /// </summary>
        void UpdateIsoButtonTxt(double spacing, Button btn)
        {
            if (spacing != 0)
            {
                string unit;
                btn.Text = Math.Round(UserPreferencesConvertedValues.ConvertToPreferred("Pa", spacing, out unit)) + " " + unit;
            }
            else
            {
                btn.Text = "Auto";
            }
        }

        void ManageIsoBtn(DorroZaGribManager manager, Variable variable, VariableRepresentation rep, Button btn, SquidSwitch sw)
        {
            // Each press cycles the spacing 0, 100, 200, 300, 400, then back to 0, which shows as
            // "Auto". For example, 400 gives (400 + 100) % 500 = 0.
            variable.isoSpacing = (variable.isoSpacing + 100) % 500;
            UpdateIsoButtonTxt(variable.isoSpacing, btn);

            // The representation is forced on and applied directly, so the new spacing takes
            // effect even if the switch was already on.
            sw.IsToggled = true;
            SwitchToggled(manager, variable, rep, true);
        }

        /// <summary>
        /// Shows "Auto" for 0; any other density is shown as its plain number.
        /// </summary>
        void UpdateDensityButtonTxt(double spacing, Button btn)
        {
            if (spacing == 0)
            {
                btn.Text = "Auto";
            }
            else
            {
                btn.Text = spacing + "";
            }
        }
        void ManageDensityBtn(DorroZaGribManager manager, Variable variable, VariableRepresentation rep, Button btn, SquidSwitch sw)
        {
            // Cycles the density through -1, 0, 1, 2: starting from 2, (2 + 2) % 4 - 1 = -1, and
            // starting from -1, (-1 + 2) % 4 - 1 = 0. Any starting value from -1 to 2 stays within
            // this cycle.
            variable.viewDensity = (((variable.viewDensity + 1 + 1) % 4) - 1);
            UpdateDensityButtonTxt(variable.viewDensity, btn);

            // As with the iso button, the streamlines representation is turned on and applied
            // again with the new density.
            sw.IsToggled = true;
            SwitchToggled(manager, variable, rep, true);
        }

        /// <summary>
        /// Adds or removes one representation of one variable in the given GRIB manager. Dynamic
        /// stream is exclusive: turning it on removes it from every other variable in every loaded
        /// GRIB file.
        /// </summary>
        void SwitchToggled(DorroZaGribManager manager, Variable variable, VariableRepresentation rep, bool isOn)
        {
            if (isOn)
            {
                manager.AddDisplayedVariable(variable, rep);
                if (rep == VariableRepresentation.DynamicStream)
                {
                    foreach (DorroZaGribManager manager2 in SquidMultipleFiles.Instance.ListOfLoadedGribFiles.Values)
                    {
                        foreach (Variable variable2 in manager2.ListOfDisplay.Keys)
                        {
                            // Keeps only the pair that was just switched on; dynamic stream is
                            // removed from every other variable, both in this manager and in all
                            // other managers.
                            if (manager2 != manager || variable2 != variable)
                            {
                                manager2.RemoveDisplayedVariable(variable2, rep);
                            }
                        }
                    }
                }
            }
            else
            {
                // Turning a switch off removes only that representation; other representations of
                // the variable stay displayed.
                manager.RemoveDisplayedVariable(variable, rep);
            }
        }

        /// <summary>
        /// Shows or hides the routing file's input path to match the switch.
        /// </summary>
        void SwitchToggled(SquidRoutingFile file, bool isOn)
        {
            if (isOn)
            {
                file.ShowInputPath(true);
            }
            else
            {
                file.ShowInputPath(false);
            }
        }

        /// <summary>
        /// Passes the routing file and the switch state to SquidMultipleFiles.Track.
        /// </summary>
        void SwitchTrackToggled(SquidRoutingFile file, bool isOn)
        {
           SquidMultipleFiles.Instance.Track(file, isOn);
        }

        /// <summary>
        /// A variable is shown only when its representation list is non-null and non-empty.
        /// </summary>
        bool ShouldDisplay(Variable variable)
        {
            return variable.Representations != null && variable.Representations.Count > 0;
        }

        List<VariableRepresentation> GetReps(Variable variable)
        {
            return variable.Representations;
        }

        /// <summary>
        /// Maps the slider's 0 to 1 range onto alpha 0.3 to 1, so the overlay never drops below
        /// 30%. For example, slider 0.5 gives 0.5 * 0.7 + 0.3 = 0.65. The main page is then told to
        /// redraw with the new alpha.
        /// </summary>
        void AlphaChanged(object sender, EventArgs e)
        {
            Controller.SetAlpha((sldAlpha.Value) * (1 - 0.3) + 0.3);
            MainPage.Instance.UpdateAlpha();
        }

        /// <summary>
        /// After removing the selected file, the panel closes if no file is left selected.
        /// Otherwise it rebuilds for the new selection, whose name differs and so passes the
        /// rebuild check.
        /// </summary>
        void UnloadFile(object sender, EventArgs e)
        {
            SquidMultipleFiles.Instance.Remove(SquidMultipleFiles.Instance.SelectedFile);
            if (string.IsNullOrWhiteSpace(SquidMultipleFiles.Instance.SelectedFile))
            {
                ShowHide();
            }
            else
            {
                UpdateData();
            }
        }

        /// <summary>
        /// Moving the selection changes the file name, so UpdateData rebuilds the rows for the
        /// newly selected file.
        /// </summary>
        void PreviousFile(object sender, EventArgs e)
        {
            SquidMultipleFiles.Instance.MoveToPreviousLoadedFile();
            UpdateData();
        }

        void NextFile(object sender, EventArgs e)
        {
            SquidMultipleFiles.Instance.MoveToNextLoadedFile();
            UpdateData();
        }

        /// <summary>
        /// Files are saved first so the file handed to the share sheet reflects the current state.
        /// </summary>
        private void Share(object sender, EventArgs e)
        {
            SquidMultipleFiles.Instance.SaveFiles();
            XShareData.ShareFile(SquidMultipleFiles.Instance.SelectedFile);
        }
    }
}
