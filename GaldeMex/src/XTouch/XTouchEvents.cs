/*
 * Each subclass sets touchType in its constructor to match its class, so the kind of gesture can
 * be read from the base type. Taps carry X and Y, drags add XEnd and YEnd, pinches carry Factor,
 * and drags and pinches have a Done flag.
 */
namespace XTouch
{
	public abstract class XTouchEvent
	{
		public XTouchType touchType;
		protected XTouchEvent()
		{
		}
	}

	public class XTouchTapEvent : XTouchEvent
	{
		public float X;
		public float Y;
		public XTouchTapEvent()
		{
			touchType = XTouchType.Tap;
		}
	}

	public class XTouchDoubleFingerTapEvent : XTouchEvent
	{
		public float X;
		public float Y;
		public XTouchDoubleFingerTapEvent()
		{
			touchType = XTouchType.DoubleFingerTap;
		}
	}

	public class XTouchDoubleRepeatTapEvent : XTouchEvent
	{
		public float X;
		public float Y;
		public XTouchDoubleRepeatTapEvent()
		{
			touchType = XTouchType.DoubleRepeatTap;
		}
	}

	public class XTouchDragEvent : XTouchEvent
	{
		public float X;
		public float Y;
		public float XEnd;
		public float YEnd;
		public bool Done;
		public XTouchDragEvent()
		{
			touchType = XTouchType.Drag;
		}
	}

	public class XTouchPinchEvent : XTouchEvent
	{
		public float Factor;
		public bool Done;
		public XTouchPinchEvent()
		{
			touchType = XTouchType.Pinch;
		}
	}
}
