using Brimeto.PacificBay.Core;

namespace Brimeto.PacificBay.GNSS.System.GNSS.RTC.ReceivedData
{
    /// <summary>
    /// Realtime status events common to all receivers.
    /// </summary>
    public interface IRealtimeStatusEvents
    {
        /// <summary>
        /// Publishes the updated RTC status information.
        /// </summary>
        event ProtectedEventHandler< IRTCStatus > RTCStatusReceived;

        /// <summary>
        /// Publishes the updated Internet status information.
        /// </summary>
        event ProtectedEventHandler< IRTCStatusInternet > InternetStatusReceived;

        /// <summary>
        /// Publishes the SBAS satellite information.
        /// </summary>
        event ProtectedEventHandler< IRTCStatusSBAS > SBASStatusReceived;
    }
}
