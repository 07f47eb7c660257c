/*
 * Popup that lists every available time step as a tappable label, shows the current step in bold
 * blue, and offers a UTC/Local switch. Each label's text maps back to its date through a
 * dictionary. A tap looks up the date, closes the popup and changes the current step. Flipping the
 * switch toggles and saves the time-mode preference, then rebuilds the list.
 */
using System;
using Xamarin.Forms;
using System.Collections.Generic;
using System.Linq;
using SquidShared;

namespace GaldeMex
{
	public class TimestepSelector : TranslucentPanel
    {
		private StackLayout stk;
		TapGestureRecognizer tap;
		/// <summary>
		/// Maps each label's text to its date; cleared and refilled by GenerateData.
		/// </summary>
		Dictionary<string, DateTime> dico = new Dictionary<string, DateTime>();
		Switch modeSwitch;

		public TimestepSelector()
		{
			BackgroundColor = Color.White;
			Padding = 5;
			stk = new StackLayout();
			stk.Spacing = 10;
			StackLayout stkInside = new StackLayout();
			stkInside.Spacing = 10;
			stkInside.Padding = 0;
			ScrollView scrInside = new ScrollView();
			Content = scrInside;
			scrInside.Content = stkInside;

			tap = new TapGestureRecognizer();
			// One recognizer is shared by all labels; the sender identifies the tapped one.
			tap.Tapped += delegate (object sender, EventArgs e) {
				SwitchStep(sender);
			};

			modeSwitch = new Switch() { VerticalOptions = LayoutOptions.Center };
			// On means the stored mode is anything but "UTC".
			modeSwitch.IsToggled = SquidPreferences.Instance.GetString(PreferenceItem.Key_TimeMode) != "UTC";
			modeSwitch.Toggled += (sender, e) =>
			{
				ToggleTimeMode();
			};

			var stkTime = new StackLayout() { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.Center};
			stkTime.Children.Add(new Label() { Text = "UTC", VerticalOptions = LayoutOptions.Center, VerticalTextAlignment = TextAlignment.Center });
			stkTime.Children.Add(modeSwitch);
			stkTime.Children.Add(new Label() { Text = "Local", VerticalOptions = LayoutOptions.Center, VerticalTextAlignment = TextAlignment.Center });

			stkInside.Children.Add(stkTime);
			stkInside.Children.Add(stk);



			GenerateData();
		}

		void GenerateData()
		{
			dico.Clear();
			stk.Children.Clear();
			// Distinct matters because Dictionary.Add throws on a repeated key.
			foreach (var aDate in SquidMultipleFiles.Instance.AllAvailableSteps.Distinct())
			{
				string aDateString = ConversionUnits.GetDateTimeString(aDate);
				dico.Add(aDateString, aDate);
				var aLabel = new Label();
				stk.Children.Add(aLabel);
				if (aDate == SquidMultipleFiles.Instance.CurrentStep.Value)
				{
					aLabel.TextColor = Color.FromHex("#357AB7");
					aLabel.FontAttributes = FontAttributes.Bold;
				}

				aLabel.Text = aDateString;
				aLabel.GestureRecognizers.Add(tap);
				aLabel.HorizontalOptions = LayoutOptions.CenterAndExpand;
				aLabel.HorizontalTextAlignment = TextAlignment.Center;
			}

		}

		void ToggleTimeMode()
		{
			// "UTC" becomes "LOC"; any other value becomes "UTC".
			if (SquidPreferences.Instance.GetString(PreferenceItem.Key_TimeMode) == "UTC")
				SquidPreferences.Instance.SetPref(PreferenceItem.Key_TimeMode, "LOC");
			else
				SquidPreferences.Instance.SetPref(PreferenceItem.Key_TimeMode, "UTC");
			SquidPreferences.Instance.SavePrefs();

			GenerateData();
		}

		void SwitchStep(object sender)
		{
			
			var label = sender as Label;


			// The lookup relies on the label text still matching the key built in GenerateData.
			var aDate = dico[label.Text];
			MainPage.Instance.DismissPopup();
			SquidMultipleFiles.Instance.ChangeCurrentStep(aDate);
		}
    }
}
