/*
 * Declares one event that delivers each received hardware status to subscribers.
 */
using Brimeto.PacificBay.Core;

namespace Brimeto.PacificBay.GNSS.System.GNSS.ReceivedData.Status
{
    public interface IReceiverStatusEvents
    {
        event ProtectedEventHandler<IHardwareStatus> HardwareStatusReceived;
    }
}
