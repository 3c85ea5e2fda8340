/*
 * Reasons a receiver connection workflow can fail; InitializingManagerState maps engine connect
 * and disconnect reasons onto some of these.
 */
using Brimeto.Logging;
using Vernacular;

namespace Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity
{
    public enum FailureReason
    {
        /// <summary>
        /// The zero default, also chosen when an engine reason has no specific mapping.
        /// </summary>
        Unknown = 0,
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
    }
}
