// Stand-in for Android.Views: View (renderer base), ViewGroup and MotionEvent.
using System;
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;

namespace Android.Views
{
    public class View
    {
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
        PointerDown = 5,
        PointerUp = 6,
        Mask = 0xff,
        PointerIndexMask = 0xff00,
        PointerIndexShift = 8,
    }

    public class MotionEvent
    {
        readonly float[] xs, ys;

        public MotionEvent(MotionEventActions action, float[] xs, float[] ys) => (Action, this.xs, this.ys) = (action, xs, ys);

        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState) => new MotionEvent(action, new[] { x }, new[] { y });

        public MotionEventActions Action { get; }
        public MotionEventActions ActionMasked => Action & MotionEventActions.Mask;
        public int ActionIndex => (int)(Action & MotionEventActions.PointerIndexMask) >> 8;
        public int PointerCount => xs.Length;
        public float X => xs[0];
        public float Y => ys[0];
        public float GetX() => xs[0];
        public float GetY() => ys[0];
        public float GetX(int pointerIndex) => xs[pointerIndex];
        public float GetY(int pointerIndex) => ys[pointerIndex];
        public int GetPointerId(int pointerIndex) => pointerIndex;
    }
}
