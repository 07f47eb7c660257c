// The app's constants: file places (under the Personal folder), version, UI sizes, JSON settings, SQUID_SERVER.
using System;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace GaldeMex
{
    public static class Constants
    {
        /// <summary>
        /// Recomputed on each read; SpecialFolderOption.Create makes the folder exist.
        /// </summary>
        public static string GribPath => Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create);
        /// <summary>
        /// Each read creates the trace subfolder if needed (CreateDirectory does nothing when it
        /// exists) and returns the trace.kml path inside it.
        /// </summary>
        public static string TracePath => Path.Combine(Directory.CreateDirectory(Path.Combine(GribPath, "trace")).FullName, "trace.kml");

        public const int kCurrentBuild = 28;
        public const string kCurrentVersionName = "2.8";
        public const string kCurrentVersionDescription = "Version 2.8 (28)";

        public const double kFontMedium = 18;
        public const double kFontToolbox = 14;
        public static readonly Color kMainColorDarkColor = Color.FromHex("#1E4D78");

        /// <summary>
        /// Replace makes deserialization overwrite existing collections and objects instead of
        /// adding to them. Nulls are left out when writing, and InvariantCulture keeps numbers and
        /// dates independent of the device locale.
        /// </summary>
        public static readonly JsonSerializerSettings jsonSettings = new JsonSerializerSettings
        {
            Culture = CultureInfo.InvariantCulture,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            NullValueHandling = NullValueHandling.Ignore
        };

        // With SQUID_SERVER set (e.g. http://127.0.0.1:5080), replaces the scheme, host and port of url by it.
        public static string Server(string url)
        {
            string server = Environment.GetEnvironmentVariable("SQUID_SERVER");
            if (string.IsNullOrEmpty(server))
                return url;
            // The search starts two characters past the first "//", i.e. after the scheme; without
            // any "//" it starts at index 1. If no further '/' exists, nothing of url is kept.
            int path = url.IndexOf('/', url.IndexOf("//") + 2);
            // Trailing slashes on server are removed so that joining with a path starting with '/'
            // does not double the slash.
            return server.TrimEnd('/') + (path < 0 ? "" : url.Substring(path));
        }
    }
}
