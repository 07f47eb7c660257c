/*
 * Declares a contract for objects that expose a readable and writable integer id.
 */
namespace SquidShared
{
    public interface IWithId
    {
        int id
        {
            get;
            set;
        }
    }
}
