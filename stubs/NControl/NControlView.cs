// Stand-in for NControl: a Forms view drawn through an NGraphics canvas into the image it keeps; the Android renderer is only an empty Init
using System;
using System.Collections.Generic;
using NGraphics;
using Xamarin.Forms;
using Point = NGraphics.Point;
using Rect = NGraphics.Rect;
using Size = NGraphics.Size;

namespace NControl.Abstractions
{
    public class NControlView : ContentView
    {
        bool pending;

        public IImage Image { get; private set; }

        public NControlView()
        {
            SizeChanged += (s, e) => Invalidate();
        }

        public virtual void Draw(ICanvas canvas, Rect rect)
        {
        }

        /// <summary>
        /// Repeated calls before the posted redraw runs merge into one. The redraw only stores its
        /// result in Image; it does not redraw a native view.
        /// </summary>
        public void Invalidate()
        {
            if (pending)
            {
                return;
            }
            pending = true;
            Device.BeginInvokeOnMainThread(() =>
            {
                pending = false;
                double density = Android.App.Host.Density;
                var size = new Size(Math.Round(Width * density), Math.Round(Height * density));
                if (size.Width <= 0 || size.Height <= 0)
                {
                    return;
                }
                var canvas = Platforms.Current.CreateImageCanvas(size);
                Draw(canvas, new Rect(size));
                Image = canvas.GetImage();
            });
        }

        public virtual bool TouchesBegan(IEnumerable<Point> points) => false;

        public virtual bool TouchesEnded(IEnumerable<Point> points) => false;
    }
}

namespace NControl.Droid
{
    public static class NControlViewRenderer
    {
        public static void Init()
        {
        }
    }
}
