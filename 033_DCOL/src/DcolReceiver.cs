/*
 * Drives a DCOL receiver over a connection by wiring event handlers between the input converter, a
 * data factory, a handshake relay and, on connections that can send, an output builder. Incoming
 * messages go from the converter to the data factory and the relay, and relay events make the
 * builder send requests until the receiver is identified. Identification stops the relay, removes
 * the handshake wiring and starts forwarding decoded data and data-activity events to the base
 * class. A one-shot ten-second timer reports a device timeout unless data keeps re-arming it, and
 * Close or Dispose tear all of this down.
 */
using System;
using System.Threading;
using Brimeto.PacificBay.Connections.Core;
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.Device.Framework.Basic;
using Brimeto.PacificBay.GNSS.Core.CorrectionEngine;
using Brimeto.PacificBay.GNSS.Core.Data.Epoch;
using Brimeto.PacificBay.GNSS.System.Core;
using Brimeto.PacificBay.GNSS.System.GNSS;
using Brimeto.PacificBay.GNSS.System.GNSS.Data;
using Brimeto.PacificBay.GNSS.System.GNSS.Device;
using Brimeto.PacificBay.GNSS.System.GNSS.ReceivedData.Status;
using Brimeto.PacificBay.GNSS.System.GNSS.RTC.ReceivedData;
using Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types;
using Brimeto.PacificBay.GNSS.System.GNSS.SendData;

/// <summary>
/// Represents a GNSSReceiverBase Object for the DCOL Protocol
/// </summary>
internal sealed class DcolReceiver : GNSSReceiverBase
{
	private const int InitialRetryCount = 3;
	private const int DeviceTimeoutMilliseconds = 10000;
	private ICorrectionEngine engine;
	/// <summary>
	/// Shared by the data factory and the output builder.
	/// </summary>
	private IndexResolver resolver;
	private GNSSDataFactoryStateData factoryState;
	/// <summary>
	/// Passed to the input converter. Its DataReceived event feeds the output builder and, after
	/// identification, the activity watchdog.
	/// </summary>
	private ConverterContext context;
	private ReceivedDataFactory dataFactory;
	private DataReceivedConverter inputConverter;
	private InternetCorrectionOutputBuilder outputBuilder;
	private ReceiverEventRelay eventRelay;
	private int retryCount;
	/// <summary>
	/// One-shot watchdog, created only for connections that can send. It is null once it has fired
	/// or been released.
	/// </summary>
	private Timer timeoutTimer;
	private ICorrectionEngine Engine
	{
		get
		{
			return engine;
		}
		set
		{
			engine = value;
		}
	}
	private IndexResolver Resolver
	{
		get
		{
			return resolver;
		}
		set
		{
			resolver = value;
		}
	}
	private GNSSDataFactoryStateData FactoryState
	{
		get
		{
			return factoryState;
		}
		set
		{
			factoryState = value;
		}
	}
	private ConverterContext Context
	{
		get
		{
			return context;
		}
		set
		{
			context = value;
		}
	}
	private ReceivedDataFactory DataFactory
	{
		get
		{
			return dataFactory;
		}
		set
		{
			dataFactory = value;
		}
	}
	private DataReceivedConverter InputConverter
	{
		get
		{
			return inputConverter;
		}
		set
		{
			inputConverter = value;
		}
	}
	private InternetCorrectionOutputBuilder OutputBuilder
	{
		get
		{
			return outputBuilder;
		}
		set
		{
			outputBuilder = value;
		}
	}
	private ReceiverEventRelay EventRelay
	{
		get
		{
			return eventRelay;
		}
		set
		{
			eventRelay = value;
		}
	}
	private int RetryCount
	{
		get
		{
			return retryCount;
		}
		set
		{
			retryCount = value;
		}
	}
	public DcolReceiver(ICorrectionEngine correctionEngine)
	{
		Engine = correctionEngine;
		Resolver = new IndexResolver();
		FactoryState = new GNSSDataFactoryStateData();
		Context = new ConverterContext();
		// The factory shares FactoryState and Resolver, so the builder created in Open resolves
		// indexes through the same resolver.
		DataFactory = new ReceivedDataFactory(FactoryState, Resolver);
	}

	/// <summary>
	/// Opens the specified IConnection.
	/// </summary>
	/// <param name="connection">the connection created</param>
	public override void Open(IConnection connection)
	{
		RetryCount = 3;
		ReceiverEventRelay relay = new ReceiverEventRelay();
		// Only a connection that can send gets an output builder and its handshake wiring.
		// Otherwise no builder exists and the relay is started with false.
		if (connection.CanSendData)
		{
			InternetCorrectionOutputBuilder builder = new InternetCorrectionOutputBuilder(connection, Engine, Resolver);
			SubscribeOutputBuilder(builder);
			ConnectRelayToBuilder(relay, builder);
			OutputBuilder = builder;
		}

		// All wiring is in place before relay.Start and base.Open run, so events raised once they
		// run find their handlers attached.
		SubscribeRelay(relay);
		DataReceivedConverter converter = new DataReceivedConverter(Context);
		SubscribeConverter(converter, relay);
		InstallInputConverter(converter);
		if (relay != null)
		{
			relay.Start(connection.CanSendData);
		}

		EventRelay = relay;
		InputConverter = converter;

		base.Open(connection);
		if (connection.CanSendData)
		{
			// Due in 10000 ms with period -1, so it fires once; OnDataActivity pushes it back.
			// Before identification nothing re-arms it, so the handshake must finish within ten
			// seconds.
			timeoutTimer = new Timer(OnTimeout, null, 10000, -1);
		}
	}

	/// <summary>
	/// Closes this instance.
	/// </summary>
	public override void Close()
	{
		// Release runs before base.Close, so the connection is suspended and the handlers removed
		// first.
		ReleaseResources();
		base.Close();
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
			ReleaseResources();
		}

		base.Dispose(disposing);
	}

	private void SubscribeConverter(DataReceivedConverter converter, ReceiverEventRelay relay)
	{
		// Each message goes to the data factory and, during the handshake, also to the relay.
		converter.DataReceived += new ProtectedEventHandler<IReceivedMessage>(DataFactory.OnDataReceived);
		if (relay != null)
		{
			converter.DataReceived += new ProtectedEventHandler<IReceivedMessage>(relay.OnMessageReceived);
		}
	}

	private void UnsubscribeConverter(DataReceivedConverter converter, ReceiverEventRelay relay)
	{
		// Accepts a null converter because ReleaseResources can run again after an earlier
		// release.
		if (converter == null)
		{
			return;
		}
		if (relay != null)
		{
			converter.DataReceived -= new ProtectedEventHandler<IReceivedMessage>(relay.OnMessageReceived);
		}

		converter.DataReceived -= new ProtectedEventHandler<IReceivedMessage>(DataFactory.OnDataReceived);
	}

	/// <summary>
	/// Maps each relay handshake event to the builder call that answers it, so the relay's events
	/// decide what the builder sends next.
	/// </summary>
	private void ConnectRelayToBuilder(ReceiverEventRelay relay, InternetCorrectionOutputBuilder builder)
	{
		if (relay == null || builder == null)
		{
			return;
		}
		relay.Connected += new ProtectedEventHandler(builder.ResetReadyEvent);
		relay.VersionReceived += new ProtectedEventHandler<int, IVersionInfo>(builder.SendVersionProbe);
		relay.Disconnected += new ProtectedEventHandler(builder.SendStatusRequest);
		relay.StatusReported += new ProtectedEventHandler<ushort>(builder.SendRateConfig);
		relay.DataReceived += new ProtectedEventHandler<byte[]>(builder.SendRawBlock);
		relay.FeaturesReceived += new ProtectedEventHandler<ReceiverFeatures>(builder.ApplyOutputOptions);
		relay.ResetRequested += new ProtectedEventHandler(builder.SendPortConfig);
		relay.ByteReceived += new ProtectedEventHandler<byte>(builder.SendChannelCount);
		relay.Ready += new ProtectedEventHandler(builder.OnIdle);
		relay.ReceiverIdentified += new ProtectedEventHandler<IReceiverInfo, IReceiverCapabilities>(builder.ApplyReceiverInfo);
	}

	/// <summary>
	/// Removes handlers in the reverse order of ConnectRelayToBuilder. Any event added there must
	/// also be removed here, or the builder stays reachable from the relay.
	/// </summary>
	private void DisconnectRelayFromBuilder(ReceiverEventRelay relay, InternetCorrectionOutputBuilder builder)
	{
		if (relay == null || builder == null)
		{
			return;
		}
		relay.ReceiverIdentified -= new ProtectedEventHandler<IReceiverInfo, IReceiverCapabilities>(builder.ApplyReceiverInfo);
		relay.Ready -= new ProtectedEventHandler(builder.OnIdle);
		relay.ByteReceived -= new ProtectedEventHandler<byte>(builder.SendChannelCount);
		relay.ResetRequested -= new ProtectedEventHandler(builder.SendPortConfig);
		relay.FeaturesReceived -= new ProtectedEventHandler<ReceiverFeatures>(builder.ApplyOutputOptions);
		relay.DataReceived -= new ProtectedEventHandler<byte[]>(builder.SendRawBlock);
		relay.StatusReported -= new ProtectedEventHandler<ushort>(builder.SendRateConfig);
		relay.Disconnected -= new ProtectedEventHandler(builder.SendStatusRequest);
		relay.VersionReceived -= new ProtectedEventHandler<int, IVersionInfo>(builder.SendVersionProbe);
		relay.Connected -= new ProtectedEventHandler(builder.ResetReadyEvent);
	}

	/// <summary>
	/// OnReceiverIdentified is registered before DataFactory.Configure on the same event.
	/// ReceiverIdentified also reaches builder.ApplyReceiverInfo, because ConnectRelayToBuilder
	/// runs first in Open.
	/// </summary>
	private void SubscribeRelay(ReceiverEventRelay relay)
	{
		if (relay == null)
		{
			return;
		}
		relay.ReceiverIdentified += new ProtectedEventHandler<IReceiverInfo, IReceiverCapabilities>(OnReceiverIdentified);
		relay.Stopped += new ProtectedEventHandler(OnStopped);
		relay.ReceiverIdentified += new ProtectedEventHandler<IReceiverInfo, IReceiverCapabilities>(DataFactory.Configure);
		relay.FeaturesReceived += new ProtectedEventHandler<ReceiverFeatures>(DataFactory.SetReceiverFlags);
	}

	private void UnsubscribeRelay(ReceiverEventRelay relay)
	{
		if (relay == null)
		{
			return;
		}
		relay.FeaturesReceived -= new ProtectedEventHandler<ReceiverFeatures>(DataFactory.SetReceiverFlags);
		relay.ReceiverIdentified -= new ProtectedEventHandler<IReceiverInfo, IReceiverCapabilities>(DataFactory.Configure);
		relay.Stopped -= new ProtectedEventHandler(OnStopped);
		relay.ReceiverIdentified -= new ProtectedEventHandler<IReceiverInfo, IReceiverCapabilities>(OnReceiverIdentified);
	}

	/// <summary>
	/// Subscribed only after identification, so handshake traffic never re-arms the watchdog.
	/// </summary>
	private void SubscribeDataActivity()
	{
		Context.DataReceived += new ProtectedEventHandler<IReceivedMessage>(OnDataActivity);
	}

	private void UnsubscribeDataActivity()
	{
		Context.DataReceived -= new ProtectedEventHandler<IReceivedMessage>(OnDataActivity);
	}

	/// <summary>
	/// Forwards each kind of decoded data to the base class handlers. It is attached only once the
	/// receiver is identified.
	/// </summary>
	private void SubscribeDataFactory()
	{
		DataFactory.HardwareStatusReceived += new ProtectedEventHandler<IHardwareStatus>(OnHardwareStatusReceived);
		DataFactory.WeekTimeReceived += new ProtectedEventHandler<IWeekTime>(OnWeekTimeReceived);
		DataFactory.TrackingStateReceived += new ProtectedEventHandler<ITrackingState>(OnTrackingStateReceived);
		DataFactory.PositionSolutionReceived += new ProtectedEventHandler<IPositionSolution>(OnPositionSolutionReceived);
		DataFactory.RTCStatusReceived += new ProtectedEventHandler<IRTCStatus>(OnRTCStatusReceived);
		DataFactory.OmniStarStatusReceived += new ProtectedEventHandler<IRTCStatusOmniSTAR>(OnOmniSTARStatusReceived);
		DataFactory.SBASStatusReceived += new ProtectedEventHandler<IRTCStatusSBAS>(OnSBASStatusReceived);
		DataFactory.ItrfEpochStatusReceived += new ProtectedEventHandler<IRTCStatusITRFEpoch>(OnITRFEpochStatusReceived);
		DataFactory.RtxSubscriptionsReceived += new ProtectedEventHandler<System.Collections.ObjectModel.ReadOnlyDictionary<RTXSubscriptionType, IRTCStatusRTXSubscription>>(OnRTXSubscriptionStatusReceived);
	}

	private void UnsubscribeDataFactory()
	{
		DataFactory.RtxSubscriptionsReceived -= new ProtectedEventHandler<System.Collections.ObjectModel.ReadOnlyDictionary<RTXSubscriptionType, IRTCStatusRTXSubscription>>(OnRTXSubscriptionStatusReceived);
		DataFactory.ItrfEpochStatusReceived -= new ProtectedEventHandler<IRTCStatusITRFEpoch>(OnITRFEpochStatusReceived);
		DataFactory.SBASStatusReceived -= new ProtectedEventHandler<IRTCStatusSBAS>(OnSBASStatusReceived);
		DataFactory.OmniStarStatusReceived -= new ProtectedEventHandler<IRTCStatusOmniSTAR>(OnOmniSTARStatusReceived);
		DataFactory.RTCStatusReceived -= new ProtectedEventHandler<IRTCStatus>(OnRTCStatusReceived);
		DataFactory.PositionSolutionReceived -= new ProtectedEventHandler<IPositionSolution>(OnPositionSolutionReceived);
		DataFactory.TrackingStateReceived -= new ProtectedEventHandler<ITrackingState>(OnTrackingStateReceived);
		DataFactory.WeekTimeReceived -= new ProtectedEventHandler<IWeekTime>(OnWeekTimeReceived);
		DataFactory.HardwareStatusReceived -= new ProtectedEventHandler<IHardwareStatus>(OnHardwareStatusReceived);
	}

	private void SubscribeOutputBuilder(InternetCorrectionOutputBuilder builder)
	{
		if (builder == null)
		{
			return;
		}
		// The builder takes configuration and request calls from the base class, sees every
		// message through Context, and receives position solutions to pass on.
		ConfigureData += new ProtectedEventHandler<IGNSSSendData>(builder.Configure);
		RequestData += new ProtectedEventHandler<IGNSSRequest>(builder.Request);
		Context.DataReceived += new ProtectedEventHandler<IReceivedMessage>(builder.HandleFrameEvent);
		DataFactory.PositionSolutionReceived += new ProtectedEventHandler<IPositionSolution>(builder.ForwardPositionSolution);
		// Its internet correction status comes back through OnInternetStatus to the base handler.
		builder.RtcStatusReceived += new ProtectedEventHandler<IRTCStatusInternet>(OnInternetStatus);
	}

	private void UnsubscribeOutputBuilder(InternetCorrectionOutputBuilder builder)
	{
		if (builder == null)
		{
			return;
		}
		builder.RtcStatusReceived -= new ProtectedEventHandler<IRTCStatusInternet>(OnInternetStatus);
		DataFactory.PositionSolutionReceived -= new ProtectedEventHandler<IPositionSolution>(builder.ForwardPositionSolution);
		Context.DataReceived -= new ProtectedEventHandler<IReceivedMessage>(builder.HandleFrameEvent);
		RequestData -= new ProtectedEventHandler<IGNSSRequest>(builder.Request);
		ConfigureData -= new ProtectedEventHandler<IGNSSSendData>(builder.Configure);
	}

	/// <summary>
	/// Ends the handshake. The relay is stopped and its wiring removed before data forwarding
	/// starts, so the relay no longer drives the builder once normal data flows. PublishInitialised
	/// is raised last, with everything attached.
	/// </summary>
	private void OnReceiverIdentified(IReceiverInfo info, IReceiverCapabilities capabilities)
	{
		ReceiverEventRelay relay = EventRelay;
		InternetCorrectionOutputBuilder builder = OutputBuilder;
		if (relay != null)
		{
			relay.Stop();
		}

		DisconnectRelayFromBuilder(relay, builder);
		UnsubscribeRelay(relay);
		SubscribeDataActivity();
		SubscribeDataFactory();
		if (builder != null)
		{
			// Only a sending connection has a builder, so the position timer starts only there.
			builder.StartPositionTimer();
		}

		base.PublishInitialised(info, capabilities);
	}

	/// <summary>
	/// A relay stop reported here is published as a failed initialisation, and then Close releases
	/// everything.
	/// </summary>
	private void OnStopped()
	{
		ReceiverEventRelay relay = EventRelay;
		if (relay != null)
		{
			relay.Stop();
		}

		base.PublishInitialiseFailed();
		Close();
	}

	private void OnDataActivity(IReceivedMessage message)
	{
		// The field keeps the timer, so the next message re-arms it again and a timeout still
		// finds it.
		Timer timer = timeoutTimer;
		if (timer != null)
		{
			timer.Change(10000, -1);
		}
	}

	private void OnTimeout(object state)
	{
		// Setting the field to null first means the timeout is published once, and later
		// OnDataActivity calls find no timer to re-arm.
		Timer timer = timeoutTimer;
		timeoutTimer = null;
		if (timer == null)
		{
			return;
		}
		// Runs on a thread-pool thread, as System.Threading.Timer callbacks do.
		base.PublishDeviceTimeout();
	}

	private void OnInternetStatus(IRTCStatusInternet status)
	{
		OnInternetStatusReceived(status);
	}

	private void ReleaseResources()
	{
		// Each field is read, set to null and then acted on, so a second call, such as Dispose
		// after Close, finds null and skips the work.
		Timer timer = timeoutTimer;
		timeoutTimer = null;
		if (timer != null)
		{
			timer.Dispose();
		}

		IConnection connection = base.Connection;
		base.Connection = null;
		if (connection != null)
		{
			connection.Suspend();
		}

		ReceiverEventRelay relay = EventRelay;
		EventRelay = null;
		InternetCorrectionOutputBuilder builder = OutputBuilder;
		OutputBuilder = null;
		DataReceivedConverter converter = InputConverter;
		InputConverter = null;
		// Data activity and factory forwarding are removed every time, whether or not
		// identification ever attached them.
		UnsubscribeDataActivity();
		UnsubscribeDataFactory();
		DisconnectRelayFromBuilder(relay, builder);
		UnsubscribeRelay(relay);
		UnsubscribeConverter(converter, relay);
		UnsubscribeOutputBuilder(builder);
		// The builder is disposed only after every handler that points at it has been removed.
		if (builder != null)
		{
			builder.Dispose();
		}
	}
}
