// Stand-in for Xamarin.Essentials (the served package is a reference assembly that throws on this
// host): the AppInfo and DeviceInfo members the app and FeedbackLibrary call, answering for this host.
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Xamarin.Essentials
{
    public static class AppInfo
    {
        static Assembly App => Assembly.GetEntryAssembly() ?? typeof(AppInfo).Assembly;

        public static string Name => App.GetName().Name;
        public static string PackageName => App.GetName().Name;
        public static string VersionString => App.GetName().Version?.ToString(3) ?? "1.0.0";
        public static string BuildString => (App.GetName().Version?.Revision ?? 0).ToString();
    }

    public enum DeviceType { Unknown, Physical, Virtual }

    public static class DeviceInfo
    {
        public static DeviceType DeviceType => DeviceType.Virtual;
        public static string Model => Environment.MachineName;
        public static string VersionString => Environment.OSVersion.VersionString;
        public static string Platform => RuntimeInformation.OSDescription;
    }
}
