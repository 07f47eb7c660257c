/*
 * Builds a 48-by-48 shadowed frame with a blue background around a centred white 32-by-32 icon
 * image, named by the constructor's argument.
 */
using FormsPlugin.Iconize;

namespace GaldeMex.GraphicTemplates
{
    public class IconsTemplate : SquidFrame
    {
        public IconsTemplate(string icon)
        {
            this.BorderThickness = 2;

            this.Rounded = 24;
            this.HeightRequest = 48;
            this.WidthRequest = 48;

            // With no padding, the centred 32-unit icon leaves 8 units on each side of the 48-unit
            // frame.
            this.Padding = 0;

            IconImage image = new IconImage()
            {
                Icon = icon,
                HeightRequest = 32,
                WidthRequest = 32,
                IconColor = Xamarin.Forms.Color.White,
                VerticalOptions = Xamarin.Forms.LayoutOptions.Center,
                HorizontalOptions = Xamarin.Forms.LayoutOptions.Center
            };

            this.OutlineColor = Xamarin.Forms.Color.FromHex("#357AB7");
            this.HasShadow = true;
            this.BackgroundColor = Xamarin.Forms.Color.FromHex("#357AB7");
            this.OutlineColor = Xamarin.Forms.Color.White;
            this.Content = image;
        }


    }
}
