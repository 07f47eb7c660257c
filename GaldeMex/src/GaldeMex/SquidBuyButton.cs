/*
 * Wraps a TextButton inside an outlined XShapeView so the whole shape acts as a buy button. The
 * Text bindable property reaches the inner button through OnPropertyChanged and UpdateText.
 * Clicked has no backing field of its own and forwards subscriptions to the inner button.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using XShape;

namespace GaldeMex
{
    public class SquidBuyButton : XShapeView
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create<SquidBuyButton, string>(p => p.Text, "");

        public event EventHandler Clicked
        {
            // Handlers are added to and removed from buttonText.Clicked directly.
            add { buttonText.Clicked += value; }
            remove { buttonText.Clicked -= value; }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == nameof(Text))
            {
                UpdateText();
            }
        }

        public TextButton buttonText = new TextButton();

        public SquidBuyButton()
        {
            // Copies the initial Text, because OnPropertyChanged runs only on later changes.
            UpdateText();
            BackgroundColor = Color.Transparent;
            OutlineColor = Color.FromHex("#357AB7");
            BorderThickness = 1;
            HasShadow = false;
            Rounded = 10;
            Padding = 5;

            buttonText.HorizontalOptions = LayoutOptions.Center;
            buttonText.VerticalOptions = LayoutOptions.Center;
            buttonText.HorizontalTextAlignment = TextAlignment.Center;
            // Reads OutlineColor, so it must follow the assignment above.
            buttonText.TextColor = OutlineColor;
            buttonText.FontSize = 14;
            buttonText.LineBreakMode = LineBreakMode.NoWrap;

            // Adds the inner button's first recognizer to the outer view as well; this throws if
            // TextButton has none.
            this.GestureRecognizers.Add(buttonText.GestureRecognizers[0]);
            Content = buttonText;

            Clicked += async (sender, e) =>
            {
                // Each tap hides the view for 200 ms, and overlapping taps each restore opacity
                // after their own delay.
                Opacity = 0;
                await Task.Delay(200);
                Opacity = 1;
            };
        }

        public void UpdateText()
        {
            buttonText.Text = this.Text;
        }
    }
}
