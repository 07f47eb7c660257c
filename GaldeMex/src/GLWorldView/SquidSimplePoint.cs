/*
 * A longitude/latitude pair; isEqual treats two points as equal when both coordinates match after
 * rounding to two decimal places.
 */
using System;

namespace GLWorldView
{
    public class SquidSimplePoint
    {
        public float longitude;
        public float latitude;

        public bool isEqual(SquidSimplePoint inArg) {
            return (float)(Math.Round(inArg.latitude * 100) / 100) == (float)(Math.Round(latitude * 100) / 100) && (float)(Math.Round(inArg.longitude * 100) / 100) == (float)(Math.Round(longitude * 100) / 100);
        }
    }
}
