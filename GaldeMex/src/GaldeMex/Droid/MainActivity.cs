/*
 * Hosts the Xamarin.Forms app on Android: OnCreate sends global exceptions to Feedback, stores
 * asset and density values in the static DeviceInfo, registers icon fonts and custom renderers,
 * then loads App. DeviceInfo is written only here, so its fields keep their defaults until
 * OnCreate has run. Back presses go to the default handling while pages or modals are open, and
 * otherwise send the task to the background. Permission results are passed on to
 * Plugin.Permissions.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.OS;
using System.Threading.Tasks;
using Plugin.Iconize;
using Plugin.Iconize.Fonts;
using Plugin.Permissions;
using FeedbackLibrary;

namespace GaldeMex.Droid
{
    public static class DeviceInfo
    {
       
        public static Android.Content.Res.AssetManager Assets = null;
        public static float Density = 1;
    }

    [Activity(Label = "Squid Mobile", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, LaunchMode = LaunchMode.SingleTop)]
    public class MainActivity : Xamarin.Forms.Platform.Android.FormsApplicationActivity
    {
        

        protected override void OnCreate(Bundle bundle)
        {
            // An empty VmPolicy builder enables no checks, so this replaces any VM policy set
            // earlier in the process with one that detects nothing.
            StrictMode.SetVmPolicy(new StrictMode.VmPolicy.Builder().Build());
            
            base.OnCreate(bundle);

            Feedback.Server = Constants.Server;
            // Each handler is removed before it is added, so it stays subscribed once when
            // OnCreate runs again in the same process, and one fault is not reported twice.
            AppDomain.CurrentDomain.UnhandledException -= UnhandledException;
            AppDomain.CurrentDomain.UnhandledException += UnhandledException;
            System.Threading.Tasks.TaskScheduler.UnobservedTaskException -= UnobservedTaskException;
            System.Threading.Tasks.TaskScheduler.UnobservedTaskException += UnobservedTaskException;
            Android.Runtime.AndroidEnvironment.UnhandledExceptionRaiser -= AndroidEnvironment_UnhandledExceptionRaiser;
            Android.Runtime.AndroidEnvironment.UnhandledExceptionRaiser += AndroidEnvironment_UnhandledExceptionRaiser;

            DeviceInfo.Assets = this.Assets;
            // Density is the display scale factor, e.g. 2.0 when one density-independent pixel
            // spans two physical pixels.
            DeviceInfo.Density = this.Resources.DisplayMetrics.Density;

            Iconize
                .With(new CustomIconsModule()) //Must be first!
                .With(new FontAwesomeModule());

            global::Xamarin.Forms.Forms.Init(this, bundle);

            NControl.Droid.NControlViewRenderer.Init();

            XTouch.Droid.XTouchViewRenderer.Init();

            XShape.Droid.XShapeViewRenderer.Init();

            // This is set before LoadApplication, so code that runs while App is built already
            // finds this activity.
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = this;
            LoadApplication(new App());

        }

        protected override void OnResume()
        {
            
            base.OnResume();
        }

        public override void OnBackPressed()
        {
            try
            {           

                if (SquidPage.openPages != null && SquidPage.openPages.Count > 0)
                {
                    base.OnBackPressed();
                }
                else if (MainPage.Instance.Navigation.ModalStack.Count > 0)
                {
                    base.OnBackPressed();
                }
                else
                {
                    // With no open SquidPage and no modal, the activity stays alive in the
                    // background instead of being finished by the default back handling.
                    this.MoveTaskToBack(true);
                }
            }
            catch
            {
                // Any exception while checking the page state falls back to the default back
                // behaviour.
                base.OnBackPressed();
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            // Plugin.Permissions completes its pending permission requests only when results are
            // forwarded here.
            PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        private static void AndroidEnvironment_UnhandledExceptionRaiser(object sender, Android.Runtime.RaiseThrowableEventArgs e)
        {
            Feedback.SendFeedback(e.Exception);
        }

        private static void UnobservedTaskException(object sender, System.Threading.Tasks.UnobservedTaskExceptionEventArgs e)
        {
            // the AggregateException is never thrown, so it has no stack trace: report the fault it holds
            Feedback.SendFeedback(e.Exception.InnerException ?? e.Exception);
        }

        private static void UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Feedback.SendFeedback((Exception)e.ExceptionObject);
        }
    }
}
