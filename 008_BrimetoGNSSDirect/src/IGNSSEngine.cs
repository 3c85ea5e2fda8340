using System;

namespace Brimeto.GNSSDirect
{
    /// <summary>
    /// GNSS engine interface.
    /// </summary>
    [CLSCompliantEx(true)]
    public interface IGNSSEngine
    {
        #region Events

        /// <summary>
        /// Occurs when an service error is received.
        /// </summary>
        event Action<ServiceError> ServiceErrorOccurred;

        /// <summary>
        /// Occurs upon successful connection.
        /// </summary>
        event Action<ReceiverDetails> Connected;

        /// <summary>
        /// Occurs after disconnecting from the receiver.
        /// For example failure to timely receive position.
        /// </summary>
        event Action<ReceiverDisconnect> Disconnected;

        /// <summary>
        /// Occurs after connecting to the service fails.
        /// </summary>
        event Action<ReceiverConnectFailed> ConnectFailed;

        /// <summary>
        /// Occurs when hardware status is received.
        /// </summary>
        event Action<HardwareStatus> HardwareStatusReceived;

        /// <summary>
        /// Occurs when a <see cref="WeekTime"/> instance is received.
        /// </summary>
        event Action<WeekTime> WeekTimeReceived;

        /// <summary>
        /// Occurs when a <see cref="TrackingState"/> instance is received.
        /// </summary>
        event Action<TrackingState> TrackingStateReceived;

        /// <summary>
        /// Occurs when a <see cref="PositionSolution"/> change is detected.
        /// </summary>
        event Action<PositionSolution> PositionSolutionReceived;

        /// <summary>
        /// Occurs when RTC status has been received.
        /// </summary>
        event Action<RTCStatus> RTCStatusReceived;

        /// <summary>
        /// Occurs when Internet status has been received.
        /// </summary>
        event Action<RTCStatusInternet> InternetStatusReceived;

        /// <summary>
        /// Occurs when OmniSTAR status has been received.
        /// </summary>
        event Action<RTCStatusOmniSTAR> OmniSTARStatusReceived;

        /// <summary>
        /// Occurs when SBAS status has been received.
        /// </summary>
        event Action<RTCStatusSBAS> SBASStatusReceived;

        /// <summary>
        /// Occurs when ITRF Epoch status has been received.
        /// </summary>
        event Action<RTCStatusITRFEpoch> ITRFEpochStatusReceived;

        /// <summary>
        /// Occurs when RTX Subscription status has been received.
        /// </summary>
        event Action<RTXSubscriptionStatus> RTXSubscriptionStatusReceived;

        /// <summary>
        /// Occurs when the configuration is in the process of changing.
        /// For example, when another client has modified the configuration.
        /// Clients should not issue changes until configuration has changed.
        /// </summary>
        event Action<ReceiverConfigurationChanging> ConfigurationChanging;

        /// <summary>
        /// Occurs when the configuration has been modified by this or another client.
        /// </summary>
        event Action<ReceiverConfigurationChanged> ConfigurationChanged;

        /// <summary>
        /// Occurs when a configuration change is denied.
        /// </summary>
        event Action<ReceiverConfigurationDenied> ConfigurationChangeDenied;

        /// <summary>
        /// Occurs when an operation occurs for example install option.
        /// </summary>
        event Action<ReceiverOperationOccurring> OperationOccurring;

        /// <summary>
        /// Occurs when <see cref="OperationOccurring"/> has finished.
        /// Options will be activated if successful.
        /// </summary>
        event Action<ReceiverOperationOccurred> OperationOccurred;

        /// <summary>
        /// Occurs when an <see cref="OperationOccurring"/> is denied.
        /// </summary>
        event Action<ReceiverOperationDenied> OperationRequestDenied;

        #endregion Events

        #region Properties

        /// <summary>
        /// Gets a value indicating whether the engine is connected.
        /// </summary>
        bool IsConnected { get; }

        /// <summary>
        /// Gets details about the receiver after connection.
        /// </summary>
        ReceiverDetails Details { get; }

        /// <summary>
        /// Gets hardware information about the attached receiver.
        /// </summary>
        HardwareStatus HardwareStatus { get; }

        /// <summary>
        /// Gets the last known GNSS time.
        /// Assume timestamp is system time when updated.
        /// </summary>
        WeekTime WeekTime { get; }

        /// <summary>
        /// Gets the last known status of all satellite tracking.
        /// Assume timestamp is system time when updated.
        /// </summary>
        TrackingState TrackingState { get; }

        /// <summary>
        /// Gets the last known full <see cref="PositionSolution"/> solution.
        /// Assume timestamp is system time when updated.
        /// </summary>
        PositionSolution PositionSolution { get; }

        /// <summary>
        /// Gets the last RTC status for information such as age.
        /// </summary>
        RTCStatus RTCStatus { get; }

        /// <summary>
        /// Gets the last RTC RTCStatusInternet instance.
        /// </summary>
        RTCStatusInternet InternetStatus { get; }

        /// <summary>
        /// Gets the last RTC RTCStatusOmniSTAR instance.
        /// </summary>
        RTCStatusOmniSTAR OmniSTARStatus { get; }

        /// <summary>
        /// Gets the last RTC RTCStatusSBAS instance.
        /// </summary>
        RTCStatusSBAS SBASStatus { get; }

        /// <summary>
        /// Gets the last RTC RTCStatusITRFEpoch instance.
        /// </summary>
        RTCStatusITRFEpoch ITRFEpochStatus { get; }

        /// <summary>
        /// Gets the last known RTX Subscription status for information such as license and expiry date.
        /// </summary>
        RTXSubscriptionStatus RTXSubscriptionStatus { get; }

        /// <summary>
        /// Gets or sets the receiver configuration.
        /// Application should modify <see cref="ReceiverConfiguration"/> instead of the
        /// local ReceiverSettings and RealtimeSettings directly.
        /// </summary>
        ReceiverConfiguration Configuration { get; set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Connect to the GNSS engine.
        /// </summary>
        void Connect(Uri connectionDetails);

        /// <summary>
        /// Disconnect from the GNSS engine.
        /// </summary>
        void Disconnect();

        /// <summary>
        /// Reset the receiver. When the receiver resets the GNSS Direct service will disconnect and a client will be required to reconnect.
        /// This method reboots the receiver.
        /// i.e. GNSS Reset
        /// </summary>
        void Reset();

        /// <summary>
        /// Shutdown the receiver. The receiver will power off, but the USB cable will charge the battery, if connected.
        /// </summary>
        void PowerDown();

        /// <summary>
        /// Install the build option with the supplied key. The GNSS receiver must be reset before the option will be enabled.
        /// <para>i.e. GNSS Add Option</para>
        /// </summary>
        /// <param name="optionKey">Option key to apply.</param>
        void InstallOption(string optionKey);

        /// <summary>
        /// Apply position request to the GNSS receiver.
        /// </summary>
        /// <param name="nmeaOutputSettings">collection of requested NMEA Output Settings.</param>
        /// <exception cref="ArgumentNullException"><paramref name="nmeaOutputSettings"/> is null or empty.</exception>
        void ApplyNMEAOutputSettings(NMEAOutputSettings nmeaOutputSettings);
        #endregion Methods
    }
}
