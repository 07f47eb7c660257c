// Stand-in for the Android OpenGLView renderer: an OpenTK window (GL 2.1 compatibility) that runs OnDisplay.
using System;
using System.Runtime.InteropServices;
using Android.App;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Input;

namespace Xamarin.Forms.Platform.Android
{
    sealed class GLHost
    {
        static GLHost()
        {
            NativeLibrary.SetDllImportResolver(typeof(GameWindow).Assembly, (name, asm, path) =>
            {
                foreach (var n in new[] { name, name + ".so.6", name + ".so.1", name + ".so.2" })
                {
                    if (NativeLibrary.TryLoad(n, asm, path, out var h)) return h;
                }
                return IntPtr.Zero;
            });
            // As on Android, a GL call made where no context is current does nothing: until a window's
            // context loads the real entry points, each one points at a function that returns 0.
            var points = (IntPtr[])typeof(OpenTK.Graphics.ES20.GL).GetField("EntryPoints", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null);
            for (int i = 0; i < points.Length; i++)
            {
                if (points[i] == IntPtr.Zero) points[i] = Marshal.GetFunctionPointerForDelegate(noContext);
            }
        }

        delegate IntPtr NoContextCall();
        static readonly NoContextCall noContext = () => IntPtr.Zero;

        readonly OpenGLView view;
        GameWindow window;
        Rectangle shown;

        public GLHost(OpenGLView view)
        {
            this.view = view;
            ((IOpenGlViewController)view).DisplayRequested += (s, e) => Draw();
            view.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(OpenGLView.HasRenderLoop) && view.HasRenderLoop) Host.StartTimer(TimeSpan.FromMilliseconds(16), Loop);
            };
            if (view.HasRenderLoop) Host.StartTimer(TimeSpan.FromMilliseconds(16), Loop);
        }

        bool Loop()
        {
            Draw();
            return view.HasRenderLoop;
        }

        void Draw()
        {
            // When DISPLAY is unset, nothing is drawn and no window opens. On Android the renderer
            // always draws into a GLSurfaceView inside the page.
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")) || view.OnDisplay == null || view.Width <= 0 || view.Height <= 0) return;
            var d = Host.Density;
            var b = FormsHost.Bounds(view);
            if (window == null)
            {
                // The view gets its own fixed-size desktop window, placed at its page bounds times
                // density. On Android it draws within the view hierarchy.
                window = new GameWindow((int)(b.Width * d), (int)(b.Height * d), GraphicsMode.Default, "Squid Mobile", GameWindowFlags.FixedWindow, DisplayDevice.Default, 2, 1, GraphicsContextFlags.Default);
                window.Closed += (s, e) => Host.Quit();
                window.KeyDown += (s, e) =>
                {
                    // Escape stands in for the Android back button.
                    if (e.Key == Key.Escape) Activity.Current?.OnBackPressed();
                };
                window.MouseDown += (s, e) => FormsHost.Touch(global::Android.Views.MotionEventActions.Down, e.X + (float)(shown.X * d), e.Y + (float)(shown.Y * d));
                window.MouseUp += (s, e) => FormsHost.Touch(global::Android.Views.MotionEventActions.Up, e.X + (float)(shown.X * d), e.Y + (float)(shown.Y * d));
                window.MouseMove += (s, e) =>
                {
                    if (e.Mouse.IsAnyButtonDown) FormsHost.Touch(global::Android.Views.MotionEventActions.Move, e.X + (float)(shown.X * d), e.Y + (float)(shown.Y * d));
                };
                window.Visible = true;
                Host.Idle += () =>
                {
                    if (window.Exists) window.ProcessEvents();
                };
            }
            if (b != shown)
            {
                shown = b;
                window.ClientSize = new System.Drawing.Size((int)(b.Width * d), (int)(b.Height * d));
                window.Location = new System.Drawing.Point((int)(b.X * d), (int)(b.Y * d));
            }
            window.MakeCurrent();
            view.OnDisplay(new Rectangle(0, 0, b.Width * d, b.Height * d));
            window.SwapBuffers();
        }
    }
}
