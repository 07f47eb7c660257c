/*
 * Builds a vertical stack of header rows that sum up a routing file, one row per entry of hdrTypes
 * in order. The constructor creates the layout and hands each type to GenerateHDRItem. That method
 * asks RoadBookView for the name, the value at the current UTC time and the unit, and wraps the
 * three labels in a translucent white frame.
 */
using System;

using Xamarin.Forms;
using XOrganized;
using SquidShared;
namespace GaldeMex
{
    public class RoadBookSummary : ContentView
    {

        /// <summary>
        /// Each row is a name label that expands to take spare width, then the value, then a
        /// smaller unit label; phones get tighter padding.
        /// </summary>
        void GenerateHDRItem(SquidRoutingFile inFile , XOrganizedLayout vertS, InfoType infoT)
        {
            StackLayout lineS = new StackLayout { Orientation = StackOrientation.Horizontal };
            lineS.VerticalOptions = LayoutOptions.Center;
            lineS.Spacing = 0;
            var label = new Label {  VerticalOptions = LayoutOptions.Center, VerticalTextAlignment = TextAlignment.Center,  HorizontalOptions = LayoutOptions.FillAndExpand , TextColor = Constants.kMainColorDarkColor, FontSize = Constants.kFontMedium * 0.85};
            label.Text = RoadBookView.GetRBName(infoT, false) + "  ";
            lineS.Children.Add(label);
            label = new Label { VerticalOptions = LayoutOptions.Center, VerticalTextAlignment = TextAlignment.Center,  FontSize = Constants.kFontMedium * 0.85};
            label.Text = RoadBookView.GetRBValue(inFile, DateTime.UtcNow, infoT, false);
            lineS.Children.Add(label);
            label = new Label { VerticalOptions = LayoutOptions.Center, VerticalTextAlignment = TextAlignment.Center, TextColor = Constants.kMainColorDarkColor, FontSize = Constants.kFontMedium * 0.65 };
            label.Text = RoadBookView.GetRBUnit(infoT, true);
            lineS.Children.Add(label);

            SquidFrame sqF = new SquidFrame();
            sqF.Content = lineS;
            sqF.Padding = 0;
            sqF.BackgroundColor = Color.FromRgba(255,255,255,190);
            lineS.Padding = Device.Idiom == TargetIdiom.Phone ? 2 : 5;
            vertS.Children.Add(sqF);
        }
        public RoadBookSummary(SquidRoutingFile file, bool noFilename)
        {
            var spacing = Device.Idiom == TargetIdiom.Phone ? 2 : 5;
            var vertS = new XOrganizedLayout { Padding = 0, Spacing =spacing};
            Content = vertS;
            vertS.HorizontalOptions = LayoutOptions.FillAndExpand;

            foreach (InfoType type in hdrTypes)
            {
                // The filename row is dropped only when noFilename is set; every other type is
                // always shown.
                if (!((type == InfoType.FileName)&& noFilename))
                    GenerateHDRItem(file, vertS, type);
            }
        }
        /// <summary>
        /// Initialised before the constructor body runs, so the loop can read it; the order here is
        /// the display order.
        /// </summary>
        InfoType[] hdrTypes = new InfoType[] { InfoType.FileName, InfoType.Models, InfoType.Polar,  InfoType.Departure,  InfoType.ETA, InfoType.Duration, InfoType.DistTot};
    }
}
