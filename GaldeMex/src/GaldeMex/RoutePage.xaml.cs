/*
 * Edits the shared Controller.PathEdit route state through a modal route-setup view. When the
 * route has fewer than two points, the view lists saved routes and previous routing files for
 * selection. Otherwise it unlocks departure time, time step, wind and current models and the mail
 * option. The constructor fills the time-step picker before UpdateData, so UpdateData can select
 * an entry, and wires the model pickers to write the chosen model back. Saving checks for a polar
 * and a wind model, stores the route, copies the picked date and step into PathEdit, starts the
 * computation and closes the modal.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SquidShared;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace GaldeMex
{
	public partial class RoutePage : ContentView, ISubPage, IViewWithSaveClose
	{

		#region ISubPage members
		public ContentPage ParentPage { get; set; }
		#endregion

		/// <summary>
		/// Assigned by the constructor, so it holds the most recently built view.
		/// </summary>
		private static RoutePage _instance;
		public static RoutePage Instance
		{
			get
			{
				return _instance;
			}
		}

        /// <summary>
        /// The picker items are built from these lists in the same order, so a picker's
        /// SelectedIndex is also the index into its list.
        /// </summary>
        List<SquidShared.Model> AvailableSeaModels = new List<SquidShared.Model>();
        List<SquidShared.Model> AvailableWindModels = new List<SquidShared.Model>();


		public RoutePage()
		{
			_instance = this;
			InitializeComponent();

            lblStart.Text = Translate.Departure + " (" + SquidPreferences.Instance.GetString(PreferenceItem.Key_TimeMode) + ")";

            Controller.PathEdit.LoadPolars();
            // Entry i stands for (i+1)*30 minutes, which UpdateData and GenericSave rely on when
            // converting to and from seconds.
            pckTimeSteps.Items.Add("30min");
            pckTimeSteps.Items.Add("60min");
            pckTimeSteps.Items.Add("90min");
            pckTimeSteps.Items.Add("120min");

			UpdateData();

            UpdateRouteList();

            pckModelCurrentName.SelectedIndexChanged += (sender, e) => { UpdateModelSea(); };
            
            pckModelWindName.SelectedIndexChanged += (sender, e) => { UpdateModelWind(); };

            // UpdateData has already guaranteed that start has a value no earlier than now, so
            // reading Value here is safe from a null start.
            DateTime date = ConversionUnits.ConvertUTCDateToView(Controller.PathEdit.start.Value);
            
            dtPick.Date = date.Date;
            tmPick.Time = date.TimeOfDay;
            swtMail.IsToggled = Controller.PathEdit.isMail;
            
            RefreshPolar();
            
            // Only the exact string "true" shows and enables the Iridium save button.
            if (SquidPreferences.Instance.GetString(PreferenceItem.Key_EnableIridium) == "true")
                btnSaveIridium.IsEnabled = btnSaveIridium.IsVisible = true;
            else
                btnSaveIridium.IsEnabled = btnSaveIridium.IsVisible = false;
        }

        public void RefreshPolar()
        {
            txtPolar.Text = Translate.Parameters + Controller.PathEdit.ParametersSummary();
        }

        public void UpdateRouteList()
        {
            // Both stacks are cleared first so that repeated calls, as from GoBackToRoute, do not
            // duplicate entries.
            stkViewSearch.Children.Clear();
            stkViewOld.Children.Clear();

            // Queries
            foreach (Route r in Route.All.OrderByDescending(t=>t.LastUsed))
            {
                this.AddNewViewInStack(r);
            }

            foreach(var route in Controller.PathEdit.GetFiles()) {
                this.AddPreviousRouteInStack(route);
            }
        }

        private void AddNewViewInStack(Route route)
        {
            RouteView rv = new RouteView()
            {
                BindingContext = route
            };

            stkViewSearch.Children.Add(rv);
        }

        private void AddPreviousRouteInStack(SquidRoutingFile route) {
            RouteFileView rv = new RouteFileView() {
                BindingContext = route
            };

            stkViewOld.Children.Add(rv);
        }

		public void UpdateData()
		{         
            // The start time must not be in the past
            if (!Controller.PathEdit.start.HasValue || Controller.PathEdit.start.Value < DateTime.UtcNow)
                Controller.PathEdit.start = DateTime.UtcNow;
  
			// The timestep is in seconds, so 3600 gives 3600/1800 - 1 = 1, the "60min" entry, and
			// 1800 gives 0.
			pckTimeSteps.SelectedIndex = Controller.PathEdit.timestep / 1800 - 1;

            // Switch between edit mode and selection mode
            if (Controller.PathEdit.current == null || Controller.PathEdit.current.Count < 2)
            {
                RouteParams.InputTransparent = true;
                RouteParams.Opacity = 0.3;

                RouteSelection.IsVisible = true;
            }
            else
            {
                RouteParams.InputTransparent = false;
                RouteParams.Opacity = 1;

                RouteSelection.IsVisible = false;

                UpdateAvailableModels();
            }
            
            entName.Text = Controller.PathEdit.routeName;

			// Falls back to a default name when the route has none.
			if (entName.Text == null)
				entName.Text = Translate.NewPath;

		}

        private void UpdateAvailableModels()
        {
            // The current models are captured before the lists are rebuilt, so their positions can
            // be found in the new lists.
            Model seaModel = Controller.PathEdit.seaModel;
            Model windModel = Controller.PathEdit.windModel;

            AvailableSeaModels = Controller.PathEdit.GetAvailableModels(VariableRepresentation.Current);
            AvailableWindModels = Controller.PathEdit.GetAvailableModels(VariableRepresentation.Barb);

            // The wind picker is always refilled, while the sea picker is refilled only when
            // current models exist.
            pckModelWindName.Items.Clear();
            foreach (Model m in AvailableWindModels)
                pckModelWindName.Items.Add(m.CleanName);


            if (AvailableSeaModels.Count == 0)
            {
                SeaModelHolder.IsVisible = false;
                Controller.PathEdit.seaModel = null;
            }
            else
            {
                SeaModelHolder.IsVisible = true;
                pckModelCurrentName.Items.Clear();
                foreach (Model m in AvailableSeaModels)
                    pckModelCurrentName.Items.Add(m.CleanName);

                // A previous sea model is kept only if it is still available; otherwise it is
                // cleared.
                if (AvailableSeaModels.Contains(Controller.PathEdit.seaModel))
                    pckModelCurrentName.SelectedIndex = AvailableSeaModels.IndexOf(seaModel);
                else
                    Controller.PathEdit.seaModel = null;
            }

            // Without a matching wind model the selection is cleared, which later makes
            // GenericSave refuse to compute.
            if (AvailableWindModels.Count == 0 || !AvailableWindModels.Contains(Controller.PathEdit.windModel))
            {
                Controller.PathEdit.windModel = null;
            }
            else
                pckModelWindName.SelectedIndex = AvailableWindModels.IndexOf(windModel);
        }

        private void UpdateModelWind()
        {
            try
            {
                // SelectedIndex is -1 after the items are cleared or after RemoveSea, so indexing
                // throws, and the catch turns that into no model.
                Controller.PathEdit.windModel = AvailableWindModels[pckModelWindName.SelectedIndex];
            }
            catch
            {
                Controller.PathEdit.windModel = null;
            }
        }

        private void UpdateModelSea()
        {
            try
            {
                Controller.PathEdit.seaModel = AvailableSeaModels[pckModelCurrentName.SelectedIndex];
            }
            catch
            {
                Controller.PathEdit.seaModel = null;
            }
        }


        private void NameChanged(object sender, EventArgs args)
        {
            Controller.PathEdit.routeName = entName.Text;
        }

        private void GetHelp(object sender, EventArgs e)
        {
            Device.OpenUri(new Uri(Translate.URLHelp));

        }

        #region IViewWithSaveClose implementation

        /// <summary>
        /// Always reports success; saving is done by the Save buttons instead.
        /// </summary>
        public bool SaveView()
        {
            return true;
        }

        #endregion


        /// <summary>
        /// Missing polar or wind model shows an alert and stops before anything is saved or
        /// computed.
        /// </summary>
        private void GenericSave(bool useIridium)
        {
            // Checks
            if (String.IsNullOrEmpty(Controller.PathEdit.polarName))
            {
                ParentPage.DisplayAlert(Translate.Attention, "Please select a polar in the Parameters section.", Translate.OK);
                return;
            }

            if (Controller.PathEdit.windModel == null)
            {
                ParentPage.DisplayAlert(Translate.Attention, "Please select a wind model.", Translate.OK);
                return;
            }

            // Save route and compute it
            Controller.PathEdit.SaveRoute();

            // The local date and time of day are combined and converted to UTC. Start and timestep
            // are written after SaveRoute but before ComputeRoute, so the computation sees the
            // picked values.
            Controller.PathEdit.start = ConversionUnits.ConvertViewDateToUTC(dtPick.Date.Date.Add(tmPick.Time));
            // This inverts the conversion in UpdateData; index 2 gives 3*30*60 = 5400 seconds.
            Controller.PathEdit.timestep = (pckTimeSteps.SelectedIndex + 1) * 30 * 60;
            Controller.PathEdit.ComputeRoute(useIridium);

            Navigation.PopModalAsync();
        }
        private void Save(object sender, EventArgs e)
        {
            this.GenericSave(false);
        }

        private void SaveIridium(object sender, EventArgs e)
        {
            this.GenericSave(true);
        }

        private void NewRoute(object sender, EventArgs e)
        {
            // The route is reset, then the main page switches to route editing.
            Controller.PathEdit.NewRoute();
            ModifyRoute();
        }

        public void ModifyRoute()
        {
            // The main page enters edit mode, and this modal is closed so the map is reachable.
            MainPage.Instance.SetMode(SquidMode.RouteEdit, false);
            Navigation.PopModalAsync();
        }

        void GoBackToRoute(object sender, EventArgs e)
        {
            // The current route is saved before a new one is started. The form and both lists are
            // then refreshed to show the reset state.
            Controller.PathEdit.SaveRoute();
            Controller.PathEdit.NewRoute();
            this.UpdateData();
            this.UpdateRouteList();
        }

        void EditRoute(object sender, EventArgs e)
        {
            ModifyRoute();
        }

        void ModifySettings(object sender, EventArgs e)
        {
            SquidPage.Show(ParentPage, new PolarPage(), Translate.RoutingParameters, Translate.OK);
        }

        void RemoveSea(object sender, EventArgs e)
        {
            Controller.PathEdit.seaModel = null;
            // Setting -1 clears the picker; if the index changes, SelectedIndexChanged runs
            // UpdateModelSea, whose catch also leaves the sea model null.
            pckModelCurrentName.SelectedIndex = -1;
        }

        void SwitchMail(object sender, EventArgs e)
        {
            // Mirrors the switch state into the route settings immediately, independent of saving.
            Controller.PathEdit.isMail = swtMail.IsToggled;
        }
    }
}
