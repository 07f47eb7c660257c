/*
 * One value of a variable at a forecast step, with a direction and a flag telling whether the
 * value is defined.
 */
using System;

namespace SquidShared
{
    public class MeteogramItem
    {
        public DateTime Step { get; set; }
        public Variable Band { get; set; }
        public double Value { get; set; }
        public double Direction { get; set; }
        public bool IsDefined { get; set; }
        /// <summary>
        /// Not set by the constructor; it stays null until a caller assigns it.
        /// </summary>
        public DorroZaGribManager Manager { get; set; }

        public MeteogramItem(DateTime step, Variable band, bool isDefined, double value, double direction = 0)
        {
            this.Step = step;
            this.Band = band;
            this.Value = value;
            this.Direction = direction;
            this.IsDefined = isDefined;
        }
    }
}
