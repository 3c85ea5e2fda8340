/*
 * Satellite choices with explicit, non-contiguous codes; values such as 2, 6 and 13 have no
 * member, so casting them yields unnamed values.
 */
namespace Brimeto.GNSSDirect
{
    [CLSCompliantEx( true )]
    public enum OmniSTARSatelliteType : int
    {
        AutoSelect = 0,
        Custom = 1,
        IOR = 3,
        POR = 4,
        ESAT = 5,
        AORW = 7,
        ASAT = 8,
        AUSAT = 9,
        MSVW = 10,
        MSVC = 11,
        MSVE = 12,
        RTXAP = 15,
        RTXSA = 17,
        RTXIO = 19,
        RTXNA = 20,
        RTXEA = 21,
    }
}
