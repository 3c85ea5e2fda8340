/*
 * Zero is Invalid; QZSS is 4 here but 5 in GNSSType.
 */
namespace Brimeto.GNSSDirect
{
    [CLSCompliantEx( true )]
    public enum SBASType : int
    {
        Invalid = 0,
        WAAS,
        EGNOS,
        MSAS,
        QZSS,
        GAGAN,
        SDCM,
        AUSNZ
    }
}
