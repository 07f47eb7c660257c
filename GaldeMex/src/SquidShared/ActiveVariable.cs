/*
 * Row type of the ActiveVariable table; Variable.Active finds a variable's row by matching id.
 */
namespace SquidShared
{
    public class ActiveVariable : ISquidTable<ActiveVariable>
    {
        public int DisplayIndex;
        public bool isOkForSquidMobile;
        public float scaleMax;
        public string chartMode;

    }
}
