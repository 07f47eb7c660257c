/*
 * Binds a panel of sliders, a switch and a polar picker to the routing settings held in
 * Controller.PathEdit. The constructor copies the stored values into the controls and then builds
 * the labels. Each change handler writes its control's value back into PathEdit and calls
 * RefreshDisplay to rewrite the labels. Some handlers also redraw the polar view or ask RoutePage
 * to refresh its polar. While code is setting control values, isInit is set, so the change events
 * those assignments raise return without writing anything back.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using SquidShared;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

namespace GaldeMex
{
    public partial class PolarPage: ContentView, ISubPage, IViewWithSaveClose
	{
        /// <summary>
        /// True while controls are being set from code; every change handler returns at once while
        /// it is set.
        /// </summary>
        private bool isInit;

        public ContentPage ParentPage { get; set; }

        public PolarPage ()
		{
            InitializeComponent();

            LoadValues();

            RefreshDisplay();
        }

        public bool SaveView()
        { return true; }

        void LoadValues()
        {
            isInit = true;

            swtMot.IsToggled = Controller.PathEdit.motorWhenSlow;

            // calculate %polar & %GRIB
            sldrPolar.Value = (Controller.PathEdit.percentPolar - 50.0) / 100.0;
            // Each slider holds a fraction of its range. For example, a percentGRIB of 125 gives
            // (125 - 50) / 150 = 0.5, and GribFactorChanged inverts this as 50 + 0.5 * 150 = 125.
            sldrGribFactor.Value = (Controller.PathEdit.percentGRIB - 50.0) / 150.0;
            sldrMinTWA.Value = Controller.PathEdit.minTWA / 90.0;
            // Max TWA spans 90° to 180° on the slider, so 135° gives (135 - 90) / 90 = 0.5.
            sldrMaxTWA.Value = (Controller.PathEdit.maxTWA - 90.0) / 90.0;
            sldrMaxWind.Value = Controller.PathEdit.maxWindSpeed / 25.0;
            sldrTack.Value = Controller.PathEdit.tackJibePenalty / 10.0;
            // Motor speeds are stored in m/s, and these sliders span 0 to 25 knots converted to
            // m/s.
            sldrMotorMin.Value = Controller.PathEdit.minSpeed / ConversionUnits.Speed_KTS_to_MPS(25.0);
            sldrMotorSpeed.Value = Controller.PathEdit.motorSpeed / ConversionUnits.Speed_KTS_to_MPS(25.0);

            ImportPolar();

            isInit = false;
        }

        void ImportPolar()
        {
            // Saves the caller's flag and restores it at the end, so a call from LoadValues does
            // not clear isInit early. The picker reset is still muted from PolarChanged.
            bool init = isInit; isInit = true;

            pckPolar.Items.Clear();

            foreach (string polar in PathEditorController.polarList)
                pckPolar.Items.Add(polar);

            // A stored name that is not in the list gives -1, which leaves nothing selected and
            // hides the edit buttons below.
            pckPolar.SelectedIndex = PathEditorController.polarList.IndexOf(Controller.PathEdit.polarName);

            // Show Edit and share buttons ?
            if ((Controller.PathEdit.polarName != null) && (pckPolar.SelectedIndex >= 0))
                stkEditPolar.IsVisible = true;
            else
                stkEditPolar.IsVisible = false;
            // The share button appears only when the selected polar resolves to a file path.
            btnSharePolar.IsVisible = Controller.PathEdit.GetPolarFullPath() != null;

            plrView.Invalidate();

            isInit = init;
        }

        void RefreshDisplay()
        {
            string unit = "";

            isInit = true;

            if (swtMot.IsToggled)
                stkMotor.IsVisible = true;
            else
                stkMotor.IsVisible = false;

            lblGribFactor.Text = string.Format(Translate.GribFactor, Controller.PathEdit.percentGRIB);
            lblPercentPolar.Text = string.Format(Translate.PolarLimited, Controller.PathEdit.percentPolar);
            lblMinTWA.Text = "Min TWA: " + Controller.PathEdit.minTWA.ToString() + "°";
            lblMaxTWA.Text = "Max TWA: " + Controller.PathEdit.maxTWA.ToString() + "°";

            // Max wind
            if (Controller.PathEdit.maxWindSpeed > 0)
            {
                // The maximum wind is stored in m/s and shown in the user's preferred unit. A
                // value of zero, the slider's lowest position, means no limit.
                double val = UserPreferencesConvertedValues.ConvertToPreferred("m/s wind", Controller.PathEdit.maxWindSpeed, out unit);
                lblMaxWind.Text = Translate.MaxWindSpeed + val.ToString("0.0") + unit;
            }
            else
            { lblMaxWind.Text = Translate.MaxWindSpeed + Translate.NoLimitWind; }

            // Tacks
            lblTack.Text = Translate.TackJibePenalty + Controller.PathEdit.tackJibePenalty.ToString() + "min";
            
            // Motor
            double motorSpeed = UserPreferencesConvertedValues.ConvertToPreferred("m/s", Controller.PathEdit.minSpeed, out unit);
            lblMotorMin.Text = Translate.EngineBelow +  motorSpeed.ToString("0.0") + unit;
            motorSpeed = UserPreferencesConvertedValues.ConvertToPreferred("m/s", Controller.PathEdit.motorSpeed, out unit);
            lblMotorSpeed.Text = Translate.EngineSpeed + motorSpeed.ToString("0.0") + unit;

            isInit = false;
        }

        void MotorTgl(object sender, EventArgs e)
        {
            if (isInit) return;

            Controller.PathEdit.motorWhenSlow = swtMot.IsToggled;
            RefreshDisplay();
        }

        void PolarSliderChanged(object sender, EventArgs e)
        {
            if (isInit) return;

            // The slider's 0 to 1 range maps to 50 to 150 percent, and the int cast truncates. For
            // example, 0.437 gives 50 + 43 = 93.
            Controller.PathEdit.percentPolar = 50 + (int)(sldrPolar.Value * 100.0);
            RefreshDisplay();

            plrView.Invalidate();
            RoutePage.Instance.RefreshPolar();
        }

        void GribFactorChanged(object sender, EventArgs e)
        {
            if (isInit) return;

            Controller.PathEdit.percentGRIB = 50 + (int)(sldrGribFactor.Value * 150.0);
            RefreshDisplay();
        }

        void TWAChanged(object sender, EventArgs e)
        {
            if (isInit) return;

            Controller.PathEdit.minTWA = (int)(sldrMinTWA.Value * 90.0);
            // The min slider gives 0° to 90° and the max slider gives 90° to 180°.
            Controller.PathEdit.maxTWA = (int)(sldrMaxTWA.Value * 90.0 + 90.0);

            // Make sure max > min + 30
            if (sender == sldrMinTWA && (Controller.PathEdit.maxTWA < Controller.PathEdit.minTWA + 25))
                sldrMaxTWA.Value = (Controller.PathEdit.minTWA + 30.0 - 90) / 90.0;
            // The gap check uses 25° but pushes the other slider to a 30° gap. For example, moving
            // min to 80 while max is 100 fails 100 < 105, so the max slider becomes (80 + 30 - 90)
            // / 90 ≈ 0.222, which reads back as 110°.
            if (sender == sldrMaxTWA && Controller.PathEdit.minTWA > Controller.PathEdit.maxTWA - 25)
                sldrMinTWA.Value = (Controller.PathEdit.maxTWA - 30.0) / 90.0;

            RefreshDisplay();

            plrView.Invalidate();
        }

        void MotorChanged(object sender, EventArgs e)
        {
            if (isInit) return;

            // Converts the slider fractions back to m/s over the same 0 to 25 knot span used in
            // LoadValues.
            Controller.PathEdit.minSpeed = sldrMotorMin.Value * ConversionUnits.Speed_KTS_to_MPS(25.0);
            Controller.PathEdit.motorSpeed = sldrMotorSpeed.Value * ConversionUnits.Speed_KTS_to_MPS(25.0);

            RefreshDisplay();
        }

        void MaxWindChanged(object sender, EventArgs e)
        {
            if (isInit) return;

            // Stored in m/s; 0 shows as no limit in RefreshDisplay.
            Controller.PathEdit.maxWindSpeed = (sldrMaxWind.Value * 25.0);
            RefreshDisplay();

            plrView.Invalidate();
        }

        void TackChanged(object sender, EventArgs e)
        {
            if (isInit) return;

            // Truncated to whole minutes from 0 to 10.
            Controller.PathEdit.tackJibePenalty = (int)(sldrTack.Value * 10.0);
            RefreshDisplay();
        }

        void PolarChanged(object sender, EventArgs e)
        {
            if (isInit) return;

            Controller.PathEdit.polarName = PathEditorController.polarList[pckPolar.SelectedIndex];
            // Drops the previously loaded polar so it no longer stands beside the new name before
            // the view and the route page are refreshed.
            Controller.PathEdit.polar = null;
            plrView.Invalidate();
            RoutePage.Instance.RefreshPolar();

            // Show Edit and share buttons ?
            if (Controller.PathEdit.polarName != null)
            {
                stkEditPolar.IsVisible = true;
                btnSharePolar.IsVisible = Controller.PathEdit.GetPolarFullPath() != null;
            }
            else
                stkEditPolar.IsVisible = false;
        }

        /// <summary>
        /// Required when adding a new polar
        /// </summary>
        void ImportPolarExternal()
        {
            // Rebuilds the picker so a polar added in the editor appears and stays selected if it
            // matches the stored name.
            ImportPolar();
            RoutePage.Instance.RefreshPolar();
        }

        void EditPolar(object sender, EventArgs e)
        {
            // Passes ImportPolarExternal to the editor so the picker and route page can be
            // refreshed after editing.
            SquidPage.Show(ParentPage, new EditPolarPage(ImportPolarExternal), Translate.Polar, Translate.OK);
         }

        void SharePolar(object sender, EventArgs e)
        {
            XShareData.ShareFile(Controller.PathEdit.GetPolarFullPath());
        }

   }
}
