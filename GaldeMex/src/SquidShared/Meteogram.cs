/*
 * Collects time-step values of a single variable at a point. Add accepts only items whose band
 * equals the variable given at construction, Sort orders them by step, and the min and max helpers
 * scan the list. FileName is set by callers, not by this class.
 */
using System;
using System.Collections.Generic;
namespace SquidShared
{
    public class Meteogram
    {
        public List<MeteogramItem> MeteogramList { get; private set; }
        public Variable BandItem { get; private set; }

        public string FileName;

        public Meteogram(Variable bandItem)
        {
            this.BandItem = bandItem;
            MeteogramList = new List<MeteogramItem>();
        }

        public bool Add(MeteogramItem item)
        {
            // Items for any other band are rejected, and the rejection is reported by returning
            // false.
            if (item.Band.Equals(BandItem))
            {
                this.MeteogramList.Add(item);
                return true;
            }
            return false;
        }

        public void Clear()
        {
            MeteogramList.Clear();
        }


        public void Sort()
        {
            this.MeteogramList.Sort((x, y) => x.Step.CompareTo(y.Step));
        }

        /// <summary>
        /// Because Add admits only BandItem, asking for any other band yields an empty list.
        /// </summary>
        public List<MeteogramItem> GetItemListWithBand(Variable band)
        {
            var result = new List<MeteogramItem>();
            foreach (var item in MeteogramList)
            {
                if (item.Band.Equals(band))
                {
                    result.Add(item);
                }
            }
            return result;
        }

        public MeteogramItem GetMaxValueWithBand()
        {
            MeteogramItem result = null;

            foreach (var item in MeteogramList)
            {
                // Returns null on an empty list. The strict comparison keeps the first of several
                // equal maxima, and IsDefined is not checked, so undefined items count too.
                if (result == null || item.Value > result.Value)
                {
                    result = item;
                }
            }

            return result;
        }

        public MeteogramItem GetMinValueWithBand()
        {
            MeteogramItem result = null;

            foreach (var item in MeteogramList)
            {
                // Same scan as the maximum with the comparison reversed; the earliest of several
                // equal minima wins.
                if (result == null || item.Value < result.Value)
                {
                    result = item;
                }
            }

            return result;
        }
    }
}
