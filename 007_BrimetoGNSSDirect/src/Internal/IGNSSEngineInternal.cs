/*
 * Adds connect-failure, correction status, configuration and receiver-operation members to
 * IGNSSEngineInternalBase; the two interfaces together declare the same events, properties and
 * methods as the public IGNSSEngine, so one implementation can serve both. Each event here has a
 * matching Publish method on IGNSSEnginePublish that takes the same payload type, a pairing to
 * keep when adding an event. Unlike IGNSSEngine, this contract is disposable through its base.
 */
using System;

namespace Brimeto.GNSSDirect.Internal
{
    internal interface IGNSSEngineInternal :  IGNSSEngineInternalBase
    {
        event Action<ReceiverConnectFailed> ConnectFailed;

        event Action<RTCStatus> RTCStatusReceived;
        event Action<RTCStatusInternet> InternetStatusReceived;
        event Action<RTCStatusOmniSTAR> OmniSTARStatusReceived;
        event Action<RTCStatusSBAS> SBASStatusReceived;
        event Action<RTCStatusITRFEpoch> ITRFEpochStatusReceived;
        event Action<RTXSubscriptionStatus> RTXSubscriptionStatusReceived;

        event Action<ReceiverConfigurationChanging> ConfigurationChanging;
        event Action<ReceiverConfigurationChanged> ConfigurationChanged;
        event Action<ReceiverConfigurationDenied> ConfigurationChangeDenied;

        event Action<ReceiverOperationOccurring> OperationOccurring;
        event Action<ReceiverOperationOccurred> OperationOccurred;
        event Action<ReceiverOperationDenied> OperationRequestDenied;

        RTCStatus RTCStatus { get; }
        RTCStatusInternet InternetStatus { get; }
        RTCStatusOmniSTAR OmniSTARStatus { get; }
        RTCStatusSBAS SBASStatus { get; }
        RTCStatusITRFEpoch ITRFEpochStatus { get; }
        RTXSubscriptionStatus RTXSubscriptionStatus { get; }

        // Configuration
        ReceiverConfiguration Configuration { get; set; }

        // Methods
        void Reset();
        void PowerDown();

        void InstallOption(string optionKey);

        void ApplyNMEAOutputSettings(NMEAOutputSettings nmeaOutputSettings);
    }
}
