/*
 * Contract for a disposable receiver link: Start and Stop drive it, properties expose its current
 * readings and details, and events signal connection changes and new week time, position or
 * tracking state.
 */
using System;

namespace Brimeto.GNSSDirect.Internal
{
    internal interface ILocationServiceProvider : IDisposable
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
