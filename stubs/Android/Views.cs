// Stand-in for Android.Views: View (renderer base), ViewGroup and MotionEvent.
using System;
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;

namespace Android.Views
{
    public class View
    {
        /// <summary>
        /// Android's View has no parameterless constructor; this one takes Forms.Context.
        /// </summary>
        public View() : this(Xamarin.Forms.Forms.Context) { }
        public View(Context context) => Context = context ?? new Context();
        public Context Context { get; }
        public Resources Resources => Context.Resources;
        public Drawable Background { get; set; }
        public virtual bool OnTouchEvent(MotionEvent e) => false;
    }

    public class ViewGroup : View
    {
        public ViewGroup() { }
        public ViewGroup(Context context) : base(context) { }
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3,
        PointerUp = 6,
        Mask = 0xff,
        PointerIndexMask = 0xff00,
    }

    public class MotionEvent
    {
        readonly float[] xs, ys;

        public MotionEvent(MotionEventActions action, float[] xs, float[] ys) => (Action, this.xs, this.ys) = (action, xs, ys);

        public MotionEventActions Action { get; }
        public MotionEventActions ActionMasked => Action & MotionEventActions.Mask;
        public int ActionIndex => (int)(Action & MotionEventActions.PointerIndexMask) >> 8;
        public int PointerCount => xs.Length;
        public float GetX(int pointerIndex) => xs[pointerIndex];
        public float GetY(int pointerIndex) => ys[pointerIndex];
    }
}
