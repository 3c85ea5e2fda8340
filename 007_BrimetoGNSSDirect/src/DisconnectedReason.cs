/*
 * Why a receiver connection ended; Unknown is zero, so an unset value reads as Unknown.
 */
namespace Brimeto.GNSSDirect
{
    [CLSCompliantEx( true )]
    public enum DisconnectedReason : int
    {
        Unknown = 0,
        Normal,
        TimeoutOccurred,
        ReceiverReset,
        ReceiverPowerDown,
        ServiceError,
        NMEAOutputApplied
    }
}
