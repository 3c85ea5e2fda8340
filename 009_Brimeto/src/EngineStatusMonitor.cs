/*
 * Keeps inherited receiver state in step with a GNSS engine that a subclass supplies through the
 * abstract Engine property. RefreshFromEngine copies the engine's current status values in one
 * pass. SubscribeEvents and UnsubscribeEvents then attach and detach handlers so that later
 * changes arrive as events. Both event methods act on whatever instance the getter returns at that
 * moment, so it must return the same engine between subscribing and unsubscribing.
 */
using Brimeto.PacificBay.Connections.Core;
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.GNSS.Corrections;
using Brimeto.PacificBay.GNSS.Engine;
using Brimeto.PacificBay.GNSS.System.GNSS.Data;
using Brimeto.PacificBay.GNSS.System.GNSS.ReceivedData.Status;
using Brimeto.PacificBay.GNSS.System.GNSS.RTC.ReceivedData;
using Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types;
using Brimeto.PacificBay.GNSS.Core.Data.Epoch;
using Brimeto.PacificBay.GNSS.System.GNSS.SendData;


/// <summary>
/// TEngine is constrained to IGNSSEngineCore, so every status property and event used here comes
/// from that interface.
/// </summary>
internal abstract class EngineStatusMonitor<TEngine> : GnssReceiverEngineBase where TEngine : IGNSSEngineCore
{
    #region Engine access
    /// <summary>
    /// Gets the engine.
    /// </summary>
    protected abstract TEngine Engine { get; }

    /// <summary>
    /// Synchronise To Engine.
    /// </summary>
    protected void RefreshFromEngine()
    {
        // When Engine is null nothing is copied, and every status value keeps whatever it held
        // before.
        if (Engine != null)
        {
            // The configuration goes to the backing field directly, while the other values are set
            // through properties.
            _receiverConfiguration = Engine.ReceiverConfiguration;
            IsConnected = Engine.IsConnected;
            ReceiverInfo = Engine.ReceiverInfo;
            ReceiverCapabilities = Engine.ReceiverCapabilities;
            HardwareStatus = Engine.HardwareStatus;
            WeekTime = Engine.WeekTime;
            TrackingState = Engine.TrackingState;
            PositionSolution = Engine.PositionSolution;
            RTCStatus = Engine.RTCStatus;
            InternetStatus = Engine.InternetStatus;
            OmniSTARStatus = Engine.OmniSTARStatus;
            SBASStatus = Engine.SBASStatus;
            ITRFEpochStatus = Engine.ITRFEpochStatus;
            RTXSubscriptionStatus = Engine.RTXSubscriptionStatus;
        }
    }

    /// <summary>
    /// Sink the engine events.
    /// </summary>
    protected virtual void SubscribeEvents()
    {
        if (Engine != null)
        {
            // Each call adds another delegate, so subscribing twice without unsubscribing delivers
            // every event to its handler twice.
            Engine.Connected += OnConnected;
            Engine.Disconnected += OnDisconnected;

            Engine.HardwareStatusReceived += OnHardwareStatusReceived;
            Engine.WeekTimeReceived += OnWeekTimeReceived;

            Engine.TrackingStateReceived += OnTrackingStateReceived;

            Engine.PositionSolutionReceived += OnPositionSolutionReceived;

            Engine.RTCStatusReceived += OnRTCStatusReceived;
            Engine.InternetStatusReceived += OnInternetStatusReceived;
            Engine.OmniSTARStatusReceived += OnOmniSTARStatusReceived;
            Engine.SBASStatusReceived += OnSBASStatusReceived;
            Engine.ITRFEpochStatusReceived += OnITRFEpochStatusReceived;
            Engine.RTXSubscriptionStatusReceived += OnRTXSubscriptionStatusReceived;
        }
    }

    /// <summary>
    /// Unsink engine events.
    /// </summary>
    protected virtual void UnsubscribeEvents()
    {
        if (Engine != null)
        {
            // Handlers are removed in roughly the reverse of the order they were added, and
            // removing one that is not attached has no effect.
            Engine.RTXSubscriptionStatusReceived -= OnRTXSubscriptionStatusReceived;
            Engine.ITRFEpochStatusReceived -= OnITRFEpochStatusReceived;
            Engine.SBASStatusReceived -= OnSBASStatusReceived;
            Engine.OmniSTARStatusReceived -= OnOmniSTARStatusReceived;
            Engine.InternetStatusReceived -= OnInternetStatusReceived;
            Engine.RTCStatusReceived -= OnRTCStatusReceived;

            Engine.PositionSolutionReceived -= OnPositionSolutionReceived;

            Engine.TrackingStateReceived -= OnTrackingStateReceived;

            Engine.HardwareStatusReceived -= OnHardwareStatusReceived;
            Engine.WeekTimeReceived -= OnWeekTimeReceived;

            Engine.Disconnected -= OnDisconnected;
            Engine.Connected -= OnConnected;
        }
    }
    #endregion /Engine access
}
