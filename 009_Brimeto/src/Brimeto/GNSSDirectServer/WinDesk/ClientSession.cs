/*
 * Serves one client connection to the GNSS engine. Incoming packet ids are decoded and split into
 * two groups. Ping and authorization requests are answered with a converter built at construction.
 * All other ids go to a permissions session, which is created only when authorization succeeds.
 * Authorization also chooses the GNSS packet converter, and that converter encodes every engine
 * value the Send* methods write to the connection; those methods log failures instead of throwing.
 * Events from the permissions session are re-raised through this class's own events, and Dispose
 * detaches and disposes that session.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading;
using Brimeto.GNSSDirect.Server;
using Brimeto.GNSSDirect.Server.v2;
using Brimeto.Logging;
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.GNSS.Core.Data.Epoch;
using Brimeto.PacificBay.GNSS.Engine;
using Brimeto.PacificBay.GNSS.System.GNSS.ReceivedData.Status;
using Brimeto.PacificBay.GNSS.System.GNSS.RTC.ReceivedData;
using Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types;
using Brimeto.PacificBay.Authorization.Core;

namespace Brimeto.GNSSDirectServer.WinDesk
{
  /// <summary>
  /// One session per client connection. Incoming packets arrive through ProcessPacket, and
  /// outgoing updates go out through the Send* methods. Until an authorization request succeeds,
  /// permissionsSession and packetConverter are null, so every GNSS packet and every
  /// packetConverter-based send fails inside its try block and is only logged.
  /// </summary>
  internal class ClientSession : PacketDataHandler, IDisposable
  {
    /// <summary>
    /// Backing delegate for the WritePacket event. HandlePingResponse invokes it, so WritePacket
    /// subscribers run each time a PingResponse packet arrives.
    /// </summary>
    private ProtectedEventHandler pingResponded;
    /// <summary>
    /// Backing delegate for RequestPlatformPermissions. OnRequestPlatformPermissions fills it with
    /// requests relayed from the permissions session.
    /// </summary>
    private ProtectedEventHandler<IRequestPlatformPermissionsListener, Uri> platformPermissionsRequested;
    /// <summary>
    /// Backing delegate for UserPermissionRequired. It is raised with the request Guid that the
    /// permissions session supplies.
    /// </summary>
    private ProtectedEventHandler<Guid> userPermissionRequired;
    /// <summary>
    /// Backing delegate for the ConnectionClose event. It is raised through
    /// PublishAuthorizationRevoked when the permissions session reports ClientClosed.
    /// </summary>
    private ProtectedEventHandler authorizationRevoked;
    private IClientConnection connection;
    private GNSSEngineManager gnssEngine;
    /// <summary>
    /// Authorize creates this at most once per instance, and Dispose sets it back to null. While it
    /// is null, every GNSS packet fails during dispatch.
    /// </summary>
    private PermissionsSession permissionsSession;
    /// <summary>
    /// Encodes and decodes system packets: ping, ping response, unauthorized access and
    /// authorization. It exists from construction onward, so these packets work before
    /// authorization.
    /// </summary>
    private AuthorizationPacketConverter authorizationConverter;
    /// <summary>
    /// Authorize chooses this converter. It is either a plain GnssPacketConverter or the same
    /// RestrictedPacketHandler instance that restrictedPacketHandler holds.
    /// </summary>
    private GnssPacketConverter packetConverter;
    /// <summary>
    /// This stays non-null only when the permissions session enables the restricted API.
    /// DispatchGnssPacket checks RestrictedAPIEnabled before using it.
    /// </summary>
    private RestrictedPacketHandler restrictedPacketHandler;
    private int connectionId;

    /// <summary>
    /// WritePacket and the three events below use the same lock-free add and remove pattern. Each
    /// one works on its own backing field.
    /// </summary>
    public override event ProtectedEventHandler WritePacket
    {
      add
      {
        ProtectedEventHandler protectedEventHandler1 = this.pingResponded;
        ProtectedEventHandler protectedEventHandler2;
        // This is a compare-and-swap retry loop. Suppose thread A reads D0 and builds D0+a, but
        // thread B stores D0+b first. A's CompareExchange then returns D0+b, which is not D0, so A
        // loops and builds D0+b+a. Neither subscription is lost, and no lock is taken.
        do
        {
          protectedEventHandler2 = protectedEventHandler1;
          ProtectedEventHandler protectedEventHandler3 = (ProtectedEventHandler) Delegate.Combine(protectedEventHandler2, value);
          protectedEventHandler1 = Interlocked.CompareExchange(ref this.pingResponded, protectedEventHandler3, protectedEventHandler2);
        }
        while (protectedEventHandler1 != protectedEventHandler2);
      }
      remove
      {
        ProtectedEventHandler protectedEventHandler1 = this.pingResponded;
        ProtectedEventHandler protectedEventHandler2;
        do
        {
          protectedEventHandler2 = protectedEventHandler1;
          // Delegate.Remove returns the list unchanged when the handler is not in it. Removing a
          // handler that was never added is therefore harmless.
          ProtectedEventHandler protectedEventHandler3 = (ProtectedEventHandler) Delegate.Remove(protectedEventHandler2, value);
          protectedEventHandler1 = Interlocked.CompareExchange(ref this.pingResponded, protectedEventHandler3, protectedEventHandler2);
        }
        while (protectedEventHandler1 != protectedEventHandler2);
      }
    }

    public override event ProtectedEventHandler<IRequestPlatformPermissionsListener, Uri> RequestPlatformPermissions
    {
      add
      {
        ProtectedEventHandler<IRequestPlatformPermissionsListener, Uri> eventHandler1 = this.platformPermissionsRequested;
        ProtectedEventHandler<IRequestPlatformPermissionsListener, Uri> eventHandler2;
        do
        {
          eventHandler2 = eventHandler1;
          ProtectedEventHandler<IRequestPlatformPermissionsListener, Uri> eventHandler3 = (ProtectedEventHandler<IRequestPlatformPermissionsListener, Uri>) Delegate.Combine(eventHandler2, value);
          eventHandler1 = Interlocked.CompareExchange(ref this.platformPermissionsRequested, eventHandler3, eventHandler2);
        }
        while (eventHandler1 != eventHandler2);
      }
      remove
      {
        ProtectedEventHandler<IRequestPlatformPermissionsListener, Uri> eventHandler1 = this.platformPermissionsRequested;
        ProtectedEventHandler<IRequestPlatformPermissionsListener, Uri> eventHandler2;
        do
        {
          eventHandler2 = eventHandler1;
          ProtectedEventHandler<IRequestPlatformPermissionsListener, Uri> eventHandler3 = (ProtectedEventHandler<IRequestPlatformPermissionsListener, Uri>) Delegate.Remove(eventHandler2, value);
          eventHandler1 = Interlocked.CompareExchange(ref this.platformPermissionsRequested, eventHandler3, eventHandler2);
        }
        while (eventHandler1 != eventHandler2);
      }
    }

    public override event ProtectedEventHandler<Guid> UserPermissionRequired
    {
      add
      {
        ProtectedEventHandler<Guid> protectedEventHandler1 = this.userPermissionRequired;
        ProtectedEventHandler<Guid> protectedEventHandler2;
        do
        {
          protectedEventHandler2 = protectedEventHandler1;
          ProtectedEventHandler<Guid> protectedEventHandler3 = (ProtectedEventHandler<Guid>) Delegate.Combine(protectedEventHandler2, value);
          protectedEventHandler1 = Interlocked.CompareExchange(ref this.userPermissionRequired, protectedEventHandler3, protectedEventHandler2);
        }
        while (protectedEventHandler1 != protectedEventHandler2);
      }
      remove
      {
        ProtectedEventHandler<Guid> protectedEventHandler1 = this.userPermissionRequired;
        ProtectedEventHandler<Guid> protectedEventHandler2;
        do
        {
          protectedEventHandler2 = protectedEventHandler1;
          ProtectedEventHandler<Guid> protectedEventHandler3 = (ProtectedEventHandler<Guid>) Delegate.Remove(protectedEventHandler2, value);
          protectedEventHandler1 = Interlocked.CompareExchange(ref this.userPermissionRequired, protectedEventHandler3, protectedEventHandler2);
        }
        while (protectedEventHandler1 != protectedEventHandler2);
      }
    }

    /// <summary>
    /// ConnectionClose subscribers are raised only when the permissions session reports
    /// ClientClosed. Nothing in this class raises it when the connection itself drops.
    /// </summary>
    public override event ProtectedEventHandler ConnectionClose
    {
      add
      {
        ProtectedEventHandler protectedEventHandler1 = this.authorizationRevoked;
        ProtectedEventHandler protectedEventHandler2;
        do
        {
          protectedEventHandler2 = protectedEventHandler1;
          ProtectedEventHandler protectedEventHandler3 = (ProtectedEventHandler) Delegate.Combine(protectedEventHandler2, value);
          protectedEventHandler1 = Interlocked.CompareExchange(ref this.authorizationRevoked, protectedEventHandler3, protectedEventHandler2);
        }
        while (protectedEventHandler1 != protectedEventHandler2);
      }
      remove
      {
        ProtectedEventHandler protectedEventHandler1 = this.authorizationRevoked;
        ProtectedEventHandler protectedEventHandler2;
        do
        {
          protectedEventHandler2 = protectedEventHandler1;
          ProtectedEventHandler protectedEventHandler3 = (ProtectedEventHandler) Delegate.Remove(protectedEventHandler2, value);
          protectedEventHandler1 = Interlocked.CompareExchange(ref this.authorizationRevoked, protectedEventHandler3, protectedEventHandler2);
        }
        while (protectedEventHandler1 != protectedEventHandler2);
      }
    }

    /// <summary>
    /// The ID is copied once from the connection in the constructor. It then tags every log line,
    /// so entries from concurrent clients can be told apart.
    /// </summary>
    public int ConnectionID
    {
      get => this.connectionId;
      private set => this.connectionId = value;
    }

    /// <summary>
    /// A null connection or null engine throws before any field is assigned. No partially built
    /// session is left behind.
    /// </summary>
    public ClientSession(IClientConnection connection, GNSSEngineManager gnssEngine)
    {
      if (connection == null || gnssEngine == null)
        throw new NullReferenceException();
      this.connection = connection;
      this.ConnectionID = this.connection.ConnectionID;
      this.gnssEngine = gnssEngine;
      // This is the only converter that exists before authorization. Ping replies, heartbeats,
      // unsupported responses and authorization responses all depend on it.
      this.authorizationConverter = new AuthorizationPacketConverter();
    }

    /// <summary>
    /// Dispatch runs on the numeric id first. The three system ids are handled here, None is
    /// ignored, and every other value falls through to the GNSS dispatcher. The packetVersion
    /// argument plays no part in any decision.
    /// </summary>
    public override void ProcessPacket(ushort packetId, byte packetVersion, byte[] data)
    {
      try
      {
        switch ((SystemPacketID) packetId)
        {
          case SystemPacketID.Ping:
            this.HandlePing(data);
            break;
          case SystemPacketID.PingResponse:
            this.HandlePingResponse(data);
            break;
          case SystemPacketID.RequestAuthorization:
            // If the authorization payload cannot be read, the exception lands in the catch below.
            // It is logged, and no authorization response goes back to the client.
            this.HandleAuthorizationRequest(this.authorizationConverter.ReadAuthorizationInfo(data));
            break;
          case SystemPacketID.None:
            break;
          default:
            // Any id that is not a system case is reinterpreted as a GNSSPacketID with the same
            // numeric value. GNSS, restricted and system packets therefore share a single ushort
            // id space in this routing.
            this.DispatchGnssPacket((GNSSPacketID) packetId, data);
            break;
        }
      }
      catch (Exception ex)
      {
        Brimeto.Logging.Log.Instance<ClientSession>(this).ErrorFormat("Unable to process system packet: " + ex.Message, this.ConnectionID, ex);
      }
    }

    public void DispatchGnssPacket(GNSSPacketID packetId, byte[] data)
    {
      // The field is read once here. The cases that call session all use this one instance, even
      // if Dispose clears the field while the packet is being handled.
      PermissionsSession session = this.permissionsSession;
      try
      {
        switch (packetId)
        {
          case GNSSPacketID.ConnectRequest:
            try
            {
              // Both the parse and the connect call sit in the inner try. A bad URI from either
              // one is turned into a BadUri connection failure rather than a logged error.
              session.HandleConnectRequest(this.packetConverter.ToConnectRequest(data));
              break;
            }
            catch (UriFormatException ex)
            {
              Brimeto.Logging.Log.Instance<ClientSession>(this).WarnFormat("[{0}] The consumer has passed an invalid URI to the GNSS server.", this.ConnectionID, ex);
              // Only UriFormatException takes this path. Any other exception from parsing or
              // connecting skips it and reaches the outer catch, where it is only logged.
              session.FailConnection(UriConnectFailedReason.BadUri);
              break;
            }
          case GNSSPacketID.DisconnectRequest:
            session.HandlePacketIdRequest(GNSSPacketID.DisconnectRequest);
            break;
          case GNSSPacketID.ConfigurationChangeRequest:
            try
            {
              // If parsing or applying the configuration throws any exception, the catch below
              // runs. Ordinary errors are therefore answered with a denial packet instead of
              // silence.
              session.ApplyReceiverConfiguration(this.packetConverter.ParseReceiverConfiguration(data));
              break;
            }
            catch (Exception ex)
            {
              // The denial is sent through packetConverter. If that converter is still null, the
              // send itself throws out of this catch, and the outer catch logs that exception
              // instead of the original one.
              Brimeto.Logging.Log.Instance<ClientSession>(this).WarnFormat("[{0}] The consumer has made a configuration change request that was invalid.", this.ConnectionID, ex);
              if (this.connection != null)
                this.connection.Send(this.packetConverter.ToPacket(GNSSPacketID.ConfigurationChangeDenied));
              // The rethrow reaches the outer catch, so the failure is logged twice: once here as
              // a warning and once as an error. The client receives ConfigurationChangeDenied
              // before that happens.
              throw;
            }
          case GNSSPacketID.ConfigurationChangingReceivedAck:
            session.HandleOperationAck(GNSSPacketID.ConfigurationChangingReceivedAck);
            break;
          case GNSSPacketID.OperationOccurringAck:
            session.HandleOperationAck(GNSSPacketID.OperationOccurringAck);
            break;
          // Parse errors here are not turned into a response packet. The client gets nothing back,
          // and the failure is only logged below.
          case GNSSPacketID.InstallOptionRequest:
            session.HandleInstallOptionRequest(this.packetConverter.ParseInstallOptionRequest(data));
            break;
          case GNSSPacketID.ResetRequest:
            session.HandlePacketIdRequest(GNSSPacketID.ResetRequest);
            break;
          case GNSSPacketID.PowerDownRequest:
            session.HandlePacketIdRequest(GNSSPacketID.PowerDownRequest);
            break;
          default:
            // Ids that match none of the GNSS cases are read again as RestrictedPacketID. Only
            // ApplyNMEAOutputSettingsRequest is recognised from that set.
            RestrictedPacketID restrictedPacketId = (RestrictedPacketID) packetId;
            if (restrictedPacketId == RestrictedPacketID.ApplyNMEAOutputSettingsRequest)
            {
              // This check reads the field rather than the session local. For a client without the
              // restricted API, the request is dropped with no reply, whereas any other unknown id
              // gets UnauthorizedAccessResponse.
              if (this.permissionsSession.RestrictedAPIEnabled)
                session.ApplyNmeaOutputSettings(this.restrictedPacketHandler.ParseApplyNmeaOutputSettingsRequest(data));
            }
            else
            {
              // This reply is encoded with authorizationConverter, so unknown ids are answered
              // even before the client has authorized.
              this.SendUnsupportedResponse();
            }
            break;
        }
      }
      catch (Exception ex)
      {
        Brimeto.Logging.Log.Instance<ClientSession>(this).ErrorFormat("Unable to process system packet: " + ex.Message, this.ConnectionID, ex);
      }
    }

    /// <summary>
    /// This sends a server-initiated ping. When the client answers with PingResponse, the
    /// WritePacket event fires.
    /// </summary>
    public override void SendHeartBeat()
    {
      try
      {
        Brimeto.Logging.Log.Instance<ClientSession>(this).TraceFormat("GNSSPING (ConnectionID:{0})", this.ConnectionID);
        if (this.connection == null)
          return;
        this.connection.Send(this.authorizationConverter.ToPacket(SystemPacketID.Ping));
      }
      catch (Exception ex)
      {
        Brimeto.Logging.Log.Instance<ClientSession>(this).ErrorFormat("Unable to process system packet: " + ex.Message, this.ConnectionID, ex);
      }
    }

    /// <summary>
    /// The response it sends is UnauthorizedAccessResponse. The trace text describes it as a
    /// bad-message nack.
    /// </summary>
    public void SendUnsupportedResponse()
    {
      try
      {
        Brimeto.Logging.Log.Instance<ClientSession>(this).TraceFormat("BadMsgRecived Nack to the server (ConnectionID:{0})", this.ConnectionID);
        if (this.connection == null)
          return;
        this.connection.Send(this.authorizationConverter.ToPacket(SystemPacketID.UnauthorizedAccessResponse));
      }
      catch (Exception ex)
      {
        Brimeto.Logging.Log.Instance<ClientSession>(this).ErrorFormat("Unable to process system packet: " + ex.Message, this.ConnectionID, ex);
      }
    }

    /// <summary>
    /// Only this method, SendDisconnected and SendConnectFailed pass true as Send's second
    /// argument. Every other send uses the one-argument overload.
    /// </summary>
    public void SendAuthorizationResponse(AuthorizationResponse response)
    {
      try
      {
        Brimeto.Logging.Log.Instance<ClientSession>(this).TraceFormat("SendAuthorizationResponse (ConnectionID:{0})", this.ConnectionID);
        if (this.connection == null)
          return;
        // The authorization converter encodes this, so both Authorised and NotAuthorised can be
        // sent before packetConverter exists.
        this.connection.Send(this.authorizationConverter.ToPacket(response), true);
      }
      catch (Exception ex)
      {
        Brimeto.Logging.Log.Instance<ClientSession>(this).ErrorFormat("Unable to process system packet: " + ex.Message, this.ConnectionID, ex);
      }
    }

    /// <summary>
    /// This and every send below encode through packetConverter. Before authorization they throw
    /// inside the try, and the failure is only logged.
    /// </summary>
    public void SendUserPermissionRequest(UserPermissionRequest request)
    {
      try
      {
        Brimeto.Logging.Log.Instance<ClientSession>(this).TraceFormat("PermissionRequired (ConnectionID:{0})", this.ConnectionID);
        if (this.connection == null)
          return;
        this.connection.Send(this.packetConverter.ToPacket(request));
      }
      catch (Exception ex)
      {
        Brimeto.Logging.Log.Instance<ClientSession>(this).ErrorFormat("Unable to process system packet: " + ex.Message, this.ConnectionID, ex);
      }
    }

    /// <summary>
    /// The profile is handed to the converter whole. The converter alone decides which packet type
    /// and layout the client receives.
    /// </summary>
    public void SendSessionStatus(ReceiverProfile profile)
    {
      try
      {
        Brimeto.Logging.Log.Instance<ClientSession>(this).TraceFormat("OperationStateChangedEvent (ConnectionID:{0})", this.ConnectionID);
        if (this.connection == null)
          return;
        this.connection.Send(this.packetConverter.ToPacket(profile));
      }
      catch (Exception ex)
      {
        Brimeto.Logging.Log.Instance<ClientSession>(this).ErrorFormat("Unable to process system packet: " + ex.Message, this.ConnectionID, ex);
      }
    }

    /// <summary>
    /// A null connection returns before the converter is touched. With no connection, nothing is
    /// encoded and nothing is logged as an error.
    /// </summary>
    public void SendDisconnected(DisconnectedReason reason)
    {
      try
      {
        Brimeto.Logging.Log.Instance<ClientSession>(this).TraceFormat("DeviceDisconnectedEvent (ConnectionID:{0})", this.ConnectionID);
        if (this.connection == null)
          return;
        this.connection.Send(this.packetConverter.ToPacket(reason), true);
      }
      catch (Exception ex)
      {
        Brimeto.Logging.Log.Instance<ClientSession>(this).ErrorFormat("Unable to process system packet: " + ex.Message, this.ConnectionID, ex);
      }
    }

    public void SendConnectFailed(UriConnectFailedReason reason)
    {
      try
      {
        Brimeto.Logging.Log.Instance<ClientSession>(this).TraceFormat("UriConnectEvent (ConnectionID:{0})", this.ConnectionID);
        if (this.connection == null)
          return;
        this.connection.Send(this.packetConverter.ToPacket(reason), true);
      }
      catch (Exception ex)
      {
        Brimeto.Logging.Log.Instance<ClientSession>(this).ErrorFormat("Unable to process system packet: " + ex.Message, this.ConnectionID, ex);
      }
    }

    /// <summary>
    /// Each status send below follows one pattern: trace the send, skip it if there is no
    /// connection, then encode the value with the matching ToPacket overload.
    /// </summary>
    public void SendHardwareStatus(IHardwareStatus hardwareStatus)
    {
      try
      {
        Brimeto.Logging.Log.Instance<ClientSession>(this).TraceFormat("HardwareStatus (ConnectionID:{0})", this.ConnectionID);
        if (this.connection == null)
          return;
        this.connection.Send(this.packetConverter.ToPacket(hardwareStatus));
      }
      catch (Exception ex)
      {
        Brimeto.Logging.Log.Instance<ClientSession>(this).ErrorFormat("Unable to process system packet: " + ex.Message, this.ConnectionID, ex);
      }
    }

    public void SendWeekTime(IWeekTime weekTime)
    {
      try
      {
        Brimeto.Logging.Log.Instance<ClientSession>(this).TraceFormat("WeekTime (ConnectionID:{0})", this.ConnectionID);
        if (this.connection == null)
          return;
        this.connection.Send(this.packetConverter.ToPacket(weekTime));
      }
      catch (Exception ex)
      {
        Brimeto.Logging.Log.Instance<ClientSession>(this).ErrorFormat("Unable to process system packet: " + ex.Message, this.ConnectionID, ex);
      }
    }

    public void SendTrackingState(ITrackingState trackingState)
    {
      try
      {
        Brimeto.Logging.Log.Instance<ClientSession>(this).TraceFormat("TrackingStatus (ConnectionID:{0})", this.ConnectionID);
        if (this.connection == null)
          return;
        this.connection.Send(this.packetConverter.ToPacket(trackingState));
      }
      catch (Exception ex)
      {
        Brimeto.Logging.Log.Instance<ClientSession>(this).ErrorFormat("Unable to process system packet: " + ex.Message, this.ConnectionID, ex);
      }
    }

    public void SendPositionSolution(IPositionSolution positionSolution)
    {
      try
      {
        Brimeto.Logging.Log.Instance<ClientSession>(this).TraceFormat("PositionSetup (ConnectionID:{0})", this.ConnectionID);
        if (this.connection == null)
          return;
        this.connection.Send(this.packetConverter.ToPacket(positionSolution));
      }
      catch (Exception ex)
      {
        Brimeto.Logging.Log.Instance<ClientSession>(this).ErrorFormat("Unable to process system packet: " + ex.Message, this.ConnectionID, ex);
      }
    }

    /// <summary>
    /// The RTC status sends come in several kinds, each with its own interface type. Overload
    /// resolution on that type picks the converter method, and the method name does not.
    /// </summary>
    public void SendRtcStatus(IRTCStatus rtcStatus)
    {
      try
      {
        Brimeto.Logging.Log.Instance<ClientSession>(this).TraceFormat("RTCManager (ConnectionID:{0})", this.ConnectionID);
        if (this.connection == null)
          return;
        this.connection.Send(this.packetConverter.ToPacket(rtcStatus));
      }
      catch (Exception ex)
      {
        Brimeto.Logging.Log.Instance<ClientSession>(this).ErrorFormat("Unable to process system packet: " + ex.Message, this.ConnectionID, ex);
      }
    }

    public void SendRtcStatusInternet(IRTCStatusInternet internetStatus)
    {
      try
      {
        Brimeto.Logging.Log.Instance<ClientSession>(this).TraceFormat("InternetCorrectionStatus (ConnectionID:{0})", this.ConnectionID);
        if (this.connection == null)
          return;
        this.connection.Send(this.packetConverter.ToPacket(internetStatus));
      }
      catch (Exception ex)
      {
        Brimeto.Logging.Log.Instance<ClientSession>(this).ErrorFormat("Unable to process system packet: " + ex.Message, this.ConnectionID, ex);
      }
    }

    public void SendRtcStatusSbas(IRTCStatusSBAS sbasStatus)
    {
      try
      {
        Brimeto.Logging.Log.Instance<ClientSession>(this).TraceFormat("SBASCorrectionStatus (ConnectionID:{0})", this.ConnectionID);
        if (this.connection == null)
          return;
        this.connection.Send(this.packetConverter.ToPacket(sbasStatus));
      }
      catch (Exception ex)
      {
        Brimeto.Logging.Log.Instance<ClientSession>(this).ErrorFormat("Unable to process system packet: " + ex.Message, this.ConnectionID, ex);
      }
    }

    public void SendRtcStatusOmniStar(IRTCStatusOmniSTAR omniStarStatus)
    {
      try
      {
        Brimeto.Logging.Log.Instance<ClientSession>(this).TraceFormat("OmniSTARCorrectionStatus (ConnectionID:{0})", this.ConnectionID);
        if (this.connection == null)
          return;
        this.connection.Send(this.packetConverter.ToPacket(omniStarStatus));
      }
      catch (Exception ex)
      {
        Brimeto.Logging.Log.Instance<ClientSession>(this).ErrorFormat("Unable to process system packet: " + ex.Message, this.ConnectionID, ex);
      }
    }

    public void SendRtcStatusItrfEpoch(IRTCStatusITRFEpoch itrfEpochStatus)
    {
      try
      {
        Brimeto.Logging.Log.Instance<ClientSession>(this).TraceFormat("InternetCorrectionStatus (ConnectionID:{0})", this.ConnectionID);
        if (this.connection == null)
          return;
        this.connection.Send(this.packetConverter.ToPacket(itrfEpochStatus));
      }
      catch (Exception ex)
      {
        Brimeto.Logging.Log.Instance<ClientSession>(this).ErrorFormat("Unable to process system packet: " + ex.Message, this.ConnectionID, ex);
      }
    }

    /// <summary>
    /// The whole read-only dictionary, keyed by subscription type, is passed to the converter in
    /// one call. Zero, one or many subscriptions all produce one send.
    /// </summary>
    public void SendRtxSubscriptions(
      ReadOnlyDictionary<RTXSubscriptionType, IRTCStatusRTXSubscription> subscriptions)
    {
      try
      {
        Brimeto.Logging.Log.Instance<ClientSession>(this).TraceFormat("RTXSubscriptionStatus (ConnectionID:{0})", this.ConnectionID);
        if (this.connection == null)
          return;
        this.connection.Send(this.packetConverter.ToPacket(subscriptions));
      }
      catch (Exception ex)
      {
        Brimeto.Logging.Log.Instance<ClientSession>(this).ErrorFormat("Unable to process system packet: " + ex.Message, this.ConnectionID, ex);
      }
    }

    /// <summary>
    /// SendEngineState and SendEngineSnapshot encode the same type through the same overload. For
    /// the same configuration, they produce the same packet.
    /// </summary>
    public void SendEngineState(ReceiverConfigurationHolder configuration)
    {
      try
      {
        Brimeto.Logging.Log.Instance<ClientSession>(this).TraceFormat("CoordinateSystemChange (ConnectionID:{0})", this.ConnectionID);
        if (this.connection == null)
          return;
        this.connection.Send(this.packetConverter.ToPacket(configuration));
      }
      catch (Exception ex)
      {
        Brimeto.Logging.Log.Instance<ClientSession>(this).ErrorFormat("Unable to process system packet: " + ex.Message, this.ConnectionID, ex);
      }
    }

    public void SendEngineSnapshot(ReceiverConfigurationHolder configuration)
    {
      try
      {
        Brimeto.Logging.Log.Instance<ClientSession>(this).TraceFormat("CoordinateSystemChange (ConnectionID:{0})", this.ConnectionID);
        if (this.connection == null)
          return;
        this.connection.Send(this.packetConverter.ToPacket(configuration));
      }
      catch (Exception ex)
      {
        Brimeto.Logging.Log.Instance<ClientSession>(this).ErrorFormat("Unable to process system packet: " + ex.Message, this.ConnectionID, ex);
      }
    }

    /// <summary>
    /// This sends only the bare ConfigurationChanged id, with no payload taken from the applied
    /// configuration.
    /// </summary>
    public void SendConfigurationAccepted()
    {
      try
      {
        Brimeto.Logging.Log.Instance<ClientSession>(this).TraceFormat("ConfigurationChangeACK (ConnectionID:{0})", this.ConnectionID);
        if (this.connection == null)
          return;
        this.connection.Send(this.packetConverter.ToPacket(GNSSPacketID.ConfigurationChanged));
      }
      catch (Exception ex)
      {
        Brimeto.Logging.Log.Instance<ClientSession>(this).ErrorFormat("Unable to process system packet: " + ex.Message, this.ConnectionID, ex);
      }
    }

    public void SendConfigurationFailed()
    {
      try
      {
        // This sends ConfigurationChangeDenied. It is the same packet the dispatcher sends when a
        // configuration request cannot be parsed.
        Brimeto.Logging.Log.Instance<ClientSession>(this).TraceFormat("InstallOptionResponse (ConnectionID:{0})", this.ConnectionID);
        if (this.connection == null)
          return;
        this.connection.Send(this.packetConverter.ToPacket(GNSSPacketID.ConfigurationChangeDenied));
      }
      catch (Exception ex)
      {
        Brimeto.Logging.Log.Instance<ClientSession>(this).ErrorFormat("Unable to process system packet: " + ex.Message, this.ConnectionID, ex);
      }
    }

    /// <summary>
    /// The status object is encoded as given. The trace text names a different operation than the
    /// packet that is sent.
    /// </summary>
    public void SendReceiverData(ReceiverOperationStatus status)
    {
      try
      {
        Brimeto.Logging.Log.Instance<ClientSession>(this).TraceFormat("UpdateNMEAOutputFrequency (ConnectionID:{0})", this.ConnectionID);
        if (this.connection == null)
          return;
        this.connection.Send(this.packetConverter.ToPacket(status));
      }
      catch (Exception ex)
      {
        Brimeto.Logging.Log.Instance<ClientSession>(this).ErrorFormat("Unable to process system packet: " + ex.Message, this.ConnectionID, ex);
      }
    }

    /// <summary>
    /// A binding is encoded through its own ToPacket overload, which is separate from the
    /// ReceiverOperationStatus send above.
    /// </summary>
    public void SendReceiverStatus(ReceiverOperationBinding binding)
    {
      try
      {
        Brimeto.Logging.Log.Instance<ClientSession>(this).TraceFormat("UpdateNMEAMsgDefinition (ConnectionID:{0})", this.ConnectionID);
        if (this.connection == null)
          return;
        this.connection.Send(this.packetConverter.ToPacket(binding));
      }
      catch (Exception ex)
      {
        Brimeto.Logging.Log.Instance<ClientSession>(this).ErrorFormat("Unable to process system packet: " + ex.Message, this.ConnectionID, ex);
      }
    }

    /// <summary>
    /// This method sends only a packet id, with no payload. Callers supply no details about the
    /// operation.
    /// </summary>
    public void SendOperationComplete()
    {
      try
      {
        Brimeto.Logging.Log.Instance<ClientSession>(this).TraceFormat("SetNMEAOutputSettingsRequestRespons (ConnectionID:{0})", this.ConnectionID);
        if (this.connection == null)
          return;
        // Sent when this client's operation request was denied.
        this.connection.Send(this.packetConverter.ToPacket(GNSSPacketID.OperationRequestDenied));
      }
      catch (Exception ex)
      {
        Brimeto.Logging.Log.Instance<ClientSession>(this).ErrorFormat("Unable to process system packet: " + ex.Message, this.ConnectionID, ex);
      }
    }

    /// <summary>
    /// The public Dispose path always passes true, so the permissions session is detached and
    /// disposed.
    /// </summary>
    public override void Dispose()
    {
      Brimeto.Logging.Log.Instance<ClientSession>(this).TraceFormat("ManagedPortServerEngine.Dispose (ConnectionID:{0})", this.ConnectionID);
      this.Dispose(true);
      // SuppressFinalize tells the runtime not to run a finalizer for this object once disposal
      // has happened here.
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// The ping payload is ignored. Any Ping gets a PingResponse encoded with the authorization
    /// converter, so clients can check liveness before they authorize.
    /// </summary>
    private void HandlePing(byte[] data)
    {
      try
      {
        Brimeto.Logging.Log.Instance<ClientSession>(this).DebugFormat("Packet (Ping) Received. (ConnectionID:{0})", this.ConnectionID);
        if (this.connection == null)
          return;
        this.connection.Send(this.authorizationConverter.ToPacket(SystemPacketID.PingResponse));
      }
      catch (Exception ex)
      {
        Brimeto.Logging.Log.Instance<ClientSession>(this).ErrorFormat("Unable to process system packet: " + ex.Message, this.ConnectionID, ex);
      }
    }

    /// <summary>
    /// This is the client's answer to SendHeartBeat. Its payload is also ignored.
    /// </summary>
    private void HandlePingResponse(byte[] data)
    {
      try
      {
        Brimeto.Logging.Log.Instance<ClientSession>(this).TraceFormat("Server acknowledged our PING (ConnectionID:{0})", this.ConnectionID);
        Brimeto.Logging.Log.Instance<ClientSession>(this).DebugFormat("Packet (PingResponse) Received. (ConnectionID:{0})", this.ConnectionID);
        // This fires WritePacket subscribers through the pingResponded backing field. Exceptions
        // from it are logged below and not passed on.
        this.pingResponded.Publish();
      }
      catch (Exception ex)
      {
        Brimeto.Logging.Log.Instance<ClientSession>(this).ErrorFormat("Unable to process system packet: " + ex.Message, this.ConnectionID, ex);
      }
    }

    /// <summary>
    /// Once the request is decoded, the AuthorizationInfo it carries is passed on to Authorize.
    /// </summary>
    private void HandleAuthorizationRequest(AuthorizationRequest request)
    {
      try
      {
        // Reading AppName requires a non-null AuthorizationInfo. Otherwise the exception is caught
        // below and no response is sent.
        Brimeto.Logging.Log.Instance<ClientSession>(this).DebugFormat("Packet (Authorization Request) from {1}. Received. (ConnectionID:{0})", this.ConnectionID, request.AuthorizationInfo.AppName);
        this.Authorize(request.AuthorizationInfo);
      }
      catch (Exception ex)
      {
        Brimeto.Logging.Log.Instance<ClientSession>(this).ErrorFormat("Unable to process system packet: " + ex.Message, this.ConnectionID, ex);
      }
    }

    /// <summary>
    /// Creates the permissions session, subscribes to its events, picks the converter and then
    /// sends Authorised. Only UnauthorizedAccessException is turned into a NotAuthorised reply.
    /// Other exceptions go up to HandleAuthorizationRequest and are only logged.
    /// </summary>
    private void Authorize(IAuthorizationInfo authorizationInfo)
    {
      try
      {
        Brimeto.Logging.Log.Instance<ClientSession>(this).TraceFormat("Server is authorizing the client (ConnectionID:{0})", this.ConnectionID);
        // A repeat request after a session exists returns here with no response. The first session
        // and its converter stay in use.
        if (this.permissionsSession != null)
          return;
        // If this constructor throws UnauthorizedAccessException, the field stays null. The client
        // gets NotAuthorised and may send another authorization request.
        this.permissionsSession = new PermissionsSession(authorizationInfo, this.gnssEngine, this);
        // The handlers are attached right after the field is set, so that session events reach
        // this class's subscribers. Dispose removes the same three handlers.
        this.permissionsSession.RequestPlatformPermissions += new ProtectedEventHandler<IRequestPlatformPermissionsListener, Uri>(this.OnRequestPlatformPermissions);
        this.permissionsSession.UserPermissionRequired += new ProtectedEventHandler<Guid>(this.OnUserPermissionRequired);
        this.permissionsSession.ClientClosed += new ProtectedEventHandler(this.OnPermissionsRevoked);
        Brimeto.Logging.Log.Instance<ClientSession>(this).TraceFormat("Server has authorized client (ConnectionID:{0})", this.ConnectionID);
        // The chained assignment stores one RestrictedPacketHandler in both fields. Restricted
        // requests and ordinary GNSS packets are then encoded and parsed by the same object.
        if (this.permissionsSession.RestrictedAPIEnabled)
          this.packetConverter = this.restrictedPacketHandler = new RestrictedPacketHandler();
        else
          this.packetConverter = new GnssPacketConverter();
        // Authorised is sent only after a converter exists. GNSS packets that arrive in reply can
        // therefore be parsed.
        this.SendAuthorizationResponse(new AuthorizationResponse(AuthorizationResponse.ResponseType.Authorised));
      }
      catch (UnauthorizedAccessException ex)
      {
        // This catch covers UnauthorizedAccessException from any step in the try. That includes a
        // throw after the session field has been set.
        Brimeto.Logging.Log.Instance<ClientSession>(this).ErrorFormat("Unable to process system packet: " + ex.Message, this.ConnectionID, ex);
        this.SendAuthorizationResponse(new AuthorizationResponse(AuthorizationResponse.ResponseType.NotAuthorised));
      }
    }

    /// <summary>
    /// Only the disposing path releases anything. A call with false just logs and returns.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      try
      {
        Brimeto.Logging.Log.Instance<ClientSession>(this).TraceFormat("Closing down disconnection handler (ConnectionID:{0})", this.ConnectionID);
        if (!disposing)
          return;
        PermissionsSession session = this.permissionsSession;
        // The field is cleared before the handlers are detached. A second Dispose then finds null
        // and returns, so the session is never disposed twice.
        this.permissionsSession = null;
        if (session == null)
          return;
        // New delegate instances can remove the earlier subscriptions because delegates compare
        // equal by target and method.
        session.ClientClosed -= new ProtectedEventHandler(this.OnPermissionsRevoked);
        session.UserPermissionRequired -= new ProtectedEventHandler<Guid>(this.OnUserPermissionRequired);
        session.RequestPlatformPermissions -= new ProtectedEventHandler<IRequestPlatformPermissionsListener, Uri>(this.OnRequestPlatformPermissions);
        // The session is disposed only after all three handlers are removed. Its events can no
        // longer reach this instance during or after disposal.
        session.Dispose();
      }
      catch (Exception ex)
      {
        Brimeto.Logging.Log.Instance<ClientSession>(this).ErrorFormat("Unable to process system packet: " + ex.Message, this.ConnectionID, ex);
      }
    }

    /// <summary>
    /// This raises ConnectionClose subscribers through the authorizationRevoked backing field.
    /// </summary>
    private void PublishAuthorizationRevoked()
    {
      this.authorizationRevoked.Publish();
    }

    /// <summary>
    /// This relays the permissions session's platform request to subscribers of
    /// RequestPlatformPermissions. The listener and URI are passed through unchanged.
    /// </summary>
    private void OnRequestPlatformPermissions(IRequestPlatformPermissionsListener listener, Uri uri)
    {
      this.platformPermissionsRequested.Publish(listener, uri);
    }

    /// <summary>
    /// The request Guid from the permissions session is passed through unchanged to
    /// UserPermissionRequired subscribers.
    /// </summary>
    private void OnUserPermissionRequired(Guid requestId)
    {
      this.userPermissionRequired.Publish(requestId);
    }

    /// <summary>
    /// A revocation from the permissions session is forwarded to this session's own
    /// ConnectionClose subscribers. The permissions session is left in place, so the
    /// connection stays authorized here until it is disposed.
    /// </summary>
    private void OnPermissionsRevoked()
    {
      this.PublishAuthorizationRevoked();
    }
  }
}
