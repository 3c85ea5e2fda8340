/*
 * Relays receiver notifications to subscribers and manages one current context component. Each
 * Notify method publishes one event with its arguments unchanged. NotifyContextChanged resets the
 * old context, then gives the new component its options and this manager and enters it. When the
 * context's options are enabled, NotifyCountChanged starts a one-shot timer. When that timer
 * fires, the manager releases the timer and swaps in a new RestartState that has the same options.
 */
using System.Threading;
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.GNSS.System.Core;
using Brimeto.PacificBay.GNSS.System.GNSS.Data;

internal sealed class ReceiverConnectionManager : IReceiverNotifications
{
	public event ProtectedEventHandler Opened;

	public event ProtectedEventHandler<int, IVersionInfo> VersionReceived2;

	public event ProtectedEventHandler Closed;

	public event ProtectedEventHandler<ushort> ErrorCodeReceived;

	public event ProtectedEventHandler<byte[]> DataReceived2;

	public event ProtectedEventHandler<ReceiverFeatures> StatusChanged;

	public event ProtectedEventHandler Connected2;

	public event ProtectedEventHandler<byte> ByteReceived2;

	public event ProtectedEventHandler Reset2;

	public event ProtectedEventHandler<IReceiverInfo, IReceiverCapabilities> ReceiverInfoChanged;

	public event ProtectedEventHandler Disconnected2;

	/// <summary>
	/// Created only by NotifyCountChanged and released by NotifyClosed, in both cases only when the
	/// context's options are enabled.
	/// </summary>
	private Timer mLogTimer;

	public ComponentBase Context { get; set; }

	public ReceiverConnectionManager()
	{
	}

	~ReceiverConnectionManager()
	{
		// Releases the log timer at finalization through the same path as an explicit close.
		NotifyClosed();
	}

	public void NotifyContextChanged(ComponentBase component, RequestOptions options)
	{
		if (Context != null)
		{
			Context.Reset();
		}
		// Context is cleared before the null check, so a null component leaves no link attached.
		Context = null;
		if (component == null)
		{
			return;
		}
		// Both states are set before Enter so the component has its options and this notifier from
		// its first step.
		component.PrimaryState = options;
		component.SecondaryState = this;
		Context = component;
		Context.Enter();
	}

	public void NotifyInitialized()
	{
		Opened.Publish();
	}

	public void NotifyVersionReceived(int registrant, IVersionInfo info)
	{
		VersionReceived2.Publish(registrant, info);
	}

	public void NotifyReset()
	{
		Closed.Publish();
	}

	public void NotifyStatusCodeReceived(ushort protocolVersion)
	{
		ErrorCodeReceived.Publish(protocolVersion);
	}

	public void NotifyDataReceived(byte[] buffer)
	{
		DataReceived2.Publish(buffer);
	}

	public void NotifyFeaturesReceived(ReceiverFeatures features)
	{
		StatusChanged.Publish(features);
	}

	public void NotifyConnected()
	{
		Connected2.Publish();
	}

	public void NotifyByteReceived(byte dataLogLevel)
	{
		ByteReceived2.Publish(dataLogLevel);
	}

	public void NotifyIdle()
	{
		Reset2.Publish();
	}

	public void NotifyReceiverInfoReceived(IReceiverInfo info, IReceiverCapabilities capabilities)
	{
		ReceiverInfoChanged.Publish(info, capabilities);
	}

	public void NotifyCompleted()
	{
		Disconnected2.Publish();
	}

	public void NotifyCountChanged(int timeout)
	{
		// Context must be set before this is called.
		if (Context.PrimaryState.IsEnabled)
		{
			// A period of -1 means the callback runs once, after timeout milliseconds. Because the
			// callback is static, this instance is passed as its state.
			mLogTimer = new Timer(mLogCallback, this, timeout, -1);
		}
	}

	public void NotifyClosed()
	{
		if (Context.PrimaryState.IsEnabled)
		{
			mLogTimer = Helpers.Dispose(mLogTimer);
		}
	}

	private void Restart()
	{
		NotifyClosed();
		// Passing the current options keeps them across the restart; NotifyContextChanged resets
		// the old context before entering the RestartState.
		NotifyContextChanged(new RestartState(), Context.PrimaryState);
	}

	private static void mLogCallback(object state)
	{
		// The state is the manager passed when the timer was created.
		if (state != null)
		{
			((ReceiverConnectionManager)state).Restart();
		}
	}
}
