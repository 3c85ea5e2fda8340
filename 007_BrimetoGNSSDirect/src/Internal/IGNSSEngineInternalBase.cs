/*
 * Core engine contract: the connection lifecycle, basic receiver status events with matching
 * properties, and disposal. Unlike IGNSSEngine it extends IDisposable, so whoever creates an
 * implementation owns disposing it; IGNSSEngineInternal adds the remaining members.
 */
using System;

namespace Brimeto.GNSSDirect.Internal
{
    internal interface IGNSSEngineInternalBase : IDisposable
    {
        // Events
        event Action<ServiceError> ServiceErrorOccurred;

        event Action<ReceiverDetails> Connected;
        event Action<ReceiverDisconnect> Disconnected;

        event Action<HardwareStatus> HardwareStatusReceived;
        event Action<WeekTime> WeekTimeReceived;
        event Action<TrackingState> TrackingStateReceived;
        event Action<PositionSolution> PositionSolutionReceived;

        // Properties
        bool IsConnected { get; }

        ReceiverDetails Details { get; }

        HardwareStatus HardwareStatus { get; }
        WeekTime WeekTime { get; }
        TrackingState TrackingState { get; }
        PositionSolution PositionSolution { get; }

        // Methods
        void Connect(Uri connectionDetails);
        void Disconnect();
    }
}
