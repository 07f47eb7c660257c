// Stand-in for Xamarin.Forms.Platform.Android: Forms.Init, platform services, FormsApplicationActivity, renderer bases.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static Context Context { get; private set; }
        public static bool IsInitialized { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            if (IsInitialized) return;
            Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create);
            Device.PlatformServices = new Platform.Android.PlatformServices();
            Device.Info = new Platform.Android.HostDeviceInfo();
            Device.SetIdiom(Host.Tablet ? TargetIdiom.Tablet : TargetIdiom.Phone);
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(new Platform.Android.SystemResources());
            Platform.Android.FormsHost.FindRenderers();
            IsInitialized = true;
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) => (ElementType, RendererType) = (handler, target);
        public Type ElementType { get; }
        public Type RendererType { get; }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    sealed class PlatformServices : IPlatformServices
    {
        static readonly HttpClient http = new HttpClient();
        public bool IsInvokeRequired => !Host.IsUIThread;
        /// <summary>
        /// Always Light here, whereas Xamarin.Forms on Android follows the system's night mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public string RuntimePlatform => Device.Android;
        public void BeginInvokeOnMainThread(Action action) => Host.Post(action);
        public Ticker CreateTicker() => new HostTicker();
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => GetMD5Hash(input);
        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
        /// <summary>
        /// Always Color.Default here, whereas Xamarin.Forms on Android returns the Android system
        /// colour for a known name.
        /// </summary>
        public Color GetNamedColor(string name) => Color.Default;
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => http.GetStreamAsync(uri, cancellationToken);
        /// <summary>
        /// Returns null here, whereas Xamarin.Forms gives an isolated storage store.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => null;
        public void OpenUriAction(Uri uri) => Host.OpenUri(uri.ToString());
        public void StartTimer(TimeSpan interval, Func<bool> callback) => Host.StartTimer(interval, callback);
        public void QuitApplication() => Host.Quit();

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10,
            NamedSize.Medium => 17,
            NamedSize.Large => 22,
            NamedSize.Body => 16,
            NamedSize.Title => 24,
            NamedSize.Subtitle => 16,
            NamedSize.Caption => 12,
            _ => 14,
        };

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            // Sizes are estimated from the text instead of being measured by a native view.
            var (text, size, pad) = view switch
            {
                Label l => (l.Text ?? l.FormattedText?.ToString(), l.FontSize, 0),
                Button b => (b.Text, b.FontSize, 16),
                Entry e => (e.Text ?? e.Placeholder, e.FontSize, 16),
                Editor e => (e.Text, e.FontSize, 16),
                Picker p => (p.SelectedItem?.ToString(), p.FontSize, 16),
                _ => (null, 0.0, 0),
            };
            if (size == 0) return new SizeRequest(view is Image ? new Size(24, 24) : new Size(40, 40));
            var lines = (text ?? "").Split('\n');
            // Each character is taken as 0.55 of the font size wide. For example, a Button with
            // text Hello at size 14 gives a width of 5 × 14 × 0.55 + 16 = 54.5 and a height of 14
            // × 1.25 + 16 = 33.5. Text wider than the constraint wraps into proportionally more
            // rows.
            double width = lines.Max(s => s.Length) * size * 0.55 + pad, rows = lines.Length;
            if (width > widthConstraint && widthConstraint > 0)
            {
                rows = Math.Ceiling(width * rows / widthConstraint);
                width = widthConstraint;
            }
            return new SizeRequest(new Size(width, rows * size * 1.25 + pad), new Size(Math.Min(width, size + pad), size * 1.25 + pad));
        }
    }

    sealed class HostTicker : Ticker
    {
        int run;

        protected override void EnableTimer()
        {
            var mine = ++run;
            Host.StartTimer(TimeSpan.FromMilliseconds(16), () =>
            {
                if (mine == run) SendSignals(-1);
                return mine == run;
            });
        }

        protected override void DisableTimer() => run++;
    }

    sealed class HostDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(Host.WidthDip * Host.Density, Host.HeightDip * Host.Density);
        public override Size ScaledScreenSize => new Size(Host.WidthDip, Host.HeightDip);
        public override double ScalingFactor => Host.Density;
    }

    sealed class SystemResources : ISystemResourcesProvider
    {
        /// <summary>
        /// Returns an empty dictionary, whereas Xamarin.Forms fills in the built-in device styles.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    static class FormsHost
    {
        static readonly Dictionary<Type, Type> renderers = new Dictionary<Type, Type>();
        static readonly ConditionalWeakTable<Element, object> attached = new ConditionalWeakTable<Element, object>();
        static readonly List<(VisualElement element, global::Android.Views.View renderer)> live = new List<(VisualElement, global::Android.Views.View)>();
        static List<(VisualElement element, global::Android.Views.View renderer)> touched = new List<(VisualElement, global::Android.Views.View)>();

        internal static void FindRenderers()
        {
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (var a in asm.GetCustomAttributes<ExportRendererAttribute>()) renderers[a.ElementType] = a.RendererType;
            }
        }

        internal static void Attach(Application app)
        {
            app.DescendantAdded += (s, e) => Add(e.Element);
            // as Android's platform: the page under a modal disappears while it is shown and appears again when it closes
            app.ModalPushing += (s, e) => Top(app)?.SendDisappearing();
            app.ModalPushed += (s, e) => Show(e.Modal);
            app.ModalPopped += (s, e) => { e.Modal.SendDisappearing(); Top(app)?.SendAppearing(); };
            // no one taps a dialog here: it is logged and dismissed, as by the back button
            MessagingCenter.Subscribe<Page, AlertArguments>(app, Page.AlertSignalName, (p, a) =>
            {
                Console.WriteLine($"alert: {a.Title}: {a.Message} [{a.Accept}/{a.Cancel}] dismissed");
                a.SetResult(false);
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(app, Page.ActionSheetSignalName, (p, a) =>
            {
                Console.WriteLine($"action sheet: {a.Title} [{string.Join("/", a.Buttons)}] dismissed");
                a.SetResult(a.Cancel);
            });
            app.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage)) Show(app.MainPage);
            };
            Show(app.MainPage);
        }

        static Page Top(Application app) => app.MainPage?.Navigation.ModalStack.LastOrDefault() ?? app.MainPage;

        static void Show(Page page)
        {
            if (page == null) return;
            Walk(page);
            page.Layout(new Rectangle(0, 0, Host.WidthDip, Host.HeightDip));
            page.SendAppearing();
        }

        static void Walk(Element e)
        {
            Add(e);
            foreach (var child in ((IElementController)e).LogicalChildren) Walk(child);
        }

        static void Add(Element e)
        {
            if (!(e is VisualElement ve) || attached.TryGetValue(e, out _)) return;
            attached.Add(e, null);
            ve.IsPlatformEnabled = true;
            if (ve is OpenGLView gl) new GLHost(gl);
            for (var t = e.GetType(); t != typeof(VisualElement); t = t.BaseType)
            {
                if (!renderers.TryGetValue(t, out var rt)) continue;
                var r = (global::Android.Views.View)Activator.CreateInstance(rt);
                ((IVisualElementRenderer)r).SetElement(ve);
                live.Add((ve, r));
                break;
            }
        }

        internal static Rectangle Bounds(VisualElement e)
        {
            var r = e.Bounds;
            for (var p = e.Parent as VisualElement; p != null; p = p.Parent as VisualElement)
            {
                r.X += p.X - ((p as ScrollView)?.ScrollX ?? 0);
                r.Y += p.Y - ((p as ScrollView)?.ScrollY ?? 0);
            }
            return r;
        }

        static bool Shown(VisualElement e) => e == null || (e.IsVisible && Shown(e.Parent as VisualElement));

        internal static void Touch(global::Android.Views.MotionEventActions action, float x, float y)
        {
            var d = Host.Density;
            // Android dispatches a touch through the view hierarchy. Here, every shown renderer
            // whose bounds contain the Down point receives that touch and all later ones until the
            // next Down. Each receives coordinates relative to its own element.
            if (action == global::Android.Views.MotionEventActions.Down) touched = live.Where(l => Shown(l.element) && Bounds(l.element).Contains(x / d, y / d)).ToList();
            foreach (var (element, renderer) in touched)
            {
                var b = Bounds(element);
                renderer.OnTouchEvent(new global::Android.Views.MotionEvent(action, new[] { x - (float)(b.X * d) }, new[] { y - (float)(b.Y * d) }));
            }
        }
    }

    public class FormsApplicationActivity : Activity
    {
        Application app;
        bool paused;

        protected void LoadApplication(Application application)
        {
            app = Application.Current = application;
            FormsHost.Attach(application);
            application.SendStart();
        }

        protected override void OnPause()
        {
            if (paused) return;
            paused = true;
            app?.SendSleep();
        }

        protected override void OnResume()
        {
            if (!paused) return;
            paused = false;
            app?.SendResume();
        }

        public override void OnBackPressed()
        {
            var modals = app?.MainPage?.Navigation.ModalStack;
            if (modals?.Count > 0)
            {
                if (!modals[modals.Count - 1].SendBackButtonPressed()) app.MainPage.Navigation.PopModalAsync();
                return;
            }
            if (app?.MainPage?.SendBackButtonPressed() != true) base.OnBackPressed();
        }
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement) => (OldElement, NewElement) = (oldElement, newElement);
        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public interface IVisualElementRenderer
    {
        void SetElement(VisualElement element);
    }

    public class VisualElementRenderer<TElement> : global::Android.Views.ViewGroup, IVisualElementRenderer where TElement : VisualElement
    {
        public VisualElementRenderer() { }
        public VisualElementRenderer(Context context) : base(context) { }
        public TElement Element { get; private set; }

        public void SetElement(VisualElement element)
        {
            var old = Element;
            if (old != null) old.PropertyChanged -= OnElementPropertyChanged;
            Element = (TElement)element;
            Element.PropertyChanged += OnElementPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<TElement>(old, Element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) { }
        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) { }
    }

    public class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : global::Android.Views.View
    {
        public ViewRenderer() { }
        public ViewRenderer(Context context) : base(context) { }
        public TNativeView Control { get; private set; }
        /// <summary>
        /// Only stores the control, whereas Xamarin.Forms also adds it as a child view of the
        /// renderer.
        /// </summary>
        protected void SetNativeControl(TNativeView control) => Control = control;
    }

    public class FrameRenderer : VisualElementRenderer<Frame>
    {
        public FrameRenderer() { }
        public FrameRenderer(Context context) : base(context) { }
    }

    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color c) => c.IsDefault ? default : new global::Android.Graphics.Color((int)(c.R * 255), (int)(c.G * 255), (int)(c.B * 255), (int)(c.A * 255));
    }
}
