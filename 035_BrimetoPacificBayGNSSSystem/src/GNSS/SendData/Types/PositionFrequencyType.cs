/*
 * Position rates as byte codes 0 to 4, not the rate in hertz: FiveHz is 3.
 */
namespace Brimeto.PacificBay.GNSS.System.GNSS.SendData.Types
{
    // DO NOT CHANGE VALUES!
    public enum PositionFrequencyType : byte
    {
        None   = 0,
        OneHz  = 1,
        TwoHz  = 2,
        FiveHz = 3,
        TenHz  = 4
    }
}
