/*
 * Renders XShapeView on Android as a frame whose background is a GradientDrawable holding the
 * view's corner radius, fill color and border. The drawable is built on the first property change
 * that finds no GradientDrawable background. Sizes are scaled from device-independent units by
 * DisplayMetrics.Density, and later changes to a matching property update only that part of the
 * drawable.
 */
using System.ComponentModel;
using Android.Content;
using Android.Graphics.Drawables;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using XShape.Droid;

[assembly:ExportRenderer(typeof(XShape.XShapeView), typeof(XShapeViewRenderer))]
namespace XShape.Droid
{
    public class XShapeViewRenderer : FrameRenderer
    {
        public static void Init()
        {
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var gradientDrawable = this.Background as GradientDrawable;

            if (gradientDrawable == null)
            {
                gradientDrawable = new GradientDrawable();
                // E.g. Rounded 8 on a density-2 screen gives a 16-pixel radius; the stroke width
                // below is truncated to whole pixels.
                gradientDrawable.SetCornerRadius((float)((XShapeView)Element).Rounded * Resources.DisplayMetrics.Density);
                gradientDrawable.SetColor(((XShapeView)Element).BackgroundColor.ToAndroid());
                gradientDrawable.SetStroke((int)(((XShapeView)Element).BorderThickness * Resources.DisplayMetrics.Density), ((XShapeView)Element).OutlineColor.ToAndroid());

                Background = gradientDrawable;
            }

            base.OnElementPropertyChanged(sender, e);

            switch (e.PropertyName)
            {
                case "BorderThickness":
                case "BorderColor":
                    gradientDrawable.SetStroke((int)(((XShapeView)Element).BorderThickness * Resources.DisplayMetrics.Density), ((XShapeView)Element).OutlineColor.ToAndroid());
                    break;
                case "BackgroundColor":
                    gradientDrawable.SetColor(((XShapeView)Element).BackgroundColor.ToAndroid());
                    break;
                case "Rounded":
                    gradientDrawable.SetCornerRadius((float)((XShapeView)Element).Rounded * Resources.DisplayMetrics.Density);
                    break;
            }
        }
    }
}
