using System.Collections.Generic;
using System.Linq;

namespace SquidShared
{
    // A row type with its whole table in memory; DBManager loads it on first use and saves it.
    public abstract class ISquidTable<T> : IWithId where T : IWithId
    {
        static List<T> all;

        public int id { get; set; }

        public static List<T> All
        {
            get
            {
                if (all == null)
                {
                    all = DBManager.LoadTable<T>();
                }
                return all;
            }
        }

        public static int CreateID()
        {
            return All.Select(t => t.id).DefaultIfEmpty().Max() + 1;
        }
    }
}
