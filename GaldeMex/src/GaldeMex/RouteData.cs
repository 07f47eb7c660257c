/*
 * Data holders for routing: waypoints with per-leg distance and bearing fields, named routes
 * stored through ISquidTable, timed placemarks with a dictionary of extra values, and routing
 * settings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using SquidShared;

namespace GaldeMex
{
    public class WayPoint
    {
        public double lat, lng;
        public string Name;
        public bool isNamed;
        public double Distance, DeltaDistance, Bearing;
    }

    public class Route : ISquidTable<Route>
    {
        public string Name { get; set; }
        public List<WayPoint> points = new List<WayPoint>();
        public DateTime LastUsed;
    }

    public class Placemark
    {
        public DateTime date;
        public string name;
        public double lat, lng, cog, totalDist, deltaTotalDist, deltaTime, flyingDist, deltaFlyingDist;
        public Dictionary<string, double> Vars = new Dictionary<string, double>();

        /// <summary>
        /// Parses trimmed text with the invariant culture; a time without a zone is taken as UTC
        /// and any offset is converted to UTC. Unparsable text makes DateTime.Parse throw.
        /// </summary>
        public void SetTime(string inTime)
        {
            date = DateTime.Parse(inTime.Trim(), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
        }
    }

    public class RoutingSettings
    {
        public int? seaModelId, windModelId;
        public DateTime? start;
        public int percentPolar = 100, percentGRIB = 100, timestep = 3600, minTWA, maxTWA = 180, tackJibePenalty;
        public double maxWindSpeed, minSpeed, motorSpeed;
        public bool motorWhenSlow, isMail;
        public string polarName;
    }
}
