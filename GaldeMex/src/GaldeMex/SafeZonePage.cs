using Xamarin.Forms;


// allows to block the parts of the screen that should never be crossed by any object.

namespace GaldeMex
{
    internal static class XSafeZoneHelper
    {
        public static bool isInitialized = false;
        public static Thickness GetSafeThickness(bool top, bool bottom, bool left, bool right)
        {
            return new Thickness(0);
        }
    }

    // page that limits zones where objects are drawn.
    public class XSafeZonePage : ContentPage
    {
        // Safe zone is the part of the screen where objects can be placed
        public XSafeZonePage()
        {
            this.SizeChanged += (sender, e) =>
            {
                UpdatePadding();
            };
        }

        public XSafeZonePage(bool top, bool bottom, bool left, bool right)
        {

                Top = top;
                Bottom = bottom;
                Left = left;
                Right = right;
            
            this.SizeChanged += (sender, e) =>
            {
                UpdatePadding();
            };
        }

		public void SetSides(bool top, bool bottom, bool left, bool right)
		{
			Top = top;
			Bottom = bottom;
			Left = left;
			Right = right;
		}

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (!XSafeZoneHelper.isInitialized)
            {
                UpdatePadding();
            }
        }

        private void UpdatePadding()
        {
            Padding = XSafeZoneHelper.GetSafeThickness(Top,Bottom,Left,Right);
        }

        private bool Top = true;
        private bool Bottom = true;
        private bool Left = true;
        private bool Right = true;
    }
}
