/*
 * Android renderer that turns each touch on an XTouchView into arrays of pointer positions in
 * density-independent units plus one XTouchPhase. It hands them to the view's Touch method, which
 * does all gesture recognition.
 */
using Android.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using XTouch.Droid;

[assembly: ExportRenderer(typeof(XTouch.XTouchView), typeof(XTouchViewRenderer))]
namespace XTouch.Droid
{
    public class XTouchViewRenderer : ViewRenderer<XTouchView, Android.Views.View>
    {
        public static void Init()
        {
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            if (Element == null)
            {
                return false;
            }

            var action = e.ActionMasked;
            int skip = action == MotionEventActions.PointerUp ? e.ActionIndex : -1;
            // On PointerUp, the lifting finger is left out of the arrays. On Up, only the one
            // remaining finger is sent.
            int count = action == MotionEventActions.Up ? 1 : e.PointerCount - (skip >= 0 ? 1 : 0);
            float density = Resources.DisplayMetrics.Density;
            var x = new float[count];
            var y = new float[count];
            for (int i = 0, j = 0; j < count; i++)
            {
                if (i != skip)
                {
                    // Dividing by density turns pixels into DIPs; for example, 300 px at density 2
                    // gives 150.
                    x[j] = e.GetX(i) / density;
                    y[j++] = e.GetY(i) / density;
                }
            }

            var phase = action == MotionEventActions.Down ? XTouchPhase.Down
                : action == MotionEventActions.Up ? XTouchPhase.Up
                : action == MotionEventActions.Cancel ? XTouchPhase.Cancel : XTouchPhase.Move;
            Element.Touch(phase, x, y);
            return true;
        }
    }
}
