/*
 * Describes a GNSS location source that is started and stopped explicitly. It exposes its latest
 * week time, position, tracking state, hardware status and receiver details as properties, and
 * raises events on connect, on disconnect and on each change of these values.
 */
using System;
using Brimeto.GNSSDirect;

namespace Brimeto.BRANELOR.PuckApp.Core.Common
{
    public interface ILocationServiceProvider
    {
        event Action Connected;

        event Action Disconnected;

        event Action<WeekTime> WeekTimeChanged;

        event Action<PositionSolution> PositionChanged;

        event Action<TrackingState> TrackingStateChanged;

        bool IsConnected { get; }

        ReceiverDetails Details { get; }

        HardwareStatus HardwareStatus { get; }

        WeekTime WeekTime { get; }

        TrackingState TrackingState { get; }

        PositionSolution PositionSolution { get; }

        void Start();

        void Stop();
    }
}
