/*
 * Wraps an IGNSSEngine so the app gets the same events and state with extra bookkeeping layered on
 * top. The constructor subscribes a protected handler to each engine event; each handler updates
 * local state and then re-raises the matching public event. That local state covers the connection
 * URI, a per-type RTX subscription cache, a location-services flag and the progress of the last
 * option-key install. A System.Threading.Timer, armed by each position solution, raises
 * PositionExpired when no new solution arrives within the timeout. Dispose stops the timer,
 * unsubscribes, and swaps in an inert engine so later property reads return null or false instead
 * of throwing.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Brimeto.GNSSDirect;

namespace Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity
{
    /// <summary>
    /// Abstract, so a subclass supplies the concrete engine through the constructor and may
    /// override Connect and Dispose(bool).
    /// </summary>
    public abstract class AppGNSSEngineBase : IDisposable
    {
        #region Fields
        /// <summary>
        /// Stays null until the constructor creates it, and is set back to null by
        /// DisposePositionTimer; the expiry callback treats null as "disposed".
        /// </summary>
        System.Threading.Timer _positionTimer = null;
        /// <summary>
        /// Read through the GNSSEngine property, which throws while this is null; after Dispose it
        /// holds a NullGNSSEngine, never null.
        /// </summary>
        IGNSSEngine _gnssEngine = null;
        /// <summary>
        /// Timer due time and period in milliseconds; the PositionTimeout setter overwrites it, and
        /// the new value takes effect only on the next ResetPositionTimer call.
        /// </summary>
        int _positionTimeoutMs = Flags3.adq(26);

        #endregion Fields

        #region IGNSSEngine Events         
        /// <summary>
        /// Each event starts with an empty delegate, so the handlers below can raise it directly
        /// with no null check even when nobody has subscribed.
        /// </summary>
        public event Action<ServiceError> ServiceErrorOccurred = delegate { };
        public event Action<ReceiverDetails> Connected = delegate { };
        public event Action<ReceiverDisconnect> Disconnected = delegate { };
        public event Action<ReceiverConnectFailed> ConnectFailed = delegate { };
        public event Action<HardwareStatus> HardwareStatusReceived = delegate { };
        public event Action<WeekTime> WeekTimeReceived = delegate { };
        public event Action<TrackingState> TrackingStateReceived = delegate { };
        public event Action<PositionSolution> PositionSolutionReceived = delegate { };
        public event Action<RTCStatus> RTCStatusReceived = delegate { };
        public event Action<RTCStatusInternet> InternetStatusReceived = delegate { };
        public event Action<RTCStatusOmniSTAR> OmniSTARStatusReceived = delegate { };
        public event Action<RTCStatusSBAS> SBASStatusReceived = delegate { };
        public event Action<RTCStatusITRFEpoch> ITRFEpochStatusReceived = delegate { };
        public event Action<RTXSubscriptionStatus> RTXSubscriptionStatusReceived = delegate { };
        public event Action<Dictionary<RTXSubscriptionType, RTCStatusRTXSubscription>> RTXSubscriptionCacheUpdated = delegate { };
        public event Action<ReceiverConfigurationChanging> ConfigurationChanging = delegate { };
        public event Action<ReceiverConfigurationChanged> ConfigurationChanged = delegate { };
        public event Action<ReceiverConfigurationDenied> ConfigurationChangeDenied = delegate { };
        public event Action<ReceiverOperationOccurring> OperationOccurring = delegate { };
        public event Action<ReceiverOperationOccurred> OperationOccurred = delegate { };
        public event Action<ReceiverOperationDenied> OperationRequestDenied = delegate { };
        #endregion IGNSSEngine Events

        #region GNSSEngine Events 
        /// <summary>
        /// Raised on a timer thread-pool thread, not on the thread that delivered the engine
        /// events.
        /// </summary>
        public event Action PositionExpired = delegate { };
        #endregion GNSSEngine Events

        #region Public Properties

        /// <summary>
        /// Set by Connect and cleared to null by OnDisconnected and OnConnectFailed, so it is
        /// non-null only between a connect request and its failure or disconnection.
        /// </summary>
        public Uri ConnectionUri { get; private set; } = null;
        /// <summary>
        /// These pass-through properties read the wrapped engine live; after Dispose they return
        /// the NullGNSSEngine values (false or null).
        /// </summary>
        public bool IsConnected => GNSSEngine.IsConnected;
        public ReceiverDetails Details => GNSSEngine.Details;
        public HardwareStatus HardwareStatus => GNSSEngine.HardwareStatus;
        public WeekTime WeekTime => GNSSEngine.WeekTime;
        public TrackingState TrackingState => GNSSEngine.TrackingState;
        public PositionSolution PositionSolution => GNSSEngine.PositionSolution;
        public RTCStatus RTCStatus => GNSSEngine.RTCStatus;
        public RTCStatusInternet InternetStatus => GNSSEngine.InternetStatus;
        public RTCStatusOmniSTAR OmniSTARStatus => GNSSEngine.OmniSTARStatus;
        public RTCStatusSBAS SBASStatus => GNSSEngine.SBASStatus;
        public RTCStatusITRFEpoch ITRFEpochStatus => GNSSEngine.ITRFEpochStatus;
        public RTXSubscriptionStatus RTXSubscriptionStatus => GNSSEngine.RTXSubscriptionStatus;
        /// <summary>
        /// Null until the first RTX subscription status arrives; Connect clears it but keeps the
        /// same dictionary instance.
        /// </summary>
        public Dictionary<RTXSubscriptionType, RTCStatusRTXSubscription> RTXSubscriptionCache { get; private set; } = null;
        /// <summary>
        /// Recomputed on each Connected event and not reset on disconnect, so it keeps its last
        /// value until the next connection.
        /// </summary>
        public bool IsLocationServices { get; private set; } = false;

        /// <summary>
        /// Both get and set go straight to the wrapped engine; no copy is kept here.
        /// </summary>
        public ReceiverConfiguration Configuration
        {
            get => GNSSEngine.Configuration;
            set
            {
                GNSSEngine.Configuration = value;
            }
        }
        #endregion Public Properties

        #region GNSSEngine Public Properties
        /// <summary>
        /// Null until InstallOption is first called; the operation handlers replace it with new
        /// OptionKeyState objects as the install moves from Requesting to Installing,
        /// RequestComplete or NotInstalled.
        /// </summary>
        public OptionKeyState LastOptionKeyRequest { get; private set; }
        public IGNSSEngine GNSSEngine
        {
            get
            {
                // Only reachable before the constructor assigns the engine, for example from a
                // handler fired during SubscribeToEvents; Dispose replaces rather than nulls the
                // engine, so it cannot trigger afterwards.
                if (_gnssEngine == null)
                {
                    throw new ArgumentNullException("gnssEngine");
                }

                return _gnssEngine;
            }
            private set { _gnssEngine = value; }
        }

        /// <summary>
        /// Set true by the timer callback and back to false by the next position solution.
        /// </summary>
        public bool PositionHasExpired { get; private set; }
        /// <summary>
        /// Write-only; changing it does not reschedule a timer that is already running.
        /// </summary>
        public int PositionTimeout
        {
            set
            {
                _positionTimeoutMs = value;
            }
        }
        #endregion GNSSEngine Public Properties

        #region Construction
        /// <summary>
        /// A null engine is rejected before anything is subscribed or created.
        /// </summary>
        public AppGNSSEngineBase(IGNSSEngine gnssEngine)
        {
            if (gnssEngine == null)
            {
                throw new ArgumentNullException(nameof(gnssEngine));
            }

            // Handlers are attached before the engine field is set and before the timer exists; a
            // solution arriving in that gap leaves the timer unarmed because ResetPositionTimer
            // skips a null timer.
            SubscribeToEvents(gnssEngine);
            GNSSEngine = gnssEngine;
            // The timer is created disabled, so PositionExpired cannot fire until the first
            // position solution arms it.
            StartPositionTimer();
        }
        #endregion Construction

        #region Public Members

        #region IGNSSEngine
        #region Public Methods

        /// <summary>
        /// Virtual, so subclasses can add behaviour around the connect request.
        /// </summary>
        public virtual void Connect(Uri connectionDetails)
        {
            // Clears RTX entries from any earlier connection so subscriptions of one receiver are
            // not reported for the next.
            if (RTXSubscriptionCache != null)
            {
                RTXSubscriptionCache.Clear();
            }

            // Recorded before the engine call, so the URI is already set if the engine raises
            // Connected or ConnectFailed synchronously.
            ConnectionUri = connectionDetails;
            GNSSEngine.Connect(connectionDetails);
        }

        public void Disconnect()
        {
            GNSSEngine.Disconnect();
        }

        public void Reset()
        {
            GNSSEngine.Reset();
        }

        public void PowerDown()
        {
            GNSSEngine.PowerDown();
        }

        public void InstallOption(string optionKey)
        {
            // Marks the request as Requesting before calling the engine, so a denial or operation
            // event raised during the call already sees this key.
            LastOptionKeyRequest = new OptionKeyState(optionKey, OptionKeyState.State.Requesting);
            GNSSEngine.InstallOption(optionKey);
        }
        #endregion Public Methods
        #endregion IGNSSEngine

        #region IDisposable
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion IDisposable
        #endregion Public Members

        #region Protected Members

        /// <summary>
        /// Does nothing when disposing is false; a second call finds the NullGNSSEngine, whose add
        /// and remove are no-ops, and a null timer.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The timer is stopped first so no expiry callback raises PositionExpired during
                // or after teardown.
                DisposePositionTimer();
                var gnssEngine = GNSSEngine;
                // Swapping in the inert engine before unsubscribing keeps every property and
                // method callable after disposal.
                GNSSEngine = new NullGNSSEngine();
                // Uses the saved reference, because GNSSEngine already returns the NullGNSSEngine
                // at this point.
                UnsubscribeFromEvents(gnssEngine);
            }
        }

        #region Handle IGNSSEngine Events 

        protected void OnServiceErrorOccurred(ServiceError error)
        { ServiceErrorOccurred(error); }

        protected void OnConnected(ReceiverDetails details)
        {
            // Fixed identifier compared against the receiver's serial ID below.
            var firstGuid = Guid.Parse("334AA1D3-3D40-4A19-BAE8-1A31C3D2CF34");

            // Set IsLocationServices to reflect whether we're connected to location services.
            if (Guid.TryParse(details.Info.SerialID, out var serialGuid))
            {
                // True only when the serial ID parses as a GUID and equals the fixed one; a serial
                // that is not a GUID gives false.
                IsLocationServices = serialGuid == firstGuid;
            }
            else
            {
                IsLocationServices = false;
            }

            Connected(details);
        }
               

        /// <summary>
        /// The URI is cleared before subscribers are notified, so they already see ConnectionUri as
        /// null.
        /// </summary>
        protected void OnDisconnected(ReceiverDisconnect disconnect)
        {
            ConnectionUri = null;
            Disconnected(disconnect);
        }

        /// <summary>
        /// Clears the URI in the same way as OnDisconnected, so a failed attempt leaves no
        /// connection recorded.
        /// </summary>
        protected void OnConnectFailed(ReceiverConnectFailed failed)
        {
            ConnectionUri = null;
            ConnectFailed(failed);
        }

        protected void OnHardwareStatusReceived(HardwareStatus status)
        { HardwareStatusReceived(status); }

        protected void OnWeekTimeReceived(WeekTime weekTime)
        { WeekTimeReceived(weekTime); }

        protected void OnTrackingStateReceived(TrackingState trackingState)
        { TrackingStateReceived(trackingState); }

        /// <summary>
        /// The expiry flag and the timer are updated before subscribers run, so they see a fresh,
        /// non-expired position.
        /// </summary>
        protected void OnPositionSolutionReceived(PositionSolution positionSolution)
        {
            PositionHasExpired = false;
            // Change(timeout, timeout) restarts the countdown and makes it periodic: with no
            // further solutions, PositionExpired repeats once per timeout until the next solution
            // arrives.
            ResetPositionTimer();
            PositionSolutionReceived(positionSolution);
        }

        protected void OnRTCStatusReceived(RTCStatus status)
        { RTCStatusReceived(status); }

        protected void OnInternetStatusReceived(RTCStatusInternet status)
        { InternetStatusReceived(status); }

        protected void OnOmniSTARStatusReceived(RTCStatusOmniSTAR status)
        { OmniSTARStatusReceived(status); }

        protected void OnSBASStatusReceived(RTCStatusSBAS status)
        { SBASStatusReceived(status); }

        protected void OnITRFEpochStatusReceived(RTCStatusITRFEpoch status)
        { ITRFEpochStatusReceived(status); }

        /// <summary>
        /// The cache is a merge keyed by subscription type: with cached A and B, a status holding
        /// B' and C leaves A, B' and C, because types missing from the status are never removed.
        /// </summary>
        protected void OnRTXSubscriptionStatusReceived(RTXSubscriptionStatus status)
        {
            // (Re)Set RTX cache.
            if (RTXSubscriptionCache == null)
            {
                // Created lazily on the first status; after that the same instance is reused and
                // only cleared by Connect.
                RTXSubscriptionCache = new Dictionary<RTXSubscriptionType, RTCStatusRTXSubscription>();
            }

            // Set cache with new whizbits.
            foreach (var rtx in status.Subscriptions)
            {
                RTXSubscriptionCache[rtx.Type] = rtx;
            }

            // The raw status is raised first, then the cache event passes the live dictionary
            // itself, so subscribers see later merges through the same reference.
            RTXSubscriptionStatusReceived(status);
            RTXSubscriptionCacheUpdated(RTXSubscriptionCache);
        }

        protected void OnConfigurationChanging(ReceiverConfigurationChanging configurationChanging)
        { ConfigurationChanging(configurationChanging); }

        protected void OnConfigurationChangeDenied(ReceiverConfigurationDenied changeDenied)
        { ConfigurationChangeDenied(changeDenied); }

        protected void OnConfigurationChanged(ReceiverConfigurationChanged configurationChanged)
        { ConfigurationChanged(configurationChanged); }

        /// <summary>
        /// Only operations this client started (IsOriginator) and that install an option change the
        /// option-key state.
        /// </summary>
        protected void OnOperationOccurring(ReceiverOperationOccurring operationOccurring)
        {
            if (operationOccurring.IsOriginator)
            {
                if (operationOccurring.Operation.Type == ReceiverOperationType.InstallOption)
                {
                    // Keeps the key from the earlier request and moves its state to Installing.
                    LastOptionKeyRequest = new OptionKeyState(LastOptionKeyRequest.OptionKey, OptionKeyState.State.Installing);
                }
            }

            OperationOccurring(operationOccurring);
        }

        protected void OnOperationOccurred(ReceiverOperationOccurred operationOccurred)
        {
            if (operationOccurred.IsOriginator)
            {
                if (operationOccurred.Operation.Type == ReceiverOperationType.InstallOption)
                {
                    // Reaching RequestComplete here does not check the outcome; the event is only
                    // known to have occurred.
                    LastOptionKeyRequest = new OptionKeyState(LastOptionKeyRequest.OptionKey,
                        OptionKeyState.State.RequestComplete);
                }
            }

            OperationOccurred(operationOccurred);
        }

        /// <summary>
        /// Any denied operation moves a pending Requesting option request to NotInstalled, whatever
        /// the operation type; requests already Installing or complete stay unchanged.
        /// </summary>
        protected void OnOperationRequestDenied(ReceiverOperationDenied operationDenied)
        {
            if (LastOptionKeyRequest != null)
            {
                if (LastOptionKeyRequest.Status == OptionKeyState.State.Requesting)
                {
                    LastOptionKeyRequest = new OptionKeyState(LastOptionKeyRequest.OptionKey, OptionKeyState.State.NotInstalled);
                }
            }

            OperationRequestDenied(operationDenied);
        }
        #endregion Handle IGNSSEngine Events 

        #region Event Subscription Methods
        /// <summary>
        /// A null engine is ignored; each engine event is bound to the matching protected handler,
        /// which re-raises it after its bookkeeping.
        /// </summary>
        protected void SubscribeToEvents(IGNSSEngine gnssEngine)
        {
            if (gnssEngine == null)
            {
                return;
            }

            // Manage IGNSSEngine events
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

        /// <summary>
        /// Removes the same handlers that SubscribeToEvents added, in reverse order; a null engine
        /// is ignored.
        /// </summary>
        protected void UnsubscribeFromEvents(IGNSSEngine gnssEngine)
        {
            if (gnssEngine == null)
            {
                return;
            }

            // Manage IGNSSEngine events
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

        #endregion Event Subscription Methods
        #endregion Protected Members

        #region Private Members
        void StartPositionTimer()
        {
            if (_positionTimer == null)
            {
                // Infinite due time and period create the timer disabled; ResetPositionTimer is
                // what arms it.
                _positionTimer = new System.Threading.Timer(OnPositionExpired, null, System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
            }
        }

        void ResetPositionTimer()
        {
            // The field is copied to a local so a concurrent DisposePositionTimer nulling it
            // cannot cause a null dereference between the check and the Change call.
            var positionTimer = _positionTimer;
            if (positionTimer != null)
            {
                positionTimer.Change(_positionTimeoutMs, _positionTimeoutMs);
            }
        }

        void DisposePositionTimer()
        {
            var positionTimer = _positionTimer;
            // The field is nulled before the timer is disposed, so a callback already queued sees
            // null in OnPositionExpired and raises nothing.
            _positionTimer = null;
            if (positionTimer != null)
            {
                // Disabling the timer before Dispose stops it from scheduling any new expiry
                // callback.
                positionTimer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
                positionTimer.Dispose();
            }
        }

        void OnPositionExpired(object state)
        {
            // Skips callbacks that fire after DisposePositionTimer has cleared the field.
            if (_positionTimer != null)
            {
                PositionHasExpired = true;
                PositionExpired();
            }
        }

        #endregion Private Members

        #region Null Engine
        /// <summary>
        /// Inert engine used after disposal: event add and remove do nothing, every method returns
        /// at once, IsConnected is false and every status property is null.
        /// </summary>
        class NullGNSSEngine : IGNSSEngine
        {
            public event Action<ServiceError> ServiceErrorOccurred { add { } remove { } }
            public event Action<ReceiverDetails> Connected { add { } remove { } }
            public event Action<ReceiverDisconnect> Disconnected { add { } remove { } }
            public event Action<ReceiverConnectFailed> ConnectFailed { add { } remove { } }
            public event Action<HardwareStatus> HardwareStatusReceived { add { } remove { } }
            public event Action<WeekTime> WeekTimeReceived { add { } remove { } }
            public event Action<TrackingState> TrackingStateReceived { add { } remove { } }
            public event Action<PositionSolution> PositionSolutionReceived { add { } remove { } }
            public event Action<RTCStatus> RTCStatusReceived { add { } remove { } }
            public event Action<RTCStatusInternet> InternetStatusReceived { add { } remove { } }
            public event Action<RTCStatusOmniSTAR> OmniSTARStatusReceived { add { } remove { } }
            public event Action<RTCStatusSBAS> SBASStatusReceived { add { } remove { } }
            public event Action<RTCStatusITRFEpoch> ITRFEpochStatusReceived { add { } remove { } }
            public event Action<RTXSubscriptionStatus> RTXSubscriptionStatusReceived { add { } remove { } }
            public event Action<ReceiverConfigurationChanging> ConfigurationChanging { add { } remove { } }
            public event Action<ReceiverConfigurationChanged> ConfigurationChanged { add { } remove { } }
            public event Action<ReceiverConfigurationDenied> ConfigurationChangeDenied { add { } remove { } }
            public event Action<ReceiverOperationOccurring> OperationOccurring { add { } remove { } }
            public event Action<ReceiverOperationOccurred> OperationOccurred { add { } remove { } }
            public event Action<ReceiverOperationDenied> OperationRequestDenied { add { } remove { } }

            public bool IsConnected => false;
            public ReceiverDetails Details => null;
            public HardwareStatus HardwareStatus => null;
            public WeekTime WeekTime => null;
            public TrackingState TrackingState => null;
            public PositionSolution PositionSolution => null;
            public RTCStatus RTCStatus => null;
            public RTCStatusInternet InternetStatus => null;
            public RTCStatusOmniSTAR OmniSTARStatus => null;
            public RTCStatusSBAS SBASStatus => null;
            public RTCStatusITRFEpoch ITRFEpochStatus => null;
            public RTXSubscriptionStatus RTXSubscriptionStatus => null;

            public ReceiverConfiguration Configuration
            {
                get => null;
                set { }
            }

            public void ApplyNMEAOutputSettings(NMEAOutputSettings nmeaOutputSettings)
            {
            }

            public void Connect(Uri connectionDetails)
            {
            }

            public void Disconnect()
            {
            }

            public void InstallOption(string optionKey)
            {
            }

            public void PowerDown()
            {
            }

            public void Reset()
            {
            }
        }
        #endregion Null Engine
    }
}
