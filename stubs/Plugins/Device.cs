// Stand-in for the Permissions, Geolocator (position from SQUID_GPS) and CurrentActivity plugins
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;

namespace Plugin.Permissions.Abstractions
{
    public enum Permission
    {
        LocationWhenInUse
    }

    public enum PermissionStatus
    {
        Denied,
        Granted
    }
}

namespace Plugin.Permissions
{
    public class PermissionsImplementation
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

        /// <summary>
        /// Always Granted without asking the system, unlike the real plugin, which returns the
        /// permission's actual state.
        /// </summary>
        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission) => Task.FromResult(PermissionStatus.Granted);

        /// <summary>
        /// Grants everything asked and shows no prompt, unlike the real plugin.
        /// </summary>
        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions) =>
            Task.FromResult(permissions.Distinct().ToDictionary(p => p, p => PermissionStatus.Granted));

        /// <summary>
        /// Empty here, while the real plugin completes its pending request from this callback.
        /// </summary>
        public void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
        }
    }

    public static class CrossPermissions
    {
        public static PermissionsImplementation Current => PermissionsImplementation.Current;
    }
}

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public class PositionEventArgs : EventArgs
    {
        public PositionEventArgs(Position position) => Position = position;

        public Position Position { get; }
    }
}

namespace Plugin.Geolocator
{
    public class GeolocatorImplementation
    {
        Timer timer;

        /// <summary>
        /// Nothing in this stub reads it, so it has no effect on the positions given.
        /// </summary>
        public double DesiredAccuracy { get; set; } = 100;

        public bool IsListening => timer != null;

        public event EventHandler<PositionEventArgs> PositionChanged;

        static Position Read()
        {
            var gps = Environment.GetEnvironmentVariable("SQUID_GPS");
            if (string.IsNullOrEmpty(gps))
            {
                return null;
            }
            var v = gps.Split(',').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
            return new Position { Latitude = v[0], Longitude = v[1] };
        }

        /// <summary>
        /// Ignores the timeout and answers at once from SQUID_GPS, with null when it is unset,
        /// instead of waiting for a fix from the device.
        /// </summary>
        public Task<Position> GetPositionAsync(TimeSpan timeout) => Task.FromResult(Read());

        // As on a phone: a fix is reported every minTime once the boat has moved minDistance metres from the last one reported.
        public Task<bool> StartListeningAsync(TimeSpan minTime, double minDistance)
        {
            if (timer == null)
            {
                Position last = null;
                timer = new Timer(_ =>
                {
                    var p = Read();
                    if (p != null && (last == null || Metres(last, p) >= minDistance))
                    {
                        last = p;
                        Device.BeginInvokeOnMainThread(() => PositionChanged?.Invoke(this, new PositionEventArgs(p)));
                    }
                }, null, TimeSpan.Zero, minTime);
            }
            return Task.FromResult(true);
        }

        static double Metres(Position a, Position b)
        {
            double r = Math.PI / 180, h = Math.Pow(Math.Sin((b.Latitude - a.Latitude) * r / 2), 2) + Math.Cos(a.Latitude * r) * Math.Cos(b.Latitude * r) * Math.Pow(Math.Sin((b.Longitude - a.Longitude) * r / 2), 2);
            return 2 * 6371000 * Math.Asin(Math.Min(1, Math.Sqrt(h)));
        }

        public Task<bool> StopListeningAsync()
        {
            timer?.Dispose();
            timer = null;
            return Task.FromResult(true);
        }
    }

    public static class CrossGeolocator
    {
        public static GeolocatorImplementation Current { get; } = new GeolocatorImplementation();
    }
}

namespace Plugin.CurrentActivity
{
    public class CurrentActivityImplementation
    {
        public Android.App.Activity Activity { get; set; }
    }

    public static class CrossCurrentActivity
    {
        public static CurrentActivityImplementation Current { get; } = new CurrentActivityImplementation();
    }
}
