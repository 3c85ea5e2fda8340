using System;
using Android.Content;
using Brimeto;
using Brimeto.GNSSDirect;
using Brimeto.GNSSDirect.Internal;
using Brimeto.GNSSDirect.Internal.Activation;
using Brimeto.Logging;

namespace Brimeto.GNSSDirect
{
    /// <summary>
    /// Direct interface to the GNSS ROX receivers.
    /// </summary>
    [CLSCompliantEx(true)]
    public sealed class GNSSEngine : IGNSSEngine
    {
        // Data
        private Context _context;

        // GNSS Engines
        private IGNSSEngineInternalBase _gnssEngine;
        /// <summary>
        /// The network engine is built once in the constructor and reused on every non-location
        /// Connect; the location-services engine is created lazily on the first "loc" or "location"
        /// URI and then reused, so at most one of each ever exists.
        /// </summary>
        private IGNSSEngineInternalBase _networkGNSSEngine = null;
        private IGNSSEngineInternalBase _locationServicesGNSSEngine = null;

        // Service Locator
        private IGNSSDirectServiceLocator _serviceLocator;

        /// <summary>
        /// Kept from Connect so that OnServiceLocated can hand the caller's URI to the engine
        /// together with the located service address, since that callback arrives later and carries
        /// only the service location.
        /// </summary>
        private Uri _connectionDetails;

        /// <summary>
        /// Triggered by various causes if the service fails.
        /// </summary>
        public event Action<ServiceError> ServiceErrorOccurred;

        /// <summary>
        /// Triggered when we are connected to the ROX.
        /// </summary>
        public event Action<ReceiverDetails> Connected;

        /// <summary>
        /// Triggered when we get disconnected from the receiver; result of normal activity.
        /// </summary>
        public event Action<ReceiverDisconnect> Disconnected;

        /// <summary>
        /// Triggered when we fail to connect.
        /// </summary>
        public event Action<ReceiverConnectFailed> ConnectFailed;

        /// <summary>
        /// Triggered when we receive updated Hardware Status.
        /// </summary>
        public event Action<HardwareStatus> HardwareStatusReceived;

        /// <summary>
        /// Triggered when we receive updated Week Time.
        /// </summary>
        public event Action<WeekTime> WeekTimeReceived;

        /// <summary>
        /// Triggered when we receive updated Tracking State.
        /// </summary>
        public event Action<TrackingState> TrackingStateReceived;

        /// <summary>
        /// Triggered when we receive updated Position Solution.
        /// </summary>
        public event Action<PositionSolution> PositionSolutionReceived;

        /// <summary>
        /// Triggered when we receive updated RTC Status.
        /// </summary>
        public event Action<RTCStatus> RTCStatusReceived;

        /// <summary>
        /// Triggered when we receive updated RTC Internet Status.
        /// </summary>
        public event Action<RTCStatusInternet> InternetStatusReceived;

        /// <summary>
        /// Triggered when we receive updated RTC OmniSTAR Status.
        /// </summary>
        public event Action<RTCStatusOmniSTAR> OmniSTARStatusReceived;

        /// <summary>
        /// Triggered when we receive updated RTC SBAS Status.
        /// </summary>
        public event Action<RTCStatusSBAS> SBASStatusReceived;

        /// <summary>
        /// Triggered when we receive updated ITRF Epoch update.
        /// </summary>
        public event Action<RTCStatusITRFEpoch> ITRFEpochStatusReceived;

        /// <summary>
        /// Triggered when we receive updated RTX Subscription Status.
        /// </summary>
        public event Action<RTXSubscriptionStatus> RTXSubscriptionStatusReceived;

        /// <summary>
        /// Triggered when we start changing a value in the Configuration.
        /// </summary>
        public event Action<ReceiverConfigurationChanging> ConfigurationChanging;

        /// <summary>
        /// Triggered when we change a value in the Configuration.
        /// </summary>
        public event Action<ReceiverConfigurationChanged> ConfigurationChanged;

        /// <summary>
        /// Triggered when the Configuration changes fail for any reason.
        /// </summary>
        public event Action<ReceiverConfigurationDenied> ConfigurationChangeDenied;

        /// <summary>
        /// Triggered when a ReceiverOperation is initiating.
        /// </summary>
        public event Action<ReceiverOperationOccurring> OperationOccurring;

        /// <summary>
        /// Triggered when a ReceiverOperation complete.
        /// </summary>
        public event Action<ReceiverOperationOccurred> OperationOccurred;

        /// <summary>
        /// Triggered when a Receiver operation is denied.
        /// </summary>
        public event Action<ReceiverOperationDenied> OperationRequestDenied;


        /// <summary>
        /// Is the ROX engine connected
        /// </summary>
        public bool IsConnected
        {
            // _gnssEngine is null only after Dispose, so every getter falls back to false or null
            // rather than throwing once the object has been disposed.
            get { return _gnssEngine == null ? (false) : (_gnssEngine.IsConnected); }
        }

        /// <summary>
        /// The last known Details from the ROX engine connected
        /// </summary>
        public ReceiverDetails Details
        {
            get { return _gnssEngine == null ? (null) : (_gnssEngine.Details); }
        }

        /// <summary>
        /// The last known Hardware Status from the ROX engine connected.
        /// </summary>
        public HardwareStatus HardwareStatus
        {
            get { return _gnssEngine == null ? (null) : (_gnssEngine.HardwareStatus); }
        }

        /// <summary>
        /// The last known Week Time from the ROX engine connected.
        /// </summary>
        public WeekTime WeekTime
        {
            get { return _gnssEngine == null ? (null) : (_gnssEngine.WeekTime); }
        }

        /// <summary>
        /// The last known Tracking State from the ROX engine connected.
        /// </summary>
        public TrackingState TrackingState
        {
            get { return _gnssEngine == null ? (null) : (_gnssEngine.TrackingState); }
        }

        /// <summary>
        /// The last known position solution from the ROX engine connected.
        /// </summary>
        public PositionSolution PositionSolution
        {
            get { return _gnssEngine == null ? (null) : (_gnssEngine.PositionSolution); }
        }

        /// <summary>
        /// The last known RTC Status from the ROX engine connected.
        /// </summary>
        public RTCStatus RTCStatus
        {
            get
            {
                // The location-services engine may implement only the base interface, so RTC,
                // configuration and operation members are reached through an "as" cast and yield
                // null or do nothing when the active engine lacks them.
                var internalEngine = _gnssEngine as IGNSSEngineInternal;
                return (internalEngine == null ? (null) : (internalEngine.RTCStatus));
            }
        }

        /// <summary>
        /// The last known RTC Internet Status from the ROX engine connected.
        /// </summary>
        public RTCStatusInternet InternetStatus
        {
            get
            {
                var internalEngine = _gnssEngine as IGNSSEngineInternal;
                return (internalEngine == null ? (null) : (internalEngine.InternetStatus));
            }
        }

        /// <summary>
        /// The last known RTC OmniSTAR Status from the ROX engine connected.
        /// </summary>
        public RTCStatusOmniSTAR OmniSTARStatus
        {
            get
            {
                var internalEngine = _gnssEngine as IGNSSEngineInternal;
                return (internalEngine == null ? (null) : (internalEngine.OmniSTARStatus));
            }
        }

        /// <summary>
        /// The last known RTC SBAS Status from the ROX engine connected.
        /// </summary>
        public RTCStatusSBAS SBASStatus
        {
            get
            {
                var internalEngine = _gnssEngine as IGNSSEngineInternal;
                return (internalEngine == null ? (null) : (internalEngine.SBASStatus));
            }
        }

        /// <summary>
        /// The last known ITRF Epoch Status from the ROX engine connected.
        /// </summary>
        public RTCStatusITRFEpoch ITRFEpochStatus
        {
            get
            {
                var internalEngine = _gnssEngine as IGNSSEngineInternal;
                return (internalEngine == null ? (null) : (internalEngine.ITRFEpochStatus));
            }
        }

        /// <summary>
        /// The last known RTX Subscription Status from the ROX engine connected.
        /// </summary>
        public RTXSubscriptionStatus RTXSubscriptionStatus
        {
            get
            {
                var internalEngine = _gnssEngine as IGNSSEngineInternal;
                return (internalEngine == null ? (null) : (internalEngine.RTXSubscriptionStatus));
            }
        }

        /// <summary>
        /// Access to read and write the connected receiver's configuration.
        /// </summary>
        /// <remarks>Write should only be called after the ConfigurationChanged event is received</remarks>
        public ReceiverConfiguration Configuration
        {
            get
            {
                var internalEngine = _gnssEngine as IGNSSEngineInternal;
                return (internalEngine == null ? (null) : (internalEngine.Configuration));
            }
            // Writes are silently dropped when the active engine does not expose configuration or
            // the object is disposed; no event is raised in that case.
            set
            {
                var internalEngine = _gnssEngine as IGNSSEngineInternal;
                if (internalEngine == null) return;
                internalEngine.Configuration = value;
            }
        }

        /// <summary>
        /// The constructor
        /// </summary>
        /// <param name="authorizationInfo">all of the information needed to speak with the ROX server</param>
        /// <param name="context">The application Context</param>
        public GNSSEngine(AuthorizationInfo authorizationInfo, Context context)
        {
            if (authorizationInfo == null)
                throw new ArgumentNullException("authorizationInfo");
            // A null AppName is rejected before the empty check, so both null and "" produce
            // ArgumentException here, not ArgumentNullException.
            if (authorizationInfo.AppName == null)
                throw new ArgumentException("authorizationInfo.AppName");
            if (string.IsNullOrEmpty(authorizationInfo.AppName))
                throw new ArgumentException("authorizationInfo.AppName");
            if (context == null)
                throw new ArgumentNullException("context");

            _context = context;

            // The network engine starts as the active one, so the status getters read from it
            // before any Connect call.
            _networkGNSSEngine = new NetworkGNSSEngine(authorizationInfo);
            _gnssEngine = _networkGNSSEngine;
        }

        /// <summary>
        /// Connect to an exisiting GNSS ROX Receiver.
        /// </summary>
        /// <param name="connectionDetails">The ROX receiver's connection URI.</param>
        public void Connect(Uri connectionDetails)
        {
            try
            {
                // A second Connect while connected throws; a caller must Disconnect first. The
                // exception is also logged by the catch below before being rethrown.
                if (IsConnected == true)
                    throw new InvalidOperationException("GNSSEngine is already connected");

                // Save for later when the Service is shutdown
                _connectionDetails = connectionDetails;

                // Cleanup last GNSSEngine
                Unsubscribe(_gnssEngine);

                // Setup new GNSSEngine
                if ((string.Compare(connectionDetails.Scheme, "loc", ignoreCase: true) == 0) || (string.Compare(connectionDetails.Scheme, "location", ignoreCase: true) == 0))
                {
                    // Unsubscribe must run before _gnssEngine is reassigned, otherwise the
                    // previous engine would keep forwarding events and switching back would
                    // double-subscribe handlers.
                    if (_locationServicesGNSSEngine == null)
                        _locationServicesGNSSEngine = new LocationServicesGNSSEngine(new LocationServicesProvider(_context));
                    _gnssEngine = _locationServicesGNSSEngine;
                    Subscribe(_gnssEngine);
                    // For location services the engine connects straight away; no service locator
                    // is involved and _serviceLocator is left as it was.
                    _gnssEngine.Connect(connectionDetails);
                }
                else
                {
                    _gnssEngine = _networkGNSSEngine;
                    Subscribe(_gnssEngine);

                    // Create a Service Locator
                    DestroyServiceLocator();
                    IGNSSDirectServiceLocator serviceLocator = GNSSDirectServiceLocatorFactory.Create(_context);
                    // A locator is created on every network Connect; the one from an earlier call
                    // is released first by DestroyServiceLocator.
                    if (serviceLocator == null)
                        throw new InvalidOperationException("Cannot locate service.");
                    _serviceLocator = serviceLocator;

                    // Subscribe
                    serviceLocator.Located += OnServiceLocated;
                    // Handlers are attached before Locate so a result reported synchronously from
                    // inside Locate is not missed.
                    serviceLocator.NotLocated += OnServiceNotLocated;

                    // Activate the Service Locator
                    serviceLocator.Locate();
                }
            }
            catch (Exception ex)
            {
                // Every failure, including the already-connected check and a null
                // connectionDetails, is logged and then rethrown unchanged to the caller.
                Log.Instance<GNSSEngine>(this).Error(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Disconnect from an existing GNSS ROX Receiver.
        /// </summary>
        public void Disconnect()
        {
            // Copied to a local so a concurrent Dispose clearing the field cannot cause a null
            // dereference between the check and the call.
            IGNSSEngineInternalBase gnssEngine = _gnssEngine;
            if (gnssEngine != null)
                gnssEngine.Disconnect();
        }

        /// <summary>
        /// Reset the Receiver.
        /// </summary>
        public void Reset()
        {
            var internalEngine = _gnssEngine as IGNSSEngineInternal;
            if (internalEngine != null)
                internalEngine.Reset();
        }

        /// <summary>
        /// PowerDown the Receiver.
        /// </summary>
        public void PowerDown()
        {
            var internalEngine = _gnssEngine as IGNSSEngineInternal;
            if (internalEngine != null)
                internalEngine.PowerDown();
        }

        /// <summary>
        /// Activate an (key) option on the Receiver.
        /// </summary>
        public void InstallOption(string optionKey)
        {
            var internalEngine = _gnssEngine as IGNSSEngineInternal;
            if (internalEngine != null)
                internalEngine.InstallOption(optionKey);
        }

        /// <summary>
        /// Sends a request to the Receiver to apply new NMEA Output Settings.
        /// </summary>
        /// <param name="nmeaOutputSettings"></param>
        public void ApplyNMEAOutputSettings(NMEAOutputSettings nmeaOutputSettings)
        {
            var internalEngine = _gnssEngine as IGNSSEngineInternal;
            if (internalEngine != null)
                internalEngine.ApplyNMEAOutputSettings(nmeaOutputSettings);
        }

        /// <summary>
        /// Called to release resources.
        /// </summary>
        public void Dispose()
        {
            try
            {
                // The field is cleared before disposing so getters and commands called during or
                // after disposal see null and become no-ops. Event handlers on the engine are not
                // removed here.
                DestroyServiceLocator();
                IGNSSEngineInternalBase gnssEngine = _gnssEngine;
                _gnssEngine = null;
                if (gnssEngine != null)
                {
                    gnssEngine.Dispose();
                    gnssEngine = null;
                }
            }
            catch (Exception ex)
            {
                Log.Instance<GNSSEngine>(this).Error(ex.Message, ex);
            }
        }


        /// <summary>
        /// Called on disconnect from Receiver Service; but from internal logic.
        /// </summary>
        private void OnDisconnectFromService()
        {
            // Lets the engine react to the service going away, then drops the locator; any
            // exception is logged and swallowed so this internal path never throws.
            try
            {
                var internalEngine = _gnssEngine as IGNSSEngineConnection;
                if (internalEngine != null)
                    internalEngine.OnDisconnectFromService();
                DestroyServiceLocator();
            }
            catch (Exception ex)
            {
                Log.Instance<GNSSEngine>(this).Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Subscription for all basic events.
        /// </summary>
        /// <param name="gnssEngineBase">the engine to subscribe to</param>
        private void Subscribe(IGNSSEngineInternalBase gnssEngineBase)
        {
            // Base events are attached for any engine; the extended set only when the engine also
            // implements IGNSSEngineInternal.
            if (gnssEngineBase != null)
            {
                gnssEngineBase.ServiceErrorOccurred += OnServiceErrorOccurred;
                gnssEngineBase.Connected += OnConnected;
                gnssEngineBase.Disconnected += OnDisconnected;
                gnssEngineBase.HardwareStatusReceived += OnHardwareStatusReceived;
                gnssEngineBase.WeekTimeReceived += OnWeekTimeReceived;
                gnssEngineBase.TrackingStateReceived += OnTrackingStateReceived;
                gnssEngineBase.PositionSolutionReceived += OnPositionSolutionReceived;
            }

            var internalEngine = gnssEngineBase as IGNSSEngineInternal;
            if (internalEngine != null)
            {
                internalEngine.ConnectFailed += OnConnectFailed;
                internalEngine.RTCStatusReceived += OnRTCStatusReceived;
                internalEngine.InternetStatusReceived += OnInternetStatusReceived;
                internalEngine.OmniSTARStatusReceived += OnOmniSTARStatusReceived;
                internalEngine.SBASStatusReceived += OnSBASStatusReceived;
                internalEngine.ITRFEpochStatusReceived += OnITRFEpochStatusReceived;
                internalEngine.RTXSubscriptionStatusReceived += OnRTXSubscriptionStatusReceived;
                internalEngine.ConfigurationChanging += OnConfigurationChanging;
                internalEngine.ConfigurationChanged += OnConfigurationChanged;
                internalEngine.ConfigurationChangeDenied += OnConfigurationChangeDenied;
                internalEngine.OperationOccurring += OnOperationOccurring;
                internalEngine.OperationOccurred += OnOperationOccurred;
                internalEngine.OperationRequestDenied += OnOperationRequestDenied;
            }
        }

        /// <summary>
        /// Unsubscription for all basic events.
        /// </summary>
        /// <param name="gnssEngineBase">the engine to unsubscribe from</param>
        private void Unsubscribe(IGNSSEngineInternalBase gnssEngineBase)
        {
            // Mirrors Subscribe in reverse order; removing a handler that was never added is
            // harmless, so calling this on a freshly constructed engine is allowed.
            var internalEngine = gnssEngineBase as IGNSSEngineInternal;
            if (internalEngine != null)
            {
                internalEngine.OperationRequestDenied -= OnOperationRequestDenied;
                internalEngine.OperationOccurred -= OnOperationOccurred;
                internalEngine.OperationOccurring -= OnOperationOccurring;
                internalEngine.ConfigurationChangeDenied -= OnConfigurationChangeDenied;
                internalEngine.ConfigurationChanged -= OnConfigurationChanged;
                internalEngine.ConfigurationChanging -= OnConfigurationChanging;
                internalEngine.RTXSubscriptionStatusReceived -= OnRTXSubscriptionStatusReceived;
                internalEngine.ITRFEpochStatusReceived -= OnITRFEpochStatusReceived;
                internalEngine.SBASStatusReceived -= OnSBASStatusReceived;
                internalEngine.OmniSTARStatusReceived -= OnOmniSTARStatusReceived;
                internalEngine.InternetStatusReceived -= OnInternetStatusReceived;
                internalEngine.RTCStatusReceived -= OnRTCStatusReceived;
                internalEngine.ConnectFailed -= OnConnectFailed;
            }

            if (gnssEngineBase != null)
            {
                gnssEngineBase.PositionSolutionReceived -= OnPositionSolutionReceived;
                gnssEngineBase.TrackingStateReceived -= OnTrackingStateReceived;
                gnssEngineBase.WeekTimeReceived -= OnWeekTimeReceived;
                gnssEngineBase.HardwareStatusReceived -= OnHardwareStatusReceived;
                gnssEngineBase.Disconnected -= OnDisconnected;
                gnssEngineBase.Connected -= OnConnected;
                gnssEngineBase.ServiceErrorOccurred -= OnServiceErrorOccurred;
            }
        }

        /// <summary>
        /// Communication from GNSSEngine; reformat and inform external owners of event.
        /// </summary>
        private void OnServiceErrorOccurred(ServiceError error)
        {
            // Every forwarding handler swallows and logs exceptions thrown by the application's
            // own handlers, so a faulty subscriber cannot break the engine's event loop.
            try
            {
                if (ServiceErrorOccurred != null)
                {
                    ServiceErrorOccurred(error);
                }
            }
            catch (Exception ex)
            {
                Log.Instance<GNSSEngine>(this).Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Communication from GNSSEngine; reformat and inform external owners of event.
        /// </summary>
        private void OnConnected(ReceiverDetails details)
        {
            try
            {
                if (Connected != null)
                {
                    Connected(details);
                }
            }
            catch (Exception ex)
            {
                Log.Instance<GNSSEngine>(this).Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Communication from GNSSEngine; reformat and inform external owners of event.
        /// </summary>
        private void OnDisconnected(ReceiverDisconnect reason)
        {
            try
            {
                if (Disconnected != null)
                {
                    Disconnected(reason);
                }
            }
            catch (Exception ex)
            {
                Log.Instance<GNSSEngine>(this).Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Communication from GNSSEngine; reformat and inform external owners of event.
        /// </summary>
        private void OnConnectFailed(ReceiverConnectFailed reason)
        {
            try
            {
                if (ConnectFailed != null)
                {
                    ConnectFailed(reason);
                }
            }
            catch (Exception ex)
            {
                Log.Instance<GNSSEngine>(this).Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Communication from GNSSEngine; reformat and inform external owners of event.
        /// </summary>
        private void OnHardwareStatusReceived(HardwareStatus hardwareStatus)
        {
            try
            {
                if (HardwareStatusReceived != null)
                {
                    HardwareStatusReceived(hardwareStatus);
                }
            }
            catch (Exception ex)
            {
                Log.Instance<GNSSEngine>(this).Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Communication from GNSSEngine; reformat and inform external owners of event.
        /// </summary>
        private void OnWeekTimeReceived(WeekTime weekTime)
        {
            try
            {
                if (WeekTimeReceived != null)
                {
                    WeekTimeReceived(weekTime);
                }
            }
            catch (Exception ex)
            {
                Log.Instance<GNSSEngine>(this).Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Communication from GNSSEngine; reformat and inform external owners of event.
        /// </summary>
        private void OnTrackingStateReceived(TrackingState trackingState)
        {
            try
            {
                if (TrackingStateReceived != null)
                {
                    TrackingStateReceived(trackingState);
                }
            }
            catch (Exception ex)
            {
                Log.Instance<GNSSEngine>(this).Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Communication from GNSSEngine; reformat and inform external owners of event.
        /// </summary>
        private void OnPositionSolutionReceived(PositionSolution positionSolution)
        {
            try
            {
                if (PositionSolutionReceived != null)
                {
                    PositionSolutionReceived(positionSolution);
                }
            }
            catch (Exception ex)
            {
                Log.Instance<GNSSEngine>(this).Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Communication from GNSSEngine; reformat and inform external owners of event.
        /// </summary>
        private void OnRTCStatusReceived(RTCStatus rtcStatus)
        {
            try
            {
                if (RTCStatusReceived != null)
                {
                    RTCStatusReceived(rtcStatus);
                }
            }
            catch (Exception ex)
            {
                Log.Instance<GNSSEngine>(this).Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Communication from GNSSEngine; reformat and inform external owners of event.
        /// </summary>
        private void OnInternetStatusReceived(RTCStatusInternet internetStatus)
        {
            try
            {
                if (InternetStatusReceived != null)
                {
                    InternetStatusReceived(internetStatus);
                }
            }
            catch (Exception ex)
            {
                Log.Instance<GNSSEngine>(this).Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Communication from GNSSEngine; reformat and inform external owners of event.
        /// </summary>
        private void OnOmniSTARStatusReceived(RTCStatusOmniSTAR omnistarStatus)
        {
            try
            {
                if (OmniSTARStatusReceived != null)
                {
                    OmniSTARStatusReceived(omnistarStatus);
                }
            }
            catch (Exception ex)
            {
                Log.Instance<GNSSEngine>(this).Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Communication from GNSSEngine; reformat and inform external owners of event.
        /// </summary>
        private void OnSBASStatusReceived(RTCStatusSBAS sbasStatus)
        {
            try
            {
                if (SBASStatusReceived != null)
                {
                    SBASStatusReceived(sbasStatus);
                }
            }
            catch (Exception ex)
            {
                Log.Instance<GNSSEngine>(this).Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Communication from GNSSEngine; reformat and inform external owners of event.
        /// </summary>
        private void OnITRFEpochStatusReceived(RTCStatusITRFEpoch itrfEpochStatus)
        {
            try
            {
                if (ITRFEpochStatusReceived != null)
                {
                    ITRFEpochStatusReceived(itrfEpochStatus);
                }
            }
            catch (Exception ex)
            {
                Log.Instance<GNSSEngine>(this).Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Communication from GNSSEngine; reformat and inform external owners of event.
        /// </summary>
        private void OnRTXSubscriptionStatusReceived(RTXSubscriptionStatus rtxSubscriptionStatus)
        {
            try
            {
                if (RTXSubscriptionStatusReceived != null)
                {
                    RTXSubscriptionStatusReceived(rtxSubscriptionStatus);
                }
            }
            catch (Exception ex)
            {
                Log.Instance<GNSSEngine>(this).Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Communication from GNSSEngine; reformat and inform external owners of event.
        /// </summary>
        private void OnConfigurationChanging(ReceiverConfigurationChanging destination)
        {
            try
            {
                if (ConfigurationChanging != null)
                {
                    ConfigurationChanging(destination);
                }
            }
            catch (Exception ex)
            {
                Log.Instance<GNSSEngine>(this).Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Communication from GNSSEngine; reformat and inform external owners of event.
        /// </summary>
        private void OnConfigurationChanged(ReceiverConfigurationChanged changed)
        {
            try
            {
                if (ConfigurationChanged != null)
                {
                    ConfigurationChanged(changed);
                }
            }
            catch (Exception ex)
            {
                Log.Instance<GNSSEngine>(this).Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Communication from GNSSEngine; reformat and inform external owners of event.
        /// </summary>
        private void OnConfigurationChangeDenied(ReceiverConfigurationDenied denial)
        {
            try
            {
                if (ConfigurationChangeDenied != null)
                {
                    ConfigurationChangeDenied(denial);
                }
            }
            catch (Exception ex)
            {
                Log.Instance<GNSSEngine>(this).Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Communication from GNSSEngine; reformat and inform external owners of event.
        /// </summary>
        private void OnOperationOccurring(ReceiverOperationOccurring occurring)
        {
            try
            {
                if (OperationOccurring != null)
                {
                    OperationOccurring(occurring);
                }
            }
            catch (Exception ex)
            {
                Log.Instance<GNSSEngine>(this).Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Communication from GNSSEngine; reformat and inform external owners of event.
        /// </summary>
        private void OnOperationOccurred(ReceiverOperationOccurred occurred)
        {
            try
            {
                if (OperationOccurred != null)
                {
                    OperationOccurred(occurred);
                }
            }
            catch (Exception ex)
            {
                Log.Instance<GNSSEngine>(this).Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Communication from GNSSEngine; reformat and inform external owners of event.
        /// </summary>
        private void OnOperationRequestDenied(ReceiverOperationDenied denied)
        {
            try
            {
                if (OperationRequestDenied != null)
                {
                    OperationRequestDenied(denied);
                }
            }
            catch (Exception ex)
            {
                Log.Instance<GNSSEngine>(this).Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Service Locator has reported where the ROX should be located.
        /// </summary>
        /// <param name="serviceLocation">The service URI location</param>
        private void OnServiceLocated(Uri serviceLocation)
        {
            // Overall unable to start connection, use this to publish failures
            var publish = _gnssEngine as IGNSSEnginePublish;

            try
            {
                // Is the service location success or fail 
                if ((serviceLocation == null) && (publish != null))
                {
                    // Haven't started our connection yet, just sending the failure event
                    publish.PublishConnectFailed(new ReceiverConnectFailed(ConnectFailedReason.ServiceNotLocated));
                    return;
                }

                // Start connecting 
                // Pass the location service details down to the GNSSEngine
                var internalEngine = _gnssEngine as IGNSSEngineConnection;
                // Passes both the located service address and the URI originally given to Connect;
                // a failure here falls through to the error logic below instead of escaping.
                internalEngine.Connect(serviceLocation, _connectionDetails);
                return;   // we are done.
            }
            catch (Exception ex)
            {
                Log.Instance<GNSSEngine>(this).Error(ex.Message, ex);
            }

            // Error logic
            try
            {
                // Reached only when the connect attempt threw; the failure is reported to
                // subscribers as ServiceNotLocated.
                if (publish != null)
                {
                    publish.PublishConnectFailed(new ReceiverConnectFailed(ConnectFailedReason.ServiceNotLocated));
                }
            }
            catch (Exception ex)
            {
                Log.Instance<GNSSEngine>(this).Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Called when we was unable to locate the ROX.
        /// </summary>
        private void OnServiceNotLocated()
        {
            try
            {
                // Stop in tracks
                var publish = _gnssEngine as IGNSSEnginePublish;
                // With no publishing engine there is no way to report the failure, so it is
                // dropped.
                if (publish == null)
                    return;
                publish.PublishConnectFailed(new ReceiverConnectFailed(ConnectFailedReason.ServiceNotLocated));
            }
            catch (Exception ex)
            {
                Log.Instance<GNSSEngine>(this).Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Clears the field first, then detaches both handlers before Dispose so a late Located or
        /// NotLocated callback cannot reach this object.
        /// </summary>
        private void DestroyServiceLocator()
        {
            try
            {
                // Finish using locator
                IGNSSDirectServiceLocator serviceLocator = _serviceLocator;
                _serviceLocator = null;
                if (serviceLocator != null)
                {
                    // Cleanup
                    serviceLocator.NotLocated -= OnServiceNotLocated;
                    serviceLocator.Located -= OnServiceLocated;
                    serviceLocator.Dispose();
                    serviceLocator = null;
                }
            }
            catch (Exception ex)
            {
                Log.Instance<GNSSEngine>(this).Error(ex.Message, ex);
            }
        }
    }
}
