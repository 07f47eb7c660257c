/*
 * Recognises taps, double taps, two-finger taps, one-finger drags and two-finger pinches from the
 * phases and positions passed to Touch. Each result goes to the handler only when its type is in
 * the list given to the constructor. Touch keeps the whole gesture in fields: a Down while no
 * gesture is active resets them, and Cancel or the last Up ends the gesture. The time and place of
 * the last single tap carry over, so the next tap can count as a double tap.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace XTouch
{
    public enum XTouchPhase
    {
        Down,
        Move,
        Up,
        Cancel
    }

    public class XTouchView : View
    {
        /// <summary>
        /// Slop is how far in DIPs a finger may stray before it counts as moved. A tap must end
        /// within TapMs of the Down, and a double tap must follow within DoubleTapMs.
        /// </summary>
        const float Slop = 8;
        const long TapMs = 500;
        const long DoubleTapMs = 300;

        readonly List<XTouchType> types;
        readonly XTouchHandler handler;

        float startX, startY, lastX, lastY, lastTapX, lastTapY, pinchDist, factor = 1;
        int maxPointers;
        bool moved, dragging, pinching, active;
        DateTime downTime, lastTap = DateTime.MinValue;

        public XTouchView(List<XTouchType> inTypes, XTouchHandler inHandler)
        {
            types = inTypes;
            handler = inHandler;
        }

        void Send(XTouchEvent e)
        {
            if (types.Contains(e.touchType))
            {
                handler(e);
            }
        }

        void EndDrag(bool done)
        {
            // With done true, this sends the final drag event and clears dragging, so a second
            // call sends nothing.
            if (dragging)
            {
                Send(new XTouchDragEvent { X = startX, Y = startY, XEnd = lastX, YEnd = lastY, Done = done });
                dragging = !done;
            }
        }

        // DIPs in the view; Down: first finger; Move: the fingers down after any change; Up: the last finger lifted
        public void Touch(XTouchPhase phase, float[] x, float[] y)
        {
            int count = x.Length;
            // A Down arriving while a gesture is active does not restart it.
            if (phase == XTouchPhase.Down && !active)
            {
                active = true;
                startX = lastX = x[0];
                startY = lastY = y[0];
                maxPointers = 1;
                moved = dragging = pinching = false;
                factor = 1;
                downTime = DateTime.Now;
            }
            if (!active)
            {
                return;
            }
            if (phase == XTouchPhase.Cancel)
            {
                EndDrag(true);
                if (pinching)
                {
                    Send(new XTouchPinchEvent { Factor = factor, Done = true });
                }
                active = false;
                return;
            }

            if (count >= 2)
            {
                float dist = (float)Math.Sqrt((x[1] - x[0]) * (x[1] - x[0]) + (y[1] - y[0]) * (y[1] - y[0]));
                // The first two-finger update only records the baseline distance and ends any
                // drag. Clamping the baseline to at least 1 keeps the later division finite.
                if (maxPointers < 2)
                {
                    maxPointers = 2;
                    EndDrag(true);
                    pinchDist = Math.Max(dist, 1);
                }
                else
                {
                    // For example, a baseline of 100 and a distance now of 150 give a factor of
                    // 1.5. Once the change has exceeded Slop, moved stays true, so pinch events
                    // keep coming even near the baseline.
                    factor = dist / pinchDist;
                    if (Math.Abs(dist - pinchDist) > Slop)
                    {
                        moved = true;
                    }
                    if (moved)
                    {
                        pinching = true;
                        Send(new XTouchPinchEvent { Factor = factor });
                    }
                }
                // While two fingers are down, neither pinch-end nor tap handling runs.
                return;
            }
            else if (count == 1 && maxPointers == 1)
            {
                // Only a gesture that never had a second finger can drag.
                lastX = x[0];
                lastY = y[0];
                if (Math.Abs(lastX - startX) > Slop || Math.Abs(lastY - startY) > Slop)
                {
                    moved = true;
                }
                if (moved)
                {
                    dragging = true;
                    // Each one-finger update after moving sends a drag event. The Up sends the
                    // last one, marked Done.
                    EndDrag(phase == XTouchPhase.Up);
                }
            }

            // A pinch ends once, when fewer than two fingers remain.
            if (pinching && count < 2)
            {
                pinching = false;
                Send(new XTouchPinchEvent { Factor = factor, Done = true });
            }

            if (phase != XTouchPhase.Up || count > 1)
            {
                return;
            }

            active = false;
            // A moved gesture or a press longer than TapMs gives no tap at all.
            if (moved || (DateTime.Now - downTime).TotalMilliseconds > TapMs)
            {
                return;
            }
            if (maxPointers > 1)
            {
                Send(new XTouchDoubleFingerTapEvent { X = startX, Y = startY });
            }
            else if (types.Contains(XTouchType.DoubleRepeatTap) && (DateTime.Now - lastTap).TotalMilliseconds < DoubleTapMs
                     && Math.Abs(lastTapX - startX) < 4 * Slop && Math.Abs(lastTapY - startY) < 4 * Slop)
            {
                lastTap = DateTime.MinValue;
                Send(new XTouchDoubleRepeatTapEvent { X = startX, Y = startY });
            }
            else
            {
                lastTap = DateTime.Now;
                lastTapX = startX;
                lastTapY = startY;
                Send(new XTouchTapEvent { X = startX, Y = startY });
            }
        }
    }
}
