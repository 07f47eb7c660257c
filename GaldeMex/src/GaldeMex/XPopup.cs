/*
 * Shows a modal page asking for one number and returns a Task<double?> that completes when the
 * user answers. The entry starts with inValue if one is given. OK swaps commas for dots and parses
 * with a fixed dot separator, giving null if parsing fails. Cancel, or the page disappearing
 * without an answer, also gives null, so callers treat null as no value.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace GaldeMex
{
	public static class XPopup
	{
		public static NumberFormatInfo formatInfo;

		static XPopup()
		{
			// A fixed dot separator keeps parsing independent of the device culture.
			formatInfo = new NumberFormatInfo();
			formatInfo.NumberDecimalSeparator = ".";
			formatInfo.NumberGroupSeparator = ",";
		}

		public static Task<double?> InputValue(INavigation navigation, string inMessage, double? inValue)
		{
			var tcs = new TaskCompletionSource<double?>();

			Label label = new Label {
				Text = inMessage
			};

			// ToString uses the current culture, so 7.5 may show as "7,5"; the OK handler turns
			// the comma back into a dot before parsing.
			Entry txtInput = new Entry {
				Text = inValue != null ? inValue.Value.ToString() : null,
				Keyboard = Keyboard.Numeric
			};

			Button okBtn = new Button {
				Text = Translate.OK,
				WidthRequest = 100,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};

			// Set before the pop so the Disappearing handler, which the pop triggers, cannot
			// complete the task with null before the button handler sets its own result.
			bool answered = false;
			okBtn.Clicked += async (s, e) => {
				// Null text becomes empty, which fails to parse and gives null.
				var result = (txtInput.Text ?? "").Replace(',', '.');
				answered = true;
				await navigation.PopModalAsync();

				try
				{
					tcs.SetResult(double.Parse(result, formatInfo));
				}
				catch
				{
					tcs.SetResult(null);
				}
			};

			Button cancelBtn = new Button {
				Text = Translate.Cancel,
				WidthRequest = 100,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};

			cancelBtn.Clicked += async (s, e) => {
				answered = true;
				await navigation.PopModalAsync();
				tcs.SetResult(null);
			};

			var stackSub = new StackLayout 
			{
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.Fill,
				Children = { okBtn, cancelBtn }
			};

			var stack = new StackLayout 
			{ 
				Padding = new Thickness(0, 40, 0, 0),
				Spacing = 10,
				VerticalOptions = LayoutOptions.StartAndExpand,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Orientation = StackOrientation.Vertical,
				Children = { label, txtInput, stackSub }
			};

			var page = new ContentPage();
			page.Content = stack;
			// Covers every other way the page can close; TrySetResult does nothing if a result is
			// already set.
			page.Disappearing += (s, e) => { if (!answered) tcs.TrySetResult(null); };
			// The push is not awaited, so focus is requested straight away.
			navigation.PushModalAsync(page);
			txtInput.Focus();
			return tcs.Task;
		}
	}
}
