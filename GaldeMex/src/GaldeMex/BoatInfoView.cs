/*
 * Builds a semi-transparent overlay that lists the tracked boat's voyage values as labelled rows
 * and refreshes them for the current display mode. The constructor lays out the header labels, one
 * row per info type through GenerateItem, and a button that opens the route log page. GenerateItem
 * stores each row's value label, unit label and row in dictionaries keyed by info type. Update
 * later looks rows up in those dictionaries, fills their text from RoadBookView and hides the rows
 * the mode excludes. SetMode only stores the mode, so Update must follow it for the change to
 * show.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace GaldeMex
{
	public class BoatInfoView : SquidFrame
	{
		static BoatInfoView _instance;

		/// <summary>
		/// The panel is created on the first read and the same one is returned after that.
		/// </summary>
		public static BoatInfoView Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new BoatInfoView();
				}
				return _instance;
			}
		}

		InfoMode currentMode;

		/// <summary>
		/// These are filled by GenerateItem and keyed by info type. Update indexes them directly,
		/// so a type used there without a generated row throws KeyNotFoundException.
		/// </summary>
		Dictionary<InfoType, Label> valueLBL;
		Dictionary<InfoType, Label> unitLBL;
		Dictionary<InfoType, StackLayout> stacks;

		Label nameLBL;
		Label hdrLBL;
		Label srcLBL;

		double lblFontSize;
		double valueFontSize;

		/// <summary>
		/// Appends one horizontal row to vertS: a name label at the start, a value label that
		/// expands into the free width with right-aligned text, and a unit label at the end. A type
		/// generated twice gets two rows, but the dictionaries keep only the last one.
		/// </summary>
		void GenerateItem(StackLayout vertS, InfoType infoT)
		{
			StackLayout lay;
			vertS.Children.Add(lay = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Spacing = 0,
				Children = {
				new Label{ VerticalOptions = LayoutOptions.Center, VerticalTextAlignment=TextAlignment.Center, HorizontalOptions = LayoutOptions.Start,FontSize = lblFontSize, TextColor=Constants.kMainColorDarkColor, Text = RoadBookView.GetRBName(infoT, true)
				}}});
			lay.Children.Add(valueLBL[infoT] = new Label
			{
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HorizontalTextAlignment = TextAlignment.End,
				VerticalTextAlignment = TextAlignment.Center,
				FontSize = lblFontSize*1.15
			});
			lay.Children.Add(unitLBL[infoT] = new Label
			{
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.End,
				VerticalTextAlignment = TextAlignment.Center,
				FontSize = lblFontSize,
				TextColor=Constants.kMainColorDarkColor
			});
			stacks[infoT] = lay;
		}

		/// <summary>
		/// These rows are shown only in AllVariables mode.
		/// </summary>
		InfoType[] infoHdr = new InfoType[] { InfoType.Duration, InfoType.DistTot };
		/// <summary>
		/// These rows are shown and refreshed in every mode.
		/// </summary>
		InfoType[] infoHdrAndShort = new InfoType[] { InfoType.ETA };

		InfoType[] infoTypes = new InfoType[] {InfoType.Lat, InfoType.Lng, InfoType.Dist, InfoType.DistEnd, 
			InfoType.COG,InfoType.SOG,
			InfoType.TWS,InfoType.TWD,InfoType.TWA,
			InfoType.AWS,InfoType.AWD,InfoType.AWA};

		/// <summary>
		/// These rows are hidden in ShortInfo mode. A type only gets a row if it also appears in
		/// infoTypes.
		/// </summary>
		InfoType[] extInfoTypes = new InfoType[] { InfoType.DistEnd, InfoType.TWA,
			InfoType.AWS,InfoType.AWD,InfoType.AWA};

		public BoatInfoView()
		{
			// The alpha of 190 out of 255 lets the map show through the white.
			BackgroundColor = Color.FromRgba(255, 255, 255, 190);

			lblFontSize = Constants.kFontMedium*0.7;
			valueFontSize = lblFontSize;
			// On non-phone idioms valueFontSize is 15% larger, and the header and name labels use
			// 110% of it.
			if (Device.Idiom != TargetIdiom.Phone)
				valueFontSize = lblFontSize*1.15;

			valueLBL = new Dictionary<InfoType, Label>();
			unitLBL = new Dictionary<InfoType, Label>();
			stacks = new Dictionary<InfoType, StackLayout>();

			var vertS = new StackLayout
			{
				Padding = 0,
				Spacing = 2
			};

			Content = vertS;

			hdrLBL = new Label { HorizontalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, FontSize = valueFontSize * 1.1 };
			srcLBL = new Label {HorizontalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, FontSize= lblFontSize, TextColor=Constants.kMainColorDarkColor};
			vertS.Children.Add(hdrLBL);
			vertS.Children.Add(srcLBL);

			// Union drops duplicates and keeps order, giving Duration, DistTot and ETA, so these
			// rows sit between the header labels and nameLBL.
			foreach (var infoT in infoHdr.Union(infoHdrAndShort))
			{
				GenerateItem(vertS, infoT);
			}
			nameLBL = new Label { HorizontalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, FontSize = valueFontSize * 1.1 };
			vertS.Children.Add(nameLBL);
			foreach (var infoT in infoTypes)
			{
				GenerateItem(vertS, infoT);
			}

			var roadBookBTN = new TextButton
			{
				Text = Translate.RoadBook,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.End,
				TextColor = Constants.kMainColorDarkColor
			};
			roadBookBTN.Clicked += (sender, e) =>
			{
				// The route log opens for whatever file is tracked at click time, not at
				// construction.
				SquidPage.Show(MainPage.Instance, new RoadBookPage(SquidShared.SquidMultipleFiles.Instance.Tracked), Translate.RoadBook);
			};
			vertS.Children.Add(roadBookBTN);

			// This fills the rows once at construction, but only if a file is already tracked.
			Update();
		}

		/// <summary>
		/// This stores the mode without redrawing, so the labels keep the old mode until the next
		/// Update.
		/// </summary>
		public void SetMode(InfoMode inMode)
		{
			currentMode = inMode;
		}

		public void Update()
		{
			// When nothing is tracked, the panel keeps its previous text and visibility.
			if (SquidShared.SquidMultipleFiles.Instance.Tracked != null) {
				// The changes are queued onto the main thread, so Update may be called from
				// another thread. The tracked values are read when the queued action runs, so the
				// check is made again there: the route may have been unloaded in between.
				Device.BeginInvokeOnMainThread(() =>
			   {
				   if (SquidShared.SquidMultipleFiles.Instance.Tracked == null) return;
				   if (currentMode != InfoMode.AllVariables)
				   {
					   nameLBL.IsVisible = false;
					   hdrLBL.IsVisible = false;
					   srcLBL.IsVisible = false;
				   }
				   else
				   {
					   nameLBL.IsVisible = true;
					   hdrLBL.IsVisible = true;
					   srcLBL.IsVisible = true;
					   hdrLBL.Text = RoadBookView.GetRBValue(SquidShared.SquidMultipleFiles.Instance.Tracked, SquidShared.SquidMultipleFiles.Instance.Tracked.effectiveDate, InfoType.FileName, false);
					   srcLBL.Text = RoadBookView.GetRBValue(SquidShared.SquidMultipleFiles.Instance.Tracked, SquidShared.SquidMultipleFiles.Instance.Tracked.effectiveDate, InfoType.Models, false);
					   nameLBL.Text = RoadBookView.GetRBValue(SquidShared.SquidMultipleFiles.Instance.Tracked, SquidShared.SquidMultipleFiles.Instance.Tracked.effectiveDate, InfoType.WP, false);
				   }

				   foreach (var infoT in infoHdr)
				   {
					   if (currentMode != InfoMode.AllVariables)
					   {
						   stacks[infoT].IsVisible = false;
					   }
					   else
					   {
						   stacks[infoT].IsVisible = true;
						   valueLBL[infoT].Text = RoadBookView.GetRBValue(SquidShared.SquidMultipleFiles.Instance.Tracked, SquidShared.SquidMultipleFiles.Instance.Tracked.effectiveDate, infoT, false);
						   unitLBL[infoT].Text = RoadBookView.GetRBUnit(infoT, true);
					   }
				   }

				   foreach (var infoT in infoHdrAndShort)
				   {
					   stacks[infoT].IsVisible = true;
					   valueLBL[infoT].Text = RoadBookView.GetRBValue(SquidShared.SquidMultipleFiles.Instance.Tracked, SquidShared.SquidMultipleFiles.Instance.Tracked.effectiveDate, infoT, false);
					   unitLBL[infoT].Text = RoadBookView.GetRBUnit(infoT, true);
				   }

				   foreach (var infoT in infoTypes)
				   {
					   // Hidden rows are not refreshed and keep their last text until they are
					   // shown again.
					   if ((currentMode == InfoMode.ShortInfo) && extInfoTypes.Contains(infoT))
					   {
						   stacks[infoT].IsVisible = false;
					   }
					   else
					   {
						   stacks[infoT].IsVisible = true;
						   valueLBL[infoT].Text = RoadBookView.GetRBValue(SquidShared.SquidMultipleFiles.Instance.Tracked, SquidShared.SquidMultipleFiles.Instance.Tracked.effectiveDate, infoT, false);
						   unitLBL[infoT].Text = RoadBookView.GetRBUnit(infoT, true);
					   }
				   }
				   // Clearing WidthRequest lets GetSizeRequest measure the natural width within
				   // 200 by 1000. That width plus 5 is kept only if it is wider, so the panel
				   // grows but never shrinks. For example, an old width of 180 and a measured 190
				   // give 195, and a later measure of 150 keeps 195.
				   var oldWidth = WidthRequest;
				   WidthRequest = -1;
				   var proposed = this.GetSizeRequest(200, 1000).Request;
				   WidthRequest = Math.Max(oldWidth, proposed.Width + 5);
			   });
			}

		}

	}
}
