/*
 * Status values where None, zero, is distinct from an explicit Off.
 */
namespace Brimeto.GNSSDirect
{
    [CLSCompliantEx( true )]
    public enum OmniSTARStatusType : int
    {
        None = 0,
        Off,
        Searching,
        Acquired
    }
}
