/*
 * Enumerates touch gesture kinds and declares a handler delegate that receives one XTouchEvent.
 */
namespace XTouch
{
    public enum XTouchType : int
    {
        Tap = 0,
        DoubleFingerTap = 1,
        Pinch = 2,
        Drag = 3,
        DoubleRepeatTap = 4
    }

    public delegate void XTouchHandler(XTouchEvent inEvent);
}
