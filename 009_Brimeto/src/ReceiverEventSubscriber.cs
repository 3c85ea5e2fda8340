/*
 * Adds receiver-level events to the status events that the base class wires up, using an engine
 * typed as IReceiverEngineEvents. These cover permission requests, configuration and operation
 * changes, connection resets, shutdown and URI connection failures. Subscribing runs the base
 * wiring first and then attaches the extra handlers, while unsubscribing removes the extra
 * handlers before calling the base removal.
 */
using Brimeto.GNSSDirect.Server;
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.GNSS.System.GNSS.SendData;


internal abstract class ReceiverEventSubscriber : EngineStatusMonitor<IReceiverEngineEvents>
{
    /// <summary>
    /// Sink the receiver engine events.
    /// </summary>
    protected override void SubscribeEvents()
    {
        // The base call does its own null check, so the core status handlers are attached whenever
        // an engine exists.
        base.SubscribeEvents();

        if (Engine != null)
        {
            Engine.UserPermissionNeeded += OnIdentifierChanged;
            Engine.PermissionResolved += OnSessionIdChanged;
            Engine.ConfigurationChangeRequested += OnConfigurationApplied;
            Engine.ConfigurationChangeApplied += OnConfigurationChanged;
            Engine.ConnectionReset += OnStatusRefreshed;
            Engine.OperationResolved += OnOperationStarted;
            Engine.OperationApplied += OnOperationCompleted;
            Engine.ShutdownRequested += OnEpochDataReady;
            Engine.UriConnectionFailed += OnConnectFailed;
        }
    }

    /// <summary>
    /// Unsink the receiver engine events.
    /// </summary>
    protected override void UnsubscribeEvents()
    {
        if (Engine != null)
        {
            Engine.ShutdownRequested -= OnEpochDataReady;
            Engine.OperationApplied -= OnOperationCompleted;
            Engine.OperationResolved -= OnOperationStarted;
            Engine.ConnectionReset -= OnStatusRefreshed;
            Engine.ConfigurationChangeApplied -= OnConfigurationChanged;
            Engine.ConfigurationChangeRequested -= OnConfigurationApplied;
            Engine.PermissionResolved -= OnSessionIdChanged;
            Engine.UserPermissionNeeded -= OnIdentifierChanged;
            Engine.UriConnectionFailed -= OnConnectFailed;

            // The base removal runs only when Engine is non-null, and only after the
            // receiver-specific handlers are gone.
            base.UnsubscribeEvents();
        }
    }
}
