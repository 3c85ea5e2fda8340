/*
 * Raise-side methods for the events of IGNSSEngineInternalBase except ServiceErrorOccurred, each
 * taking that event's payload type.
 */
namespace Brimeto.GNSSDirect.Internal
{
    internal interface IGNSSEnginePublishBase
    {
        // Status
        void PublishConnected(ReceiverDetails details);
        void PublishDisconnected(ReceiverDisconnect reason);

        void PublishHardwareStatusReceived(HardwareStatus hardwareStatus);
        void PublishWeekTimeReceived(WeekTime weekTime);
        void PublishTrackingStateReceived(TrackingState trackingState);
        void PublishPositionSolutionReceived(PositionSolution posvel);
    }
}
