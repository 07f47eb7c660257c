/*
 * Mirrors the bindable Text onto an inner label whenever it changes, and raises Tapped from one
 * recognizer attached to both the shape and the label.
 */
using System;
using Xamarin.Forms;

namespace GaldeMex
{
    public class VisualTitle : XShape.XShapeView
    {
        TapGestureRecognizer tap = new TapGestureRecognizer();
        public Label InternalLabel;

        public static readonly BindableProperty TextProperty =
            BindableProperty.Create<VisualTitle, string>(p => p.Text, "");

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }


        /// <summary>
        /// Forwards subscriptions straight to the shared recognizer, so handlers fire for taps on
        /// either element.
        /// </summary>
        public event EventHandler Tapped {
            add { tap.Tapped += value; }
            remove { tap.Tapped -= value; }
        }

        public VisualTitle()
        {
            InternalLabel = new Label();

            this.HasShadow = false;

            this.Content = InternalLabel;
            // Copies the default empty Text; later values arrive through OnPropertyChanged.
            InternalLabel.Text = this.Text;

            GestureRecognizers.Add(tap);
            InternalLabel.GestureRecognizers.Add(tap);

            InternalLabel.TextColor = Color.White;

            InternalLabel.HorizontalOptions = LayoutOptions.Center;

            InternalLabel.FontSize = Constants.kFontMedium;
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
            // Matching the name string makes the label follow both direct assignments and
            // data-bound updates of Text.
            if (propertyName == "Text")
            {
                InternalLabel.Text = this.Text;
            }
        }
    }
}
