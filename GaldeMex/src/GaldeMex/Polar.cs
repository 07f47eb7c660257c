/*
 * Holds an editable polar table: origKTS maps each true wind angle to boat speeds by true wind
 * speed. origwindAngle and origwindSpeedsKTS are kept as sorted key lists. Adding an angle or
 * speed fills the new row or column with zeros and selects it. AddTWA needs origwindSpeedsKTS set,
 * AddTWS needs origwindAngle set, and a duplicate key makes Dictionary.Add throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;

using NGraphics;

using Xamarin.Essentials;
using System.Net.Http;
using Newtonsoft.Json;

namespace GaldeMex
{
    public class Polar
    {

        public Dictionary<double, List<Tuple<double,double>> > data = new Dictionary<double, List<Tuple<double, double>>>();

        public List<double> origwindSpeedsKTS; //((https://en.wikipedia.org/wiki/Knot_(unit)
        public List<double> origwindAngle;
        public List<double> windSpeeds;
        public Dictionary<double, Dictionary<double, double>> origKTS = new Dictionary<double, Dictionary<double, double>>();

        public double maxSpeed;
        public double selectedTWA = -1;
        public double selectedTWS = -1;

        public void AddTWA(double TWA)
        {
            Dictionary<double, double> values = new Dictionary<double, double>();
            foreach (var speed in origwindSpeedsKTS)
            {
                values.Add(speed,0);
            }
            origKTS.Add(TWA, values);
            // The list is rebuilt from the keys after each change, so it stays sorted; e.g. adding
            // 45 to 30 and 60 gives 30, 45, 60.
            origwindAngle = origKTS.Keys.OrderBy(t => t).ToList();
            selectedTWA = TWA;
        }

        public void DeleteTWA(double TWA)
        {
            if (selectedTWA == TWA)
                selectedTWA = -1;
            if (origKTS.ContainsKey(TWA))
                origKTS.Remove(TWA);
            origwindAngle = origKTS.Keys.OrderBy(t => t).ToList();

        }

        public void AddTWS(double TWS)
        {
            foreach (var angle in origwindAngle)
            {
                origKTS[angle].Add(TWS, 0);
            }

            origwindSpeedsKTS.Add(TWS);
            origwindSpeedsKTS = origwindSpeedsKTS.OrderBy(t => t).ToList();
            selectedTWS = TWS;
        }

        public void DeleteTWS(double TWS)
        {
            if(selectedTWS == TWS)
                selectedTWS = -1;
            // Removes the speed from the list, then from each angle's row; a speed missing
            // anywhere is skipped.
            if (origwindSpeedsKTS.Contains(TWS))
                origwindSpeedsKTS.Remove(TWS);
            foreach (var angle in origwindAngle)
            {
                if (origKTS[angle].ContainsKey(TWS))
                    origKTS[angle].Remove(TWS);
            }
        }


        public void ModifyValue(double TWA, double TWS, double value)
        {
            // An unknown angle and speed pair is ignored, not added.
            if (origKTS.ContainsKey(TWA) && origKTS[TWA].ContainsKey(TWS))
                origKTS[TWA][TWS] = value;
        }
    }
}
