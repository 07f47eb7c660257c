/*
 * Holds a purchase record whose only data is a Log string.
 */
namespace SquidShared
{
    public class Purchase : ISquidTable<Purchase>
    {
        public string Log;
        public Purchase()
        {
        }
    }
}
