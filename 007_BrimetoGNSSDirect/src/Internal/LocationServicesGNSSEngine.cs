/*
 * Adapts a location services provider into the engine's event surface. Connect subscribes five
 * handlers to the provider and starts it, and each handler forwards its callback to a matching
 * protected emitter that raises the public event. Handlers come off either when the provider
 * reports a disconnect, through OnDisconnected, or in Dispose, which also stops the provider and
 * clears the field. Once that field is null, Connect, Disconnect and the provider callbacks do
 * nothing, and every snapshot property returns false or null. The Publish methods raise the same
 * events directly from outside, dropping null payloads except for disconnects.
 */
using System;

namespace Brimeto.GNSSDirect.Internal
{
    /// <summary>
    /// An Android-based implementation of <see cref="IGNSSEngineInternalBase"/> that communicates
    /// with a Brimeto receiver via Android's LocationServices API.
    /// </summary>
    internal class LocationServicesGNSSEngine : IGNSSEngineInternalBase, IDisposable, IGNSSEnginePublishBase
    {
        public bool IsConnected => _locationServicesProvider?.IsConnected ?? false;
        /// <summary>
        /// The snapshot is read from the provider only while IsConnected is true; otherwise the
        /// result is null, so callers must handle null even while a provider is attached.
        /// </summary>
        public ReceiverDetails Details => _locationServicesProvider?.IsConnected ?? false ? _locationServicesProvider?.Details : null;
        public HardwareStatus HardwareStatus => _locationServicesProvider?.IsConnected ?? false ? _locationServicesProvider?.HardwareStatus : null;
        public WeekTime WeekTime => _locationServicesProvider?.IsConnected ?? false ? _locationServicesProvider?.WeekTime : null;
        public TrackingState TrackingState => _locationServicesProvider?.IsConnected ?? false ? _locationServicesProvider?.TrackingState : null;
        public PositionSolution PositionSolution => _locationServicesProvider?.IsConnected ?? false ? _locationServicesProvider?.PositionSolution : null;

        /// <summary>
        /// This is the only state the members share, and it becomes null after Dispose, which is
        /// why nearly every member checks it first.
        /// </summary>
        private ILocationServiceProvider _locationServicesProvider;

        public event Action<ServiceError> ServiceErrorOccurred;

        public event Action<ReceiverDetails> Connected;
        public event Action<ReceiverDisconnect> Disconnected;
        public event Action<ReceiverConnectFailed> ConnectFailed;

        public event Action<HardwareStatus> HardwareStatusReceived;
        public event Action<WeekTime> WeekTimeReceived;
        public event Action<TrackingState> TrackingStateReceived;
        public event Action<PositionSolution> PositionSolutionReceived;

        /// <summary>
        /// Constructs a <see cref="LocationServicesGNSSEngine"/> instance.
        /// </summary>
        public LocationServicesGNSSEngine(ILocationServiceProvider locationServicesProvider)
        {
            if (locationServicesProvider == null)
            {
                throw new ArgumentNullException("Location services provider is null.");
            }

            _locationServicesProvider = locationServicesProvider;
        }

        #region IGNSSEngine Implementation

        /// <summary>
        /// Initiates a connection to a GNSS receiver with the specified connection details.
        /// </summary>
        /// <param name="connectionDetails">The details of the connection used to generate
        /// connection request.</param>
        public void Connect(Uri connectionDetails)
        {
            if (_locationServicesProvider == null)
            {
                return;
            }

            // Handlers are added on every call. A second Connect before a provider disconnect or
            // Dispose removes them leaves two subscriptions, and each provider event is then
            // forwarded twice.
            _locationServicesProvider.Connected += OnLocationServicesConnected;
            _locationServicesProvider.Disconnected += OnLocationServicesDisconnected;
            // No provider event feeds HardwareStatusReceived here; it fires only through
            // PublishHardwareStatusReceived or OnHardwareStatusReceived.
            _locationServicesProvider.WeekTimeChanged += OnLocationServicesWeekTimeReceived;
            _locationServicesProvider.PositionChanged += OnLocationServicesPositionSolutionReceived;
            _locationServicesProvider.TrackingStateChanged += OnLocationServicesTrackingStateReceived;

            // Start runs after subscribing, so a callback the provider raises during Start already
            // reaches the handlers.
            _locationServicesProvider.Start();
        }

        /// <summary>
        /// Disconnects from the GNSS receiver.
        /// </summary>
        public void Disconnect()
        {
            // Only stops the provider. The handlers stay attached until the provider raises
            // Disconnected, which reaches OnDisconnected and detaches them.
            _locationServicesProvider?.Stop();
        }

        public void PublishConnected(ReceiverDetails details)
        {
            // Null details are dropped here, whereas OnConnected forwards the provider's Details
            // as they are, even when null.
            if (details == null)
            {
                return;
            }

            Connected?.Invoke(details);
        }

        public void PublishDisconnected(ReceiverDisconnect reason)
        {
            // Unlike the other publishers, this forwards a null reason. Unlike OnDisconnected, it
            // leaves the provider handlers attached.
            Disconnected?.Invoke(reason);
        }

        public void PublishHardwareStatusReceived(HardwareStatus hardwareStatus)
        {
            // As in the other payload publishers, a null argument is ignored silently instead of
            // raising the event with null.
            if (hardwareStatus == null)
            {
                return;
            }

            HardwareStatusReceived?.Invoke(hardwareStatus);
        }

        public void PublishWeekTimeReceived(WeekTime weekTime)
        {
            if (weekTime == null)
            {
                return;
            }

            WeekTimeReceived?.Invoke(weekTime);
        }

        public void PublishTrackingStateReceived(TrackingState trackingState)
        {
            if (trackingState == null)
            {
                return;
            }

            TrackingStateReceived?.Invoke(trackingState);
        }

        public void PublishPositionSolutionReceived(PositionSolution posvel)
        {
            if (posvel == null)
            {
                return;
            }

            PositionSolutionReceived?.Invoke(posvel);
        }

        #endregion IGNSSEngine Implementation

        public void Dispose()
        {
            // The handlers are detached and the provider is stopped before the reference is dropped.
            var provider = _locationServicesProvider;
            if (provider != null)
            {
                provider.Connected -= OnLocationServicesConnected;
                provider.Disconnected -= OnLocationServicesDisconnected;
                provider.WeekTimeChanged -= OnLocationServicesWeekTimeReceived;
                provider.PositionChanged -= OnLocationServicesPositionSolutionReceived;
                provider.TrackingStateChanged -= OnLocationServicesTrackingStateReceived;
                // Because the handlers are detached before Stop, any Disconnected the provider
                // raises while stopping is not passed on to subscribers.
                provider.Stop();
            }

            _locationServicesProvider = null;

            GC.SuppressFinalize(this);
        }

        #region ILocationServiceProvider Event Handlers

        /// <summary>
        /// Raised when the location services provider reports a connection.
        /// </summary>
        protected void OnLocationServicesConnected()
        {
            // Guards against a callback arriving after Dispose cleared the field. Details is read
            // from the provider directly rather than through the gated property, so it is not
            // filtered by IsConnected.
            if (_locationServicesProvider == null)
            {
                return;
            }

            OnConnected(_locationServicesProvider.Details);
        }

        public void OnLocationServicesDisconnected()
        {
            // The provider's callback carries no reason, so every provider disconnect is reported
            // as Normal.
            OnDisconnected(new ReceiverDisconnect(DisconnectedReason.Normal));
        }

        public void OnLocationServicesWeekTimeReceived(WeekTime weekTime)
        {
            OnWeekTimeReceived(weekTime);
        }

        private void OnLocationServicesTrackingStateReceived(TrackingState trackingState)
        {
            OnTrackingStateReceived(trackingState);
        }

        private void OnLocationServicesPositionSolutionReceived(PositionSolution positionSolution)
        {
            OnPositionSolutionReceived(positionSolution);
        }

        #endregion ILocationServiceProvider Event Handlers

        #region Event Emitters

        protected void OnServiceErrorOccurred(ServiceError error)
        {
            ServiceErrorOccurred?.Invoke(error);
        }

        protected void OnConnected(ReceiverDetails details)
        {
            // Forwards whatever details arrive, including null, because the null filter lives only
            // in PublishConnected.
            Connected?.Invoke(details);
        }

        protected void OnDisconnected(ReceiverDisconnect disconnect)
        {
            // Detaching here lets a later Connect subscribe exactly one fresh set. For example,
            // Connect, then a provider Disconnected, then Connect again leaves one handler per
            // provider event rather than two.
            if (_locationServicesProvider != null)
            {
                _locationServicesProvider.Connected -= OnLocationServicesConnected;
                _locationServicesProvider.Disconnected -= OnLocationServicesDisconnected;
                _locationServicesProvider.WeekTimeChanged -= OnLocationServicesWeekTimeReceived;
                _locationServicesProvider.PositionChanged -= OnLocationServicesPositionSolutionReceived;
                _locationServicesProvider.TrackingStateChanged -= OnLocationServicesTrackingStateReceived;
            }

            // Subscribers run after the handlers are detached, so a subscriber that calls Connect
            // from inside Disconnected ends up with a single subscription.
            Disconnected?.Invoke(disconnect);
        }

        protected void OnConnectFailed(ReceiverConnectFailed failed)
        {
            ConnectFailed?.Invoke(failed);
        }

        protected void OnHardwareStatusReceived(HardwareStatus status)
        {
            HardwareStatusReceived?.Invoke(status);
        }

        protected void OnWeekTimeReceived(WeekTime weekTime)
        {
            WeekTimeReceived?.Invoke(weekTime);
        }

        protected void OnTrackingStateReceived(TrackingState trackingState)
        {
            TrackingStateReceived?.Invoke(trackingState);
        }

        protected void OnPositionSolutionReceived(PositionSolution positionSolution)
        {
            PositionSolutionReceived?.Invoke(positionSolution);
        }

        #endregion EventEmitters
    }
}
