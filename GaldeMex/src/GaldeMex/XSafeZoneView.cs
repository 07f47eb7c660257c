/*
 * Pads its content by the thickness XSafeZoneHelper.GetSafeThickness returns for the chosen sides,
 * and all four sides are on unless the constructor or SetSides says otherwise. The padding is
 * refreshed on every size change. It is also refreshed while measuring, for as long as
 * XSafeZoneHelper.isInitialized is false.
 */
using NGraphics;
using NControl;
using Color = Xamarin.Forms.Color;
using Rectangle = Xamarin.Forms.Rectangle;
using Xamarin.Forms;

namespace GaldeMex
{
    public class XSafeZoneView : Xamarin.Forms.ContentView
    {
        public XSafeZoneView()
        {
            this.SizeChanged += (sender, e) =>
            {
                this.UpdatePadding();
            };
        }

        public XSafeZoneView(bool top, bool bottom, bool left, bool right)
        {
            Top = top;
            Bottom = bottom;
            Left = left;
            Right = right;
            this.SizeChanged += (sender, e) =>
            {
                this.UpdatePadding();
            };
        }

        private bool Top = true;
        private bool Bottom = true;
        private bool Left = true;
        private bool Right = true;

        /// <summary>
        /// This only stores the flags; the padding changes at the next UpdatePadding call, size
        /// change or measure made before the helper is initialized.
        /// </summary>
        public void SetSides(bool top, bool bottom, bool left, bool right)
        {
            Top = top;
            Bottom = bottom;
            Left = left;
            Right = right;
        }

        protected override Xamarin.Forms.SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            if (!XSafeZoneHelper.isInitialized)
            {
                UpdatePadding();
            }
            return base.OnMeasure(widthConstraint, heightConstraint);
        }

        public void UpdatePadding()
        {
            base.Padding = XSafeZoneHelper.GetSafeThickness(Top, Bottom, Left, Right);
        }
    }
}
