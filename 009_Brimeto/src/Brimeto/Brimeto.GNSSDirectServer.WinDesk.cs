using System;
using System.Linq;


namespace Brimeto
{
    namespace GNSSDirect
    {
        namespace Server
        {
            /// <summary>
            /// Class to be used for communication from server to client regarding requests from the client.
            /// </summary>
            public class AuthorizationResponse
            {
                /// <summary>
                /// Enum for the valid responses
                /// </summary>
                public enum ResponseType
                {
                    /// <summary>
                    /// Indicates that the client is not authorised for this action.
                    /// </summary>
                    NotAuthorised = 0,

                    /// <summary>
                    /// Indicates that the client is authorised for this action.
                    /// </summary>
                    Authorised = 1,

                    /// <summary>
                    /// Indicates that the client is using an old version of the API No longer supported by this server version
                    /// </summary>
                    ClientTooOld = 2,
                }

                /// <summary>
                /// The status of the response.
                /// </summary>
                public ResponseType Response { get; private set; }

                /// <summary>
                /// Parameterless constructor
                /// </summary>
                public AuthorizationResponse()
                {
                    // NotAuthorised has the value 0, so a response built without a value, like the
                    // enum's default, refuses the client.
                    Response = ResponseType.NotAuthorised;
                }

                /// <summary>
                /// Constructor allowing the <code>Response</code> to be initialised
                /// </summary>
                /// <param name="response"><code>ResponseType</code>containing the Response that will be passed to the client</param>
                public AuthorizationResponse(ResponseType response)
                {
                    Response = response;
                }
            }
        }
    }
}

/// <summary>
/// Abstract class that mirrors the status of an underlying GNSS engine.
/// </summary>
internal abstract class EngineStatusBridge : Brimeto.PacificBay.GNSS.Engine.GNSSEngineCoreBase
{
    #region Event Handlers

    /// <summary>
    /// Used to register our callback methods to the <code>IGNSSEngineCore</code> object's events AFTER it is created
    /// </summary>
    protected virtual void SubscribeEngineEvents()
    {
        // EngineCore is read once into a local, so the null check and every subscription use the
        // same engine instance even if the property later returns another one.
        var engine = EngineCore;
        if(engine == null)
        {
            // With no engine there is nothing to follow, and the method returns without
            // subscribing anything.
            return;
        }

        // Calling this twice attaches every handler twice, so each event then runs its handler
        // twice. Pair each call with one call to unregisterReceiverProxyCallbackHandler.
        engine.Connected += OnConnected;
        engine.Disconnected += OnDisconnected;
        engine.HardwareStatusReceived += OnHardwareStatusReceived;
        engine.WeekTimeReceived += OnWeekTimeReceived;
        engine.TrackingStateReceived += OnTrackingStateReceived;
        engine.PositionSolutionReceived += OnPositionSolutionReceived;
        engine.RTCStatusReceived += OnRTCStatusReceived;
        engine.InternetStatusReceived += OnInternetStatusReceived;
        engine.OmniSTARStatusReceived += OnOmniSTARStatusReceived;
        engine.SBASStatusReceived += OnSBASStatusReceived;
        engine.ITRFEpochStatusReceived += OnITRFEpochStatusReceived;
        engine.RTXSubscriptionStatusReceived += OnRTXSubscriptionStatusReceived;
    }

    /// <summary>
    /// Used to unregister our callback methods from the <code>IGNSSEngineCore</code> object's events
    /// </summary>
    protected virtual void unregisterReceiverProxyCallbackHandler()
    {
        var engine = EngineCore;
        if(engine == null)
        {
            // With no engine nothing is removed. Handlers attached to an engine that has since
            // been replaced stay on that engine.
            return;
        }

        // Handlers are removed in the reverse order of SubscribeEngineEvents. Each removal must
        // name the same handler method that was added, or that subscription stays attached.
        engine.RTXSubscriptionStatusReceived -= OnRTXSubscriptionStatusReceived;
        engine.ITRFEpochStatusReceived -= OnITRFEpochStatusReceived;
        engine.SBASStatusReceived -= OnSBASStatusReceived;
        engine.OmniSTARStatusReceived -= OnOmniSTARStatusReceived;
        engine.InternetStatusReceived -= OnInternetStatusReceived;
        engine.RTCStatusReceived -= OnRTCStatusReceived;
        engine.PositionSolutionReceived -= OnPositionSolutionReceived;
        engine.TrackingStateReceived -= OnTrackingStateReceived;
        engine.WeekTimeReceived -= OnWeekTimeReceived;
        engine.HardwareStatusReceived -= OnHardwareStatusReceived;
        engine.Disconnected -= OnDisconnected;
        engine.Connected -= OnConnected;
    }

    /// <summary>
    /// Used to update the server's view of the <code>IGNSSEngineCore's</code> object's properties AFTER it is created
    /// </summary>
    protected virtual void updateReceiverProxyCoreProperties()
    {
        var engine = EngineCore;
        if(engine == null)
        {
            return;
        }

        // This is a one-time snapshot of the engine's values. Later changes arrive only through
        // the subscribed event handlers.
        _receiverConfiguration = engine.ReceiverConfiguration;
        IsConnected = engine.IsConnected;
        ReceiverInfo = engine.ReceiverInfo;
        ReceiverCapabilities = engine.ReceiverCapabilities;

        HardwareStatus = engine.HardwareStatus;
        WeekTime = engine.WeekTime;
        TrackingState = engine.TrackingState;
        PositionSolution = engine.PositionSolution;

        RTCStatus = engine.RTCStatus;
        InternetStatus = engine.InternetStatus;
        OmniSTARStatus = engine.OmniSTARStatus;
        SBASStatus = engine.SBASStatus;
        ITRFEpochStatus = engine.ITRFEpochStatus;
        RTXSubscriptionStatus = engine.RTXSubscriptionStatus;
    }

    /// <summary>
    /// Called when a new engine is set: takes the engine's current values before its events are
    /// subscribed.
    /// </summary>
    protected virtual void TakeEngineValues()
    {
        updateReceiverProxyCoreProperties();
    }

    /// <summary>
    /// Called before the engine is let go: stops following its events.
    /// </summary>
    protected virtual void UnsubscribeEngineEvents()
    {
        unregisterReceiverProxyCallbackHandler();
    }
    #endregion

    /// <summary>
    /// Abstract property used to access the actual reciever.
    /// </summary>
    protected abstract Brimeto.PacificBay.GNSS.Engine.IGNSSEngineCore EngineCore { get; }
}


/// <summary>
/// Concrete the Authorization Request class that can be used by the server to validate the clients request.
/// </summary>
internal class AuthorizationRequest : Brimeto.GNSSDirect.Server.IServerRequest
{
    ///<inheritdoc/>
    public Brimeto.PacificBay.Authorization.Core.IAuthorizationInfo AuthorizationInfo { get; private set; }

    /// <summary>
    /// Default Constructor
    /// </summary>
    public AuthorizationRequest()
    {
        // Without arguments the request holds a freshly created AuthorizationInfo, so
        // AuthorizationInfo is never null.
        AuthorizationInfo = new Brimeto.PacificBay.Authorization.Core.AuthorizationInfo();
    }

    /// <summary>
    /// Constructor used to create the class from an <code>IAuthorizationInfo</code> object.
    /// </summary>
    /// <param name="p_request"> IAuthorizationInfo object that we are creating our AuthorizationRequest from.</param>
    public AuthorizationRequest(Brimeto.PacificBay.Authorization.Core.IAuthorizationInfo p_request)
    {
        // A request must come from existing authorization info, so a null argument fails here
        // rather than at first use.
        if(p_request == null)
        {
            throw new ArgumentNullException("Null Authorization Request passed into Authorization Request.");
        }

        // A new AuthorizationInfo is built from AppID, AppName and AuthorizationKey only. Any
        // other data on p_request is not carried over, and the caller's object is not kept.
        AuthorizationInfo = new Brimeto.PacificBay.Authorization.Core.AuthorizationInfo(p_request.AppID, p_request.AppName, p_request.AuthorizationKey);
    }
}
