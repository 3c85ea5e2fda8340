using System;

using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.GNSS.Engine;
using Brimeto.PacificBay.GNSS.System.GNSS.Data;

using SendData = Brimeto.PacificBay.GNSS.System.GNSS.SendData;
using Brimeto.PacificBay.GNSS.System.GNSS.ReceivedData.Status;
using Brimeto.PacificBay.GNSS.System.GNSS.ReceivedData.Epoch;
using Brimeto.PacificBay.GNSS.System.GNSS.RTC.ReceivedData;
using Brimeto.PacificBay.GNSS.Core.Data.Epoch;
using System.Collections.ObjectModel;
using Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types;
using Brimeto.Logging;

namespace Brimeto.GNSSDirect.Server
{
    using Brimeto.PacificBay.Core;
    using Brimeto.PacificBay.GNSS.Engine;
    using Brimeto.PacificBay.GNSS.System.GNSS.Data;
    using Brimeto.PacificBay.GNSS.System.GNSS.ReceivedData.Status;
    using Brimeto.PacificBay.GNSS.System.GNSS.ReceivedData.Epoch;
    using Brimeto.PacificBay.GNSS.System.GNSS.RTC.ReceivedData;
    using Brimeto.PacificBay.GNSS.Core.Data.Epoch;
    using Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types;

    /// <summary>
    /// Represents an intermediary wrapper for object management access to an IGNSSEngineCore instance
    /// </summary>
    internal partial class ReceiverEngineProxy : EngineStatusMonitor<IGNSSEngineCore>, IGNSSEngine, IDisposable, IReceiverEngine, IReceiverEngineEvents
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ReceiverEngineProxy"/> class
        /// </summary>
        /// <param name="owner">The <see cref="IGNSSEngineClient"/> owner of this wrapper object</param>
        /// <param name="factory">The <see cref="GNSSEngineManager"/> used to construct connections</param>
        public ReceiverEngineProxy(IGNSSEngineClient owner, GNSSEngineManager factory)
        {
            if (owner == null)
            {
                throw new ArgumentNullException(Messages.TG106);
            }
            if (factory == null)
            {
                throw new ArgumentNullException(Messages.TG130);
            }
            internalClient = owner;
            internalFactory = factory;
            ConnectionId = owner.ConnectionID;
            // Starts at OneHz so data is not throttled before the first configuration change
            // arrives.
            _multiHzPositionFrequency = SendData.Types.PositionFrequencyType.OneHz;
        }

        #region IReceiverEngine Implementation

        /// <summary>
        /// Connects to the specified URI
        /// </summary>
        /// <param name="uri"><see cref="T:System.Uri"/> to connect to</param>
        public void ConnectTo(Uri uri)
        {
            // An instance holds at most one engine. A second connect attempt is reported as a
            // failure, and the existing connection is kept.
            IShareableWrapper previous = engine;
            if (previous != null)
            {
                base.OnConnectFailed(UriConnectFailedReason.Unknown);
                return;
            }
            // Detaches any handlers still attached to a previous engine before a new one is
            // registered.
            UnsubscribeEvents();

            IShareableWrapper wrapper = null;

            try
            {
                // Registration may return an engine already shared with other clients connected to
                // the same URI.
                wrapper = internalFactory.Register(internalClient, uri);
            }
            catch (PacificBay.Authorization.Core.AuthorizationException)
            {
                OnConnectFailed(UriConnectFailedReason.NotAuthorized);
                return;
            }
            catch (PacificBay.Connections.Core.FailedToOpenException)
            {
                OnConnectFailed(UriConnectFailedReason.FailedToOpen);
                return;
            }
            catch (UriFormatException)
            {
                OnConnectFailed(UriConnectFailedReason.BadUri);
                return;
            }
            catch (Exception)
            {
                OnConnectFailed(UriConnectFailedReason.Unknown);
                return;
            }

            // A null registration counts as an unknown failure, so engine is never assigned null
            // here.
            if (wrapper == null)
            {
                OnConnectFailed(UriConnectFailedReason.Unknown);
                return;
            }

            try
            {
                // The engine must be assigned before ResetStatus and SubscribeEvents, because both
                // read it. Subscribing before Connect ensures that events raised during Connect
                // are caught.
                engine = wrapper;
                ResetStatus();
                SubscribeEvents();
                wrapper.Connect(internalClient);
            }
            catch (Exception caught)
            {
                Log.Instance(this).ErrorFormat(Messages.TG147 + caught.Message, ConnectionId, caught);
                // OnConnectFailed unsubscribes, unregisters and clears the engine that was
                // assigned above.
                OnConnectFailed(UriConnectFailedReason.Unknown);
            }
        }

        /// <summary>
        /// Releases the currently held configuration change
        /// </summary>
        public void ReleaseConfigurationHold()
        {
            // Throws without an engine. Policy errors are logged, not thrown.
            ThrowIfNotConfigured();
            try
            {
                engine.ConfigurationPolicy.ReleaseHold(_configurationChangeRequest, internalClient);
            }
            catch (Exception caught)
            {
                Log.Instance(this).ErrorFormat(Messages.TG147 + caught.Message, ConnectionId, caught);
            }
        }
        /// <summary>
        /// Releases the currently held operation change
        /// </summary>
        public void ReleaseOperationHold()
        {
            ThrowIfNotConfigured();
            try
            {
                engine.OperationPolicy.ReleaseHold(_operationChangeRequest, internalClient);
            }
            catch (Exception caught)
            {
                Log.Instance(this).ErrorFormat(Messages.TG147 + caught.Message, ConnectionId, caught);
            }
        }

        #endregion
        #region IGNSSEngine Implementation

        /// <summary>
        /// Installs an option on the currently connected receiver
        /// </summary>
        /// <param name="optionKey">A <see cref="string"/> containing the option key</param>
        public void InstallOption(string optionKey)
        {
            ThrowIfNotConfigured();
            // Operations go through the engine's operation policy, which arbitrates between the
            // clients sharing the receiver.
            engine.SendOperationRequest(internalClient, new InstallOptionOperation(optionKey));
        }
        /// <summary>
        /// Resets the receiver
        /// </summary>
        public void Reset()
        {
            ThrowIfNotConfigured();
            engine.SendOperationRequest(internalClient, new ReceiverOperationInfo(ReceiverOperationType.Reset, false));
        }
        /// <summary>
        /// Powers down the receiver
        /// </summary>
        public void PowerDown()
        {
            ThrowIfNotConfigured();
            engine.SendOperationRequest(internalClient, new ReceiverOperationInfo(ReceiverOperationType.PowerDown, false));
        }
        /// <summary>
        /// Applies the provided <see cref="SendData.INMEAOutputSettings"/> to the current GNSS receiver
        /// </summary>
        /// <param name="settings">A <see cref="SendData.INMEAOutputSettings"/> instance</param>
        public void ApplyNMEAOutputSettings(SendData.INMEAOutputSettings settings)
        {
            ThrowIfNotConfigured();
            engine.SendOperationRequest(internalClient, new NmeaOutputOperation(settings));
        }

        #endregion

        #region Disconnection

        /// <summary>
        /// Disconnects from the receiver
        /// </summary>
        public void Disconnect()
        {
            // A client-requested disconnect unregisters this client only. The shared engine is not
            // disposed here.
            OnDisconnected(DisconnectedReason.Normal);
        }

        #endregion

        #region IDisposable Implementation

        /// <summary>
        /// Disposes this instance
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Override Event Handling

        /// <summary>
        /// Attaches subscribed events for the provided objects
        /// </summary>
        protected override void SubscribeEvents()
        {
            try
            {
                // The field is copied to a local so the whole subscription runs against one
                // engine, even if the field changes.
                var subscription = engine;
                if (subscription == null)
                {
                    return;
                }
                base.SubscribeEvents();
                subscription.ConnectFailed += OnConnectFailed;
                subscription.ConfigurationPolicy.UserPermissionRequired += ConfigurationRequestClaimed;
                subscription.ConfigurationPolicy.Resolved += ConfigurationRequestResolved;
                subscription.ConfigurationPolicy.ChangeHeld += ConfigurationRequestHeld;
                subscription.ConfigurationPolicy.Changed += ConfigurationRequestChanged;
                subscription.OperationPolicy.UserPermissionRequired += OperationRequestClaimed;
                subscription.OperationPolicy.Resolved += OperationRequestResolved;
                subscription.OperationPolicy.ChangeHeld += OperationRequestHeld;
                subscription.OperationPolicy.Changed += OperationRequestChanged;
                subscription.ConnectionAcquired += OnConnectionAcquired;
            }
            catch (Exception caught)
            {
                Log.Instance(this).ErrorFormat(Messages.TG147 + caught.Message, ConnectionId, caught);
            }
        }
        /// <summary>
        /// Detaches subscribed events for the provided objects
        /// </summary>
        protected override void UnsubscribeEvents()
        {
            try
            {
                var subscription = engine;
                if (subscription == null)
                {
                    return;
                }
                // Handlers are detached in the reverse order of SubscribeEvents, and the base
                // handlers last.
                subscription.ConnectionAcquired -= OnConnectionAcquired;
                subscription.OperationPolicy.Changed -= OperationRequestChanged;
                subscription.OperationPolicy.ChangeHeld -= OperationRequestHeld;
                subscription.OperationPolicy.Resolved -= OperationRequestResolved;
                subscription.OperationPolicy.UserPermissionRequired -= OperationRequestClaimed;
                subscription.ConfigurationPolicy.Changed -= ConfigurationRequestChanged;
                subscription.ConfigurationPolicy.ChangeHeld -= ConfigurationRequestHeld;
                subscription.ConfigurationPolicy.Resolved -= ConfigurationRequestResolved;
                subscription.ConfigurationPolicy.UserPermissionRequired -= ConfigurationRequestClaimed;
                subscription.ConnectFailed -= OnConnectFailed;
                base.UnsubscribeEvents();
            }
            catch (Exception caught)
            {
                Log.Instance(this).ErrorFormat(Messages.TG147 + caught.Message, ConnectionId, caught);
            }
        }
        /// <summary>
        /// An event handler for receiver configuration changes received from the connected engine
        /// </summary>
        /// <param name="config">A <see cref="SendData.IReceiverConfiguration"/> instance containing the configuration information</param>
        protected override void OnConfigurationChanged(SendData.IReceiverConfiguration config)
        {
            if (IsConnected)
            {
                if (object.Equals(ReceiverConfiguration, config))
                {
                    return;
                }
            }
            // The incoming configuration is cloned before it is limited, so the shared engine's
            // object is not changed for other clients sharing the receiver.
            SendData.IReceiverConfiguration cloned = (SendData.IReceiverConfiguration)((ICloneable)config).Clone();
            SanitizeReceiverConfiguration(cloned);
            if (IsConnected)
            {
                if (object.Equals(ReceiverConfiguration, config))
                {
                    return;
                }
            }
            base.OnConfigurationChanged(cloned);
        }
        /// <summary>
        /// The event handler for receiver configurations applied by the connected engine
        /// </summary>
        /// <param name="config">A <see cref="SendData.IReceiverConfiguration"/> containing the configuration information</param>
        protected override void OnConfigurationApplied(SendData.IReceiverConfiguration config)
        {
            if (IsConnected)
            {
                // When the applied configuration already matches the one held here, nothing is
                // republished. The pending configuration hold is released so the policy can move
                // on.
                if (object.Equals(ReceiverConfiguration, config))
                {
                    ReleaseConfigurationHold();
                    return;
                }
            }
            // The configuration is cloned before it is limited, for the same reason as in
            // OnConfigurationChanged: the engine object is shared between clients.
            SendData.IReceiverConfiguration cloned = (SendData.IReceiverConfiguration)((ICloneable)config).Clone();
            SanitizeReceiverConfiguration(cloned);
            if (IsConnected)
            {
                if (object.Equals(ReceiverConfiguration, config))
                {
                    ReleaseConfigurationHold();
                    return;
                }
            }
            base.OnConfigurationApplied(cloned);
        }
        /// <summary>
        /// Fires the ConnectFailed event handler
        /// </summary>
        /// <param name="reason">An <see cref="UriConnectFailedReason"/></param>
        protected override void OnConnectFailed(UriConnectFailedReason reason)
        {
            try
            {
                // Handlers are detached and the field is cleared before the factory is told, so no
                // further events reach this proxy.
                UnsubscribeEvents();
                IShareableWrapper subscription = engine;
                engine = null;
                if (subscription != null)
                {
                    internalFactory.Unregister(internalClient, subscription);
                    // The engine is disposed only when no other client still uses it. On a plain
                    // disconnect it is only unregistered.
                    if (subscription.ClientCount == 0)
                    {
                        ((IDisposable)subscription).Dispose();
                    }
                    subscription = null;
                }
            }
            catch (Exception caught)
            {
                Log.Instance(this).ErrorFormat(Messages.TG147 + caught.Message, ConnectionId, caught);
            }
            // The base event is raised even when cleanup throws, so the client always learns of
            // the failure.
            base.OnConnectFailed(reason);
        }
        /// <summary>
        /// Fires the ConnectionOpened event handler
        /// </summary>
        /// <param name="info">An <see cref="IReceiverInfo"/> instance containing information about the device</param>
        /// <param name="capabilities">An <see cref="IReceiverCapabilities"/> instance containing information about the capabilities of the device</param>
        protected override void OnConnected(IReceiverInfo info, IReceiverCapabilities capabilities)
        {
            IGNSSEngineClient client = internalClient;
            if (client == null)
            {
                Log.Instance(this).ErrorFormat(Messages.TG193, ConnectionId);
                return;
            }

            bool supportsHighPrecisionPPP = client.HighAccuracyEnabled;
            bool supportsMultiHz = client.MultiHzPositionsEnabled;
            // Capabilities are cloned so that limits for this client do not leak into the engine's
            // shared capability object seen by other clients.
            ReceiverCapabilities clonedCapabilities = (ReceiverCapabilities)((ICloneable)capabilities).Clone();
            // RTX and multi-Hz capability are reported according to what this client is allowed,
            // not what the hardware supports.
            clonedCapabilities.RTXCapable = supportsHighPrecisionPPP;
            if (!clonedCapabilities.RTXCapable)
            {
                // Clears one bit of the supported L-band mask when this client is not RTX capable.
                clonedCapabilities.SupportedLBand &= ~2u;
            }
            clonedCapabilities.MultiHzPositionsCapable = supportsMultiHz;
            // An OmniSTAR L-band capable receiver is always reported as supporting L-band settings
            // and dual RTX.
            if (clonedCapabilities.OmniSTARLBandCapable)
            {
                clonedCapabilities.LBandSettingsCapable = true;
                clonedCapabilities.DualRTXCapable = true;
            }
            base.OnConnected(info, clonedCapabilities);
        }
        /// <summary>
        /// Fires the Disconnected event handler
        /// </summary>
        /// <param name="reason">A <see cref="DisconnectedReason"/></param>
        protected override void OnDisconnected(DisconnectedReason reason)
        {
            try
            {
                UnsubscribeEvents();
                // Clears the field before unregistering so later calls fail through
                // ThrowIfNotConfigured instead of using a released engine.
                IShareableWrapper subscription = engine;
                engine = null;
                if (subscription == null)
                {
                    return;
                }
                internalFactory.Unregister(internalClient, subscription);
                subscription = null;
            }
            catch (Exception caught)
            {
                Log.Instance(this).ErrorFormat(Messages.TG147 + caught.Message, ConnectionId, caught);
            }
            // The base is not notified when no engine was attached, because the early return skips
            // it.
            base.OnDisconnected(reason);
        }

        /// <summary>
        /// A protected event handler for receiver week time events
        /// </summary>
        /// <param name="weekTime">An <see cref="IWeekTime"/> instance containing the receiver time</param>
        protected override void OnWeekTimeReceived(IWeekTime weekTime)
        {
            // Week time is bucketed to whole seconds so repeated epochs within one second can be
            // counted. For example, TimeMS values 5000, 5200 and 5400 all give second 5, so the
            // count reaches 2 on the third call, while 6000 starts a new second and resets it to
            // 0.
            ulong second = weekTime.DateTime.TimeMS / 1000ul;
            if (second == _lastWeekTimeSecond)
            {
                _repeatedWeekTimeCount++;
            }
            else
            {
                _lastWeekTimeSecond = second;
                _repeatedWeekTimeCount = 0;
            }
            // The repeat counter is updated before the publish check, so it follows every received
            // epoch, including ones that are dropped.
            if (ShouldPublishData() == false)
            {
                return;
            }
            base.OnWeekTimeReceived(weekTime);
        }

        /// <summary>
        /// A protected event handler for tracking state events
        /// </summary>
        /// <param name="trackingState">An <see cref="ITrackingState"/> instance containing the tracking state</param>
        protected override void OnTrackingStateReceived(ITrackingState trackingState)
        {
            if (ShouldPublishData() == false)
            {
                return;
            }
            base.OnTrackingStateReceived(trackingState);
        }

        /// <summary>
        /// A protected event handler for GNSS Engine state change events
        /// </summary>
        /// <param name="rtcStatus">An <see cref="IRTCStatus"/> instance containing event data</param>
        protected override void OnRTCStatusReceived(IRTCStatus rtcStatus)
        {
            if (ShouldPublishData() == false)
            {
                return;
            }
            // While the position is dithered, RTC age is reported as -1 on a cloned status, so the
            // shared status object keeps its real value.
            if ((PositionSolution != null) && (PositionSolution.DitheredPosition == true))
            {
                var clonedRTCStatus = (IRTCStatus)((ICloneable)rtcStatus).Clone();
                clonedRTCStatus.RTCAge = -1;
                rtcStatus = clonedRTCStatus;
            }
            base.OnRTCStatusReceived(rtcStatus);
        }

        /// <summary>
        /// A protected event handler for GNSS Engine state change events
        /// </summary>
        /// <param name="sbasStatus">An <see cref="IRTCStatusSBAS"/> instance containing event data</param>
        protected override void OnSBASStatusReceived(IRTCStatusSBAS sbasStatus)
        {
            if (ShouldPublishData() == false)
            {
                return;
            }
            base.OnSBASStatusReceived(sbasStatus);
        }

        /// <summary>
        /// A protected event handler for GNSS Engine state change events
        /// </summary>
        /// <param name="itrfEpochStatus">An <see cref="IRTCStatusITRFEpoch"/> instance containing event data</param>
        protected override void OnITRFEpochStatusReceived(IRTCStatusITRFEpoch itrfEpochStatus)
        {
            if (ShouldPublishData() == false)
            {
                return;
            }
            base.OnITRFEpochStatusReceived(itrfEpochStatus);
        }

        /// <summary>
        /// A protected event handler for GNSS Engine state change events
        /// </summary>
        /// <param name="rtxSubscriptionStatus">A dictionary of <see cref="IRTCStatusRTXSubscription"/> instances containing event data</param>
        protected override void OnRTXSubscriptionStatusReceived(ReadOnlyDictionary<RTXSubscriptionType, IRTCStatusRTXSubscription> rtxSubscriptionStatus)
        {
            // RTX subscription status is withheld from clients whose reported capabilities exclude
            // RTX. OnConnected sets that flag from the client's permission.
            if (ReceiverCapabilities.RTXCapable == false)
            {
                return;
            }
            base.OnRTXSubscriptionStatusReceived(rtxSubscriptionStatus);
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Stores the provided configuration on the owning client and forwards it to a connected engine
        /// </summary>
        /// <param name="config">A <see cref="SendData.IReceiverConfiguration"/> instance to store</param>
        private void SetStoredConfiguration(SendData.IReceiverConfiguration config)
        {
            // Throws when the client or its stored configuration is missing. Errors after that
            // point are logged, not thrown.
            var logger = Log.Instance(this);
            logger.TraceFormat(Messages.TG124, ConnectionId);
            var client = internalClient;
            if (client == null)
            {
                throw new InvalidOperationException(Messages.TG155);
            }
            if (client.ReceiverConfiguration == null)
            {
                throw new InvalidOperationException(Messages.TG134);
            }
            try
            {
                SanitizeReceiverConfiguration(config);
                // The configuration is stored on the client first. The engine then reads it
                // through the client when the request is sent.
                client.ReceiverConfiguration = config;
                // A request is sent only to a connected engine. Otherwise the stored configuration
                // is used on the next connection.
                if (engine != null && ((IGNSSEngineCore)engine).IsConnected)
                {
                    engine.SendConfigurationRequest(internalClient);
                }
            }
            catch (Exception caught)
            {
                Log.Instance(this).ErrorFormat(Messages.TG147 + caught.Message, ConnectionId, caught);
            }
        }
        /// <summary>
        /// Releases the internal resources
        /// </summary>
        /// <param name="managed">A <see cref="bool"/> indicating if managed resources should be destroyed</param>
        private void Dispose(bool managed)
        {
            // The finalizer path does nothing, because the engine and client are managed objects.
            if (!managed)
            {
                return;
            }
            // Follows the same teardown order as disconnect, but raises no Disconnected event. The
            // client reference is cleared last because Unregister still needs it.
            UnsubscribeEvents();
            IShareableWrapper client = engine;
            engine = null;
            if (client != null)
            {
                internalFactory.Unregister(internalClient, client);
            }
            internalClient = null;
        }

        /// <summary>
        /// Throws an exception if the provided <see cref="IShareableWrapper"/> class is not configured
        /// </summary>
        private void ThrowIfNotConfigured()
        {
            if (engine == null)
            {
                throw new InvalidOperationException(Messages.TG153);
            }
        }

        /// <summary>
        /// Determines whether received data should be published to the owning client
        /// </summary>
        /// <returns>A <see cref="bool"/> indicating if the data should be published</returns>
        private bool ShouldPublishData()
        {
            // When the client is allowed multi-Hz positions, the shared receiver's rate passes
            // through unchanged.
            if (ReceiverCapabilities.MultiHzPositionsCapable)
            {
                return true;
            }
            // At OneHz or slower, every epoch is already within the client's allowance, so no
            // throttling is needed.
            if (internalMultiHzPositionFrequency == SendData.Types.PositionFrequencyType.OneHz)
            {
                return true;
            }
            // Without multi-Hz permission and with a rate above OneHz, only the first week time
            // of each second is published, along with any status that follows it. Later epochs in
            // the same second are dropped, so the client sees at most one update per second.
            return _repeatedWeekTimeCount == 0;
        }

        /// <summary>
        /// Limits the position frequency of the provided configuration to what the owning client permits
        /// </summary>
        /// <param name="config">A <see cref="SendData.IReceiverConfiguration"/> instance to adjust</param>
        private void SanitizeReceiverConfiguration(SendData.IReceiverConfiguration config)
        {
            SendData.Types.PositionFrequencyType frequency = config.ReceiverSettings.PositionFrequency;
            // Frequencies ordered at or below OneHz need no limiting. This relies on the enum
            // ordering slower rates below faster ones.
            if (frequency <= SendData.Types.PositionFrequencyType.OneHz)
            {
                return;
            }
            if (internalClient.MultiHzPositionsEnabled)
            {
                return;
            }
            if (internalClient.UsingCatalyst)
            {
                return;
            }
            // The configuration is changed in place. Callers pass a clone or a value they own, so
            // the stored engine copy is left untouched.
            config.ReceiverSettings.PositionFrequency = SendData.Types.PositionFrequencyType.OneHz;
        }

        #endregion

        #region Engine Management Event Handling

        /// <summary>
        /// A protected event handler for configuration requests
        /// </summary>
        /// <param name="request">A <see cref="ReceiverChangeRequest{SendData.IReceiverConfiguration}"/> instance containing event data</param>
        private void ConfigurationRequestClaimed(ReceiverChangeRequest<SendData.IReceiverConfiguration> request)
        {
            try
            {
                // Only the requesting client is told of the identifier, because the events are
                // shared across all clients of the engine.
                if (request.RequestorClient == internalClient)
                {
                    OnIdentifierChanged(request.Identifier);
                }
            }
            catch (Exception caught)
            {
                Log.Instance(this).ErrorFormat(Messages.TG147 + caught.Message, ConnectionId, caught);
            }
        }
        /// <summary>
        /// A protected event handler for configuration holds
        /// </summary>
        /// <param name="request">A <see cref="ReceiverChangeRequest{SendData.IReceiverConfiguration}"/> instance containing event data</param>
        private void ConfigurationRequestHeld(ReceiverChangeRequest<SendData.IReceiverConfiguration> request)
        {
            // The held request is kept so that ReleaseConfigurationHold can release it later.
            _configurationChangeRequest = request;
            OnConfigurationApplied(request.Target);
        }
        /// <summary>
        /// A protected event handler for configuration requests
        /// </summary>
        /// <param name="request">A <see cref="ReceiverChangeRequest{SendData.IReceiverConfiguration}"/> instance containing event data</param>
        private void ConfigurationRequestChanged(ReceiverChangeRequest<SendData.IReceiverConfiguration> request)
        {
            // Once the change completes there is no longer a hold. The new frequency is recorded
            // before publishing so ShouldPublishData uses it.
            _configurationChangeRequest = null;
            internalMultiHzPositionFrequency = request.Target.ReceiverSettings.PositionFrequency;
            OnConfigurationChanged(request.Target);
        }
        /// <summary>
        /// A protected event handler for configuration resolves
        /// </summary>
        /// <param name="request">A <see cref="ReceiverChangeRequest{SendData.IReceiverConfiguration}"/> instance containing event data</param>
        /// <param name="granted">A <see cref="bool"/> indicating the outcome of the request</param>
        private void ConfigurationRequestResolved(ReceiverChangeRequest<SendData.IReceiverConfiguration> request, bool granted)
        {
            try
            {
                // A denied request from this client refreshes its status, so it returns to the
                // engine's actual configuration.
                if ((request.RequestorClient == internalClient) && (granted == false))
                {
                    OnStatusRefreshed();
                }
            }
            catch (Exception caught)
            {
                Log.Instance(this).ErrorFormat(Messages.TG147 + caught.Message, ConnectionId, caught);
            }
        }
        /// <summary>
        /// A protected event handler for operational changes
        /// </summary>
        /// <param name="request">A <see cref="ReceiverChangeRequest{IReceiverOperation}"/> instance containing event data</param>
        private void OperationRequestClaimed(ReceiverChangeRequest<IReceiverOperation> request)
        {
            try
            {
                if (request.RequestorClient == internalClient)
                {
                    OnSessionIdChanged(request.Identifier);
                }
            }
            catch (Exception caught)
            {
                Log.Instance(this).ErrorFormat(Messages.TG147 + caught.Message, ConnectionId, caught);
            }
        }
        /// <summary>
        /// A protected event handler for operation resolves
        /// </summary>
        /// <param name="request">A <see cref="ReceiverChangeRequest{IReceiverOperation}"/> instance containing event data</param>
        /// <param name="denied">A <see cref="bool"/> indicating the outcome of the request</param>
        private void OperationRequestResolved(ReceiverChangeRequest<IReceiverOperation> request, bool denied)
        {
            try
            {
                if ((request.RequestorClient == internalClient) && (denied == false))
                {
                    OnEpochDataReady();
                }
            }
            catch (Exception caught)
            {
                Log.Instance(this).ErrorFormat(Messages.TG147 + caught.Message, ConnectionId, caught);
            }
        }

        /// <summary>
        /// A protected event handler for operational changes
        /// </summary>
        /// <param name="request">A <see cref="ReceiverChangeRequest{IReceiverOperation}"/> instance containing event data</param>
        private void OperationRequestHeld(ReceiverChangeRequest<IReceiverOperation> request)
        {
            // The held operation is kept for ReleaseOperationHold. The flag tells the client
            // whether it started the operation itself.
            _operationChangeRequest = request;
            OnOperationStarted(request.Target, (request.RequestorClient == internalClient));
        }
        /// <summary>
        /// A protected event handler for configuration requests
        /// </summary>
        /// <param name="request">A <see cref="ReceiverChangeRequest{IReceiverOperation}"/> instance containing event data</param>
        private void OperationRequestChanged(ReceiverChangeRequest<IReceiverOperation> request)
        {
            // A completed operation clears the hold so that a later release refers to no stale
            // request.
            _operationChangeRequest = null;
            OnOperationCompleted(request.Target, (request.RequestorClient == internalClient));
        }
        /// <summary>
        /// An event handler for <see cref="IShareableWrapper"/> ConnectionAcquired events
        /// </summary>
        /// <param name="client">The <see cref="IGNSSEngineClient"/> that sent the event</param>
        /// <param name="config">An <see cref="SendData.IReceiverConfiguration"/> instance representing the <see cref="IGNSSEngineClient"/> configuration</param>
        /// <param name="claimOperation">A <see cref="bool"/> indicating if the client should claim operation control</param>
        private void OnConnectionAcquired(IGNSSEngineClient client, SendData.IReceiverConfiguration config, bool claimOperation)
        {
            try
            {
                var logger = Log.Instance(this);
                logger.DebugFormat(Messages.TG265, ConnectionId, client, config, claimOperation);
                // The event is raised for every client of the shared engine. Only the one named in
                // it proceeds.
                if (client != internalClient)
                {
                    return;
                }
                logger.DebugFormat(Messages.TG223, ConnectionId);
                // State is refreshed from the engine before the configuration is applied and then
                // changed. Without this, the client would receive stale cached values.
                RefreshFromEngine();
                var cloned = (SendData.IReceiverConfiguration)((ICloneable)config).Clone();
                logger.DebugFormat(Messages.TG244, ConnectionId);
                OnConfigurationApplied(cloned);
                OnConfigurationChanged(cloned);
                // Only a client taking operation control republishes connection info, hardware
                // status and RTX subscription status.
                if (claimOperation)
                {
                    logger.DebugFormat(Messages.TG261, ConnectionId);
                    PublishConnected(ReceiverInfo, ReceiverCapabilities);
                    PublishHardwareStatusReceived(HardwareStatus);
                    PublishRTXSubscriptionStatusReceived(RTXSubscriptionStatus);
                }
            }
            catch (Exception caught)
            {
                Log.Instance(this).ErrorFormat(Messages.TG147 + caught.Message, ConnectionId, caught);
            }
        }

        #endregion

        #region Property Implementation

        /// <summary>
        /// Gets or sets an <see cref="SendData.IReceiverConfiguration"/> instance representing the receiver configuration
        /// </summary>
        public override SendData.IReceiverConfiguration ReceiverConfiguration
        {
            get => base.ReceiverConfiguration;
            set
            {
                // Null is rejected here. Other failures inside SetStoredConfiguration are logged,
                // not thrown.
                if (value == null)
                {
                    throw new ArgumentNullException(Messages.TG130);
                }
                SetStoredConfiguration(value);
            }
        }
        /// <summary>
        /// Gets the connection ID
        /// </summary>
        public int ConnectionId
        {
            get;
            private set;
        }
        /// <summary>
        /// Gets the connection owning this instance
        /// </summary>
        protected override IGNSSEngineCore Engine => engine;
        /// <summary>
        /// Gets the multi-Hz position frequency requested by clients of the connection
        /// </summary>
        private SendData.Types.PositionFrequencyType internalMultiHzPositionFrequency
        {
            get => _multiHzPositionFrequency;
            set => _multiHzPositionFrequency = value;
        }

        #endregion
    }
}
