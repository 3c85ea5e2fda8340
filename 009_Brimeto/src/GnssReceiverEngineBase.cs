/*
 * Holds a receiver engine's events and its current configuration, and raises each event through
 * two steps: a subclass calls a virtual On method, whose base body calls the matching Raise
 * method, which publishes the event. Only OnConfigurationChanged keeps state. It stores the
 * configuration before publishing it, so ReceiverConfiguration already returns the new value when
 * handlers run. Raise methods that take a reference argument silently drop a null. The explicit
 * IReceiverEngineEvents members forward subscriptions onto these same events under other names.
 */
using System;
using Brimeto.GNSSDirect.Server;
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.GNSS.Engine;
using Brimeto.PacificBay.GNSS.System.GNSS.SendData;

internal abstract class GnssReceiverEngineBase : GNSSEngineCoreBase, IReceiverEngineEvents
{
    /// <summary>
    /// Set only in OnConfigurationChanged and null until that first call; ReceiverConfiguration
    /// returns it as is.
    /// </summary>
    private IReceiverConfiguration _configuration;

    public event ProtectedEventHandler<Guid> IdentifierChanged;

    public event ProtectedEventHandler<Guid> SessionIdChanged;

    public event ProtectedEventHandler<IReceiverConfiguration> ConfigurationApplied;

    public event ProtectedEventHandler<IReceiverConfiguration> ConfigurationChanged;

    public event ProtectedEventHandler StatusRefreshed;

    public event ProtectedEventHandler<IReceiverOperation, bool> OperationStarted;

    public event ProtectedEventHandler<IReceiverOperation, bool> OperationCompleted;

    public event ProtectedEventHandler EpochDataReady;

    public event ProtectedEventHandler<UriConnectFailedReason> ConnectFailed;

    public override IReceiverConfiguration ReceiverConfiguration
    {
        get
        {
            return _configuration;
        }
    }

    /// <summary>
    /// Each On method is a hook. An override can add work, but unless it calls base or the Raise
    /// method itself, the event is not published.
    /// </summary>
    protected virtual void OnIdentifierChanged(Guid id)
    {
        RaiseIdentifierChanged(id);
    }

    protected virtual void OnSessionIdChanged(Guid id)
    {
        RaiseSessionIdChanged(id);
    }

    protected virtual void OnConfigurationApplied(IReceiverConfiguration configuration)
    {
        RaiseConfigurationApplied(configuration);
    }

    protected virtual void OnConfigurationChanged(IReceiverConfiguration configuration)
    {
        // A null is stored too, which clears ReceiverConfiguration, yet RaiseConfigurationChanged
        // then publishes nothing, so subscribers are not told.
        _configuration = configuration;
        // The inherited field gets the same value, so the base class and the property agree before
        // any handler runs.
        _receiverConfiguration = _configuration;
        RaiseConfigurationChanged(configuration);
    }

    protected virtual void OnStatusRefreshed()
    {
        RaiseStatusRefreshed();
    }

    protected virtual void OnOperationStarted(IReceiverOperation receiverOperation, bool success)
    {
        RaiseOperationStarted(receiverOperation, success);
    }

    protected virtual void OnOperationCompleted(IReceiverOperation receiverOperation, bool success)
    {
        RaiseOperationCompleted(receiverOperation, success);
    }

    protected virtual void OnEpochDataReady()
    {
        RaiseEpochDataReady();
    }

    protected virtual void OnConnectFailed(UriConnectFailedReason reason)
    {
        RaiseConnectFailed(reason);
    }

    /// <summary>
    /// Guid and enum arguments are value types and cannot be null, so these Raise methods publish
    /// them without a check.
    /// </summary>
    protected void RaiseIdentifierChanged(Guid id)
    {
        IdentifierChanged.Publish(id);
    }

    protected void RaiseSessionIdChanged(Guid id)
    {
        SessionIdChanged.Publish(id);
    }

    protected void RaiseConfigurationApplied(IReceiverConfiguration configuration)
    {
        // Subscribers to ConfigurationApplied and ConfigurationChanged never receive null.
        if (configuration == null)
        {
            return;
        }
        ConfigurationApplied.Publish(configuration);
    }

    protected void RaiseConfigurationChanged(IReceiverConfiguration configuration)
    {
        if (configuration == null)
        {
            return;
        }
        ConfigurationChanged.Publish(configuration);
    }

    protected void RaiseStatusRefreshed()
    {
        StatusRefreshed.Publish();
    }

    protected void RaiseOperationStarted(IReceiverOperation receiverOperation, bool success)
    {
        // The null check ignores success, so (null, true) publishes nothing, just like (null,
        // false).
        if (receiverOperation == null)
        {
            return;
        }
        OperationStarted.Publish(receiverOperation, success);
    }

    protected void RaiseOperationCompleted(IReceiverOperation receiverOperation, bool success)
    {
        if (receiverOperation == null)
        {
            return;
        }
        OperationCompleted.Publish(receiverOperation, success);
    }

    protected void RaiseEpochDataReady()
    {
        EpochDataReady.Publish();
    }

    protected void RaiseConnectFailed(UriConnectFailedReason reason)
    {
        ConnectFailed.Publish(reason);
    }

    // IReceiverEngineEvents names the events above by their roles (see ReceiverEventSubscriber).
    event ProtectedEventHandler<Guid> IReceiverEngineEvents.UserPermissionNeeded { add { IdentifierChanged += value; } remove { IdentifierChanged -= value; } }
    /// <summary>
    /// Each interface event is paired with exactly one class event. For example, adding a handler
    /// to ShutdownRequested adds it to EpochDataReady, so it runs whenever OnEpochDataReady or
    /// RaiseEpochDataReady is called.
    /// </summary>
    event ProtectedEventHandler<Guid> IReceiverEngineEvents.PermissionResolved { add { SessionIdChanged += value; } remove { SessionIdChanged -= value; } }
    event ProtectedEventHandler<IReceiverConfiguration> IReceiverEngineEvents.ConfigurationChangeRequested { add { ConfigurationApplied += value; } remove { ConfigurationApplied -= value; } }
    event ProtectedEventHandler<IReceiverConfiguration> IReceiverEngineEvents.ConfigurationChangeApplied { add { ConfigurationChanged += value; } remove { ConfigurationChanged -= value; } }
    event ProtectedEventHandler IReceiverEngineEvents.ConnectionReset { add { StatusRefreshed += value; } remove { StatusRefreshed -= value; } }
    event ProtectedEventHandler<IReceiverOperation, bool> IReceiverEngineEvents.OperationResolved { add { OperationStarted += value; } remove { OperationStarted -= value; } }
    event ProtectedEventHandler<IReceiverOperation, bool> IReceiverEngineEvents.OperationApplied { add { OperationCompleted += value; } remove { OperationCompleted -= value; } }
    event ProtectedEventHandler IReceiverEngineEvents.ShutdownRequested { add { EpochDataReady += value; } remove { EpochDataReady -= value; } }
    event ProtectedEventHandler<UriConnectFailedReason> IReceiverEngineEvents.UriConnectionFailed { add { ConnectFailed += value; } remove { ConnectFailed -= value; } }

    /// <summary>
    /// Reads the same property, so it reflects the last OnConfigurationChanged call, including a
    /// null.
    /// </summary>
    IReceiverConfiguration IReceiverEngineEvents.CurrentConfiguration => ReceiverConfiguration;
}
