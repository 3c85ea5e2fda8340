/*
 * Source codes; OmniSTAR_and_Internet is its own value five, not combined flags.
 */
namespace Brimeto.GNSSDirect
{
    [CLSCompliantEx( true )]
    public enum RTCSourceType : int
    {
        None = 0,
        Unknown,
        Internet,
        OmniSTAR,
        SBAS,
        OmniSTAR_and_Internet
    }
}
