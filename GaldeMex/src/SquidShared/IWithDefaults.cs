/*
 * Lets DBManager.ResetItem fill a freshly created item with its default values.
 */
namespace SquidShared
{
    public interface IWithDefaults
    {
        void InitDefaults();
    }
}
