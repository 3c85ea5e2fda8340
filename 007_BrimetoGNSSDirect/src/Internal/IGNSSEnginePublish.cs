/*
 * Raise-side counterpart to IGNSSEngineInternal: one Publish method per event there, each taking
 * the same payload type. Together with IGNSSEnginePublishBase it covers every event of
 * IGNSSEngine. PublishServiceErrorOccurred sits here even though ServiceErrorOccurred is declared
 * on IGNSSEngineInternalBase, so the base publish interface alone cannot raise that event.
 */
namespace Brimeto.GNSSDirect.Internal
{
    internal interface IGNSSEnginePublish : IGNSSEnginePublishBase
    {
        void PublishServiceErrorOccurred( ServiceError serviceError );
        void PublishConnectFailed(ReceiverConnectFailed failure);

        void PublishRTCStatusReceived(RTCStatus rtcStatus);
        void PublishInternetStatusReceived(RTCStatusInternet internetStatus);
        void PublishOmniSTARStatusReceived(RTCStatusOmniSTAR omniSTARStatus);
        void PublishSBASStatusReceived(RTCStatusSBAS sbasStatus);
        void PublishITRFEpochStatusReceived(RTCStatusITRFEpoch epochStatus);
        void PublishRTXSubscriptionStatusReceived( RTXSubscriptionStatus rtxSubscriptionStatus );

        void PublishConfigurationChanging(ReceiverConfigurationChanging destination);
        void PublishConfigurationChanged(ReceiverConfigurationChanged current);
        void PublishConfigurationChangeDenied(ReceiverConfigurationDenied denial);

        void PublishOperationOccurring(ReceiverOperationOccurring occurring);
        void PublishOperationOccurred(ReceiverOperationOccurred occurred);
        void PublishOperationRequestDenied(ReceiverOperationDenied denied);
    }
}
