/*
 * Switches a stack layout between horizontal and vertical according to its current width, and in
 * horizontal mode splits that width evenly among its children. Magic runs on every size change and
 * whenever AutoSize is set, so padding, orientation and child widths are recomputed at both
 * points.
 */
using System;
using Xamarin.Forms;

namespace GaldeMex
{
    public class MagicStackLayout : StackLayout
    {
        bool _autoSize;
        public bool AutoSize
        {
            get { return _autoSize; }
            // Setting the value reruns the layout pass at once rather than waiting for the next
            // size change.
            set { _autoSize = value; Magic(null, null); }
        }
        public MagicStackLayout()
        {
            SizeChanged += Magic;
        }

        public void Magic(object sender, EventArgs e)
        {
            if (AutoSize)
                Padding = XSafeZoneHelper.GetSafeThickness(true, true, true, true);
            else
                Padding = new Thickness(0);
            // Above 620 units wide the children sit side by side; at 620 or below they stack.
            if (Width > 620 )
            {
                if (Orientation != StackOrientation.Horizontal)
                {
                    Orientation = StackOrientation.Horizontal;
                }
            }
            else if (Orientation != StackOrientation.Vertical)
            {
                Orientation = StackOrientation.Vertical;
            }
            if (Orientation == StackOrientation.Horizontal && Children.Count > 1)
            {
                int numWides = Children.Count;
                // Padding has already been updated above, so safe-area insets are subtracted here.
                // Example: width 700, spacing 10, three children and zero padding give (700 - 20 -
                // 0) / 3 ≈ 226.7 each.
                double newWidth = (Width - Spacing * (numWides-1) - Padding.Left - Padding.Right) / numWides;
                foreach (var child in Children)
                {
                    child.WidthRequest = newWidth;
                }
            }
        }
    }
}
