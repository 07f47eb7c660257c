/*
 * Presets a title view whose outline and background share the same blue, so the border blends into
 * the fill, with corner radius 5 and 5-unit padding.
 */
using Xamarin.Forms;

namespace GaldeMex
{
    public class SquidTitle : VisualTitle
    {
        public SquidTitle() : base()
        {
            OutlineColor = Color.FromHex("#357AB7");
            Rounded = 5;
            BorderThickness = 1;
            HasShadow = false;
			Padding = new Thickness(5, 5, 5, 5);
            BackgroundColor = Color.FromHex("#357AB7");
        }
    }
}
