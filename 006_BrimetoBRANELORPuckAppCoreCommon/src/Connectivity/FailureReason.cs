/*
 * Lists the causes a receiver connection can fail with. Unknown is the first member, with value
 * zero, so it is the value an uninitialized field of this type holds.
 */
namespace Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity
{
    public enum FailureReason
    {
        Unknown,
        CannotLocateService,
        StreamOpenFailed,
        UnexpectedReceiverDisconnect,
        GNSSFailedToConnect,
        ReceiverDisconnectedBeforeConnectionCompleted,
        UnsupportedReceiver,
        GNSSTimeout,
        SocketConnectionTimeOut,
        BluetoothAcquisitionFailed,
        InvalidAuthorizationToShareableAPI,
        General,
        NotSupportedOnPlatform,
    }
}
