/*
 * Declares the events that hand each received week time, tracking state and position solution to
 * subscribers through ProtectedEventHandler.
 */
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.GNSS.Core.Data.Epoch;

namespace Brimeto.PacificBay.GNSS.System.GNSS.ReceivedData.Epoch
{
    public interface IEpochDataEvents
    {
        event ProtectedEventHandler<IWeekTime> WeekTimeReceived;
        event ProtectedEventHandler<ITrackingState> TrackingStateReceived;
        event ProtectedEventHandler<IPositionSolution> PositionSolutionReceived;
    }
}
