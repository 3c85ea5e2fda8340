/*
 * Reasons a connect attempt failed; Unknown is zero, so an unset value reads as Unknown.
 */
namespace Brimeto.GNSSDirect
{
    [CLSCompliantEx( true )]
    public enum ConnectFailedReason : int
    {
        Unknown = 0,
        FailedToOpen,
        FailedToConnect,
        TimeoutOccurred,
        BadUri,
        ServiceNotLocated,
        ServiceError
    }
}
