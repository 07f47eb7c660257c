/*
 * A framed card showing one variable at a point: its name, value and unit, an optional direction
 * with a degree sign, and the source model name. Bind attaches the variable and data manager and
 * fills the name, unit and source. Update reads both, so it must follow Bind and precede Unbind.
 * Each Update sets colors, changes font sizes and visibility only when the mode differs from the
 * last call, then fetches the item for the current step or a given time and formats it. Select
 * dims the card when unselected and outlines it when selected.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using SquidShared;

namespace GaldeMex
{
	public class VariableInfoView : SquidFrame
    {
		public Variable vari;
		public DorroZaGribManager man;
		Label lblValue = new Label();
		Label lblUnit = new Label();
		Label lblValue2 = new Label();
		Label lblUnit2 = new Label();
		Label lblVarName = new Label();
		Label lblSource = new Label();
		string currentFilename = "";
		public string sourceName = "";

		public Color? myColor;

		/// <summary>
		/// Last applied mode, so layout changes run only when the mode changes; null forces the
		/// next Update to apply them, which Unbind relies on.
		/// </summary>
		InfoMode? previousMode = null;
		bool shouldDiff = false;

		StackLayout stkData = new StackLayout();
		StackLayout stkContent = new StackLayout();

		public VariableInfoView()
		{
			stkData.Orientation = StackOrientation.Horizontal;
			stkData.HorizontalOptions = LayoutOptions.Center;
			stkData.Children.Add(lblValue);
			stkData.Children.Add(lblUnit);
			stkData.Children.Add(lblValue2);
			stkData.Children.Add(lblUnit2);
			stkData.Spacing = 1;
			stkContent.Children.Add(lblVarName);
			stkContent.Children.Add(stkData);
			stkContent.Children.Add(lblSource);
			stkContent.Spacing = 1;

			lblValue.VerticalOptions = LayoutOptions.End;
			lblValue.YAlign = TextAlignment.End;

			lblValue2.VerticalOptions = LayoutOptions.End;
			lblValue2.YAlign = TextAlignment.End;

			lblVarName.FontSize = Constants.kFontMedium * 0.7;
			lblVarName.HorizontalOptions = LayoutOptions.Center;
			lblVarName.XAlign = TextAlignment.Center;

			lblSource.FontSize = Constants.kFontMedium * 0.7;
			lblSource.HorizontalOptions = LayoutOptions.Center;
			lblSource.XAlign = TextAlignment.Center;

			lblUnit.FontSize = Constants.kFontMedium * 0.7;
			lblUnit.TextColor = Color.FromHex("#357AB7");
			lblUnit.VerticalOptions = LayoutOptions.Center;
			lblUnit.YAlign = TextAlignment.End;
			lblUnit2.FontSize = Constants.kFontMedium * 0.7;
			lblUnit2.TextColor = Color.FromHex("#357AB7");
			lblUnit2.VerticalOptions = LayoutOptions.Center;
			lblUnit2.YAlign = TextAlignment.End;
			lblUnit2.Text = "°";

			Content = stkContent;
			BackgroundColor = Color.FromRgba(255, 255, 255, 190);
			Rounded = 5;
			BorderThickness = 0;
			HasShadow = false;
			Padding = new Thickness(3, 3);
			HorizontalOptions = LayoutOptions.FillAndExpand;
		}

		public void Select(bool isSelected)
		{
			if (!isSelected)
			{
				BorderThickness = 0;
				Opacity = 0.5;
			}
			else
			{
				BorderThickness = 1;
				try
				{
					// Any exception while setting the outline color is ignored, and opacity is
					// still set.
					OutlineColor = Constants.kMainColorDarkColor;
				}
				catch
				{}
				Opacity = 1;
			}
		}

		public void Bind(Variable inVariable, DorroZaGribManager inManager, bool inShouldDiff)
		{
			vari = inVariable;
			man = inManager;
			shouldDiff = inShouldDiff;

			lblVarName.Text = inVariable.CleanShortName;

			lblUnit.Text = vari.Unit;
			lblUnit2.IsVisible = inVariable.HasTwoParam;
			lblValue2.IsVisible = inVariable.HasTwoParam;


			lblSource.Text = "";
			currentFilename = man.FilePath;


			// The source name is filled only when a stored file record has the same file name and
			// the manager has a base model. Otherwise it stays empty, which later hides the source
			// label.
			if (ISquidTable<GribFile>.All.Where(t => t.filename == System.IO.Path.GetFileName(man.FilePath)).FirstOrDefault() != null)
			{
				if (man.BaseModel != null)
				{
					 {
						lblSource.Text = man.BaseModel.CleanName;
						sourceName = man.BaseModel.CleanName;
					}						
				}
			}
			// When diffing, the manager's color marks the source; otherwise it is black.
			if (shouldDiff && man.managerColor != null)
			{
				lblSource.TextColor = Color.FromRgb(man.managerColor.Value.R, man.managerColor.Value.G, man.managerColor.Value.B);
			}
			else
				lblSource.TextColor = Color.Black;
			
		}

		public void Unbind()
		{
			vari = null;
			man = null;
			this.previousMode = null;
		}

		public void Update(InfoMode inMode, double latitude, double longitude, DateTime? specificTime = null)
		{
			// A set myColor overrides the value and unit colors; otherwise values are black and
			// units blue.
			if (myColor != null)
			{
				lblValue.TextColor = myColor.Value;
				lblValue2.TextColor = myColor.Value;
				lblUnit.TextColor = myColor.Value;
				lblUnit2.TextColor = myColor.Value;
			}
			else
			{
				lblValue.TextColor = Color.Black;
				lblValue2.TextColor = Color.Black;
				lblUnit.TextColor = Color.FromHex("#357AB7");
				lblUnit2.TextColor = Color.FromHex("#357AB7");
			}

			if (shouldDiff && man.managerColor != null)
				this.lblSource.TextColor = Color.FromRgb(man.managerColor.Value.R, man.managerColor.Value.G, man.managerColor.Value.B);
			else
				this.lblSource.TextColor = Color.Black;

			if (this.previousMode != inMode)
			{
				this.previousMode = inMode;
				// Unknown mode uses a smaller font, hides the name, and shows the source only when
				// diffing and a name exists.
				if (inMode == InfoMode.Unknown)
				{
					if (Device.Idiom == TargetIdiom.Tablet)
						lblValue.FontSize = Constants.kFontMedium * 0.8;
					else
						lblValue.FontSize = Constants.kFontMedium * 1.0;

					lblValue2.FontSize = lblValue.FontSize;
					lblVarName.IsVisible = false;
					if (lblSource.Text != "" && shouldDiff)
					{
						lblSource.IsVisible = true;
					}
					else
					{
						lblSource.IsVisible = false;
					}
				}
				else if (inMode == InfoMode.AllVariables || inMode == InfoMode.AllModels)
				{
					if (Device.Idiom == TargetIdiom.Tablet)
						lblValue.FontSize = Constants.kFontMedium * 1.0;
					else
						lblValue.FontSize = Constants.kFontMedium * 1.4;

					lblValue2.FontSize = lblValue.FontSize;
					lblVarName.IsVisible = true;
					if (lblSource.Text != "")
					{
						if (inMode == InfoMode.AllVariables || shouldDiff)
						{
							lblSource.IsVisible = true;
						}
						else
						{
							lblSource.IsVisible = false;
						}
					}
					else
						lblSource.IsVisible = false;
				}

			}
		
			MeteogramItem item;
			if (specificTime == null)
				item = man.GetCurrentStepMeteogram(latitude, longitude, vari);
			else
			{
				item = man.GetMeteogram(latitude, longitude, vari, new System.Collections.Generic.List<DateTime>() { specificTime.Value }).MeteogramList.FirstOrDefault();
				// An item from any other step is dropped, so the card shows N/A instead of a
				// nearby time.
				if (item != null && item.Step != specificTime.Value)
					item = null;
			}
			
			if (item != null && item.IsDefined)
			{
				string unit;

				var val = UserPreferencesConvertedValues.ConvertToPreferred(vari.Unit, item.Value, out unit);
				// One decimal, or none if the text runs past 4 characters: 123.46 → "123.5" →
				// "123", and −12.34 → "−12.3" → "−12".
				var str = Math.Round(val, 1).ToString();

				if (str.Length > 4)
					str = Math.Round(val, 0).ToString();
				
				lblUnit.Text = unit ;
				lblValue.Text = str;
				if (vari.HasTwoParam)
				{
					var invUnit = "deg";
					// The direction is converted as "deg inv" when the band has the Current
					// representation, else as "deg"; the returned unit is not displayed.
					if (item.Band.Representations.Contains(VariableRepresentation.Current))
						invUnit = "deg inv";
					lblValue2.Text = " " + Math.Round(UserPreferencesConvertedValues.ConvertToPreferred(invUnit, item.Direction, out unit)).ToString();
				}
			}
			else
			{
				// Undefined or missing data shows N/A, including the second value, whether it is
				// visible or not.
				lblValue.Text = "N/A";
				lblUnit.Text = "";
				lblValue2.Text = " N/A";
			}

		}
    }
}
