/*
 * Public contract for a receiver engine: the caller calls Connect with connection details, then
 * follows the outcome and later updates through events, while properties expose the same status
 * types for reading at any time. Configuration is settable, alongside the ConfigurationChanging,
 * ConfigurationChanged and ConfigurationChangeDenied events. The Reset, PowerDown, InstallOption
 * and ApplyNMEAOutputSettings requests sit beside the OperationOccurring, OperationOccurred and
 * OperationRequestDenied events.
 */
using System;

namespace Brimeto.GNSSDirect
{
    [CLSCompliantEx( true )]
    public interface IGNSSEngine
    {
        // Exceptions
        event Action<ServiceError> ServiceErrorOccurred;

        // Status Events
        event Action<ReceiverDetails> Connected;
        event Action<ReceiverDisconnect> Disconnected;
        /// <summary>
        /// Connect returns void, so the outcome of an attempt reaches the caller through events
        /// such as Connected or ConnectFailed, not through a return value.
        /// </summary>
        event Action<ReceiverConnectFailed> ConnectFailed;

        event Action<HardwareStatus> HardwareStatusReceived;
        event Action<WeekTime> WeekTimeReceived;
        event Action<TrackingState> TrackingStateReceived;
        event Action<PositionSolution> PositionSolutionReceived;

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

        // Properties
        bool IsConnected { get; }

        ReceiverDetails Details { get; }

        HardwareStatus HardwareStatus { get; }
        WeekTime WeekTime { get; }
        TrackingState TrackingState { get; }
        PositionSolution PositionSolution { get; }

        // RTX
        RTCStatus RTCStatus { get; }
        RTCStatusInternet InternetStatus { get; }
        RTCStatusOmniSTAR OmniSTARStatus { get; }
        RTCStatusSBAS SBASStatus { get; }
        RTCStatusITRFEpoch ITRFEpochStatus { get; }
        RTXSubscriptionStatus RTXSubscriptionStatus { get; }

        // Configuration
        ReceiverConfiguration Configuration { get; set; }

        // Methods
        void Connect(Uri connectionDetails);
        void Disconnect();

        void Reset();
        void PowerDown();

        void InstallOption(string optionKey);

        /// <summary>
        /// The name NMEAOutputApplied exists both as a ReceiverOperationType value and as a
        /// DisconnectedReason value.
        /// </summary>
        void ApplyNMEAOutputSettings(NMEAOutputSettings nmeaOutputSettings);
    }
}
