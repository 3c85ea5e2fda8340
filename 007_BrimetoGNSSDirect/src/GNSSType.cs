/*
 * Satellite systems as int codes; zero marks an Invalid, unset value.
 */
namespace Brimeto.GNSSDirect
{
    [CLSCompliantEx( true )]
    public enum GNSSType : int
    {
        Invalid = 0,
        GPS,
        SBAS,
        GLONASS,
        Galileo,
        QZSS,
        BeiDou,
        OmniSTAR,
    }
}
