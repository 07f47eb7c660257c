// Stand-in for Mono.Android's Activity, Context, Intent and the small host types the app calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Database;
using Android.OS;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label, Icon, Theme;
        public bool MainLauncher, NoHistory;
        public ConfigChanges ConfigurationChanges;
        public LaunchMode LaunchMode;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) => Actions = actions;
        public string[] Actions, Categories;
        public string DataScheme, DataMimeType, DataPathPattern;
    }

    public class Activity : Context
    {
        static readonly List<Activity> running = new List<Activity>();
        public static Activity Current => running.Count > 0 ? running[running.Count - 1] : null;
        public Intent Intent { get; set; }

        public static Activity Launch(Type type, Intent intent)
        {
            running.RemoveAll(a => a.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true);
            var activity = (Activity)Activator.CreateInstance(type);
            activity.Intent = intent ?? new Intent();
            running.Add(activity);
            activity.OnCreate(null);
            activity.OnResume();
            return activity;
        }

        public void Pause() => OnPause();
        public void Resume() => OnResume();
        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        public virtual void OnBackPressed() => Finish();
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
        /// <summary>
        /// Does nothing here, whereas Android inflates the layout resource into the activity's
        /// view.
        /// </summary>
        public void SetContentView(int layoutResID) { }

        public bool MoveTaskToBack(bool nonRoot)
        {
            // Only logs and calls OnPause, whereas Android moves the whole task behind other apps.
            Console.WriteLine("host: moved to back");
            OnPause();
            return true;
        }

        public void Finish()
        {
            OnPause();
            running.Remove(this);
            if (running.Count == 0) Host.Stop();
        }

        public bool StartActivityIfNeeded(Intent intent, int requestCode)
        {
            if (running.Exists(a => a.GetType() == intent.Component)) return false;
            StartActivity(intent);
            return true;
        }
    }
}

namespace Android.Content
{
    public class Context
    {
        public AssetManager Assets { get; } = new AssetManager();
        public Resources Resources { get; } = new Resources();
        public ContentResolver ContentResolver { get; } = new ContentResolver();

        public Java.IO.File[] GetExternalCacheDirs()
        {
            var dir = Path.Combine(Host.Home, "cache");
            Directory.CreateDirectory(dir);
            return new[] { new Java.IO.File(dir) };
        }

        public virtual void StartActivity(Intent intent)
        {
            if (intent.Component != null)
            {
                Activity.Launch(intent.Component, intent);
                return;
            }
            // Android hands such an intent to another app. Here, an intent with a Component
            // launches that type directly, and a shared stream is copied to the path Host.Outbox
            // gives and logged. Anything else goes to Host.OpenUri.
            var send = intent.Action == Intent.ActionChooser ? (Intent)intent.Extras[Intent.ExtraIntent] : intent;
            var file = send.Extras.TryGetValue(Intent.ExtraStream, out var u) ? ((Net.Uri)u).Path : null;
            if (file == null)
            {
                Host.OpenUri(send.Data?.ToString());
                return;
            }
            var dest = Host.Outbox(Path.GetFileName(file));
            File.Copy(file, dest, true);
            Console.WriteLine("share: " + dest);
        }
    }

    [Flags]
    public enum ActivityFlags
    {
        NewTask = 0x10000000,
        ReorderToFront = 0x20000,
        NewDocument = 0x80000,
    }

    public class Intent
    {
        public const string ActionView = "android.intent.action.VIEW", ActionSend = "android.intent.action.SEND", ActionChooser = "android.intent.action.CHOOSER";
        public const string CategoryDefault = "android.intent.category.DEFAULT", CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string ExtraStream = "android.intent.extra.STREAM", ExtraIntent = "android.intent.extra.INTENT", ExtraTitle = "android.intent.extra.TITLE";

        public Intent() { }
        public Intent(string action) => Action = action;
        public Intent(Context context, Type type) => Component = type;

        public string Action { get; set; }
        public Net.Uri Data { get; set; }
        public string Type { get; private set; }
        public Type Component { get; }
        public ActivityFlags Flags { get; private set; }
        public Dictionary<string, object> Extras { get; } = new Dictionary<string, object>();

        public Intent SetType(string type)
        {
            Type = type;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent PutExtra(string name, object value)
        {
            Extras[name] = value;
            return this;
        }

        public static Intent CreateChooser(Intent target, string title) => new Intent(ActionChooser).PutExtra(ExtraIntent, target).PutExtra(ExtraTitle, title);
    }

    public class ContentResolver
    {
        public const string SchemeContent = "content", SchemeFile = "file";

        public ICursor Query(Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            // Treats uri.Path as a local file and ignores projection, selection and sort order,
            // whereas Android asks the content provider behind the URI.
            var info = new FileInfo(uri.Path);
            if (!info.Exists) return null;
            return new Cursor(new[] { Provider.IOpenableColumns.DisplayName, Provider.IOpenableColumns.Size }, new[] { info.Name, info.Length.ToString() });
        }

        /// <summary>
        /// Opens uri.Path as a file for any scheme, whereas Android resolves content URIs through
        /// their provider.
        /// </summary>
        public Stream OpenInputStream(Net.Uri uri) => File.OpenRead(uri.Path);
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400,
    }

    public enum LaunchMode
    {
        SingleTop = 1,
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }
}

namespace Android.Content.Res
{
    public class AssetManager
    {
        public Stream Open(string fileName) => File.OpenRead(Path.Combine(AppContext.BaseDirectory, "Assets", fileName));
    }

    public class Resources
    {
        public Util.DisplayMetrics DisplayMetrics { get; } = new Util.DisplayMetrics();
    }
}

namespace Android.Util
{
    public class DisplayMetrics
    {
        public float Density => Host.Density;
    }
}

namespace Android.Database
{
    public interface ICursor
    {
        bool MoveToFirst();
        int GetColumnIndex(string columnName);
        string GetString(int columnIndex);
        void Close();
    }

    class Cursor : ICursor
    {
        readonly string[] columns, row;
        public Cursor(string[] columns, string[] row) => (this.columns, this.row) = (columns, row);
        public bool MoveToFirst() => true;
        public int GetColumnIndex(string columnName) => Array.IndexOf(columns, columnName);
        public string GetString(int columnIndex) => row[columnIndex];
        public void Close() { }
    }
}

namespace Android.Provider
{
    public interface IOpenableColumns
    {
        const string DisplayName = "_display_name", Size = "_size";
    }
}

namespace Android.OS
{
    public class Bundle
    {
    }

    public static class StrictMode
    {
        /// <summary>
        /// Ignores the policy, whereas Android applies it to the process.
        /// </summary>
        public static void SetVmPolicy(VmPolicy policy) { }

        public sealed class VmPolicy
        {
            public sealed class Builder
            {
                public VmPolicy Build() => new VmPolicy();
            }
        }
    }
}

namespace Android.Runtime
{
    public class RaiseThrowableEventArgs : EventArgs
    {
        public RaiseThrowableEventArgs(Exception e) => Exception = e;
        public Exception Exception { get; }
        public bool Handled { get; set; }
    }

    public static class AndroidEnvironment
    {
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

        internal static bool Raise(Exception e)
        {
            var args = new RaiseThrowableEventArgs(e);
            UnhandledExceptionRaiser?.Invoke(null, args);
            return args.Handled;
        }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }
}

namespace Android.Net
{
    public class Uri
    {
        readonly string text;
        Uri(string text, string scheme, string path) => (this.text, Scheme, Path) = (text, scheme, path);
        public string Scheme { get; }
        public string Path { get; }

        public static Uri FromFile(Java.IO.File file) => new Uri(new System.Uri(file.AbsolutePath).AbsoluteUri, ContentResolver.SchemeFile, file.AbsolutePath);

        public static Uri Parse(string uriString) => System.Uri.TryCreate(uriString, UriKind.Absolute, out var u)
            ? new Uri(uriString, u.Scheme, u.IsFile ? u.LocalPath : u.AbsolutePath)
            : FromFile(new Java.IO.File(uriString));

        public override string ToString() => text;
    }
}

namespace Java.IO
{
    public class File
    {
        public File(string path) => Path = path;
        public string Path { get; }
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);
        /// <summary>
        /// Changes no permissions and always returns true, whereas Java's File.setReadable changes
        /// the read permission and returns false when that fails.
        /// </summary>
        public bool SetReadable(bool readable, bool ownerOnly) => true;
    }
}
