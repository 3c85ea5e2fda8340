/*
 * Codes start at 2 after None: InstallOption 2, Reset 3, PowerDown 4, NMEAOutputApplied 5.
 */
namespace Brimeto.GNSSDirect
{
    [CLSCompliantEx( true )]
    public enum ReceiverOperationType : int
    {
        None = 0,
        InstallOption = 2,
        Reset,
        PowerDown,
        NMEAOutputApplied
    }
}
