/*
 * Shows meteogram data for the current map location, drawn from every loaded GRIB manager.
 * OnAppearing reads the position and current step, then Precompute builds a Meteogram for each
 * variable and manager pair on background tasks. Back on the main thread it rebuilds the list of
 * variable rows and the GraphDisplay entries that the GraphView draws. Tapping a row selects its
 * display and slides out a tool menu; each tool handler changes the display's visual style, takes
 * colours from or returns them to a shared pool that starts with six, and redraws the graph. A
 * full-size overlay covers the view while data loads or while a phone is held in portrait.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FeedbackLibrary;
using Plugin.CurrentActivity;
using Plugin.Geolocator;
using Plugin.Permissions;
using SquidShared;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GaldeMex
{
    public partial class MeteogramPage : ContentView, IOnAppearing, ISubPage
	{
        ContentView overlay;
        Label overlayLabel;
        Image overlayImage;
        StackLayout stkVariables;
        ScrollView scrollVar;
        public ContentPage ParentPage { get; set; }
        #region UI elements
        List<SquidButton> tools = new List<SquidButton>();
        GraphDisplay selected;
        GraphView graph;
        /// <summary>
        /// Left offset of the graph. The layout lambdas below read it when constraints are
        /// evaluated, so changing it moves the graph's left edge and the floating button.
        /// </summary>
        double margin = 0;
        #endregion

        #region Graph elements
        bool isLoading = true;
        /// <summary>
        /// Two coordinates passed as a pair to GetMeteogram and to each row's Update. It is set in
        /// OnAppearing and must be set before UpdateInfo or Precompute run.
        /// </summary>
        Tuple<double, double> position;
        DateTime currentDate;
		#endregion

		/// <summary>
		/// Upper limit for the variables column width. The column is capped at half this view's
		/// width, so a 240-wide phone gets min(120, 140) = 120.
		/// </summary>
		double baseMargin = 0;
        ContentView detailView = new ContentView { BackgroundColor = Color.Silver, Padding = 0 };
        SquidButton colorTool;
        SquidButton barsTool;
        SquidButton plotTool;
        SquidButton noneTool;
        SquidButton numericTool;
        ImageButton floatingInfoButton;
        bool isLarge = true;

        Dictionary<string, Scale> scales = new Dictionary<string, Scale>();
        List<GraphDisplay> displays = new List<GraphDisplay>();
        bool isMenuVisible;

        public MeteogramPage()
        {
            if (Device.Idiom == TargetIdiom.Phone)
                baseMargin = 140;
            else
                baseMargin = 160;

            InitializeComponent();

            graph = new GraphView(displays);
            // The graph fills everything to the right of margin: x = margin and width = parent
            // width - margin.
            ContentBase.Children.Add(graph,
                Constraint.RelativeToParent(parent => margin),
                Constraint.RelativeToParent(parent => 0),
                Constraint.RelativeToParent(parent => parent.Width - margin),
                Constraint.RelativeToParent(parent => parent.Height));

            // A 16-wide strip that is shown in the compact layout. It matches margin = 16 in
            // SwitchView, so the graph starts just past it.
            ContentBase.Children.Add(detailView,
                Constraint.RelativeToParent(parent => 0),
                Constraint.RelativeToParent(parent => 0),
                Constraint.RelativeToParent(parent => 16),
                Constraint.RelativeToParent(parent => parent.Height));

            scrollVar = new ScrollView();
            stkVariables = new StackLayout();
            scrollVar.Content = stkVariables;
            scrollVar.BackgroundColor = Color.Silver;
            scrollVar.Padding = 5;
            scrollVar.Scrolled += (sender, e) => { HideMenu(); };
            // The column width uses this view's Width, not parent.Width, so it follows the same
            // Math.Min(Width / 2, baseMargin) rule as margin.
            ContentBase.Children.Add(scrollVar,
                Constraint.RelativeToParent(parent => 0),
                Constraint.RelativeToParent(parent => 0),
                Constraint.RelativeToParent(parent => Math.Min(Width / 2, baseMargin)),
                Constraint.RelativeToParent(parent => parent.Height));

            floatingInfoButton = new ImageButton();
            // The graph's Y is always 0, so x works out to margin - 16 and the 32-wide button
            // straddles the graph's left edge. The y lambda ignores its sibling and places the
            // button at half the parent height minus 20.
            ContentBase.Children.Add(floatingInfoButton,
                Constraint.RelativeToView(graph, (parent, sibling) => sibling.Y + sibling.X - 16),
                Constraint.RelativeToView(scrollVar, (parent, sibling) => parent.Height / 2 - 20),
                null, null);
            floatingInfoButton.Source = ImageSource.FromFile("close.png");
            floatingInfoButton.WidthRequest = 32;
            floatingInfoButton.HeightRequest = 32;
            floatingInfoButton.Rotation = 0;
            floatingInfoButton.Clicked += (sender, e) => { SwitchView(); };

            // All tool buttons are placed at 0,0 and are moved only through TranslationX/Y in
            // ShowMenu and HideMenu. Their order in tools (plot, bars, colors, numeric, none)
            // fixes their left-to-right order in the menu.
            SquidButton b = new SquidButton { Icon = "graph.png" };
            b.Clicked += GraphClicked;
            tools.Add(b);
            plotTool = b;
            ContentBase.Children.Add(b, Constraint.RelativeToParent(parent => 0), Constraint.RelativeToParent(parent => 0), null, null);

            b = new SquidButton { Icon = "bars.png" };
            b.Clicked += BarClicked;
            tools.Add(b);
            barsTool = b;
            ContentBase.Children.Add(b, Constraint.RelativeToParent(parent => 0), Constraint.RelativeToParent(parent => 0), null, null);

            b = new SquidButton { Icon = "colors.png" };
            b.Clicked += ColorsClicked;
            tools.Add(b);
            colorTool = b;
            ContentBase.Children.Add(b, Constraint.RelativeToParent(parent => 0), Constraint.RelativeToParent(parent => 0), null, null);

            b = new SquidButton { Icon = "numeric.png" };
            b.Clicked += NumericClicked;
            tools.Add(b);
            numericTool = b;
            ContentBase.Children.Add(b, Constraint.RelativeToParent(parent => 0), Constraint.RelativeToParent(parent => 0), null, null);

            b = new SquidButton { Icon = "none.png" };
            b.Clicked += NoneClicked;
            tools.Add(b);
            noneTool = b;
            ContentBase.Children.Add(b, Constraint.RelativeToParent(parent => 0), Constraint.RelativeToParent(parent => 0), null, null);

            // Slides the freshly added buttons to x = -100, off to the left, so the menu starts
            // hidden.
            HideMenu();
            graph.TimeChanged += TimeChanged;

            overlay = new ContentView();
            StackLayout stk = new StackLayout { VerticalOptions = LayoutOptions.Center };
            overlay.Content = stk;
            overlay.BackgroundColor = Color.FromHex("#357AB7");
            overlayLabel = new Label
            {
                TextColor = Color.White,
                FontSize = Constants.kFontMedium * 1.2,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                XAlign = TextAlignment.Center
            };
            overlayImage = new Image();
            stk.Children.Add(overlayImage);
            stk.Children.Add(overlayLabel);
            // Added last so it is drawn above the graph, the column and the tool buttons while it
            // is visible.
            ContentBase.Children.Add(overlay,
                Constraint.RelativeToParent(parent => 0),
                Constraint.RelativeToParent(parent => 0),
                Constraint.RelativeToParent(parent => parent.Width),
                Constraint.RelativeToParent(parent => parent.Height));

            // On every resize the overlay is re-evaluated for orientation, and in the large layout
            // margin is recomputed from the new width.
            SizeChanged += (sender, e) =>
            {
                PrepareOverlay();
                if (isLarge)
                    margin = Math.Min(Width / 2, baseMargin);
            };
        }

        void PrepareOverlay()
        {
            // A portrait phone takes precedence over loading: the rotate prompt is shown even
            // while data is still being prepared.
            if (Width < Height && Device.Idiom == TargetIdiom.Phone)
            {
                overlay.IsVisible = true;
                overlayImage.Source = ImageSource.FromFile("rotateDev.png");
                overlayLabel.Text = Translate.RotateDevice;
                // Rotates the image by -1000 degrees over 20 seconds.
                overlayImage.RelRotateTo(-1000, 20000);
            }
            else
            {
                if (isLoading)
                {
                    overlay.IsVisible = true;
                    overlayImage.Source = ImageSource.FromFile("loading.png");
                    overlayImage.RelRotateTo(-1000, 20000);
                    overlayLabel.Text = Translate.PreparingData;
                }
                else
                {
                    overlay.IsVisible = false;
                }
            }
        }

        /// <summary>
        /// Toggles between the large layout, with the variables column and a wide margin, and the
        /// compact layout, with the 16-wide strip. The button's rotation is 0 in the large layout
        /// and 45 in the compact one.
        /// </summary>
        void SwitchView()
        {
            isLarge = !isLarge;

            if (isLarge)
            {
                margin = Math.Min(Width / 2, baseMargin);
                scrollVar.IsVisible = true;
                detailView.IsVisible = false;
                floatingInfoButton.Rotation = 0;
                graph.Invalidate();
            }
            else
            {
                margin = 16;
                detailView.IsVisible = true;
                scrollVar.IsVisible = false;
                floatingInfoButton.Rotation = 45;
                graph.Invalidate();
            }
        }

        void TimeChanged(DateTime newDate)
        {
            currentDate = newDate;
            UpdateInfo();
        }

        /// <summary>
        /// Refreshes every row's readout for the stored position and currentDate. It runs after
        /// each style change and after every time change from the graph.
        /// </summary>
        void UpdateInfo()
        {
            foreach (GraphDisplay disp in displays)
            {
                disp.info.Update(InfoMode.AllVariables, position.Item1, position.Item2, currentDate);
            }
        }

        void GraphClicked(object sender, EventArgs e)
        {
            // Line and bar styles need a colour. The change is allowed only if the pool still has
            // one or the display already holds one; otherwise an alert is shown and the display is
            // cleared.
            if (selected.vstyle != VisualStyle.plot)
            {
                if ((availableColors.Count > 0) || selected.info.myColor != null)
                {
                    // Unlike the colour and numeric handlers, this does not call ClearDisplay on
                    // the selection first. A display switching between bar and plot therefore
                    // keeps its colour.
                    SwitchToGraphMode();
                    selected.info.Select(true);
                    selected.changeDate = DateTime.Now;
                    selected.vstyle = VisualStyle.plot;
                    // A display that already had a colour keeps it, so no second colour is taken
                    // from the pool.
                    if (selected.info.myColor == null)
                    {
                        selected.info.myColor = GetNextColor();
                    }
                    HideMenu();
                    UpdateInfo();
                    graph.Invalidate();
                }
                else
                {
                    ParentPage.DisplayAlert(Translate.AtMostSixOnGraph, Translate.AtMostSixDetail, "OK");
                    NoneClicked(sender, e);
                }
            }
        }

        void ColorsClicked(object sender, EventArgs e)
        {
            if (selected.vstyle != VisualStyle.colors)
            {
                // ClearDisplay runs before the new style is set, so a line or bar colour held by
                // this display goes back to the pool.
                SwitchToGraphMode();
                ClearDisplay(selected);
                selected.info.Select(true);
                selected.changeDate = DateTime.Now;
                selected.vstyle = VisualStyle.colors;
                HideMenu();
                UpdateInfo();
                graph.Invalidate();
            }
        }

        void NumericClicked(object sender, EventArgs e)
        {
            if (selected.vstyle != VisualStyle.numeric)
            {
                // Clears every non-numeric display first, so numeric rows are only ever shown
                // alongside other numeric rows.
                SwitchToNumericMode();
                ClearDisplay(selected);
                selected.info.Select(true);
                selected.changeDate = DateTime.Now;
                selected.vstyle = VisualStyle.numeric;
                HideMenu();
                UpdateInfo();
                graph.Invalidate();
            }
        }

        void BarClicked(object sender, EventArgs e)
        {
            if (selected.vstyle != VisualStyle.bar)
            {
                if ((availableColors.Count > 0) || selected.info.myColor != null)
                {
                    SwitchToGraphMode();
                    selected.info.Select(true);
                    selected.changeDate = DateTime.Now;
                    selected.vstyle = VisualStyle.bar;
                    if (selected.info.myColor == null)
                    {
                        selected.info.myColor = GetNextColor();
                    }
                    HideMenu();
                    UpdateInfo();
                    graph.Invalidate();
                }
                else
                {
                    ParentPage.DisplayAlert(Translate.AtMostSixOnGraph, Translate.AtMostSixDetail, "OK");
                    NoneClicked(sender, e);
                }
            }
        }

        /// <summary>
        /// Returns the selection's colour to the pool and sets its style to none. GraphClicked and
        /// BarClicked also use it as a fallback when the colour pool is empty.
        /// </summary>
        void NoneClicked(object sender, EventArgs e)
        {
            ClearDisplay(selected);
            HideMenu();
            UpdateInfo();
            graph.Invalidate();
        }

        /// <summary>
        /// Numeric displays cannot coexist with graph styles, so any numeric display is reset to
        /// none. Displays in other styles are left as they are.
        /// </summary>
        void SwitchToGraphMode()
        {
            foreach (GraphDisplay disp in displays)
            {
                if (disp.vstyle == VisualStyle.numeric)
                {
                    disp.vstyle = VisualStyle.none;
                    ClearDisplay(disp);
                }
            }
        }

        void SwitchToNumericMode()
        {
            foreach (GraphDisplay disp in displays)
            {
                if (disp.vstyle != VisualStyle.numeric)
                {
                    disp.vstyle = VisualStyle.none;
                    ClearDisplay(disp);
                }
            }
        }

        /// <summary>
        /// Deselects the display, sets its style to none, clears its manager's colour and returns
        /// its own colour to the pool. A second call finds myColor null and adds nothing, so the
        /// pool gets no duplicates. A display with null info is left untouched.
        /// </summary>
        void ClearDisplay(GraphDisplay disp)
        {
            if (disp.info != null)
            {
                disp.info.Select(false);
                disp.vstyle = VisualStyle.none;
                if (disp.info.man != null)
                    disp.info.man.managerColor = null;
                if (disp.info.myColor != null)
                {
                    availableColors.Add((Color)disp.info.myColor);
                    disp.info.myColor = null;
                }
            }
        }

        /// <summary>
        /// Returns one Scale per unit string, created on first use. Two variables both in "m/s"
        /// therefore share the same Scale instance.
        /// </summary>
        Scale GetScale(Variable vari)
        {
            string unit = vari.Unit;
            if (!scales.ContainsKey(unit))
            {
                scales.Add(unit, new Scale());
                scales[unit].unit = unit;
            }
            return scales[unit];
        }

        /// <summary>
        /// Takes the last colour in the list. Last throws on an empty list, so callers check
        /// availableColors.Count first. Returned colours are appended at the end, so the most
        /// recently freed colour is handed out next; on a fresh pool the first pick is Blue.
        /// </summary>
        Color GetNextColor()
        {
            Color c = availableColors.Last();
            availableColors.Remove(c);
            return c;
        }

        /// <summary>
        /// Starts with six colours, which limits how many displays can hold a line or bar colour at
        /// once.
        /// </summary>
        List<Color> availableColors = new List<Color>
        {
            Color.Aqua.AddLuminosity(-0.2),
            Color.Fuchsia,
            Color.Purple,
            Color.Red,
            Color.Green,
            Color.Blue
        };

        #region Precompute
        /// <summary>
        /// Order matters: the overlay is shown first, and position and currentDate must be set
        /// before Precompute reads them. Nothing here sets isLoading back to true, so after the
        /// first load the overlay reappears only for portrait phones.
        /// </summary>
        public void OnAppearing()
        {
            PrepareOverlay();
            position = MainPage.Instance.glView.GetLocation();
            currentDate = SquidMultipleFiles.Instance.CurrentStep.Value;

            Precompute();
        }

        public async void Precompute()
        {
            // Maps each variable to the distinct managers that offer it. A variable present in two
            // loaded files gets one entry listing both managers.
            Dictionary<Variable, List<DorroZaGribManager>> allVars = new Dictionary<Variable, List<DorroZaGribManager>>();

            foreach (DorroZaGribManager man in SquidMultipleFiles.Instance.ListOfLoadedGribFiles.Values)
            {
                foreach (Variable vari in man.ListOfAvailableVariable)
                {
                    if (!allVars.ContainsKey(vari))
                        allVars.Add(vari, new List<DorroZaGribManager>());
                    if (!allVars[vari].Contains(man))
                        allVars[vari].Add(man);
                }
            }

            Dictionary<Tuple<Variable, DorroZaGribManager>, Meteogram> precomputed = new Dictionary<Tuple<Variable, DorroZaGribManager>, Meteogram>();
            // Keeps only variables with a non-null Active marked isOkForSquidMobile, ordered by
            // DisplayIndex. The same ordered list drives both the computation and the row order.
            var orderedSet = allVars.Keys.Where(t => t.Active != null && t.Active.isOkForSquidMobile).OrderBy(t => t.Active.DisplayIndex).ToList();

            foreach (Variable vari in orderedSet)
            {
                // Each meteogram is computed on a background task and awaited before the next
                // starts, so the pairs are computed one at a time and in order.
                foreach (DorroZaGribManager man in allVars[vari])
                    precomputed.Add(new Tuple<Variable, DorroZaGribManager>(vari, man), await Task.Factory.StartNew(() => { return man.GetMeteogram(position.Item1, position.Item2, vari, man.ListOfSteps); }));
            }

            // UI changes must happen on the main thread, so the list rebuild runs here after all
            // computation is done.
            Device.BeginInvokeOnMainThread(() =>
            {
                // Shown again: the variables of the previous showing give their colours back.
                foreach (GraphDisplay disp in displays.Where(t => t.info.myColor != null))
                    availableColors.Add((Color)disp.info.myColor);
                displays.Clear();
                stkVariables.Children.Clear();
                foreach (Variable vari in orderedSet)
                {
                    foreach (DorroZaGribManager man in allVars[vari])
                    {
                        // Tuple compares its items by value, so a newly built key finds the stored
                        // entry.
                        Meteogram met = precomputed[new Tuple<Variable, DorroZaGribManager>(vari, man)];

                        // A row starts selected and coloured only if its manager already has
                        // displays for the variable and a colour is still free. Once the pool is
                        // empty, later rows start unselected.
                        bool managed = man.ListOfDisplay.ContainsKey(vari) && (man.ListOfDisplay[vari].Count > 0) && (availableColors.Count > 0);

                        // Init Meteogram.
                        VariableInfoView infoView = new VariableInfoView();
                        infoView.Bind(vari, man, false);
                        GraphDisplay myDisp = new GraphDisplay(infoView, met, managed, GetScale(vari));
                        displays.Add(myDisp);
                        stkVariables.Children.Add(infoView);
                        if (managed)
                            infoView.myColor = GetNextColor();
                        infoView.Update(InfoMode.AllVariables, position.Item1, position.Item2, currentDate);
                        var gestureRecognizer = new TapGestureRecognizer();
                        // The closure captures this row's own display, so each tap selects the
                        // matching GraphDisplay.
                        gestureRecognizer.Tapped += (s, e) =>
                        {
                            Select(myDisp);
                        };
                        infoView.GestureRecognizers.Add(gestureRecognizer);
                        infoView.Select(managed);
                    }
                }
                graph.Invalidate();
                // Cleared before PrepareOverlay so the loading overlay is hidden now that the rows
                // exist.
                isLoading = false;
                PrepareOverlay();
                precomputed = null;
            });
        }
        #endregion

        #region Menu Animation
        /// <summary>
        /// Tapping the selected row while its menu is open hides the menu. Tapping any other row,
        /// or any row while the menu is closed, selects it and shows the menu.
        /// </summary>
        void Select(GraphDisplay myDisp)
        {
            if (isMenuVisible == false || selected != myDisp)
            {
                selected = myDisp;
                ShowMenu();
            }
            else
            {
                HideMenu();
            }
        }

        async void ShowMenu()
        {
            isMenuVisible = true;
            int spacing = 10;
            // Tablet layout: the first button sits 10 past the margin and later ones step by 48 +
            // 10. With margin 160 the buttons land at x = 170, 228, 286 and so on.
            double newX = margin + spacing;

            if (Device.Idiom == TargetIdiom.Phone)
            {
                // Phones use tighter spacing and start 40 left of the margin, so the menu overlaps
                // the column edge.
                spacing = 1;
                newX = margin - 40;
            }
            // Converts the row's position in the scrolled list to view coordinates (row Y minus
            // scroll offset), then centres the menu on the row's middle, offset by 20. This is why
            // scrolling hides the menu.
            double newY = selected.info.Y - scrollVar.ScrollY + selected.info.Height / 2 - 20;

            foreach (SquidButton but in tools)
            {
                but.IsVisible = true;
                // Bars are hidden for "deg" units, and colours are hidden when the variable has no
                // gradient. The current style's own button is hidden next, and a tool whose
                // keyword is missing from chartMode is hidden last, overriding the earlier rules.
                if (but == barsTool)
                    but.IsVisible = selected.info.vari.Unit != "deg";
                if (but == colorTool)
                    but.IsVisible = selected.info.vari.GetGradient() != null;
                switch (selected.vstyle)
                {
                    case VisualStyle.bar:
                        if (but == barsTool)
                            but.IsVisible = false;
                        break;
                    case VisualStyle.colors:
                        if (but == colorTool)
                            but.IsVisible = false;
                        break;
                    case VisualStyle.plot:
                        if (but == plotTool)
                            but.IsVisible = false;
                        break;
                    case VisualStyle.none:
                        if (but == noneTool)
                            but.IsVisible = false;
                        break;
                    case VisualStyle.numeric:
                        if (but == numericTool)
                            but.IsVisible = false;
                        break;
                }

                var chartMode = selected.info.vari.Active.chartMode;
                if (but == barsTool && !chartMode.Contains("histogram"))
                    but.IsVisible = false;
                if (but == colorTool && !chartMode.Contains("color"))
                    but.IsVisible = false;
                if (but == plotTool && !chartMode.Contains("line"))
                    but.IsVisible = false;
                if (but == numericTool && !chartMode.Contains("numeric"))
                    but.IsVisible = false;

                // Y is set directly on every button, hidden ones included, so HideMenu can keep
                // each button's current Y as it slides the button out.
                but.TranslationY = newY;
                if (but.IsVisible)
                {
                    // Android sets X directly; other platforms animate to the new position.
                    if (Device.OS == TargetPlatform.Android)
                        but.TranslationX = newX;
                    else
                        but.TranslateTo(newX, newY);
                    newX += 48 + spacing;
                }
            }
        }

        /// <summary>
        /// Slides each tool to x = -100, off the left edge, keeping its current Y.
        /// </summary>
        void HideMenu()
        {
            isMenuVisible = false;
            foreach (SquidButton but in tools)
                but.TranslateTo(-100, but.TranslationY);
        }
		#endregion
    }
}
