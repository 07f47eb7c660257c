/*
 * Builds a 48-unit rounded, outlined shape holding a centred 32-unit image button, and keeps the
 * image in step with the bindable Icon file path. Click subscriptions pass straight through to the
 * inner image.
 */
using System;
using System.Threading.Tasks;
using XShape;
using Xamarin.Forms;

namespace GaldeMex
{
	public class SquidButton : XShapeView
	{
		public event EventHandler Clicked
		{ 
			add { buttonImage.Clicked += value; }// Referencing the event of the image
			remove { buttonImage.Clicked -= value; }
		}

		public static readonly BindableProperty IconProperty = BindableProperty.Create<SquidButton, string>(p => p.Icon, "", validateValue: null, propertyChanged: null, propertyChanging: null, coerceValue: null, defaultValueCreator: null, defaultBindingMode: BindingMode.OneWay);
		public string Icon
		{
			get { return (string)GetValue(IconProperty); }
			set { SetValue(IconProperty, value); }
		}

		protected override void OnPropertyChanged(string propertyName)
		{
			base.OnPropertyChanged(propertyName);
			// Runs after the base handler, so Icon already holds the new value when UpdateImage
			// reads it.
			if (propertyName == "Icon") UpdateImage();
		}

		public ImageButton buttonImage = new ImageButton();

		public SquidButton()
		{
			// The default Icon is empty, so this leaves the image source cleared.
			UpdateImage();

			BackgroundColor = Color.FromHex("#357AB7");
			OutlineColor = Color.White;
			BorderThickness = 2;
			Rounded = 24;
			HeightRequest = 48;
			WidthRequest = 48;
			Padding = 0;
			buttonImage.HorizontalOptions = LayoutOptions.Center;
			buttonImage.VerticalOptions = LayoutOptions.Center;
			buttonImage.HeightRequest = 32;
			buttonImage.WidthRequest = 32;
			// Indexing assumes the image already has at least one gesture recognizer; otherwise
			// this throws.
			GestureRecognizers.Add(buttonImage.GestureRecognizers[0]);
			Content = buttonImage;

			// Subscribes through the forwarded event, so this runs on the image's clicks alongside
			// outside handlers, hiding the button for 200 ms.
			Clicked += async (sender, e) =>
			{
				Opacity = 0;
				await Task.Delay(200);
				Opacity = 1;
			};

		}
		public void UpdateImage()
		{
			var val = Icon;
			// Both null and empty clear the source.
			if (val != null && val != "")
			{
				buttonImage.Source = ImageSource.FromFile(val);
			}
			else
			{
				buttonImage.Source = null;
			}
		}
	}
}
