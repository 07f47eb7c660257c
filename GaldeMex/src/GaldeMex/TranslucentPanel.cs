/*
 * Rounded XShape panel with a mostly opaque white fill (alpha 200 of 255), a light grey one-unit
 * border, 5-unit corners and padding, and no shadow.
 */
using Xamarin.Forms;

namespace GaldeMex
{
    public class TranslucentPanel : XShape.XShapeView
    {
        public TranslucentPanel() : base()
        {
            BackgroundColor = Color.FromRgba(255, 255, 255, 200);
            OutlineColor = Color.FromHex("#EEEEEE");
            Rounded = 5;
            BorderThickness = 1;
            HasShadow = false;
            Padding = new Thickness(5, 5, 5, 5);
        }
    }
}
