/*
 * Connects a client to a GNSS receiver through a network service and keeps a local copy of the
 * receiver's state and events. Connect opens the service connection and sends a ping and an
 * authorization request. It then blocks until a reply or a teardown releases the wait, and on
 * success sends the pending configuration and a receiver connect request. Incoming bytes are
 * framed into packets: system packets are handled on the receiving thread, while GNSS packets go
 * onto a work queue whose handlers cache the latest value in a property and raise the matching
 * event through a Publish method. An idle timer sends a ping, and a second timer turns a missing
 * reply into a timeout error. Service errors move the connection state to Disconnecting and start
 * a teardown that closes the connection, stops both timers and drops the framer and queue.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using Brimeto.GNSSDirect.Internal;
using Brimeto.Logging;
using Brimeto.PacificBay.Connections.Core;
using Brimeto.PacificBay.Connections.Network;
using Brimeto.PacificBay.Core;

namespace Brimeto.GNSSDirect.Internal
{
    /// <summary>
    /// Serves three roles at once: commands and cached state for callers, Publish methods that
    /// raise the events, and the service connection handling. Disconnect, Reset, PowerDown,
    /// InstallOption and the Configuration setter gate on HasAuthorization. HasAuthorization is set
    /// only by an authorization reply from the service. ApplyNMEAOutputSettings gates on
    /// IsConnected instead.
    /// </summary>
    internal class NetworkGNSSEngine : IGNSSEngineInternal, IGNSSEnginePublish, IGNSSEngineConnection
    {
        /// <summary>
        /// Milliseconds of reported idleness before a ping is sent. The timer is created one-shot,
        /// with a period of -1.
        /// </summary>
        private const long _idleTimerInterval = 10000L;
        /// <summary>
        /// Milliseconds allowed for a ping response before OnPingResponseExpired reports a Timeout
        /// service error.
        /// </summary>
        private const long _pingResponseTimerInterval = 10000L;
        /// <summary>
        /// Passed to WaitOne as the timeout. A value of -1 gives the authorization wait in
        /// InternalConnect no time limit, so it ends only when the event is set.
        /// </summary>
        private const int _maximumResponseInterval = -1;
        private AuthorizationResponse _authorizationResponse;
        /// <summary>
        /// Runs the GNSS packet handlers off the receiving thread. It is created on connect and set
        /// to null on teardown, after which HandlePacketData drops GNSS packets.
        /// </summary>
        private WorkQueue _dataObjectQueue;
        /// <summary>
        /// Non-null from just before Open until teardown. OnDisconnectFromService swaps it to null
        /// under _disconnectAccess, so only one caller closes it.
        /// </summary>
        private IConnection _serviceConnection;
        /// <summary>
        /// Starts as Connecting even before any Connect call, because Connecting is the enum's
        /// first member and so the field's default. Connected is set only when the receiver's
        /// Connected packet is handled.
        /// </summary>
        private NetworkGNSSEngine.ConnectionState _receiverConnectionState;
        /// <summary>
        /// Credentials sent in the authorization request on every connect.
        /// </summary>
        private AuthorizationInfo _pendingAuthorizationInfo;
        private Timer _idleTimer;
        private Timer _pingResponseTimer;
        /// <summary>
        /// Holds the configuration and changeset from the latest ConfigurationChanging packet until
        /// ConfigurationChanged or ConfigurationChangeDenied clears them.
        /// </summary>
        private ReceiverConfiguration _receivedConfiguration;
        private ReceiverConfigurationChangeset _receivedConfigurationChanges;
        /// <summary>
        /// The configuration the caller last asked for, or the last one the service confirmed. It
        /// is resent after authorization on each connect and used to describe a denied change.
        /// </summary>
        private ReceiverConfiguration _requestedConfiguration;
        /// <summary>
        /// Created per connect. It is set by the authorization reply, by ReleaseWaitingResponses or
        /// by teardown, which wakes InternalConnect.
        /// </summary>
        private EventWaitHandle _authorizeEvent;
        /// <summary>
        /// The value the Configuration getter returns. Only a ConfigurationChanged packet replaces
        /// it, so a value set through the property does not appear in the getter until the service
        /// confirms it.
        /// </summary>
        private ReceiverConfiguration _cachedConfiguration;
        /// <summary>
        /// _disconnectAccess guards the connection swap, and _idleAccess and _pingResponseAccess
        /// guard their timer fields. Where both timer locks are held at once, _pingResponseAccess
        /// is taken first and _idleAccess inside it.
        /// </summary>
        private object _disconnectAccess;
        private object _idleAccess;
        private object _pingResponseAccess;
        /// <summary>
        /// True only after the receiver's Connected packet. An authorized service link alone does
        /// not make it true.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return this._receiverConnectionState == NetworkGNSSEngine.ConnectionState.Connected;
            }
        }
        /// <summary>
        /// Details through RTXSubscriptionStatus hold the latest value received for each kind of
        /// data. ResetDataForConnect sets them all to null after each granted authorization.
        /// </summary>
        public virtual ReceiverDetails Details { get; set; }
        public virtual HardwareStatus HardwareStatus { get; set; }
        public virtual WeekTime WeekTime { get; set; }
        public virtual TrackingState TrackingState { get; set; }
        public virtual PositionSolution PositionSolution { get; set; }
        public virtual RTCStatus RTCStatus { get; set; }
        public virtual RTCStatusInternet InternetStatus { get; set; }
        public virtual RTCStatusOmniSTAR OmniSTARStatus { get; set; }
        public virtual RTCStatusSBAS SBASStatus { get; set; }
        public virtual RTCStatusITRFEpoch ITRFEpochStatus { get; set; }
        public virtual RTXSubscriptionStatus RTXSubscriptionStatus { get; set; }
        /// <summary>
        /// Before authorization, setting only stores the value, and InternalConnect sends it once
        /// authorization is granted. With authorization, the value is sent first and stored as
        /// requested only if sending did not throw. The getter keeps returning the cached
        /// configuration until the service confirms with ConfigurationChanged.
        /// </summary>
        public virtual ReceiverConfiguration Configuration
        {
            get
            {
                return this._cachedConfiguration;
            }
            set
            {
                if (!this.HasAuthorization)
                {
                    this._requestedConfiguration = value;
                    return;
                }
                try
                {
                    Log.Instance<NetworkGNSSEngine>(this).Debug("Receiver Configuration change request");
                    // With no connection the send is skipped silently, but the value is still
                    // stored as requested.
                    this._serviceConnection?.SendData(PacketConverter.ToPacket(value));
                    this._requestedConfiguration = value;
                }
                catch (Exception ex)
                {
                    Log.Instance<NetworkGNSSEngine>(this).Error(ex.Message, ex);
                    throw;
                }
            }
        }
        /// <summary>
        /// Each event is raised only through its Publish method below.
        /// </summary>
        public virtual event Action<ServiceError> ServiceErrorOccurred;
        public virtual event Action<ReceiverDetails> Connected;
        public virtual event Action<ReceiverDisconnect> Disconnected;
        public virtual event Action<ReceiverConnectFailed> ConnectFailed;
        public virtual event Action<HardwareStatus> HardwareStatusReceived;
        public virtual event Action<WeekTime> WeekTimeReceived;
        public virtual event Action<TrackingState> TrackingStateReceived;
        public virtual event Action<PositionSolution> PositionSolutionReceived;
        public virtual event Action<RTCStatus> RTCStatusReceived;
        public virtual event Action<RTCStatusInternet> InternetStatusReceived;
        public virtual event Action<RTCStatusOmniSTAR> OmniSTARStatusReceived;
        public virtual event Action<RTCStatusSBAS> SBASStatusReceived;
        public virtual event Action<RTCStatusITRFEpoch> ITRFEpochStatusReceived;
        public virtual event Action<RTXSubscriptionStatus> RTXSubscriptionStatusReceived;
        public virtual event Action<ReceiverConfigurationChanging> ConfigurationChanging;
        public virtual event Action<ReceiverConfigurationChanged> ConfigurationChanged;
        public virtual event Action<ReceiverConfigurationDenied> ConfigurationChangeDenied;
        public virtual event Action<ReceiverOperationOccurring> OperationOccurring;
        public virtual event Action<ReceiverOperationOccurred> OperationOccurred;
        public virtual event Action<ReceiverOperationDenied> OperationRequestDenied;
        /// <summary>
        /// Cleared at the start of each connect and set only from an authorization reply. Teardown
        /// does not clear it, so after a disconnect the commands pass this gate and then throw "Not
        /// connected".
        /// </summary>
        private bool HasAuthorization { get; set; }
        /// <summary>
        /// Reassembles packets from the byte stream. It is null while disconnected, which makes
        /// OnDataReceived drop incoming bytes.
        /// </summary>
        private PacketFramer Framer { get; set; }
        /// <summary>
        /// Requested and cached configuration start as the same empty configuration, so the first
        /// connect sends that empty configuration as the pending one.
        /// </summary>
        public NetworkGNSSEngine(AuthorizationInfo authorizationInfo)
        {
            this._disconnectAccess = new object();
            this._idleAccess = new object();
            this._pingResponseAccess = new object();
            this._pendingAuthorizationInfo = authorizationInfo;
            this.HasAuthorization = false;
            this.Framer = null;
            this._requestedConfiguration = this._cachedConfiguration = new ReceiverConfiguration();
        }
        /// <summary>
        /// Blocks the caller until the authorization wait ends, because InternalConnect waits with
        /// no time limit. The internal overload that takes an IConnection skips the
        /// already-connected check.
        /// </summary>
        public void Connect(Uri serviceLocation, Uri connectionDetails)
        {
            if (serviceLocation == null)
                throw new ArgumentNullException("Service location");
            if (connectionDetails == null)
                throw new ArgumentNullException("Connection details");
            // Only a live service connection blocks a new connect. After teardown the field is
            // null again, so Connect can be called once more.
            if (this._serviceConnection != null)
                throw new InvalidOperationException("GNSSEngine is already connected");
            this.InternalConnect(serviceLocation, connectionDetails, (IConnection)new NetworkConnection(serviceLocation));
        }
        /// <summary>
        /// Only the overload that takes both a service location and connection details is
        /// supported.
        /// </summary>
        public virtual void Connect(Uri serviceLocation)
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// Without authorization, CheckAuthorization raises a NotAuthorized service error and the
        /// link is torn down at once on this thread. With authorization, only a DisconnectRequest
        /// is sent. The teardown and the Disconnected event are then driven by a Disconnected
        /// packet from the service, if one arrives.
        /// </summary>
        public virtual void Disconnect()
        {
            try
            {
                if (!this.CheckAuthorization())
                {
                    this.DisconnectFromService();
                }
                else
                {
                    Log.Instance<NetworkGNSSEngine>(this).Debug("Disconnecting from receiver...");
                    if (this._serviceConnection == null)
                        throw new InvalidOperationException("Not connected");
                    this._serviceConnection.SendData(PacketConverter.ToPacket(GNSSPacketID.DisconnectRequest));
                }
            }
            catch (Exception ex)
            {
                Log.Instance<NetworkGNSSEngine>(this).Error(ex.Message, ex);
                throw;
            }
        }
        /// <summary>
        /// Reset, PowerDown and InstallOption share one pattern. Without authorization, a
        /// NotAuthorized service error is raised and the call returns without throwing. With
        /// authorization but no connection, the call throws. Any exception is logged and rethrown.
        /// </summary>
        public virtual void Reset()
        {
            try
            {
                if (!this.CheckAuthorization())
                    return;
                Log.Instance<NetworkGNSSEngine>(this).Debug("Resetting receiver...");
                if (this._serviceConnection == null)
                    throw new InvalidOperationException("Not connected");
                this._serviceConnection.SendData(PacketConverter.ToPacket(GNSSPacketID.ResetRequest));
            }
            catch (Exception ex)
            {
                Log.Instance<NetworkGNSSEngine>(this).Error(ex.Message, ex);
                throw;
            }
        }
        public virtual void PowerDown()
        {
            try
            {
                if (!this.CheckAuthorization())
                    return;
                Log.Instance<NetworkGNSSEngine>(this).Debug("Powering down the receiver...");
                if (this._serviceConnection == null)
                    throw new InvalidOperationException("Not connected");
                this._serviceConnection.SendData(PacketConverter.ToPacket(GNSSPacketID.PowerDownRequest));
            }
            catch (Exception ex)
            {
                Log.Instance<NetworkGNSSEngine>(this).Error(ex.Message, ex);
                throw;
            }
        }
        public virtual void InstallOption(string optionKey)
        {
            try
            {
                if (!this.CheckAuthorization())
                    return;
                Log.Instance<NetworkGNSSEngine>(this).Debug("Installing receiver option...");
                if (this._serviceConnection == null)
                    throw new InvalidOperationException("Not connected");
                this._serviceConnection.SendData(PacketConverter.ToPacket(new InstallOptionRequest(optionKey)));
            }
            catch (Exception ex)
            {
                Log.Instance<NetworkGNSSEngine>(this).Error(ex.Message, ex);
                throw;
            }
        }
        /// <summary>
        /// Unlike the other commands, this checks IsConnected. It returns silently, raising no
        /// service error, until the receiver's Connected packet has been handled.
        /// </summary>
        public virtual void ApplyNMEAOutputSettings(NMEAOutputSettings nmeaOutputSettings)
        {
            try
            {
                if (!this.IsConnected)
                    return;
                Log.Instance<NetworkGNSSEngine>(this).Debug("Applying NMEA output settings...");
                if (this._serviceConnection == null)
                    throw new InvalidOperationException("Not connected");
                this._serviceConnection.SendData(PacketConverter.ToPacket(new ApplyNMEAOutputSettingsRequest(nmeaOutputSettings)));
            }
            catch (Exception ex)
            {
                Log.Instance<NetworkGNSSEngine>(this).Error(ex.Message, ex);
                throw;
            }
        }
        /// <summary>
        /// Each Publish method drops a null payload. It copies the event delegate to a local before
        /// the null check, so a handler removed on another thread between the check and the call
        /// cannot cause a null reference.
        /// </summary>
        public void PublishServiceErrorOccurred(ServiceError serviceError)
        {
            if (serviceError == null)
                return;
            Action<ServiceError> serviceErrorOccurred = this.ServiceErrorOccurred;
            if (serviceErrorOccurred == null)
                return;
            serviceErrorOccurred(serviceError);
        }
        public void PublishConnected(ReceiverDetails details)
        {
            if (details == null)
                return;
            Action<ReceiverDetails> connected = this.Connected;
            if (connected == null)
                return;
            connected(details);
        }
        /// <summary>
        /// Unlike the other Publish methods, this one and PublishConnectFailed raise their event
        /// even with a null argument.
        /// </summary>
        public void PublishDisconnected(ReceiverDisconnect reason)
        {
            Action<ReceiverDisconnect> disconnected = this.Disconnected;
            if (disconnected == null)
                return;
            disconnected(reason);
        }
        public void PublishConnectFailed(ReceiverConnectFailed failure)
        {
            Action<ReceiverConnectFailed> connectFailed = this.ConnectFailed;
            if (connectFailed == null)
                return;
            connectFailed(failure);
        }
        public void PublishHardwareStatusReceived(HardwareStatus hardwareStatus)
        {
            if (hardwareStatus == null)
                return;
            Action<HardwareStatus> statusReceived = this.HardwareStatusReceived;
            if (statusReceived == null)
                return;
            statusReceived(hardwareStatus);
        }
        public void PublishWeekTimeReceived(WeekTime weekTime)
        {
            if (weekTime == null)
                return;
            Action<WeekTime> weekTimeReceived = this.WeekTimeReceived;
            if (weekTimeReceived == null)
                return;
            weekTimeReceived(weekTime);
        }
        public void PublishTrackingStateReceived(TrackingState trackingState)
        {
            if (trackingState == null)
                return;
            Action<TrackingState> stateReceived = this.TrackingStateReceived;
            if (stateReceived == null)
                return;
            stateReceived(trackingState);
        }
        public void PublishPositionSolutionReceived(PositionSolution posvel)
        {
            if (posvel == null)
                return;
            Action<PositionSolution> solutionReceived = this.PositionSolutionReceived;
            if (solutionReceived == null)
                return;
            solutionReceived(posvel);
        }
        public void PublishRTCStatusReceived(RTCStatus rtcStatus)
        {
            if (rtcStatus == null)
                return;
            Action<RTCStatus> statusReceived = this.RTCStatusReceived;
            if (statusReceived == null)
                return;
            statusReceived(rtcStatus);
        }
        public void PublishInternetStatusReceived(RTCStatusInternet internetStatus)
        {
            if (internetStatus == null)
                return;
            Action<RTCStatusInternet> statusReceived = this.InternetStatusReceived;
            if (statusReceived == null)
                return;
            statusReceived(internetStatus);
        }
        public void PublishOmniSTARStatusReceived(RTCStatusOmniSTAR omniSTARStatus)
        {
            if (omniSTARStatus == null)
                return;
            Action<RTCStatusOmniSTAR> statusReceived = this.OmniSTARStatusReceived;
            if (statusReceived == null)
                return;
            statusReceived(omniSTARStatus);
        }
        public void PublishSBASStatusReceived(RTCStatusSBAS sbasStatus)
        {
            if (sbasStatus == null)
                return;
            Action<RTCStatusSBAS> statusReceived = this.SBASStatusReceived;
            if (statusReceived == null)
                return;
            statusReceived(sbasStatus);
        }
        public void PublishITRFEpochStatusReceived(RTCStatusITRFEpoch epochStatus)
        {
            if (epochStatus == null)
                return;
            Action<RTCStatusITRFEpoch> statusReceived = this.ITRFEpochStatusReceived;
            if (statusReceived == null)
                return;
            statusReceived(epochStatus);
        }
        public void PublishRTXSubscriptionStatusReceived(RTXSubscriptionStatus rtxSubscriptionStatus)
        {
            if (rtxSubscriptionStatus == null)
                return;
            Action<RTXSubscriptionStatus> statusReceived = this.RTXSubscriptionStatusReceived;
            if (statusReceived == null)
                return;
            statusReceived(rtxSubscriptionStatus);
        }
        public void PublishConfigurationChanging(ReceiverConfigurationChanging destination)
        {
            if (destination == null)
                return;
            Action<ReceiverConfigurationChanging> configurationChanging = this.ConfigurationChanging;
            if (configurationChanging == null)
                return;
            configurationChanging(destination);
        }
        public void PublishConfigurationChanged(ReceiverConfigurationChanged current)
        {
            if (current == null)
                return;
            Action<ReceiverConfigurationChanged> configurationChanged = this.ConfigurationChanged;
            if (configurationChanged == null)
                return;
            configurationChanged(current);
        }
        public void PublishConfigurationChangeDenied(ReceiverConfigurationDenied denial)
        {
            if (denial == null)
                return;
            Action<ReceiverConfigurationDenied> configurationChangeDenied = this.ConfigurationChangeDenied;
            if (configurationChangeDenied == null)
                return;
            configurationChangeDenied(denial);
        }
        public void PublishOperationOccurring(ReceiverOperationOccurring occurring)
        {
            if (occurring == null)
                return;
            Action<ReceiverOperationOccurring> operationOccurring = this.OperationOccurring;
            if (operationOccurring == null)
                return;
            operationOccurring(occurring);
        }
        public void PublishOperationOccurred(ReceiverOperationOccurred occurred)
        {
            if (occurred == null)
                return;
            Action<ReceiverOperationOccurred> operationOccurred = this.OperationOccurred;
            if (operationOccurred == null)
                return;
            operationOccurred(occurred);
        }
        public void PublishOperationRequestDenied(ReceiverOperationDenied denied)
        {
            if (denied == null)
                return;
            Action<ReceiverOperationDenied> operationRequestDenied = this.OperationRequestDenied;
            if (operationRequestDenied == null)
                return;
            operationRequestDenied(denied);
        }
        /// <summary>
        /// Teardown can be called any number of times. The swap under _disconnectAccess lets only
        /// the first caller see a non-null connection, and later or concurrent callers return at
        /// once. The state becomes Disconnected only on that first path, and no Disconnected or
        /// ConnectFailed event is raised here.
        /// </summary>
        public virtual void OnDisconnectFromService()
        {
            IConnection serviceConnection = null;
            lock (this._disconnectAccess)
            {
                serviceConnection = this._serviceConnection;
                this._serviceConnection = null;
            }
            if (serviceConnection == null)
                return;
            Log.Instance<NetworkGNSSEngine>(this).Debug("Disconnecting from the service...");
            // Handlers are removed before Close, so no further data, status or end-of-connection
            // callbacks reach this instance.
            serviceConnection.EndOfConnection -= new ProtectedEventHandler<bool>(this.OnEndOfConnection);
            serviceConnection.StatusChanged -= new ProtectedEventHandler<ConnectionStatus>(this.OnStatusChanged);
            serviceConnection.DataReceived -= new ProtectedEventHandler<byte>(this.OnDataReceived);
            serviceConnection.Close();
            // Setting the authorization event wakes InternalConnect if it is still blocked waiting
            // for a reply. InternalConnect then finds no authorization and disconnects again,
            // which does nothing by then.
            EventWaitHandle authorizeEvent = this._authorizeEvent;
            this._authorizeEvent = null;
            if (authorizeEvent != null)
            {
                authorizeEvent.Set();
                authorizeEvent.Close();
            }
            this.StopIdleTimer();
            this.StopPingResponseTimer();
            // With the queue gone, HandlePacketData ignores further GNSS packets. With the framer
            // gone, OnDataReceived drops further bytes.
            this._dataObjectQueue = null;
            PacketFramer framer = this.Framer;
            this.Framer = null;
            if (framer != null)
                framer.Dispose();
            Log.Instance<NetworkGNSSEngine>(this).Debug("Disconnected from the service.");
            this._receiverConnectionState = NetworkGNSSEngine.ConnectionState.Disconnected;
        }
        /// <summary>
        /// Tears the link down like a local disconnect and raises no Disconnected event.
        /// </summary>
        public void Dispose()
        {
            Log.Instance<NetworkGNSSEngine>(this).Trace("[NetworkGNSSEngine] Dispose called");
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
        protected virtual void Dispose(bool disposing)
        {
            this.OnDisconnectFromService();
        }
        internal void Connect(Uri serviceLocation, Uri connectionDetails, IConnection serviceConnection)
        {
            if (serviceLocation == null)
                throw new ArgumentNullException("Service location");
            if (connectionDetails == null)
                throw new ArgumentNullException("Connection details");
            if (serviceConnection == null)
                throw new ArgumentNullException("Service connection");
            this.InternalConnect(serviceLocation, connectionDetails, serviceConnection);
        }
        private void DisconnectFromService()
        {
            this.OnDisconnectFromService();
        }
        /// <summary>
        /// The teardown runs on a thread-pool thread, so the caller returns at once. Disconnected
        /// is raised on that thread only after the teardown has finished.
        /// </summary>
        private void DisconnectFromService(ReceiverDisconnect reason)
        {
            ThreadPool.QueueUserWorkItem((WaitCallback)(o =>
           {
               this.OnDisconnectFromService();
               this.PublishDisconnected(reason);
           }));
        }
        /// <summary>
        /// Same as the overload above, but raises ConnectFailed after the teardown instead of
        /// Disconnected.
        /// </summary>
        private void DisconnectFromService(ReceiverConnectFailed reason)
        {
            ThreadPool.QueueUserWorkItem((WaitCallback)(o =>
           {
               this.OnDisconnectFromService();
               this.PublishConnectFailed(reason);
           }));
        }
        /// <summary>
        /// A timeout is only logged. Callers read state such as HasAuthorization afterwards to
        /// judge the outcome.
        /// </summary>
        private void WaitForResponse(EventWaitHandle eventHandle, int waitTimeMS)
        {
            if (eventHandle.WaitOne(waitTimeMS, false))
                return;
            Log.Instance<NetworkGNSSEngine>(this).Debug("A response from the service to fulfil this request, timed out.");
        }
        /// <summary>
        /// Every false result also raises a NotAuthorized service error, which leads to a teardown.
        /// </summary>
        private bool CheckAuthorization()
        {
            if (!this.HasAuthorization)
                this.OnServiceErrorOccurred(ServiceErrorType.NotAuthorized);
            return this.HasAuthorization;
        }
        /// <summary>
        /// Dispatches one complete packet. Ping, ping response and authorization replies are
        /// handled here, on the thread that delivered the bytes. GNSS packets are wrapped in
        /// actions and handled later on the work queue. Exceptions are logged and not rethrown.
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope")]
        private void HandlePacketData(int packetID, byte packetVersion, byte[] packetData)
        {
            try
            {
                Log.Instance<NetworkGNSSEngine>(this).TraceFormat("HandlePacketData called packet id: {0} (System) {1} (GNSS)", (SystemPacketID)this.Framer.PacketID, (GNSSPacketID)this.Framer.PacketID);
                // isSystemPacket is set when packetID matches a system id. In that case the GNSS switch
                // is skipped, so any id that both enums share is always treated as a system
                // packet.
                bool isSystemPacket = true;
                switch ((SystemPacketID)packetID)
                {
                    case SystemPacketID.Ping:
                        this.HandlePing();
                        break;
                    case SystemPacketID.PingResponse:
                        this.HandlePingResponse();
                        break;
                    case SystemPacketID.UnauthorizedAccessResponse:
                        this.HandleDataObject(SystemPacketID.UnauthorizedAccessResponse);
                        break;
                    case SystemPacketID.AuthorizationResponse:
                        this.HandleDataObject(PacketConverter.ToAuthorizationResponse(packetData));
                        break;
                    case SystemPacketID.None:
                        break;
                    default:
                        isSystemPacket = false;
                        break;
                }
                // After teardown the queue is null, and GNSS packets are dropped here.
                if (isSystemPacket || this._dataObjectQueue == null)
                    return;
                switch ((GNSSPacketID)packetID)
                {
                    case GNSSPacketID.Connected:
                        // Each lambda captures packetData, so parsing happens when the queue runs
                        // the action, not while the bytes are being received.
                        this._dataObjectQueue.Enqueue((Action)(() => this.HandleDataObject(PacketConverter.ToConnected(packetData))));
                        break;
                    case GNSSPacketID.ConnectFailed:
                        this._dataObjectQueue.Enqueue((Action)(() => this.HandleDataObject(PacketConverter.ToReceiverConnectFailed(packetData))));
                        break;
                    // The payload goes to the virtual HandleUserPermissionRequest, which does
                    // nothing in this class.
                    case GNSSPacketID.UserPermissionRequest:
                        this._dataObjectQueue.Enqueue((Action)(() => this.HandleUserPermissionRequest(packetData)));
                        break;
                    // The ConfigurationChanging payload carries the attempted configuration.
                    // ConfigurationChanged and ConfigurationChangeDenied are handled from the
                    // packet id alone, without reading packetData.
                    case GNSSPacketID.ConfigurationChanging:
                        this._dataObjectQueue.Enqueue((Action)(() => this.HandleDataObject(PacketConverter.ToReceiverConfiguration(packetData))));
                        break;
                    case GNSSPacketID.ConfigurationChanged:
                        this._dataObjectQueue.Enqueue((Action)(() => this.HandleDataObject(GNSSPacketID.ConfigurationChanged)));
                        break;
                    case GNSSPacketID.ConfigurationChangeDenied:
                        this._dataObjectQueue.Enqueue((Action)(() => this.HandleDataObject(GNSSPacketID.ConfigurationChangeDenied)));
                        break;
                    case GNSSPacketID.OperationOccurring:
                        this._dataObjectQueue.Enqueue((Action)(() => this.HandleDataObject(PacketConverter.ToOperationOccurring(packetData))));
                        break;
                    case GNSSPacketID.OperationOccurred:
                        this._dataObjectQueue.Enqueue((Action)(() => this.HandleDataObject(PacketConverter.ToOperationOccurred(packetData))));
                        break;
                    case GNSSPacketID.OperationRequestDenied:
                        this._dataObjectQueue.Enqueue((Action)(() => this.HandleDataObject(GNSSPacketID.OperationRequestDenied)));
                        break;
                    case GNSSPacketID.Disconnected:
                        this._dataObjectQueue.Enqueue((Action)(() => this.HandleDataObject(PacketConverter.ToReceiverDisconnect(packetData))));
                        break;
                    case GNSSPacketID.HardwareStatusReceived:
                        this._dataObjectQueue.Enqueue((Action)(() => this.OnHardwareStatusReceived(PacketConverter.ToHardwareStatus(packetData))));
                        break;
                    case GNSSPacketID.WeekTimeReceived:
                        this._dataObjectQueue.Enqueue((Action)(() => this.OnWeekTimeReceived(PacketConverter.ToWeekTime(packetData))));
                        break;
                    case GNSSPacketID.TrackingStateReceived:
                        this._dataObjectQueue.Enqueue((Action)(() => this.OnTrackingStateReceived(PacketConverter.ToTrackingState(packetData))));
                        break;
                    case GNSSPacketID.PositionSolutionReceived:
                        this._dataObjectQueue.Enqueue((Action)(() => this.OnPositionSolutionReceived(PacketConverter.ToPositionSolution(packetData))));
                        break;
                    case GNSSPacketID.RTCStatusReceived:
                        this._dataObjectQueue.Enqueue((Action)(() => this.OnRTCStatusReceived(PacketConverter.ToRTCStatus(packetData))));
                        break;
                    case GNSSPacketID.InternetStatusReceived:
                        this._dataObjectQueue.Enqueue((Action)(() => this.OnInternetStatusReceived(PacketConverter.ToInternetStatus(packetData))));
                        break;
                    case GNSSPacketID.SBASStatusReceived:
                        this._dataObjectQueue.Enqueue((Action)(() => this.OnSBASStatusReceived(PacketConverter.ToSBASStatus(packetData))));
                        break;
                    case GNSSPacketID.OmniSTARStatusReceived:
                        this._dataObjectQueue.Enqueue((Action)(() => this.OnOmniSTARStatusReceived(PacketConverter.ToOmniSTARStatus(packetData))));
                        break;
                    case GNSSPacketID.ITRFEpochStatusReceived:
                        this._dataObjectQueue.Enqueue((Action)(() => this.OnITRFEpochStatusReceived(PacketConverter.ToITRFEpochStatus(packetData))));
                        break;
                    case GNSSPacketID.RTXSubscriptionStatusReceived:
                        this._dataObjectQueue.Enqueue((Action)(() => this.OnRTXSubscriptionStatusReceived(PacketConverter.ToRTXSubscriptionStatus(packetData))));
                        break;
                    default:
                        Log.Instance<NetworkGNSSEngine>(this).ErrorFormat("Unknown packet id: {0}", this.Framer.PacketID);
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.Instance<NetworkGNSSEngine>(this).Error(ex.Message, ex);
            }
        }
        /// <summary>
        /// Empty here. A derived class can override it to act on the raw payload.
        /// </summary>
        protected virtual void HandleUserPermissionRequest(byte[] packetData)
        {
        }
        /// <summary>
        /// The only place the state becomes Connected.
        /// </summary>
        private void OnConnected(ReceiverDetails details)
        {
            this.Details = details;
            this._receiverConnectionState = NetworkGNSSEngine.ConnectionState.Connected;
            this.PublishConnected(details);
        }
        /// <summary>
        /// Only the first disconnect or connect failure for a connection proceeds. Once the state
        /// is Disconnecting or Disconnected, repeats are ignored, so only one teardown and one
        /// event are queued.
        /// </summary>
        private void OnDisconnected(ReceiverDisconnect reason)
        {
            if (this._receiverConnectionState == NetworkGNSSEngine.ConnectionState.Disconnecting || this._receiverConnectionState == NetworkGNSSEngine.ConnectionState.Disconnected)
                return;
            this._receiverConnectionState = NetworkGNSSEngine.ConnectionState.Disconnecting;
            Log.Instance<NetworkGNSSEngine>(this).Debug("Disconnecting from the service due to the receiver being disconnected.");
            this.DisconnectFromService(reason);
        }
        /// <summary>
        /// Uses the same guard as OnDisconnected, but the queued teardown is followed by
        /// ConnectFailed instead of Disconnected.
        /// </summary>
        private void OnConnectFailed(ReceiverConnectFailed reason)
        {
            if (this._receiverConnectionState == NetworkGNSSEngine.ConnectionState.Disconnecting || this._receiverConnectionState == NetworkGNSSEngine.ConnectionState.Disconnected)
                return;
            this._receiverConnectionState = NetworkGNSSEngine.ConnectionState.Disconnecting;
            Log.Instance<NetworkGNSSEngine>(this).Debug("Disconnecting from the service due to a failure to connect to the receiver.");
            this.DisconnectFromService(reason);
        }
        /// <summary>
        /// Each On...Received method stores the value in its property before raising the event, so
        /// handlers that read the property see the new value.
        /// </summary>
        private void OnHardwareStatusReceived(HardwareStatus hardwareStatus)
        {
            this.HardwareStatus = hardwareStatus;
            this.PublishHardwareStatusReceived(hardwareStatus);
        }
        private void OnWeekTimeReceived(WeekTime weekTime)
        {
            this.WeekTime = weekTime;
            this.PublishWeekTimeReceived(weekTime);
        }
        private void OnTrackingStateReceived(TrackingState trackingState)
        {
            this.TrackingState = trackingState;
            this.PublishTrackingStateReceived(trackingState);
        }
        private void OnPositionSolutionReceived(PositionSolution positionSolution)
        {
            this.PositionSolution = positionSolution;
            this.PublishPositionSolutionReceived(positionSolution);
        }
        private void OnRTCStatusReceived(RTCStatus rtcStatus)
        {
            this.RTCStatus = rtcStatus;
            this.PublishRTCStatusReceived(rtcStatus);
        }
        private void OnInternetStatusReceived(RTCStatusInternet internetStatus)
        {
            this.InternetStatus = internetStatus;
            this.PublishInternetStatusReceived(internetStatus);
        }
        private void OnOmniSTARStatusReceived(RTCStatusOmniSTAR omnistarStatus)
        {
            this.OmniSTARStatus = omnistarStatus;
            this.PublishOmniSTARStatusReceived(omnistarStatus);
        }
        private void OnSBASStatusReceived(RTCStatusSBAS sbasStatus)
        {
            this.SBASStatus = sbasStatus;
            this.PublishSBASStatusReceived(sbasStatus);
        }
        private void OnITRFEpochStatusReceived(RTCStatusITRFEpoch itrfEpochStatus)
        {
            this.ITRFEpochStatus = itrfEpochStatus;
            this.PublishITRFEpochStatusReceived(itrfEpochStatus);
        }
        private void OnRTXSubscriptionStatusReceived(RTXSubscriptionStatus rtxSubscriptionStatus)
        {
            this.RTXSubscriptionStatus = rtxSubscriptionStatus;
            this.PublishRTXSubscriptionStatusReceived(rtxSubscriptionStatus);
        }
        /// <summary>
        /// Suppresses the event while connected if the attempted configuration equals the cached
        /// one. Before the Connected packet, every ConfigurationChanging is published.
        /// </summary>
        private void OnConfigurationChanging(ReceiverConfigurationChanging destination)
        {
            if (this.IsConnected && Equals(this._cachedConfiguration, destination.Attempted))
                return;
            this.PublishConfigurationChanging(destination);
        }
        /// <summary>
        /// Clears the pending configuration before comparing. The event object was built earlier
        /// and still holds that configuration. If connected and nothing differs from the cache, no
        /// event is raised. Otherwise the cached and requested configurations both take the new
        /// value before the event is raised.
        /// </summary>
        private void OnConfigurationChanged(ReceiverConfigurationChanged changed)
        {
            this._receivedConfiguration = null;
            this._receivedConfigurationChanges = ReceiverConfigurationChangeset.None;
            if (this.IsConnected && Equals(this._cachedConfiguration, changed.Current))
                return;
            this._requestedConfiguration = this._cachedConfiguration = changed.Current;
            this.PublishConfigurationChanged(changed);
        }
        /// <summary>
        /// Clears the pending configuration but leaves the cached and requested configurations
        /// unchanged.
        /// </summary>
        private void OnConfigurationChangeDenied(ReceiverConfigurationDenied denial)
        {
            this._receivedConfiguration = null;
            this._receivedConfigurationChanges = ReceiverConfigurationChangeset.None;
            this.PublishConfigurationChangeDenied(denial);
        }
        private void OnOperationOccurring(ReceiverOperationOccurring occurring)
        {
            this.PublishOperationOccurring(occurring);
        }
        private void OnOperationOccurred(ReceiverOperationOccurred occurred)
        {
            this.PublishOperationOccurred(occurred);
        }
        private void OnOperationRequestDenied(ReceiverOperationDenied denied)
        {
            this.PublishOperationRequestDenied(denied);
        }
        /// <summary>
        /// Bytes arrive one at a time. ReadPacket returns true only when a whole packet has been
        /// assembled, and fills in the id, version and payload. Exceptions are logged and never
        /// reach the connection's event invoker.
        /// </summary>
        private void OnDataReceived(byte data)
        {
            try
            {
                byte[] Data = null;
                ushort PacketID = 0;
                byte PacketVersion = 0;
                // Read once into a local because teardown can set the property to null on another
                // thread.
                PacketFramer framer = this.Framer;
                if (framer == null || !framer.ReadPacket(data, ref PacketID, ref PacketVersion, ref Data))
                    return;
                this.HandlePacketData((int)PacketID, PacketVersion, Data);
            }
            catch (Exception ex)
            {
                Log.Instance<NetworkGNSSEngine>(this).Error(ex.Message, ex);
            }
        }
        /// <summary>
        /// Called after authorization and before the receiver connect request, so values from an
        /// earlier connection are not reported as current.
        /// </summary>
        private void ResetDataForConnect()
        {
            this.Details = null;
            this.HardwareStatus = null;
            this.WeekTime = null;
            this.TrackingState = null;
            this.PositionSolution = null;
            this.RTCStatus = null;
            this.OmniSTARStatus = null;
            this.InternetStatus = null;
            this.SBASStatus = null;
            this.ITRFEpochStatus = null;
            this.RTXSubscriptionStatus = null;
        }
        /// <summary>
        /// Answers the service's ping directly on the receiving thread, without going through the
        /// queue.
        /// </summary>
        private void HandlePing()
        {
            try
            {
                Log.Instance<NetworkGNSSEngine>(this).Debug("Received ping from service, sending ping response...");
                this._serviceConnection?.SendData(PacketConverter.ToPacket(SystemPacketID.PingResponse));
            }
            catch (Exception ex)
            {
                Log.Instance<NetworkGNSSEngine>(this).Error(ex.Message, ex);
            }
        }
        /// <summary>
        /// Any ping response cancels the pending timeout. The reply to the ping sent during connect
        /// arrives when no timer is running, so stopping does nothing then.
        /// </summary>
        private void HandlePingResponse()
        {
            try
            {
                this.StopPingResponseTimer();
                Log.Instance<NetworkGNSSEngine>(this).Debug("Received ping response from service.");
            }
            catch (Exception ex)
            {
                Log.Instance<NetworkGNSSEngine>(this).Error(ex.Message, ex);
            }
        }
        /// <summary>
        /// Only UnauthorizedAccessResponse is acted on. It raises a NotAuthorized service error,
        /// and every path through OnServiceErrorOccurred ends in a teardown.
        /// </summary>
        private void HandleDataObject(SystemPacketID packetID)
        {
            try
            {
                if (packetID != SystemPacketID.UnauthorizedAccessResponse)
                    return;
                Log.Instance<NetworkGNSSEngine>(this).Debug("Unauthorized Access response received.");
                this.OnServiceErrorOccurred(ServiceErrorType.NotAuthorized);
            }
            catch (Exception ex)
            {
                Log.Instance<NetworkGNSSEngine>(this).Error(ex.Message, ex);
            }
        }
        /// <summary>
        /// HasAuthorization is updated before the event is set, so InternalConnect reads the new
        /// value once it wakes. A refused reply raises NotAuthorized, which during a connect queues
        /// a teardown followed by ConnectFailed.
        /// </summary>
        private void HandleDataObject(AuthorizationResponse response)
        {
            try
            {
                if (response == null)
                    return;
                Log.Instance<NetworkGNSSEngine>(this).Debug("Authorize received.");
                // Any response type other than Authorised counts as a refusal.
                this.HasAuthorization = response.Response == AuthorizationResponse.ResponseType.Authorised;
                this._authorizationResponse = response;
                this._authorizeEvent?.Set();
                if (this.HasAuthorization)
                    return;
                this.OnServiceErrorOccurred(ServiceErrorType.NotAuthorized);
            }
            catch (Exception ex)
            {
                Log.Instance<NetworkGNSSEngine>(this).Error(ex.Message, ex);
            }
        }
        /// <summary>
        /// A null response is ignored. Otherwise the receiver details become Details and the state
        /// becomes Connected.
        /// </summary>
        private void HandleDataObject(ConnectedResponse response)
        {
            try
            {
                if (response == null)
                    return;
                this.OnConnected(response.Details);
            }
            catch (Exception ex)
            {
                Log.Instance<NetworkGNSSEngine>(this).Error(ex.Message, ex);
            }
        }
        private void HandleDataObject(ReceiverDisconnect receiverDisconnect)
        {
            try
            {
                Log.Instance<NetworkGNSSEngine>(this).Debug("Disconnected received.");
                this.OnDisconnected(receiverDisconnect);
            }
            catch (Exception ex)
            {
                Log.Instance<NetworkGNSSEngine>(this).Error(ex.Message, ex);
            }
        }
        private void HandleDataObject(ReceiverConnectFailed receiverConnectFailed)
        {
            try
            {
                Log.Instance<NetworkGNSSEngine>(this).Debug("ConnectFailed received.");
                this.OnConnectFailed(receiverConnectFailed);
            }
            catch (Exception ex)
            {
                Log.Instance<NetworkGNSSEngine>(this).Error(ex.Message, ex);
            }
        }
        /// <summary>
        /// Keeps the attempted configuration and its changeset until ConfigurationChanged or
        /// ConfigurationChangeDenied arrives, raises ConfigurationChanging, then acknowledges to
        /// the service. The acknowledgement is still sent when OnConfigurationChanging suppresses
        /// the event.
        /// </summary>
        private void HandleDataObject(ReceiverConfiguration configuration)
        {
            try
            {
                if (configuration == null)
                    return;
                Log.Instance<NetworkGNSSEngine>(this).Debug("[OnConfigurationChanging] Received.");
                this._receivedConfiguration = configuration;
                // Changes are measured against the cached configuration, not against the requested
                // one.
                this._receivedConfigurationChanges = this.DetermineChanges(this._receivedConfiguration, this._cachedConfiguration);
                this.OnConfigurationChanging(new ReceiverConfigurationChanging(this._receivedConfiguration, this._receivedConfigurationChanges));
                IConnection serviceConnection = this._serviceConnection;
                if (serviceConnection == null)
                {
                    Log.Instance<NetworkGNSSEngine>(this).Debug("[OnConfigurationChanging] Ignored - not connected.");
                }
                else
                {
                    serviceConnection.SendData(PacketConverter.ToPacket(GNSSPacketID.ConfigurationChangingReceivedAck));
                    Log.Instance<NetworkGNSSEngine>(this).Debug("[OnConfigurationChanging] Acked.");
                }
            }
            catch (Exception ex)
            {
                Log.Instance<NetworkGNSSEngine>(this).Error(ex.Message, ex);
            }
        }
        /// <summary>
        /// Raises OperationOccurring first and then sends the acknowledgement. If a handler throws,
        /// the exception is logged and no acknowledgement is sent.
        /// </summary>
        private void HandleDataObject(OperationOccurring operationOccurring)
        {
            try
            {
                this.OnOperationOccurring(new ReceiverOperationOccurring(operationOccurring.Operation, operationOccurring.IsOriginator));
                this._serviceConnection?.SendData(PacketConverter.ToPacket(GNSSPacketID.OperationOccurringAck));
            }
            catch (Exception ex)
            {
                Log.Instance<NetworkGNSSEngine>(this).Error(ex.Message, ex);
            }
        }
        private void HandleDataObject(OperationOccurred operationOccurred)
        {
            try
            {
                this.OnOperationOccurred(new ReceiverOperationOccurred(operationOccurred.Operation, operationOccurred.Originator));
            }
            catch (Exception ex)
            {
                Log.Instance<NetworkGNSSEngine>(this).Error(ex.Message, ex);
            }
        }
        /// <summary>
        /// ConfigurationChanged builds its event from the configuration kept from the last
        /// ConfigurationChanging packet. A denial instead compares the requested configuration with
        /// the cache, and raises nothing if no configuration is requested.
        /// </summary>
        private void HandleDataObject(GNSSPacketID packetID)
        {
            try
            {
                switch (packetID)
                {
                    case GNSSPacketID.ConfigurationChanged:
                        Log.Instance<NetworkGNSSEngine>(this).Debug("Receiver Configuration changed received");
                        this.OnConfigurationChanged(new ReceiverConfigurationChanged(this._receivedConfiguration, this._receivedConfigurationChanges));
                        break;
                    case GNSSPacketID.ConfigurationChangeDenied:
                        Log.Instance<NetworkGNSSEngine>(this).Debug("Receiver Configuration change denied received");
                        // Despite the local's name, this is the requested configuration, not the
                        // one from the last ConfigurationChanging packet.
                        ReceiverConfiguration receivedConfiguration = this._requestedConfiguration;
                        if (receivedConfiguration != null)
                        {
                            ReceiverConfigurationChangeset changes = this.DetermineChanges(receivedConfiguration, this._cachedConfiguration);
                            this.OnConfigurationChangeDenied(new ReceiverConfigurationDenied(receivedConfiguration, changes));
                        }
                        break;
                    case GNSSPacketID.OperationRequestDenied:
                        Log.Instance<NetworkGNSSEngine>(this).Debug("Operation request denied received.");
                        this.OnOperationRequestDenied(new ReceiverOperationDenied());
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.Instance<NetworkGNSSEngine>(this).Error(ex.Message, ex);
            }
        }
        /// <summary>
        /// Runs synchronously on the caller's thread. Handlers are attached and _serviceConnection
        /// is set before Open, so data arriving right away can be handled and pings answered.
        /// _authorizeEvent is stored before the authorization request is sent, so the reply always
        /// finds it.
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope")]
        private void InternalConnect(Uri serviceLocation, Uri connectionDetails, IConnection serviceConnection)
        {
            try
            {
                Log.Instance<NetworkGNSSEngine>(this).TraceFormat("Attempting service connection to: {0} and requesting receiver connection to: {1}", serviceLocation.ToString(), connectionDetails.ToString());
                this.HasAuthorization = false;
                Log.Instance<NetworkGNSSEngine>(this).Debug("Connecting to service...");
                this._receiverConnectionState = NetworkGNSSEngine.ConnectionState.Connecting;
                this.Framer = new PacketFramer();
                ManualResetEvent manualResetEvent = new ManualResetEvent(false);
                // An existing queue is reused.
                if (this._dataObjectQueue == null)
                    this._dataObjectQueue = new WorkQueue(nameof(InternalConnect));
                serviceConnection.DataReceived += new ProtectedEventHandler<byte>(this.OnDataReceived);
                serviceConnection.StatusChanged += new ProtectedEventHandler<ConnectionStatus>(this.OnStatusChanged);
                serviceConnection.EndOfConnection += new ProtectedEventHandler<bool>(this.OnEndOfConnection);
                this._serviceConnection = serviceConnection;
                serviceConnection.Open();
                // This ping goes out before authorization. Its response only stops a ping timer
                // that is not running yet.
                serviceConnection.SendData(PacketConverter.ToPacket(SystemPacketID.Ping));
                manualResetEvent.Reset();
                this._authorizeEvent = manualResetEvent;
                serviceConnection.SendData(PacketConverter.ToPacket(new AuthorizationRequest(this._pendingAuthorizationInfo)));
                Log.Instance<NetworkGNSSEngine>(this).Debug("Waiting for authorization response...");
                // With no time limit, the wait ends only on an authorization reply, an end of
                // connection, a ping response timeout, or teardown.
                this.WaitForResponse(this._authorizeEvent, _maximumResponseInterval);
                Log.Instance<NetworkGNSSEngine>(this).Debug("Authorization response received...");
                // If a refused reply woke the wait, its handler has already moved the state to
                // Disconnecting, so this check tears down directly. The DisconnectFromService call
                // that follows then does nothing.
                if (!this.CheckAuthorization())
                {
                    Log.Instance<NetworkGNSSEngine>(this).Debug("Authorization denied - disconnecting from service...");
                    this.DisconnectFromService();
                }
                else
                {
                    Log.Instance<NetworkGNSSEngine>(this).Debug("Authorization granted");
                    // The configuration set before authorization, or the default empty one, is
                    // sent before the receiver connect request.
                    ReceiverConfiguration pendingConfiguration = this._requestedConfiguration;
                    if (pendingConfiguration != null)
                        serviceConnection.SendData(PacketConverter.ToPacket(pendingConfiguration));
                    this.ResetDataForConnect();
                    Log.Instance<NetworkGNSSEngine>(this).TraceFormat("Requesting connection to receiver: {0}", connectionDetails.ToString());
                    Log.Instance<NetworkGNSSEngine>(this).Debug("Connecting to receiver...");
                    // The state stays Connecting until the receiver's Connected or ConnectFailed
                    // packet is handled.
                    serviceConnection.SendData(PacketConverter.ToPacket(new ConnectRequest(connectionDetails)));
                }
            }
            catch (Exception ex)
            {
                // Any failure during connect tears down on this thread and raises ConnectFailed
                // with FailedToConnect directly, bypassing the state checks in OnConnectFailed.
                Log.Instance<NetworkGNSSEngine>(this).Error(ex.Message, ex);
                this.DisconnectFromService();
                this.PublishConnectFailed(new ReceiverConnectFailed(ConnectFailedReason.FailedToConnect));
            }
        }
        /// <summary>
        /// Timer callback on a thread-pool thread. A null field means the timer was already
        /// stopped, so nothing happens. Otherwise it wakes any blocked authorization wait and
        /// raises a Timeout service error, which leads to a teardown.
        /// </summary>
        private void OnPingResponseExpired(object stateInfo)
        {
            try
            {
                lock (this._pingResponseAccess)
                {
                    if (this._pingResponseTimer == null)
                    {
                        Log.Instance<NetworkGNSSEngine>(this).Debug("OnPingResponseExpired fired unexpectedly.");
                        return;
                    }
                    this.StopPingResponseTimer();
                    if (this._serviceConnection == null)
                        return;
                    this.ReleaseWaitingResponses();
                    Log.Instance<NetworkGNSSEngine>(this).Debug("Service is not responding, disconnecting...");
                }
                this.OnServiceErrorOccurred(ServiceErrorType.Timeout);
            }
            catch (Exception ex)
            {
                Log.Instance<NetworkGNSSEngine>(this).Error(ex.Message, ex);
            }
        }
        /// <summary>
        /// Sends one ping after idleness and hands over to the ping response timer. The idle timer
        /// is stopped in every branch that finds it running, so another ping follows only after
        /// OnStatusChanged reports idle again.
        /// </summary>
        private void OnIdleTimerExpired(object stateInfo)
        {
            try
            {
                lock (this._idleAccess)
                {
                    if (this._idleTimer == null)
                    {
                        Log.Instance<NetworkGNSSEngine>(this).Debug("OnIdleTimerExpired fired unexpectedly.");
                        return;
                    }
                }
                lock (this._pingResponseAccess)
                {
                    if (this._pingResponseTimer != null)
                    {
                        // A ping is already outstanding, so this expiry only ends the idle
                        // countdown.
                        this.StopIdleTimer();
                        return;
                    }
                    IConnection serviceConnection = this._serviceConnection;
                    if (serviceConnection == null)
                    {
                        this.StopIdleTimer();
                    }
                    else
                    {
                        Log.Instance<NetworkGNSSEngine>(this).Debug("Sending ping to service...");
                        serviceConnection.SendData(PacketConverter.ToPacket(SystemPacketID.Ping));
                        this.StartPingResponseTimer();
                        this.StopIdleTimer();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Instance<NetworkGNSSEngine>(this).Error(ex.Message, ex);
            }
        }
        /// <summary>
        /// Any non-idle report cancels both timers, including a pending ping timeout. An idle
        /// report starts the idle countdown unless a ping is outstanding or a countdown is already
        /// running.
        /// </summary>
        private void OnStatusChanged(ConnectionStatus status)
        {
            if (status.IdleStatus == IdleStatus.NotIdle)
            {
                this.StopPingResponseTimer();
                this.StopIdleTimer();
            }
            else
                this.StartIdleTimer();
        }
        /// <summary>
        /// Does nothing while a ping response is awaited or an idle timer already exists, so
        /// repeated idle reports do not restart the 10-second countdown.
        /// </summary>
        private void StartIdleTimer()
        {
            lock (this._pingResponseAccess)
            {
                if (this._pingResponseTimer != null)
                    return;
            }
            lock (this._idleAccess)
            {
                if (this._idleTimer != null)
                    return;
                // A period of -1 makes it fire once, after _idleTimerInterval milliseconds.
                this._idleTimer = new Timer(new TimerCallback(this.OnIdleTimerExpired), null, _idleTimerInterval, -1L);
            }
        }
        /// <summary>
        /// The field is swapped to null before disposing, so a late expiry callback finds null and
        /// returns.
        /// </summary>
        private void StopIdleTimer()
        {
            lock (this._idleAccess)
            {
                Timer idleTimer = this._idleTimer;
                this._idleTimer = null;
                if (idleTimer == null)
                    return;
                idleTimer.Dispose();
            }
        }
        /// <summary>
        /// Called only from OnIdleTimerExpired after a ping has been sent. If a timer already
        /// exists, it is left running.
        /// </summary>
        private void StartPingResponseTimer()
        {
            lock (this._pingResponseAccess)
            {
                if (this._pingResponseTimer != null)
                    return;
                // The timer runs once.
                this._pingResponseTimer = new Timer(new TimerCallback(this.OnPingResponseExpired), null, _pingResponseTimerInterval, -1L);
            }
        }
        private void StopPingResponseTimer()
        {
            lock (this._pingResponseAccess)
            {
                Timer pingResponseTimer = this._pingResponseTimer;
                this._pingResponseTimer = null;
                if (pingResponseTimer == null)
                    return;
                pingResponseTimer.Dispose();
            }
        }
        /// <summary>
        /// Always releases a blocked authorization wait. Only an unexpected end raises a Timeout
        /// service error, which tears the link down.
        /// </summary>
        private void OnEndOfConnection(bool unexpected)
        {
            Log.Instance<NetworkGNSSEngine>(this).TraceFormat("[GNSSEngine] OnEndOfConnection called. Unexpected: {0}", unexpected);
            this.ReleaseWaitingResponses();
            if (!unexpected)
                return;
            this.OnServiceErrorOccurred(ServiceErrorType.Timeout);
        }
        /// <summary>
        /// If no authorization reply has arrived, InternalConnect then finds HasAuthorization false
        /// and disconnects.
        /// </summary>
        private void ReleaseWaitingResponses()
        {
            this._authorizeEvent?.Set();
        }
        /// <summary>
        /// Once a teardown is under way, errors only trigger a direct teardown, which does nothing
        /// by then, and raise no event. Otherwise ServiceErrorOccurred is raised first. Connecting
        /// then leads to a queued teardown with ConnectFailed, and Connected to one with
        /// Disconnected. Example: a ping timeout while Connected raises ServiceErrorOccurred with
        /// Timeout, then Disconnected with ServiceError from a thread-pool thread.
        /// </summary>
        private void OnServiceErrorOccurred(ServiceErrorType errorType)
        {
            if (this._receiverConnectionState == NetworkGNSSEngine.ConnectionState.Disconnecting || this._receiverConnectionState == NetworkGNSSEngine.ConnectionState.Disconnected)
            {
                this.DisconnectFromService();
            }
            else
            {
                Log.Instance<NetworkGNSSEngine>(this).DebugFormat("A service error occurred, Error Type: {0}", errorType);
                this.PublishServiceErrorOccurred(new ServiceError(errorType));
                switch (this._receiverConnectionState)
                {
                    case NetworkGNSSEngine.ConnectionState.Connecting:
                        this.OnConnectFailed(new ReceiverConnectFailed(ConnectFailedReason.ServiceError));
                        return;
                    case NetworkGNSSEngine.ConnectionState.Connected:
                        this.OnDisconnected(new ReceiverDisconnect(DisconnectedReason.ServiceError));
                        return;
                    case NetworkGNSSEngine.ConnectionState.Disconnecting:
                        break;
                    case NetworkGNSSEngine.ConnectionState.Disconnected:
                        break;
                    default:
                        Log.Instance<NetworkGNSSEngine>(this).Error("Unknown receiver connection state");
                        break;
                }
                // Reached from the default case and tears the link down directly, without
                // ConnectFailed or Disconnected.
                this.DisconnectFromService();
            }
        }
        /// <summary>
        /// Returns a bit set: 1 when ReceiverSettings differ and 2 when RealtimeSettings differ, so
        /// both differing gives 3 and neither gives 0. A null configuration counts as having null
        /// settings, and object.Equals treats two nulls as equal. Comparing a null configuration
        /// with one whose two settings are also null therefore gives 0.
        /// </summary>
        private ReceiverConfigurationChangeset DetermineChanges(ReceiverConfiguration first, ReceiverConfiguration second)
        {
            ReceiverSettings receiverSettings1 = null;
            RealtimeSettings realtimeSettings1 = null;
            ReceiverSettings receiverSettings2 = null;
            RealtimeSettings realtimeSettings2 = null;
            if (first != null)
            {
                receiverSettings1 = first.ReceiverSettings;
                realtimeSettings1 = first.RealtimeSettings;
            }
            if (second != null)
            {
                receiverSettings2 = second.ReceiverSettings;
                realtimeSettings2 = second.RealtimeSettings;
            }
            return (ReceiverConfigurationChangeset)((!Equals(receiverSettings1, receiverSettings2) ? 1 : 0) | (!Equals(realtimeSettings1, realtimeSettings2) ? 2 : 0));
        }
        /// <summary>
        /// Connecting is set by InternalConnect and is also the value before any connect. Connected
        /// is set when the Connected packet is handled. Disconnecting is set when a disconnect or
        /// connect failure is first handled. Disconnected is set at the end of teardown.
        /// </summary>
        private enum ConnectionState
        {
            Connecting,
            Connected,
            Disconnecting,
            Disconnected,
        }
    }
}
