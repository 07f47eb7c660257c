/*
 * Left-side toolbox of buttons that switches between a horizontal layout when wider than tall and
 * a vertical one otherwise, and tells MainToolbar when the orientation changes. Tapping the
 * toolbox hides it. SwitchVisible toggles visibility with a staggered slide-in and shows the
 * routing and compass buttons only outside RouteEdit. The handlers open pages through
 * SquidPage.Show, and free users get the in-app purchase page instead of routing.
 */
using System;
using Xamarin.Forms;
using Xamarin.Essentials;
using System.Threading.Tasks;
using SquidShared;
using System.Linq;

namespace GaldeMex
{
	/// <summary>
	/// Toolboxes (left side).
	/// </summary>
	public partial class FloatingToolbox : ContentView
	{
		static FloatingToolbox _instance;
		public static FloatingToolbox Instance {get{return _instance;}}

		/// <summary>
		/// Lets the toolbar be notified only when the orientation actually changes, not on every
		/// resize.
		/// </summary>
		bool wasVertical = true;

		public FloatingToolbox()
		{
			_instance = this;
			InitializeComponent();

			this.SizeChanged += delegate
			{
				if (this.Width > this.Height)
				{
					if (wasVertical)
					{
						container.Orientation = StackOrientation.Horizontal;
						wasVertical = false;
						MainToolbar.Instance.UpdateOrientation(false);
					}
				}
				else
				{
					if (!wasVertical)
					{
						container.Orientation = StackOrientation.Vertical;
						wasVertical = true;
						MainToolbar.Instance.UpdateOrientation(true);
					}
				}
			};

			var tap = new TapGestureRecognizer();
			tap.Tapped += (sender, e) => 
			{
				this.IsVisible = false;
			};
			GestureRecognizers.Add(tap);
		}

		public async void SwitchVisible()
		{
			if (MainPage.Instance.currentMode != SquidMode.RouteEdit)
			{
				routeBtn.IsVisible = true;
				routeBtn.IsEnabled = true;
				quickRouteBtn.IsVisible = true;
				quickRouteBtn.IsEnabled = true;
			}
			else
			{
				routeBtn.IsVisible = false;
				routeBtn.IsEnabled = false;
				quickRouteBtn.IsVisible = false;
				quickRouteBtn.IsEnabled = false;
			}

			if (MainPage.Instance.currentMode != SquidMode.RouteEdit)
			{
				compassBtn.IsVisible = true;
				compassBtn.buttonImage.Source = MainPage.Instance.IsCompasActive() ? ImageSource.FromFile("compassactive.png") : ImageSource.FromFile("compass.png");
			}
			else
			{
				compassBtn.IsVisible = false;
			}
			// When showing, each child starts transparent and lifted by its own Y plus 100, so a
			// child at Y=60 starts 160 higher. Each then slides and fades in over 400 ms, 100 ms
			// after the previous one.
			if (!IsVisible)
			{
				foreach (View v in container.Children)
				{
					v.Opacity = 0;
					v.TranslationY = -v.Y - 100;
				}
				IsVisible = true;
				foreach (View v in container.Children)
				{
					v.FadeTo(1, 400);
					v.TranslateTo(0, 0, 400, Easing.CubicInOut);
					await Task.Delay(100);
				}
			}
			else
				IsVisible = false;
		}

		public void Logoff(object sender, EventArgs e)
		{
			Navigation.PushModalAsync(new LoginPage());
		}

		public void PrepareSettings(object sender, EventArgs e)
		{
			SquidPage.Show(MainPage.Instance, new PreferencePage(), Translate.Settings);
		}

		public void CompassMode(object sender, EventArgs e)
		{
			MainPage.Instance.SwitchCompass();
			// Refreshes the compass icon and toggles the toolbox, which hides it if it is showing.
			SwitchVisible();
		}

		public void RoutingMode(object sender, EventArgs e)
		{
			if (Controller.isFree)
			{
				SquidPage.Show(MainPage.Instance, new InAppPage(), "InApp");
				return;
			}
			Controller.PathEdit.NewRoute();
			SquidPage.Show(MainPage.Instance, new RoutePage(), Translate.Routing);
			SwitchVisible();
		}

		public async void OpenAreaDownloads(object sender, EventArgs e)
		{
			bool isGeneratedArea;

			// Without a query or box overlay, a query is built from the visible map area. Both
			// latitude bounds are clamped to within 45 degrees of the center. Example: bounds 80
			// and -20 give a center of 30, so they become 75 and -15.
			if (Controller.CurrentQuery == null || MainPage.Instance.boxOver == null)
			{
				var area = MainPage.Instance.glView.GetArea();
				double centerLatitude = (area.Item1 + area.Item3) / 2;
				Controller.GenerateQuery(Math.Min(centerLatitude + 45, Math.Max(centerLatitude - 45, area.Item1)), area.Item2, Math.Min(centerLatitude + 45, Math.Max(centerLatitude - 45, area.Item3)), area.Item4);
				isGeneratedArea = true;
			}
			else
			{
				// Wraps the south-east longitude to at most 180, so 200 becomes -160.
				while (Controller.CurrentQuery.LongitudeSE > 180)
				{
					Controller.CurrentQuery.LongitudeSE -= 360;
				}
				isGeneratedArea = false;
			}

			MainPage.Instance.HideAreaEditor();

			SquidPage.Show(MainPage.Instance, new AreaDownloadsPage(isGeneratedArea), Translate.DownloadMapArea);
		}

		public async void QuickRoutingMode(object sender, EventArgs e)
		{
			
			if (Controller.isFree)
			{
				SquidPage.Show(MainPage.Instance, new InAppPage(), "InApp");
				return;
			}
			// Quick routing starts at the device position, so without a location it alerts and
			// stops.
			var locationAvailable = await NMEAGPSController.IsLocationAvailable();
			if (!locationAvailable)
			{
				MainPage.Instance.DisplayAlert("Quick Routing", Translate.QuickRoutingGPS, "OK");
				return;
			}

			Controller.PathEdit.NewRouteAtMyLocation();
			SwitchVisible();
			// Switches the page into route editing once the new route exists.
			MainPage.Instance.SetMode(SquidMode.RouteEdit, true);
		}

		public void InApp(object sender, EventArgs e)
		{
			SquidPage.Show(MainPage.Instance, new InAppPage(), "InApp");
		}
	}
}
