/*
 * Table record holding the two integer fields ID_VAR_FK and ID_TYPE_FK.
 */
namespace SquidShared
{
    public class Display : ISquidTable<Display>
    {
        public int ID_VAR_FK;
        public int ID_TYPE_FK;
    }
}
