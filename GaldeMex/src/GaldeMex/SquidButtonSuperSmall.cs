/*
 * Follows the same pattern at 24 units, where a radius of 12 makes the button circular. The image
 * stays at 18 units, leaving a 3-unit margin on each side.
 */
using Xamarin.Forms;

namespace GaldeMex
{
    public class SquidButtonSuperSmall : SquidButton
    {
        public SquidButtonSuperSmall() : base()
        {
            BorderThickness = 1;
            Rounded = 12;
            HeightRequest = 24;
            WidthRequest = 24;
            Padding = 0;
            buttonImage.HeightRequest = 18;
			buttonImage.WidthRequest = 18;
            OutlineColor = Color.FromHex("#357AB7");
            HasShadow = false;
        }
    }
}
