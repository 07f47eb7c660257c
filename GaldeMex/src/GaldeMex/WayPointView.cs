/*
 * Shows one waypoint of the edited path as a tappable card: a numbered name and, when a following
 * waypoint exists, the leg's distance and bearing. Bind fills the card and Unbind forgets the
 * waypoint, so a tap on an unbound card does nothing. A tap on a bound card selects its waypoint
 * in Controller.PathEdit and asks the map view to redraw.
 */
using SquidShared;
using Xamarin.Forms;

namespace GaldeMex
{
    public class WayPointView : SquidFrame
    {
        WayPoint wp;
        Label lblName = new Label(), lblLeg = new Label();

        public WayPointView()
        {
            lblName.FontSize = Constants.kFontMedium * 0.8;
            lblLeg.FontSize = Constants.kFontMedium * 0.7;
            lblLeg.TextColor = Color.FromHex("#357AB7");
            Content = new StackLayout { Spacing = 1, Children = { lblName, lblLeg } };
            BackgroundColor = Color.FromRgba(255, 255, 255, 190);
            Padding = new Thickness(3, 3);
            HorizontalOptions = LayoutOptions.FillAndExpand;
            var tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) =>
            {
                if (wp == null)
                    return;
                Controller.PathEdit.Select(wp);
                MainPage.Instance.glView.DrawASAP();
            };
            GestureRecognizers.Add(tap);
        }

        public void Bind(WayPoint inWp, WayPoint inNext, int index)
        {
            wp = inWp;
            lblName.Text = index + ". " + inWp.Name;
            // Only the waypoint that PathEdit holds as selected gets the thicker border. The
            // border is set only here, so a card shows a new selection only once it is bound
            // again.
            BorderThickness = inWp == Controller.PathEdit.selected ? 2 : 1;
            lblLeg.IsVisible = inNext != null;
            if (inNext != null)
            {
                string unit;
                // The distance is computed in metres and converted to the user's preferred unit,
                // whose name comes back through unit.
                var dist = UserPreferencesConvertedValues.ConvertToPreferred("m", EditablePathOverlay.ComputeDistance(inWp, inNext), out unit);
                lblLeg.Text = dist.ToString("0.0") + " " + unit + "  " + EditablePathOverlay.ComputeBearing(inWp, inNext).ToString("0") + "°";
            }
        }

        public void Unbind()
        {
            wp = null;
        }
    }
}
