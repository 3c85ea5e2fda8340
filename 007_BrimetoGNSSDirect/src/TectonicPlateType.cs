/*
 * Byte-backed, with only Auto at zero; other byte values have no name.
 */
namespace Brimeto.GNSSDirect
{
    [CLSCompliantEx( true )]
    public enum TectonicPlateType : byte
    {
        Auto = 0
    }
}
