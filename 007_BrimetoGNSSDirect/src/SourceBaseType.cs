/*
 * Base source choices; Auto is zero, so the default selects Auto.
 */
namespace Brimeto.GNSSDirect
{
    [CLSCompliantEx( true )]
    public enum SourceBaseType : int
    {
        Auto = 0,
        SingleBase,
        VRS
    }
}
