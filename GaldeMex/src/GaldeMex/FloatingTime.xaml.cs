/*
 * Time bar that shows the current forecast step and play/pause buttons that start and stop
 * animated map overlays. Tapping the step label opens the time-step selector. PlayMode toggles the
 * buttons or forces them hidden. ImageButton is an Image whose tap is exposed as a Clicked event
 * with a short blink.
 */
using SquidShared;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace GaldeMex
{
	/// <summary>
	/// Floating time bar.
	/// </summary>
	public partial class FloatingTime : ContentView
	{
		static FloatingTime _instance;

		public static FloatingTime Instance { get { return _instance; } }

		public double EffectiveEnd { get { return panel.Width + panel.X; } }

		public void UpdateCurrent(DateTime? inCurrentStep)
		{
			// A null step means no GRIB is loaded, and the label says so.
			if (inCurrentStep == null)
			{
				lblStep.Text = Translate.NoGribLoaded;
				return;
			}
			lblStep.Text = ConversionUnits.GetDateTimeString(inCurrentStep.Value);
		}

		// Animation modes active or not
		public bool isPlay = true;

		public FloatingTime()
		{
			_instance = this;

			InitializeComponent();

			// isPlay starts true, so forcing it here sets it to false and the buttons start
			// hidden.
			PlayMode(true);

			TapGestureRecognizer tap = new TapGestureRecognizer();
			tap.Tapped += (object sender, EventArgs e) => 
			{ 
				MainPage.Instance.ShowTimeStepSelector(); 
			};
			lblStep.GestureRecognizers.Add(tap);
		}

		/// <summary>
		/// Without forceHide it toggles; with forceHide it hides only if shown, else returns false
		/// with no fade. Returns the new state.
		/// </summary>
		public bool PlayMode(bool forceHide = false)
		{
			if (!forceHide)
				isPlay = !isPlay;
			else if (isPlay)
				isPlay = false;
			else
				return false;
			
			Opacity = 0;
			playBtn.IsVisible = isPlay;
			pauseBtn.IsVisible = isPlay;
			this.FadeTo(1, 500);

            // Hiding resets the play icon and stops any running animation.
            if (!isPlay)
            {
                playBtn.Source = ImageSource.FromFile("play.png");
                MainPage.Instance.glView.StopAnimatedOverlays();
            }

			return isPlay;
		}

		void Play(object sender, EventArgs e)
		{
			playBtn.Source = ImageSource.FromFile("playactive.png");
			// The time-steps preference must parse as an integer, or Int32.Parse throws.
			MainPage.Instance.glView.StartAnimatedOverlays(Int32.Parse(SquidPreferences.Instance.GetString(PreferenceItem.Key_TimeSteps)));
		}

		void Pause(object sender, EventArgs e)
		{
			playBtn.Source = ImageSource.FromFile("play.png");
			MainPage.Instance.glView.StopAnimatedOverlays();
		}
	}

	/// <summary>
	/// Image that can be tapped like a button and blinks when clicked.
	/// </summary>
	public class ImageButton : Image
	{
		public event EventHandler Clicked
		{
			// Subscribers attach directly to the tap recognizer, so Clicked fires on each tap.
			add { tap.Tapped += value; }
			remove { tap.Tapped -= value; }
		}

		TapGestureRecognizer tap = new TapGestureRecognizer();

		public ImageButton()
		{
			GestureRecognizers.Add(tap);

			// Blinks by dropping opacity to 0 for 200 ms.
			Clicked += async (object sender, EventArgs e) =>
			{
				Opacity = 0;
				await Task.Delay(200);
				Opacity = 1;
			};
		}
	}
}
