using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.GNSS.System.Core;
using Brimeto.PacificBay.GNSS.System.GNSS.Data;

/// <summary>
/// Relays receiver-connection events to this class's own events. The mapping is not name-for-name:
/// Opened raises Connected, Connected2 raises ResetRequested, Reset2 raises Ready,
/// ErrorCodeReceived raises StatusReported and StatusChanged raises FeaturesReceived.
/// </summary>
internal sealed class ReceiverEventRelay
{
	public event ProtectedEventHandler Connected;

	public event ProtectedEventHandler<int, IVersionInfo> VersionReceived;

	public event ProtectedEventHandler Disconnected;

	public event ProtectedEventHandler<ushort> StatusReported;

	public event ProtectedEventHandler<byte[]> DataReceived;

	public event ProtectedEventHandler<ReceiverFeatures> FeaturesReceived;

	public event ProtectedEventHandler ResetRequested;

	public event ProtectedEventHandler<byte> ByteReceived;

	public event ProtectedEventHandler Ready;

	public event ProtectedEventHandler<IReceiverInfo, IReceiverCapabilities> ReceiverIdentified;

	public event ProtectedEventHandler Stopped;

	public event ProtectedEventHandler<IReceivedMessage> MessageReceived;

	private ReceiverConnectionManager ConnectionManager { get; set; }

	/// <summary>
	/// Each call builds a new manager without detaching the previous one, so calling Start twice
	/// leaves the first manager's handlers attached.
	/// </summary>
	public void Start(bool logErrors)
	{
		ComponentBase frame = new InitialState();
		ConnectionManager = new ReceiverConnectionManager();
		ConnectionManager.Opened += OnOpened;
		ConnectionManager.VersionReceived2 += OnVersionReceived;
		ConnectionManager.Closed += OnClosed;
		ConnectionManager.ErrorCodeReceived += OnErrorCodeReceived;
		ConnectionManager.DataReceived2 += OnDataReceived;
		ConnectionManager.StatusChanged += OnStatusChanged;
		ConnectionManager.Connected2 += OnConnected;
		ConnectionManager.ByteReceived2 += OnByteReceived;
		ConnectionManager.Reset2 += OnReset;
		ConnectionManager.ReceiverInfoChanged += OnReceiverInfoChanged;
		ConnectionManager.Disconnected2 += OnDisconnected;
		RequestOptions options = new RequestOptions(logErrors);
		// The relay registers itself as the primary channel so the manager can call back into it,
		// for example through OnError, which has no subscription below.
		options.PrimaryChannel = this;
		// All handlers are attached before this call, so events raised while the context is being
		// set up are not lost.
		ConnectionManager.NotifyContextChanged(frame, options);
	}

	/// <summary>
	/// Safe to call repeatedly or before Start; resets the current handshake state, which releases
	/// its reply handler and one-shot timer, detaches in reverse order of attachment, then drops
	/// the manager so later calls do nothing.
	/// </summary>
	public void Stop()
	{
		if (ConnectionManager != null)
		{
			ConnectionManager.Context.Reset();
			ConnectionManager.Disconnected2 -= OnDisconnected;
			ConnectionManager.ReceiverInfoChanged -= OnReceiverInfoChanged;
			ConnectionManager.Reset2 -= OnReset;
			ConnectionManager.ByteReceived2 -= OnByteReceived;
			ConnectionManager.Connected2 -= OnConnected;
			ConnectionManager.StatusChanged -= OnStatusChanged;
			ConnectionManager.DataReceived2 -= OnDataReceived;
			ConnectionManager.ErrorCodeReceived -= OnErrorCodeReceived;
			ConnectionManager.Closed -= OnClosed;
			ConnectionManager.VersionReceived2 -= OnVersionReceived;
			ConnectionManager.Opened -= OnOpened;
			ConnectionManager = null;
		}
	}

	public void OnOpened()
	{
		Connected.Publish();
	}

	public void OnVersionReceived(int index, IVersionInfo versionInfo)
	{
		VersionReceived.Publish(index, versionInfo);
	}

	public void OnClosed()
	{
		Disconnected.Publish();
	}

	public void OnErrorCodeReceived(ushort code)
	{
		StatusReported.Publish(code);
	}

	public void OnDataReceived(byte[] data)
	{
		DataReceived.Publish(data);
	}

	public void OnStatusChanged(ReceiverFeatures features)
	{
		FeaturesReceived.Publish(features);
	}

	public void OnConnected()
	{
		ResetRequested.Publish();
	}

	public void OnByteReceived(byte value)
	{
		ByteReceived.Publish(value);
	}

	public void OnReset()
	{
		Ready.Publish();
	}

	public void OnReceiverInfoChanged(IReceiverInfo info, IReceiverCapabilities capabilities)
	{
		ReceiverIdentified.Publish(info, capabilities);
	}

	public void OnDisconnected()
	{
		Stopped.Publish();
	}

	/// <summary>
	/// Not wired in Start: the receiver hands each received message on to it, and the states reach
	/// MessageReceived through the relay passed as PrimaryChannel.
	/// </summary>
	public void OnMessageReceived(IReceivedMessage message)
	{
		MessageReceived.Publish(message);
	}
}
