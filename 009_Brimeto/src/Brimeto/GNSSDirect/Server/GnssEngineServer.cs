/*
 * Shares one GNSS engine and one RF connection among several registered clients, and sends each
 * client's configuration and operation requests through policies that decide what reaches the
 * engine. Register creates or reuses the engine under _registerLock. Connect hands the client to a
 * thread-pool worker that joins an existing connection or opens one, applies the first
 * configuration and connects the engine, all under _statisticsLock. The Send methods give a policy
 * a request naming the other clients, and the policy's ApplyChange events come back to handlers
 * that write to the engine. Connect failures publish ConnectFailed and tear down both engine and
 * connection.
 */
#region Using Directives

using Brimeto.Logging;
using Brimeto.PacificBay.Connections.Core;
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.GNSS.Engine;
using Brimeto.PacificBay.GNSS.System.GNSS.RTC.ReceivedData;
using Brimeto.PacificBay.GNSS.System.GNSS.RTC.SendData;
using Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types;
using Brimeto.PacificBay.GNSS.System.GNSS.SendData;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.IO;
using System.Threading;

#endregion

namespace Brimeto.GNSSDirect.Server
{
    #region

    using Brimeto.GNSSDirect.Server.Policies;
    using Brimeto.PacificBay.GNSS.Engine;
    using Brimeto.PacificBay.GNSS.System.GNSS.RTC.ReceivedData;
    using Brimeto.PacificBay.GNSS.System.GNSS.RTC.SendData;
    using Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types;
    using Brimeto.PacificBay.GNSS.System.GNSS.SendData;
    using Brimeto.GNSSDirect.Server.Properties;
    using Brimeto.PacificBay.Authorization.Core;
    using Brimeto.PacificBay.Data.XBO;
    using Brimeto.PacificBay.GNSS.System.GNSS.ReceivedData.Epoch;
    using Brimeto.PacificBay.GNSS.System.GNSS.ReceivedData.Status;

    #endregion

    internal class GnssEngineServer : EngineStatusBridge, IShareableWrapper {
        /// <summary>
        /// Raised by MarkConnectionFailed, before the engine and RF connection are torn down, with
        /// the reason mapped into UriConnectFailedReason.
        /// </summary>
        public event ProtectedEventHandler<UriConnectFailedReason> ConnectFailed;

        /// <summary>
        /// Raised from Connection with the joining client, the last configuration applied to the
        /// engine, and the IsConnected value at that moment.
        /// </summary>
        public event ProtectedEventHandler<IGNSSEngineClient, IReceiverConfiguration, bool> ConnectionAcquired;

        /// <summary>
        /// Parameters from the most recent successful Register; Connection passes them to the
        /// connection factory to open the RF connection.
        /// </summary>
        public IDictionary<string, string> URIParameters {
            get;
            private set;
        }

        ///<summary>
        /// A friendly name for the Connection.
        ///</summary>
        public string FriendlyName {
            get;
            private set;
        }

        ///<summary>
        /// the number of clients
        ///</summary>
        public int ClientCount {
            get;
            private set;
        }

        ///<summary>
        /// A policy that controls the priority of Configuration changes
        ///</summary>
        public IPolicy<IReceiverConfiguration> ConfigurationPolicy {
            get;
            private set;
        }

        ///<summary>
        /// A policy that controls the priority of Operational requests
        ///</summary>
        public IPolicy<IReceiverOperation> OperationPolicy {
            get;
            private set;
        }

        /// <summary>
        /// Gives the base class the current engine; it is null before the first Register and after
        /// any teardown through FinalizeGNSSEngine.
        /// </summary>
        protected override IGNSSEngineCore EngineCore {
            get {
                return this._gnssEngine;
            }
        }

        /// <summary>
        /// Replaced in Register and set to null by FinalizeGNSSEngine, so methods copy it to a
        /// local before testing and using it.
        /// </summary>
        private IGNSSEngine _gnssEngine;
        /// <summary>
        /// The configuration most recently written to the engine; ApplyChange compares against it
        /// and ConnectionAcquired reports it to clients that join an open connection.
        /// </summary>
        private IReceiverConfiguration _lastReceiverConfiguration;
        private readonly IConnectionFactory _connectionFactory;
        private readonly ILicensedGNSSEngineFactory _ignssEngineFactory;
        /// <summary>
        /// When false, only one client can be registered at a time; Register refuses every other
        /// client while one is present.
        /// </summary>
        private readonly bool _enableConnectionReuse;
        /// <summary>
        /// Guarded by _statisticsLock; while it is non-null and the engine is not connected, a
        /// connect is treated as in progress, and other connecting clients wait for it.
        /// </summary>
        private IConnection _rfConnection;

        /// <summary>
        /// Used as a set of registered clients; each client is both key and value.
        /// </summary>
        private readonly Dictionary<IGNSSEngineClient, IGNSSEngineClient> _clients =
            new Dictionary<IGNSSEngineClient, IGNSSEngineClient>();

        /// <summary>
        /// Guards _clients and the creation or replacement of the engine in Register.
        /// </summary>
        private readonly object _registerLock = new object();
        /// <summary>
        /// Makes receiver operations run on the engine one at a time.
        /// </summary>
        private readonly object _operationLock = new object();
        /// <summary>
        /// Guards _rfConnection and the whole connect sequence in Connection, and it is also the
        /// monitor that waiting connects sleep on.
        /// </summary>
        private readonly object _statisticsLock = new object();

        /// <summary>
        /// All four references are required; each null check throws ArgumentNullException before
        /// any field is assigned.
        /// </summary>
        public GnssEngineServer(IConnectionFactory connectionFactory, ILicensedGNSSEngineFactory gnssEngineFactory, bool enableConnectionReuse, IPolicy<IReceiverConfiguration> configurationPolicy, IPolicy<IReceiverOperation> operationPolicy) {
            if (connectionFactory == null) {
                throw new ArgumentNullException(PBMethodBase.GetCurrentMethod());
            }
            if (gnssEngineFactory == null) {
                throw new ArgumentNullException(PBMethodBase.GetCurrentMethod());
            }
            if (configurationPolicy == null) {
                throw new ArgumentNullException(PBMethodBase.GetCurrentMethod());
            }
            if (operationPolicy == null) {
                throw new ArgumentNullException(PBMethodBase.GetCurrentMethod());
            }

            ClientCount = 0;

            _connectionFactory = connectionFactory;
            _ignssEngineFactory = gnssEngineFactory;
            _enableConnectionReuse = enableConnectionReuse;
            ConfigurationPolicy = configurationPolicy;
            OperationPolicy = operationPolicy;
        }

        /// <summary>
        /// Returns false only when a client is already registered and reuse is disabled. In that
        /// case the client is not added and no policy learns of it.
        /// </summary>
        public bool Register(IGNSSEngineClient gnssEngineClient, Uri connectionUri, IDictionary<string, string> uriParameters) {
            if (gnssEngineClient == null) {
                throw new NullReferenceException(PBMethodBase.GetCurrentMethod());
            }
            if (uriParameters == null) {
                throw new ArgumentNullException(PBMethodBase.GetCurrentMethod());
            }

            var connectionID = gnssEngineClient.ConnectionID;
            this.TraceFormat("Begin adding client to connection {0}", connectionID);
            lock (this._registerLock) {
                bool isNewConnection = false;
                // The first client creates the engine. A later client is accepted only when
                // connection reuse is enabled, and it updates the parameters of the existing
                // engine, or creates a new one when a failed connect has cleared it.
                if (_clients.Count == 0) {
                    isNewConnection = true;
                }
                else {
                    if (!_enableConnectionReuse) {
                        return false;
                    }
                }

                // Dictionary.Add throws ArgumentException if this client is already registered;
                // the lock is released and nothing else changes.
                _clients.Add(gnssEngineClient, gnssEngineClient);
                ClientCount = _clients.Count;

                if (isNewConnection || _gnssEngine == null) {
                    FriendlyName = _connectionFactory.FriendlyName(uriParameters);

                    // The old engine's handlers are detached and it is disposed, and any old RF
                    // connection is closed, before the new engine is created. Each engine is
                    // therefore subscribed to exactly once.
                    FinalizeGNSSEngine();
                    FinalizeRFConnection();
                    _gnssEngine = _ignssEngineFactory.Create(uriParameters);

                    TakeEngineValues();
                    SubscribeEngineEvents();
                }
                else {
                    _ignssEngineFactory.UpdateParameters(_gnssEngine, uriParameters);
                }

                // The newest client's parameters replace the stored ones even when the engine
                // already existed.
                URIParameters = uriParameters;
            }
            // Policies are told of the client outside the lock. A concurrent send for this client
            // may see it in _clients before the policies know it.
            ConfigurationPolicy.AddFor(gnssEngineClient);

            OperationPolicy.AddFor(gnssEngineClient);

            return true;
        }

        /// <summary>
        /// Policies cancel the client's pending work before it leaves _clients. The engine is
        /// disconnected, not disposed, when the last client goes; the next Register replaces it.
        /// Unknown clients and an empty set return quietly.
        /// </summary>
        public void Unregister(IGNSSEngineClient gnssEngineClient) {
            if (gnssEngineClient == null) {
                throw new NullReferenceException(PBMethodBase.GetCurrentMethod());
            }

            var connectionID = gnssEngineClient.ConnectionID;
            this.TraceFormat("Unsubscribing connection {0}", connectionID);
            ConfigurationPolicy.CancelFor(gnssEngineClient);
            OperationPolicy.CancelFor(gnssEngineClient);
            lock (this._registerLock) {
                if (_clients.Count == 0) {
                    return;
                }

                if (!_clients.ContainsKey(gnssEngineClient)) {
                    return;
                }

                _clients.Remove(gnssEngineClient);
                ClientCount = _clients.Count;
                if (_clients.Count == 0) {
                    DisconnectGNSSEngine();
                }
            }
        }

        public void UnregisterAll() {
            lock (this._registerLock) {
                if (_clients.Count == 0) {
                    return;
                }

                // ToList takes a snapshot because Unregister removes entries from _clients.
                // Calling Unregister while holding _registerLock works because C# locks are
                // re-entrant on the same thread.
                foreach (var kvp in _clients.ToList()) {
                    Unregister(kvp.Value);
                }
            }
        }

        protected override void SubscribeEngineEvents() {
            base.SubscribeEngineEvents();
            OperationPolicy.ApplyChange += OperationPolicyApplyChangeEvent;
            ConfigurationPolicy.ApplyChange += ConfigurationPolicyApplyChangeEvent;

            ((IGNSSEngineConnection)_gnssEngine).ConnectFailed += _gnssEngine_ConnectFailed;
        }

        protected override void UnsubscribeEngineEvents() {
            if (ConfigurationPolicy != null) {
                ConfigurationPolicy.ApplyChange -= ConfigurationPolicyApplyChangeEvent;
            }
            if (OperationPolicy != null) {
                OperationPolicy.ApplyChange -= OperationPolicyApplyChangeEvent;
            }

            // Casting a null engine gives null, so this also runs safely from Register before any
            // engine exists.
            var engineConnection = (IGNSSEngineConnection)this._gnssEngine;
            if (engineConnection != null) {
                engineConnection.ConnectFailed -= _gnssEngine_ConnectFailed;
            }
            base.UnsubscribeEngineEvents();
        }

        /// <summary>
        /// Runs when the configuration policy releases a change. Equals is the static
        /// object.Equals, so null on either side is handled. A change that arrives while
        /// disconnected is logged and not kept for later.
        /// </summary>
        private void ConfigurationPolicyApplyChangeEvent(IReceiverConfiguration receiverConfiguration) {
            var connectionSame = Equals(_lastReceiverConfiguration, receiverConfiguration);
            if (connectionSame) {
                this.Warn("the configuration provided is same as that currently applied, skipping.");
                return;
            }

            if (!this.IsConnected) {
                this.WarnFormat("the configuration provided [{0}] will not be applied because the connection is not yet established.", receiverConfiguration);
                return;
            }

            SetConfigurationOnGNSSEngine(receiverConfiguration);
        }

        /// <summary>
        /// Throws for a null or unregistered client. The client's configuration is sent to the
        /// configuration policy along with every other registered client, so the policy can weigh
        /// the request against them. Only the policy's later ApplyChange reaches the engine.
        /// </summary>
        public void SendConfigurationRequest(IGNSSEngineClient gnssEngineClient) {
            if (gnssEngineClient == null) {
                throw new NullReferenceException(PBMethodBase.GetCurrentMethod());
            }

            var connectionID = gnssEngineClient.ConnectionID;
            this.TraceFormat("Start sending config to connection {0}", connectionID);

            if (!this._clients.ContainsKey(gnssEngineClient)) {
                throw new ArgumentException(string.Format("The connection is not registered.{0}", connectionID));
            }

            // The rest of the method works on the Clone result rather than on the client's
            // ReceiverConfiguration object.
            var receiverConfiguration = (IReceiverConfiguration)gnssEngineClient.ReceiverConfiguration.Clone();

            if (receiverConfiguration.RealtimeSettings == null) {
                this.DebugFormat("copying RTC configuration from server to client {0}", connectionID);
                // A client that gives no real-time settings inherits the server's current ones,
                // because the engine refuses a configuration without them.
                receiverConfiguration.RealtimeSettings = RealtimeSettings;
            }

            // We need to create a copy of the _clients dictionary
            // Otherwise the enumeration below will throw an exception because the collection changes
            Dictionary<IGNSSEngineClient, IGNSSEngineClient> clientsCopy;
            lock (this._registerLock) {
                clientsCopy = new Dictionary<IGNSSEngineClient, IGNSSEngineClient>(_clients);
            }

            // Remove the one that we're applying to, since we're not actually comparing against ourself
            clientsCopy.Remove(gnssEngineClient);
            this.DebugFormat(@"Preparing ApplyConfigurationRequest {0}, {1} clients", connectionID, clientsCopy.Count);

            var request = new ReceiverChangeRequest<IReceiverConfiguration>(gnssEngineClient, FriendlyName, clientsCopy, receiverConfiguration, _gnssEngine.ReceiverCapabilities.ConnectedPort);

            // The AppIDs of the other clients are collected only for the log line below.
            if (this.IsInfoEnabled) {
                var ss = new List<Guid>();
                foreach (var kvp in clientsCopy) {
                    ss.Add(kvp.Key.AuthorizationInfo.AppID);
                }

                this.DebugFormat("The connection {0} --> {1} has consumers with AppID {2}, and receiver config is [{3}].", connectionID, FriendlyName, String.Join(",", ss.ToArray()), receiverConfiguration);
            }

            if (_gnssEngine == null) {
                throw new ArgumentException("Internal GNSS Engine is not valid.");
            }

            ConfigurationPolicy.ProcessRequest(request);
        }

        /// <summary>
        /// Maps each operation type to one engine call, casting to the matching concrete operation
        /// type to get its argument. Operations that arrive while disconnected are dropped. Any
        /// type not listed throws InvalidOperationException.
        /// </summary>
        private void OperationPolicyApplyChangeEvent(IReceiverOperation receiverOperation) {
            this.TraceFormat("OperationPolicyApplyChangeEvent! {0}", receiverOperation);

            var operationLock = _operationLock;
            lock (operationLock) {
                if (!this.IsConnected) {
                    this.Debug("Will not apply receiver operation because the connection is not yet established.");
                    return;
                }

                switch (receiverOperation.Operation) {
                    case ReceiverOperationType.InstallOption:
                        var installOptionOperation = (InstallOptionOperation)receiverOperation;
                        _gnssEngine.InstallOption(installOptionOperation.OptionKey);
                        break;
                    case ReceiverOperationType.Reset:
                        _gnssEngine.Reset();
                        break;
                    case ReceiverOperationType.PowerDown:
                        _gnssEngine.PowerDown();
                        break;
                    case ReceiverOperationType.NMEAOutputApplied:
                        var nmeaOutputOperation = (NmeaOutputOperation)receiverOperation;
                        _gnssEngine.ApplyNMEAOutputSettings(nmeaOutputOperation.NMEAOutput);
                        break;
                    default:
                        throw new InvalidOperationException(Resources.WRAPPER_INVALID_OPERATION);

                }
                this.DebugFormat("Applied Operation [{0}]", receiverOperation);
            }
        }

        /// <summary>
        /// Returns at once; the result arrives later as ConnectionAcquired or ConnectFailed. A null
        /// client, or one without authorization info, is ignored with no event.
        /// </summary>
        public void Connect(IGNSSEngineClient gnssEngineClient) {
            ConnectState connectState = new ConnectState();
            connectState.server = this;
            connectState.client = gnssEngineClient;

            if (connectState.client == null) {
                return;
            }

            var connectionID = connectState.client.ConnectionID;
            if (connectState.client.AuthorizationInfo == null) {
                return;
            }

            this.TraceFormat("Queueing connect request for connection {0}", connectionID);
            ThreadPool.QueueUserWorkItem(connectState.ConnectWorker);
        }

        /// <summary>
        /// Carries the server and the client into the thread-pool callback, whose state argument is
        /// unused.
        /// </summary>
        private sealed class ConnectState {
            public GnssEngineServer server;

            public IGNSSEngineClient client;

            internal void ConnectWorker(Object stateInfo) {
                server.Connection(client);
            }
        }

        /// <summary>
        /// Runs on a thread pool thread. It repeats Connect's checks, and a client without a
        /// configuration is also ignored quietly.
        /// </summary>
        private void Connection(IGNSSEngineClient ignssEngineClient) {

            if (ignssEngineClient == null) {
                return;
            }

            var connectionID = ignssEngineClient.ConnectionID;
            if (ignssEngineClient.AuthorizationInfo == null) {
                return;
            }

            var config = ignssEngineClient.ReceiverConfiguration;

            if (config == null) {
                return;
            }

            this.DebugFormat("Requesting initial configuration for client {0}", connectionID);

            var connectionLock = _statisticsLock;
            lock (connectionLock) {
                // A client waits here only while an earlier connect is in progress, polling once a
                // second and releasing the lock meanwhile, so it shares that connection rather
                // than opening another. When no connect is in progress the client skips the wait
                // and opens the connection itself. The loop ends once IsConnected becomes true or
                // the in-progress connection is released.
                while (_rfConnection != null && !IsConnected) {
                    Monitor.Wait(connectionLock, 1000);
                }

                // A client joining an open connection gets the configuration already applied, not
                // its own; its own reaches the engine only through SendConfigurationRequest.
                if (IsConnected) {
                    this.DebugFormat("Connection:{0} ChangeNMEASettings config request to shared connection: {1}", connectionID, FriendlyName);
                    ConnectionAcquired.Publish(ignssEngineClient, _lastReceiverConfiguration, IsConnected);
                    return;
                }

                try {
                    this.InfoFormat("Connection: {0} Creating new connection to {1}", connectionID, FriendlyName);
                    // The new connection is stored before it is used, so connects queued behind
                    // this one enter the wait loop instead of opening a second connection.
                    _rfConnection = _connectionFactory.Create(URIParameters);

                    if (_rfConnection == null) {
                        throw new InvalidOperationException("Connection factory failed.");
                    }
                }
                catch (Exception e) {
                    this.ErrorFormat("connection {0}  contention_test  failed:  {1}", connectionID, e);
                    // The teardown includes FinalizeRFConnection, which takes _statisticsLock
                    // again on this thread; the lock is re-entrant.
                    MarkConnectionFailed(UriConnectFailedReason.FailedToOpen);
                    return;
                }

                this.InfoFormat("connection {0}  contention_test  starting", connectionID);
                // The configuration is cloned so the real-time settings filled in below are set on
                // the clone and not on the client's object.
                var receiverConfigurationHacked = (IReceiverConfiguration)config.Clone();


                //if this is null we didn't get real time settings from the client.
                if (receiverConfigurationHacked.RealtimeSettings == null) {
                    this.DebugFormat("copying RTC configuration from server to client {0}", connectionID);
                    receiverConfigurationHacked.RealtimeSettings = RealtimeSettings;

                    if (receiverConfigurationHacked.RealtimeSettings == null) {
                        // The fallback order is the client's settings, then the server's, then a
                        // new default RealtimeSettings. SetConfigurationOnGNSSEngine always
                        // receives non-null settings.
                        receiverConfigurationHacked.RealtimeSettings = new RealtimeSettings();
                    }
                }
                try {
                    // The configuration is set on the engine before it connects. The policy's
                    // initial request has no other clients and a null port, because this client
                    // opens the connection.
                    SetConfigurationOnGNSSEngine(receiverConfigurationHacked);

                    ConfigurationPolicy.InitialRequest(new ReceiverChangeRequest<IReceiverConfiguration>(ignssEngineClient, FriendlyName, new Dictionary<IGNSSEngineClient, IGNSSEngineClient>(), receiverConfigurationHacked, null));
                    // Published before the engine's Connect call, so the flag passed is the state
                    // before connecting.
                    ConnectionAcquired.Publish(ignssEngineClient, _lastReceiverConfiguration, IsConnected);

                    this.InfoFormat("connection {0}  contention_test  completed", connectionID);
                    ((IGNSSEngineConnection)_gnssEngine).Connect(_rfConnection);
                    this.InfoFormat("connection {0}  contention_test  with GNSS engine", connectionID);
                }
                catch (Exception e) {
                    this.ErrorFormat("connection {0}  contention_test  failed:  {1}", connectionID, e);
                    MarkConnectionFailed(UriConnectFailedReason.FailedToOpen);
                    return;
                }
            }
        }

        /// <summary>
        /// Null clients and clients without authorization info are ignored quietly. A null
        /// operation, an unregistered client or a missing engine throws.
        /// </summary>
        public void SendOperationRequest(IGNSSEngineClient gnssEngineClient, IReceiverOperation operation) {
            if (gnssEngineClient == null) {
                return;
            }

            var connectionID = gnssEngineClient.ConnectionID;
            if (gnssEngineClient.AuthorizationInfo == null) {
                return;
            }

            if (operation == null) {
                throw new ArgumentNullException(PBMethodBase.GetCurrentMethod());
            }

            if (!_clients.ContainsKey(gnssEngineClient)) {
                throw new ArgumentException(Resources.CLIENT_CONNECTION_NOT_IN_LIST);
            }

            var engine = _gnssEngine;
            if (engine == null) {
                throw new ArgumentException("Internal GNSS Engine is not valid.");
            }
            Dictionary<IGNSSEngineClient, IGNSSEngineClient> others;
            lock (this._registerLock) {
                others = new Dictionary<IGNSSEngineClient, IGNSSEngineClient>();
                foreach (var kvp in _clients) {
                    // Extension operations are weighed only against clients with
                    // RestrictedAPIEnabled. Example: with requester A, restricted B and plain C,
                    // an extension operation lists B only and any other operation lists B and C.
                    if (!(operation.IsExtension) || (operation.IsExtension && kvp.Value.RestrictedAPIEnabled)) {
                        others.Add(kvp.Key, kvp.Value);
                    }
                }
            }

            // The requester is removed after filtering, whether or not the filter kept it.
            others.Remove(gnssEngineClient);
            var request = new ReceiverChangeRequest<IReceiverOperation>(gnssEngineClient, FriendlyName, others, operation, engine.ReceiverCapabilities.ConnectedPort);
            OperationPolicy.ProcessRequest(request);
        }

        /// <summary>
        /// Cleanup runs once through Dispose(true); SuppressFinalize keeps the runtime from
        /// finalizing the object afterwards.
        /// </summary>
        public void Dispose() {
            this.TraceFormat(String.Format("Dispose() called"));

            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Throws ArgumentNullException when the configuration or its real-time settings are null,
        /// so callers fill RealtimeSettings first. The configuration is stored in both
        /// _receiverConfiguration and _lastReceiverConfiguration after the engine takes it.
        /// </summary>
        private void SetConfigurationOnGNSSEngine(IReceiverConfiguration configurationData) {
            this.InfoFormat(@"GnssEngineServer SetConfig {0} {1}", FriendlyName, configurationData);

            if (configurationData == null || configurationData.RealtimeSettings == null) {
                throw new ArgumentNullException(Resources.RTC_SETTINGS_NULL);
            }

            _gnssEngine.ReceiverConfiguration = configurationData;
            _receiverConfiguration = configurationData;
            _lastReceiverConfiguration = configurationData;
        }

        /// <summary>
        /// Only disconnects; the engine and the RF connection stay until a teardown or a new
        /// Register replaces them.
        /// </summary>
        private void DisconnectGNSSEngine() {
            var engine = _gnssEngine;
            if (engine == null) {
                return;
            }

            if (engine.IsConnected) {
                ((IGNSSEngineConnection)engine).Disconnect();
            }
        }

        /// <summary>
        /// Handlers come off before the field is cleared and the engine disposed, so the old
        /// engine's events no longer reach this server. Errors are logged and swallowed, so callers
        /// still go on to close the RF connection.
        /// </summary>
        private void FinalizeGNSSEngine() {
            try {
                UnsubscribeEngineEvents();
                var engine = _gnssEngine;
                _gnssEngine = null;
                if (engine == null) {
                    return;
                }

                ((IDisposable)engine).Dispose();
            }
            catch (Exception ex) {
                this.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Clearing the field under _statisticsLock ends the wait loop of any pending connect. That
        /// connect then opens a fresh connection itself. Errors from Close are logged and
        /// swallowed.
        /// </summary>
        private void FinalizeRFConnection() {
            try {
                lock (_statisticsLock) {
                    var connection = _rfConnection;
                    _rfConnection = null;
                    if (connection == null) {
                        return;
                    }

                    connection.Close();
                }
            }
            catch (Exception ex) {
                this.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Order matters here. Clients are released first, then the engine is finalized while both
        /// policies are still set, so UnsubscribeEngineEvents can detach from them before they are
        /// disposed.
        /// </summary>
        private void Dispose(bool disposing) {
            this.TraceFormat("Disposing RFC={0}", disposing);
            if (!disposing) {
                return;
            }

            UnregisterAll();
            FinalizeGNSSEngine();
            FinalizeRFConnection();

            if (OperationPolicy != null) {
                // The property is set to null before Dispose, so
                // UnsubscribeEngineEvents skips a policy that is being or has been
                // disposed.
                var temp = OperationPolicy;
                OperationPolicy = null;
                temp.Dispose();
            }

            if (ConfigurationPolicy != null) {
                var temp = ConfigurationPolicy;
                ConfigurationPolicy = null;
                temp.Dispose();
            }
        }

        #region GNSSEngine events

        /// <summary>
        /// Four engine reasons map one to one onto the URI reasons; any other value becomes
        /// Unknown.
        /// </summary>
        private void _gnssEngine_ConnectFailed(ConnectFailedReason reason) {
            UriConnectFailedReason urifailedreason;
            switch (reason) {
                case ConnectFailedReason.FailedToOpen: {
                        urifailedreason = UriConnectFailedReason.FailedToOpen;
                        break;
                    }
                case ConnectFailedReason.FailedToConnect: {
                        urifailedreason = UriConnectFailedReason.FailedToConnect;
                        break;
                    }
                case ConnectFailedReason.TimeoutOccurred: {
                        urifailedreason = UriConnectFailedReason.TimeoutOccurred;
                        break;
                    }
                case ConnectFailedReason.NotAuthorized: {
                        urifailedreason = UriConnectFailedReason.NotAuthorized;
                        break;
                    }
                default:
                    urifailedreason = UriConnectFailedReason.Unknown;
                    break;
            }

            MarkConnectionFailed(urifailedreason);
        }

        /// <summary>
        /// Subscribers are notified before teardown. After it, _gnssEngine is null, so the next
        /// Register with an empty set or reuse enabled creates a new engine.
        /// </summary>
        private void MarkConnectionFailed(UriConnectFailedReason connectFailedReason) {
            ConnectFailed.Publish(connectFailedReason);
            FinalizeGNSSEngine();
            FinalizeRFConnection();
        }

        /// <summary>
        /// The base handler runs with the engine already cleared and the RF connection still open;
        /// the connection is closed afterwards.
        /// </summary>
        protected override void OnDisconnected(DisconnectedReason reason) {
            FinalizeGNSSEngine();
            base.OnDisconnected(reason);
            FinalizeRFConnection();
        }

        protected override void OnRTXSubscriptionStatusReceived(ReadOnlyDictionary<RTXSubscriptionType, IRTCStatusRTXSubscription> status) {

            // The incoming dictionary is copied, and the CentrePointGeographicalAreaFile entry is
            // removed from the copy. The base class gets the filtered copy. Remove does nothing
            // when the entry is absent.
            Dictionary<RTXSubscriptionType, IRTCStatusRTXSubscription> newStatus = new Dictionary<RTXSubscriptionType, IRTCStatusRTXSubscription>(status);
            newStatus.Remove(RTXSubscriptionType.CentrePointGeographicalAreaFile);
            status = new ReadOnlyDictionary<RTXSubscriptionType, IRTCStatusRTXSubscription>(newStatus);

            base.OnRTXSubscriptionStatusReceived(status);
        }
        #endregion
    }
}
