/*
 * Builds a translucent overlay panel that shows the selected waypoint's name and one row each for
 * latitude, longitude, bearing, leg distance and cumulative distance, each row holding a caption,
 * a value and a unit label. The constructor builds the rows once and stores their labels in
 * dictionaries keyed by InfoType. Update later refills them from GetRBValue and GetRBUnit, which
 * read the selection, the moving mark and the current path from Controller.PathEdit. A row is
 * hidden whenever its value comes back null.
 */
using System;
using Xamarin.Forms;
using System.Collections.Generic;
using SquidShared;
using System.Linq;
using Plugin.Iconize;

namespace GaldeMex
{
	public class WPInfoView : SquidFrame
	{
        /// <summary>
        /// Created on first access to Instance and shared after that, so every caller updates the
        /// same panel.
        /// </summary>
        static private WPInfoView _instance;
        static public WPInfoView Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new WPInfoView();
                }
                return _instance;
            }
        }
		/// <summary>
		/// Sets which rows exist and their top-to-bottom order. The WP name is not listed here
		/// because it has its own label.
		/// </summary>
		InfoType[] infoTypes = new InfoType[] { InfoType.Lat, InfoType.Lng, InfoType.BTW, InfoType.DeltaDist, InfoType.Dist };
		Dictionary<InfoType, Label> valueLBL;
		Dictionary<InfoType, Label> unitLBL;
		Dictionary<InfoType, StackLayout> stacks;
		Label nameLBL;
        
		public WPInfoView()
		{
			BackgroundColor = Color.FromRgba(255, 255, 255, 190);

            var fontSize = Constants.kFontMedium * 0.7;
			var activeColor = Color.FromHex("#357AB7");

			valueLBL = new Dictionary<InfoType, Label>();
			unitLBL = new Dictionary<InfoType, Label>();
			stacks = new Dictionary<InfoType, StackLayout>();
			var mainStack = new StackLayout() { Spacing = 3, Padding = 0 };
			Content = mainStack;

			var bigFontSize = fontSize; 
			// Tablets and other non-phone devices get values 15% larger than captions, and the
			// name label is a further 10% larger.
			if(Device.Idiom != TargetIdiom.Phone){
				bigFontSize = fontSize * 1.15;
			}
			nameLBL = new Label()
			{
				HorizontalOptions = LayoutOptions.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				FontSize = bigFontSize *1.1,
			};
			mainStack.Children.Add(nameLBL);

			foreach (var entry in infoTypes)
			{
				var childStackLayout = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0 };

				// Each row is stored in three dictionaries under its InfoType so Update can reach
				// the row and its labels without searching the layout.
				stacks.Add(entry, childStackLayout);

				var label = new Label
				{
					VerticalOptions = LayoutOptions.Center,
					VerticalTextAlignment = TextAlignment.Center,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					FontSize = fontSize,
					TextColor = activeColor,
				};
				label.Text = GetRBName(entry);
                childStackLayout.Children.Add(label);

				label = new Label
				{
					VerticalOptions = LayoutOptions.Center,
					VerticalTextAlignment = TextAlignment.Center,
					FontSize = bigFontSize,
				};
				valueLBL.Add(entry, label);
				childStackLayout.Children.Add(label);

				label = new Label
				{
					VerticalOptions = LayoutOptions.Center,
					VerticalTextAlignment = TextAlignment.Center,

					FontSize = fontSize,
					TextColor = activeColor,
				};
				unitLBL.Add(entry, label);
				childStackLayout.Children.Add(label);
				mainStack.Children.Add(childStackLayout);

			}

			var okBtn = new TextButton
			{
				Text = Translate.OK,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.End,

				TextColor = activeColor,
			};
			// While the compass is active the button switches it instead of changing the
			// selection. Otherwise it calls Select with no waypoint.
			okBtn.Clicked += (sender, e) =>
			{
				if (MainPage.Instance.IsCompasActive())
					MainPage.Instance.SwitchCompass();
				else Controller.PathEdit.Select();
			};

			mainStack.Children.Add(okBtn); 
		}

		public void Update()
		{
			// The work is posted to the main thread so callers on other threads can trigger a
			// refresh. Label text and visibility are only changed inside this callback.
			Device.BeginInvokeOnMainThread(() =>
			{
				nameLBL.Text = GetRBValue(InfoType.WP);
				foreach (var tt in infoTypes)
				{
					if (Controller.PathEdit.selected != null)
					{    
						string szOut = GetRBValue(tt);
              
						// A null result means the value doesn't apply, for example a bearing on a
						// lone waypoint or any error, so the whole row is hidden.
						if (szOut != null)
						{
							valueLBL[tt].Text = szOut;
							unitLBL[tt].Text = GetRBUnit(tt, true);

							stacks[tt].IsVisible = true;

						}
						else stacks[tt].IsVisible = false;


					}
					else
					{
						valueLBL[tt].Text = "N/A";
						unitLBL[tt].Text = "";
						stacks[tt].IsVisible = true;

					}
				}
			});

		}
		public string GetRBValue(InfoType inType)
		{
			WayPoint prevWp = null;
			WayPoint selWp = Controller.PathEdit.selected;
			// Position values come from the mark being dragged when there is one, so the panel
			// follows a drag before the waypoint itself moves.
			WayPoint movingWp = Controller.PathEdit.movingMark != null ? Controller.PathEdit.movingMark : selWp;
			WayPoint nextWp = null;

			int prevIndex = Controller.PathEdit.current.IndexOf(Controller.PathEdit.selected) - 1;
			if (prevIndex >= 0)
			{
				prevWp = Controller.PathEdit.current[prevIndex];
			}
			int nextIndex = Controller.PathEdit.current.IndexOf(Controller.PathEdit.selected) + 1;
			if (nextIndex < Controller.PathEdit.current.Count)
			{
				nextWp = Controller.PathEdit.current[nextIndex];
			}
			string unit = "";
			try
			{
				switch (inType)
				{
					case InfoType.WP:
						return selWp.Name;
					case InfoType.Lat:
						// The formatted coordinate pair is split on '-'. The text before the first
						// dash becomes the latitude and the text after the last dash becomes the
						// longitude.
						return UserPreferencesConvertedValues.GetUserPreferenceCoordinateFormat(movingWp.lat, movingWp.lng).Split('-').First().Trim();
					case InfoType.Lng:
						return UserPreferencesConvertedValues.GetUserPreferenceCoordinateFormat(movingWp.lat, movingWp.lng).Split('-').Last().Trim();
					case InfoType.BTW:
						{
							double value = 0;
							// The incoming leg from the previous waypoint is preferred. The first
							// waypoint of a path falls back to the outgoing leg toward the next
							// one.
							if (prevWp != null)
							{
								value = EditablePathOverlay.ComputeBearing(prevWp, movingWp);

							}
							else if (nextWp != null)
							{
								value = EditablePathOverlay.ComputeBearing(movingWp, nextWp);
							}
							else return null;

							return value.ToString("0.0");
						}
					case InfoType.DeltaDist:
						{
							double value = 0;
							if (prevWp != null)
							{
								value = EditablePathOverlay.ComputeDistance(prevWp, movingWp);
							}
							else if (nextWp != null)
							{
								value = EditablePathOverlay.ComputeDistance(movingWp, nextWp);
							}
							else return null;

							// Distances are computed in metres and converted to the user's unit,
							// then formatted with one decimal.
							return UserPreferencesConvertedValues.ConvertToPreferred("m", value, out unit).ToString("0.0");
						}
					case InfoType.Dist:
						if (MainPage.Instance.IsCompasActive()) return null;
              
						{
							if (prevWp == null)
							{
								return null;
							}
							// The previous waypoint's Distance is added to the last leg, so a
							// previous total of 1200 m and a 300 m leg gives 1500 m before unit
							// conversion.
							double value = EditablePathOverlay.ComputeDistance(prevWp, movingWp) + prevWp.Distance;
							return UserPreferencesConvertedValues.ConvertToPreferred("m", value, out unit).ToString("0.0");
						}

				}
				return "";
			}
			catch
			{
				// Any exception while computing a value becomes null, so Update hides that row
				// instead of failing.
				return null;
			}

		}
		public string GetRBName(InfoType inType)
		{
			switch (inType)
			{
				case InfoType.WP:
					return Translate.Name;
				case InfoType.Lat:
					return "Lat";
				case InfoType.Lng:
					return "Lng";
				case InfoType.DeltaDist:
					return "∆";
				case InfoType.Dist:
					return "∑";
				case InfoType.BTW:
					return "∠";


			}
			return "?";
		}


		public string GetRBUnit(InfoType inType, bool isShort = false)
		{
			switch (inType)
			{
				case InfoType.WP:
					return "";
				case InfoType.Lat:
					return "";
				case InfoType.Lng:
					return "";
				case InfoType.Dist:
				case InfoType.DeltaDist:
					string unit;
					// A value of 1 m is converted only to learn the name of the preferred distance
					// unit, and the converted number is discarded.
					UserPreferencesConvertedValues.ConvertToPreferred("m", 1, out unit);
					return unit;
				case InfoType.BTW:
					return "°";

			}
			return "?";
		}
            
	}
}
