/*
 * BoatController turns raw position fixes into a smoothed speed, a smoothed heading and an
 * optional recorded trace. The constructor subscribes to NMEAGPSController.LocationChanged, so
 * each fix runs UpdateLocation. UpdateLocation keeps two short windows of recent fixes, one
 * bounded by time for speed and one by distance for heading, and estimates speed and heading from
 * them. Speed and heading values supplied by the device replace the estimates. While recording is
 * on, it appends points that are far enough from the last one and saves the controller. Finally it
 * raises BoatChanged and, when the device lacked either value, passes the computed values back to
 * NMEAGPSController.
 */
using NGraphics;
using SquidShared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xamarin.Forms;

namespace GaldeMex
{
    /// <summary>
    /// One fix. speed stays 0 except on points appended to the trace after the first, where it is
    /// the distance divided by the seconds since the previous recorded point.
    /// </summary>
    public class RecordPoint
    {
        public double lat;
        public double lng;
        public double speed;
        public DateTime when;
    }

    public class BoatController
    {
        /// <summary>
        /// Recomputed from the preference on every fix; on the change from true to false the
        /// controller is saved once.
        /// </summary>
        public bool isRecording = true;
        public bool isVisible = true;

        /// <summary>
        /// The persisted trace, which grows only through UpdateLocation and is emptied by
        /// ResetTrace.
        /// </summary>
        public List<RecordPoint> recorded = new List<RecordPoint>();
        /// <summary>
        /// Holds fixes for speed estimation, with no two consecutive entries at the same position;
        /// its last entry is what the boat overlay treats as the current position.
        /// </summary>
        public List<RecordPoint> recentSpeed = new List<RecordPoint>();
        List<RecordPoint> recentHeading = new List<RecordPoint>();
        /// <summary>
        /// The last six or fewer median speed estimates; their mean becomes lastSpeed.
        /// </summary>
        List<double> speedValues = new List<double>();
        public double lastSpeed = 0;
        public double lastHeading = 0;

        double targetHeading;
        double targetSpeed;

        bool isPositionKnown = false;

        public BoatController()
        {
            NMEAGPSController.LocationChanged += UpdateLocation;
        }

        /// <summary>
        /// A fix is recorded when it is more than 100 distance units from the last recorded point,
        /// or more than 50 units away and over 100 seconds later.
        /// </summary>
        const double ThresholdMovementM = 100;
        const double ThresholdTimeSec = 100;

        public void ResetTrace()
        {
            recorded.Clear();
            DBManager.SaveItem(this);
        }

        public delegate void BoatChangedHandler(double? lat, double? lng, double? speed, double? heading);
        public event BoatChangedHandler BoatChanged;

        private void UpdateLocation(double inLat, double inLng, double? inSpeed, double? inHeading)
        {
            try
            {
                // Fixes older than one minute are dropped, so after a long gap both windows start
                // again from the new fix.
                recentSpeed.RemoveAll(t => t.when < DateTime.UtcNow.AddMinutes(-1));
                recentHeading.RemoveAll(t => t.when < DateTime.UtcNow.AddMinutes(-1));
                RecordPoint p = new RecordPoint { lat = inLat, lng = inLng ,speed = 0,when = DateTime.UtcNow};
                isPositionKnown = true;
                // Only the exact string "true" turns recording on.
                bool shouldRecord = SquidPreferences.Instance.GetString(PreferenceItem.Key_RecordTrace) == "true";

                if (shouldRecord)
                {
                    isRecording = true;
                }
                else if (isRecording)
                {
                    isRecording = false;
                    DBManager.SaveItem(this);
                }

                if (recentSpeed.Count == 0 || recentSpeed.Last().lat != p.lat || recentSpeed.Last().lng != p.lng)
                recentSpeed.Add(p);
                if (recentHeading.Count == 0 || recentHeading.Last().lat != p.lat || recentHeading.Last().lng != p.lng)
                recentHeading.Add(p);

                // Drops the oldest fix while the second one is more than 3 seconds old, so the
                // window spans just over 3 seconds and keeps at least two fixes.
                while(recentSpeed.Count > 2 && (p.when-recentSpeed[1].when).TotalSeconds > 3)
                {
                    recentSpeed.RemoveAt(0);
                }

                // The same trim by distance: the heading baseline stays just over 50 units behind
                // the new fix.
                while (recentHeading.Count > 2 && EditablePathOverlay.Distance(recentHeading[1].lat, recentHeading[1].lng, p.lat, p.lng) > 50)
                {
                    recentHeading.RemoveAt(0);
                }


                // Each earlier fix with positive time and distance adds its speed several times,
                // and the weight grows 1.5× per contributing fix, up to 20. With three such fixes
                // the weights are 1.5, 2.25 and 3.375, so the loop adds 2, 3 and 4 copies. Fixes
                // later in the window, being closer in time, count more.
                double gaussianLimit = 1;
                List<double> localSpeeds = new List<double>();
                for (int i = 0; i < recentSpeed.Count; i++)
                {
                    var current = recentSpeed[i];
                    var timeDiff = (p.when - current.when).TotalSeconds;
                    var dist = EditablePathOverlay.Distance(current.lat, current.lng, p.lat, p.lng);
                    if (timeDiff > 0 && dist > 0)
                    {
                        gaussianLimit *= 1.5f;
                        gaussianLimit = Math.Min(20, gaussianLimit);


                        for (int times = 0; times < gaussianLimit; times++)
                        {
                            localSpeeds.Add(dist / timeDiff);
                        }
                    }
                }
                if (localSpeeds.Count == 0)
                    localSpeeds.Add(0);

                // Adds copies of the previous speed. With weight 2.25 this gives 2 copies; with no
                // contributing fix the weight stays 1, so no copies are added and the median is 0.
                for (int i = 0; i < gaussianLimit - 1; i++)
                {
                    localSpeeds.Add(lastSpeed); // so that previous values gain weight
                }

                localSpeeds = localSpeeds.OrderBy(t => t).ToList();

                // Takes the median of the sorted list; for an even count it is the upper middle
                // value.
                targetSpeed = localSpeeds[localSpeeds.Count / 2];

                if (targetSpeed > 100 || targetSpeed < 0.8)
                    targetSpeed = 0;

                // A repeated nonzero value is skipped, but 0 is always appended, so the average
                // falls toward 0 when the boat is stationary.
                if (speedValues.Count == 0 || speedValues.Last() != targetSpeed || targetSpeed == 0)
                    speedValues.Add(targetSpeed);

                while (speedValues.Count > 6)
                {
                    speedValues.RemoveAt(0);
                }

                lastSpeed = speedValues.Average();

                // The bearing runs from the oldest fix in the heading window to the new fix.
                targetHeading = EditablePathOverlay.DegreeBearing(recentHeading[0].lat, recentHeading[0].lng, p.lat, p.lng);

                // Shifts the target to within 180° of the last heading. With last heading 350 and
                // target 10, the target becomes 370, the average is 360, and the result is 0.
                if (targetHeading < (lastHeading - 180))
                {
                    targetHeading += 360;
                }
                if (targetHeading > (lastHeading + 180))
                {
                    targetHeading -= 360;
                }

                lastHeading = ((targetHeading + lastHeading)/2 + 360) % 360;

                

                // Device values replace the computed ones, but the computed speed has already gone
                // into speedValues for later estimates.
                if (inSpeed != null)
                {
                    lastSpeed = (double)inSpeed;
                }
                if (inHeading != null)
                {
                    lastHeading = (double)inHeading;
                }
                if (isRecording)
                {
                    if (recorded.Count == 0)
                    {
                        recorded.Add(p);
                        p.speed = 0;
                    }
                    else {
                        var lastPos = recorded.Last();
                        var dist = EditablePathOverlay.Distance(lastPos.lat, lastPos.lng, p.lat, p.lng);

                        // The point's speed is measured against the previous recorded point, not
                        // against the previous fix.
                        if (dist > ThresholdMovementM || (dist > ThresholdMovementM/2
                            && lastPos.when.AddSeconds(ThresholdTimeSec) < p.when))
                        {
                            var timediff = (p.when - lastPos.when).TotalSeconds;
                            if (timediff > 0)
                                p.speed = dist / timediff;
                            recorded.Add(p);
                            DBManager.SaveItem(this);
                        }
                    }
                }

                if (BoatChanged != null)
                    BoatChanged(inLat, inLng, lastSpeed, lastHeading);
                // Passes the computed values back only when the device did not supply both speed
                // and heading.
                if (inSpeed == null || inHeading == null)
                    NMEAGPSController.ComputedNMEAValues(lastSpeed, lastHeading);
            }
            catch
            {
                // Any exception ends processing of this fix, and BoatChanged is not raised for it.
                Console.WriteLine("Could not process update");
            }
        }
    }
}
