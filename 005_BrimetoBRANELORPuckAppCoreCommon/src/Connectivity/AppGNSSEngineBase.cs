using System;
using System.Threading;
using Brimeto.GNSSDirect;

namespace Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity
{
    /// <summary>
    /// An abstract base implementation of the GNSS Direct Service API to support other apps.
    /// </summary>
    public abstract class AppGNSSEngineBase : IDisposable
    {
        #region Fields

        // An asynchronous timer used to determine when the position has timed-out.
        private Timer _positionTimer;
        // The actual GNSS Engine being used.
        private IGNSSEngine _gnssEngine;
        // The length of the position timeout.
        private int _positionTimeout = 10000;

        #endregion

        #region Events

        /// <summary>
        /// Indicates when an exception occurs while accessing the GNSS Direct Service.
        /// </summary>
        public event Action<ServiceError> ServiceErrorOccurred;
        /// <summary>
        /// Indicates when the Receiver is connected.
        /// </summary>
        public event Action<ReceiverDetails> Connected;
        /// <summary>
        /// Indicates when the Receiver disconnected.
        /// </summary>
        public event Action<ReceiverDisconnect> Disconnected;
        /// <summary>
        /// Indicates when a Receiver failed to connect.
        /// </summary>
        public event Action<ReceiverConnectFailed> ConnectFailed;
        /// <summary>
        /// Indicates when the Receiver has changed hardware status.
        /// </summary>
        public event Action<HardwareStatus> HardwareStatusReceived;
        /// <summary>
        /// Indicates when the Receiver has changed week and time.
        /// </summary>
        public event Action<WeekTime> WeekTimeReceived;
        /// <summary>
        /// Indicates when the Receiver has changed tracking state.
        /// </summary>
        public event Action<TrackingState> TrackingStateReceived;
        /// <summary>
        /// Indicates when the Receiver has changed position solution.
        /// </summary>
        public event Action<PositionSolution> PositionSolutionReceived;
        /// <summary>
        /// Indicates when the Receiver has changed RTC status.
        /// </summary>
        public event Action<RTCStatus> RTCStatusReceived;
        /// <summary>
        /// Indicates when the Receiver has changed Brimeto VRS Now.
        /// </summary>
        public event Action<RTCStatusInternet> InternetStatusReceived;
        /// <summary>
        /// Indicates when the Receiver has changed OmniSTAR.
        /// </summary>
        public event Action<RTCStatusOmniSTAR> OmniSTARStatusReceived;
        /// <summary>
        /// Indicates when the Receiver has changed SBAS.
        /// </summary>
        public event Action<RTCStatusSBAS> SBASStatusReceived;
        /// <summary>
        /// Indicates when the Receiver has changed ITRF Epoch.
        /// </summary>
        public event Action<RTCStatusITRFEpoch> ITRFEpochStatusReceived;
        /// <summary>
        /// Indicates when the Receiver has changed RTX Subscription.
        /// </summary>
        public event Action<RTXSubscriptionStatus> RTXSubscriptionStatusReceived;
        /// <summary>
        /// Indicates when RTX Subscription cache is updated with new RTX subscription status..
        /// </summary>
        public event Action<System.Collections.Generic.Dictionary<RTXSubscriptionType, RTCStatusRTXSubscription>> RTXSubscriptionCacheUpdated;
        /// <summary>
        /// Indicates when the Receiver is about to change configuration.
        /// </summary>
        public event Action<ReceiverConfigurationChanging> ConfigurationChanging;
        /// <summary>
        /// Indicates when the Receiver changed configuration.
        /// </summary>
        public event Action<ReceiverConfigurationChanged> ConfigurationChanged;
        /// <summary>
        /// Indicates when configuration change was denied by the Receiver.
        /// </summary>
        public event Action<ReceiverConfigurationDenied> ConfigurationChangeDenied;
        /// <summary>
        /// Indicates when the Receiver is about to perform an operation.
        /// </summary>
        public event Action<ReceiverOperationOccurring> OperationOccurring;
        /// <summary>
        /// Indicates when the Receiver has performed an operation.
        /// </summary>
        public event Action<ReceiverOperationOccurred> OperationOccurred;
        /// <summary>
        /// Indicates when an operation request was denied by the Receiver.
        /// </summary>
        public event Action<ReceiverOperationDenied> OperationRequestDenied;
        /// <summary>
        /// Indicates when position has expired.
        /// </summary>
        public event Action PositionExpired;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the URI details used to connect to the current receiver, for bluetooth connection type only.
        /// Value is null if not connected.
        /// </summary>
        /// <value>
        /// The URI details of the current connection; otherwise, <c>null</c>.
        /// </value>
        public Uri ConnectionUri
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is connected to a receiver.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is connected; otherwise, <c>false</c>.
        /// </value>
        public bool IsConnected
        {
            // After Dispose this reads from the placeholder and returns false.
            get { return GNSSEngine.IsConnected; }
        }

        /// <summary>
        /// Gets the details of the receiver to which this instance is connected to.
        /// </summary>
        /// <value>
        /// The details of the receiver if the instance is connected; otherwise, <c>null</c>.
        /// </value>
        public ReceiverDetails Details
        {
            get { return GNSSEngine.Details; }
        }

        /// <summary>
        /// Gets the hardware status.
        /// </summary>
        /// <value>
        /// The hardware status may be <c>null</c>.
        /// </value>
        public HardwareStatus HardwareStatus
        {
            get { return GNSSEngine.HardwareStatus; }
        }

        /// <summary>
        /// Gets the week and time.
        /// </summary>
        /// <value>
        /// The week and time may be <c>null</c>.
        /// </value>
        public WeekTime WeekTime
        {
            get { return GNSSEngine.WeekTime; }
        }

        /// <summary>
        /// Gets the tracking state.
        /// </summary>
        /// <value>
        /// The tracking state may be <c>null</c>.
        /// </value>
        public TrackingState TrackingState
        {
            get { return GNSSEngine.TrackingState; }
        }

        /// <summary>
        /// Gets the position solution.
        /// </summary>
        /// <value>
        /// The position solution may be <c>null</c>.
        /// </value>
        public PositionSolution PositionSolution
        {
            get { return GNSSEngine.PositionSolution; }
        }

        /// <summary>
        /// Gets the RTC status.
        /// </summary>
        /// <value>
        /// The RTC status may be <c>null</c>.
        /// </value>
        public RTCStatus RTCStatus
        {
            get { return GNSSEngine.RTCStatus; }
        }

        /// <summary>
        /// Gets the Brimeto Vrs Now status.
        /// </summary>
        /// <value>
        /// The Brimeto Vrs Now status may be <c>null</c>.
        /// </value>
        public RTCStatusInternet InternetStatus
        {
            get { return GNSSEngine.InternetStatus; }
        }

        /// <summary>
        /// Gets the OmniSTAR status.
        /// </summary>
        /// <value>
        /// The OmniSTAR status may be <c>null</c>.
        /// </value>
        public RTCStatusOmniSTAR OmniSTARStatus
        {
            get { return GNSSEngine.OmniSTARStatus; }
        }

        /// <summary>
        /// Gets the SBAS status.
        /// </summary>
        /// <value>
        /// The SBAS status may be <c>null</c>.
        /// </value>
        public RTCStatusSBAS SBASStatus
        {
            get { return GNSSEngine.SBASStatus; }
        }

        /// <summary>
        /// Gets the ITRF epoch status.
        /// </summary>
        /// <value>
        /// The ITRF epoch status may be <c>null</c>.
        /// </value>
        public RTCStatusITRFEpoch ITRFEpochStatus
        {
            get { return GNSSEngine.ITRFEpochStatus; }
        }

        /// <summary>
        /// Gets the RTX subscription status.
        /// </summary>
        /// <value>
        /// The RTX subscription status may be <c>null</c>.
        /// </value>
        public RTXSubscriptionStatus RTXSubscriptionStatus
        {
            get { return GNSSEngine.RTXSubscriptionStatus; }
        }

        /// <summary>
        /// Gets cache for RTX Subscription with Type as the dictionary key.
        /// </summary>
        /// <value>
        /// The RTX subscription cache.
        /// </value>
        public System.Collections.Generic.Dictionary<RTXSubscriptionType, RTCStatusRTXSubscription> RTXSubscriptionCache { get; private set; }

        /// <summary>
        /// Gets a value indicating whether Location Services is used.
        /// </summary>
        public bool IsLocationServices { get; private set; }

        /// <summary>
        /// Get/set the current receiver configuration.
        /// </summary>
        /// <value>
        /// The receiver configuration may be <c>null</c>.
        /// </value>
        public ReceiverConfiguration Configuration
        {
            get { return GNSSEngine.Configuration; }
            // After Dispose a value set here is dropped, and reading returns null.
            set { GNSSEngine.Configuration = value; }
        }

        /// <summary>
        /// Gets the last option key state.
        /// </summary>
        public OptionKeyState LastOptionKeyRequest { get; private set; }

        /// <summary>
        /// Gets the underlying GNSS Engine.
        /// </summary>
        public IGNSSEngine GNSSEngine
        {
            get
            {
                if(_gnssEngine == null)
                {
                    // This is only reachable if the property is read before the constructor
                    // assigns the engine. After Dispose the field holds the placeholder, never
                    // null.
                    throw new ArgumentNullException("GNSSEngine is null.");
                }

                return _gnssEngine;
            }
            private set
            {
                _gnssEngine = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this position has expired.
        /// </summary>
        /// <value>
        ///   <c>true</c> if position expired; otherwise, <c>false</c>.
        /// </value>
        public bool PositionHasExpired
        {
            // This stays false until the timer first fires, and it is reset to false by each new
            // position solution.
            get;
            private set;
        }

        /// <summary>
        /// Sets the position timeout in milliseconds.
        /// </summary>
        /// <value>
        /// The position timeout value.
        /// </value>
        public int PositionTimeout
        {
            set
            {
                // The new value takes effect at the next position solution, and a timer that is
                // already running keeps its old timing. For example, with 5000 the expiry fires 5
                // s after the latest position and every 5 s after that. A value of -1
                // (Timeout.Infinite) disables expiry. Any other negative value makes Timer.Change
                // throw ArgumentOutOfRangeException.
                _positionTimeout = value;
            }
        }

        #endregion

        #region Ctor/Dtor

        /// <summary>
        /// Initializes a new instance of the AppGNSSEngineBase class.
        /// </summary>
        /// <param name="gnssEngine">The GNSS Engine to use as the underlying implementation of this implementation. The value cannot be <c>null</c>.</param>
        /// <exception cref="System.ArgumentNullException">The gnssEngine is <c>null</c>.</exception>
        public AppGNSSEngineBase(IGNSSEngine gnssEngine)
        {
            // A null engine is rejected before anything is wired. Event handlers are attached
            // before the timer exists. A position that arrives that early only skips the timer
            // restart, because StartPositionTimer checks for null.
            if(gnssEngine == null)
            {
                throw new ArgumentNullException("GNSSEngine is null.");
            }

            // subscribe to events
            SubscribeToEvents(gnssEngine);

            // set the GNSS Engine
            GNSSEngine = gnssEngine;

            // create the position timer
            CreatePositionTimer();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Connect to the receiver specified by the URL.
        /// </summary>
        /// <param name="connectionDetails">The URL connection details.</param>
        /// <remarks>The URL takes the form of [ConnectionType://[ConnectionDetails].])</remarks>
        ///<example>
        /// Connection type: <example>local:com.brimeto.geo7xserialport</example>
        /// Connection type: <example>bt:00:07:80:89:BC:1B</example>
        /// Connection type: <example>http://127.0.0.1:51277</example>
        /// Connection type: <example>none</example>
        ///</example>
        public virtual void Connect(Uri connectionDetails)
        {
            // clear the RTX cache as we are about to connect to new Receiver
            if (RTXSubscriptionCache != null)
            {
                // The cache is cleared rather than replaced, so entries from the previous receiver
                // disappear while the same instance is kept. The cache is created lazily, so it is
                // still null if no RTX status has ever arrived.
                RTXSubscriptionCache.Clear();
            }
            // save the URI used to connect
            this.ConnectionUri = connectionDetails;
            // use underlying engine
            GNSSEngine.Connect(connectionDetails);
        }

        /// <summary>
        /// Closes the connection to the current receiver.
        /// </summary>
        public void Disconnect()
        {
            GNSSEngine.Disconnect();
        }

        /// <summary>
        /// Resets the receiver; this performs a cold start.
        /// </summary>
        public void Reset()
        {
            GNSSEngine.Reset();
        }

        /// <summary>
        /// Shuts down the receiver; this instance will be disconnected after this call.
        /// </summary>
        public void PowerDown()
        {
            GNSSEngine.PowerDown();
        }

        /// <summary>
        /// Installs the option on the receiver using the specified optionKey.
        /// </summary>
        /// <param name="optionKey">The option key.</param>
        public void InstallOption(string optionKey)
        {
            // save request state
            this.LastOptionKeyRequest = new OptionKeyState(optionKey, OptionKeyState.State.Requested);

            // use underlying engine
            GNSSEngine.InstallOption(optionKey);
        }

        #endregion

        #region IDisposable implementation

        public void Dispose()
        {
            Dispose(true);

            // The base class shown here declares no finalizer. This call follows the standard
            // dispose pattern for derived classes that might add one.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The same steps run whatever the value of disposing. A second call is harmless: the timer
        /// field is already null, and the placeholder's event accessors ignore unsubscription.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // destroy the position timer
            DestroyPositionTimer();

            // take our reference to the gnss engine and dispose other reference
            var gnssEngine = this.GNSSEngine;
            // Before unsubscribing, the placeholder engine is swapped in, so the forwarding
            // properties keep working after Dispose. IsConnected returns false, the status
            // properties return null, and setting Configuration does nothing. The GNSSEngine
            // getter therefore never throws after disposal, but every command (Connect,
            // Disconnect, Reset, PowerDown, InstallOption) throws NotImplementedException from the
            // placeholder.
            this.GNSSEngine = new DummyGNSSEngine();

            // unsubscribe from events
            UnsubscribeFromEvents(gnssEngine);
            gnssEngine = null;
        }

        #endregion

        #region Event callback helper methods

        /// <summary>
        /// Helper to call when a ServiceError may have occurred on a non-GUI thread (if required).
        /// </summary>
        /// <param name="error">The ServiceError, if any.</param>
        protected void OnServiceErrorOccurred(ServiceError error)
        {
            // use existing handler
            if(this.ServiceErrorOccurred != null)
            {
                this.ServiceErrorOccurred(error);
            }
        }

        /// <summary>
        /// Helper to call when a Receiver instance is added and supports GNSS Direct Service on a non-GUI thread (if required).
        /// </summary>
        /// <param name="details">The receiver details.</param>
        protected void OnConnected(ReceiverDetails details)
        {
            // Location Services is identified by its fixed serial ID.
            Guid endumoSerial = Guid.Parse("06CFC35B-FAB0-47D7-9266-BC340629A99C");
            Guid serial;
            // TryParse is used so that a serial that is not a GUID gives false instead of
            // throwing. Comparing Guid values ignores letter case and format differences in
            // SerialID. details.Info must not be null.
            if (Guid.TryParse(details.Info.SerialID, out serial))
            {
                this.IsLocationServices = (serial == endumoSerial);
            }
            else
            {
                this.IsLocationServices = false;
            }

            // use existing handler
            if(this.Connected != null)
            {
                // IsLocationServices is set before Connected is raised, so handlers read the value
                // for the receiver that just connected.
                this.Connected(details);
            }
        }

        /// <summary>
        /// Helper to call when a Receiver instance is removed on a non-GUI thread (if required).
        /// </summary>
        /// <param name="disconnect">The disconnect details.</param>
        protected void OnDisconnected(ReceiverDisconnect disconnect)
        {
            // ConnectionUri is cleared before handlers run, so they see null. Connect sets it for
            // any URI scheme, not only Bluetooth.
            this.ConnectionUri = null;

            // use existing handler
            if(this.Disconnected != null)
            {
                this.Disconnected(disconnect);
            }
        }

        /// <summary>
        /// Helper to call when a Receiver instance could not be establish on a non-GUI thread (if required).
        /// </summary>
        /// <param name="failed">The failed connection.</param>
        protected void OnConnectFailed(ReceiverConnectFailed failed)
        {
            // As with a disconnect, ConnectionUri is cleared before ConnectFailed handlers are
            // notified.
            this.ConnectionUri = null;
            // use existing handler
            if(this.ConnectFailed != null)
            {
                this.ConnectFailed(failed);
            }
        }

        /// <summary>
        /// Helper to call when a new piece of Hardware Status is ready on a non-GUI thread (if required).
        /// </summary>
        /// <param name="status">The new Hardware Status.</param>
        protected void OnHardwareStatusReceived(HardwareStatus status)
        {
            // use existing handler
            if(this.HardwareStatusReceived != null)
            {
                this.HardwareStatusReceived(status);
            }
        }

        /// <summary>
        /// Helper to call when new Week/Time information is ready on a non-GUI thread (if required).
        /// </summary>
        /// <param name="weekTime">The new Week/Time information.</param>
        protected void OnWeekTimeReceived(WeekTime weekTime)
        {
            // use existing handler
            if(this.WeekTimeReceived != null)
            {
                this.WeekTimeReceived(weekTime);
            }
        }

        /// <summary>
        /// Helper to call when a new Tracking Status is ready on a non-GUI thread (if required).
        /// </summary>
        /// <param name="trackingState">The new Tracking Status.</param>
        protected void OnTrackingStateReceived(TrackingState trackingState)
        {
            // use existing handler
            if(this.TrackingStateReceived != null)
            {
                this.TrackingStateReceived(trackingState);
            }
        }

        /// <summary>
        /// Helper to call when a new Position Solution is ready on a non-GUI thread (if required).
        /// </summary>
        /// <param name="positionSolution">The new Position Solution.</param>
        protected void OnPositionSolutionReceived(PositionSolution positionSolution)
        {
            // The flag is cleared and the countdown restarted before any handler runs. A
            // PositionSolutionReceived handler therefore sees PositionHasExpired as false, and the
            // timeout is measured from this position.
            this.PositionHasExpired = false;

            // restart the expiry timer
            StartPositionTimer();

            // use existing handler
            if(this.PositionSolutionReceived != null)
            {
                this.PositionSolutionReceived(positionSolution);
            }
        }

        /// <summary>
        /// Helper to call when a new Real-Time Corrections/Communications Interface status is ready on a non-GUI thread (if required).
        /// </summary>
        /// <param name="status">The new Real-Time Corrections/Communications Interface status.</param>
        protected void OnRTCStatusReceived(RTCStatus status)
        {
            // use existing handler
            if(this.RTCStatusReceived != null)
            {
                this.RTCStatusReceived(status);
            }
        }

        /// <summary>
        /// Helper to call when a new Brimeto VRS Now status is ready on a non-GUI thread (if required).
        /// </summary>
        /// <param name="status">The new Brimeto VRS Now status.</param>
        protected void OnInternetStatusReceived(RTCStatusInternet status)
        {
            // use existing handler
            if(this.InternetStatusReceived != null)
            {
                this.InternetStatusReceived(status);
            }
        }

        /// <summary>
        /// Helper to call when a new OmniSTAR status is ready on a non-GUI thread (if required).
        /// </summary>
        /// <param name="status">The new OmniSTAR status.</param>
        protected void OnOmniSTARStatusReceived(RTCStatusOmniSTAR status)
        {
            // use existing handler
            if(this.OmniSTARStatusReceived != null)
            {
                this.OmniSTARStatusReceived(status);
            }
        }

        /// <summary>
        /// Helper to call when a new SBAS status is ready on a non-GUI thread (if required).
        /// </summary>
        /// <param name="status">The new SBAS status.</param>
        protected void OnSBASStatusReceived(RTCStatusSBAS status)
        {
            // use existing handler
            if (this.SBASStatusReceived != null)
            {
                this.SBASStatusReceived(status);
            }
        }

        /// <summary>
        /// Helper to call when a new ITRF Epoch status is ready on a non-GUI thread (if required).
        /// </summary>
        /// <param name="status">The new ITRF Epoch status.</param>
        protected void OnITRFEpochStatusReceived(RTCStatusITRFEpoch status)
        {
            // use existing handler
            if (this.ITRFEpochStatusReceived != null)
            {
                this.ITRFEpochStatusReceived(status);
            }
        }

        /// <summary>
        /// Helper to call when a new RTX subscription status is ready on a non-GUI thread (if required).
        /// </summary>
        /// <param name="status">The new RTX subscription status.</param>
        protected void OnRTXSubscriptionStatusReceived(RTXSubscriptionStatus status)
        {
            // update cache
            if (RTXSubscriptionCache == null)
            {
                RTXSubscriptionCache = new System.Collections.Generic.Dictionary<RTXSubscriptionType, RTCStatusRTXSubscription>();
            }
            foreach (var subscription in status.Subscriptions)
            {
                // Entries are merged by subscription type, and types missing from this status keep
                // their earlier entry. For example, a cache {A: old} updated with [A: new, B]
                // becomes {A: new, B}. If two entries share a type, the later one wins. The status
                // and its Subscriptions must not be null, because the foreach throws on either.
                RTXSubscriptionCache[subscription.Type] = subscription;
            }

            // use existing handler
            if (this.RTXSubscriptionStatusReceived != null)
            {
                this.RTXSubscriptionStatusReceived(status);
            }
            // use existing cache event handler
            if (this.RTXSubscriptionCacheUpdated != null)
            {
                // Handlers get the live cache dictionary, not a copy. Later updates, and the Clear
                // in Connect, change what a handler may have kept.
                this.RTXSubscriptionCacheUpdated(RTXSubscriptionCache);
            }
        }

        /// <summary>
        /// Helper to call when a configuration is about to change on a non-GUI thread (if required).
        /// </summary>
        /// <param name="configurationChanging">The configuration that is changing.</param>
        protected void OnConfigurationChanging(ReceiverConfigurationChanging configurationChanging)
        {
            // use existing handler
            if(this.ConfigurationChanging != null)
            {
                this.ConfigurationChanging(configurationChanging);
            }
        }

        /// <summary>
        /// Helper to call when a configuration change has been denied on a non-GUI thread (if required).
        /// </summary>
        /// <param name="changeDenied">The configuration change that was denied.</param>
        protected void OnConfigurationChangeDenied(ReceiverConfigurationDenied changeDenied)
        {
            // use existing handler
            if(this.ConfigurationChangeDenied != null)
            {
                this.ConfigurationChangeDenied(changeDenied);
            }
        }

        /// <summary>
        /// Helper to call when a configuration has been changed on a non-GUI thread (if required).
        /// </summary>
        /// <param name="configurationChanged">The new configuration.</param>
        protected void OnConfigurationChanged(ReceiverConfigurationChanged configurationChanged)
        {
            // use existing handler
            if(this.ConfigurationChanged != null)
            {
                this.ConfigurationChanged(configurationChanged);
            }
        }

        /// <summary>
        /// Helper to call when an operation is about to occur on a the receiver on a non-GUI thread (if required).
        /// </summary>
        /// <param name="operationOccurring">The operation that is occurring.</param>
        protected void OnOperationOccurring(ReceiverOperationOccurring operationOccurring)
        {
            // Only operations this engine started move the option key state forward. The OptionKey
            // is carried over from the last InstallOption call, and each step creates a new
            // OptionKeyState instead of changing the old one.
            if(operationOccurring.IsOriginator)
            {
                // process known operations
                switch(operationOccurring.Operation.Type)
                {
                    case ReceiverOperationType.InstallOption:
                        this.LastOptionKeyRequest = new OptionKeyState(this.LastOptionKeyRequest.OptionKey, OptionKeyState.State.Installing);
                        break;
                    default:
                        break;
                }
            }

            // use existing handler
            if(this.OperationOccurring != null)
            {
                this.OperationOccurring(operationOccurring);
            }
        }

        /// <summary>
        /// Helper to call when an operation has occurred on a the receiver on a non-GUI thread (if required).
        /// </summary>
        /// <param name="operationOccurred">The operation that was performed.</param>
        protected void OnOperationOccurred(ReceiverOperationOccurred operationOccurred)
        {
            if(operationOccurred.IsOriginator)
            {
                // process known operations
                switch(operationOccurred.Operation.Type)
                {
                    case ReceiverOperationType.InstallOption:
                        this.LastOptionKeyRequest = new OptionKeyState(this.LastOptionKeyRequest.OptionKey, OptionKeyState.State.Installed);
                        break;
                    default:
                        break;
                }
            }

            // use existing handler
            if(this.OperationOccurred != null)
            {
                this.OperationOccurred(operationOccurred);
            }
        }

        /// <summary>
        /// Helper to call when an operation request has been denied on a non-GUI thread (if required).
        /// </summary>
        /// <param name="operationDenied">The operation that was denied.</param>
        protected void OnOperationRequestDenied(ReceiverOperationDenied operationDenied)
        {
            // set the last request state to denied if currently requested
            if(this.LastOptionKeyRequest != null &&
                this.LastOptionKeyRequest.Status == OptionKeyState.State.Requested)
            {
                // Any denied operation marks a pending request as Denied, not only a denied option
                // install. Only the Requested state changes here. A request that is already
                // Installing or Installed keeps its state.
                this.LastOptionKeyRequest = new OptionKeyState(this.LastOptionKeyRequest.OptionKey, OptionKeyState.State.Denied);
            }

            // use existing handler
            if(this.OperationRequestDenied != null)
            {
                this.OperationRequestDenied(operationDenied);
            }
        }

        #endregion

        #region Event subscription and management

        // Helper method for standardising GNSS Engine subscription.
        protected void SubscribeToEvents(IGNSSEngine gnssEngine)
        {
            // A null engine is ignored silently. The constructor has already rejected null, so
            // this only matters for derived classes.
            if(gnssEngine == null)
            {
                return;
            }

            // Each engine event maps to one On... helper. The helper updates local state
            // (connection URI, RTX cache, option key state, position expiry) before raising the
            // matching event of this class.
            gnssEngine.ServiceErrorOccurred += OnServiceErrorOccurred;
            gnssEngine.Connected += OnConnected;
            gnssEngine.Disconnected += OnDisconnected;
            gnssEngine.ConnectFailed += OnConnectFailed;
            gnssEngine.HardwareStatusReceived += OnHardwareStatusReceived;
            gnssEngine.WeekTimeReceived += OnWeekTimeReceived;
            gnssEngine.TrackingStateReceived += OnTrackingStateReceived;
            gnssEngine.PositionSolutionReceived += OnPositionSolutionReceived;
            gnssEngine.RTCStatusReceived += OnRTCStatusReceived;
            gnssEngine.InternetStatusReceived += OnInternetStatusReceived;
            gnssEngine.OmniSTARStatusReceived += OnOmniSTARStatusReceived;
            gnssEngine.SBASStatusReceived += OnSBASStatusReceived;
            gnssEngine.ITRFEpochStatusReceived += OnITRFEpochStatusReceived;
            gnssEngine.RTXSubscriptionStatusReceived += OnRTXSubscriptionStatusReceived;
            gnssEngine.ConfigurationChanging += OnConfigurationChanging;
            gnssEngine.ConfigurationChangeDenied += OnConfigurationChangeDenied;
            gnssEngine.ConfigurationChanged += OnConfigurationChanged;
            gnssEngine.OperationOccurring += OnOperationOccurring;
            gnssEngine.OperationOccurred += OnOperationOccurred;
            gnssEngine.OperationRequestDenied += OnOperationRequestDenied;

        }

        // Helper method for standardising GNSS Engine unsubscription.
        protected void UnsubscribeFromEvents(IGNSSEngine gnssEngine)
        {
            if (gnssEngine == null)
            {
                return;
            }

            // This mirrors SubscribeToEvents in reverse. Every handler added there must be removed
            // here, otherwise the engine keeps this instance reachable and keeps calling into it.
            gnssEngine.OperationRequestDenied -= OnOperationRequestDenied;
            gnssEngine.OperationOccurred -= OnOperationOccurred;
            gnssEngine.OperationOccurring -= OnOperationOccurring;
            gnssEngine.ConfigurationChanged -= OnConfigurationChanged;
            gnssEngine.ConfigurationChangeDenied -= OnConfigurationChangeDenied;
            gnssEngine.ConfigurationChanging -= OnConfigurationChanging;
            gnssEngine.RTXSubscriptionStatusReceived -= OnRTXSubscriptionStatusReceived;
            gnssEngine.ITRFEpochStatusReceived -= OnITRFEpochStatusReceived;
            gnssEngine.SBASStatusReceived -= OnSBASStatusReceived;
            gnssEngine.OmniSTARStatusReceived -= OnOmniSTARStatusReceived;
            gnssEngine.InternetStatusReceived -= OnInternetStatusReceived;
            gnssEngine.RTCStatusReceived -= OnRTCStatusReceived;
            gnssEngine.PositionSolutionReceived -= OnPositionSolutionReceived;
            gnssEngine.TrackingStateReceived -= OnTrackingStateReceived;
            gnssEngine.WeekTimeReceived -= OnWeekTimeReceived;
            gnssEngine.HardwareStatusReceived -= OnHardwareStatusReceived;
            gnssEngine.ConnectFailed -= OnConnectFailed;
            gnssEngine.Disconnected -= OnDisconnected;
            gnssEngine.Connected -= OnConnected;
            gnssEngine.ServiceErrorOccurred -= OnServiceErrorOccurred;
        }

        #endregion

        #region Position timer management

        private void CreatePositionTimer()
        {
            // This guard makes a second call a no-op, so only one timer ever exists per instance.
            if(_positionTimer != null)
            {
                return;
            }

            // Both times are set to Infinite, so the timer stays dormant until the first position
            // solution. PositionExpired is never raised before a position has been received.
            _positionTimer = new Timer(new TimerCallback(OnPositionExpired), null, Timeout.Infinite, Timeout.Infinite);
        }

        private void StartPositionTimer()
        {
            // The field is read once so that the null check and the Change call use the same
            // instance.
            var timer = _positionTimer;
            if(timer != null)
            {
                // The due time and the period are both the timeout, so expiry keeps firing until
                // the next position arrives. With the default of 10000, a position at 0 s raises
                // PositionExpired at 10 s, 20 s, 30 s and so on, and the next position restarts
                // the count from that moment.
                timer.Change(_positionTimeout, _positionTimeout);
            }
        }

        private void StopAndDestroyPositionTimer()
        {
            var timer = _positionTimer;
            if(timer != null)
            {
                timer.Change(Timeout.Infinite, Timeout.Infinite);
            }
        }

        private void DestroyPositionTimer()
        {
            var timer = _positionTimer;
            // The field is cleared before the timer is stopped. A callback that was already queued
            // on the thread pool then finds a null field in OnPositionExpired and returns without
            // raising PositionExpired.
            _positionTimer = null;
            if(timer != null)
            {
                // The timer is stopped before it is disposed. A callback that was already queued
                // can still run, which is why OnPositionExpired checks the field.
                timer.Change(Timeout.Infinite, Timeout.Infinite);
                timer.Dispose();
                timer = null;
            }
        }

        private void OnPositionExpired(object state)
        {
            // The field is read once into a local. A null value means DestroyPositionTimer has
            // run, and the callback may still be running on a thread-pool thread after that.
            var expiry = _positionTimer;
            if(expiry == null)
            {
                // destroyed
                return;
            }

            // The flag is set before the event is raised, so PositionExpired handlers read true.
            // The callback runs on a thread-pool thread, so handlers run off the GUI thread.
            this.PositionHasExpired = true;
            if(this.PositionExpired != null)
            {
                this.PositionExpired();
            }
        }

        #endregion

        #region Embedded DummyGNSSEngine class

        // An empty implementation used to reflect the disconnected state.
        private class DummyGNSSEngine : IGNSSEngine
        {
            #region IGNSSEngine implementation

            /// <summary>
            /// NOT IMPLEMENTED - Indicates when an exception occurs while accessing the GNSS Direct Service.
            /// </summary>
            public event Action<ServiceError> ServiceErrorOccurred
            {
                // These accessors store nothing, so handlers attached to the placeholder are never
                // held or called. Unsubscribing from it in Dispose does nothing.
                add{}
                remove{}
            }
            /// <summary>
            /// NOT IMPLEMENTED - Indicates when the Receiver is connected.
            /// </summary>
            public event Action<ReceiverDetails> Connected
            {
                add{}
                remove{}
            }
            /// <summary>
            /// NOT IMPLEMENTED - Indicates when the Receiver disconnected.
            /// </summary>
            public event Action<ReceiverDisconnect> Disconnected
            {
                add{}
                remove{}
            }
            /// <summary>
            /// NOT IMPLEMENTED - Indicates when a Receiver failed to connect.
            /// </summary>
            public event Action<ReceiverConnectFailed> ConnectFailed
            {
                add{}
                remove{}
            }
            /// <summary>
            /// NOT IMPLEMENTED - Indicates when the Receiver has changed hardware status.
            /// </summary>
            public event Action<HardwareStatus> HardwareStatusReceived
            {
                add{}
                remove{}
            }
            /// <summary>
            /// NOT IMPLEMENTED - Indicates when the Receiver has changed week and time.
            /// </summary>
            public event Action<WeekTime> WeekTimeReceived
            {
                add{}
                remove{}
            }
            /// <summary>
            /// NOT IMPLEMENTED - Indicates when the Receiver has changed tracking state.
            /// </summary>
            public event Action<TrackingState> TrackingStateReceived
            {
                add{}
                remove{}
            }
            /// <summary>
            /// NOT IMPLEMENTED - Indicates when the Receiver has changed position solution.
            /// </summary>
            public event Action<PositionSolution> PositionSolutionReceived
            {
                add{}
                remove{}
            }
            /// <summary>
            /// NOT IMPLEMENTED - Indicates when the Receiver has changed RTC status.
            /// </summary>
            public event Action<RTCStatus> RTCStatusReceived
            {
                add{}
                remove{}
            }
            /// <summary>
            /// NOT IMPLEMENTED - Indicates when the Receiver has changed Brimeto VRS Now.
            /// </summary>
            public event Action<RTCStatusInternet> InternetStatusReceived
            {
                add{}
                remove{}
            }
            /// <summary>
            /// NOT IMPLEMENTED - Indicates when the Receiver has changed OmniSTAR.
            /// </summary>
            public event Action<RTCStatusOmniSTAR> OmniSTARStatusReceived
            {
                add{}
                remove{}
            }
            /// <summary>
            /// NOT IMPLEMENTED - Indicates when the Receiver has changed SBAS.
            /// </summary>
            public event Action<RTCStatusSBAS> SBASStatusReceived
            {
                add{}
                remove{}
            }
            /// <summary>
            /// NOT IMPLEMENTED - Indicates when the Receiver has changed ITRF Epoch.
            /// </summary>
            public event Action<RTCStatusITRFEpoch> ITRFEpochStatusReceived
            {
                add{}
                remove{}
            }
            /// <summary>
            /// NOT IMPLEMENTED - Indicates when the Receiver has changed RTX Subscription.
            /// </summary>
            public event Action<RTXSubscriptionStatus> RTXSubscriptionStatusReceived
            {
                add{}
                remove{}
            }
            /// <summary>
            /// NOT IMPLEMENTED - Indicates when the Receiver is about to change configuration.
            /// </summary>
            public event Action<ReceiverConfigurationChanging> ConfigurationChanging
            {
                add{}
                remove{}
            }
            /// <summary>
            /// NOT IMPLEMENTED - Indicates when the Receiver changed configuration.
            /// </summary>
            public event Action<ReceiverConfigurationChanged> ConfigurationChanged
            {
                add{}
                remove{}
            }
            /// <summary>
            /// NOT IMPLEMENTED - Indicates when configuration change was denied by the Receiver.
            /// </summary>
            public event Action<ReceiverConfigurationDenied> ConfigurationChangeDenied
            {
                add{}
                remove{}
            }
            /// <summary>
            /// NOT IMPLEMENTED - Indicates when the Receiver is about to perform an operation.
            /// </summary>
            public event Action<ReceiverOperationOccurring> OperationOccurring
            {
                add{}
                remove{}
            }
            /// <summary>
            /// NOT IMPLEMENTED - Indicates when the Receiver has performed an operation.
            /// </summary>
            public event Action<ReceiverOperationOccurred> OperationOccurred
            {
                add{}
                remove{}
            }
            /// <summary>
            /// NOT IMPLEMENTED - Indicates when an operation request was denied by the Receiver.
            /// </summary>
            public event Action<ReceiverOperationDenied> OperationRequestDenied
            {
                add{}
                remove{}
            }
            /// <summary>
            /// Gets a value indicating whether this instance is connected to a receiver.
            /// </summary>
            /// <value>
            ///   <c>true</c> if this instance is connected; otherwise, <c>false</c>.
            /// </value>
            public bool IsConnected { get { return false; } }
            /// <summary>
            /// Gets the details of the receiver to which this instance is connected to.
            /// </summary>
            /// <value>
            /// The details of the receiver if the instance is connected. The value will be <c>null</c>
            /// if the service is closed or disconnected.
            /// </value>
            public ReceiverDetails Details { get { return null; } }
            /// <summary>
            /// Gets the hardware status.
            /// </summary>
            /// <value>
            /// The hardware status value or <c>null</c>.
            /// </value>
            public HardwareStatus HardwareStatus { get { return null; } }
            /// <summary>
            /// Gets the week and time.
            /// </summary>
            /// <value>
            /// The week and time value or <c>null</c>.
            /// </value>
            public WeekTime WeekTime { get { return null; } }
            /// <summary>
            /// Gets the tracking state.
            /// </summary>
            /// <value>
            /// The tracking state value or <c>null</c>.
            /// </value>
            public TrackingState TrackingState { get { return null; } }
            /// <summary>
            /// Gets the position solution.
            /// </summary>
            /// <value>
            /// The position solution value or <c>null</c>.
            /// </value>
            public PositionSolution PositionSolution { get { return null; } }
            /// <summary>
            /// Gets the RTC status.
            /// </summary>
            /// <value>
            /// The RTC status value or <c>null</c>.
            /// </value>
            public RTCStatus RTCStatus { get { return null; } }
            /// <summary>
            /// Gets the Brimeto VRS Now status.
            /// </summary>
            /// <value>
            /// The Brimeto VRS Now status or <c>null</c>.
            /// </value>
            public RTCStatusInternet InternetStatus { get { return null; } }
            /// <summary>
            /// Gets the OmniSTAR status.
            /// </summary>
            /// <value>
            /// The OmniSTAR status or <c>null</c>.
            /// </value>
            public RTCStatusOmniSTAR OmniSTARStatus { get { return null; } }
            /// <summary>
            /// Gets the SBAS status.
            /// </summary>
            /// <value>
            /// The SBAS status or <c>null</c>.
            /// </value>
            public RTCStatusSBAS SBASStatus { get { return null; } }
            /// <summary>
            /// Gets the ITRF epoch status.
            /// </summary>
            /// <value>
            /// The ITRF epoch status or <c>null</c>.
            /// </value>
            public RTCStatusITRFEpoch ITRFEpochStatus { get { return null; } }
            /// <summary>
            /// Gets the RTX subscription status.
            /// </summary>
            /// <value>
            /// The RTX subscription status or <c>null</c>.
            /// </value>
            public RTXSubscriptionStatus RTXSubscriptionStatus { get { return null; } }
            /// <summary>
            /// Get/set the current receiver configuration.
            /// </summary>
            /// <value>
            /// The receiver configuration or <c>null</c>.
            /// </value>
            public ReceiverConfiguration Configuration { get { return null; } set { } }

            /// <summary>
            /// NOT IMPLEMENTED - Sets all ports and services to the output mode in the NMEAOutputSettings object.
            /// </summary>
            /// <param name="nmeaOutputSettings">An NMEAOuptutSettings object whose properties are the list of NMEA messages with output intervals."</param>
            public void ApplyNMEAOutputSettings(NMEAOutputSettings nmeaOutputSettings)
            {
                throw new NotImplementedException();
            }
            /// <summary>
            /// NOT IMPLEMENTED - Connect to the receiver specified by the URL.
            /// </summary>
            /// <param name="connectionDetails">The URL connection details.</param>
            /// <remarks>The URL takes the form of [ConnectionType://[ConnectionDetails].])</remarks>
            ///<example>
            /// Connection type: <example>local:com.brimeto.geo7xserialport</example>
            /// Connection type: <example>bt:00:07:80:89:BC:1B</example>
            /// Connection type: <example>http://127.0.0.1:51277</example>
            /// Connection type: <example>none</example>
            ///</example>
            public void Connect(Uri connectionDetails)
            {
                // Every command on the placeholder throws. This is what a caller gets after the
                // owning instance has been disposed.
                throw new NotImplementedException();
            }
            /// <summary>
            /// NOT IMPLEMENTED - Closes the connection to the current receiver.
            /// </summary>
            public void Disconnect()
            {
                throw new NotImplementedException();
            }
            /// <summary>
            /// NOT IMPLEMENTED - Installs the option on the receiver using the specified optionKey.
            /// </summary>
            /// <param name="optionKey">The option key.</param>
            public void InstallOption(string optionKey)
            {
                throw new NotImplementedException();
            }
            /// <summary>
            /// NOT IMPLEMENTED - Shuts down the receiver.
            /// </summary>
            public void PowerDown()
            {
                throw new NotImplementedException();
            }
            /// <summary>
            /// NOT IMPLEMENTED - Resets the receiver; this performs a cold start.
            /// </summary>
            public void Reset()
            {
                throw new NotImplementedException();
            }

            #endregion
        }

        #endregion

    }

    /// <summary>
    /// Defines the state of an option key request.
    /// </summary>
    public class OptionKeyState
    {
        /// <summary>
        /// Defines available states.
        /// </summary>
        public enum State
        {
            /// <summary>
            /// AppGNSSEngineBase moves a request from Requested to Installing to Installed, or from
            /// Requested to Denied. Requested is the default value of the enum.
            /// </summary>
            Requested,
            Installing,
            Installed,
            Denied
        }

        /// <summary>
        /// Gets the option key.
        /// </summary>
        public string OptionKey
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the status of the option key request.
        /// </summary>
        public State Status
        {
            get;
            private set;
        }

        /// <summary>
        /// The constructor is internal, so only this assembly creates states. Code elsewhere can
        /// only read the state exposed by LastOptionKeyRequest.
        /// </summary>
        internal OptionKeyState(string key, State status)
        {
            // Both values are fixed after construction. A state change always creates a new
            // instance, so a reader holding an earlier instance sees a consistent key and status.
            this.OptionKey = key;
            this.Status = status;
        }
    }
}
