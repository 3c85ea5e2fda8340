/*
 * Internet server kinds as int codes; None, zero, is the default.
 */
namespace Brimeto.GNSSDirect
{
    [CLSCompliantEx( true )]
    public enum InternetServerType : int
    {
        None = 0,
        Direct,
        NTRIP,
        RTX
    }
}
