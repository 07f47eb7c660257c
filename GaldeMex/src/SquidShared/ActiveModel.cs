/*
 * Row type of the ActiveModel table, holding a display order and a flag.
 */
namespace SquidShared
{
    public class ActiveModel : ISquidTable<ActiveModel>
    {
        public int DisplayIndex;
        public bool isOkForSquidMobile;

    }
}
