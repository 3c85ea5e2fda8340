using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Brimeto.GNSSDirect.Server;
using Brimeto.GNSSDirect.Server.Authorization;
using Brimeto.GNSSDirectServer.WinDesk;
using Brimeto.Logging;
using Brimeto.PacificBay.Connections.Core.Schemes;
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.Data.XBO;
using Brimeto.PacificBay.GNSS.Engine;

internal partial class PermissionsSession : IGNSSEngineClient, IDisposable, IRequestPlatformPermissionsListener
{
    /// <summary>
    /// Occurs when the engine is ready to request platform permissions.
    /// </summary>
    public event ProtectedEventHandler<IRequestPlatformPermissionsListener, Uri> RequestPlatformPermissions;

    /// <summary>
    /// Occurs when the server needs the user to grant or deny the specified permission
    /// </summary>
    public event ProtectedEventHandler<Guid> UserPermissionRequired;

    /// <summary>
    /// Occurs when the client session has been closed
    /// </summary>
    public event ProtectedEventHandler ClientClosed;

    private GNSSEngineManager gnssEngineManager;
    /// <summary>
    /// Null until the first ReceiverConfigurationUpdated. Both configuration handlers treat null as
    /// every part having changed.
    /// </summary>
    private Brimeto.PacificBay.GNSS.System.GNSS.SendData.IReceiverConfiguration lastReceiverConfiguration;
    /// <summary>
    /// Reset before each connect, set on receiver disconnect, and awaited and disposed in Dispose.
    /// </summary>
    private EventWaitHandle pmWaitHandle;
    /// <summary>
    /// Null until the first week time of a duration-limited demo, and cleared again on expiry.
    /// </summary>
    private Stopwatch demoDuration;
    protected readonly ClientSession notifier;

    /// <summary>
    /// Gets the status flags.
    /// </summary>
    public byte StatusFlags { get; private set; }

    // Authorization
    /// <summary>
    /// The authorization information
    /// </summary>
    public Brimeto.PacificBay.Authorization.Core.IAuthorizationInfo AuthorizationInfo { get; private set; }

    /// <summary>
    /// Gets or sets the receiver configuration.
    /// </summary>
    /// <value>The receiver configuration.</value>
    public Brimeto.PacificBay.GNSS.System.GNSS.SendData.IReceiverConfiguration ReceiverConfiguration { get; set; }

    /// <summary>
    /// Gets a value indicating whether the GNSS receiver is enabled.
    /// </summary>
    /// <value><c>true</c> if the GNSS receiver is enabled; otherwise, <c>false</c>.</value>
    public Boolean ReceiverEnabled { get; private set; }

    /// <summary>
    /// Gets a value indicating whether the restricted API is enabled.
    /// </summary>
    public Boolean RestrictedAPIEnabled { get; private set; }
    /// <summary>
    /// Gets a value indicating whether the consumption of GNSS server services is allowed for demonstration purposes.
    /// </summary>
    public Boolean DemoEnabled { get; private set; }
    /// <summary>
    /// Gets a value indicating whether the authorization is indicating that the demonstration mode has a usage limit of epochs.
    /// </summary>
    public Boolean IsDemoEpoch { get; private set; }
    /// <summary>
    /// Gets a value indicating whether the authorization is indicating that the demonstration mode has a usage time limit. This implies the <see cref="DemoDurationMinutes"/> property is also valid.
    /// </summary>
    public Boolean IsDemoDuration { get; private set; }
    /// <summary>
    /// Gets the number of minutes remaining of demonstration mode usage
    /// </summary>
    public Int32 DemoDurationMinutes { get; private set; }
    /// <summary>
    /// Gets a value indicating whether the authorization is indicating that the GNSSDirect server high accuracy positioning functions should be allowed.
    /// </summary>
    public Boolean HighAccuracyEnabled { get; private set; }
    /// <summary>
    /// Gets a value indicating whether the authorization is indicating that the GNSSDirect server high accuracy positioning functions at higher frequencies should be allowed.
    /// </summary>
    public Boolean MultiHzPositionsEnabled { get; private set; }
    /// <summary>
    /// Gets a value indicating whether the authorization is indicating that the 'internal' GNSS communication methods are allowed. This means it is allowing the GNSSDirect server to handle the serial communication with the receiver.
    /// </summary>
    public Boolean InternalGNSSEnabled { get; private set; }
    /// <summary>
    /// Gets a value indicating whether the server is currently handling the serial communication with the receiver.
    /// </summary>
    public Boolean UsingInternalGNSS { get; private set; }
    /// <summary>
    /// Gets a value indicating whether the authorization is indicating that the GNSSDirect server catalyst functions should be allowed.
    /// </summary>
    /// <value>
    ///   <c>true</c> if [catalyst enabled]; otherwise, <c>false</c>.
    /// </value>
    public Boolean CatalystEnabled { get; private set; }

    /// <summary>
    /// Gets a value indicating whether the server is using the catalyst. 
    /// </summary>
    /// <value>
    ///   <c>true</c> if [using catalyst]; otherwise, <c>false</c>.
    /// </value>
    public Boolean UsingCatalyst { get; private set; }

    /// <summary>
    /// The validated authorization data, kept so that the epoch limit can be rechecked on each week
    /// time.
    /// </summary>
    private XBODataSet InternalAuthorizationInfo { get; set; }

    private Int32 connectionID;
    /// <summary>
    /// The connection ID. Used for logging purposes.
    /// </summary>
    public Int32 ConnectionID
    {
        get { return connectionID; }

        private set { connectionID = value; }
    }

    private Uri connectionUri;
    /// <summary>
    /// The connection URI.
    /// </summary>
    public Uri ConnectionUri
    {
        get { return connectionUri; }

        set { connectionUri = value; }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="PermissionsSession"/> class.
    /// </summary>
    /// <param name="authorizationInfo">The authorization information.</param>
    /// <param name="manager">The manager.</param>
    /// <param name="serverHandler">The server handler.</param>
    /// <exception cref="ArgumentNullException">
    /// authorizationInfo is null. - or -
    /// The GNSS Engine Manager is null.
    /// </exception>
    /// <exception cref="UnauthorizedAccessException"></exception>
    public PermissionsSession(Brimeto.PacificBay.Authorization.Core.IAuthorizationInfo authorizationInfo, GNSSEngineManager manager, ClientSession serverHandler)
    {
        if (authorizationInfo == null) throw new ArgumentNullException(nameof(authorizationInfo));
        if (manager == null) throw new ArgumentNullException(nameof(manager));
        if (serverHandler == null) throw new ArgumentNullException(nameof(serverHandler));
        this.ConnectionID = serverHandler.ConnectionID;
        XBODataSet authorizationInfoV2;
        // Validation comes first, so no licence flag is read from authorization data that failed
        // validation. On failure no session is created.
        if (!AuthorizationManager.ValidateAuthorizationInfoV2(authorizationInfo, out authorizationInfoV2)) throw new UnauthorizedAccessException();
        this.RestrictedAPIEnabled = AuthorizationManager.RestrictedAPIEnabled(authorizationInfoV2);
        this.ReceiverEnabled = AuthorizationManager.ReceiverEnabled(authorizationInfoV2);
        this.DemoEnabled = AuthorizationManager.DemoEnabled(authorizationInfoV2);
        this.IsDemoEpoch = AuthorizationManager.IsDemoEpoch(authorizationInfoV2);
        this.IsDemoDuration = AuthorizationManager.IsDemoDuration(authorizationInfoV2);
        // DemoDurationMinutes stays 0 unless the licence has a duration limit.
        if (this.IsDemoDuration) this.DemoDurationMinutes = AuthorizationManager.DemoDurationMinutes(authorizationInfoV2);
        this.HighAccuracyEnabled = AuthorizationManager.HighAccuracyEnabled(authorizationInfoV2);
        this.MultiHzPositionsEnabled = AuthorizationManager.MultiHzPositionsEnabled(authorizationInfoV2);
        this.InternalGNSSEnabled = AuthorizationManager.InternalGNSSEnabled(authorizationInfoV2);
        this.UsingInternalGNSS = false;
        this.CatalystEnabled = AuthorizationManager.CatalystEnabled(authorizationInfoV2);
        this.UsingCatalyst = false;
        this.AuthorizationInfo = authorizationInfo;
        this.InternalAuthorizationInfo = authorizationInfoV2;
        this.ReceiverConfiguration = new Brimeto.PacificBay.GNSS.System.GNSS.SendData.ReceiverConfiguration();
        this.gnssEngineManager = manager;
        this.notifier = serverHandler;
        // notifier must be assigned before the proxy is created and its events are wired, because
        // every handler forwards through notifier.
        this.engineProxy = new ReceiverEngineProxy(this, this.gnssEngineManager);
        this.ConnectEventHandlers(this.engineProxy);
        // The handle is created unsignalled. It is reset before each connect and set by
        // OnReceiverDisconnected.
        this.pmWaitHandle = new ManualResetEvent(false);
    }

    public void HandleConnectRequest(Brimeto.GNSSDirect.Server.v2.ConnectRequest connectRequest)
    {

        try
        {
            var schemeInternal = new ConnectionScheme(GNSSEngineManager.InternalSerialScheme, GNSSEngineManager.VirtualSerialScheme);
            var schemeHTTP = new ConnectionScheme("http", "https");
            // Both flags are recomputed on each connect request, comparing scheme names without
            // regard to case. A scheme that is neither internal or virtual serial nor http or
            // https leaves both false.
            UsingInternalGNSS = schemeInternal.SupportedSchemes
                                              .Where(s => string.Compare(s, connectRequest.ConnectionUri.Scheme, true) == 0)
                                              .Any();
            UsingCatalyst = schemeHTTP.SupportedSchemes
                                      .Where(s => string.Compare(s, connectRequest.ConnectionUri.Scheme, true) == 0)
                                      .Any();

            // We need to check if the user is allowed to connect before we actually connect.
            if (this.UsingCatalyst)
            {
                this.RequestPlatformPermissions(this, connectRequest.ConnectionUri);
            }
            else
            {
                // For non-HTTP schemes no platform check is made, and the connection proceeds as
                // if permission were granted.
                this.OnPlatformPermissionsResults(connectRequest.ConnectionUri, true);
            }
        }
        catch (Exception e)
        {
            Log.Instance<PermissionsSession>(this).ErrorFormat($"Unable to request platform permission level. {e.Message}", ConnectionID, e);
        }
    }

    public void OnPlatformPermissionsResults(Uri connectionUri, Boolean granted)
    {
        try
        {

            if (granted)
            {
                Log.Instance<PermissionsSession>(this).DebugFormat("Connection {0}: Platform permissions granted. Creating GNSS engine client.", ConnectionID);

                Log.Instance<PermissionsSession>(this).DebugFormat("Connection {0}: Connecting to URI {1}.", this.ConnectionID, connectionUri.ToString());
                // The handle is reset before ConnectTo so that Dispose, after this connection,
                // waits for the Disconnected event that belongs to it.
                pmWaitHandle?.Reset();
            }
            else
            {
                // A denied platform permission is reported as a plain connect failure, and the
                // client is then closed.
                this.FailConnection(UriConnectFailedReason.FailedToConnect);
                return;
            }

            this.engineProxy.ConnectTo(connectionUri);
        }
        catch (Exception e)
        {
            Log.Instance<PermissionsSession>(this).ErrorFormat($"Unable to connect. {e.Message}", ConnectionID, e);
        }
    }

    /// <summary>
    /// Handles a packet ID request
    /// </summary>
    /// <param name="packetID"></param>
    public void HandlePacketIdRequest(Brimeto.GNSSDirect.Server.v2.GNSSPacketID packetID)
    {
        // Packet IDs other than the three handled here are ignored.
        switch (packetID)
        {
            case Brimeto.GNSSDirect.Server.v2.GNSSPacketID.DisconnectRequest:
                Log.Instance<PermissionsSession>(this).DebugFormat("Connection {0}: Configuration Request Granted.", this.ConnectionID);
                // Disconnecting leads to OnReceiverDisconnected when the proxy raises
                // Disconnected, and that handler also closes the client.
                this.DisconnectReceiver();

                break;
            case Brimeto.GNSSDirect.Server.v2.GNSSPacketID.ResetRequest:
                Log.Instance<PermissionsSession>(this).DebugFormat("Connection {0}: Configuration Permission Granted.", this.ConnectionID);

                try
                {
                    if (this.engineProxy != null)
                    {
                        this.engineProxy.Reset();
                    }
                }
                catch (Exception e)
                {
                    Log.Instance<PermissionsSession>(this).ErrorFormat($"Unable to handle the configuration permission grant. {e.Message}", ConnectionID, e);
                }

                break;
            case Brimeto.GNSSDirect.Server.v2.GNSSPacketID.PowerDownRequest:
                Log.Instance<PermissionsSession>(this).DebugFormat("Connection {0}: Power Down Request Granted.", this.ConnectionID);

                try
                {
                    if (this.engineProxy != null)
                    {
                        this.engineProxy.PowerDown();
                    }
                }
                catch (Exception e)
                {
                    Log.Instance<PermissionsSession>(this).ErrorFormat($"Unable to handle the power down request. {e.Message}", ConnectionID, e);
                }
                break;
        }
        
    }

    /// <summary>
    /// Handles the installation of an option on the receiver
    /// </summary>
    /// <param name="installOptionRequest">The install option request.</param>
    public void HandleInstallOptionRequest(Brimeto.GNSSDirect.Server.v2.InstallOptionRequest installOptionRequest)
    {
        Log.Instance<PermissionsSession>(this).DebugFormat("Connection {0}: Install Option Granted.", this.ConnectionID);

        try
        {
            if (this.engineProxy != null)
            {
                this.engineProxy.InstallOption(installOptionRequest.OptionKey);
            }
        }
        catch (Exception e)
        {
            Log.Instance<PermissionsSession>(this).ErrorFormat($"Unable to handle Option Installation. {e.Message}", ConnectionID, e);
        }
    }

    /// <summary>
    /// Handles the apply NMEA Output Settings request.
    /// </summary>
    /// <param name="settings">The NMEA Output Settings to apply.</param>
    public void ApplyNmeaOutputSettings(NmeaOutputSettingsMessage settings)
    {
        Log.Instance<PermissionsSession>(this).DebugFormat("Connection {0}: Apply NMEA Output Settings request.", this.ConnectionID);

        try
        {
            if (this.engineProxy != null)
            {
                this.engineProxy.ApplyNMEAOutputSettings(settings.NMEASettings);
            }
        }
        catch (Exception e)
        {
            Log.Instance<PermissionsSession>(this).ErrorFormat($"Unable to handle the apply NMEA settings request. {e.Message}", ConnectionID, e);
        }
    }

    /// <summary>
    /// Applies the updated receiver configuration
    /// </summary>
    /// <param name="receiverConfiguration">The updated receiver configuration.</param>
    public void ApplyReceiverConfiguration(Brimeto.PacificBay.GNSS.System.GNSS.SendData.IReceiverConfiguration receiverConfiguration)
    {
        Log.Instance<PermissionsSession>(this).DebugFormat("Connection {0}: Receiver Configuration Changed.", this.ConnectionID);

        try
        {
            if (this.engineProxy != null)
            {
                // Assigning the property hands the configuration to the engine. After disposal the
                // proxy is null and the request is dropped.
                this.engineProxy.ReceiverConfiguration = receiverConfiguration;
            }
        }
        catch (Exception e)
        {
            Log.Instance<PermissionsSession>(this).ErrorFormat($"Unable to handle receiver configuration change request. {e.Message}", ConnectionID, e);
        }
    }

    /// <summary>
    /// Handles the Ack
    /// </summary>
    /// <param name="packetID"></param>
    public void HandleOperationAck(Brimeto.GNSSDirect.Server.v2.GNSSPacketID packetID)
    {
        switch (packetID)
        {
            case Brimeto.GNSSDirect.Server.v2.GNSSPacketID.OperationOccurringAck:
                Log.Instance<PermissionsSession>(this).DebugFormat("Connection {0}: Handling the Operation Occurring Ack.", this.ConnectionID);

                try
                {
                    if (this.engineProxy != null)
                    {
                        // The client's OperationOccurringAck releases the hold that a reported
                        // operation request left in place.
                        this.engineProxy.ReleaseOperationHold();
                    }
                }
                catch (Exception e)
                {
                    Log.Instance<PermissionsSession>(this).ErrorFormat($"Unable to handle Operation Occurring Ack. {e.Message}", ConnectionID, e);
                }
                break;
            case Brimeto.GNSSDirect.Server.v2.GNSSPacketID.ConfigurationChangingReceivedAck:
                Log.Instance<PermissionsSession>(this).DebugFormat("Connection {0}: Handling the Connect Ack.", this.ConnectionID);

                try
                {
                    if (this.engineProxy != null)
                    {
                        // The Connect ack releases the configuration hold left after a
                        // configuration snapshot was sent to the client.
                        this.engineProxy.ReleaseConfigurationHold();
                    }
                }
                catch (Exception e)
                {
                    Log.Instance<PermissionsSession>(this).ErrorFormat($"Unable to Ack Connect. {e.Message}", ConnectionID, e);
                }
                break;
        }
    }

    /// <summary>
    /// Handles the fatal connect failure.
    /// </summary>
    /// <param name="reason">The reason.</param>
    public void FailConnection(UriConnectFailedReason reason)
    {
        this.OnConnectFailed(reason);
    }

    #region IDisposable Support
    // This code added to correctly implement the disposable pattern.
    /// <summary>
    /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
    /// </summary>
    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }
    #endregion

    private void DisconnectReceiver()
    {
        try
        {
            // A local copy keeps the reference used for the call the same as the one checked, even
            // if Dispose clears engineProxy in between.
            ReceiverEngineProxy engineProxyLocal = this.engineProxy;
            if (engineProxyLocal != null)
            {
                engineProxyLocal.Disconnect();
            }
        }
        catch (Exception e)
        {
            Log.Instance<PermissionsSession>(this).ErrorFormat($"Unable to disconnect the receiver. {e.Message}", ConnectionID, e);
        }
    }

    private void ConnectEventHandlers(ReceiverEngineProxy client)
    {
        try
        {
            client.Connected += this.OnReceiverConnected;
            client.Disconnected += this.OnReceiverDisconnected;
            client.ConnectFailed += this.OnConnectFailed;
            client.HardwareStatusReceived += this.OnHardwareStatus;
            client.WeekTimeReceived += this.OnWeekTime;
            client.TrackingStateReceived += this.OnTrackingState;
            client.PositionSolutionReceived += this.OnPositionSolution;
            client.RTCStatusReceived += this.OnRtcStatus;
            client.InternetStatusReceived += this.OnRtcInternetStatus;
            client.OmniSTARStatusReceived += this.OnRtcOmniStarStatus;
            client.SBASStatusReceived += this.OnRtcSbasStatus;
            client.ITRFEpochStatusReceived += this.OnRtcItrfEpochStatus;
            client.RTXSubscriptionStatusReceived += this.OnRtxSubscriptionStatus;
            client.OperationStarted += this.OnReceiverOperationRequested;
            client.OperationCompleted += this.OnReceiverOperationResult;
            client.EpochDataReady += this.OnReceiverOperationAcknowledged;
            client.ConfigurationApplied += this.OnReceiverConfigurationReceived;
            client.ConfigurationChanged += this.OnReceiverConfigurationChanged;
            client.StatusRefreshed += this.OnReceiverReset;
            client.IdentifierChanged += this.OnUserConfigurationRequired;
            client.SessionIdChanged += this.OnUserPermissionRequired;
        }
        catch (Exception e)
        {
            Log.Instance<PermissionsSession>(this).ErrorFormat($"Unable to ConnectEventHandler {e.Message}", ConnectionID, e);
            // The error is rethrown so the constructor fails rather than returning a session with
            // only some events wired.
            throw;
        }
    }

    private void DisconnectEventHandlers(ReceiverEngineProxy client)
    {
        try
        {
            // Handlers are detached in the reverse of the order in which ConnectEventHandlers
            // attached them.
            client.SessionIdChanged -= this.OnUserPermissionRequired;
            client.IdentifierChanged -= this.OnUserConfigurationRequired;
            client.StatusRefreshed -= this.OnReceiverReset;
            client.ConfigurationChanged -= this.OnReceiverConfigurationChanged;
            client.ConfigurationApplied -= this.OnReceiverConfigurationReceived;
            client.EpochDataReady -= this.OnReceiverOperationAcknowledged;
            client.OperationCompleted -= this.OnReceiverOperationResult;
            client.OperationStarted -= this.OnReceiverOperationRequested;
            client.RTXSubscriptionStatusReceived -= this.OnRtxSubscriptionStatus;
            client.ITRFEpochStatusReceived -= this.OnRtcItrfEpochStatus;
            client.SBASStatusReceived -= this.OnRtcSbasStatus;
            client.OmniSTARStatusReceived -= this.OnRtcOmniStarStatus;
            client.InternetStatusReceived -= this.OnRtcInternetStatus;
            client.RTCStatusReceived -= this.OnRtcStatus;
            client.PositionSolutionReceived -= this.OnPositionSolution;
            client.TrackingStateReceived -= this.OnTrackingState;
            client.WeekTimeReceived -= this.OnWeekTime;
            client.HardwareStatusReceived -= this.OnHardwareStatus;
            client.ConnectFailed -= this.OnConnectFailed;
            client.Disconnected -= this.OnReceiverDisconnected;
            client.Connected -= this.OnReceiverConnected;
        }
        catch (Exception e)
        {
            Log.Instance<PermissionsSession>(this).ErrorFormat($"Unable to DisconnectEventHandler {e.Message}", ConnectionID, e);
            throw;
        }
    }

    #region engineProxy Event Handlers
    /// <summary>
    /// Handles a user permission request of the receiver engine.
    /// </summary>
    /// <param name="optionKey">The key.</param>
    protected virtual void OnUserPermissionRequired(Guid optionKey)
    {
        try
        {
            // When the server handles permissions itself, the request is raised as
            // UserPermissionRequired and the client is not asked. The return prevents asking both.
            if (UserPermissionHandler.HandledByServer)
            {
                ProtectedEventHandlerExtensions.Publish(this.UserPermissionRequired, optionKey);
                return;
            }

            this.notifier?.SendUserPermissionRequest(new Brimeto.GNSSDirect.Server.v2.UserPermissionRequest(optionKey, Brimeto.GNSSDirect.Server.v2.UserPermissionRequest.RequestType.Operation));
        }
        catch (Exception e)
        {
            Log.Instance<PermissionsSession>(this).ErrorFormat($"Failed to request user permission upon Install Option Result Available. {e.Message}", ConnectionID, e);
        }
    }

    /// <summary>
    /// Handles a user configuration permission request of the receiver engine.
    /// </summary>
    /// <param name="key">The key.</param>
    protected virtual void OnUserConfigurationRequired(Guid key)
    {
        try
        {
            // The same routing as OnUserPermissionRequired applies, but a request sent to the
            // client is marked as a configuration request rather than an operation request.
            if (UserPermissionHandler.HandledByServer)
            {
                ProtectedEventHandlerExtensions.Publish(this.UserPermissionRequired, key);
                return;
            }

            Log.Instance<PermissionsSession>(this).TraceFormat("Connection {0}: Sending Configuration Permission Request to HostLink.", this.ConnectionID, key);

            if (this.notifier != null)
            {
                this.notifier.SendUserPermissionRequest(new Brimeto.GNSSDirect.Server.v2.UserPermissionRequest(key, Brimeto.GNSSDirect.Server.v2.UserPermissionRequest.RequestType.Configuration));
                Log.Instance<PermissionsSession>(this).TraceFormat("Connection {0}: Done Sending Configuration Permission Request.", this.ConnectionID);
            }
        }
        catch (Exception e)
        {
            Log.Instance<PermissionsSession>(this).ErrorFormat($"Unable to request user permission for configuration. {e.Message}", ConnectionID, e);
        }
    }
    
    /// <summary>
    /// Handles the receiver connection.
    /// </summary>
    /// <param name="receiverInfo">The receiver info.</param>
    /// <param name="receiverCapabilities">The receiver capabilities.</param>
    protected virtual void OnReceiverConnected(Brimeto.PacificBay.GNSS.System.GNSS.Data.IReceiverInfo receiverInfo, Brimeto.PacificBay.GNSS.System.GNSS.Data.IReceiverCapabilities receiverCapabilities)
    {
        try
        {
            this.notifier?.SendSessionStatus(new ReceiverProfile(receiverInfo, receiverCapabilities));
        }
        catch (Exception e)
        {
            Log.Instance<PermissionsSession>(this).ErrorFormat($"Unable to send the connect response. {e.Message}", ConnectionID, e);
        }

    }

    /// <summary>
    /// Handles the receiver disconnection.
    /// </summary>
    /// <param name="reason">The reason.</param>
    protected virtual void OnReceiverDisconnected(DisconnectedReason reason)
    {
        try
        {
            // The handle is set before notifying the client, so a waiting Dispose is released even
            // if SendDisconnected throws.
            this.pmWaitHandle?.Set();

            this.notifier?.SendDisconnected(reason);
        }
        catch (Exception e)
        {
            Log.Instance<PermissionsSession>(this).ErrorFormat($"Unable to handle the receiver disconnect. {e.Message}", ConnectionID, e);
        }

        try
        {
            // Closing runs in its own try block, so the session is still removed when notifying
            // the client fails.
            this.CloseClient();
        }
        catch (Exception e)
        {
            Log.Instance<PermissionsSession>(this).ErrorFormat($"Unable to close the client after a receiver disconnect. {e.Message}", ConnectionID, e);
        }
    }

    /// <summary>
    /// Handles a fatal connect failure.
    /// </summary>
    /// <param name="reason">The reason.</param>
    protected virtual void OnConnectFailed(UriConnectFailedReason reason)
    {
        try
        {
            // A local copy keeps the null check and the send on the same reference.
            ClientSession serverHandlerLocal = this.notifier;

            if (serverHandlerLocal != null)
            {
                // An authorization refusal is answered with an authorization response rather than
                // a connect failure, so the client can tell a licence problem from a connection
                // problem.
                if (reason == UriConnectFailedReason.NotAuthorized)
                {
                    serverHandlerLocal.SendAuthorizationResponse(new Brimeto.GNSSDirect.Server.AuthorizationResponse(Brimeto.GNSSDirect.Server.AuthorizationResponse.ResponseType.NotAuthorised));
                }
                else
                {
                    serverHandlerLocal.SendConnectFailed(reason);
                }
            }
           
        }
        catch (Exception e)
        {
            Log.Instance<PermissionsSession>(this).ErrorFormat($"Unable to send the fatal connect failure message. {e.Message}", ConnectionID, e);
        }

        try
        {
            // Closing is kept separate from notifying, so a failed send still closes the client.
            this.CloseClient();
        }
        catch (Exception e)
        {
            Log.Instance<PermissionsSession>(this).ErrorFormat($"Unable to close the client after a fatal connect failure. {e.Message}", ConnectionID, e);
        }
    }

    /// <summary>
    /// Handles the received hardware status.
    /// </summary>
    /// <param name="hardwareStatus">The hardware status.</param>
    protected virtual void OnHardwareStatus(Brimeto.PacificBay.GNSS.System.GNSS.ReceivedData.Status.IHardwareStatus hardwareStatus)
    {
        try
        {
            this.notifier?.SendHardwareStatus(hardwareStatus);
        }
        catch (Exception e)
        {
            Log.Instance<PermissionsSession>(this).ErrorFormat($"Unable to send the hardware status response. {e.Message}", ConnectionID, e);
        }
    }

    /// <summary>
    /// Handles the received week time.
    /// </summary>
    /// <param name="wt">The wt.</param>
    protected virtual void OnWeekTime(Brimeto.PacificBay.GNSS.Core.Data.Epoch.IWeekTime wt)
    {
        try
        {
            // Demo expiry is driven by the receiver's time converted to UTC, not by the server
            // clock.
            DateTime utcDT = wt.DateTime.ToUTC();

            // Update authorization so we can check for expired demos.
            AuthorizationManager.Update(utcDT);

            // Check for a demo server thats out of its time.
            if (this.IsDemoDuration)
            {
                // The demo clock starts at the first week time received, not when the session is
                // created. It measures elapsed local time from then and is checked only when a
                // week time arrives. With DemoDurationMinutes 30, the first week time seen at or
                // after 30.0 elapsed minutes closes the client instead of being forwarded.
                if (this.demoDuration == null)
                {
                    this.demoDuration = new Stopwatch();
                    this.demoDuration.Start();
                }
                else if (this.demoDuration.Elapsed.TotalMinutes >= this.DemoDurationMinutes)
                {
                    this.demoDuration.Stop();
                    // The stopwatch is cleared on expiry. A week time that still arrives
                    // afterwards starts a new one.
                    this.demoDuration = null;

                    this.notifier?.SendUnsupportedResponse();

                    // don't send the week time, exit now.
                    ProtectedEventHandlerExtensions.Publish(this.ClientClosed);
                    // ClientClosed is raised directly, with the same effect as CloseClient, and
                    // the week time is not forwarded.
                    return;
                }
            }
            else if (this.IsDemoEpoch)
            {
                // The epoch limit is checked only when there is no duration limit. A licence with
                // both limits is governed by the duration alone.
                if (AuthorizationManager.DemoEpochHasExpired(this.InternalAuthorizationInfo))
                {
                    this.notifier?.SendUnsupportedResponse();

                    // don't send the week time, exit now.
                    ProtectedEventHandlerExtensions.Publish(this.ClientClosed);
                    return;
                }
            }

            this.notifier?.SendWeekTime(wt);
        }
        catch (Exception e)
        {
            Log.Instance<PermissionsSession>(this).ErrorFormat($"Unable to handle the client connection. {e.Message}", ConnectionID, e);
        }
    }

    /// <summary>
    /// Handles the received tracking state.
    /// </summary>
    /// <param name="ts">The ts.</param>
    protected virtual void OnTrackingState(Brimeto.PacificBay.GNSS.Core.Data.Epoch.ITrackingState ts)
    {
        try
        {
            this.notifier?.SendTrackingState(ts);
        }
        catch (Exception e)
        {
            Log.Instance<PermissionsSession>(this).ErrorFormat($"Unable to handle the tracking state response. {e.Message}", ConnectionID, e);
        }

    }

    /// <summary>
    /// Handles the received position solution.
    /// </summary>
    /// <param name="ps">The ps.</param>
    protected virtual void OnPositionSolution(Brimeto.PacificBay.GNSS.Core.Data.Epoch.IPositionSolution ps)
    {
        try
        {
            this.notifier?.SendPositionSolution(ps);
        }
        catch (Exception e)
        {
            Log.Instance<PermissionsSession>(this).ErrorFormat($"Unable to send the position response. {e.Message}", ConnectionID, e);
        }
    }

    /// <summary>
    /// Handles the received RTC status.
    /// </summary>
    /// <param name="RTCStatus">The RTCStatus.</param>
    protected virtual void OnRtcStatus(Brimeto.PacificBay.GNSS.System.GNSS.RTC.ReceivedData.IRTCStatus RTCStatus)
    {
        try
        {
            this.notifier?.SendRtcStatus(RTCStatus);
        }
        catch (Exception e)
        {
            Log.Instance<PermissionsSession>(this).ErrorFormat($"Unable to send the RTC status response. {e.Message}", ConnectionID, e);
        }
    }

    /// <summary>
    /// Handles the received RTC internet status.
    /// </summary>
    /// <param name="internetStatus">The internetStatus.</param>
    protected virtual void OnRtcInternetStatus(Brimeto.PacificBay.GNSS.System.GNSS.RTC.ReceivedData.IRTCStatusInternet internetStatus)
    {
        try
        {
            this.notifier?.SendRtcStatusInternet(internetStatus);
        }
        catch (Exception e)
        {
            Log.Instance<PermissionsSession>(this).ErrorFormat($"Unable to send the RTC internet status response. {e.Message}", ConnectionID, e);
        }
    }

    /// <summary>
    /// Handles the received RTC SBAS status.
    /// </summary>
    /// <param name="sbasStatus">The sbasStatus.</param>
    protected virtual void OnRtcSbasStatus(Brimeto.PacificBay.GNSS.System.GNSS.RTC.ReceivedData.IRTCStatusSBAS sbasStatus)
    {
        try
        {
            this.notifier?.SendRtcStatusSbas(sbasStatus);
        }
        catch (Exception e)
        {
            Log.Instance<PermissionsSession>(this).ErrorFormat($"Unable to send the RTC SBAS status response. {e.Message}", ConnectionID, e);
        }

    }

    /// <summary>
    /// Handles the received RTC OmniSTAR status.
    /// </summary>
    /// <param name="omnistarStatus">The omnistarStatus.</param>
    protected virtual void OnRtcOmniStarStatus(Brimeto.PacificBay.GNSS.System.GNSS.RTC.ReceivedData.IRTCStatusOmniSTAR omnistarStatus)
    {
        try
        {
            this.notifier?.SendRtcStatusOmniStar(omnistarStatus);
        }
        catch (Exception e)
        {
            Log.Instance<PermissionsSession>(this).ErrorFormat($"Unable to send the RTC Omnistar status response. {e.Message}", ConnectionID, e);
        }
    }

    /// <summary>
    /// Handles the received RTC ITRF epoch status.
    /// </summary>
    /// <param name="itrfEpochStatus">The itrfEpochStatus.</param>
    protected virtual void OnRtcItrfEpochStatus(Brimeto.PacificBay.GNSS.System.GNSS.RTC.ReceivedData.IRTCStatusITRFEpoch itrfEpochStatus)
    {
        try
        {
            this.notifier?.SendRtcStatusItrfEpoch(itrfEpochStatus);
        }
        catch (Exception e)
        {
            Log.Instance<PermissionsSession>(this).ErrorFormat($"Unable to send the RTC ITRF Epoch status response. {e.Message}", ConnectionID, e);
        }
    }

    /// <summary>
    /// Handles the received RTX subscription status.
    /// </summary>
    /// <param name="rtxStatus">The RTXStatus.</param>
    protected virtual void OnRtxSubscriptionStatus(System.Collections.ObjectModel.ReadOnlyDictionary<Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types.RTXSubscriptionType, Brimeto.PacificBay.GNSS.System.GNSS.RTC.ReceivedData.IRTCStatusRTXSubscription> rtxStatus)
    {
        try
        {
            this.notifier?.SendRtxSubscriptions(rtxStatus);
        }
        catch (Exception e)
        {
            Log.Instance<PermissionsSession>(this).ErrorFormat($"Unable to send the RTC RTX status response. {e.Message}", ConnectionID, e);
        }
    }

    /// <summary>
    /// Handles a receiver configuration received from the receiver engine.
    /// </summary>
    /// <param name="config">The config.</param>
    protected virtual void OnReceiverConfigurationReceived(Brimeto.PacificBay.GNSS.System.GNSS.SendData.IReceiverConfiguration config)
    {
        try
        {
            // With no baseline yet, every difference flag is assumed. The first configuration
            // received is therefore always sent to the client as a snapshot.
            Brimeto.PacificBay.GNSS.System.GNSS.SendData.ReceiverConfigurationDifference diffMask = Brimeto.PacificBay.GNSS.System.GNSS.SendData.ReceiverConfigurationDifference.ReceiverSettings | Brimeto.PacificBay.GNSS.System.GNSS.SendData.ReceiverConfigurationDifference.RealtimeSettings;

            if (this.lastReceiverConfiguration != null)
            {
                diffMask = this.lastReceiverConfiguration.Differences(config);
            }

            if (diffMask != 0)
            {
                this.notifier?.SendEngineSnapshot(new ReceiverConfigurationHolder(config));
                return;
            }

            // config hasn't changed, don't bother.
            if (this.engineProxy != null)
            {
                // An unchanged configuration needs no client review, so the configuration hold is
                // released here. After a snapshot is sent, it is released instead when the client
                // sends the Connect ack.
                this.engineProxy.ReleaseConfigurationHold();
            }
        }
        catch (Exception e)
        {
            Log.Instance<PermissionsSession>(this).ErrorFormat($"Unable to send the receiver configuration changed. {e.Message}", ConnectionID, e);
        }
    }

    /// <summary>
    /// Handles a changed receiver configuration of the receiver engine.
    /// </summary>
    /// <param name="config">The config.</param>
    protected virtual void OnReceiverConfigurationChanged(Brimeto.PacificBay.GNSS.System.GNSS.SendData.IReceiverConfiguration config)
    {
        try
        {
            // As in OnReceiverConfigurationReceived, the first update always counts as changed, so
            // ConfigurationAccepted is sent for it.
            Brimeto.PacificBay.GNSS.System.GNSS.SendData.ReceiverConfigurationDifference diffMask = Brimeto.PacificBay.GNSS.System.GNSS.SendData.ReceiverConfigurationDifference.ReceiverSettings | Brimeto.PacificBay.GNSS.System.GNSS.SendData.ReceiverConfigurationDifference.RealtimeSettings;
            if (this.lastReceiverConfiguration != null)
            {
                diffMask = this.lastReceiverConfiguration.Differences(config);
            }
            if (diffMask != 0)
            {
                this.notifier?.SendConfigurationAccepted();
            }
            // This is the only place the baseline is replaced. It is stored even when no
            // differences were found, and both configuration handlers compare against it.
            this.lastReceiverConfiguration = config;
        }
        catch (Exception e)
        {
            Log.Instance<PermissionsSession>(this).ErrorFormat($"Unable to send the receiver configuration updated. {e.Message}", ConnectionID, e);
        }

    }

    /// <summary>
    /// Handles a receiver configuration that was not accepted.
    /// </summary>
    protected virtual void OnReceiverReset()
    {
        try
        {
            this.notifier?.SendConfigurationFailed();
        }
        catch (Exception e)
        {
            Log.Instance<PermissionsSession>(this).ErrorFormat($"Unable to send the receiver configuration not accepted. {e.Message}", ConnectionID, e);
        }
    }

    /// <summary>
    /// Handles a receiver operation request of the receiver engine.
    /// </summary>
    /// <param name="operationRequest">The operation request.</param>
    /// <param name="granted">if set to <c>true</c> [granted].</param>
    protected virtual void OnReceiverOperationRequested(IReceiverOperation operationRequest, Boolean granted)
    {
        try
        {
            ReceiverOperationType operation = operationRequest.Operation;
            switch (operation)
            {
                case ReceiverOperationType.InstallOption:
                    // Without the restricted API, option installs go ahead without asking the
                    // client. The operation hold is released here and no status is sent.
                    if (!this.RestrictedAPIEnabled)
                    {
                        // operation granted, we are free to install options to the receiver.
                        this.engineProxy.ReleaseOperationHold();
                        return;
                    }
                    break;
            }

            // Reached for every operation type other than InstallOption, and for InstallOption
            // when the restricted API is enabled. In those cases the hold stays until the client
            // sends OperationOccurringAck.
            this.notifier?.SendReceiverData(new ReceiverOperationStatus(operationRequest, granted));
        }
        catch (Exception e)
        {
            Log.Instance<PermissionsSession>(this).ErrorFormat($"Unable to handle the receiver operation request. {e.Message}", ConnectionID, e);
        }
    }

    /// <summary>
    /// Handles a receiver operation result of the receiver engine.
    /// </summary>
    /// <param name="operationRequest"></param>
    /// <param name="granted"></param>
    protected virtual void OnReceiverOperationResult(IReceiverOperation operationRequest, Boolean granted)
    {
        try
        {
            ReceiverOperationType operation = operationRequest.Operation;
            switch (operation)
            {
                case ReceiverOperationType.InstallOption:
                    // Install option results are reported only when the restricted API is enabled,
                    // matching the request path where unrestricted installs are never shown to the
                    // client.
                    if (!this.RestrictedAPIEnabled)
                    {
                        return;
                    }
                    break;
            }

            this.notifier?.SendReceiverStatus(new ReceiverOperationBinding(operationRequest, granted));
        }
        catch (Exception e)
        {
            Log.Instance<PermissionsSession>(this).ErrorFormat($"Unable to handle feature permission request. {e.Message}", ConnectionID, e);
            return;
        }
    }

    /// <summary>
    /// Handles the acknowledgement of a receiver operation.
    /// </summary>
    protected virtual void OnReceiverOperationAcknowledged()
    {
        try
        {
            this.notifier?.SendOperationComplete();
        }
        catch (Exception e)
        {
            Log.Instance<PermissionsSession>(this).ErrorFormat($"Unable to handle performing operation event. {e.Message}", ConnectionID, e);
        }
    }
    #endregion

    #region IDisposable Support
    /// <summary>
    /// Releases unmanaged and - optionally - managed resources.
    /// </summary>
    /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
    protected virtual void Dispose(Boolean disposing)
    {
        try
        {
            Log.Instance<PermissionsSession>(this).TraceFormat("Connection {0}: Disposing.", this.ConnectionID, disposing);

            if (disposing)
            {
                EventWaitHandle waitHandleL = this.pmWaitHandle;

                var engineClientLocal = this.engineProxy;
                // engineProxy is cleared before disconnecting, so requests arriving during
                // disposal hit the null checks in the Handle and Apply methods and do nothing.
                this.engineProxy = null;
                if (engineClientLocal != null)
                {
                    if (engineClientLocal.IsConnected)
                    {
                        engineClientLocal.Disconnect();
                        if (waitHandleL != null)
                        {
                            // The wait has no timeout. It returns only once OnReceiverDisconnected
                            // sets the handle, so it blocks until the proxy raises Disconnected
                            // for this disconnect.
                            waitHandleL.WaitOne();
                        }
                    }
                    // Handlers are detached only after the wait, because the Disconnected handler
                    // is what sets the handle. Detaching first would leave the wait above with
                    // nothing to release it.
                    this.DisconnectEventHandlers(engineClientLocal);
                    engineClientLocal.Dispose();
                    engineClientLocal = null;
                }

                // The field is cleared before the handle is disposed, so the null-conditional
                // calls elsewhere skip it rather than using a disposed handle.
                this.pmWaitHandle = null;

                if (waitHandleL != null)
                {
                    waitHandleL.Dispose();
                    waitHandleL = null;
                }
            }
        }
        catch (Exception e)
        {
            Log.Instance<PermissionsSession>(this).ErrorFormat($"Exception thrown while disposing. {e.Message}", ConnectionID, e);
        }
    }
    #endregion

    /// <summary>
    /// Closes the client.
    /// </summary>
    public void CloseClient()
    {
        // Raise an event that this client has been closed so that it can be removed from the client collection.
        ProtectedEventHandlerExtensions.Publish(this.ClientClosed);
    }
}
