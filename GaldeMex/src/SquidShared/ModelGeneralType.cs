/*
 * Classifies models as air or sea, with Unknown as the zero default.
 */
namespace SquidShared
{
    public enum ModelGeneralType
    {
        Unknown,
        Air,Sea
        
    }
}
