/*
 * Signal bands numbered in sequence from None at zero to B3 at fourteen.
 */
namespace Brimeto.GNSSDirect
{
    [CLSCompliantEx( true )]
    public enum SVBandType : int
    {
        None = 0,
        L1,
        L2,
        L5,
        G1,
        G2,
        G3,
        E1,
        E5A,
        E5B,
        E5AB,
        E6,
        B1,
        B2,
        B3,
    }
}
