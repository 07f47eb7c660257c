/*
 * The main toolbar: white icons for the menu and catalogue, a spacer, then time steps, map mode,
 * GPS and tracking. Each tap calls into MainPage or Controller. The last created toolbar is kept
 * in Instance so other code can set button states. SetStatus dims a button when its flag is false,
 * leaves it alone when the flag is null, and stores the vector flag.
 */
using System;
using FormsPlugin.Iconize;
using SquidShared;
using Xamarin.Forms;

namespace GaldeMex
{
    public class MainToolbar : ContentView
    {
        public static MainToolbar Instance;
        public bool IsVectorActive;
        IconLabel moreBtn, playBtn, mapBtn, gpsBtn, trackBtn;
        StackLayout stk = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 20, Padding = new Thickness(10, 0) };

        public MainToolbar()
        {
            Instance = this;
            BackgroundColor = Constants.kMainColorDarkColor;
            HeightRequest = 44;
            Content = stk;
            moreBtn = Add("fa-ellipsis-v", () => MainPage.Instance.MoreClicked());
            Add("fa-book", () => SquidPage.Show(MainPage.Instance, new CatalogPage(), Translate.Catalog));
            // The expanding spacer pushes the buttons after it to the right end.
            stk.Children.Add(new ContentView { HorizontalOptions = LayoutOptions.FillAndExpand });
            playBtn = Add("fa-clock-o", () => MainPage.Instance.TimeStepsClicked());
            mapBtn = Add("fa-map", () => MainPage.Instance.SwitchMapMode());
            gpsBtn = Add("fa-location-arrow", () => Controller.SwitchGPS());
            trackBtn = Add("fa-crosshairs", () => Controller.TrackBoat());
            // GPS, time steps and tracking start dimmed; the map button follows the stored vector
            // preference, which counts only when it is the string "true".
            SetStatus(false, false, SquidPreferences.Instance.GetString(PreferenceItem.Key_VectorMap) == "true", false);
        }

        IconLabel Add(string icon, Action action)
        {
            var btn = new IconLabel { Text = icon, FontSize = 24, TextColor = Color.White, VerticalOptions = LayoutOptions.Center };
            var tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) => action();
            btn.GestureRecognizers.Add(tap);
            stk.Children.Add(btn);
            return btn;
        }

        static void Mark(IconLabel btn, bool? isOn)
        {
            if (isOn.HasValue)
                btn.TextColor = isOn.Value ? Color.White : Color.FromRgba(255, 255, 255, 110);
        }

        public void SetStatus(bool? GPSMode = null, bool? play = null, bool? vector = null, bool? Tracked = null)
        {
            if (vector.HasValue)
                IsVectorActive = vector.Value;
            Mark(gpsBtn, GPSMode);
            Mark(playBtn, play);
            Mark(mapBtn, vector);
            Mark(trackBtn, Tracked);
        }

        public void UpdateMode(SquidMode inMode)
        {
            // Time steps are hidden in route editing.
            playBtn.IsVisible = inMode != SquidMode.RouteEdit;
        }

        public void UpdateOrientation(bool isVertical)
        {
            moreBtn.Text = isVertical ? "fa-ellipsis-v" : "fa-ellipsis-h";
        }
    }
}
