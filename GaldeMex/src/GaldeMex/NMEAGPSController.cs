/*
 * NMEAViewItem names which instrument key a box shows, and SquidNMEABoxGrid renders that key as a
 * header above a value and unit pair. The parameterless UpdateValues reads the key's number and
 * unit from NMEAGPSController's shared dictionaries, formats the number and hands plain strings to
 * the three-argument overload. That overload applies the display rules for apparent wind angle and
 * degree units. Font sizes are recomputed from the box size each time it changes.
 */
using System;

using Xamarin.Forms;

namespace GaldeMex
{

    public class NMEAViewItem
    {
        public string key;
        public int color;
    }
    public class SquidNMEABoxGrid : ContentView
    {
        // Main value
        Label unit;
        Label unitShadow;
        Label header;
        Label value;
        StackLayout stack;
        NMEAViewItem item;
        TapGestureRecognizer headerTapped;
        TapGestureRecognizer valueTapped;
        TapGestureRecognizer unitTapped;

        public bool InRose { get; set; }
        public bool IsTop { get; set; }

        public SquidNMEABoxGrid(NMEAViewItem myItem)
        {
            // The item is kept by reference, so changing its key changes what the next
            // UpdateValues call reads.
            item = myItem;
            this.stack = new StackLayout { VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.FillAndExpand, Spacing = 1, Padding = 0 };

            this.unit = new Label()
            {
                Text = "",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };
            this.unitShadow = new Label()
            {
                Text = "",
                Opacity = 0,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            this.value = new Label()
            {
                Text = "---",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            this.header = new Label()
            {
                Text = "",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center
            };




            nextHeader = 0;

            this.stack.Children.Add(header);
            // Value and unit sit side by side in a centred row beneath the header.
            var units = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.Center, Spacing = 0, Padding = 0 };
            units.Children.Add(value);
            units.Children.Add(unit);
            this.stack.Children.Add(units);


            this.Content = stack;
            this.SizeChanged += (sender, e) =>
            {
                UpdateSize();
            };
        }


        public void UpdateSize()
        {
            // Dividing the width by 1.5 lets wide boxes be limited by height; e.g. 150 × 60 gives
            // min(60, 100) = 60, so unit 10, value 20 and header 15.
            double minSize = Math.Min(Height, Width / 1.5);
            unit.FontSize = minSize / 6;
            unitShadow.FontSize = minSize / 6;
            value.FontSize = minSize / 3;
            header.FontSize = minSize / 4;

        }

        // When data is updated, make sure that this is the only place in the code where unit or value is changed.
        // Data edit to value cna be done in UpdateValues(string, string, string) instead.
        //
        public void UpdateValues()
        {
            // Three cases: a stored key shows its value and unit, a key with no reading yet shows
            // "---", and a box without a key also shows "---" as its header.
            if (item.key != null && NMEAGPSController.NMEAValues.ContainsKey(item.key))
            {
                var unitNMEA = "";
                if (NMEAGPSController.NMEAUnits.ContainsKey(item.key))
                {
                    unitNMEA = NMEAGPSController.NMEAUnits[item.key];
                }
                // A null value, as set by NextInputUnit, shows "---"; otherwise at most one
                // decimal, so 12.34 shows "12.3" and 5.0 shows "5".
                var value = NMEAGPSController.NMEAValues[item.key] != null ? NMEAGPSController.NMEAValues[item.key].Value.ToString("0.#") : "---";
                UpdateValues(item.key, value, unitNMEA);
            }
            else if (item.key != null)
            {
                UpdateValues(item.key, "---", "");
            }
            else
            {
                UpdateValues("---", "---", "");
            }

        }


        int nextHeader = 0;
        /// <summary>
        /// The header text is updated on every call, even when the value is suppressed.
        /// </summary>
        public void UpdateValues(string inHeader, string inValue, string inUnit)
        {

            unitShadow.Text = inUnit;

            // A transparent header hides the reading: the value is forced to "---" and the unit
            // label keeps its old text.
            if (header.TextColor == Color.Transparent)
            {
                value.Text = "---";
            }
            else
            {
                // Apparent wind angle is shown with an arrow instead of 0 to 360: 90 gives "90°◄",
                // and 200 gives 360 − 200 = 160, shown as "► 160°  ", with the unit label blanked.
                if (inHeader == "AWA")
                {
                    if (inValue == "---")
                    {
                        value.Text = inValue;
                        unit.Text = " ";
                    }
                    else
                    {
                        // Parses back a string produced by "0.#" formatting; both steps use the
                        // current culture.
                        double actualValue = System.Math.Round(double.Parse(inValue),1);
                        if (actualValue <= 180)
                        {
                            value.Text = actualValue.ToString() + "°◄";
                            unit.Text = " ";
                        }
                        else
                        {
                            actualValue = Math.Round(360 - actualValue, 1);
                            value.Text = "► " + actualValue.ToString() + "°  ";
                            unit.Text = " ";
                        }
                    }
                 }
                else if (inUnit == "°")
                {
                    // Degree units are attached directly to the value and the separate unit label
                    // is blanked.
                    value.Text = " " + inValue + inUnit;
                    unit.Text = " ";
                }
                else
                {
                    value.Text = inValue;
                    unit.Text = inUnit;
                }
            }

            header.Text = inHeader;

        }


    }
}
