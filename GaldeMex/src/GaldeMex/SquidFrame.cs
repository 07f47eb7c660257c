/*
 * Presets a shape view as a light-grey outlined frame with slightly rounded corners, no shadow and
 * 5-unit padding.
 */
using Xamarin.Forms;

namespace GaldeMex
{
    public class SquidFrame : XShape.XShapeView
    {
        public SquidFrame(): base()
        {
			OutlineColor = Color.FromHex("#EEEEEE");
			Rounded = 5;
			BorderThickness = 1;
			HasShadow = false;
			Padding = new Thickness(5, 5, 5, 5);
        }
    }
}
