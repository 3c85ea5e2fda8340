/*
 * Service modes numbered in sequence from Off at zero to RTX at eight.
 */
namespace Brimeto.GNSSDirect
{
    [CLSCompliantEx( true )]
    public enum OmniSTARServiceType : int
    {
        Off = 0,
        AutoTrack,
        VBS,
        XP,
        HP,
        HPXP,
        G2,
        HPG2,
        RTX
    }
}
