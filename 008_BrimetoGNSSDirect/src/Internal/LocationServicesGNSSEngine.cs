using System;

namespace Brimeto.GNSSDirect.Internal
{
    /// <summary>
    /// Adapts an ILocationServiceProvider to the engine interfaces by re-raising its callbacks as
    /// this class's events.
    /// </summary>
    internal class LocationServicesGNSSEngine : IGNSSEngineInternalBase, IDisposable, IGNSSEnginePublishBase
    {
        private ILocationServiceProvider _locationServicesProvider;

        /// <summary>
        /// The event fired when an error occurs with the GNSS Service.
        /// </summary>
        public event Action<ServiceError> ServiceErrorOccurred;

        /// <summary>
        /// The event fired when a connection is established to the GNSS Engine.
        /// </summary>
        public event Action<ReceiverDetails> Connected;

        /// <summary>
        /// The the event fired when the GNSS Engine is disconnected.
        /// </summary>
        public event Action<ReceiverDisconnect> Disconnected;

        /// <summary>
        /// The event fired when an error occurs when attempting to connect to the GNSS Receiver.
        /// </summary>
        public event Action<ReceiverConnectFailed> ConnectFailed;

        /// <summary>
        /// The event fired when new Receiver Hardware Status is received.
        /// </summary>
        public event Action<HardwareStatus> HardwareStatusReceived;

        /// <summary>
        /// The event fired when new Receiver Week Time is received.
        /// </summary>
        public event Action<WeekTime> WeekTimeReceived;

        /// <summary>
        /// The event fired when new Tracking State is received.
        /// </summary>
        public event Action<TrackingState> TrackingStateReceived;

        /// <summary>
        /// The event fired when new position velocity solution is received.
        /// </summary>
        public event Action<PositionSolution> PositionSolutionReceived;

        /// <summary>
        /// After Dispose the provider reference is null, so this and the snapshot properties below
        /// report disconnected and return null instead of throwing.
        /// </summary>
        public bool IsConnected => _locationServicesProvider?.IsConnected ?? false;

        /// <summary>
        /// Returns the current details of the connected Receiver. 
        /// </summary>
        /// <value> 
        /// 
        /// Null if not connected. 
        /// Otherwise, if connected, current <see cref="ReceiverDetails"/> of the currently connected receiver. 
        /// 
        /// </value>
        public ReceiverDetails Details => (_locationServicesProvider?.IsConnected ?? false) ? _locationServicesProvider.Details : null;

        /// <summary>
        /// Returns the current hardware status of the Receiver
        /// </summary>
        /// <value> 
        /// Null if not connected. 
        /// Otherwise, returns if connected, the current <see cref="HardwareStatus"/> of the connected receiver. 
        /// </value>
        public HardwareStatus HardwareStatus => (_locationServicesProvider?.IsConnected ?? false) ? _locationServicesProvider.HardwareStatus : null;

        /// <summary>
        /// Returns the current week time of the Receiver
        /// </summary>
        /// <value> 
        /// Null if not connected. 
        /// Otherwise, returns if connected, the current <see cref="Brimeto.GNSSDirect.WeekTime"/> of the connected receiver. 
        /// </value>
        public WeekTime WeekTime => (_locationServicesProvider?.IsConnected ?? false) ? _locationServicesProvider.WeekTime : null;

        /// <summary>
        /// Returns the current tracking state of the Receiver
        /// </summary>
        /// <value> 
        /// Null if not connected. 
        /// Otherwise, returns, if connected, the current <see cref="Brimeto.GNSSDirect.TrackingState"/> of the connected receiver. 
        /// </value>
        public TrackingState TrackingState => (_locationServicesProvider?.IsConnected ?? false) ? _locationServicesProvider.TrackingState : null;

        /// <summary>
        /// Returns the current position solution of the Receiver
        /// </summary>
        /// <value> 
        /// Null if not connected. 
        /// Otherwise, returns, if connected, the current <see cref="Brimeto.GNSSDirect.PositionSolution"/> of the connected receiver. 
        /// </value>
        public PositionSolution PositionSolution => (_locationServicesProvider?.IsConnected ?? false) ? _locationServicesProvider.PositionSolution: null;

        /// <summary>
        /// The provider is required here; it becomes null only through Dispose.
        /// </summary>
        public LocationServicesGNSSEngine(ILocationServiceProvider locationServicesProvider)
        {
            if (locationServicesProvider == null)
            {
                throw new ArgumentNullException("Location services provider is null.");
            }
            _locationServicesProvider = locationServicesProvider;
        }

        /// <summary>
        /// The connection details are not used; the provider decides what to connect to.
        /// </summary>
        public void Connect(Uri connectionDetails)
        {
            if (_locationServicesProvider == null)
            {
                return;
            }

            // Handlers are attached on every call and detached only in OnDisconnected, so calling
            // Connect twice without a disconnect in between raises each event twice.
            _locationServicesProvider.Connected += OnLocationServicesConnected;
            _locationServicesProvider.Disconnected += OnLocationServicesDisconnected;
            _locationServicesProvider.WeekTimeChanged += OnLocationServicesWeekTimeReceived;
            _locationServicesProvider.PositionChanged += OnLocationServicesPositionSolutionReceived;
            _locationServicesProvider.TrackingStateChanged += OnLocationServicesTrackingStateReceived;
            // Start comes after the subscriptions so that events raised while starting are not
            // lost.
            _locationServicesProvider.Start();

        }

        /// <summary>
        /// Stop does not detach handlers here; they are removed when the provider reports its
        /// disconnect through OnDisconnected.
        /// </summary>
        public void Disconnect()
        {
            if (_locationServicesProvider == null)
            {
                return;
            }
            _locationServicesProvider.Stop();
        }

        /// <summary>
        /// The Publish methods let outside code raise the events directly; apart from
        /// PublishDisconnected, they drop null payloads.
        /// </summary>
        public void PublishConnected(ReceiverDetails details)
        {
            if (details == null)
            {
                return;
            }
            Connected?.Invoke(details);

        }

        /// <summary>
        /// A null reason is passed on unchanged, unlike the other Publish methods.
        /// </summary>
        public void PublishDisconnected(ReceiverDisconnect reason)
        {
            Disconnected?.Invoke(reason);
        }

        public void PublishHardwareStatusReceived(HardwareStatus hardwareStatus)
        {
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

        /// <summary>
        /// Dispose detaches any handlers still attached to the provider, stops it and then drops
        /// the provider reference.
        /// </summary>
        public void Dispose()
        {
            if (_locationServicesProvider != null)
            {
                _locationServicesProvider.Connected -= OnLocationServicesConnected;
                _locationServicesProvider.Disconnected -= OnLocationServicesDisconnected;
                _locationServicesProvider.WeekTimeChanged -= OnLocationServicesWeekTimeReceived;
                _locationServicesProvider.PositionChanged -= OnLocationServicesPositionSolutionReceived;
                _locationServicesProvider.TrackingStateChanged -= OnLocationServicesTrackingStateReceived;
                _locationServicesProvider.Stop();
            }
            _locationServicesProvider = null;
            GC.SuppressFinalize(this);
        }

        #region Location Service Provider Event Handlers
        protected void OnLocationServicesConnected() 
        {
            // A connect callback that arrives after Dispose is ignored.
            if (_locationServicesProvider == null) 
            { 
                return;
            }
            OnConnected(_locationServicesProvider.Details);

        }

        public void OnLocationServicesDisconnected() 
        {               
            // Every provider disconnect is reported with the Normal reason.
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
        #endregion



        #region Event Handler Implementations

        protected void OnServiceErrorOccurred(ServiceError error)
        {
            ServiceErrorOccurred?.Invoke(error);
        }

        protected void OnConnected(ReceiverDetails details)
        {
            Connected?.Invoke(details);
        }

        protected void OnDisconnected(ReceiverDisconnect disconnect)
        {
            // Detaching before raising Disconnected means a subscriber that calls Connect again
            // starts with a single set of handlers. After Dispose the reference is null and
            // nothing is detached.
            if (_locationServicesProvider != null) 
            {
                _locationServicesProvider.Connected -= OnLocationServicesConnected;
                _locationServicesProvider.Disconnected -= OnLocationServicesDisconnected;
                _locationServicesProvider.WeekTimeChanged -= OnLocationServicesWeekTimeReceived;
                _locationServicesProvider.PositionChanged -= OnLocationServicesPositionSolutionReceived;
                _locationServicesProvider.TrackingStateChanged -= OnLocationServicesTrackingStateReceived;
            }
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
        #endregion
    }

}
