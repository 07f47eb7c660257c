/*
 * Presets a 36-unit button with a thin blue outline, no padding or shadow and an 18-unit image.
 * The corner radius of 18 is half the size, which makes it circular.
 */
using Xamarin.Forms;

namespace GaldeMex
{
    public class SquidButtonSmall : SquidButton
    {
        public SquidButtonSmall() : base()
        {
            BorderThickness = 1;
            Rounded = 18;
            HeightRequest = 36;
            WidthRequest = 36;
            Padding = 0;
            buttonImage.HeightRequest = 18;
            buttonImage.WidthRequest = 18;
            OutlineColor = Color.FromHex("#357AB7");
            HasShadow = false;
        }
    }
}
