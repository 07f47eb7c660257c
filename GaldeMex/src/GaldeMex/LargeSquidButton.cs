/*
 * A SquidButton enlarged to 68 units, with a 48-unit image and Rounded at half its size.
 */
namespace GaldeMex
{
    public class LargeSquidButton : SquidButton
    {
        public LargeSquidButton() : base()
        {
            Rounded = 34;
            HeightRequest = 68;
            WidthRequest = 68;
            buttonImage.HeightRequest = 48;
            buttonImage.WidthRequest = 48;
        }
    }
}
