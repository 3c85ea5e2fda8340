/*
 * Turns receiver settings objects into protocol frame transactions sent over a connection, and
 * connects an internet correction engine to the receiver. While `sending` is true, settings are
 * cached and queued. ApplyReceiverInfo then flushes them onto the work queue, clears `sending` and
 * signals ReadyHandle, and after that OnConfigure posts ApplySettings directly. Two threading
 * timers act as one-shots: each callback stops its own timer and posts a send method onto the work
 * queue, and that method restarts the timer. Correction bytes from the engine go to the receiver
 * either raw or in frames of at most 250 bytes, and engine status is republished through
 * RtcStatusReceived.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Threading;
using Brimeto.Logging;
using Brimeto.PacificBay.Connections.Core;
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.GNSS.Core.Constants;
using Brimeto.PacificBay.GNSS.Core.CorrectionEngine;
using Brimeto.PacificBay.GNSS.Core.Data.Epoch;
using Brimeto.PacificBay.GNSS.Corrections;
using Brimeto.PacificBay.GNSS.System;
using Brimeto.PacificBay.GNSS.System.Core;
using Brimeto.PacificBay.GNSS.System.GNSS;
using Brimeto.PacificBay.GNSS.System.GNSS.Data;
using Brimeto.PacificBay.GNSS.System.GNSS.Device;
using Brimeto.PacificBay.GNSS.System.GNSS.RTC.ReceivedData;
using Brimeto.PacificBay.GNSS.System.GNSS.RTC.SendData;
using Brimeto.PacificBay.GNSS.System.GNSS.RTC.Settings;
using Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types;
using Brimeto.PacificBay.GNSS.System.GNSS.SendData;
using Brimeto.PacificBay.GNSS.System.GNSS.SendData.Types;

/// <summary>
/// Holds two timers, a wait handle and subscriptions on the correction engine; Dispose releases all
/// of them.
/// </summary>
internal sealed class InternetCorrectionOutputBuilder : GNSSOutputBuilderBase, IDisposable
{
	/// <summary>
	/// Elevation mask used by ApplyOutputOptions and by ApplyRealtimeSettings when no receiver
	/// settings are available.
	/// </summary>
	private const byte DefaultElevationMask = 5;
	/// <summary>
	/// Passed as the cutoff argument wherever a measurement frame is queued.
	/// </summary>
	private const ushort DefaultCutoffTime = 600;
	/// <summary>
	/// Due time and period of the capability query timer in milliseconds; the callback stops the
	/// timer, so it fires once per start, 5 s after it.
	/// </summary>
	private const int ConnectionQueryPeriod = 5000;
	/// <summary>
	/// Due time of the status poll timer in milliseconds; like the position timer, it fires once
	/// per start.
	/// </summary>
	private const int StatusQueryPeriod = 1000;
	/// <summary>
	/// Milliseconds that statusStopwatch must reach before SendPeriodicPoll adds the RTX status
	/// request; with 1 s polls that is roughly every fifteenth poll of running time.
	/// </summary>
	private const long RtxStatusPeriod = 15000L;
	/// <summary>
	/// Bit tested in ReceiverPort.PortCapabilities; ports without it are skipped when NMEA output
	/// is configured.
	/// </summary>
	private const int NmeaCapableFlag = 2;

	private IndexResolver _Resolver;
	/// <summary>
	/// Manual-reset event signaled by ApplyReceiverInfo; HandleFrameEvent and OnRequest check it
	/// without blocking and do nothing while it is unsignaled.
	/// </summary>
	private EventWaitHandle _ReadyHandle;
	/// <summary>
	/// Settings received while `sending` is true, kept in arrival order until FlushPendingSettings
	/// moves them to the work queue.
	/// </summary>
	private Queue<IGNSSSendData> _SendQueue;
	/// <summary>
	/// Guards `sending`, SendQueue and the cached flags so that QueueConfigure and
	/// ApplyReceiverInfo cannot interleave.
	/// </summary>
	private object _sendLock = new object();
	/// <summary>
	/// Starts true, so settings are buffered until ApplyReceiverInfo clears it; it is never set
	/// back to true in this class.
	/// </summary>
	private bool _sending = true;
	private IReceiverInfo _receiverInfo;
	private ReceiverFeatures _receiverFeatures;
	private IReceiverCapabilities _receiverCapabilities;
	private IVersionInfo _versionInfo;
	/// <summary>
	/// Last applied receiver and realtime settings, so that an update to one half can be sent
	/// together with the other half.
	/// </summary>
	private IReceiverConfiguration _cachedConfiguration;
	/// <summary>
	/// Records whether the caller supplied receiver settings before readiness; if not,
	/// FlushPendingSettings posts a default ReceiverSettings.
	/// </summary>
	private bool _cachedReceiverSettings;
	/// <summary>
	/// Same as cachedReceiverSettings but for realtime settings; false makes FlushPendingSettings
	/// post a default RealtimeSettings.
	/// </summary>
	private bool _cachedRealtimeSettings;
	private Timer _connectionQueryTimer;
	private Timer _statusQueryTimer;
	/// <summary>
	/// Produces the payloads for SendRateConfig and SendRawBlock; each of those methods updates it
	/// before reading its payload.
	/// </summary>
	private SequenceTracker sequenceTracker = new SequenceTracker(0, SequenceTracker.Options.All);
	/// <summary>
	/// Set by SendVersionProbe; it stays 0 until then and is written into frames by ApplySettings
	/// and EnqueuePositionRate.
	/// </summary>
	private byte channelNumber;
	private byte protocolVersion;
	/// <summary>
	/// Status frame seen most recently, compared with the next one to detect a change of the Active
	/// flag.
	/// </summary>
	private StatusFrame lastStatusFrame;
	private AsciiFrame lastAsciiFrame;
	private InternetCorrectionEngine internetEngine;
	/// <summary>
	/// Created on the first StartStatusTimer; it runs only while the status timer runs and times
	/// the RTX status request.
	/// </summary>
	private Stopwatch statusStopwatch;
	/// <summary>
	/// Flag set queued most recently; ApplyOutputFlags compares against it and queues nothing for
	/// an equal set.
	/// </summary>
	private OutputFlagSet lastOutputFlags;

	public event ProtectedEventHandler<IRTCStatusInternet> RtcStatusReceived;

	/// <summary>
	/// These private properties pass straight through to their backing fields and add no logic.
	/// </summary>
	private IndexResolver Resolver
	{
		get
		{
			return _Resolver;
		}
		set
		{
			_Resolver = value;
		}
	}
	private EventWaitHandle ReadyHandle
	{
		get
		{
			return _ReadyHandle;
		}
		set
		{
			_ReadyHandle = value;
		}
	}
	private Queue<IGNSSSendData> SendQueue
	{
		get
		{
			return _SendQueue;
		}
		set
		{
			_SendQueue = value;
		}
	}
	private object sendLock
	{
		get
		{
			return _sendLock;
		}
		set
		{
			_sendLock = value;
		}
	}
	private bool sending
	{
		get
		{
			return _sending;
		}
		set
		{
			_sending = value;
		}
	}
	private IReceiverInfo receiverInfo
	{
		get
		{
			return _receiverInfo;
		}
		set
		{
			_receiverInfo = value;
		}
	}
	private ReceiverFeatures receiverFeatures
	{
		get
		{
			return _receiverFeatures;
		}
		set
		{
			_receiverFeatures = value;
		}
	}
	private IReceiverCapabilities receiverCapabilities
	{
		get
		{
			return _receiverCapabilities;
		}
		set
		{
			_receiverCapabilities = value;
		}
	}
	private IVersionInfo versionInfo
	{
		get
		{
			return _versionInfo;
		}
		set
		{
			_versionInfo = value;
		}
	}
	private IReceiverConfiguration cachedConfiguration
	{
		get
		{
			return _cachedConfiguration;
		}
		set
		{
			_cachedConfiguration = value;
		}
	}
	private bool cachedReceiverSettings
	{
		get
		{
			return _cachedReceiverSettings;
		}
		set
		{
			_cachedReceiverSettings = value;
		}
	}
	private bool cachedRealtimeSettings
	{
		get
		{
			return _cachedRealtimeSettings;
		}
		set
		{
			_cachedRealtimeSettings = value;
		}
	}
	private Timer connectionQueryTimer
	{
		get
		{
			return _connectionQueryTimer;
		}
		set
		{
			_connectionQueryTimer = value;
		}
	}
	private Timer statusQueryTimer
	{
		get
		{
			return _statusQueryTimer;
		}
		set
		{
			_statusQueryTimer = value;
		}
	}

	/// <summary>
	/// Accepts only an InternetCorrectionEngine and subscribes to its events first. The ready
	/// handle starts unsignaled, and cachedConfiguration starts as an empty ReceiverConfiguration
	/// so that partial updates have an object to write into.
	/// </summary>
	public InternetCorrectionOutputBuilder(IConnection connection, ICorrectionEngine correctionEngine, IndexResolver resolver)
		: base(connection)
	{
		// The `as` cast yields null for any other engine type, which leads to the
		// ArgumentException below.
		InternetCorrectionEngine engine = correctionEngine as InternetCorrectionEngine;
		if (engine == null)
		{
			throw new ArgumentException(ResourceText.GetString(18024));
		}
		this.Resolver = resolver;
		this.internetEngine = engine;
		SetInternetEngineHandlers();
		this.ReadyHandle = new ManualResetEvent(false);
		this.SendQueue = new Queue<IGNSSSendData>();
		this.receiverInfo = null;
		this.receiverCapabilities = null;
		this.versionInfo = null;
		this.cachedReceiverSettings = false;
		this.cachedRealtimeSettings = false;
		this.cachedConfiguration = new ReceiverConfiguration();
	}

	/// <summary>
	/// Unsignals the ready handle, so status frames and requests are ignored again, and then pings
	/// the receiver. `sending` stays false, so settings keep going straight to the work queue.
	/// </summary>
	public void ResetReadyEvent()
	{
		this.ReadyHandle.Reset();
		base.SendData(new PingFrame());
	}

	/// <summary>
	/// Derives both protocol bytes from one base: a base of 3 gives channelNumber 3 and
	/// protocolVersion 4. The byte casts truncate, so 255 gives protocolVersion 0. The stored
	/// versionInfo controls EnqueueVersionCommands, EnqueuePositionRate and
	/// OnCorrectionDataReceived.
	/// </summary>
	public void SendVersionProbe(int protocolBaseNumber, IVersionInfo versionInfo)
	{
		channelNumber = (byte)protocolBaseNumber;
		protocolVersion = (byte)(protocolBaseNumber + 1);
		this.versionInfo = versionInfo;
		Transaction transaction = new Transaction();
		transaction.Enqueue(new SingleByteFrame(protocolVersion));
		transaction.Enqueue(new SingleValueFrame(0));
		transaction.Enqueue(new SingleValueFrame(1));
		transaction.Enqueue(new SingleValueFrame(2));
		base.SendData(transaction);
	}

	public void SendStatusRequest()
	{
		base.SendData(new ConfigFrame());
	}

	/// <summary>
	/// The tracker is updated first, so RatePayload already reflects the new rate when the frame is
	/// built.
	/// </summary>
	public void SendRateConfig(ushort rate)
	{
		sequenceTracker.SetRate(rate);
		base.SendData(new ConfigFrame((byte)0, sequenceTracker.RatePayload));
	}

	/// <summary>
	/// As with the rate, the tracker takes the block before BlockPayload is read into the frame.
	/// </summary>
	public void SendRawBlock(byte[] block)
	{
		sequenceTracker.SetBlock(block);
		base.SendData(new ConfigFrame((byte)2, sequenceTracker.BlockPayload));
	}

	/// <summary>
	/// Stores the features that ApplyOutputFlags, EnqueuePositionRate and EnqueueRtkRate consult,
	/// then sends a measurement frame with the default mask plus the version commands (none while
	/// versionInfo is null).
	/// </summary>
	public void ApplyOutputOptions(ReceiverFeatures features)
	{
		receiverFeatures = features;
		Transaction transaction = new Transaction();
		transaction.Enqueue(new ExtendedMeasurementFrame(1, DefaultElevationMask, 0, 0, 255, 0, 0, 0d, 600, 600, 600, 600));
		EnqueueVersionCommands(transaction);
		base.SendData(transaction);
	}

	public void SendPortConfig()
	{
		Transaction transaction = new Transaction();
		byte command = 132;
		// The high bit is set on protocolVersion: a protocolVersion of 4 gives 4 | 128 = 132.
		byte channel = (byte)(protocolVersion | 128);
		transaction.Enqueue(new TwoByteFrame(command, channel));
		transaction.Enqueue(new ParameterFrame((byte)13));
		base.SendData(transaction);
	}

	public void SendChannelCount(byte count)
	{
		// count is a byte, so this only catches 0, and then nothing is sent.
		if (count <= 0)
		{
			return;
		}
		Transaction transaction = new Transaction();
		EnqueueChannelLoop(transaction, count);
		base.SendData(transaction);
	}

	public void OnIdle()
	{
	}

	/// <summary>
	/// The readiness step. It stores the receiver info and capabilities and sends a flag set with
	/// every constellation on and RtcBackupActive off.
	/// </summary>
	public void ApplyReceiverInfo(IReceiverInfo info, IReceiverCapabilities capabilities)
	{
		this.receiverInfo = info;
		this.receiverCapabilities = capabilities;
		Transaction transaction = new Transaction();
		OutputFlagSet flags = new OutputFlagSet();
		flags.PositionEnabled = true;
		flags.GlonassEnabled = true;
		flags.GalileoEnabled = true;
		flags.BeiDouEnabled = true;
		flags.QzssEnabled = true;
		flags.RtcBackupActive = false;
		ApplyOutputFlags(transaction, flags);
		base.SendData(transaction);
		// Flushing, clearing `sending` and signaling happen under one lock, so QueueConfigure
		// cannot add to SendQueue after the flush. FlushPendingSettings re-enters the same
		// monitor, which is allowed.
		lock (sendLock)
		{
			FlushPendingSettings();
			sending = false;
			this.ReadyHandle.Set();
		}
		// Starts the capability query cycle; SendCapabilityQuery also starts the position timer.
		SendCapabilityQuery();
	}

	/// <summary>
	/// Needs receiverCapabilities, which ApplyReceiverInfo sets. RTX-capable receivers get two
	/// extra frames. The call to StartPositionTimer at the end re-arms the 5 s cycle and does
	/// nothing if a timer already exists.
	/// </summary>
	public void SendCapabilityQuery()
	{
		Transaction transaction = new Transaction();
		transaction.Enqueue(new SingleValueFrame(1));
		EnqueueVersionCommands(transaction);
		if (this.receiverCapabilities.RTXCapable)
		{
			transaction.Enqueue(new SingleValueFrame(2));
			transaction.Enqueue(new PairedByteFrame2(11));
		}
		base.SendData(transaction);
		StartPositionTimer();
	}

	/// <summary>
	/// Adds nothing while versionInfo is null. Otherwise it adds heartbeat then no-op, with the
	/// optional frame between them when AtLeast(4, 6) holds; for example 4.5 gives two frames and
	/// 4.6 gives three.
	/// </summary>
	public void EnqueueVersionCommands(Transaction transaction)
	{
		IVersionInfo version = this.versionInfo;
		if (version == null)
		{
			return;
		}
		transaction.Enqueue(new HeartbeatFrame());
		if (version.AtLeast(4, 6))
		{
			transaction.Enqueue(new OptionalByteFrame((byte)1));
		}
		transaction.Enqueue(new NoOpFrame());
	}

	public void EnqueueChannelLoop(Transaction transaction, byte count)
	{
		// Channels run from 0 to count - 1, for example 0, 1, 2 for a count of 3. Since count is
		// at most 255, the byte counter never wraps.
		for (byte channel = 0; channel < count; channel++)
		{
			transaction.Enqueue(new ParameterFrame((byte)15, channel));
		}
	}

	/// <summary>
	/// Runs on the work queue after each status tick. It needs receiverCapabilities to be set.
	/// </summary>
	public void SendPeriodicPoll()
	{
		Transaction transaction = new Transaction();
		// The RTX request is added only once the stopwatch has reached 15000 ms. Reset zeroes and
		// stops the stopwatch, and StartStatusTimer below starts it again from 0.
		if (receiverCapabilities.RTXCapable && statusStopwatch != null && statusStopwatch.ElapsedMilliseconds >= RtxStatusPeriod)
		{
			transaction.Enqueue(new SingleValueFrame(2));
			statusStopwatch.Reset();
		}
		transaction.Enqueue(new ExtendedFrame((byte)0));
		transaction.Enqueue(new ExtendedFrame((byte)4));
		base.SendData(transaction);
		// Re-arms the one-shot status timer, which makes polling repeat about once per second.
		StartStatusTimer();
	}

	public void SendHeartbeat()
	{
		Transaction transaction = new Transaction();
		transaction.Enqueue(new NoOpFrame());
		base.SendData(transaction);
	}

	/// <summary>
	/// Does nothing if a timer already exists or the connection cannot send; in that case the
	/// capability cycle stops until something calls this again.
	/// </summary>
	public void StartPositionTimer()
	{
		if (connectionQueryTimer != null)
		{
			return;
		}
		if (!base.Connection.CanSendData)
		{
			return;
		}
		connectionQueryTimer = new Timer(OnConnectionQueryTimer, null, ConnectionQueryPeriod, ConnectionQueryPeriod);
	}

	public void StopPositionTimer()
	{
		// The field is cleared before disposal, so a later Start sees null and can create a new
		// timer.
		Timer timer = connectionQueryTimer;
		connectionQueryTimer = null;
		if (timer == null)
		{
			return;
		}
		timer.Dispose();
	}

	public void StartStatusTimer()
	{
		if (statusQueryTimer != null)
		{
			return;
		}
		if (!base.Connection.CanSendData)
		{
			return;
		}
		statusQueryTimer = new Timer(OnStatusQueryTimer, null, StatusQueryPeriod, StatusQueryPeriod);
		// The stopwatch is created once and runs while the timer runs. StopStatusTimer pauses it.
		if (statusStopwatch == null)
		{
			statusStopwatch = new Stopwatch();
		}
		statusStopwatch.Start();
	}

	/// <summary>
	/// The stopwatch is paused only when a timer existed, so the stopwatch and the timer stop
	/// together.
	/// </summary>
	public void StopStatusTimer()
	{
		Timer timer = statusQueryTimer;
		statusQueryTimer = null;
		if (timer == null)
		{
			return;
		}
		if (statusStopwatch != null)
		{
			statusStopwatch.Stop();
		}
		timer.Dispose();
	}

	/// <summary>
	/// Ascii frames update the resolver key. Status frames are always recorded, even before
	/// readiness, so the first comparison after readiness uses the latest frame.
	/// </summary>
	public void HandleFrameEvent(IReceivedMessage message)
	{
		FrameType type = message.MessageType;
		if (type == FrameType.Ascii)
		{
			this.lastAsciiFrame = message as AsciiFrame;
			Resolver.SetKey(lastAsciiFrame.Payload.Description);
			return;
		}
		if (type != FrameType.Status)
		{
			return;
		}
		StatusFrame previous = lastStatusFrame;
		lastStatusFrame = message as StatusFrame;
		// A zero timeout makes this a non-blocking check of whether ApplyReceiverInfo has run.
		if (!ReadyHandle.WaitOne(0, false))
		{
			return;
		}
		bool wasActive = false;
		if (previous != null)
		{
			wasActive = previous.Flags.Active;
		}
		bool isActive = lastStatusFrame.Flags.Active;
		// Only two active frames in a row skip the send. A first frame, active to inactive, and
		// inactive to active all resend the ITRF epoch frame.
		if (wasActive && isActive == wasActive)
		{
			return;
		}
		Transaction transaction = new Transaction();
		// Uses the cached realtime settings because status frames carry no settings of their own.
		ApplyItrfEpoch(transaction, cachedConfiguration.RealtimeSettings);
		base.SendData(transaction);
	}

	public void ForwardPositionSolution(IPositionSolution solution)
	{
		// internetEngine is null after Dispose, so solutions arriving later are dropped.
		InternetCorrectionEngine engine = internetEngine;
		if (engine == null)
		{
			return;
		}
		engine.OnPositionSolutionReceived(solution);
	}

	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	protected override void OnConfigure(IGNSSSendData settings)
	{
		// This read of `sending` is not locked. QueueConfigure checks the flag again under the
		// lock, so a call that races with ApplyReceiverInfo still ends up on the work queue.
		if (sending)
		{
			QueueConfigure(settings);
			return;
		}
		base.WorkQueue.Enqueue<IGNSSSendData>(ApplySettings, settings);
	}

	protected override void OnRequest(IGNSSRequest request)
	{
		// Before readiness the request is dropped and nothing is sent.
		if (!ReadyHandle.WaitOne(0, false))
		{
			return;
		}
		// Reusing the request's transaction ID ties the reply to it; the request must also
		// implement ITransactionable. Other request IDs send an empty transaction that still
		// carries the wait event.
		Transaction trans = new Transaction(((ITransactionable)request).TransactionID);
		switch (request.RequestID)
		{
		case GNSSRequestID.ResetReceiver:
			trans.Enqueue(new FillFrame(2));
			break;
		case GNSSRequestID.PowerDown:
			trans.Enqueue(new ZeroPaddingFrame());
			break;
		}
		base.SendData(request.WaitEvent, trans);
	}

	/// <summary>
	/// Runs on the work queue. Every transaction starts with the channel frame. The type tests are
	/// ordered, so an object that implements several interfaces is handled only by the first one
	/// that matches.
	/// </summary>
	private void ApplySettings(IGNSSSendData data)
	{
		try
		{
			Transaction trans = new Transaction();
			IReceiverConfiguration configuration = data as IReceiverConfiguration;
			IReceiverSettings receiverSettings = data as IReceiverSettings;
			INMEAOutputSettings nmeaSettings = data as INMEAOutputSettings;
			IRealtimeSettings realtimeSettings = data as IRealtimeSettings;
			IInternetState internetState = data as IInternetState;
			IInstallOption installOption = data as IInstallOption;
			trans.Enqueue(new PairedByteFrame(channelNumber, 1));
			if (configuration != null)
			{
				ApplyConfiguration(trans, configuration);
			}
			else if (receiverSettings != null)
			{
				ApplyReceiverSettings(trans, receiverSettings);
			}
			else if (nmeaSettings != null)
			{
				ApplyNmeaOutputSettings(trans, nmeaSettings, true, true);
			}
			else if (realtimeSettings != null)
			{
				ApplyRealtimeSettings(trans, cachedConfiguration.ReceiverSettings, realtimeSettings);
			}
			else if (internetState != null)
			{
				// Internet state only updates the engine; the transaction is still sent with just
				// the leading channel frame.
				ApplyInternetState(internetState);
			}
			else if (installOption != null)
			{
				ApplyInstallOption(trans, installOption);
			}
			base.SendData(data.WaitEvent, trans);
		}
		catch (Exception ex)
		{
			// An exception here means the transaction is not sent; sub-steps that catch their own
			// exceptions still send whatever they queued.
			Log.Instance<InternetCorrectionOutputBuilder>(this).Error(ex.Message, ex);
		}
	}

	/// <summary>
	/// Checks `sending` again under the lock. After readiness the data goes straight to the work
	/// queue.
	/// </summary>
	private void QueueConfigure(IGNSSSendData data)
	{
		lock (sendLock)
		{
			if (!sending)
			{
				base.WorkQueue.Enqueue<IGNSSSendData>(ApplySettings, data);
				return;
			}
			IReceiverConfiguration configuration = data as IReceiverConfiguration;
			if (configuration != null)
			{
				// A full configuration covers both halves, so neither default will be posted by
				// FlushPendingSettings.
				cachedConfiguration = configuration;
				cachedReceiverSettings = true;
				cachedRealtimeSettings = true;
			}
			else
			{
				IReceiverSettings receiverSettings = data as IReceiverSettings;
				if (receiverSettings != null)
				{
					cachedConfiguration.ReceiverSettings = receiverSettings;
					cachedReceiverSettings = true;
				}
				else
				{
					IRealtimeSettings realtimeSettings = data as IRealtimeSettings;
					if (realtimeSettings != null)
					{
						cachedConfiguration.RealtimeSettings = realtimeSettings;
						cachedRealtimeSettings = true;
					}
				}
			}
			// Every item is queued, including the cached ones, so each one is applied later
			// through ApplySettings in its original order.
			SendQueue.Enqueue(data);
		}
	}

	/// <summary>
	/// Runs on a thread-pool thread. Stopping first makes the timer one-shot, and the actual work
	/// is serialized on the work queue.
	/// </summary>
	private void OnConnectionQueryTimer(object state)
	{
		StopPositionTimer();
		base.WorkQueue.Enqueue(new Action(SendCapabilityQuery));
	}

	/// <summary>
	/// This follows the same one-shot pattern. SendPeriodicPoll restarts the status timer and
	/// resumes its stopwatch.
	/// </summary>
	private void OnStatusQueryTimer(object state)
	{
		StopStatusTimer();
		base.WorkQueue.Enqueue(new Action(SendPeriodicPoll));
	}

	/// <summary>
	/// Defaults are posted first, then the queued items in arrival order. For example, if only a
	/// realtime settings object was queued, a default ReceiverSettings goes first, followed by that
	/// object, and no default RealtimeSettings is posted.
	/// </summary>
	private void FlushPendingSettings()
	{
		lock (sendLock)
		{
			if (!cachedReceiverSettings)
			{
				base.WorkQueue.Enqueue<IGNSSSendData>(ApplySettings, new ReceiverSettings());
			}
			if (!cachedRealtimeSettings)
			{
				base.WorkQueue.Enqueue<IGNSSSendData>(ApplySettings, new RealtimeSettings());
			}
			while (SendQueue.Count != 0)
			{
				base.WorkQueue.Enqueue<IGNSSSendData>(ApplySettings, SendQueue.Dequeue());
			}
		}
	}

	/// <summary>
	/// For receivers with RTK base support the rate stays Rate10Hz whatever the frequency, and only
	/// three entries are added. Otherwise the frequency is mapped, and a value outside the listed
	/// cases keeps Rate10Hz.
	/// </summary>
	private void EnqueuePositionRate(Transaction trans, PositionFrequencyType frequency)
	{
		try
		{
			ChannelConfigFrame.StatusCode rate = ChannelConfigFrame.StatusCode.Rate10Hz;
			if (!receiverFeatures.SupportsRtkBase)
			{
				switch (frequency)
				{
				case PositionFrequencyType.None:
					rate = ChannelConfigFrame.StatusCode.Off;
					break;
				case PositionFrequencyType.TenHz:
					rate = ChannelConfigFrame.StatusCode.Rate10Hz;
					break;
				case PositionFrequencyType.FiveHz:
					rate = ChannelConfigFrame.StatusCode.Rate5Hz;
					break;
				case PositionFrequencyType.TwoHz:
					rate = ChannelConfigFrame.StatusCode.Rate2Hz;
					break;
				case PositionFrequencyType.OneHz:
					rate = ChannelConfigFrame.StatusCode.Rate1Hz;
					break;
				}
			}
			ChannelConfigFrame frame = new ChannelConfigFrame(channelNumber, (byte)10, (byte)16, (byte)rate);
			// The second entry depends on the firmware: 33 below 4.0, 34 from 4.0 up to below
			// 4.81, and 48 from 4.81. For example, 4.50 selects 34. versionInfo must already be
			// set.
			if (!versionInfo.AtLeast(4, 0))
			{
				frame.AddEntry(channelNumber, 10, 33, (byte)rate);
			}
			else if (!versionInfo.AtLeast(4, 81))
			{
				frame.AddEntry(channelNumber, 10, 34, (byte)rate);
			}
			else
			{
				frame.AddEntry(channelNumber, 10, 48, (byte)rate);
			}
			frame.AddEntry(channelNumber, 10, 38, (byte)rate);
			if (!receiverFeatures.SupportsRtkBase)
			{
				frame.AddEntry(channelNumber, 10, 1, (byte)rate);
				frame.AddEntry(channelNumber, 10, 2, (byte)rate);
				frame.AddEntry(channelNumber, 10, 8, (byte)rate);
				frame.AddEntry(channelNumber, 10, 9, (byte)rate);
				frame.AddEntry(channelNumber, 10, 12, (byte)rate);
			}
			trans.Enqueue(frame);
		}
		catch (Exception ex)
		{
			Log.Instance<InternetCorrectionOutputBuilder>(this).Error(ex.Message, ex);
		}
	}

	/// <summary>
	/// Applies only to receivers with RTK base support. None keeps Rate10Hz but sets kind Off;
	/// every other listed frequency sets Continuous with the matching rate.
	/// </summary>
	private void EnqueueRtkRate(Transaction trans, PositionFrequencyType frequency)
	{
		try
		{
			if (!receiverFeatures.SupportsRtkBase)
			{
				return;
			}
			ShortFrame.PriorityLevel rate = ShortFrame.PriorityLevel.Rate10Hz;
			ShortFrame.CountKind kind = ShortFrame.CountKind.Off;
			switch (frequency)
			{
			case PositionFrequencyType.None:
				rate = ShortFrame.PriorityLevel.Rate10Hz;
				kind = ShortFrame.CountKind.Off;
				break;
			case PositionFrequencyType.TenHz:
				rate = ShortFrame.PriorityLevel.Rate10Hz;
				kind = ShortFrame.CountKind.Continuous;
				break;
			case PositionFrequencyType.FiveHz:
				rate = ShortFrame.PriorityLevel.Rate5Hz;
				kind = ShortFrame.CountKind.Continuous;
				break;
			case PositionFrequencyType.TwoHz:
				rate = ShortFrame.PriorityLevel.Rate2Hz;
				kind = ShortFrame.CountKind.Continuous;
				break;
			case PositionFrequencyType.OneHz:
				rate = ShortFrame.PriorityLevel.Rate1Hz;
				kind = ShortFrame.CountKind.Continuous;
				break;
			}
			trans.Enqueue(new ShortFrame(protocolVersion, (byte)kind, (byte)47, (ushort)rate, (byte)14, (byte)81));
			trans.Enqueue(new ShortFrame(protocolVersion, (byte)12, (byte)50, (ushort)rate, (byte)0, (byte)0));
		}
		catch (Exception ex)
		{
			Log.Instance<InternetCorrectionOutputBuilder>(this).Error(ex.Message, ex);
		}
	}

	/// <summary>
	/// Receiver settings are applied before realtime settings. ApplyConstellations therefore sees
	/// the previously cached realtime settings, while the realtime step gets the new receiver
	/// settings passed in directly.
	/// </summary>
	private void ApplyConfiguration(Transaction trans, IReceiverConfiguration configuration)
	{
		try
		{
			ApplyReceiverSettings(trans, configuration.ReceiverSettings);
			ApplyRealtimeSettings(trans, configuration.ReceiverSettings, configuration.RealtimeSettings);
		}
		catch (Exception ex)
		{
			Log.Instance<InternetCorrectionOutputBuilder>(this).Error(ex.Message, ex);
		}
	}

	/// <summary>
	/// The cache is updated only after all frames are queued. A null settings throws at
	/// ElevationMask after the constellation step; the error is logged and the old cache is kept.
	/// </summary>
	private void ApplyReceiverSettings(Transaction trans, IReceiverSettings settings)
	{
		try
		{
			ApplyConstellations(trans, settings);
			EnqueueMeasurement(trans, settings.ElevationMask, DefaultCutoffTime);
			EnqueuePositionRate(trans, settings.PositionFrequency);
			EnqueueRtkRate(trans, settings.PositionFrequency);
			cachedConfiguration.ReceiverSettings = settings;
		}
		catch (Exception ex)
		{
			Log.Instance<InternetCorrectionOutputBuilder>(this).Error(ex.Message, ex);
		}
	}

	/// <summary>
	/// Combines the new receiver settings with the cached realtime settings. A null settings leaves
	/// every constellation off but position on.
	/// </summary>
	private void ApplyConstellations(Transaction trans, IReceiverSettings settings)
	{
		OutputFlagSet flags = new OutputFlagSet();
		if (settings != null)
		{
			flags.GlonassEnabled = settings.EnableGLONASS;
			flags.GalileoEnabled = settings.EnableGalileo;
			flags.BeiDouEnabled = settings.EnableBeiDou;
			flags.QzssEnabled = settings.EnableQZSS;
		}
		IRealtimeSettings realtimeSettings = cachedConfiguration.RealtimeSettings;
		if (realtimeSettings != null)
		{
			// Backup is active when either the primary or the backup source is SBAS.
			flags.RtcBackupActive = realtimeSettings.RTCSettings.Source == RTCSourceType.SBAS || realtimeSettings.RTCSettings.BackupSource == RTCBackupSourceType.SBAS;
		}
		flags.PositionEnabled = true;
		ApplyOutputFlags(trans, flags);
	}

	/// <summary>
	/// Mirrors ApplyConstellations: the constellations come from the cached receiver settings and
	/// the backup flag from the new realtime settings.
	/// </summary>
	private void ApplyRealtimeConstellations(Transaction trans, IRealtimeSettings settings)
	{
		OutputFlagSet flags = new OutputFlagSet();
		IReceiverSettings receiverSettings = cachedConfiguration.ReceiverSettings;
		if (receiverSettings != null)
		{
			flags.GlonassEnabled = receiverSettings.EnableGLONASS;
			flags.GalileoEnabled = receiverSettings.EnableGalileo;
			flags.BeiDouEnabled = receiverSettings.EnableBeiDou;
			flags.QzssEnabled = receiverSettings.EnableQZSS;
		}
		if (settings != null)
		{
			flags.RtcBackupActive = settings.RTCSettings.Source == RTCSourceType.SBAS || settings.RTCSettings.BackupSource == RTCBackupSourceType.SBAS;
		}
		flags.PositionEnabled = true;
		ApplyOutputFlags(trans, flags);
	}

	/// <summary>
	/// Skips the send when the set equals the one last queued, and records the new set only after
	/// its frame is queued. Each bit below is set only when its group flag and its feature bit are
	/// both present, except mask7 bit 2, which is set when GpsL1 is absent.
	/// </summary>
	private void ApplyOutputFlags(Transaction trans, OutputFlagSet flags)
	{
		try
		{
			if (object.Equals(flags, lastOutputFlags))
			{
				return;
			}
			byte mask1 = 0;
			byte mask2 = 0;
			byte mask3 = 0;
			byte mask4 = 0;
			byte mask5 = 0;
			byte mask6 = 0;
			byte mask7 = 0;
			// For example, PositionEnabled with features GpsL1, GpsL2 and GpsL2C gives mask1 = 4 |
			// 64 = 68, and every other mask is 0.
			ReceiverCapabilityMapper.FeatureFlags features = ReceiverCapabilityMapper.BuildFeatureFlags(receiverFeatures);
			if (flags.PositionEnabled)
			{
				if ((features & ReceiverCapabilityMapper.FeatureFlags.GpsL1) != ReceiverCapabilityMapper.FeatureFlags.GpsL1)
				{
					mask7 |= 2;
				}
				if ((features & ReceiverCapabilityMapper.FeatureFlags.GpsL2) == ReceiverCapabilityMapper.FeatureFlags.GpsL2)
				{
					mask1 |= 4;
				}
				if ((features & ReceiverCapabilityMapper.FeatureFlags.GpsL2C) == ReceiverCapabilityMapper.FeatureFlags.GpsL2C)
				{
					mask1 |= 64;
				}
				if ((features & ReceiverCapabilityMapper.FeatureFlags.GpsL5) == ReceiverCapabilityMapper.FeatureFlags.GpsL5)
				{
					mask2 |= 4;
				}
				if ((features & ReceiverCapabilityMapper.FeatureFlags.GpsL1C) == ReceiverCapabilityMapper.FeatureFlags.GpsL1C)
				{
					mask2 |= 8;
				}
			}
			if (flags.QzssEnabled)
			{
				if ((features & ReceiverCapabilityMapper.FeatureFlags.GlonassL1) == ReceiverCapabilityMapper.FeatureFlags.GlonassL1)
				{
					mask5 |= 4;
				}
				if (flags.RtcBackupActive && (features & ReceiverCapabilityMapper.FeatureFlags.GlonassL2) == ReceiverCapabilityMapper.FeatureFlags.GlonassL2)
				{
					mask5 |= 8;
				}
				if ((features & ReceiverCapabilityMapper.FeatureFlags.GlonassL3) == ReceiverCapabilityMapper.FeatureFlags.GlonassL3)
				{
					mask5 |= 128;
				}
				if ((features & ReceiverCapabilityMapper.FeatureFlags.GlonassCdma) == ReceiverCapabilityMapper.FeatureFlags.GlonassCdma)
				{
					mask6 |= 4;
				}
			}
			if (flags.GlonassEnabled)
			{
				if ((features & ReceiverCapabilityMapper.FeatureFlags.GalileoE1) == ReceiverCapabilityMapper.FeatureFlags.GalileoE1)
				{
					mask1 |= 128;
				}
				if ((features & ReceiverCapabilityMapper.FeatureFlags.GalileoE5a) == ReceiverCapabilityMapper.FeatureFlags.GalileoE5a)
				{
					mask2 |= 1;
				}
				if ((features & ReceiverCapabilityMapper.FeatureFlags.GalileoE5b) == ReceiverCapabilityMapper.FeatureFlags.GalileoE5b)
				{
					mask2 |= 2;
				}
				if ((features & ReceiverCapabilityMapper.FeatureFlags.GalileoE6) == ReceiverCapabilityMapper.FeatureFlags.GalileoE6)
				{
					mask6 |= 64;
				}
			}
			if (flags.GalileoEnabled)
			{
				if ((features & ReceiverCapabilityMapper.FeatureFlags.BeiDouB1) == ReceiverCapabilityMapper.FeatureFlags.BeiDouB1)
				{
					mask3 |= 1;
				}
				if ((features & ReceiverCapabilityMapper.FeatureFlags.BeiDouB2) == ReceiverCapabilityMapper.FeatureFlags.BeiDouB2)
				{
					mask3 |= 8;
				}
			}
			if (flags.BeiDouEnabled)
			{
				if ((features & ReceiverCapabilityMapper.FeatureFlags.QzssL1) == ReceiverCapabilityMapper.FeatureFlags.QzssL1)
				{
					mask4 |= 64;
				}
				if ((features & ReceiverCapabilityMapper.FeatureFlags.QzssL2) == ReceiverCapabilityMapper.FeatureFlags.QzssL2)
				{
					mask4 |= 128;
				}
				if ((features & ReceiverCapabilityMapper.FeatureFlags.QzssL5) == ReceiverCapabilityMapper.FeatureFlags.QzssL5)
				{
					mask5 |= 1;
				}
			}
			trans.Enqueue(new SevenByteFrame(mask1, mask2, mask3, mask4, mask5, mask6, mask7));
			lastOutputFlags = flags;
		}
		catch (Exception ex)
		{
			Log.Instance<InternetCorrectionOutputBuilder>(this).Error(ex.Message, ex);
		}
	}

	/// <summary>
	/// Visits only NMEA-capable ports. With deactivateOthers true, as from ApplySettings, the loop
	/// stops at the matching port, and ports before it are skipped. With false, every other capable
	/// port gets an empty settings object and the loop continues.
	/// </summary>
	private void ApplyNmeaOutputSettings(Transaction trans, INMEAOutputSettings settings, bool activateNmealive, bool deactivateOthers)
	{
		try
		{
			foreach (ReceiverPort port in receiverCapabilities.ReceiverPorts)
			{
				if (((int)port.PortCapabilities & NmeaCapableFlag) != NmeaCapableFlag)
				{
					continue;
				}
				if (object.Equals(settings.Port, port))
				{
					ApplyPortOutput(trans, settings, activateNmealive);
					if (!deactivateOthers)
					{
						continue;
					}
					break;
				}
				if (!deactivateOthers)
				{
					ApplyPortOutput(trans, new NMEAOutputSettings(port, settings.Version, (List<NMEAOutputSettingsItem>)null), activateNmealive);
				}
			}
		}
		catch (Exception ex)
		{
			Log.Instance<InternetCorrectionOutputBuilder>(this).Error(ex.Message, ex);
		}
	}

	/// <summary>
	/// Port types that GetPortNumber does not handle give -1, and nothing is queued for them.
	/// </summary>
	private void ApplyPortOutput(Transaction trans, INMEAOutputSettings settings, bool activateNmealive)
	{
		try
		{
			int portNumber = GetPortNumber(settings.Port);
			if (portNumber == -1)
			{
				return;
			}
			// Each sentence starts with interval code 0. Only entries whose code is not 0 are
			// sent, so a sentence that no item names gets no entry.
			Dictionary<ChannelConfigFrame.CommandCode, Tuple<byte, byte, byte>> dictionary = new Dictionary<ChannelConfigFrame.CommandCode, Tuple<byte, byte, byte>>();
			dictionary.Add(ChannelConfigFrame.CommandCode.Gga, new Tuple<byte, byte, byte>(38, 0, 0));
			dictionary.Add(ChannelConfigFrame.CommandCode.Gst, new Tuple<byte, byte, byte>(18, 0, 0));
			dictionary.Add(ChannelConfigFrame.CommandCode.Gll, new Tuple<byte, byte, byte>(6, 0, 0));
			dictionary.Add(ChannelConfigFrame.CommandCode.Gsa, new Tuple<byte, byte, byte>(12, 0, 0));
			dictionary.Add(ChannelConfigFrame.CommandCode.Gsv, new Tuple<byte, byte, byte>(40, 0, 0));
			dictionary.Add(ChannelConfigFrame.CommandCode.Rmc, new Tuple<byte, byte, byte>(8, 0, 0));
			dictionary.Add(ChannelConfigFrame.CommandCode.Vtg, new Tuple<byte, byte, byte>(13, 0, 0));
			dictionary.Add(ChannelConfigFrame.CommandCode.Zda, new Tuple<byte, byte, byte>(50, 0, 0));
			dictionary.Add(ChannelConfigFrame.CommandCode.Gbs, new Tuple<byte, byte, byte>(7, 0, 0));
			dictionary.Add(ChannelConfigFrame.CommandCode.Grs, new Tuple<byte, byte, byte>(44, 0, 0));
			ReadOnlyCollection<NMEAOutputSettingsItem> items = settings.Items;
			if (items != null)
			{
				byte b = 0;
				// Only V410 sets the 128 flag byte; any other version sends 0.
				byte versionFlag = settings.Version == NMEAOutputVersion.V410 ? (byte)128 : (byte)0;
				foreach (NMEAOutputSettingsItem item in settings.Items)
				{
					// Interval in seconds to code: 0→0, 1→3, 2→4, 5→5, 10→6, 30→7, 60→8. Any other
					// value is treated as 1 and gives 3.
					switch (item.Interval)
					{
					case 0:
						b = 0;
						break;
					case 1:
						b = 3;
						break;
					case 2:
						b = 4;
						break;
					case 5:
						b = 5;
						break;
					case 10:
						b = 6;
						break;
					case 30:
						b = 7;
						break;
					case 60:
						b = 8;
						break;
					default:
						b = 3;
						break;
					}
					// An item of a type already seen overwrites the earlier entry, so the last one
					// wins. For example, GGA at interval 10 with V410 becomes (38, 128, 6).
					switch (item.Type)
					{
					case NMEAOutputSettingsItem.NMEAOutputType.GGA:
						dictionary[ChannelConfigFrame.CommandCode.Gga] = new Tuple<byte, byte, byte>(38, versionFlag, b);
						break;
					case NMEAOutputSettingsItem.NMEAOutputType.GST:
						dictionary[ChannelConfigFrame.CommandCode.Gst] = new Tuple<byte, byte, byte>(18, versionFlag, b);
						break;
					case NMEAOutputSettingsItem.NMEAOutputType.GLL:
						dictionary[ChannelConfigFrame.CommandCode.Gll] = new Tuple<byte, byte, byte>(6, versionFlag, b);
						break;
					case NMEAOutputSettingsItem.NMEAOutputType.GSA:
						dictionary[ChannelConfigFrame.CommandCode.Gsa] = new Tuple<byte, byte, byte>(12, versionFlag, b);
						break;
					case NMEAOutputSettingsItem.NMEAOutputType.GSV:
						dictionary[ChannelConfigFrame.CommandCode.Gsv] = new Tuple<byte, byte, byte>(40, versionFlag, b);
						break;
					case NMEAOutputSettingsItem.NMEAOutputType.RMC:
						dictionary[ChannelConfigFrame.CommandCode.Rmc] = new Tuple<byte, byte, byte>(8, versionFlag, b);
						break;
					case NMEAOutputSettingsItem.NMEAOutputType.VTG:
						dictionary[ChannelConfigFrame.CommandCode.Vtg] = new Tuple<byte, byte, byte>(13, versionFlag, b);
						break;
					case NMEAOutputSettingsItem.NMEAOutputType.ZDA:
						dictionary[ChannelConfigFrame.CommandCode.Zda] = new Tuple<byte, byte, byte>(50, versionFlag, b);
						break;
					case NMEAOutputSettingsItem.NMEAOutputType.GBS:
						dictionary[ChannelConfigFrame.CommandCode.Gbs] = new Tuple<byte, byte, byte>(7, versionFlag, b);
						break;
					case NMEAOutputSettingsItem.NMEAOutputType.GRS:
						dictionary[ChannelConfigFrame.CommandCode.Grs] = new Tuple<byte, byte, byte>(44, versionFlag, b);
						break;
					}
				}
			}
			PairedByteFrame portFrame = new PairedByteFrame((byte)portNumber, 1);
			trans.Enqueue(portFrame);
			ChannelConfigFrame outputFrame = new ChannelConfigFrame();
			// When activateNmealive is false, the output frame is queued with no entries.
			if (activateNmealive)
			{
				outputFrame.AddEntry((byte)portNumber, 255, 0, 0);
			}
			foreach (KeyValuePair<ChannelConfigFrame.CommandCode, Tuple<byte, byte, byte>> item2 in dictionary)
			{
				if (activateNmealive && item2.Value.Item3 != 0)
				{
					outputFrame.AddEntry((byte)portNumber, item2.Value.Item1, item2.Value.Item2, item2.Value.Item3);
				}
			}
			trans.Enqueue(outputFrame);
		}
		catch (Exception ex)
		{
			Log.Instance<InternetCorrectionOutputBuilder>(this).Error(ex.Message, ex);
		}
	}

	/// <summary>
	/// Maps a port to a flat number. Serial uses its index as is, USB adds 15, network adds 20, and
	/// IAP2 adds 46. Bluetooth counts from 1, so index 1 gives 17. For example, USB index 1 gives
	/// 16.
	/// </summary>
	public int GetPortNumber(ReceiverPort port)
	{
		if (port is SerialReceiverPort)
		{
			return port.PortIndex;
		}
		if (port is USBReceiverPort)
		{
			return 15 + port.PortIndex;
		}
		if (port is BluetoothReceiverPort)
		{
			return 17 + (port.PortIndex - 1);
		}
		if (port is NetworkSocketReceiverPort)
		{
			return 20 + port.PortIndex;
		}
		if (port is IAP2ReceiverPort)
		{
			return 46 + port.PortIndex;
		}
		return -1;
	}

	/// <summary>
	/// A null receiver settings uses the default mask, and a null realtime settings uses the
	/// receiver's mask. In both cases OmniSTAR and the engine are turned off, and the cache is not
	/// updated.
	/// </summary>
	private void ApplyRealtimeSettings(Transaction trans, IReceiverSettings settings, IRealtimeSettings realtimeSettings)
	{
		try
		{
			if (settings == null)
			{
				Log.Instance<InternetCorrectionOutputBuilder>(this).Debug(ResourceText.GetString(17927));
				EnqueueMeasurementWithReset(trans, DefaultElevationMask, DefaultCutoffTime);
				return;
			}
			if (realtimeSettings == null)
			{
				Log.Instance<InternetCorrectionOutputBuilder>(this).Debug(ResourceText.GetString(18376));
				EnqueueMeasurementWithReset(trans, settings.ElevationMask, DefaultCutoffTime);
				return;
			}
			// The antenna type is set here before the source branches, so the later ITRF frame
			// carries it.
			Resolver.SetIndex(realtimeSettings.RTCSettings.AntennaType);
			Log.Instance<InternetCorrectionOutputBuilder>(this).Debug(ResourceText.GetString(18317));
			switch (realtimeSettings.RTCSettings.Source)
			{
			// The radio source turns off OmniSTAR and the internet engine through
			// EnqueueMeasurementWithReset.
			case RTCSourceType.RTKRadio:
				Log.Instance<InternetCorrectionOutputBuilder>(this).Debug(ResourceText.GetString(18271));
				EnqueueMeasurementWithReset(trans, settings.ElevationMask, DefaultCutoffTime);
				break;
			case RTCSourceType.Internet:
				Log.Instance<InternetCorrectionOutputBuilder>(this).Debug(ResourceText.GetString(18272));
				// OmniSTAR is switched off before the engine is configured, so only the internet
				// path stays active.
				ResetOmniStar(trans);
				ConfigureInternetEngine(trans, realtimeSettings);
				break;
			case RTCSourceType.SBAS:
				Log.Instance<InternetCorrectionOutputBuilder>(this).Debug(ResourceText.GetString(18209));
				DisableInternetEngine();
				ResetOmniStar(trans);
				break;
			case RTCSourceType.OmniSTAR:
				Log.Instance<InternetCorrectionOutputBuilder>(this).Debug(ResourceText.GetString(16618));
				DisableInternetEngine();
				ApplyOmniStarSettings(trans, realtimeSettings);
				break;
			case RTCSourceType.OmniSTAR_and_Internet:
				Log.Instance<InternetCorrectionOutputBuilder>(this).Debug(ResourceText.GetString(16555));
				ApplyOmniStarSettings(trans, realtimeSettings);
				ConfigureInternetEngine(trans, realtimeSettings);
				break;
			}
			// This switch only logs. The frames for the backup come from ApplyBackupSource below.
			switch (realtimeSettings.RTCSettings.BackupSource)
			{
			case RTCBackupSourceType.None:
				Log.Instance<InternetCorrectionOutputBuilder>(this).Debug(ResourceText.GetString(16415));
				break;
			case RTCBackupSourceType.SBAS:
				if (realtimeSettings.RTCSettings.Source != RTCSourceType.RTKRadio && realtimeSettings.RTCSettings.Source != RTCSourceType.SBAS)
				{
					Log.Instance<InternetCorrectionOutputBuilder>(this).Debug(ResourceText.GetString(16857));
				}
				else
				{
					Log.Instance<InternetCorrectionOutputBuilder>(this).Debug(ResourceText.GetString(16795));
				}
				break;
			}
			ApplyBackupSource(trans, realtimeSettings);
			ApplyItrfEpoch(trans, realtimeSettings);
			// The cache is updated only after all frames are queued, so HandleFrameEvent later
			// resends these epoch settings.
			cachedConfiguration.RealtimeSettings = realtimeSettings;
		}
		catch (Exception ex)
		{
			Log.Instance<InternetCorrectionOutputBuilder>(this).Error(ex.Message, ex);
		}
	}

	/// <summary>
	/// Selects the engine mode from the server type; server types not listed leave the engine as it
	/// is.
	/// </summary>
	private void ConfigureInternetEngine(Transaction trans, IRealtimeSettings settings)
	{
		try
		{
			InternetCorrectionEngine engine = internetEngine;
			if (engine == null)
			{
				return;
			}
			if (settings == null)
			{
				engine.ConfigureNone();
				return;
			}
			switch (settings.InternetSettings.Server)
			{
			case InternetServerType.Direct:
				engine.ConfigureDirect(settings.InternetSettings.Uri, settings.InternetSettings.SourceBase);
				break;
			case InternetServerType.NTRIP:
				engine.ConfigureNTRIP(settings.InternetSettings.Uri, settings.InternetSettings.SourceBase, settings.InternetSettings.NTRIPSettings.SourceDetails, settings.InternetSettings.NTRIPSettings.Username, settings.InternetSettings.NTRIPSettings.Password);
				break;
			case InternetServerType.RTX:
				// RTX uses the NTRIP mount point when one is available and otherwise the engine's
				// own default.
				if (settings.InternetSettings.NTRIPSettings != null && settings.InternetSettings.NTRIPSettings.SourceDetails != null)
				{
					engine.ConfigureRTX(settings.InternetSettings.NTRIPSettings.SourceDetails.MountPoint);
				}
				else
				{
					engine.ConfigureRTX();
				}
				break;
			}
		}
		catch (Exception ex)
		{
			Log.Instance<InternetCorrectionOutputBuilder>(this).Error(ex.Message, ex);
		}
	}

	/// <summary>
	/// Called from the constructor; RemoveInternetEngineHandlers undoes it during Dispose.
	/// </summary>
	private void SetInternetEngineHandlers()
	{
		InternetCorrectionEngine engine = internetEngine;
		if (engine == null)
		{
			return;
		}
		engine.DataBufferReceived += new ProtectedEventHandler<byte[]>(OnCorrectionDataReceived);
		engine.StatusReceived += new ProtectedEventHandler<InternetCorrectionEngine.Status>(OnCorrectionStatusReceived);
	}

	private void RemoveInternetEngineHandlers()
	{
		InternetCorrectionEngine engine = internetEngine;
		if (engine == null)
		{
			return;
		}
		// A newly built delegate removes the earlier subscription because delegates compare equal
		// by target and method.
		engine.StatusReceived -= new ProtectedEventHandler<InternetCorrectionEngine.Status>(OnCorrectionStatusReceived);
		engine.DataBufferReceived -= new ProtectedEventHandler<byte[]>(OnCorrectionDataReceived);
	}

	private void ApplyBackupSource(Transaction trans, IRealtimeSettings realTimeSettings)
	{
		try
		{
			// The flag byte is 3 when either source is SBAS and 0 otherwise.
			bool backupActive = realTimeSettings.RTCSettings.Source == RTCSourceType.SBAS || realTimeSettings.RTCSettings.BackupSource == RTCBackupSourceType.SBAS;
			trans.Enqueue(new TripleByteFrame((byte)0, backupActive ? (byte)3 : (byte)0, 64));
			// Recomputes the constellation flags using the new realtime settings; if they equal
			// the last set, no extra frame is queued.
			ApplyRealtimeConstellations(trans, realTimeSettings);
		}
		catch (Exception ex)
		{
			Log.Instance<InternetCorrectionOutputBuilder>(this).Error(ex.Message, ex);
		}
	}

	private void ApplyOmniStarSettings(Transaction trans, IRealtimeSettings settings)
	{
		try
		{
			// A custom satellite needs a frequency and a data rate that are not zero; otherwise
			// nothing is queued and the status timer is left alone.
			if (settings.OmniSTARSettings.Satellite == OmniSTARSatelliteType.Custom)
			{
				if (settings.OmniSTARSettings.FrequencyHz == 0u)
				{
					return;
				}
				if (settings.OmniSTARSettings.DataRate == 0)
				{
					return;
				}
			}
			byte service = 0;
			switch (settings.OmniSTARSettings.Service)
			{
			case OmniSTARServiceType.VBS:
				service = 2;
				break;
			case OmniSTARServiceType.XP:
				service = 5;
				break;
			case OmniSTARServiceType.HP:
				service = 4;
				break;
			case OmniSTARServiceType.G2:
				service = 3;
				break;
			case OmniSTARServiceType.HPXP:
				service = 10;
				break;
			case OmniSTARServiceType.HPG2:
				service = 8;
				break;
			case OmniSTARServiceType.G4:
				service = 9;
				break;
			case OmniSTARServiceType.RTX:
				service = 11;
				break;
			}
			// byte.MaxValue is overwritten in every path, because the default case also assigns
			// the auto-select code 110.
			byte region = byte.MaxValue;
			switch (settings.OmniSTARSettings.Satellite)
			{
			case OmniSTARSatelliteType.AutoSelect:
				region = 110;
				break;
			case OmniSTARSatelliteType.Custom:
				region = 100;
				break;
			case OmniSTARSatelliteType.AMSC:
				region = 3;
				break;
			case OmniSTARSatelliteType.EMSAT:
				region = 5;
				break;
			case OmniSTARSatelliteType.AORE:
				region = 9;
				break;
			case OmniSTARSatelliteType.AORW:
				region = 11;
				break;
			case OmniSTARSatelliteType.IOR:
				region = 12;
				break;
			case OmniSTARSatelliteType.POR:
				region = 14;
				break;
			case OmniSTARSatelliteType.MSVE:
				region = 24;
				break;
			case OmniSTARSatelliteType.MSVC:
				region = 25;
				break;
			case OmniSTARSatelliteType.MSVW:
				region = 26;
				break;
			case OmniSTARSatelliteType.AFSAT:
				region = 52;
				break;
			case OmniSTARSatelliteType.EASAT:
				region = 55;
				break;
			case OmniSTARSatelliteType.OCSAT:
				region = 60;
				break;
			case OmniSTARSatelliteType.APSAT:
				region = 61;
				break;
			case OmniSTARSatelliteType.IOSAT:
				region = 62;
				break;
			default:
				region = 110;
				break;
			}
			trans.Enqueue(new ExtendedFrame((byte)2, service, region, settings.OmniSTARSettings.FrequencyHz, settings.OmniSTARSettings.DataRate));
			// Service 0, which is also the result for a service not listed above, stops status
			// polling.
			if (service != 0)
			{
				StartStatusTimer();
				// Calling the callback right after starting the timer stops it and posts
				// SendPeriodicPoll at once; that poll then re-arms the timer.
				OnStatusQueryTimer(null);
			}
			else
			{
				StopStatusTimer();
			}
		}
		catch (Exception ex)
		{
			Log.Instance<InternetCorrectionOutputBuilder>(this).Error(ex.Message, ex);
		}
	}

	/// <summary>
	/// Without epoch settings, a default RTCSettingsITRFEpoch is sent, so the frame is always
	/// queued.
	/// </summary>
	private void ApplyItrfEpoch(Transaction trans, IRealtimeSettings realTimeSettings)
	{
		try
		{
			IRTCSettingsITRFEpoch epochSettings = realTimeSettings.ITRFEpochSettings;
			if (epochSettings == null)
			{
				epochSettings = new RTCSettingsITRFEpoch();
			}
			// GetAntennaType depends on the antenna type set through Resolver.SetIndex in
			// ApplyRealtimeSettings.
			trans.Enqueue(new CompositeFrame(2, (short)GetAntennaType(), 8, (byte)epochSettings.FrameFlag, epochSettings.Epoch, (byte)epochSettings.TectonicPlate, (ushort)epochSettings.ApplyFlag));
		}
		catch (Exception ex)
		{
			Log.Instance<InternetCorrectionOutputBuilder>(this).Error(ex.Message, ex);
		}
	}

	/// <summary>
	/// The fallback used when no correction source applies: a measurement frame, OmniSTAR off and
	/// the engine set to none.
	/// </summary>
	private void EnqueueMeasurementWithReset(Transaction trans, byte elevation, ushort cutoffTime)
	{
		try
		{
			EnqueueMeasurement(trans, elevation, cutoffTime);
			ResetOmniStar(trans);
			DisableInternetEngine();
		}
		catch (Exception ex)
		{
			Log.Instance<InternetCorrectionOutputBuilder>(this).Error(ex.Message, ex);
		}
	}

	private void EnqueueMeasurement(Transaction trans, byte elevation, ushort cutoffTime)
	{
		// Only the elevation varies; the other fields are the same constants that
		// ApplyOutputOptions sends.
		trans.Enqueue(new ExtendedMeasurementFrame(1, elevation, 0, 0, 255, 0, 0, 0d, 600, 600, 600, 600));
	}

	/// <summary>
	/// Stops status polling and sends service 0 with region 110, the same region code that
	/// ApplyOmniStarSettings uses for AutoSelect.
	/// </summary>
	private void ResetOmniStar(Transaction trans)
	{
		try
		{
			StopStatusTimer();
			trans.Enqueue(new ExtendedFrame((byte)2, (byte)0, (byte)110, 0u, (ushort)0));
		}
		catch (Exception ex)
		{
			Log.Instance<InternetCorrectionOutputBuilder>(this).Error(ex.Message, ex);
		}
	}

	private void DisableInternetEngine()
	{
		try
		{
			InternetCorrectionEngine engine = internetEngine;
			if (engine == null)
			{
				return;
			}
			engine.ConfigureNone();
		}
		catch (Exception ex)
		{
			Log.Instance<InternetCorrectionOutputBuilder>(this).Error(ex.Message, ex);
		}
	}

	/// <summary>
	/// Queues no frames; the state is handed to the engine only.
	/// </summary>
	private void ApplyInternetState(IInternetState settings)
	{
		try
		{
			InternetCorrectionEngine engine = internetEngine;
			if (engine == null)
			{
				return;
			}
			engine.InternetState = settings;
		}
		catch (Exception ex)
		{
			Log.Instance<InternetCorrectionOutputBuilder>(this).Error(ex.Message, ex);
		}
	}

	/// <summary>
	/// The option key is followed by the same two single-value frames that the version probe sends.
	/// </summary>
	private void ApplyInstallOption(Transaction trans, IInstallOption settings)
	{
		trans.Enqueue(new TextFrame(settings.OptionKey));
		trans.Enqueue(new SingleValueFrame(1));
		trans.Enqueue(new SingleValueFrame(2));
	}

	private int GetAntennaType()
	{
		// Returns whatever the resolver gives for the index set in ApplyRealtimeSettings and the
		// key taken from ASCII frames.
		return Resolver.Resolve();
	}

	/// <summary>
	/// receiverInfo and versionInfo must already be set; otherwise the exception is logged and the
	/// buffer is dropped.
	/// </summary>
	private void OnCorrectionDataReceived(byte[] correctionData)
	{
		try
		{
			bool sendRaw = false;
			string deviceId = ((IDeviceInfo)receiverInfo).DeviceID.ToUpper();
			// The device ID is upper-cased before the comparison, so case does not matter. A
			// matching device always gets framed data.
			bool isKnownDevice = deviceId == ResourceText.GetString(16709);
			if (!isKnownDevice)
			{
				// Other devices get raw bytes only below version 4.95.
				if (!versionInfo.AtLeast(4, 95))
				{
					sendRaw = true;
				}
			}
			if (sendRaw)
			{
				base.Connection.SendData(correctionData);
				return;
			}
			// Buffers shorter than 250 bytes go in one frame. Longer ones go in 250-byte chunks,
			// the last one shorter; 600 bytes gives counts 250, 250 and 100 at offsets 0, 250 and
			// 500.
			if (correctionData.Length < 250)
			{
				base.SendData(new XorPayloadFrame((byte)11, correctionData));
			}
			else
			{
				int count = 250;
				int offset = 0;
				while (offset < correctionData.Length)
				{
					if (offset + 250 > correctionData.Length)
					{
						count = correctionData.Length - offset;
					}
					base.SendData(new XorPayloadFrame((byte)11, correctionData, offset, count));
					offset += 250;
				}
			}
			Log.Instance<InternetCorrectionOutputBuilder>(this).Debug(ResourceText.GetString(16704));
		}
		catch (Exception ex)
		{
			Log.Instance<InternetCorrectionOutputBuilder>(this).Error(ex.Message, ex);
		}
	}

	/// <summary>
	/// Copies each engine status into a new RTCStatusInternet and publishes it through
	/// RtcStatusReceived.
	/// </summary>
	private void OnCorrectionStatusReceived(InternetCorrectionEngine.Status status)
	{
		try
		{
			RTCStatusInternet rTCStatusInternet = new RTCStatusInternet();
			rTCStatusInternet.IsConnected = status.IsConnected;
			rTCStatusInternet.TimeConnected = status.TimeConnected;
			rTCStatusInternet.BytesReceived = status.BytesReceived;
			rTCStatusInternet.ServerType = status.Server;
			rTCStatusInternet.ConnectionError = status.ConnectionError;
			RtcStatusReceived.Publish<IRTCStatusInternet, RTCStatusInternet>(rTCStatusInternet);
		}
		catch (Exception ex)
		{
			Log.Instance<InternetCorrectionOutputBuilder>(this).Error(ex.Message, ex);
		}
	}

	/// <summary>
	/// Timers are stopped and the handlers removed before the engine is disposed. internetEngine is
	/// cleared first, so a second call and the engine-based methods see null and return early.
	/// </summary>
	private void Dispose(bool disposing)
	{
		if (!disposing)
		{
			return;
		}
		StopStatusTimer();
		StopPositionTimer();
		RemoveInternetEngineHandlers();
		InternetCorrectionEngine engine = internetEngine;
		internetEngine = null;
		if (engine == null)
		{
			return;
		}
		engine.Dispose();
		ReadyHandle = Helpers.Dispose(ReadyHandle);
	}

	/// <summary>
	/// A value type for the six output switches, so ApplyOutputFlags can skip sending a set equal
	/// to the last one.
	/// </summary>
	private class OutputFlagSet : IEquatable<OutputFlagSet>
	{
		public OutputFlagSet()
		{
			RtcBackupActive = false;
			QzssEnabled = false;
			BeiDouEnabled = false;
			GalileoEnabled = false;
			GlonassEnabled = false;
			PositionEnabled = false;
		}

		public bool PositionEnabled { get; set; }

		public bool GlonassEnabled { get; set; }

		public bool GalileoEnabled { get; set; }

		public bool BeiDouEnabled { get; set; }

		public bool QzssEnabled { get; set; }

		public bool RtcBackupActive { get; set; }

		public override bool Equals(object other)
		{
			// Any object that is not an OutputFlagSet turns into null and so compares unequal.
			return Equals(other as OutputFlagSet);
		}

		/// <summary>
		/// Two sets are equal only when all six flags match.
		/// </summary>
		public bool Equals(OutputFlagSet other)
		{
			if (other == null)
			{
				return false;
			}
			if (PositionEnabled != other.PositionEnabled)
			{
				return false;
			}
			if (GlonassEnabled != other.GlonassEnabled || GalileoEnabled != other.GalileoEnabled)
			{
				return false;
			}
			if (BeiDouEnabled != other.BeiDouEnabled)
			{
				return false;
			}
			if (QzssEnabled != other.QzssEnabled)
			{
				return false;
			}
			if (RtcBackupActive != other.RtcBackupActive)
			{
				return false;
			}
			return true;
		}

		public override int GetHashCode()
		{
			// The hash is built from the same six flags that Equals compares, so equal sets hash
			// alike.
			return new CompositeKey<bool, bool, bool, bool, bool, bool>(PositionEnabled, GlonassEnabled, GalileoEnabled, BeiDouEnabled, QzssEnabled, RtcBackupActive).GetHashCode();
		}
	}
}
