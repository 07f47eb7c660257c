/*
 * Extends a Frame with bindable BorderThickness and Rounded values, both defaulting to 0, which
 * the Android renderer scales by screen density into the border width and corner radius.
 */
using Xamarin.Forms;

namespace XShape
{
    public class XShapeView : Frame
    {
		public static readonly BindableProperty BorderThicknessProperty = BindableProperty.Create<XShapeView, double>(p => p.BorderThickness, 0);

        public double BorderThickness
        {
            get { return (double)GetValue(BorderThicknessProperty); }
            set { SetValue(BorderThicknessProperty, value); }
        }

        public static readonly BindableProperty RoundedProperty = BindableProperty.Create<XShapeView, double>(p => p.Rounded, 0);

        public double Rounded
        {
            get { return (double)GetValue(RoundedProperty); }
            set { SetValue(RoundedProperty, value); }
        }

    }
}
