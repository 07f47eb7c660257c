/*
 * Drives the modal screen where a weather download query is built, saved, downloaded or reloaded,
 * and where saved queries and their files are listed. Every control handler writes into
 * Controller.CurrentQuery and then usually calls UpdateDisplay, which re-renders the whole form
 * through LoadQuery. The model picker's items are rebuilt only when the query's area changes, and
 * their positions match AvailableModels, so a picker index is used directly as a list index. The
 * isQueryLoaded flag is false while LoadQuery runs, so picker changes made by the code during a
 * reload are not mistaken for user choices. The chosen step preset and the mail compression
 * setting are stored in preferences and restored when the page is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SquidShared;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.IO;

namespace GaldeMex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GribPage : ContentView, ISubPage, IViewWithSaveClose
    {
        /// <summary>
        /// Models offered for the current area, in the same order as the picker items; rebuilt by
        /// UpdateAvailableModels.
        /// </summary>
        List<Model> AvailableModels = new List<Model>();

        /// <summary>
        /// False while LoadQuery is filling the controls, so UpdateModelInQuery ignores the picker
        /// events this causes.
        /// </summary>
        private bool isQueryLoaded = false;
        /// <summary>
        /// Set when no model covers the area; the warning is then shown and the action buttons are
        /// hidden.
        /// </summary>
        private bool isNoModelMode = false;
        /// <summary>
        /// Passed on to the area editor when the user asks to edit the area.
        /// </summary>
        private bool isGeneratedArea = false;
        private static GribPage _instance;
        /// <summary>
        /// Area used the last time the model list was built; a null value forces the first build.
        /// </summary>
        Area oldBox = null;

        // used to store references to the switches to be able to reset them to zero when clicked
        // on the select all.
        private Dictionary<int, Switch> StepSwitchDic = new Dictionary<int, Switch>();

        /// <summary>
        /// Page used to show alerts and sub pages, so it must be set before any handler that shows
        /// them runs.
        /// </summary>
        public ContentPage ParentPage { get; set; }

        /// <summary>
        /// Returns the page built most recently, because each constructor call overwrites the
        /// static field.
        /// </summary>
        public static GribPage Instance
        {
            get { return _instance; }
        }

        public GribPage(bool inGeneratedArea)
        {
            _instance = this;
            isGeneratedArea = inGeneratedArea;
            this.InitializeComponent();

            // When auto download is supported, its warning is shown only while the auto download
            // switch is on.
            if (!Controller.ShouldAutoDownload())
                stkAutoDownload.IsVisible = false;
            else
            {
                lblWarningAuto.IsVisible = false;
                swtAutoDownload.Toggled += delegate(object sender, ToggledEventArgs e)
                {
                    lblWarningAuto.IsVisible = swtAutoDownload.IsToggled;
                };
            }

            // use the opportunity to set buttons colors
            foreach (Layout<Xamarin.Forms.View> st1 in stackStepsButtons.Children)
            {
				// Assumes every child of stackStepsButtons is a StackLayout whose children are all
				// Buttons; the same layout is relied on by SelectAll, Select and Steps.
				foreach (Xamarin.Forms.View st2 in (st1 as StackLayout).Children)
				{
					var btn = st2 as Button;
					btn.BackgroundColor = Constants.kMainColorDarkColor;
					btn.TextColor = Color.White;
					btn.WidthRequest = 60;
					btn.FontAttributes = FontAttributes.Bold;
				}
            }
            // The stored value is the text "true" or "false", written by SwitchCompression.
            swtCompression.IsToggled = SquidPreferences.Instance.GetString(PreferenceItem.Key_MailCompression) == "true";

            UpdateDisplay();
            UpdateQueryList();

            // Subscribed after the first UpdateDisplay, so the picker changes made by that first
            // load do not reach this handler.
            pckModelName.SelectedIndexChanged += (sender, e) =>
            {
                UpdateModelInQuery();
            };



            // Runs last because the step presets read CurrentQuery.model, which the first
            // LoadQuery may have just set.
            BackToPreviousDisplay();

        }
        private void BackToPreviousDisplay()
        {
            // Any exception, for example when the current query has no model, is ignored and the
            // step buttons keep their default colors.
            try
            {
                switch (SquidPreferences.Instance.GetString(PreferenceItem.Key_SelectedSteps))
                {
                    case "24":
                        Select(24, twentyfour);
                        break;
                    case "48":
                        Select(48, fortyeight);
                        break;
                    case "72":
                        Select(72, seventytwo);
                        break;
                    case "all":
                        SelectAll(all);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception)
            {
            }
        }
        private void GetHelp(object sender, EventArgs e)
        {
            Device.OpenUri(new Uri(Translate.URLHelp));
        }

        public void UpdateQueryList()
        {
            stkViewSearch.Children.Clear();
            // Most recently used queries come first; the stack is cleared first so repeated calls
            // do not add duplicates.
            foreach (var query in ISquidTable<Query>.All.OrderByDescending(t => t.LastUsed))
            {
                AddNewViewInStack(query);
            }
        }

        public void UpdateDisplay()
        {
            // Mail delivery controls are dimmed and disabled when the shared email setting matches
            // this fixed value.
            if (CommonParam.Instance.EMAIL == "freeapp@mail.example")
            {
                stkGBMail.IsEnabled = false;
                stkGBMail.Opacity = 0.2;
                swtMail.IsEnabled = false;
            }
            else
            {
                stkGBMail.IsEnabled = true;
                stkGBMail.Opacity = 1;
                swtMail.IsEnabled = true;
            }


			if (SquidPreferences.Instance.GetString(PreferenceItem.Key_EnableIridium) == "true")
			{
				btnDownloadIridium.IsEnabled = true;
				btnDownloadIridium.IsVisible = true;
			}
			else
			{
				btnDownloadIridium.IsEnabled = false;
				btnDownloadIridium.IsVisible = false;
			}

            // Every display refresh reloads the full current query into the controls.
            LoadQuery(Controller.CurrentQuery);
        }

        /// <summary>
        /// if there is a change in the model name, we need to refresh
        /// the bounding box and the variables too
        /// </summary>
        void UpdateModelInQuery()
        {
            // Picker changes made during LoadQuery are ignored here, because they come from code
            // and not from the user.
            if(isQueryLoaded)
            {
                var oldmodel = Controller.CurrentQuery.model;
                try
                {
                    // A SelectedIndex of -1 makes the indexer throw, and the catch then clears the
                    // model.
                    Controller.CurrentQuery.model = AvailableModels[pckModelName.SelectedIndex];
                }
                catch
                {
                    Controller.CurrentQuery.model = null;
                }
                // When the model is different, the variables and steps are reset to everything the
                // new model offers, or emptied if there is no model.
                if( oldmodel != Controller.CurrentQuery.model)
                {
                    if (Controller.CurrentQuery.model != null)
                    {
						Controller.CurrentQuery.Variables = Controller.CurrentQuery.model.Variables.ToList();
						Controller.CurrentQuery.Steps = String.Join(", ", Controller.CurrentQuery.model.StepList);
                    }
                    else
                    {
                        Controller.CurrentQuery.Variables = new List<Variable>();
                        Controller.CurrentQuery.Steps = null;
                    }
					UpdateDisplay();
                }
            }
        }

        private void AddNewViewInStack(Query query)
        {
            stkViewSearch.Children.Add(new QueryView { BindingContext = query });
        }

        /// <summary>
        /// Validates and saves the query, stores the auto download settings if that switch is on,
        /// then starts a download without Iridium; returns false only when validation fails.
        /// </summary>
        public bool SaveView()
        {
            if (!Controller.SaveQuery())
            {
                ParentPage.DisplayAlert(Translate.Attention, Translate.Pleasefillalllines, Translate.OK);
                return false;
            }

            if (swtAutoDownload.IsToggled)
            {
                Controller.SaveAutoDownloadParams();
            }

            Controller.DownloadQuery(Controller.CurrentQuery, false);
            return true;
        }

        /// <summary>
        /// Also called from BackToPreviousDisplay with the all button as sender and no event args.
        /// </summary>
        void SelectAll(object sender, EventArgs args = null)
        {
            SquidPreferences.Instance.SetPref(PreferenceItem.Key_SelectedSteps, "all");
            SquidPreferences.Instance.SavePrefs();
            foreach (Layout<Xamarin.Forms.View> l in stackStepsButtons.Children)
            {
                foreach (Xamarin.Forms.View l2 in (l as StackLayout).Children)
                {
                    (l2 as Button).BackgroundColor = Color.LightGray;
                }
            }
			(sender as Button).BackgroundColor = Constants.kMainColorDarkColor;

            // Turns on every switch stored in StepSwitchDic.
            foreach (int h in StepSwitchDic.Keys)
            {
                StepSwitchDic[h].IsToggled = true;
            }
            // Joins all of the model's steps, for example 0, 3 and 6 give "0, 3, 6".
            Controller.CurrentQuery.Steps = String.Join(", ", Controller.CurrentQuery.model.StepList.ToList());
            UpdateDisplay();
        }

        /// <summary>
        /// Keeps the model's steps that are at or below hours. For example StepList {0, 6, 12, 30}
        /// with hours 24 gives "0, 6, 12". The comma is left out only before the element at index
        /// 0.
        /// </summary>
        void Select(int hours, object sender)
        {
            foreach (Layout<Xamarin.Forms.View> l in stackStepsButtons.Children)
            {
                foreach (Xamarin.Forms.View l2 in (l as StackLayout).Children)
                {
                    (l2 as Button).BackgroundColor = Color.LightGray;
                }
            }
            (sender as Button).BackgroundColor = Constants.kMainColorDarkColor;
            // Saved as text so BackToPreviousDisplay can restore the same preset next time.
            SquidPreferences.Instance.SetPref(PreferenceItem.Key_SelectedSteps, hours.ToString());
			SquidPreferences.Instance.SavePrefs();

            var steps = Controller.CurrentQuery.model.StepList.ToList();
            Controller.CurrentQuery.Steps = "";
            for(var i = 0; i < steps.Count; i++)
            {
                var st = steps[i];
                if (st <= hours)
                    if(i == 0)
                        Controller.CurrentQuery.Steps += st.ToString();
                    else
                        Controller.CurrentQuery.Steps += ", " + st.ToString();

            }
            UpdateDisplay();
        }

        void Select24(object sender, EventArgs args)
        {
            Select(24, sender);
        }

        void Select48(object sender, EventArgs args)
        {
            Select(48, sender);
        }

        void Select72(object sender, EventArgs args)
        {
            Select(72, sender);
        }

        void EditArea(object sender, EventArgs args)
        {
            // Opens the area editor on the main page and then closes this modal.
            MainPage.Instance.ShowAreaEditor(isGeneratedArea);
            Navigation.PopModalAsync();
        }

        void Variables(object sender, EventArgs args)
        {
            // Variables can only be chosen once a model is selected in the picker.
            if (pckModelName.SelectedIndex != -1)
                SquidPage.Show(this.ParentPage, new VariablesPage(), Translate.Selectyourvariables, Translate.OK);
            else
            {
                this.ParentPage.DisplayAlert(Translate.Attention, Translate.Pleasechooseamodelbefore, Translate.OK);
            }
        }

        void Steps(object sender, EventArgs args)
        {
            // Greys every preset button and highlights the custom steps button that raised the
            // event.
            foreach (Layout<Xamarin.Forms.View> l in stackStepsButtons.Children)
            {
                foreach (Xamarin.Forms.View l2 in (l as StackLayout).Children)
                {
                    (l2 as Button).BackgroundColor = Color.LightGray;
                }
            }
			(sender as Button).BackgroundColor = Constants.kMainColorDarkColor;
            if (pckModelName.SelectedIndex != -1)
            {
                SquidPage.Show(this.ParentPage, new StepsPage(ParentPage), Translate.Selectyoursteps, Translate.OK);
            }
            else
            {
                this.ParentPage.DisplayAlert(Translate.Attention, Translate.Pleasechooseamodelbefore, Translate.OK);
            }
            // Not awaited, so the fade runs in the background while the steps page is open.
            LoadingScreen();
        }

        /// <summary>
        /// Dims the view to half opacity and fades it back to full over 7000 ms; IsEnabled is set
        /// back to true straight away, so the view stays usable during the fade.
        /// </summary>
        async Task LoadingScreen()
        {
            IsEnabled = false;
            Opacity = 0.5;
            IsEnabled = true;

            await this.FadeTo(1, 7000);
        }

        void SwitchMail(object sender, EventArgs args)
        {
            // The compression row is shown only while mail delivery is on.
            Controller.CurrentQuery.isMail = (sender as Switch).IsToggled;
            if((sender as Switch).IsToggled)
            {
                stkCompression.IsVisible = true;
            }
            else
            {
                stkCompression.IsVisible = false;
            }
        }

        void SwitchCompression(object sender, EventArgs args)
        {
            // Saved as the text "true" or "false", which the constructor reads back into
            // swtCompression.
            if ((sender as Switch).IsToggled)
                SquidPreferences.Instance.SetPref(PreferenceItem.Key_MailCompression, "true");
            else
                SquidPreferences.Instance.SetPref(PreferenceItem.Key_MailCompression, "false");
            SquidPreferences.Instance.SavePrefs();
            Controller.CurrentQuery.isCompressed = (sender as Switch).IsToggled;
        }

        void NameChanged(object sender, EventArgs args)
        {
            Controller.CurrentQuery.Name = entName.Text;
        }

        void Save(object sender, EventArgs args)
        {
            // A name is required here, unlike for Download, because a saved query is listed by
            // name.
            if (entName.Text == null || entName.Text.Trim() == "")
            {
                ParentPage.DisplayAlert(Translate.Attention, Translate.Ifyouwanttosavethequerypleasegiveitaname, Translate.OK);
                return;
            }

            // Only saves and refreshes the list; no download is started.
            if (!Controller.SaveQuery())
            {
                ParentPage.DisplayAlert(Translate.Attention, Translate.Pleasefillalllines, Translate.OK);
                return;
            }

            if (swtAutoDownload.IsToggled)
            {
                Controller.SaveAutoDownloadParams();
            }

            UpdateQueryList();
        }

        /// <summary>
        /// Shared by Download and DownloadIridium; validates, saves auto download settings if that
        /// switch is on, starts the download and closes the modal.
        /// </summary>
        private void DownloadGeneric(bool withIridium)
        {
            if (!Controller.SaveQuery())
            {
                ParentPage.DisplayAlert(Translate.Attention, Translate.Pleasefillalllines, Translate.OK);
                return;
            }

            if (swtAutoDownload.IsToggled)
            {
                Controller.SaveAutoDownloadParams();
            }

            Controller.DownloadQuery(Controller.CurrentQuery, withIridium);
			try
			{
				Navigation.PopModalAsync();
			}
			catch
			{
				// the page may already be popped
			}
        }

        public void Download(object sender, EventArgs args)
        {
            DownloadGeneric(false);
        }

        public void DownloadIridium(object sender, EventArgs args)
        {
            DownloadGeneric(true);
        }

        /// <summary>
        /// Asks for confirmation, deletes the file and refreshes the list; any exception is
        /// ignored.
        /// </summary>
        public async void DeleteGrib(GribFile file)
        {
            try
            {
                bool answer = await ParentPage.DisplayAlert(Translate.Attention, Translate.Areyoucertain, Translate.YES, Translate.NO);
                if (answer == true)
                {
                    Controller.DeleteGrib(file);
                    UpdateQueryList();
                }
            }
            catch { }
        }

        /// <summary>
        /// Loads the file and closes this modal; any exception is ignored.
        /// </summary>
        public void PlayGrib(GribFile file)
        {
            try
            {
                Controller.LoadGrib(file);
                Navigation.PopModalAsync();
            }
            catch { }
        }

        public void ShareGrib (GribFile file)
        {
			// The file is expected in Constants.GribPath under its stored filename.
			XShareData.ShareFile(Path.Combine(Constants.GribPath, file.filename));
        }

        /// <summary>
        /// Asks for confirmation because files tied to the query are deleted with it.
        /// </summary>
        public async void DeleteQuery(Query query)
        {
            bool answer = await ParentPage.DisplayAlert(Translate.Attention, Translate.AreyoucertainAllcorrespondingGribswillbelost, Translate.YES, Translate.NO);
            if (answer == true)
            {
                Controller.DeleteQuery(query);
                UpdateQueryList();
            }
        }

        /// <summary>
        /// Works on the result of Controller.CopyQuery, not on the saved query itself. If the name
        /// box already has text and force is false, the user is asked before the form is replaced.
        /// </summary>
        public async void LoadSavedQuery(Query query, bool force = false)
        {
            try
            {
                if (!string.IsNullOrEmpty(this.entName.Text) && !force)
                {
                    if (await ParentPage.DisplayAlert(Translate.Attention, Translate.Wouldyouliketoreplacecontent, Translate.YES, Translate.NO))
                    {
                        Controller.CurrentQuery = Controller.CopyQuery(query);
                        UpdateDisplay();
                    }
                }
                else
                {
                    Controller.CurrentQuery = Controller.CopyQuery(query);
                    UpdateDisplay();
                }
            }
            catch { }
        }

        void UpdateAvailableModels(Query query)
        {
            // The model list and picker items are rebuilt only when the area differs from the last
            // one, so index alignment with AvailableModels is kept.
            if (oldBox == null || !oldBox.Equals(query.area))
            {
                oldBox = query.area;
                AvailableModels = Controller.GetAvailableModels(query,false);
                pckModelName.Items.Clear();
                foreach (Model m in AvailableModels)
                {
                    pckModelName.Items.Add(m.CleanName);
                }
            }
        }

        /// <summary>
        /// Fills every control from the query and may change the query: it picks a default model
        /// and keeps only the variables the model supports.
        /// </summary>
        void LoadQuery(Query query)
        {
            isQueryLoaded = false;
            // The auto download switch is reset to off on every load.
            swtAutoDownload.IsToggled = false;
            UpdateAvailableModels(query);

            if (AvailableModels.Count == 0)
            {
                isNoModelMode = true;
            }
            else
            {
                isNoModelMode = false;
            }

            if (isNoModelMode)
            {
                lblWarning.IsVisible = true;
                lblWarning.Text = Translate.Theareayouarelookingatisnotcoveredbyanymodelyouprobablyneedtozoomin;
                stackButtons.IsVisible = false;
            }
            else
            {
                lblWarning.IsVisible = false;
                stackButtons.IsVisible = true;
            }

            entName.Text = query.Name;

            // A query without a model gets the first available one, with all its variables and
            // steps; when none is available, variables are emptied and steps cleared.
            if (query.model == null)
            {
                query.model = AvailableModels.FirstOrDefault();
                if (query.model != null)
                {
                    query.Variables = query.model.Variables.ToList();
                    query.Steps = String.Join(", ",query.model.StepList);
                }
                if (query.model == null)
                {
                    query.Variables = new List<Variable>();
                    query.Steps = null;
                }
            }

            // If the query's model is not in AvailableModels, IndexOf returns -1 and the picker
            // shows no selection.
            pckModelName.SelectedIndex = AvailableModels.IndexOf(query.model);

            if (query.Variables != null && query.Variables.Count > 0)
            {

                // Keeps the model's variables whose CleanName matches one in the query's list, in
                // the model's order and as the model's objects. For example query {Wind, Rain}
                // with model {Pressure, Wind, Temp, Rain} gives {Wind, Rain}.
                var oldList = query.Variables.ToList();
                var newList = query.model.Variables.Where(t => oldList.Where(q => q.CleanName == t.CleanName).FirstOrDefault() != null).ToList();

                query.Variables = newList;

                txtVariable.Text = Controller.SetVariablesToString(query.Variables);
            }
            else
            {
                txtVariable.Text = Translate.Selectyourvariables;
            }

            // The compression row follows the mail switch, as in SwitchMail.
            swtMail.IsToggled = query.isMail;
            stkCompression.IsVisible = query.isMail;






            setMapText (query);
          
            lblEstim.Text = Translate.Estimate + Controller.GetTextEstimate(query);

            // Set only at the end, so picker events raised during the load were ignored.
            isQueryLoaded = true;
        }


        /// <summary>
        /// Shows the north-west and south-east corners on two lines, each formatted in the user's
        /// chosen coordinate format.
        /// </summary>
        private void setMapText (Query inQuery)
        {
            string lblTextNW = UserPreferencesConvertedValues.GetUserPreferenceCoordinateFormat(inQuery.LatitudeNW, inQuery.LongitudeNW);
            string lblTextSE = UserPreferencesConvertedValues.GetUserPreferenceCoordinateFormat(inQuery.LatitudeSE, inQuery.LongitudeSE);
            lblMap.Text = String.Format("{0}\n{1}", lblTextNW, lblTextSE);
        }
    }
}
