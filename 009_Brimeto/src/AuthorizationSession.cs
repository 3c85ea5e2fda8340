/*
 * Wraps one client connection to a GNSS receiver engine. The constructor validates the
 * authorization info, reads the feature flags from the resulting data set and creates a
 * ReceiverEngineProxy. Client requests (connect, reset, power down, option install, output
 * settings, configuration, hold releases) are forwarded to that proxy. Proxy events come back
 * through the handlers wired in RegisterEventHandlers, and most of them relay data to the
 * ClientSession2 callbacks; each handler catches and logs its own exceptions. A manual-reset wait
 * handle links connect, disconnect and Dispose, and week-time messages also enforce the demo
 * limits by raising CloseRequested.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Threading;
using Brimeto.GNSSDirect.Server;
using Brimeto.GNSSDirect.Server.Authorization;
using Brimeto.GNSSDirect.Server.v1;
using Brimeto.Logging;
using Brimeto.PacificBay.Authorization.Core;
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.Data.XBO;
using Brimeto.PacificBay.GNSS.Engine;
using Brimeto.PacificBay.GNSS.System.GNSS.SendData;
using Brimeto.PacificBay.GNSS.System.GNSS.Data;
using Brimeto.PacificBay.GNSS.System.GNSS.ReceivedData.Status;
using Brimeto.PacificBay.GNSS.Core.Data.Epoch;
using Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types;
using Brimeto.PacificBay.GNSS.System.GNSS.RTC.ReceivedData;

internal partial class AuthorizationSession : IGNSSEngineClient, IDisposable
{
    /// <summary>
    /// The accessors are empty, so subscribing does nothing and this event is never raised.
    /// </summary>
    public event ProtectedEventHandler<IRequestPlatformPermissionsListener, Uri> RequestPlatformPermissions { add { } remove { } }
    /// <summary>
    /// Raised with the permission id instead of sending a request to the client, but only while
    /// UserPermissionHandler.HandledByServer is true.
    /// </summary>
    public event ProtectedEventHandler<Guid> UserPermissionRequired;
    /// <summary>
    /// Raised through CloseClient after a disconnect or failed connect, and directly when a demo
    /// limit is reached; the subscriber decides how the session is closed.
    /// </summary>
    public event ProtectedEventHandler CloseRequested;

    public byte ProtocolVersion { get; private set; }
    public IAuthorizationInfo AuthorizationInfo { get; private set; }
    /// <summary>
    /// Set to an empty ReceiverConfiguration in the constructor. HandleReceiverConfiguration writes
    /// to the proxy's configuration, not to this property.
    /// </summary>
    public IReceiverConfiguration ReceiverConfiguration { get; set; }
    public bool ReceiverEnabled { get; private set; }
    public bool RestrictedAPIEnabled { get; private set; }
    public bool DemoEnabled { get; private set; }
    public bool IsDemoEpoch { get; private set; }
    /// <summary>
    /// When true, the duration check in OnWeekTimeReceived runs and the demo epoch check is
    /// skipped, even if IsDemoEpoch is also true.
    /// </summary>
    public bool IsDemoDuration { get; private set; }       
    /// <summary>
    /// Assigned only for duration demos; otherwise it keeps its default of 0.
    /// </summary>
    public int DemoDurationMinutes { get; private set; }       
    public bool HighAccuracyEnabled { get; private set; }
    public bool MultiHzPositionsEnabled { get; private set; }
    /// <summary>
    /// These four flags are constant false and do not depend on the authorization data.
    /// </summary>
    public bool InternalGNSSEnabled { get { return false; } }
    public bool UsingInternalGNSS { get { return false; } }
    public bool CatalystEnabled { get { return false; } }
    public bool UsingCatalyst { get { return false; } }        
    /// <summary>
    /// The data set returned by validation, kept so OnWeekTimeReceived can ask whether the demo
    /// epoch has expired.
    /// </summary>
    private XBODataSet XBODataSet { get; set; }
    public int ConnectionID { get; private set; }
    public Uri ConnectionUri { get; set; }

    private GNSSEngineManager mEngineManager;
    /// <summary>
    /// The configuration last recorded by OnReceiverConfigurationApplied. Null until the first one
    /// arrives, and null is treated as "different" by both configuration handlers.
    /// </summary>
    private IReceiverConfiguration mAppliedConfiguration;
    /// <summary>
    /// Starts unsignaled. HandleConnect resets it, OnReceiverDisconnected sets it and Dispose waits
    /// on it. It is read through a local copy everywhere because Dispose nulls it.
    /// </summary>
    private EventWaitHandle mClosedWaitHandle;
    /// <summary>
    /// Null until the first week time of a duration demo, and null again once the demo time has run
    /// out.
    /// </summary>
    private Stopwatch mDemoStopwatch;
    /// <summary>
    /// Never null after construction, because the constructor throws on a null argument.
    /// </summary>
    protected readonly ClientSession2 clientCallbacks;

    /// <summary>
    /// The order matters. Validation must succeed before any flag is read or the proxy is created,
    /// so a rejected session never gets an engine. Handlers are attached before the wait handle
    /// exists, which is why every use of the handle checks for null.
    /// </summary>
    public AuthorizationSession(IAuthorizationInfo authorizationInfo, GNSSEngineManager engineManager, ClientSession2 clientConfiguration)
    {
        if (authorizationInfo == null)
            throw new ArgumentNullException("authorizationInfo");
        if (engineManager == null)
            throw new ArgumentNullException("engineManager");
        if (clientConfiguration == null)
            throw new ArgumentNullException("clientConfiguration");

        ConnectionID = clientConfiguration.ConnectionId;

        XBODataSet xbo = null;
        // A false result throws UnauthorizedAccessException, and no field after ConnectionID is
        // assigned.
        if (!AuthorizationManager.ValidateAuthorizationInfoV1(authorizationInfo, out xbo))
            throw new UnauthorizedAccessException();
        RestrictedAPIEnabled = AuthorizationManager.RestrictedAPIEnabled(xbo);
        ReceiverEnabled = AuthorizationManager.ReceiverEnabled(xbo);
        DemoEnabled = AuthorizationManager.DemoEnabled(xbo);
        IsDemoEpoch = AuthorizationManager.IsDemoEpoch(xbo);
        IsDemoDuration = AuthorizationManager.IsDemoDuration(xbo);

        // For example, with a value of 30 the session closes at the first week time arriving 30 or
        // more minutes after the first one (see OnWeekTimeReceived).
        if (IsDemoDuration)
            DemoDurationMinutes = AuthorizationManager.DemoDurationMinutes(xbo);

        HighAccuracyEnabled = AuthorizationManager.HighAccuracyEnabled(xbo);
        MultiHzPositionsEnabled = AuthorizationManager.MultiHzPositionsEnabled(xbo);

        this.AuthorizationInfo = authorizationInfo;
        this.XBODataSet = xbo;
        ReceiverConfiguration = new Brimeto.PacificBay.GNSS.System.GNSS.SendData.ReceiverConfiguration();

        this.mEngineManager = engineManager;            
        clientCallbacks = clientConfiguration;
        // The proxy gets this session and the shared engine manager. Handlers are attached right
        // away, so any event it raises is relayed from then on.
        engineProxy = new ReceiverEngineProxy(this, mEngineManager);
        RegisterEventHandlers(engineProxy);
        mClosedWaitHandle = new ManualResetEvent(false);
    }

    /// <summary>
    /// Exceptions are logged and swallowed, so the caller never sees a failed connect from this
    /// method.
    /// </summary>
    public void HandleConnect(ConnectRequest connectRequest)
    {
        try
        {
            Log.Instance<AuthorizationSession>(this).DebugFormat("Connect Request Received: connectionID = {0}", ConnectionID);
            // A null request or URI throws here, is caught below, and ConnectTo is never reached.
            Log.Instance<AuthorizationSession>(this).InfoFormat("Connected using: connectionID = {0}, Uri = {1}", ConnectionID, connectRequest.ConnectionUri.ToString());
            // The handle is reset before connecting so that a signal left over from an earlier
            // disconnect cannot let Dispose return before this connection ends.
            var closedWH = mClosedWaitHandle;
            if (closedWH != null)
                closedWH.Reset();
            engineProxy.ConnectTo(connectRequest.ConnectionUri);
        }
        catch (Exception ex)
        {
            Log.Instance<AuthorizationSession>(this).ErrorFormat("Failed to close receiver: " + ex.Message, ConnectionID, ex);
        }
    }

    /// <summary>
    /// Handles three packet ids and ignores every other value. A disconnect goes through
    /// DisconnectReceiver; reset and power down call the proxy directly.
    /// </summary>
    public void HandleSystemPacket(GNSSPacketID ackID)
    {
        switch (ackID)
        {
            case GNSSPacketID.DisconnectRequest:
                Log.Instance<AuthorizationSession>(this).DebugFormat("PowerUp Request Received: connectionID = {0}", ConnectionID);
                DisconnectReceiver();
                break;
            case GNSSPacketID.ResetRequest:
                Log.Instance<AuthorizationSession>(this).DebugFormat("PowerDown Response Received: connectionID = {0}", ConnectionID);
                try
                {
                    // engineProxy is null after Dispose, so a packet arriving late becomes a no-op
                    // instead of throwing.
                    if (engineProxy != null)
                        engineProxy.Reset();
                }
                catch (Exception ex)
                {
                    Log.Instance<AuthorizationSession>(this).ErrorFormat("Failed to close receiver: " + ex.Message, ConnectionID, ex);
                }
                break;
            case GNSSPacketID.PowerDownRequest:
                Log.Instance<AuthorizationSession>(this).DebugFormat("PowerDown Request Received: connectionID = {0}", ConnectionID);
                try
                {
                    if (engineProxy != null)
                        engineProxy.PowerDown();
                }
                catch (Exception ex)
                {
                    Log.Instance<AuthorizationSession>(this).ErrorFormat("Failed to close receiver: " + ex.Message, ConnectionID, ex);
                }
                break;
        }
    }        

    /// <summary>
    /// Passes only the option key to the proxy. A null request throws and is logged.
    /// </summary>
    public void HandleInstallOption(InstallOptionRequest installOptionRequest)
    {
        Log.Instance<AuthorizationSession>(this).DebugFormat("Install Option Request Received: connectionID = {0}", ConnectionID);
        try
        {
            if (engineProxy != null)
                engineProxy.InstallOption(installOptionRequest.OptionKey);
        }
        catch (Exception ex)
        {
            Log.Instance<AuthorizationSession>(this).ErrorFormat("Failed to close receiver: " + ex.Message, ConnectionID, ex);
        }
    }

    public void HandleNmeaOutputSettings(NmeaOutputSettingsMessage asciiOutputSettings)
    {
        Log.Instance<AuthorizationSession>(this).DebugFormat("ASCII Output Settings Send Request Received: connectionID = {0}", ConnectionID);
        try
        {
            if (engineProxy != null)
                engineProxy.ApplyNMEAOutputSettings(asciiOutputSettings.NMEASettings);
        }
        catch (Exception ex)
        {
            Log.Instance<AuthorizationSession>(this).ErrorFormat("Failed to close receiver: " + ex.Message, ConnectionID, ex);
        }
    }        

    /// <summary>
    /// Replaces the proxy's configuration; this class's ReceiverConfiguration property is left
    /// unchanged.
    /// </summary>
    public void HandleReceiverConfiguration(IReceiverConfiguration configuration)
    {
        Log.Instance<AuthorizationSession>(this).DebugFormat("Apply Receiver Configuration Request Received: connectionID = {0}", ConnectionID);
        try
        {
            if (engineProxy != null)
                engineProxy.ReceiverConfiguration = configuration;
        }
        catch (Exception ex)
        {
            Log.Instance<AuthorizationSession>(this).ErrorFormat("Failed to close receiver: " + ex.Message, ConnectionID, ex);
        }
    }        

    /// <summary>
    /// Client acknowledgements release the matching hold on the proxy: an operation hold, or a
    /// configuration hold. Any other id is ignored.
    /// </summary>
    public void HandleOperationAck(GNSSPacketID ackID)
    {
        switch (ackID)
        {
            case GNSSPacketID.OperationOccurringAck:
                Log.Instance<AuthorizationSession>(this).DebugFormat("Operation Ack Response Received: connectionID = {0}", ConnectionID);
                try
                {
                    if (engineProxy != null)
                        engineProxy.ReleaseOperationHold();
                }
                catch (Exception ex)
                {
                    Log.Instance<AuthorizationSession>(this).ErrorFormat("Failed to close receiver: " + ex.Message, ConnectionID, ex);
                }
                break;

            case GNSSPacketID.ConfigurationChangingReceivedAck:
                Log.Instance<AuthorizationSession>(this).DebugFormat("Unknown Acknowledge Response Received: connectionID = {0}", ConnectionID);
                try
                {
                    if (engineProxy != null)
                        engineProxy.ReleaseConfigurationHold();
                }
                catch (Exception ex)
                {
                    Log.Instance<AuthorizationSession>(this).ErrorFormat("Failed to close receiver: " + ex.Message, ConnectionID, ex);
                }
                break;
        }
    }

    /// <summary>
    /// Shares its handler with the proxy's ConnectFailed event, so a failure reported either way
    /// sends the same reply and closes the client.
    /// </summary>
    public void HandleUriConnectFailed(UriConnectFailedReason reason)
    {
        OnUriConnectFailed(reason);
    }

    /// <summary>
    /// Suppressing finalization is harmless here; Dispose(false) only logs anyway.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        System.GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Only asks the proxy to disconnect. The session reacts to the disconnect in
    /// OnReceiverDisconnected, when the proxy raises Disconnected.
    /// </summary>
    private void DisconnectReceiver()
    {
        try
        {
            // The field is copied to a local first because Dispose sets engineProxy to null. Checking and
            // calling through the local avoids a null dereference if the two overlap.
            var engine = engineProxy;
            if (engine != null)
                engine.Disconnect();
        }
        catch (Exception ex)
        {
            Log.Instance<AuthorizationSession>(this).ErrorFormat("Failed to close receiver: " + ex.Message, ConnectionID, ex);
        }
    }

    /// <summary>
    /// Handler names do not always match event names. For example, EpochDataReady goes to
    /// OnReceiverOperationCancelled, ConfigurationApplied to OnReceiverConfigurationRequested,
    /// StatusRefreshed to OnReceiverStateRequested, and IdentifierChanged and SessionIdChanged to
    /// the permission handlers. Rethrowing makes the constructor fail if wiring fails.
    /// </summary>
    private void RegisterEventHandlers(ReceiverEngineProxy engine)
    {
        try
        {
            engine.Connected += OnReceiverConnected;
            engine.Disconnected += OnReceiverDisconnected;
            engine.ConnectFailed += OnUriConnectFailed;
            engine.HardwareStatusReceived += OnHardwareStatusReceived;
            engine.WeekTimeReceived += OnWeekTimeReceived;
            engine.TrackingStateReceived += OnTrackingStateReceived;
            engine.PositionSolutionReceived += OnPositionSolutionReceived;
            engine.RTCStatusReceived += OnRtcStatusReceived;
            engine.InternetStatusReceived += OnInternetStatusReceived;
            engine.OmniSTARStatusReceived += OnOmniStarStatusReceived;
            engine.SBASStatusReceived += OnSbasStatusReceived;
            engine.ITRFEpochStatusReceived += OnItrfEpochStatusReceived;
            engine.RTXSubscriptionStatusReceived += OnRtxSubscriptionStatusReceived;
            engine.OperationStarted += OnReceiverOperationStarted;
            engine.OperationCompleted += OnReceiverOperationStopped;
            engine.EpochDataReady += OnReceiverOperationCancelled;
            engine.ConfigurationApplied += OnReceiverConfigurationRequested;
            engine.ConfigurationChanged += OnReceiverConfigurationApplied;
            engine.StatusRefreshed += OnReceiverStateRequested;
            engine.IdentifierChanged += OnConfigurationPermissionRequired;
            engine.SessionIdChanged += OnOperationPermissionRequired;
        }
        catch (Exception ex)
        {
            Log.Instance<AuthorizationSession>(this).ErrorFormat("Failed to close receiver: " + ex.Message, ConnectionID, ex);
            throw;
        }
    }

    /// <summary>
    /// Detaches exactly the pairs attached in RegisterEventHandlers, in reverse order. Any pair
    /// changed in one method must be changed in the other, or a handler stays attached to the
    /// disposed proxy.
    /// </summary>
    private void RemoveEventHandlers(ReceiverEngineProxy engine)
    {
        try
        {
            engine.SessionIdChanged -= OnOperationPermissionRequired;
            engine.IdentifierChanged -= OnConfigurationPermissionRequired;
            engine.StatusRefreshed -= OnReceiverStateRequested;
            engine.ConfigurationChanged -= OnReceiverConfigurationApplied;
            engine.ConfigurationApplied -= OnReceiverConfigurationRequested;
            engine.EpochDataReady -= OnReceiverOperationCancelled;
            engine.OperationCompleted -= OnReceiverOperationStopped;
            engine.OperationStarted -= OnReceiverOperationStarted;
            engine.RTXSubscriptionStatusReceived -= OnRtxSubscriptionStatusReceived;
            engine.ITRFEpochStatusReceived -= OnItrfEpochStatusReceived;
            engine.SBASStatusReceived -= OnSbasStatusReceived;
            engine.OmniSTARStatusReceived -= OnOmniStarStatusReceived;
            engine.InternetStatusReceived -= OnInternetStatusReceived;
            engine.RTCStatusReceived -= OnRtcStatusReceived;
            engine.PositionSolutionReceived -= OnPositionSolutionReceived;
            engine.TrackingStateReceived -= OnTrackingStateReceived;
            engine.WeekTimeReceived -= OnWeekTimeReceived;
            engine.HardwareStatusReceived -= OnHardwareStatusReceived;
            engine.ConnectFailed -= OnUriConnectFailed;
            engine.Disconnected -= OnReceiverDisconnected;
            engine.Connected -= OnReceiverConnected;
        }
        catch (Exception ex)
        {
            Log.Instance<AuthorizationSession>(this).ErrorFormat("Failed to close receiver: " + ex.Message, ConnectionID, ex);
            throw;
        }
    }

    /// <summary>
    /// If the server handles permissions, only UserPermissionRequired is raised and the client gets
    /// nothing. Otherwise the client gets an Operation-type request carrying the same id.
    /// </summary>
    protected virtual void OnOperationPermissionRequired(Guid permissionId)
    {
        try
        {
            if (UserPermissionHandler.HandledByServer)
            {
                ProtectedEventHandlerExtensions.Publish<Guid, Guid>(UserPermissionRequired, permissionId);
                return;
            }
            if (clientCallbacks != null)
                clientCallbacks.SendUserPermissionRequest(new UserPermissionRequest(permissionId, UserPermissionRequest.RequestType.Operation));
        }
        catch (Exception ex)
        {
            Log.Instance<AuthorizationSession>(this).ErrorFormat("Failed to close receiver: " + ex.Message, ConnectionID, ex);
        }
    }

    /// <summary>
    /// Same routing as OnOperationPermissionRequired, but with a Configuration-type request, and it
    /// traces before and after sending.
    /// </summary>
    protected virtual void OnConfigurationPermissionRequired(Guid permissionId)
    {
        try
        {
            if (UserPermissionHandler.HandledByServer)
            {
                ProtectedEventHandlerExtensions.Publish<Guid, Guid>(UserPermissionRequired, permissionId);
                return;
            }
            Log.Instance<AuthorizationSession>(this).TraceFormat(Messages.ayb(16887), ConnectionID, permissionId);
            if (clientCallbacks != null)
            {
                clientCallbacks.SendUserPermissionRequest(new UserPermissionRequest(permissionId, UserPermissionRequest.RequestType.Configuration));
                Log.Instance<AuthorizationSession>(this).TraceFormat(Messages.ayb(16674), ConnectionID);
            }
        }
        catch (Exception ex)
        {
            Log.Instance<AuthorizationSession>(this).ErrorFormat("Failed to close receiver: " + ex.Message, ConnectionID, ex);
        }
    }

    /// <summary>
    /// Once the receiver connects, the client gets a ConfigurationResult built from the receiver's
    /// info and capabilities.
    /// </summary>
    protected virtual void OnReceiverConnected(IReceiverInfo receiverInfo, IReceiverCapabilities receiverCapabilities)
    {
        try
        {
            if (clientCallbacks != null)
                clientCallbacks.SendConfigurationResult(new ConfigurationResult(receiverInfo, receiverCapabilities));
        }
        catch (Exception ex)
        {
            Log.Instance<AuthorizationSession>(this).ErrorFormat("Failed to close receiver: " + ex.Message, ConnectionID, ex);
        }
    }

    /// <summary>
    /// The handle is set first, so a Dispose blocked in WaitOne is released even if the send below
    /// throws. After the client is told the reason, CloseRequested is raised.
    /// </summary>
    protected virtual void OnReceiverDisconnected(DisconnectedReason reason)
    {
        try
        {
            var closedWH = mClosedWaitHandle;
            if (closedWH != null)
                closedWH.Set();
            if (clientCallbacks != null)
                clientCallbacks.SendDisconnected(reason);
            CloseClient();
        }
        catch (Exception ex)
        {
            Log.Instance<AuthorizationSession>(this).ErrorFormat("Failed to close receiver: " + ex.Message, ConnectionID, ex);
        }
    }

    /// <summary>
    /// NotAuthorized becomes a NotAuthorised authorization response; every other reason is
    /// forwarded as is. The client is closed in both cases.
    /// </summary>
    protected virtual void OnUriConnectFailed(UriConnectFailedReason reason)
    {
        try
        {
            switch (reason)
            {
                case UriConnectFailedReason.NotAuthorized:
                    if (clientCallbacks != null)
                        clientCallbacks.SendAuthorizationResponse(new AuthorizationResponse(AuthorizationResponse.ResponseType.NotAuthorised));
                    break;

                default:
                    if (clientCallbacks != null)
                        clientCallbacks.SendUriConnectFailed(reason);
                    break;
            }

            CloseClient();
        }
        catch (Exception ex)
        {
            Log.Instance<AuthorizationSession>(this).ErrorFormat("Failed to close receiver: " + ex.Message, ConnectionID, ex);
        }
    }          

    /// <summary>
    /// Relays hardware status to the client unchanged.
    /// </summary>
    protected virtual void OnHardwareStatusReceived(IHardwareStatus hardwareStatus)
    {
        try
        {
            if (clientCallbacks != null)
                clientCallbacks.SendHardwareStatus(hardwareStatus);
        }
        catch (Exception ex)
        {
            Log.Instance<AuthorizationSession>(this).ErrorFormat("Failed to close receiver: " + ex.Message, ConnectionID, ex);
        }
    }

    /// <summary>
    /// Updates the authorization manager with the receiver's UTC time, then checks the demo limits
    /// before forwarding. A message that hits a limit is not forwarded.
    /// </summary>
    protected virtual void OnWeekTimeReceived(IWeekTime weekTime)
    {
        try
        {
            var utcTime = weekTime.DateTime.ToUTC();
            AuthorizationManager.Update(utcTime);

            // The stopwatch starts at the first week time, not at construction. With 30 minutes, a
            // message at 29.9 minutes passes and the first one at 30 or later ends the session.
            // With 0, the second message ends it.
            if (IsDemoDuration)
            {
                if (mDemoStopwatch == null)
                {
                    mDemoStopwatch = new Stopwatch();
                    mDemoStopwatch.Start();
                }
                else if (mDemoStopwatch.Elapsed.TotalMinutes >= DemoDurationMinutes)
                {
                    mDemoStopwatch.Stop();
                    // Clearing the stopwatch means a week time arriving after CloseRequested would
                    // start a fresh demo period.
                    mDemoStopwatch = null;
                    if (clientCallbacks != null)
                        clientCallbacks.SendNotSupported();
                    ProtectedEventHandlerExtensions.Publish(CloseRequested);
                    return;
                }
            }
            else if (IsDemoEpoch && AuthorizationManager.DemoEpochHasExpired(XBODataSet))
            {
                if (clientCallbacks != null)
                    clientCallbacks.SendNotSupported();
                ProtectedEventHandlerExtensions.Publish(CloseRequested);
                return;
            }

            // Reached only when no demo limit ended the session.
            if (clientCallbacks != null)
                clientCallbacks.SendWeekTime(weekTime);
        }
        catch (Exception ex)
        {
            Log.Instance<AuthorizationSession>(this).ErrorFormat("Failed to close receiver: " + ex.Message, ConnectionID, ex);
        }
    }

    /// <summary>
    /// Relays tracking state to the client unchanged.
    /// </summary>
    protected virtual void OnTrackingStateReceived(ITrackingState trackingState)
    {
        try
        {
            if (clientCallbacks != null)
                clientCallbacks.SendTrackingState(trackingState);
        }
        catch (Exception ex)
        {
            Log.Instance<AuthorizationSession>(this).ErrorFormat("Failed to close receiver: " + ex.Message, ConnectionID, ex);
        }
    }

    protected virtual void OnPositionSolutionReceived(IPositionSolution positionSolution)
    {
        try
        {
            // Reads the time of week and the horizontal and vertical CEA before sending. A null
            // solution or CEA throws here, so that solution is logged instead of forwarded.
            Log.Instance<AuthorizationSession>(this).DebugFormat(Messages.ayb(31459), ConnectionID, positionSolution.WeekTime.TimeOfWeekMS, positionSolution.CEA.Horizontal, positionSolution.CEA.Vertical);
            if (clientCallbacks != null)
                clientCallbacks.SendPositionSolution(positionSolution);
        }
        catch (Exception ex)
        {
            Log.Instance<AuthorizationSession>(this).ErrorFormat("Failed to close receiver: " + ex.Message, ConnectionID, ex);
        }
    }

    /// <summary>
    /// Each RTC status handler from here on forwards its status to the matching client send method.
    /// </summary>
    protected virtual void OnRtcStatusReceived(IRTCStatus status)
    {
        try
        {
            if (clientCallbacks != null)
                clientCallbacks.SendRtcStatus(status);
        }
        catch (Exception ex)
        {
            Log.Instance<AuthorizationSession>(this).ErrorFormat("Failed to close receiver: " + ex.Message, ConnectionID, ex);
        }
    }

    protected virtual void OnInternetStatusReceived(IRTCStatusInternet status)
    {
        try
        {
            if (clientCallbacks != null)
                clientCallbacks.SendRtcStatusInternet(status);
        }
        catch (Exception ex)
        {
            Log.Instance<AuthorizationSession>(this).ErrorFormat("Failed to close receiver: " + ex.Message, ConnectionID, ex);
        }
    }

    protected virtual void OnSbasStatusReceived(IRTCStatusSBAS status)
    {
        try
        {
            if (clientCallbacks != null)
                clientCallbacks.SendRtcStatusSbas(status);
        }
        catch (Exception ex)
        {
            Log.Instance<AuthorizationSession>(this).ErrorFormat("Failed to close receiver: " + ex.Message, ConnectionID, ex);
        }
    }

    protected virtual void OnOmniStarStatusReceived(IRTCStatusOmniSTAR status)
    {
        try
        {
            if (clientCallbacks != null)
                clientCallbacks.SendRtcStatusOmniStar(status);
        }
        catch (Exception ex)
        {
            Log.Instance<AuthorizationSession>(this).ErrorFormat("Failed to close receiver: " + ex.Message, ConnectionID, ex);
        }
    }

    protected virtual void OnItrfEpochStatusReceived(IRTCStatusITRFEpoch status)
    {
        try
        {
            if (clientCallbacks != null)
                clientCallbacks.SendRtcStatusItrfEpoch(status);
        }
        catch (Exception ex)
        {
            Log.Instance<AuthorizationSession>(this).ErrorFormat("Failed to close receiver: " + ex.Message, ConnectionID, ex);
        }
    }

    /// <summary>
    /// Sends the whole subscription dictionary, keyed by subscription type.
    /// </summary>
    protected virtual void OnRtxSubscriptionStatusReceived(ReadOnlyDictionary<RTXSubscriptionType, IRTCStatusRTXSubscription> subscriptions)
    {
        try
        {
            if (clientCallbacks != null)
                clientCallbacks.SendRtxSubscriptions(subscriptions);
        }
        catch (Exception ex)
        {
            Log.Instance<AuthorizationSession>(this).ErrorFormat("Failed to close receiver: " + ex.Message, ConnectionID, ex);
        }
    }

    /// <summary>
    /// Wired to ConfigurationApplied. A configuration that is new, or differs from the recorded
    /// one, is sent to the client as an RtxStatus, and the hold is left for the
    /// ConfigurationChangingReceivedAck case in HandleOperationAck. An unchanged configuration
    /// releases the hold at once. mAppliedConfiguration is not updated here.
    /// </summary>
    protected virtual void OnReceiverConfigurationRequested(IReceiverConfiguration configuration)
    {
        try
        {
            // Differences returning the default value means no difference was found.
            if (mAppliedConfiguration == null || mAppliedConfiguration.Differences(configuration) != default(ReceiverConfigurationDifference))
            {
                if (clientCallbacks != null)
                    clientCallbacks.SendRtxStatusUpdate(new RtxStatus(configuration));
            }
            else if (engineProxy != null)
            {
                engineProxy.ReleaseConfigurationHold();
            }
        }
        catch (Exception ex)
        {
            Log.Instance<AuthorizationSession>(this).ErrorFormat("Failed to close receiver: " + ex.Message, ConnectionID, ex);
        }
    }

    /// <summary>
    /// Wired to ConfigurationChanged. The client is notified only for the first configuration or a
    /// changed one, but the recorded configuration is always replaced. For example, the same
    /// configuration arriving twice notifies the client once.
    /// </summary>
    protected virtual void OnReceiverConfigurationApplied(IReceiverConfiguration configuration)
    {
        try
        {
            if (mAppliedConfiguration == null || mAppliedConfiguration.Differences(configuration) != default(ReceiverConfigurationDifference))
            {
                if (clientCallbacks != null)
                    clientCallbacks.SendInstallOptionReply();
            }
            mAppliedConfiguration = configuration;
        }
        catch (Exception ex)
        {
            Log.Instance<AuthorizationSession>(this).ErrorFormat("Failed to close receiver: " + ex.Message, ConnectionID, ex);
        }
    }

    /// <summary>
    /// Wired to StatusRefreshed; every refresh sends a configuration-change-failed message to the
    /// client.
    /// </summary>
    protected virtual void OnReceiverStateRequested()
    {
        try
        {
            if (clientCallbacks != null)
                clientCallbacks.SendConfigurationChangeFailed();
        }
        catch (Exception ex)
        {
            Log.Instance<AuthorizationSession>(this).ErrorFormat("Failed to close receiver: " + ex.Message, ConnectionID, ex);
        }
    }

    /// <summary>
    /// Without the restricted API, option installs are hidden from the client and their operation
    /// hold is released here, so they do not wait for a client acknowledgement.
    /// </summary>
    protected virtual void OnReceiverOperationStarted(IReceiverOperation operation, bool state)
    {
        try
        {
            if (operation.Operation == ReceiverOperationType.InstallOption && !RestrictedAPIEnabled)
            {
                engineProxy.ReleaseOperationHold();
                return;
            }
            if (clientCallbacks != null)
                clientCallbacks.SendEngineStatus(new ReceiverOperationReply(operation, state));
        }
        catch (Exception ex)
        {
            Log.Instance<AuthorizationSession>(this).ErrorFormat("Failed to close receiver: " + ex.Message, ConnectionID, ex);
        }
    }

    /// <summary>
    /// Applies the same filter as OnReceiverOperationStarted, so the client sees neither the start
    /// nor the end of a hidden install.
    /// </summary>
    protected virtual void OnReceiverOperationStopped(IReceiverOperation operation, bool state)
    {
        try
        {
            if (operation.Operation == ReceiverOperationType.InstallOption && !RestrictedAPIEnabled)
                return;
            if (clientCallbacks != null)
                clientCallbacks.SendEngineEvent(new ReceiverOperationRequest(operation, state));
        }
        catch (Exception ex)
        {
            Log.Instance<AuthorizationSession>(this).ErrorFormat("Failed to close receiver: " + ex.Message, ConnectionID, ex);
        }
    }

    /// <summary>
    /// Wired to EpochDataReady; each such event sends a power-down acknowledgement to the client.
    /// </summary>
    protected virtual void OnReceiverOperationCancelled()
    {
        try
        {
            if (clientCallbacks != null)
                clientCallbacks.SendPowerDownAck();
        }
        catch (Exception ex)
        {
            Log.Instance<AuthorizationSession>(this).ErrorFormat("Failed to close receiver: " + ex.Message, ConnectionID, ex);
        }
    }

    /// <summary>
    /// Only the disposing path does any work; the other path just logs.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        try
        {
            Log.Instance<AuthorizationSession>(this).TraceFormat("Disposing: Client Disposed: connectionID = {0}, disposing = {1}", ConnectionID, disposing);
            if (disposing)
            {
                var closedWH = mClosedWaitHandle;
                var client = engineProxy;
                // Clearing the field first makes the other methods treat the session as closed
                // while teardown runs.
                engineProxy = null;
                if (client != null)
                {
                    if (client.IsConnected)
                    {
                        client.Disconnect();
                        // WaitOne has no timeout, so Dispose returns only after
                        // OnReceiverDisconnected sets the handle. Handlers are still attached at
                        // this point, which lets that event arrive.
                        if (closedWH != null)
                            closedWH.WaitOne();
                    }

                    RemoveEventHandlers(client);
                    client.Dispose();
                }

                // The field is cleared before the handle is disposed, so code that copies it
                // afterwards sees null instead of a disposed handle.
                mClosedWaitHandle = null;
                if (closedWH != null)
                {
                    closedWH.Dispose();
                }
            }
        }
        catch (Exception ex)
        {
            Log.Instance<AuthorizationSession>(this).ErrorFormat("Failed to close receiver: " + ex.Message, ConnectionID, ex);
        }
    }

    /// <summary>
    /// Only raises CloseRequested. It neither disconnects nor disposes the session; that is left to
    /// the subscriber.
    /// </summary>
    public void CloseClient()
    {
        ProtectedEventHandlerExtensions.Publish(CloseRequested);
    }
}
