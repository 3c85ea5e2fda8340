using Brimeto.PacificBay.Core;

namespace Brimeto.PacificBay.GNSS.System.GNSS.RTC.ReceivedData
{
    /// <summary>
    /// Realtime correction status received from a receiver. The time stamp is settable, so a data
    /// factory stamps a status when it publishes it.
    /// </summary>
    public interface IRTCReceivedData : IPublishable
    {
        new ITimestamp Timestamp { get; set; }
    }
}
