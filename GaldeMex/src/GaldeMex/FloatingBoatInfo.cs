/*
 * FloatingBoatInfo is a see-through panel that hosts a SquidRose and hooks the rose's UpdateNMEA
 * to NMEAGPSController.NMEAUpdated, while NMEAGPSController is a static hub for location and
 * instrument data. IsLocationAvailable (also reached through WaitForLocation) checks or requests
 * location permission, sets Mode, and then ModeChanged starts or stops the Geolocator plugin;
 * Track sets IsTracking first and reruns ModeChanged so continuous listening follows it. Fixes
 * flow through InternalPositionChanged into Latitude, Longitude and the LocationChanged event.
 * Speed and heading enter through ComputedNMEAValues, are converted to the user's preferred units
 * and stored per key in the shared NMEA dictionaries, and NMEAUpdated is raised at most once every
 * 250 ms.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;

namespace GaldeMex
{
    public class FloatingBoatInfo : TranslucentPanel
    {
        SquidRose rose;
        /// <summary>
        /// Holds the most recently constructed panel; each constructor run replaces it.
        /// </summary>
        static FloatingBoatInfo _instance;
        public static FloatingBoatInfo Instance { get { return _instance; } }
        public FloatingBoatInfo()
        {
            _instance = this;
            // Clears the white fill and grey outline that the TranslucentPanel base constructor
            // sets, so only the rose shows.
            this.BackgroundColor = Color.FromRgba(255, 255, 255, 0);
            this.OutlineColor = Color.FromRgba(255, 255, 255, 0);
            this.HasShadow = false;


            rose = new SquidRose();
            this.Content = rose;
            // The rose is subscribed to a static event, so it is redrawn on every throttled NMEA
            // update.
            NMEAGPSController.NMEAUpdated += rose.UpdateNMEA;


        }
    }

    public static class NMEAGPSController
    {
        public static bool locker;

        public delegate void LocationChangedHandler(double lat, double lng, double? speed = null, double? heading = null);
        /// <summary>
        /// Starting with an empty delegate lets the controller raise the event without a null check
        /// when no one has subscribed.
        /// </summary>
        public static event LocationChangedHandler LocationChanged = delegate { };

        public delegate void NMEAUpdatedHandler();
        /// <summary>
        /// Raised only from UpdateNMEA, and not for every value; see its throttle.
        /// </summary>
        public static event NMEAUpdatedHandler NMEAUpdated = delegate { };

        static bool IsTracking = false;
        /// <summary>
        /// Unknown until IsLocationAvailable runs; GPS means permission was granted and listening
        /// was attempted, None means location is off and the position is cleared.
        /// </summary>
        public static GPSMode Mode = GPSMode.Unknown;

        /// <summary>
        /// Set by StartGPSListening to the one-shot fix request so WaitForLocation can await the
        /// first position.
        /// </summary>
        static System.Threading.Tasks.Task InitialLocationTask = null;

        public static double? Latitude = null;
        public static double? Longitude = null;

        /// <summary>
        /// These collections are keyed by instrument key such as "SOG" or "COG"; UpdateNMEA adds a
        /// new key to the first three together, so a key it adds also has a unit and a timestamp.
        /// </summary>
        public static Dictionary<string, double?> NMEAValues = new Dictionary<string, double?>();
        public static Dictionary<string, string> NMEAUnits = new Dictionary<string, string>();
        public static Dictionary<string, DateTime> NMEAUpdates = new Dictionary<string, DateTime>();
        public static Dictionary<string, string> NMEAUnknownVars = new Dictionary<string, string>();
        public static System.Collections.ObjectModel.ObservableCollection<string> NMEAVars = new System.Collections.ObjectModel.ObservableCollection<string>();
        

        static DateTime previousNMEAMessage = DateTime.MinValue;
        static DateTime previousPositionMessage = DateTime.MinValue;
        static bool GPSEventsConnected = false;

        /// <summary>
        /// Permission decides the mode: granted gives GPS, anything else None; ModeChanged then
        /// acts on it, and a failed start inside it can still turn GPS into None, which the return
        /// value reflects.
        /// </summary>
        public static async System.Threading.Tasks.Task<bool> IsLocationAvailable()
        {
            if (await IsGPSActive())
            {
                Mode = GPSMode.GPS;
            }
            else
            {
                Mode = GPSMode.None;
            }
            await ModeChanged();
            return Mode != GPSMode.None;
        }

        /// <summary>
        /// Cycles the preferred display unit for the key's input unit, then nulls the stored value
        /// so displays show "---" until the next reading arrives in the new unit.
        /// </summary>
        public static void NextInputUnit(string key)
        {
            SquidShared.UserPreferencesConvertedValues.ChangePreferred(GetInputUnit(key));
            if (NMEAValues.ContainsKey(key))
            {
                NMEAValues[key] = null;
            }
        }

        /// <summary>
        /// Maps an instrument key to the unit its raw value arrives in, e.g. "DPT" gives "m
        /// height"; any key not listed gives an empty string.
        /// </summary>
        static string GetInputUnit(string key)
        {
            var ret = "";
            switch (key)
            {
                case "AWS":
                case "TWS":
                    ret = "m/s wind";
                    break;
                case "SOG":
                    ret = "m/s";
                    break;
                case "COG":
                case "AWA":
                case "TWA":
                    ret = "deg";
                    break;
                case "DPT":
                    ret = "m height";
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Stores a reading converted to the preferred unit; NaN readings are dropped without
        /// touching the stored value or timestamp.
        /// </summary>
        static void UpdateNMEA(string key, double value)
        {
            if (!Double.IsNaN(value))
            {
                string inputUnit = GetInputUnit(key);
                var unit = "";
                var conv = SquidShared.UserPreferencesConvertedValues.ConvertToPreferred(inputUnit, value, out unit);


                // The first sighting of a key creates its entries in all three dictionaries so the
                // indexer writes below always find them.
                if (!NMEAValues.ContainsKey(key))
                {
                    NMEAValues.Add(key, 0.0);
                    NMEAUnits.Add(key, "");
                    NMEAUpdates.Add(key, DateTime.UtcNow);
                }

                NMEAValues[key] = conv;
                NMEAUnits[key] = unit;
                NMEAUpdates[key] = DateTime.UtcNow;
                // Throttle: with the previous event at 10.000 s, a value stored at 10.200 s only
                // updates the dictionaries, while one at 10.300 s raises NMEAUpdated and listeners
                // then read both values.
                if (previousNMEAMessage.AddMilliseconds(250) < DateTime.UtcNow)
                {
                    previousNMEAMessage = DateTime.UtcNow; // No need to update too often.
                    NMEAUpdated();
                }
            }

        }

        /// <summary>
        /// SOG is stored before COG, and the rose reads SOG whenever it finds COG.
        /// </summary>
        public static void ComputedNMEAValues(double speed, double heading)
        {
            UpdateNMEA("SOG", speed);
            UpdateNMEA("COG", heading);
        }

        static async System.Threading.Tasks.Task<bool> IsNMEAActive()
        {
            return false;
        }



        /// <summary>
        /// Starts listening in GPS mode and stops it otherwise; an exception from starting falls
        /// back to None, and in None the last position is cleared.
        /// </summary>
        static async System.Threading.Tasks.Task ModeChanged()
        {

            if (Mode == GPSMode.GPS)
            {
                try
                {
                    await StartGPSListening();
                }
                catch
                {
                    Mode = GPSMode.None;
                }
            }
            else
            {
                await StopGPSListening();
            }
            if (Mode == GPSMode.None)
            {
                Latitude = null;
                Longitude = null;
            }
        }

        /// <summary>
        /// true blocks the calling thread until listening stops; false reapplies the current Mode,
        /// restarting listening in GPS mode.
        /// </summary>
        public static void Sleep(bool amI)
        {
            if (amI)
            {
                StopGPSListening().Wait();
            }
            else
            {
                ModeChanged();
            }

         }

        // Misnomer, just toggles track.
        public static async System.Threading.Tasks.Task Track(bool shouldI)
        {
            IsTracking = shouldI;
            await ModeChanged();
        }

        /// <summary>
        /// Awaits the one-shot fix only when location is available, so in None mode it returns at
        /// once.
        /// </summary>
        public static async System.Threading.Tasks.Task WaitForLocation()
        {
            if (await IsLocationAvailable())
            {
                await InitialLocationTask;
            }
        }

        static void InternalPositionChanged(double lat, double lng, double? speed = null, double? heading = null)
        {
            Latitude = lat;
            Longitude = lng;

            LocationChanged(lat, lng, speed, heading);
        }

        /// <summary>
        /// Continuous updates pass only the coordinates, so speed and heading reach LocationChanged
        /// as null.
        /// </summary>
        static void GPSLocator_PositionChanged(object sender, Plugin.Geolocator.Abstractions.PositionEventArgs e)
        {
            InternalPositionChanged(e.Position.Latitude, e.Position.Longitude);
        }


        /// <summary>
        /// Requests a single fix with a 20-second timeout and, when tracking, also turns on
        /// continuous updates; every exception is swallowed here, so a failure leaves Mode as GPS.
        /// </summary>
        static async System.Threading.Tasks.Task StartGPSListening()
        {
            try
            {
                Plugin.Geolocator.CrossGeolocator.Current.DesiredAccuracy = 50;
                var task = Plugin.Geolocator.CrossGeolocator.Current.GetPositionAsync(TimeSpan.FromSeconds(20));
                // The continuation runs only if the fix succeeded, so a timeout or error never
                // reaches t.Result.
                task.ContinueWith(t => {
                    InternalPositionChanged(t.Result.Latitude, t.Result.Longitude);

                }, System.Threading.Tasks.TaskContinuationOptions.OnlyOnRanToCompletion);
                InitialLocationTask = task;

                if (IsTracking)
                {
                    // The flag keeps repeated calls from attaching the handler more than once,
                    // which would deliver each position several times.
                    if (!GPSEventsConnected)
                    {
                        Plugin.Geolocator.CrossGeolocator.Current.PositionChanged += GPSLocator_PositionChanged;
                         GPSEventsConnected = true;
                    }
                    if (!Plugin.Geolocator.CrossGeolocator.Current.IsListening)
                    {

                        // Asks for updates at least 0.3 s and 5 m apart, the minimum time and
                        // distance arguments of StartListeningAsync.
                        await Plugin.Geolocator.CrossGeolocator.Current.StartListeningAsync(TimeSpan.FromSeconds(0.3), 5);
                    }
                }
                else
                {
                    // Not tracking: only the one-shot fix above is kept and continuous updates are
                    // stopped.
                    await StopGPSListening();
                }
            }
            catch
            {
            }
        }

        static async System.Threading.Tasks.Task StopGPSListening()
        {
            if (Plugin.Geolocator.CrossGeolocator.Current.IsListening)
            {
                await Plugin.Geolocator.CrossGeolocator.Current.StopListeningAsync();
            }
        }


        /// <summary>
        /// Checks the when-in-use permission first and prompts only if it is not granted; any
        /// exception is logged and counts as no permission.
        /// </summary>
        static async System.Threading.Tasks.Task<bool> IsGPSActive()
        {
            try
            {

                if ((await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.LocationWhenInUse)) == Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {
                    return true;
                }
                var results = await Plugin.Permissions.CrossPermissions.Current.RequestPermissionsAsync(Plugin.Permissions.Abstractions.Permission.LocationWhenInUse);
                if (results.ContainsKey(Plugin.Permissions.Abstractions.Permission.LocationWhenInUse) && results[Plugin.Permissions.Abstractions.Permission.LocationWhenInUse] == Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {
                    return true;
                }

            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message + "\n" + e.StackTrace);
            }

            return false;
        }
    }

}
