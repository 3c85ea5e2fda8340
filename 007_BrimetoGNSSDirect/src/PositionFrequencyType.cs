/*
 * Byte codes, not hertz: FiveHz is 3 and TenHz is 4.
 */
namespace Brimeto.GNSSDirect
{
    [CLSCompliantEx( true )]
    public enum PositionFrequencyType : byte
    {
        None = 0,
        OneHz = 1,
        TwoHz = 2,
        FiveHz = 3,
        TenHz = 4,
    }
}
