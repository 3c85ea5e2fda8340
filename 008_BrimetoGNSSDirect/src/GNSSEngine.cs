/*
 * Public facade that routes every property, command and event to one of two inner engines, held in
 * _gnssEngine. The constructor builds the network engine. Connect switches to a location-services
 * engine, created on first use, when the URI scheme is loc or location; otherwise it keeps the
 * network engine and starts a service lookup whose Located callback finishes the connection. On
 * each Connect the old engine's handlers are detached and the new engine's are attached. Each
 * inner event is re-raised from this class through an On* handler that logs subscriber exceptions
 * rather than propagating them. Members that exist only on IGNSSEngineInternal return null or do
 * nothing when the active engine lacks that interface.
 */
using System;

using Brimeto.Logging;
using Brimeto.GNSSDirect.Internal;

namespace Brimeto.GNSSDirect
{
    [CLSCompliantEx(true)]
    public sealed class GNSSEngine
        : IGNSSEngine
    {
        /// <summary>
        /// Active engine: every property and command reads it, Connect reassigns it, and Dispose
        /// sets it to null, after which the getters return null or false.
        /// </summary>
        private IGNSSEngineInternalBase _gnssEngine;
        /// <summary>
        /// Created by the constructor and reused for every Connect whose scheme is not loc or
        /// location.
        /// </summary>
        private IGNSSEngineInternalBase _networkGNSSEngine;
        /// <summary>
        /// Created on the first loc or location Connect and reused by later ones.
        /// </summary>
        private IGNSSEngineInternalBase _locationServicesGNSSEngine;
        /// <summary>
        /// Kept so DestroyServiceLocator can detach its handlers and dispose it; replaced on each
        /// network Connect and cleared by Dispose.
        /// </summary>
        private Brimeto.GNSSDirect.Internal.Activation.IGNSSDirectServiceLocator _serviceLocator;

        /// <summary>
        /// Saved by Connect because OnServiceLocated runs later and must pass the caller's URI to
        /// the inner engine together with the located address.
        /// </summary>
        private Uri _connectionDetails;

        /// <summary>
        /// Callers subscribe here rather than on an inner engine, so their subscriptions survive
        /// Connect switching engines; the On* handlers re-raise inner events into these.
        /// </summary>
        public event Action<ServiceError> ServiceErrorOccurred;

        public event Action<ReceiverDetails> Connected;
        public event Action<ReceiverDisconnect> Disconnected;
        public event Action<ReceiverConnectFailed> ConnectFailed;

        public event Action<HardwareStatus> HardwareStatusReceived;
        public event Action<WeekTime> WeekTimeReceived;
        public event Action<TrackingState> TrackingStateReceived;
        public event Action<PositionSolution> PositionSolutionReceived;
        /// <summary>
        /// From here down, events are forwarded only when the active engine implements
        /// IGNSSEngineInternal, as is ConnectFailed; the events above this one are forwarded for
        /// any engine.
        /// </summary>
        public event Action<RTCStatus> RTCStatusReceived;
        public event Action<RTCStatusInternet> InternetStatusReceived;
        public event Action<RTCStatusOmniSTAR> OmniSTARStatusReceived;
        public event Action<RTCStatusSBAS> SBASStatusReceived;
        public event Action<RTCStatusITRFEpoch> ITRFEpochStatusReceived;
        public event Action<RTXSubscriptionStatus> RTXSubscriptionStatusReceived;

        public event Action<ReceiverConfigurationChanging> ConfigurationChanging;
        public event Action<ReceiverConfigurationChanged> ConfigurationChanged;
        public event Action<ReceiverConfigurationDenied> ConfigurationChangeDenied;
        public event Action<ReceiverOperationOccurring> OperationOccurring;
        public event Action<ReceiverOperationOccurred> OperationOccurred;
        public event Action<ReceiverOperationDenied> OperationRequestDenied;

        public bool IsConnected
        {
            // Before the first Connect this reports the network engine's state; after Dispose it
            // is false.
            get { return _gnssEngine == null ? false : _gnssEngine.IsConnected; }
        }

        public ReceiverDetails Details
        {
            get { return _gnssEngine == null ? null : _gnssEngine.Details; }
        }

        public HardwareStatus HardwareStatus
        {
            get { return _gnssEngine == null ? null : _gnssEngine.HardwareStatus; }
        }

        public WeekTime WeekTime
        {
            get { return _gnssEngine == null ? null : _gnssEngine.WeekTime; }
        }

        public TrackingState TrackingState
        {
            get { return _gnssEngine == null ? null : _gnssEngine.TrackingState; }
        }

        public PositionSolution PositionSolution
        {
            get { return _gnssEngine == null ? null : _gnssEngine.PositionSolution; }
        }

        public RTCStatus RTCStatus
        {
            get
            {
                // The as-cast yields null for an engine without IGNSSEngineInternal, so this
                // getter and the similar ones below return null instead of throwing.
                IGNSSEngineInternal gnssEngine = _gnssEngine as IGNSSEngineInternal;
                return gnssEngine == null ? null : gnssEngine.RTCStatus;
            }
        }

        public RTCStatusInternet InternetStatus
        {
            get
            {
                IGNSSEngineInternal gnssEngine = _gnssEngine as IGNSSEngineInternal;
                return gnssEngine == null ? null : gnssEngine.InternetStatus;
            }
        }

        public RTCStatusOmniSTAR OmniSTARStatus
        {
            get
            {
                IGNSSEngineInternal gnssEngine = _gnssEngine as IGNSSEngineInternal;
                return gnssEngine == null ? null : gnssEngine.OmniSTARStatus;
            }
        }

        public RTCStatusSBAS SBASStatus
        {
            get
            {
                IGNSSEngineInternal gnssEngine = _gnssEngine as IGNSSEngineInternal;
                return gnssEngine == null ? null : gnssEngine.SBASStatus;
            }
        }

        public RTCStatusITRFEpoch ITRFEpochStatus
        {
            get
            {
                IGNSSEngineInternal gnssEngine = _gnssEngine as IGNSSEngineInternal;
                return gnssEngine == null ? null : gnssEngine.ITRFEpochStatus;
            }
        }

        public RTXSubscriptionStatus RTXSubscriptionStatus
        {
            get
            {
                IGNSSEngineInternal gnssEngine = _gnssEngine as IGNSSEngineInternal;
                return gnssEngine == null ? null : gnssEngine.RTXSubscriptionStatus;
            }
        }

        public ReceiverConfiguration Configuration
        {
            get
            {
                IGNSSEngineInternal gnssEngine = _gnssEngine as IGNSSEngineInternal;
                return gnssEngine == null ? null : gnssEngine.Configuration;
            }
            // The assignment is dropped without notice when the active engine lacks
            // IGNSSEngineInternal, or after Dispose.
            set
            {
                IGNSSEngineInternal gnssEngine = _gnssEngine as IGNSSEngineInternal;
                if (gnssEngine != null)
                    gnssEngine.Configuration = value;
            }
        }

        /// <summary>
        /// Starts with the network engine active, so properties and Disconnect have a target before
        /// the first Connect; no handlers are attached until Connect runs.
        /// </summary>
        public GNSSEngine(AuthorizationInfo authorizationInfo)
        {
            if (authorizationInfo == null)
                throw new ArgumentNullException("authorizationInfo");
            if (authorizationInfo.AppName == null)
                throw new ArgumentException("authorizationInfo.AppName");
            if (string.IsNullOrEmpty(authorizationInfo.AppName))
                throw new ArgumentException("authorizationInfo.AppName");

            _networkGNSSEngine = new NetworkGNSSEngine(authorizationInfo);
            _gnssEngine = _networkGNSSEngine;
        }

        public void Connect(Uri connectionDetails)
        {
            try
            {
                // Throws when the active engine reports it is connected; this exception, like
                // every other failure in Connect, is logged and rethrown.
                if (IsConnected)
                    throw new InvalidOperationException("GNSSEngine is already connected");

                _connectionDetails = connectionDetails;

                // Connect attaches handlers on every call, so detaching from the current engine
                // first keeps a repeated Connect from raising each event twice. Dropping the old
                // locator stops an earlier lookup from completing a connection.
                Unsubscribe(_gnssEngine);
                DestroyServiceLocator();

                // The scheme match ignores case, so LOC: or Location: also selects the
                // location-services engine. A null connectionDetails throws here, after the old
                // engine has already been detached, and is logged and rethrown.
                if (string.Compare(connectionDetails.Scheme, "loc", true) == 0 ||
                    string.Compare(connectionDetails.Scheme, "location", true) == 0)
                {
                    if (_locationServicesGNSSEngine == null)
                        _locationServicesGNSSEngine = new LocationServicesGNSSEngine(new LocationServicesProvider());

                    _gnssEngine = _locationServicesGNSSEngine;

                    // Handlers are attached before Connect so that events raised during the
                    // connection reach subscribers.
                    Subscribe(_gnssEngine);
                    _gnssEngine.Connect(connectionDetails);
                }
                else
                {
                    _gnssEngine = _networkGNSSEngine;

                    // Subscribing before the lookup means failures reported through the engine
                    // while the lookup runs reach callers.
                    Subscribe(_gnssEngine);

                    Brimeto.GNSSDirect.Internal.Activation.IGNSSDirectServiceLocator serviceLocator = Brimeto.GNSSDirect.Internal.Activation.GNSSDirectServiceLocatorFactory.Create();
                    if (serviceLocator == null)
                        throw new InvalidOperationException("Cannot locate service.");

                    _serviceLocator = serviceLocator;

                    // Handlers go on before Locate so that a result raised during the Locate call
                    // itself is not missed.
                    serviceLocator.Located += OnServiceLocated;
                    serviceLocator.NotLocated += OnServiceNotLocated;

                    serviceLocator.Locate();
                }
            }
            catch (Exception ex)
            {
                // `throw;` rethrows the original exception with its stack intact, so the caller
                // still sees the failure after it is logged.
                Log.Instance<GNSSEngine>(this).Error(ex.Message, ex);
                throw;
            }
        }

        public void Disconnect()
        {
            // Acts on whichever engine Connect last selected; does nothing after Dispose.
            if (_gnssEngine != null)
                _gnssEngine.Disconnect();
        }

        public void Reset()
        {
            // Reset, PowerDown, InstallOption and ApplyNMEAOutputSettings each do nothing, without
            // reporting it, when the active engine lacks IGNSSEngineInternal.
            IGNSSEngineInternal gnssEngine = _gnssEngine as IGNSSEngineInternal;
            if (gnssEngine != null)
                gnssEngine.Reset();
        }

        public void PowerDown()
        {
            IGNSSEngineInternal gnssEngine = _gnssEngine as IGNSSEngineInternal;
            if (gnssEngine != null)
                gnssEngine.PowerDown();
        }

        public void InstallOption(string optionKey)
        {
            IGNSSEngineInternal gnssEngine = _gnssEngine as IGNSSEngineInternal;
            if (gnssEngine != null)
                gnssEngine.InstallOption(optionKey);
        }

        public void ApplyNMEAOutputSettings(NMEAOutputSettings nmeaOutputSettings)
        {
            IGNSSEngineInternal gnssEngine = _gnssEngine as IGNSSEngineInternal;
            if (gnssEngine != null)
                gnssEngine.ApplyNMEAOutputSettings(nmeaOutputSettings);
        }

        public void Dispose()
        {
            try
            {
                // The locator goes first, so no Located callback can reach an engine that is being
                // disposed.
                DestroyServiceLocator();

                IGNSSEngineInternalBase gnssEngine = _gnssEngine;
                // The field is cleared before Dispose runs, so even if that call throws, later
                // property reads see no engine and return null or false.
                _gnssEngine = null;
                if (gnssEngine != null)
                {
                    gnssEngine.Dispose();
                    gnssEngine = null;
                }
            }
            catch (Exception ex)
            {
                // Failures are logged rather than rethrown to the caller.
                Log.Instance<GNSSEngine>(this).Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Attaches the seven base events for any engine, then the thirteen IGNSSEngineInternal
        /// events when the engine implements that interface; a null engine attaches nothing.
        /// </summary>
        private void Subscribe(IGNSSEngineInternalBase gnssEngineBase)
        {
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

            IGNSSEngineInternal gnssEngine = gnssEngineBase as IGNSSEngineInternal;
            if (gnssEngine != null)
            {
                gnssEngine.ConnectFailed += OnConnectFailed;
                gnssEngine.RTCStatusReceived += OnRTCStatusReceived;
                gnssEngine.InternetStatusReceived += OnInternetStatusReceived;
                gnssEngine.OmniSTARStatusReceived += OnOmniSTARStatusReceived;
                gnssEngine.SBASStatusReceived += OnSBASStatusReceived;
                gnssEngine.ITRFEpochStatusReceived += OnITRFEpochStatusReceived;
                gnssEngine.RTXSubscriptionStatusReceived += OnRTXSubscriptionStatusReceived;
                gnssEngine.ConfigurationChanging += OnConfigurationChanging;
                gnssEngine.ConfigurationChanged += OnConfigurationChanged;
                gnssEngine.ConfigurationChangeDenied += OnConfigurationChangeDenied;
                gnssEngine.OperationOccurring += OnOperationOccurring;
                gnssEngine.OperationOccurred += OnOperationOccurred;
                gnssEngine.OperationRequestDenied += OnOperationRequestDenied;
            }
        }

        /// <summary>
        /// Mirror of Subscribe in reverse order. It must list the same handlers, or any it skips
        /// stay attached and fire twice after the next Connect to the same engine.
        /// </summary>
        private void Unsubscribe(IGNSSEngineInternalBase gnssEngineBase)
        {
            IGNSSEngineInternal gnssEngine = gnssEngineBase as IGNSSEngineInternal;
            if (gnssEngine != null)
            {
                gnssEngine.OperationRequestDenied -= OnOperationRequestDenied;
                gnssEngine.OperationOccurred -= OnOperationOccurred;
                gnssEngine.OperationOccurring -= OnOperationOccurring;
                gnssEngine.ConfigurationChangeDenied -= OnConfigurationChangeDenied;
                gnssEngine.ConfigurationChanged -= OnConfigurationChanged;
                gnssEngine.ConfigurationChanging -= OnConfigurationChanging;
                gnssEngine.RTXSubscriptionStatusReceived -= OnRTXSubscriptionStatusReceived;
                gnssEngine.ITRFEpochStatusReceived -= OnITRFEpochStatusReceived;
                gnssEngine.SBASStatusReceived -= OnSBASStatusReceived;
                gnssEngine.OmniSTARStatusReceived -= OnOmniSTARStatusReceived;
                gnssEngine.InternetStatusReceived -= OnInternetStatusReceived;
                gnssEngine.RTCStatusReceived -= OnRTCStatusReceived;
                gnssEngine.ConnectFailed -= OnConnectFailed;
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
        /// Each On* handler re-raises one inner event on this class's matching event when it has
        /// subscribers. It logs any exception a subscriber throws, so that exception does not
        /// propagate back into the inner engine that raised the event.
        /// </summary>
        private void OnServiceErrorOccurred(ServiceError error)
        {
            try
            {
                if (ServiceErrorOccurred != null)
                    ServiceErrorOccurred(error);
            }
            catch (Exception ex)
            {
                Log.Instance<GNSSEngine>(this).Error(ex.Message, ex);
            }
        }

        private void OnConnected(ReceiverDetails details)
        {
            try
            {
                if (Connected != null)
                    Connected(details);
            }
            catch (Exception ex)
            {
                Log.Instance<GNSSEngine>(this).Error(ex.Message, ex);
            }
        }

        private void OnDisconnected(ReceiverDisconnect reason)
        {
            try
            {
                if (Disconnected != null)
                    Disconnected(reason);
            }
            catch (Exception ex)
            {
                Log.Instance<GNSSEngine>(this).Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Attached only when the active engine implements IGNSSEngineInternal.
        /// </summary>
        private void OnConnectFailed(ReceiverConnectFailed reason)
        {
            try
            {
                if (ConnectFailed != null)
                    ConnectFailed(reason);
            }
            catch (Exception ex)
            {
                Log.Instance<GNSSEngine>(this).Error(ex.Message, ex);
            }
        }

        private void OnHardwareStatusReceived(HardwareStatus hardwareStatus)
        {
            try
            {
                if (HardwareStatusReceived != null)
                    HardwareStatusReceived(hardwareStatus);
            }
            catch (Exception ex)
            {
                Log.Instance<GNSSEngine>(this).Error(ex.Message, ex);
            }
        }

        private void OnWeekTimeReceived(WeekTime weekTime)
        {
            try
            {
                if (WeekTimeReceived != null)
                    WeekTimeReceived(weekTime);
            }
            catch (Exception ex)
            {
                Log.Instance<GNSSEngine>(this).Error(ex.Message, ex);
            }
        }

        private void OnTrackingStateReceived(TrackingState trackingState)
        {
            try
            {
                if (TrackingStateReceived != null)
                    TrackingStateReceived(trackingState);
            }
            catch (Exception ex)
            {
                Log.Instance<GNSSEngine>(this).Error(ex.Message, ex);
            }
        }

        private void OnPositionSolutionReceived(PositionSolution positionSolution)
        {
            try
            {
                if (PositionSolutionReceived != null)
                    PositionSolutionReceived(positionSolution);
            }
            catch (Exception ex)
            {
                Log.Instance<GNSSEngine>(this).Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// This handler and the rest through OnOperationRequestDenied receive events only from
        /// engines that implement IGNSSEngineInternal.
        /// </summary>
        private void OnRTCStatusReceived(RTCStatus rtcStatus)
        {
            try
            {
                if (RTCStatusReceived != null)
                    RTCStatusReceived(rtcStatus);
            }
            catch (Exception ex)
            {
                Log.Instance<GNSSEngine>(this).Error(ex.Message, ex);
            }
        }

        private void OnInternetStatusReceived(RTCStatusInternet internetStatus)
        {
            try
            {
                if (InternetStatusReceived != null)
                    InternetStatusReceived(internetStatus);
            }
            catch (Exception ex)
            {
                Log.Instance<GNSSEngine>(this).Error(ex.Message, ex);
            }
        }

        private void OnOmniSTARStatusReceived(RTCStatusOmniSTAR omnistarStatus)
        {
            try
            {
                if (OmniSTARStatusReceived != null)
                    OmniSTARStatusReceived(omnistarStatus);
            }
            catch (Exception ex)
            {
                Log.Instance<GNSSEngine>(this).Error(ex.Message, ex);
            }
        }

        private void OnSBASStatusReceived(RTCStatusSBAS sbasStatus)
        {
            try
            {
                if (SBASStatusReceived != null)
                    SBASStatusReceived(sbasStatus);
            }
            catch (Exception ex)
            {
                Log.Instance<GNSSEngine>(this).Error(ex.Message, ex);
            }
        }

        private void OnITRFEpochStatusReceived(RTCStatusITRFEpoch itrfEpochStatus)
        {
            try
            {
                if (ITRFEpochStatusReceived != null)
                    ITRFEpochStatusReceived(itrfEpochStatus);
            }
            catch (Exception ex)
            {
                Log.Instance<GNSSEngine>(this).Error(ex.Message, ex);
            }
        }

        private void OnRTXSubscriptionStatusReceived(RTXSubscriptionStatus rtxSubscriptionStatus)
        {
            try
            {
                if (RTXSubscriptionStatusReceived != null)
                    RTXSubscriptionStatusReceived(rtxSubscriptionStatus);
            }
            catch (Exception ex)
            {
                Log.Instance<GNSSEngine>(this).Error(ex.Message, ex);
            }
        }

        private void OnConfigurationChanging(ReceiverConfigurationChanging destination)
        {
            try
            {
                if (ConfigurationChanging != null)
                    ConfigurationChanging(destination);
            }
            catch (Exception ex)
            {
                Log.Instance<GNSSEngine>(this).Error(ex.Message, ex);
            }
        }

        private void OnConfigurationChanged(ReceiverConfigurationChanged changed)
        {
            try
            {
                if (ConfigurationChanged != null)
                    ConfigurationChanged(changed);
            }
            catch (Exception ex)
            {
                Log.Instance<GNSSEngine>(this).Error(ex.Message, ex);
            }
        }

        private void OnConfigurationChangeDenied(ReceiverConfigurationDenied denial)
        {
            try
            {
                if (ConfigurationChangeDenied != null)
                    ConfigurationChangeDenied(denial);
            }
            catch (Exception ex)
            {
                Log.Instance<GNSSEngine>(this).Error(ex.Message, ex);
            }
        }

        private void OnOperationOccurring(ReceiverOperationOccurring occurring)
        {
            try
            {
                if (OperationOccurring != null)
                    OperationOccurring(occurring);
            }
            catch (Exception ex)
            {
                Log.Instance<GNSSEngine>(this).Error(ex.Message, ex);
            }
        }

        private void OnOperationOccurred(ReceiverOperationOccurred occurred)
        {
            try
            {
                if (OperationOccurred != null)
                    OperationOccurred(occurred);
            }
            catch (Exception ex)
            {
                Log.Instance<GNSSEngine>(this).Error(ex.Message, ex);
            }
        }

        private void OnOperationRequestDenied(ReceiverOperationDenied denied)
        {
            try
            {
                if (OperationRequestDenied != null)
                    OperationRequestDenied(denied);
            }
            catch (Exception ex)
            {
                Log.Instance<GNSSEngine>(this).Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Runs when the locator finds the service: it hands the located address and the saved URI
        /// to the active engine's IGNSSEngineConnection.Connect. publish is captured first so the
        /// catch block can report a failure.
        /// </summary>
        private void OnServiceLocated(Uri serviceLocation)
        {
            IGNSSEnginePublish publish = _gnssEngine as IGNSSEnginePublish;

            try
            {
                // A null location is reported as ConnectFailed with ServiceNotLocated, provided
                // the active engine implements IGNSSEnginePublish.
                if (serviceLocation == null)
                {
                    publish = _gnssEngine as IGNSSEnginePublish;
                    if (publish != null)
                        publish.PublishConnectFailed(new ReceiverConnectFailed(ConnectFailedReason.ServiceNotLocated));
                }

                (_gnssEngine as IGNSSEngineConnection).Connect(serviceLocation, _connectionDetails);
            }
            catch (Exception ex)
            {
                // Any failure here is logged and reported as ServiceNotLocated. That includes an
                // active engine without IGNSSEngineConnection, where the as-cast gives null and
                // the call throws NullReferenceException.
                Log.Instance<GNSSEngine>(this).Error(ex.Message, ex);

                // The report has its own try, so an error while publishing is only logged and does
                // not escape into the locator's callback.
                try
                {
                    if (publish != null)
                        publish.PublishConnectFailed(new ReceiverConnectFailed(ConnectFailedReason.ServiceNotLocated));
                }
                catch (Exception ex2)
                {
                    Log.Instance<GNSSEngine>(this).Error(ex2.Message, ex2);
                }
            }
        }

        /// <summary>
        /// Reports ServiceNotLocated through the active engine when it implements
        /// IGNSSEnginePublish; otherwise nothing is reported.
        /// </summary>
        private void OnServiceNotLocated()
        {
            try
            {
                IGNSSEnginePublish publish = _gnssEngine as IGNSSEnginePublish;
                if (publish != null)
                    publish.PublishConnectFailed(new ReceiverConnectFailed(ConnectFailedReason.ServiceNotLocated));
            }
            catch (Exception ex)
            {
                Log.Instance<GNSSEngine>(this).Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Called from Connect and Dispose. It clears the field before touching the old locator, so
        /// a second call finds null and does nothing.
        /// </summary>
        private void DestroyServiceLocator()
        {
            try
            {
                Brimeto.GNSSDirect.Internal.Activation.IGNSSDirectServiceLocator serviceLocator = _serviceLocator;
                _serviceLocator = null;

                if (serviceLocator != null)
                {
                    // Handlers are detached before Dispose, so later callbacks from the old
                    // locator no longer reach OnServiceLocated or OnServiceNotLocated.
                    serviceLocator.NotLocated -= OnServiceNotLocated;
                    serviceLocator.Located -= OnServiceLocated;
                    serviceLocator.Dispose();
                    serviceLocator = null;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged, not rethrown, so Connect and Dispose carry on after a failed
                // cleanup.
                Log.Instance<GNSSEngine>(this).Error(ex.Message, ex);
            }
        }
    }
}
