/*
 * Shows one saved query from its BindingContext. It has a bold name button that loads the query, a
 * delete icon, and a small label with the model and the NW and SE corners in the user's coordinate
 * format. Then come one row per GRIB file with play, share and delete icons. All actions go to
 * GribPage.Instance, and the content is rebuilt on every binding change.
 */
using System;
using FormsPlugin.Iconize;
using SquidShared;
using Xamarin.Forms;

namespace GaldeMex
{
    public class QueryView : SquidFrame
    {
        StackLayout stk = new StackLayout { Spacing = 3 };

        public QueryView()
        {
            HorizontalOptions = LayoutOptions.FillAndExpand;
            Content = stk;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Cleared first so a reused view never keeps rows of an earlier query; a null or
            // non-Query context leaves it empty.
            stk.Children.Clear();
            var q = BindingContext as Query;
            if (q == null)
                return;
            // A null name shows the translated latest-query text.
            var name = new TextButton { Text = q.Name ?? Translate.LatestQuery, FontAttributes = FontAttributes.Bold, TextColor = Constants.kMainColorDarkColor, HorizontalOptions = LayoutOptions.FillAndExpand };
            name.Clicked += (sender, e) => GribPage.Instance.LoadSavedQuery(q);
            stk.Children.Add(Row(name, Icon("fa-trash", () => GribPage.Instance.DeleteQuery(q))));
            // Without a model there is no model line, so the text starts with the NW corner.
            stk.Children.Add(new Label
            {
                FontSize = Constants.kFontMedium * 0.7,
                Text = (q.model == null ? "" : q.model.CleanName + "\n") + UserPreferencesConvertedValues.GetUserPreferenceCoordinateFormat(q.LatitudeNW, q.LongitudeNW)
                    + "\n" + UserPreferencesConvertedValues.GetUserPreferenceCoordinateFormat(q.LatitudeSE, q.LongitudeSE)
            });
            foreach (var f in q.GribList)
            {
                stk.Children.Add(Row(new Label { Text = f.name, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center },
                    Icon("fa-play", () => GribPage.Instance.PlayGrib(f)),
                    Icon("fa-share-alt", () => GribPage.Instance.ShareGrib(f)),
                    Icon("fa-trash", () => GribPage.Instance.DeleteGrib(f))));
            }
        }

        /// <summary>
        /// Puts the given views side by side in argument order.
        /// </summary>
        static StackLayout Row(params View[] views)
        {
            var row = new StackLayout { Orientation = StackOrientation.Horizontal };
            foreach (var v in views)
                row.Children.Add(v);
            return row;
        }

        static View Icon(string icon, Action action)
        {
            var lbl = new IconLabel { Text = icon, FontSize = 22, TextColor = Constants.kMainColorDarkColor, VerticalOptions = LayoutOptions.Center };
            var tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) => action();
            lbl.GestureRecognizers.Add(tap);
            return lbl;
        }
    }
}
