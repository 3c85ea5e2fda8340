/*
 * Serves one client connection on the server side. Incoming packets enter through ProcessPacket,
 * which handles the ping, ping reply and authorization system packets itself and treats every
 * other ID as a GNSS packet for the per-client AuthorizationSession. Order matters: until a
 * RequestAuthorization packet is accepted, the session and the GNSS codec are both null, so GNSS
 * requests cannot be served. The accepted session receives this object and the engine manager, and
 * its close and permission events are passed on as this class's own events. The Send methods
 * encode receiver data or replies and write them to the connection, catching and logging their own
 * failures.
 */
using System;
using System.Collections.ObjectModel;
using Brimeto.GNSSDirect.Server;
using Brimeto.GNSSDirect.Server.v1;
using Brimeto.Logging;
using Brimeto.PacificBay.Authorization.Core;
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.GNSS.Core.Data.Epoch;
using Brimeto.PacificBay.GNSS.Engine;
using Brimeto.PacificBay.GNSS.System.GNSS.ReceivedData.Status;
using Brimeto.PacificBay.GNSS.System.GNSS.RTC.ReceivedData;
using Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types;

/// <summary>
/// Takes ProcessPacket, SendHeartBeat, Dispose and its events from PacketDataHandler as overrides.
/// It owns the AuthorizationSession it creates, unsubscribing from it and disposing it in
/// Dispose(bool). The client connection passed in is only used, and is not closed anywhere in this
/// class.
/// </summary>
internal class ClientSession2 : PacketDataHandler, IDisposable
{
    /// <summary>
    /// Set only in the constructor, which rejects null. Every outgoing packet is written through
    /// its Send method.
    /// </summary>
    private IClientConnection m_connToClient;
    /// <summary>
    /// Only passed on to the AuthorizationSession constructor in HandleAuthorizationRequest; this
    /// class never calls it directly.
    /// </summary>
    private GNSSEngineManager m_gnssEngineManager;
    /// <summary>
    /// The per-client authorization session. It is null until the first accepted authorization
    /// request and is set back to null in Dispose(bool). HandleAuthorizationRequest uses a non-null
    /// value to ignore repeat requests.
    /// </summary>
    private AuthorizationSession m_neonPacketProcessor;
    /// <summary>
    /// Created in the constructor, so ping, ping reply, authorization and not-supported system
    /// packets can be parsed and built before any authorization.
    /// </summary>
    private AuthorizationPacketConverter2 m_systemPacketCoder;
    /// <summary>
    /// Encodes and decodes GNSS packets. It is created only in HandleAuthorizationRequest after the
    /// session is built, so HandleGnssPacket and every GNSS sender depend on that step having run.
    /// </summary>
    private GnssPacketCodec m_gnssChannelCoder;

    #region Events.

    /// <summary>
    /// Raised with no arguments when the client answers a ping; ProcessPingResponse is the only
    /// place that raises it.
    /// </summary>
    public override event ProtectedEventHandler WritePacket;

    /// <summary>
    /// The accessors keep no handlers, so subscribing has no effect and this class never raises the
    /// event.
    /// </summary>
    public override event ProtectedEventHandler<IRequestPlatformPermissionsListener, Uri> RequestPlatformPermissions
    {
        add
        {
        }

        remove
        {
        }
    }

    /// <summary>
    /// Raised with the request Guid each time the authorization session raises its own
    /// UserPermissionRequired event.
    /// </summary>
    public override event ProtectedEventHandler<Guid> UserPermissionRequired;

    /// <summary>
    /// Raised through OnSessionReset when the authorization session raises CloseRequested.
    /// </summary>
    public override event ProtectedEventHandler ConnectionClose;

    #endregion Events.

    /// <summary>
    /// The ID of the connection to the client device.
    /// </summary>
    public int ConnectionId { get; private set; }

    #region Public methods.

    /// <summary>
    /// Initializes a new instance of the <see cref="ClientSession2"/> class.
    /// </summary>
    /// <param name="connToClient">The connection to the client device.</param>
    /// <param name="serverManager">The GNSS engine manager used to communicate with the receiver.</param>
    public ClientSession2(IClientConnection connToClient, GNSSEngineManager serverManager)
    {
        // A missing argument throws before any field is set. Both fields are assigned only here,
        // so a constructed instance always holds a connection and an engine manager.
        if ((connToClient == null) || (serverManager == null))
        {
            throw new NullReferenceException();
        }

        m_connToClient = connToClient;
        ConnectionId = m_connToClient.ConnectionID;

        m_gnssEngineManager = serverManager;
        // Only the system codec is built here; the GNSS codec waits for a successful
        // authorization.
        m_systemPacketCoder = new AuthorizationPacketConverter2();
    }
    #endregion Public methods.

    /// <summary>
    /// Process data requests received from the connected device.
    /// </summary>
    /// <param name="packetID">The ID of the GNSS Direct Server communication packet to process.</param>
    /// <param name="packetVersion">The version of the GNSS Direct Server communication packet sent by the client.</param>
    /// <param name="data">The payload sent by the GNSS Direct client</param>
    public override void ProcessPacket(ushort packetID, byte packetVersion, byte[] data)
    {
        try
        {
            // The raw ID is first read as a SystemPacketID. Only Ping, PingResponse,
            // RequestAuthorization and None are handled here. Any other value falls to the default
            // branch, which reads the same number as a GNSSPacketID, so a GNSS ID equal to one of
            // these four values would never reach HandleGnssPacket.
            switch ((SystemPacketID)packetID)
            {
                case SystemPacketID.Ping:
                    ProcessPingRequest(data);
                    break;

                case SystemPacketID.PingResponse:
                    ProcessPingResponse(data);
                    break;

                case SystemPacketID.RequestAuthorization:
                    // The payload is parsed inside this try block. A malformed authorization
                    // payload is therefore caught and logged below, ProcessAuthorizationRequest is
                    // never called, and the client gets no reply.
                    ProcessAuthorizationRequest(m_systemPacketCoder.ParseAuthorizationInfo(data));
                    break;

                case SystemPacketID.None:
                    // Nothing to do.
                    break;

                default:
                    HandleGnssPacket((GNSSPacketID)packetID, data);
                    break;
            }
        }
        catch (Exception ex)
        {
            // Logs and swallows anything the handlers throw, so no exception leaves ProcessPacket.
            Log.Instance<ClientSession2>(this).ErrorFormat("Error sending packet request to client with connection: {0} Exception: {1}" + ex.Message, ConnectionId, ex);
        }
    }

    /// <summary>
    /// Packet decoder handlers. Decodes received packets and device requests
    /// </summary>
    /// <param name="iPacketID">The ID of the GNSS Direct Server communication packet to process.</param>
    /// <param name="data">The payload sent by the GNSS Direct client</param>
    public void HandleGnssPacket(GNSSPacketID iPacketID, byte[] data)
    {
        // Read into a local once, so every branch uses the same reference even if Dispose clears
        // the field meanwhile. Before authorization the local is null, so a branch that calls it
        // throws and ends in the outer catch. Unknown IDs still get the not-supported reply.
        AuthorizationSession session = m_neonPacketProcessor;

        try
        {
            switch (iPacketID)
            {
                case GNSSPacketID.ConnectRequest:
                    try
                    {
                        // Only a UriFormatException, from decoding or from the connect handler, is
                        // turned into a BadUri failure report to the session. Any other exception
                        // goes to the outer catch and is only logged.
                        session.HandleConnect(m_gnssChannelCoder.ToConnectRequest(data));
                    }
                    catch (UriFormatException uriExcept)
                    {
                        Log.Instance<ClientSession2>(this).WarnFormat("Error decoding URI type in the packet for connection {0}. URI address from the client is likely bad. Exception: {1}", ConnectionId, uriExcept);
                        session.HandleUriConnectFailed(UriConnectFailedReason.BadUri);
                    }
                    break;

                // Disconnect, reset and power-down carry no decoded payload; only the packet ID is
                // forwarded to the session.
                case GNSSPacketID.DisconnectRequest:
                    session.HandleSystemPacket(GNSSPacketID.DisconnectRequest);
                    break;

                case GNSSPacketID.ConfigurationChangeRequest:
                    try
                    {
                        // On any decoding or handling error, the client is sent
                        // ConfigurationChangeDenied, the same packet SendConfigurationChangeFailed
                        // sends. The exception is then rethrown, so the outer catch also logs it
                        // at error level.
                        session.HandleReceiverConfiguration(m_gnssChannelCoder.ToIReceiverConfiguration(data));
                    }
                    catch (Exception modeExcept)
                    {
                        Log.Instance<ClientSession2>(this).WarnFormat("Error decoding mode type in the packet for connection {0}. Exception: {1}", ConnectionId, modeExcept);
                        if (m_connToClient != null)
                        {
                            m_connToClient.Send(m_gnssChannelCoder.ToPacket(GNSSPacketID.ConfigurationChangeDenied));
                        }

                        throw;
                    }
                    break;

                case GNSSPacketID.ConfigurationChangingReceivedAck:
                    // Both acknowledgement IDs go to the same session method, which receives the
                    // ID to tell them apart.
                    session.HandleOperationAck(GNSSPacketID.ConfigurationChangingReceivedAck);
                    break;

                case GNSSPacketID.OperationOccurringAck:
                    session.HandleOperationAck(GNSSPacketID.OperationOccurringAck);
                    break;

                case GNSSPacketID.InstallOptionRequest:
                    // Unlike the connect and configuration branches, a decoding failure here is
                    // not reported to the client; the outer catch only logs it.
                    session.HandleInstallOption(m_gnssChannelCoder.ToInstallRequest(data));
                    break;

                case GNSSPacketID.ResetRequest:
                    session.HandleSystemPacket(GNSSPacketID.ResetRequest);
                    break;

                case GNSSPacketID.PowerDownRequest:
                    session.HandleSystemPacket(GNSSPacketID.PowerDownRequest);
                    break;

                default:
                    // Uses the system codec, so this reply can be built even before authorization,
                    // while the GNSS codec is still null.
                    SendNotSupported();
                    break;
            }
        }
        catch (Exception ex)
        {
            Log.Instance<ClientSession2>(this).ErrorFormat("Error sending packet request to client with connection: {0} Exception: {1}" + ex.Message, ConnectionId, ex);
        }
    }

    /// <summary>
    /// Sends Ping Request to the client. 
    /// </summary>
    public override void SendHeartBeat()
    {
        try
        {
            Log.Instance<ClientSession2>(this).TraceFormat("Sending Ping Request to client with connection {0}", ConnectionId);
            if (m_connToClient != null)
            {
                // The client's answer arrives as a PingResponse system packet, and
                // ProcessPingResponse turns it into a WritePacket event.
                m_connToClient.Send(m_systemPacketCoder.ToPacket(SystemPacketID.Ping));
            }
        }
        catch (Exception ex)
        {
            Log.Instance<ClientSession2>(this).ErrorFormat("Error sending packet request to client with connection: {0} Exception: {1}" + ex.Message, ConnectionId, ex);
        }
    }

    /// <summary>
    /// Sends response to client that the request could not be processed.
    /// </summary>
    public void SendNotSupported()
    {
        // Builds its reply with the system codec, so unlike the GNSS senders below it does not
        // depend on authorization having happened.
        try
        {
            Log.Instance<ClientSession2>(this).TraceFormat("Sending response to client that the request with connection {0} could not be processed.", ConnectionId);
            if (m_connToClient != null)
            {
                m_connToClient.Send(m_systemPacketCoder.ToPacket(SystemPacketID.UnauthorizedAccessResponse));
            }
        }
        catch (Exception ex)
        {
            Log.Instance<ClientSession2>(this).ErrorFormat("Error sending packet request to client with connection: {0} Exception: {1}" + ex.Message, ConnectionId, ex);
        }
    }

    /// <summary>
    /// Sends an AuthorizationResponse to the client.
    /// </summary>
    /// <param name="packet">The authorization response.</param>
    public void SendAuthorizationResponse(AuthorizationResponse packet)
    {
        try
        {
            Log.Instance<ClientSession2>(this).TraceFormat("Sending AuthorizationResponse to client with connection {0}", ConnectionId);
            if (m_connToClient != null)
            {
                // This sender, SendDisconnected and SendUriConnectFailed are the only ones that
                // pass true as the second Send argument; every other sender uses the
                // single-argument call.
                m_connToClient.Send(m_systemPacketCoder.ToPacket(packet), true);
            }
        }
        catch (Exception ex)
        {
            Log.Instance<ClientSession2>(this).ErrorFormat("Error sending packet request to client with connection: {0} Exception: {1}" + ex.Message, ConnectionId, ex);
        }
    }

    /// <summary>
    /// Event handler for user permission required event.
    /// </summary>
    /// <param name="packet">The user permission request packet</param>
    public void SendUserPermissionRequest(UserPermissionRequest packet)
    {
        try
        {
            Log.Instance<ClientSession2>(this).TraceFormat("Sending UserPermissionRequest for client with connection {0}", ConnectionId);
            if (m_connToClient != null)
            {
                // Encodes with m_gnssChannelCoder, as every GNSS sender below does. Before
                // authorization the codec is null, so the call throws and the catch logs the
                // failure instead of sending.
                m_connToClient.Send(m_gnssChannelCoder.ToPacket(packet));
            }
        }
        catch (Exception ex)
        {
            Log.Instance<ClientSession2>(this).ErrorFormat("Error sending packet request to client with connection: {0} Exception: {1}" + ex.Message, ConnectionId, ex);
        }
    }

    /// <summary>
    /// Sends the result of a configuration request to the client.
    /// </summary>
    /// <param name="result">The configuration result.</param>
    public void SendConfigurationResult(ConfigurationResult result)
    {
        try
        {
            Log.Instance<ClientSession2>(this).TraceFormat("Sending configuration result for client with connection {0}", ConnectionId);
            if (m_connToClient != null)
            {
                // Any exception from encoding or sending is logged by the catch below and never
                // reaches the caller, the same for each sender in this class.
                m_connToClient.Send(m_gnssChannelCoder.ToPacket(result));
            }
        }
        catch (Exception ex)
        {
            Log.Instance<ClientSession2>(this).ErrorFormat("Error sending packet request to client with connection: {0} Exception: {1}" + ex.Message, ConnectionId, ex);
        }
    }

    /// <summary>
    /// Sends a disconnect notification to the client.
    /// </summary>
    /// <param name="reason">The reason the receiver connection has closed.</param>
    public void SendDisconnected(DisconnectedReason reason)
    {
        try
        {
            Log.Instance<ClientSession2>(this).TraceFormat("Sending GNSSDisconnectEvent for client with connection {0}", ConnectionId);
            if (m_connToClient != null)
            {
                // Sent with the true flag, as is the authorization response.
                m_connToClient.Send(m_gnssChannelCoder.ToPacket(reason), true);
            }
        }
        catch (Exception ex)
        {
            Log.Instance<ClientSession2>(this).ErrorFormat("Error sending packet request to client with connection: {0} Exception: {1}" + ex.Message, ConnectionId, ex);
        }
    }

    /// <summary>
    /// Sends a connection failure notification to the client.
    /// </summary>
    /// <param name="failReason">The reason the connection could not be made.</param>
    public void SendUriConnectFailed(UriConnectFailedReason failReason)
    {
        try
        {
            Log.Instance<ClientSession2>(this).TraceFormat("Sending HardwareFailureEvent for client with connection {0}", ConnectionId);
            if (m_connToClient != null)
            {
                // The failure reason is encoded on its own, without the URI that was tried.
                m_connToClient.Send(m_gnssChannelCoder.ToPacket(failReason), true);
            }
        }
        catch (Exception ex)
        {
            Log.Instance<ClientSession2>(this).ErrorFormat("Error sending packet request to client with connection: {0} Exception: {1}" + ex.Message, ConnectionId, ex);
        }
    }

    /// <summary>
    /// Sends a hardware status update to the ClientApp
    /// </summary>
    /// <param name="statusEvent">the event with the hardware status information</param>
    public void SendHardwareStatus(IHardwareStatus statusEvent)
    {
        try
        {
            Log.Instance<ClientSession2>(this).TraceFormat("Sending hardware status event for client with connection {0}", ConnectionId);
            if (m_connToClient != null)
            {
                // The hardware status, week time, tracking state and position senders that follow
                // all hand their argument unchanged to the GNSS codec and send the result with the
                // single-argument Send.
                m_connToClient.Send(m_gnssChannelCoder.ToPacket(statusEvent));
            }
        }
        catch (Exception ex)
        {
            Log.Instance<ClientSession2>(this).ErrorFormat("Error sending packet request to client with connection: {0} Exception: {1}" + ex.Message, ConnectionId, ex);
        }
    }

    /// <summary>
    /// Sends a WeekTime update to the ClientApp
    /// </summary>
    /// <param name="weekTime">The WeekTime information</param>
    public void SendWeekTime(IWeekTime weekTime)
    {
        try
        {
            Log.Instance<ClientSession2>(this).TraceFormat("Sending week time event for client with connection {0}", ConnectionId);
            if (m_connToClient != null)
            {
                m_connToClient.Send(m_gnssChannelCoder.ToPacket(weekTime));
            }
        }
        catch (Exception ex)
        {
            Log.Instance<ClientSession2>(this).ErrorFormat("Error sending packet request to client with connection: {0} Exception: {1}" + ex.Message, ConnectionId, ex);
        }
    }

    /// <summary>
    /// Sends a TrackingState update to the ClientApp.
    /// </summary>
    /// <param name="trackingState">TrackingState information</param>
    public void SendTrackingState(ITrackingState trackingState)
    {
        try
        {
            Log.Instance<ClientSession2>(this).TraceFormat("Sending tracking state event for client with connection {0}", ConnectionId);
            if (m_connToClient != null)
            {
                m_connToClient.Send(m_gnssChannelCoder.ToPacket(trackingState));
            }
        }
        catch (Exception ex)
        {
            Log.Instance<ClientSession2>(this).ErrorFormat("Error sending packet request to client with connection: {0} Exception: {1}" + ex.Message, ConnectionId, ex);
        }
    }

    /// <summary>
    /// Sends a position update to the ClientApp
    /// </summary>
    /// <param name="positionSolution">The position solution information</param>
    public void SendPositionSolution(IPositionSolution positionSolution)
    {
        try
        {
            Log.Instance<ClientSession2>(this).TraceFormat("Sending position solution event for client with connection {0}", ConnectionId);
            if (m_connToClient != null)
            {
                m_connToClient.Send(m_gnssChannelCoder.ToPacket(positionSolution));
            }
        }
        catch (Exception ex)
        {
            Log.Instance<ClientSession2>(this).ErrorFormat("Error sending packet request to client with connection: {0} Exception: {1}" + ex.Message, ConnectionId, ex);
        }
    }

    /// <summary>
    /// Sends a deprecated RTCStatus update to the ClientApp.
    /// </summary>
    /// <param name="rtcStatus">RTCStatus information</param>
    public void SendRtcStatus(IRTCStatus rtcStatus)
    {
        try
        {
            Log.Instance<ClientSession2>(this).TraceFormat("Sending rtc status event for client with connection {0}", ConnectionId);
            if (m_connToClient != null)
            {
                // This and the RTC status senders after it differ only in the interface type of
                // the value handed to the codec and in the log text.
                m_connToClient.Send(m_gnssChannelCoder.ToPacket(rtcStatus));
            }
        }
        catch (Exception ex)
        {
            Log.Instance<ClientSession2>(this).ErrorFormat("Error sending packet request to client with connection: {0} Exception: {1}" + ex.Message, ConnectionId, ex);
        }
    }

    /// <summary>
    /// Sends RTCS-1~Status to the ClientApp.
    /// </summary>
    /// <param name="rtcStatusInternet">RTCS-1's status</param>
    public void SendRtcStatusInternet(IRTCStatusInternet rtcStatusInternet)
    {
        try
        {
            Log.Instance<ClientSession2>(this).TraceFormat("Sending rtc internet status event for client with connection {0}", ConnectionId);
            if (m_connToClient != null)
            {
                m_connToClient.Send(m_gnssChannelCoder.ToPacket(rtcStatusInternet));
            }
        }
        catch (Exception ex)
        {
            Log.Instance<ClientSession2>(this).ErrorFormat("Error sending packet request to client with connection: {0} Exception: {1}" + ex.Message, ConnectionId, ex);
        }
    }

    /// <summary>
    /// Sends RTCS-2~Status to the ClientApp.
    /// </summary>
    /// <param name="rtcStatusSbas">RTCS-2's status</param>
    public void SendRtcStatusSbas(IRTCStatusSBAS rtcStatusSbas)
    {
        try
        {
            Log.Instance<ClientSession2>(this).TraceFormat("Sending rtc sbas status event for client with connection {0}", ConnectionId);
            if (m_connToClient != null)
            {
                m_connToClient.Send(m_gnssChannelCoder.ToPacket(rtcStatusSbas));
            }
        }
        catch (Exception ex)
        {
            Log.Instance<ClientSession2>(this).ErrorFormat("Error sending packet request to client with connection: {0} Exception: {1}" + ex.Message, ConnectionId, ex);
        }
    }

    /// <summary>
    /// Sends RTCS-3~Status to the ClientApp.
    /// </summary>
    /// <param name="rtcStatusOmniStar">RTCS-3's Status</param>
    public void SendRtcStatusOmniStar(IRTCStatusOmniSTAR rtcStatusOmniStar)
    {
        try
        {
            Log.Instance<ClientSession2>(this).TraceFormat("Sending rtc omnistar status event for client with connection {0}", ConnectionId);
            if (m_connToClient != null)
            {
                m_connToClient.Send(m_gnssChannelCoder.ToPacket(rtcStatusOmniStar));
            }
        }
        catch (Exception ex)
        {
            Log.Instance<ClientSession2>(this).ErrorFormat("Error sending packet request to client with connection: {0} Exception: {1}" + ex.Message, ConnectionId, ex);
        }
    }

    /// <summary>
    /// Sends RTCS-4~Status to the ClientApp.
    /// </summary>
    /// <param name="rtcStatusItrfEpoch">RTCS-4's status</param>
    public void SendRtcStatusItrfEpoch(IRTCStatusITRFEpoch rtcStatusItrfEpoch)
    {
        try
        {
            Log.Instance<ClientSession2>(this).TraceFormat("Sending rtc itrf editor status event for client with connection {0}", ConnectionId);
            if (m_connToClient != null)
            {
                m_connToClient.Send(m_gnssChannelCoder.ToPacket(rtcStatusItrfEpoch));
            }
        }
        catch (Exception ex)
        {
            Log.Instance<ClientSession2>(this).ErrorFormat("Error sending packet request to client with connection: {0} Exception: {1}" + ex.Message, ConnectionId, ex);
        }
    }

    /// <summary>
    /// Sends RTXS-n~Status for all subscriptions supported by the connected receiver to the ClientApp
    /// </summary>
    /// <param name="readOnlyRtcStatusRtxSubscriptions">Key-value pair with the subscription and its status information.</param>
    public void SendRtxSubscriptions(ReadOnlyDictionary<RTXSubscriptionType, IRTCStatusRTXSubscription> readOnlyRtcStatusRtxSubscriptions)
    {
        try
        {
            Log.Instance<ClientSession2>(this).TraceFormat("Sending rtxs status event for client with connection {0}", ConnectionId);
            if (m_connToClient != null)
            {
                // The whole read-only dictionary is passed to the codec in one call, rather than
                // being sent entry by entry.
                m_connToClient.Send(m_gnssChannelCoder.ToPacket(readOnlyRtcStatusRtxSubscriptions));
            }
        }
        catch (Exception ex)
        {
            Log.Instance<ClientSession2>(this).ErrorFormat("Error sending packet request to client with connection: {0} Exception: {1}" + ex.Message, ConnectionId, ex);
        }
    }

    /// <summary>
    /// Sends an RTX status to the ClientApp.
    /// </summary>
    /// <param name="rtxStatus">RTX status information</param>
    public void SendRtxStatus(RtxStatus rtxStatus)
    {
        try
        {
            Log.Instance<ClientSession2>(this).TraceFormat("Sending rtx status event for client with connection {0}", ConnectionId);
            if (m_connToClient != null)
            {
                m_connToClient.Send(m_gnssChannelCoder.ToPacket(rtxStatus));
            }
        }
        catch (Exception ex)
        {
            Log.Instance<ClientSession2>(this).ErrorFormat("Error sending packet request to client with connection: {0} Exception: {1}" + ex.Message, ConnectionId, ex);
        }
    }

    /// <summary>
    /// Sends an RTX status update to the ClientApp.
    /// </summary>
    /// <param name="rtxStatus">RTX status information</param>
    public void SendRtxStatusUpdate(RtxStatus rtxStatus)
    {
        try
        {
            Log.Instance<ClientSession2>(this).TraceFormat("Sending rtx status event for client with connection {0}", ConnectionId);
            if (m_connToClient != null)
            {
                // Encodes and sends exactly as SendRtxStatus does; the two differ only in method
                // name.
                m_connToClient.Send(m_gnssChannelCoder.ToPacket(rtxStatus));
            }
        }
        catch (Exception ex)
        {
            Log.Instance<ClientSession2>(this).ErrorFormat("Error sending packet request to client with connection: {0} Exception: {1}" + ex.Message, ConnectionId, ex);
        }
    }

    /// <summary>
    /// Sends the reply to an install option request to the ClientApp.
    /// </summary>
    public void SendInstallOptionReply()
    {
        // Sends a packet built from a GNSS packet ID alone, with no payload.
        // SendConfigurationChangeFailed and SendPowerDownAck use the same form.
        try
        {
            Log.Instance<ClientSession2>(this).TraceFormat("Sending install option reply for client with connection {0}", ConnectionId);
            if (m_connToClient != null)
            {
                m_connToClient.Send(m_gnssChannelCoder.ToPacket(GNSSPacketID.ConfigurationChanged));
            }
        }
        catch (Exception ex)
        {
            Log.Instance<ClientSession2>(this).ErrorFormat("Error sending packet request to client with connection: {0} Exception: {1}" + ex.Message, ConnectionId, ex);
        }
    }

    /// <summary>
    /// Sends an event to the app indicating the configuration change failed.
    /// </summary>
    public void SendConfigurationChangeFailed()
    {
        try
        {
            Log.Instance<ClientSession2>(this).TraceFormat("Sending configuration change failed event for client with connection {0}", ConnectionId);
            if (m_connToClient != null)
            {
                m_connToClient.Send(m_gnssChannelCoder.ToPacket(GNSSPacketID.ConfigurationChangeDenied));
            }
        }
        catch (Exception ex)
        {
            Log.Instance<ClientSession2>(this).ErrorFormat("Error sending packet request to client with connection: {0} Exception: {1}" + ex.Message, ConnectionId, ex);
        }
    }

    /// <summary>
    /// Sends a receiver operation reply to the ClientApp.
    /// </summary>
    /// <param name="reply">The receiver operation reply.</param>
    public void SendEngineStatus(ReceiverOperationReply reply)
    {
        try
        {
            Log.Instance<ClientSession2>(this).TraceFormat("Sending receiver operation reply for client with connection {0}", ConnectionId);
            if (m_connToClient != null)
            {
                // The reply is passed to the codec as given. This class does not check it against
                // any earlier request.
                m_connToClient.Send(m_gnssChannelCoder.ToPacket(reply));
            }
        }
        catch (Exception ex)
        {
            Log.Instance<ClientSession2>(this).ErrorFormat("Error sending packet request to client with connection: {0} Exception: {1}" + ex.Message, ConnectionId, ex);
        }
    }

    /// <summary>
    /// Sends a receiver operation request to the ClientApp.
    /// </summary>
    /// <param name="request">The receiver operation request.</param>
    public void SendEngineEvent(ReceiverOperationRequest request)
    {
        try
        {
            Log.Instance<ClientSession2>(this).TraceFormat("Sending receiver operation request for client with connection {0}", ConnectionId);
            if (m_connToClient != null)
            {
                // Carries a receiver operation request from the server to the client, the opposite
                // direction from the requests decoded in HandleGnssPacket.
                m_connToClient.Send(m_gnssChannelCoder.ToPacket(request));
            }
        }
        catch (Exception ex)
        {
            Log.Instance<ClientSession2>(this).ErrorFormat("Error sending packet request to client with connection: {0} Exception: {1}" + ex.Message, ConnectionId, ex);
        }
    }

    /// <summary>
    /// Sends the acknowledgement of a power down request to the ClientApp.
    /// </summary>
    public void SendPowerDownAck()
    {
        try
        {
            Log.Instance<ClientSession2>(this).TraceFormat("Sending power down acknowledgement for client with connection {0}", ConnectionId);
            if (m_connToClient != null)
            {
                // Like the other ID-only senders, this packet carries no payload.
                m_connToClient.Send(m_gnssChannelCoder.ToPacket(GNSSPacketID.OperationRequestDenied));
            }
        }
        catch (Exception ex)
        {
            Log.Instance<ClientSession2>(this).ErrorFormat("Error sending packet request to client with connection: {0} Exception: {1}" + ex.Message, ConnectionId, ex);
        }
    }

    #region IDisposable Support.
    /// <summary>
    /// Disposes the ClientSession2 class of its resources.
    /// </summary>
    public override void Dispose()
    {
        Log.Instance<ClientSession2>(this).TraceFormat("Disposing client connection with ConnectionID {0}", ConnectionId);

        // Runs the shared cleanup with disposing set to true, so the authorization session is
        // released. GC.SuppressFinalize then tells the runtime not to call a finalizer for this
        // object.
        Dispose(true);
        GC.SuppressFinalize(this);
    }
    #endregion


    #region Private methods.

    private void ProcessPingRequest(byte[] data)
    {
        try
        {
            Log.Instance<ClientSession2>(this).DebugFormat("Received Ping Request packet from client with connection {0}.", ConnectionId);

            if (m_connToClient != null)
            {
                // Answers right away with a PingResponse system packet built by the system codec,
                // so pings work before authorization.
                m_connToClient.Send(m_systemPacketCoder.ToPacket(SystemPacketID.PingResponse));
            }
        }
        catch (Exception ex)
        {
            Log.Instance<ClientSession2>(this).ErrorFormat("Error sending packet request to client with connection: {0} Exception: {1}" + ex.Message, ConnectionId, ex);
        }
    }

    private void ProcessPingResponse(byte[] data)
    {
        try
        {
            Log.Instance<ClientSession2>(this).TraceFormat("Invoking Wipe Data for client with connection {0}, because it responded to a GNSS Direct Server client app ping.", ConnectionId);
            Log.Instance<ClientSession2>(this).DebugFormat("Received ping response from client with connection {0}.", ConnectionId);

            // Hands the event to the shared Publish helper with no arguments.
            ProtectedEventHandlerExtensions.Publish(WritePacket);
        }
        catch (Exception ex)
        {
            Log.Instance<ClientSession2>(this).ErrorFormat("Error sending packet request to client with connection: {0} Exception: {1}" + ex.Message, ConnectionId, ex);
        }
    }

    private void ProcessAuthorizationRequest(AuthorizationRequest packet)
    {
        try
        {
            // AuthorizationInfo is read for the log line before the handler runs. A null info
            // therefore throws here and is logged by this catch without any reply to the client.
            Log.Instance<ClientSession2>(this).DebugFormat("Received Authorization Request packet from client with connection {0}. The Client's AppName is {1}", ConnectionId, packet.AuthorizationInfo.AppName);

            HandleAuthorizationRequest(packet.AuthorizationInfo);
        }
        catch (Exception ex)
        {
            Log.Instance<ClientSession2>(this).ErrorFormat("Error sending packet request to client with connection: {0} Exception: {1}" + ex.Message, ConnectionId, ex);
        }
    }

    private void HandleAuthorizationRequest(IAuthorizationInfo authorizationInfo)
    {
        try
        {
            Log.Instance<ClientSession2>(this).TraceFormat("Rendering the authorization request for client with connection {0}", ConnectionId);

            // A repeat request returns before any response is sent, so the client gets no reply to
            // it and the existing session is kept.
            if (m_neonPacketProcessor != null)
            {
                return; //we already received an authorization request, we don't need another one.
            }

            // If the AuthorizationSession constructor throws UnauthorizedAccessException, the
            // field stays null, the client receives NotAuthorised, and a later request can try
            // again.
            m_neonPacketProcessor = new AuthorizationSession(authorizationInfo, m_gnssEngineManager, this);
            // Both subscriptions are removed again in Dispose(bool). CloseRequested ends up
            // raising ConnectionClose through ProcessUpdateOccurring and OnSessionReset.
            m_neonPacketProcessor.UserPermissionRequired += EventHandlerUserRequestRequired;
            m_neonPacketProcessor.CloseRequested += ProcessUpdateOccurring;

            Log.Instance<ClientSession2>(this).TraceFormat("Create NEON packet processor for client with Connection {0}", ConnectionId);

            // Created before the Authorised reply goes out, so a GNSS packet the client sends
            // after receiving that reply finds the codec ready.
            m_gnssChannelCoder = new GnssPacketCodec();
            SendAuthorizationResponse(new AuthorizationResponse(AuthorizationResponse.ResponseType.Authorised));
        }
        catch (System.UnauthorizedAccessException accessExcept)
        {
            Log.Instance<ClientSession2>(this).ErrorFormat("Error sending packet request to client with connection: {0} Exception: {1}" + accessExcept.Message, ConnectionId, accessExcept);
            SendAuthorizationResponse(new AuthorizationResponse(AuthorizationResponse.ResponseType.NotAuthorised));
        }
    }

    /// <summary>
    /// Dispose of the ClientSession2 class and all related items
    /// </summary>
    /// <param name="disposing">Flag to disable finalizer</param>
    protected virtual void Dispose(bool disposing)
    {
        try
        {
            Log.Instance<ClientSession2>(this).TraceFormat("Disposing client connection with ConnectionID {0}", ConnectionId);
            // With disposing false, nothing is released and only the log line runs.
            if (disposing)
            {
                AuthorizationSession neonConnectionPacketProcessor = m_neonPacketProcessor;
                // The field is cleared before the session is disposed. HandleGnssPacket calls that
                // read it afterwards see null, and a later authorization request would create a
                // fresh session instead of reaching the disposed one.
                m_neonPacketProcessor = null;
                if (neonConnectionPacketProcessor != null)
                {
                    // Handlers are removed before the session is disposed, so the disposed session
                    // no longer holds references to this object's methods.
                    neonConnectionPacketProcessor.CloseRequested -= ProcessUpdateOccurring;
                    neonConnectionPacketProcessor.UserPermissionRequired -= EventHandlerUserRequestRequired;
                    neonConnectionPacketProcessor.Dispose();
                }
            }
        }
        catch (Exception ex)
        {
            Log.Instance<ClientSession2>(this).ErrorFormat("Error sending packet request to client with connection: {0} Exception: {1}" + ex.Message, ConnectionId, ex);
        }
    }

    /// <summary>
    /// Publishes the session reset event.
    /// </summary>
    private void OnSessionReset()
    {
        // Passes the event to the shared Publish helper with no arguments; reached only through
        // ProcessUpdateOccurring.
        ProtectedEventHandlerExtensions.Publish(ConnectionClose);
    }

    /// <summary>
    /// Receives communication from the authorization session about the event for capturing user permission. This handler passes
    /// the event up through the connection as a whole. 
    /// </summary>
    /// <param name="userResponseRequired">the guid for the user permission request</param>
    private void EventHandlerUserRequestRequired(Guid userResponseRequired)
    {
        // Forwards the session's Guid unchanged, so listeners of this object can match the request
        // without subscribing to the session itself.
        ProtectedEventHandlerExtensions.Publish<Guid, Guid>(UserPermissionRequired, userResponseRequired);
    }

    /// <summary>
    /// Receives the update notification from the authorization session and passes it on as a session reset.
    /// </summary>
    private void ProcessUpdateOccurring()
    {
        // Subscribed to the session's CloseRequested event in HandleAuthorizationRequest and
        // removed again in Dispose(bool).
        OnSessionReset();
    }
    #endregion
}
