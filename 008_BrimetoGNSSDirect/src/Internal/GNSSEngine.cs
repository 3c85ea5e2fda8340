using System;
using Brimeto.Logging;

namespace Brimeto.GNSSDirect.Internal
{
    /// <summary>
    /// GNSSEngine interface.
    /// </summary>
    internal interface IGNSSEngineInternal 
        : IGNSSEngineInternalBase
        , IDisposable
    {
        #region Events
        /// <summary>
        /// Occurs after connecting to the service fails.
        /// </summary>
        event Action<ReceiverConnectFailed> ConnectFailed;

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
        /// Gets the last RTC status for information such as age.
        /// </summary>
        RTCStatus RTCStatus { get; }

        /// <summary>
        /// Gets the last RTC Internet status.
        /// </summary>
        RTCStatusInternet InternetStatus { get; }

        /// <summary>
        /// Gets the last RTC OmniSTAR status.
        /// </summary>
        RTCStatusOmniSTAR OmniSTARStatus { get; }

        /// <summary>
        /// Gets the last RTC SBAS status.
        /// </summary>
        RTCStatusSBAS SBASStatus { get; }

        /// <summary>
        /// Gets the last RTC ITRF Epoch status.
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

    /// <summary>
    /// GNSSEngine interface.
    /// </summary>
    internal interface IGNSSEngineInternalBase : IDisposable
    {
        #region Events
        /// <summary>
        /// Occurs when an service error is received.
        /// </summary>
        event Action<ServiceError> ServiceErrorOccurred;
        /// <summary>
        /// Occurs upon a successful connection.
        /// </summary>
        event Action<ReceiverDetails> Connected;

        /// <summary>
        /// Occurs when the GNSS engine has been disconnected for example when
        /// receiver resets.
        /// </summary>
        event Action<ReceiverDisconnect> Disconnected;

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
        /// Occurs when a <see cref="PositionSolution"/> is received.
        /// </summary>
        event Action<PositionSolution> PositionSolutionReceived;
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

        #endregion Methods
    }

    /// <summary>
    /// Implementations raise the matching public events for connection, hardware, time, tracking
    /// and position data.
    /// </summary>
    internal interface IGNSSEnginePublishBase
    {
        /// <summary>
        /// Dispatch receiver details notifications.
        /// </summary>
        /// <param name="details"></param>
        void PublishConnected(ReceiverDetails details);

        /// <summary>
        /// Dispatch receiver disconnect notifications.
        /// </summary>
        /// <param name="reason"></param>
        void PublishDisconnected(ReceiverDisconnect reason);

        /// <summary>
        /// Each Publish method raises the event with the same name minus the Publish prefix.
        /// </summary>
        void PublishHardwareStatusReceived(HardwareStatus hardwareStatus);

        void PublishWeekTimeReceived(WeekTime weekTime);

        void PublishTrackingStateReceived(TrackingState trackingState);

        void PublishPositionSolutionReceived(PositionSolution posvel);
    }

    /// <summary>
    /// Adds the publish calls for errors, correction status, configuration and operations on top of
    /// the base set.
    /// </summary>
    internal interface IGNSSEnginePublish : IGNSSEnginePublishBase
    {
        /// <summary>
        /// Publish error notifications.
        /// </summary>
        void PublishServiceErrorOccurred(ServiceError serviceError);

        /// <summary>
        /// Pairs with the ConnectFailed event, which carries a ConnectFailedReason.
        /// </summary>
        void PublishConnectFailed(ReceiverConnectFailed failure);

        /// <summary>
        /// Each status publish pairs with the Received event of the same type.
        /// </summary>
        void PublishRTCStatusReceived(RTCStatus rtcStatus);

        void PublishInternetStatusReceived(RTCStatusInternet internetStatus);

        void PublishOmniSTARStatusReceived(RTCStatusOmniSTAR omniSTARStatus);

        void PublishSBASStatusReceived(RTCStatusSBAS sbasStatus);

        void PublishITRFEpochStatusReceived(RTCStatusITRFEpoch epochStatus);

        void PublishRTXSubscriptionStatusReceived(RTXSubscriptionStatus rtxSubscriptionStatus);

        /// <summary>
        /// Publish receiver configuration destination notifications.
        /// </summary>
        /// <param name="destination"></param>
        void PublishConfigurationChanging(ReceiverConfigurationChanging destination);

        /// <summary>
        /// Publish receiver configuration current notifications.
        /// </summary>
        /// <param name="current"></param>
        void PublishConfigurationChanged(ReceiverConfigurationChanged current);

        /// <summary>
        /// Publish receiver configuration denied.
        /// </summary>
        void PublishConfigurationChangeDenied(ReceiverConfigurationDenied denial);

        /// <summary>
        /// Publish receiver operation notifications.
        /// </summary>
        void PublishOperationOccurring(ReceiverOperationOccurring occurring);

        /// <summary>
        /// Publish receiver options received notifications.
        /// </summary>
        void PublishOperationOccurred(ReceiverOperationOccurred occurred);

        /// <summary>
        /// Publish receiver options denied notifications.
        /// </summary>
        void PublishOperationRequestDenied(ReceiverOperationDenied denied);
    }

    /// <summary>
    /// Splits the service address from the client connection details.
    /// </summary>
    internal interface IGNSSEngineConnection
    {
        /// <summary>
        /// serviceLocation is the address from the service locator; connectionDetails is what the
        /// application passed to Connect.
        /// </summary>
        void Connect(Uri serviceLocation, Uri connectionDetails);

        /// <summary>
        /// Called when the link to the service is lost rather than on a user Disconnect.
        /// </summary>
        void OnDisconnectFromService();
    }

    /// <summary>
    /// GNSS service location provider.
    /// </summary>
    internal interface ILocationServiceProvider : IDisposable
    {
        #region Events

        /// <summary>
        /// Occurs upon successful connection.
        /// </summary>
        event Action Connected;

        /// <summary>
        /// Occurs after disconnecting from the receiver.
        /// For example failure to timely receive position.
        /// </summary>
        event Action Disconnected;

        /// <summary>
        /// Occurs when a <see cref="WeekTime"/> instance is received.
        /// </summary>
        event Action<WeekTime> WeekTimeChanged;

        /// <summary>
        /// Occurs when a <see cref="PositionSolution"/> change is detected.
        /// </summary>
        event Action<PositionSolution> PositionChanged;

        /// <summary>
        /// Occurs when a <see cref="TrackingState"/> instance is received.
        /// </summary>
        event Action<TrackingState> TrackingStateChanged;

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

        #endregion Properties

        #region Methods

        /// <summary>
        /// Start receiving GNSS updates.
        /// </summary>
        void Start();

        /// <summary>
        /// Stops the updates started by Start.
        /// </summary>
        void Stop();
        #endregion Methods
    }
}
