/*
 * Runs receiver identification as a chain of states, each a ComponentBase that moves on by handing
 * a new state and PrimaryState to SecondaryState.NotifyContextChanged. Every state with a message
 * handler follows one pattern. Enter subscribes OnMessageReceived to
 * PrimaryChannel.MessageReceived, passes 5000 to NotifyCountChanged when IsEnabled, then issues
 * one SecondaryState.Notify call. Reset calls NotifyClosed and unsubscribes, and the handler
 * filters by FrameType to pick the next state. Results gathered on the way are stored on
 * SecondaryState.Context.PrimaryState: the parsed text reply, the feature set in Transport, the
 * settings bytes, the stored frames, Flags and Mode. Later states therefore rely on earlier ones
 * having filled them. Paths run from the first text reply through version and device matching,
 * sometimes via protocol, config and port checks or identify and serial checks, to
 * ReceiverCapabilityState, while rejected replies lead to FailedState.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Brimeto.Logging;
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.GNSS.System.Core;
using Brimeto.PacificBay.GNSS.System.GNSS.Data;

/// <summary>
/// Spends one retry, then waits for the first Text reply and turns it into the ReceiverInfo2 that
/// later states read as SecondaryChannel.
/// </summary>
internal sealed class InitialState : ComponentBase
{
	public override void Enter()
	{
		Log.Instance<InitialState>(this).Debug(ResourceText.GetString(23797));
		// MaxRetries is checked before it is decremented, so with MaxRetries 2 the first entry
		// leaves 1, the second leaves 0, and the third goes straight to FailedState without
		// subscribing or sending anything.
		if (PrimaryState.MaxRetries == 0)
		{
			Log.Instance<InitialState>(this).Debug(ResourceText.GetString(23710));
			SecondaryState.NotifyContextChanged(new FailedState(), PrimaryState);
			return;
		}
		PrimaryState.MaxRetries--;
		Log.Instance<InitialState>(this).DebugFormat(ResourceText.GetString(23730), PrimaryState.MaxRetries);
		// Subscribing before the request is sent means a reply raised as soon as the request goes
		// out already reaches OnMessageReceived.
		SecondaryState.Context.PrimaryState.PrimaryChannel.MessageReceived += new ProtectedEventHandler<IReceivedMessage>(this.OnMessageReceived);
		if (SecondaryState.Context.PrimaryState.IsEnabled)
		{
			SecondaryState.NotifyCountChanged(5000);
		}
		SecondaryState.NotifyInitialized();
	}

	public override void Reset()
	{
		SecondaryState.NotifyClosed();
		// A freshly created delegate still removes the one added in Enter, because delegate
		// removal matches by target and method rather than by instance.
		SecondaryState.Context.PrimaryState.PrimaryChannel.MessageReceived -= new ProtectedEventHandler<IReceivedMessage>(this.OnMessageReceived);
		Log.Instance<InitialState>(this).Debug(ResourceText.GetString(23617));
	}

	private void OnMessageReceived(IReceivedMessage message)
	{
		// Any non-text frame is ignored and leaves this state waiting.
		if (message.MessageType != FrameType.Text)
		{
			return;
		}
		// The whole text reply is parsed here, and VersionCheckState and ReceiverCapabilityState
		// later read its versions, port index, product name and channel.
		SecondaryState.Context.PrimaryState.SecondaryChannel = new ReceiverInfo2(((TextMessage)message).Text);
		SecondaryState.NotifyContextChanged(new VersionCheckState(), PrimaryState);
	}
}

/// <summary>
/// Sends a version request built from the parsed text reply, then gathers ReceiverInformation
/// frames until three distinct kinds have arrived.
/// </summary>
internal sealed class VersionCheckState : ComponentBase
{
	/// <summary>
	/// Frame bodies keyed by kind. The dictionary is created on the first ReceiverInformation frame
	/// and belongs to this instance, so re-entry through a new VersionCheckState starts empty.
	/// </summary>
	private Dictionary<FrameParser2.FrameKind, FrameParser2.IFrameBody> m_frameBodies;

	public override void Enter()
	{
		Log.Instance<VersionCheckState>(this).Debug(ResourceText.GetString(23659));
		SecondaryState.Context.PrimaryState.PrimaryChannel.MessageReceived += new ProtectedEventHandler<IReceivedMessage>(this.OnMessageReceived);
		if (SecondaryState.Context.PrimaryState.IsEnabled)
		{
			SecondaryState.NotifyCountChanged(5000);
		}
		// The first non-null version in the order ProtocolVersion, LoaderVersion, FirmwareVersion
		// is sent. If all three are null, the request carries null.
		IVersionInfo productInfo = SecondaryState.Context.PrimaryState.SecondaryChannel.ProtocolVersion;
		if (productInfo == null)
		{
			productInfo = SecondaryState.Context.PrimaryState.SecondaryChannel.LoaderVersion;
		}
		if (productInfo == null)
		{
			productInfo = SecondaryState.Context.PrimaryState.SecondaryChannel.FirmwareVersion;
		}
		SecondaryState.NotifyVersionReceived(SecondaryState.Context.PrimaryState.SecondaryChannel.SerialFormat.PortIndex, productInfo);
	}

	public override void Reset()
	{
		SecondaryState.NotifyClosed();
		SecondaryState.Context.PrimaryState.PrimaryChannel.MessageReceived -= new ProtectedEventHandler<IReceivedMessage>(this.OnMessageReceived);
		Log.Instance<VersionCheckState>(this).Debug(ResourceText.GetString(23567));
	}

	private void OnMessageReceived(IReceivedMessage message)
	{
		if (message.MessageType != FrameType.ReceiverInformation)
		{
			return;
		}
		Log.Instance<VersionCheckState>(this).Debug(ResourceText.GetString(23600));
		FrameParser2 frame = (FrameParser2)message;
		if (this.m_frameBodies == null)
		{
			this.m_frameBodies = new Dictionary<FrameParser2.FrameKind, FrameParser2.IFrameBody>();
		}
		// A repeated kind overwrites its earlier body without raising Count, so the set is
		// complete on the third distinct kind, not on the third frame.
		this.m_frameBodies[frame.Payload.Kind] = frame.Payload;
		if (this.m_frameBodies.Count == 3)
		{
			// ReadOnlyDictionary wraps m_frameBodies instead of copying it, so the features object
			// reads this state's dictionary.
			SecondaryState.Context.PrimaryState.Transport = new ReceiverFeatures(new ReadOnlyDictionary<FrameParser2.FrameKind, FrameParser2.IFrameBody>(this.m_frameBodies));
			// Receivers that report L5 auxiliary support go through the protocol check, and all
			// others skip straight to device matching.
			if (SecondaryState.Context.PrimaryState.Transport.SupportsL5Auxiliary)
			{
				SecondaryState.NotifyContextChanged(new ProtocolCheckState(), PrimaryState);
				return;
			}
			SecondaryState.NotifyContextChanged(new DeviceMatchState(), PrimaryState);
		}
	}
}

/// <summary>
/// Sends NotifyReset, then decides from the Settings reply whether device matching can start now or
/// the configuration must be read first.
/// </summary>
internal sealed class ProtocolCheckState : ComponentBase
{
	public override void Enter()
	{
		Log.Instance<ProtocolCheckState>(this).Debug(ResourceText.GetString(24014));
		SecondaryState.Context.PrimaryState.PrimaryChannel.MessageReceived += new ProtectedEventHandler<IReceivedMessage>(this.OnMessageReceived);
		if (SecondaryState.Context.PrimaryState.IsEnabled)
		{
			SecondaryState.NotifyCountChanged(5000);
		}
		SecondaryState.NotifyReset();
	}

	public override void Reset()
	{
		SecondaryState.NotifyClosed();
		SecondaryState.Context.PrimaryState.PrimaryChannel.MessageReceived -= new ProtectedEventHandler<IReceivedMessage>(this.OnMessageReceived);
		Log.Instance<ProtocolCheckState>(this).Debug(ResourceText.GetString(24042));
	}

	private void OnMessageReceived(IReceivedMessage message)
	{
		if (message.MessageType != FrameType.Settings)
		{
			return;
		}
		SettingsMessage settingsMessage = (SettingsMessage)message;
		// Any mode other than Automatic ends the attempt.
		if (settingsMessage.Settings.Mode != SettingsMessage.SettingsMode.Automatic)
		{
			SecondaryState.NotifyContextChanged(new FailedState(), PrimaryState);
			return;
		}
		// A first value byte of 1 skips the config and port steps, and any other value, including
		// 0, leads to ConfigReadState.
		if (settingsMessage.Settings.Value[0] == 1)
		{
			SecondaryState.NotifyContextChanged(new DeviceMatchState(), PrimaryState);
			return;
		}
		SecondaryState.NotifyContextChanged(new ConfigReadState(), PrimaryState);
	}
}

/// <summary>
/// Requests a status code taken from the feature set and keeps the settings bytes of the reply for
/// PortSelectState.
/// </summary>
internal sealed class ConfigReadState : ComponentBase
{
	public override void Enter()
	{
		Log.Instance<ConfigReadState>(this).Debug(ResourceText.GetString(23943));
		SecondaryState.Context.PrimaryState.PrimaryChannel.MessageReceived += new ProtectedEventHandler<IReceivedMessage>(this.OnMessageReceived);
		if (SecondaryState.Context.PrimaryState.IsEnabled)
		{
			SecondaryState.NotifyCountChanged(5000);
		}
		// HeaderFormat is used unless it is 0, in which case HeaderSize is sent instead.
		// ReceiverCapabilityState picks ReceiverID by the same rule.
		if (SecondaryState.Context.PrimaryState.Transport.HeaderFormat != 0)
		{
			SecondaryState.NotifyStatusCodeReceived(SecondaryState.Context.PrimaryState.Transport.HeaderFormat);
			return;
		}
		SecondaryState.NotifyStatusCodeReceived(SecondaryState.Context.PrimaryState.Transport.HeaderSize);
	}

	public override void Reset()
	{
		SecondaryState.NotifyClosed();
		SecondaryState.Context.PrimaryState.PrimaryChannel.MessageReceived -= new ProtectedEventHandler<IReceivedMessage>(this.OnMessageReceived);
		Log.Instance<ConfigReadState>(this).Debug(ResourceText.GetString(23978));
	}

	private void OnMessageReceived(IReceivedMessage message)
	{
		if (message.MessageType != FrameType.Settings)
		{
			return;
		}
		SettingsMessage settingsMessage = (SettingsMessage)message;
		// Idle and Test are both accepted, and every other mode fails.
		if (settingsMessage.Settings.Mode != SettingsMessage.SettingsMode.Idle && settingsMessage.Settings.Mode != SettingsMessage.SettingsMode.Test)
		{
			SecondaryState.NotifyContextChanged(new FailedState(), PrimaryState);
			return;
		}
		// The returned bytes are stored as they are and passed unchanged to NotifyDataReceived
		// when PortSelectState enters.
		SecondaryState.Context.PrimaryState.Payload = settingsMessage.Settings.Value;
		SecondaryState.NotifyContextChanged(new PortSelectState(), PrimaryState);
	}
}

/// <summary>
/// Passes the stored settings bytes to NotifyDataReceived and accepts only a Manual-mode reply
/// whose first value byte is the Low priority.
/// </summary>
internal sealed class PortSelectState : ComponentBase
{
	public override void Enter()
	{
		Log.Instance<PortSelectState>(this).Debug(ResourceText.GetString(23886));
		SecondaryState.Context.PrimaryState.PrimaryChannel.MessageReceived += new ProtectedEventHandler<IReceivedMessage>(this.OnMessageReceived);
		if (SecondaryState.Context.PrimaryState.IsEnabled)
		{
			SecondaryState.NotifyCountChanged(5000);
		}
		SecondaryState.NotifyDataReceived(SecondaryState.Context.PrimaryState.Payload);
	}

	public override void Reset()
	{
		SecondaryState.NotifyClosed();
		SecondaryState.Context.PrimaryState.PrimaryChannel.MessageReceived -= new ProtectedEventHandler<IReceivedMessage>(this.OnMessageReceived);
		Log.Instance<PortSelectState>(this).Debug(ResourceText.GetString(23917));
	}

	private void OnMessageReceived(IReceivedMessage message)
	{
		if (message.MessageType != FrameType.Settings)
		{
			return;
		}
		SettingsMessage settingsMessage = (SettingsMessage)message;
		if (settingsMessage.Settings.Mode != SettingsMessage.SettingsMode.Manual)
		{
			SecondaryState.NotifyContextChanged(new FailedState(), PrimaryState);
			return;
		}
		// Only the first byte of Value is read, and the remaining bytes do not affect the outcome.
		SettingsMessage.Priority priority = (SettingsMessage.Priority)settingsMessage.Settings.Value[0];
		// Only Low priority continues. None, High and any value outside the enum all fail.
		switch (priority)
		{
		case SettingsMessage.Priority.None:
		case SettingsMessage.Priority.High:
			SecondaryState.NotifyContextChanged(new FailedState(), PrimaryState);
			return;
		case SettingsMessage.Priority.Low:
			SecondaryState.NotifyContextChanged(new DeviceMatchState(), PrimaryState);
			return;
		default:
			SecondaryState.NotifyContextChanged(new FailedState(), PrimaryState);
			return;
		}
	}
}

/// <summary>
/// Sends the feature set, then collects Ascii, Status and StatusReport frames, and only the
/// StatusReport triggers a decision.
/// </summary>
internal sealed class DeviceMatchState : ComponentBase
{
	public override void Enter()
	{
		Log.Instance<DeviceMatchState>(this).Debug(ResourceText.GetString(23825));
		SecondaryState.Context.PrimaryState.PrimaryChannel.MessageReceived += new ProtectedEventHandler<IReceivedMessage>(this.OnMessageReceived);
		if (SecondaryState.Context.PrimaryState.IsEnabled)
		{
			SecondaryState.NotifyCountChanged(5000);
		}
		SecondaryState.NotifyFeaturesReceived(SecondaryState.Context.PrimaryState.Transport);
	}

	public override void Reset()
	{
		SecondaryState.NotifyClosed();
		SecondaryState.Context.PrimaryState.PrimaryChannel.MessageReceived -= new ProtectedEventHandler<IReceivedMessage>(this.OnMessageReceived);
		Log.Instance<DeviceMatchState>(this).Debug(ResourceText.GetString(23861));
	}

	private void OnMessageReceived(IReceivedMessage message)
	{
		// Ascii and Status frames are only stored and cause no transition, and the decision below
		// runs on the StatusReport using whatever has been stored by then.
		FrameType messageType = message.MessageType;
		if (messageType == FrameType.Ascii)
		{
			// The as cast stores null when the frame is not an AsciiFrame, and the Logger check
			// below treats that the same as no frame.
			SecondaryState.Context.PrimaryState.Logger = message as AsciiFrame;
			Log.Instance<DeviceMatchState>(this).Debug(ResourceText.GetString(24286));
			return;
		}
		if (messageType == FrameType.Status)
		{
			SecondaryState.Context.PrimaryState.Validator = message as StatusFrame;
			Log.Instance<DeviceMatchState>(this).Debug(ResourceText.GetString(24297));
			return;
		}
		if (messageType != FrameType.StatusReport)
		{
			return;
		}
		SecondaryState.Context.PrimaryState.Serializer = message as StatusReport;
		Log.Instance<DeviceMatchState>(this).Debug(ResourceText.GetString(24255));
		// Without an Ascii frame the round restarts at a new VersionCheckState with an empty frame
		// set. InitialState is not re-entered, so no retry is spent.
		if (SecondaryState.Context.PrimaryState.Logger == null)
		{
			Log.Instance<DeviceMatchState>(this).Debug(ResourceText.GetString(24146));
			SecondaryState.NotifyContextChanged(new VersionCheckState(), PrimaryState);
			return;
		}
		// SupportsRtkBase only chooses which message is logged and does not change the path.
		if (SecondaryState.Context.PrimaryState.Transport.SupportsRtkBase)
		{
			Log.Instance<DeviceMatchState>(this).Debug(ResourceText.GetString(24064));
		}
		else
		{
			Log.Instance<DeviceMatchState>(this).Debug(ResourceText.GetString(24567));
		}
		// Receivers with an extended header go through the identify and serial checks first, and
		// all others build capabilities right away.
		if (SecondaryState.Context.PrimaryState.Transport.HasExtendedHeader)
		{
			Log.Instance<DeviceMatchState>(this).Debug(ResourceText.GetString(24488));
			SecondaryState.NotifyContextChanged(new ReceiverIdentifyState(), PrimaryState);
			return;
		}
		Log.Instance<DeviceMatchState>(this).Debug(ResourceText.GetString(24386));
		SecondaryState.NotifyContextChanged(new ReceiverCapabilityState(), PrimaryState);
	}
}

/// <summary>
/// Sends NotifyConnected and waits for an ExtendedStatus report that supplies the count
/// SerialCheckState waits for.
/// </summary>
internal sealed class ReceiverIdentifyState : ComponentBase
{
	public override void Enter()
	{
		Log.Instance<ReceiverIdentifyState>(this).Debug(ResourceText.GetString(24337));
		SecondaryState.Context.PrimaryState.PrimaryChannel.MessageReceived += new ProtectedEventHandler<IReceivedMessage>(this.OnMessageReceived);
		if (SecondaryState.Context.PrimaryState.IsEnabled)
		{
			SecondaryState.NotifyCountChanged(5000);
		}
		SecondaryState.NotifyConnected();
	}

	public override void Reset()
	{
		SecondaryState.NotifyClosed();
		SecondaryState.Context.PrimaryState.PrimaryChannel.MessageReceived -= new ProtectedEventHandler<IReceivedMessage>(this.OnMessageReceived);
		Log.Instance<ReceiverIdentifyState>(this).Debug(ResourceText.GetString(24373));
	}

	private void OnMessageReceived(IReceivedMessage message)
	{
		if (message.MessageType != FrameType.ExtendedStatus)
		{
			return;
		}
		StatusFrame2.IStatusPayload payload = (message as StatusFrame2).Payload;
		// PayloadId is cast to the frame type. Report continues below, while Ack and every other
		// value fall through to the shared branch.
		switch ((StatusFrame2.StatusFrameType)payload.PayloadId)
		{
		case StatusFrame2.StatusFrameType.Report:
		{
			StatusFrame2.StatusReportPayload report = payload as StatusFrame2.StatusReportPayload;
			// A Report with any Sequence other than 13 is ignored and leaves this state waiting.
			if (report.Sequence != 13)
			{
				return;
			}
			// The report's Status becomes the target that SerialCheckState compares Mode against.
			SecondaryState.Context.PrimaryState.Flags = report.Status;
			Log.Instance<ReceiverIdentifyState>(this).DebugFormat(ResourceText.GetString(22750), SecondaryState.Context.PrimaryState.Flags);
			SecondaryState.NotifyContextChanged(new SerialCheckState(), PrimaryState);
			return;
		}
		case StatusFrame2.StatusFrameType.Ack:
		default:
			// Flags is cleared and capabilities are built at once, without a serial check.
			SecondaryState.Context.PrimaryState.Flags = 0;
			Log.Instance<ReceiverIdentifyState>(this).Debug(ResourceText.GetString(22754));
			SecondaryState.NotifyContextChanged(new ReceiverCapabilityState(), PrimaryState);
			return;
		}
	}
}

/// <summary>
/// Passes Flags to NotifyByteReceived, then counts Sequence 15 reports until Mode reaches Flags.
/// </summary>
internal sealed class SerialCheckState : ComponentBase
{
	public override void Enter()
	{
		Log.Instance<SerialCheckState>(this).Debug(ResourceText.GetString(22695));
		SecondaryState.Context.PrimaryState.PrimaryChannel.MessageReceived += new ProtectedEventHandler<IReceivedMessage>(this.OnMessageReceived);
		if (SecondaryState.Context.PrimaryState.IsEnabled)
		{
			SecondaryState.NotifyCountChanged(5000);
		}
		SecondaryState.NotifyByteReceived(SecondaryState.Context.PrimaryState.Flags);
	}

	public override void Reset()
	{
		SecondaryState.NotifyClosed();
		SecondaryState.Context.PrimaryState.PrimaryChannel.MessageReceived -= new ProtectedEventHandler<IReceivedMessage>(this.OnMessageReceived);
		Log.Instance<SerialCheckState>(this).Debug(ResourceText.GetString(22603));
	}

	private void OnMessageReceived(IReceivedMessage message)
	{
		if (message.MessageType != FrameType.ExtendedStatus)
		{
			return;
		}
		StatusFrame2.IStatusPayload payload = (message as StatusFrame2).Payload;
		// Only Report payloads with Sequence 15 advance the count, and all other ExtendedStatus
		// frames are ignored.
		if ((StatusFrame2.StatusFrameType)payload.PayloadId != StatusFrame2.StatusFrameType.Report)
		{
			return;
		}
		StatusFrame2.StatusReportPayload report = payload as StatusFrame2.StatusReportPayload;
		if (report.Sequence != 15)
		{
			return;
		}
		// Mode is kept on PrimaryState and is not cleared here, so counting continues from its
		// current value. Starting from 0 with Flags 3, the third qualifying report triggers the
		// transition.
		SecondaryState.Context.PrimaryState.Mode++;
		Log.Instance<SerialCheckState>(this).DebugFormat(ResourceText.GetString(22636), SecondaryState.Context.PrimaryState.Mode, SecondaryState.Context.PrimaryState.Flags);
		// The timestamp is divided by 1e6 only for this log line.
		Log.Instance<SerialCheckState>(this).DebugFormat(ResourceText.GetString(22575), report.Channel, report.Timestamp / 1e6);
		// The transition fires only on the report that makes Mode equal to Flags, and reports
		// before it only add to the count.
		if (SecondaryState.Context.PrimaryState.Mode == SecondaryState.Context.PrimaryState.Flags)
		{
			Log.Instance<SerialCheckState>(this).Debug(ResourceText.GetString(22933));
			SecondaryState.NotifyContextChanged(new ReceiverCapabilityState(), PrimaryState);
		}
	}
}

/// <summary>
/// Sends NotifyIdle and then ignores all messages.
/// </summary>
internal sealed class IdleState : ComponentBase
{
	public override void Enter()
	{
		Log.Instance<IdleState>(this).Debug(ResourceText.GetString(22879));
		SecondaryState.Context.PrimaryState.PrimaryChannel.MessageReceived += new ProtectedEventHandler<IReceivedMessage>(this.OnMessageReceived);
		if (SecondaryState.Context.PrimaryState.IsEnabled)
		{
			SecondaryState.NotifyCountChanged(5000);
		}
		SecondaryState.NotifyIdle();
	}

	public override void Reset()
	{
		SecondaryState.NotifyClosed();
		SecondaryState.Context.PrimaryState.PrimaryChannel.MessageReceived -= new ProtectedEventHandler<IReceivedMessage>(this.OnMessageReceived);
		Log.Instance<IdleState>(this).Debug(ResourceText.GetString(22851));
	}

	/// <summary>
	/// Every message is discarded, so this handler never moves to another state.
	/// </summary>
	private void OnMessageReceived(IReceivedMessage message)
	{
	}
}

/// <summary>
/// Builds the final ReceiverInfo and ReceiverCapabilities from the parsed text reply, the feature
/// set and the stored frames, then reports them through NotifyReceiverInfoReceived.
/// </summary>
internal sealed class ReceiverCapabilityState : ComponentBase
{
	public override void Enter()
	{
		Log.Instance<ReceiverCapabilityState>(this).Debug(ResourceText.GetString(22884));
		// No handler is subscribed here, and the whole result is built synchronously within Enter.
		SecondaryState.NotifyClosed();
		// The cast to byte keeps only the low 8 bits of PortIndex, and that byte is used for both
		// the port lookup and the log.
		byte portIndex = (byte)SecondaryState.Context.PrimaryState.SecondaryChannel.SerialFormat.PortIndex;
		ReceiverFeatures features = SecondaryState.Context.PrimaryState.Transport;
		ReceiverInfo receiverInfo = new ReceiverInfo();
		// With HeaderFormat 0 and HeaderSize 12, ReceiverID becomes 12, and any nonzero
		// HeaderFormat wins instead.
		receiverInfo.ReceiverID = ((features.HeaderFormat != 0) ? features.HeaderFormat : features.HeaderSize);
		receiverInfo.Protocol = ResourceText.GetString(22794);
		receiverInfo.Chipset = ResourceText.GetString(22785);
		receiverInfo.DeviceID = SecondaryState.Context.PrimaryState.SecondaryChannel.ProductName;
		receiverInfo.AlphaBetaFirmware = false;
		receiverInfo.ProductVersion = SecondaryState.Context.PrimaryState.SecondaryChannel.FirmwareVersion;
		// AlphaBetaFirmware is true exactly when a ProtocolVersion exists, and that version
		// becomes ReferenceVersion.
		if (SecondaryState.Context.PrimaryState.SecondaryChannel.ProtocolVersion != null)
		{
			receiverInfo.AlphaBetaFirmware = true;
			receiverInfo.ReferenceVersion = SecondaryState.Context.PrimaryState.SecondaryChannel.ProtocolVersion;
		}
		// CoreVersion defaults to ReferenceVersion and is replaced by LoaderVersion when one is
		// present.
		receiverInfo.CoreVersion = receiverInfo.ReferenceVersion;
		if (SecondaryState.Context.PrimaryState.SecondaryChannel.LoaderVersion != null)
		{
			receiverInfo.CoreVersion = SecondaryState.Context.PrimaryState.SecondaryChannel.LoaderVersion;
		}
		receiverInfo.SerialID = SecondaryState.Context.PrimaryState.SecondaryChannel.Channel;
		ReceiverCapabilities receiverCapabilities = new ReceiverCapabilities();
		receiverCapabilities.PowerLevelCapable = true;
		// Serializer is the StatusReport stored by DeviceMatchState, which every transition into
		// this state in this file passes through first.
		receiverCapabilities.HasSmartBattery = SecondaryState.Context.PrimaryState.Serializer.Data.HasInternalBattery;
		// When the status frame reports active, or no status frame was seen, both antennas are
		// reported. Otherwise exactly one is reported, chosen by the external-antenna flag.
		if (SecondaryState.Context.PrimaryState.Validator == null || SecondaryState.Context.PrimaryState.Validator.Flags.Active)
		{
			receiverCapabilities.HasInternalAntenna = true;
			receiverCapabilities.HasExternalAntenna = true;
		}
		else
		{
			receiverCapabilities.HasExternalAntenna = SecondaryState.Context.PrimaryState.Validator.Flags.ExternalAntennaPresence;
			receiverCapabilities.HasInternalAntenna = !SecondaryState.Context.PrimaryState.Validator.Flags.ExternalAntennaPresence;
		}
		receiverCapabilities.ResetCapable = true;
		receiverCapabilities.ResetRequiresReconnect = true;
		receiverCapabilities.ResetWaitIntervalSecs = 60U;
		receiverCapabilities.ConfigurationCapable = true;
		receiverCapabilities.BluetoothCapable = features.SupportsBluetooth;
		IPortCatalog portCatalog = null;
		// The catalog is looked up by DeviceID first, then by a fixed fallback key. If neither key
		// exists, Enter throws InvalidOperationException and nothing is reported.
		if (!SatelliteIdConverter.PortCatalogs.TryGetValue(receiverInfo.DeviceID, out portCatalog) && !SatelliteIdConverter.PortCatalogs.TryGetValue(ResourceText.GetString(21311), out portCatalog))
		{
			throw new InvalidOperationException();
		}
		ReceiverPort receiverPort = null;
		// FindPorts returns the port list and, through its out parameter, the port currently
		// connected.
		receiverCapabilities.ReceiverPorts = portCatalog.FindPorts(receiverInfo, portIndex, features, out receiverPort);
		receiverCapabilities.ConnectedPort = receiverPort;
		// Assignments after this call replace any value ApplyCapabilities gave the same
		// properties, so the lines below take precedence.
		ReceiverCapabilityMapper.ApplyCapabilities(features, receiverCapabilities);
		// A CapabilityRevision of 999 gives true, while 1000 or more gives false.
		receiverCapabilities.MultiHzPositionsCapable = (features.CapabilityRevision < 1000);
		receiverCapabilities.RTXCapable = features.HasUsbLink;
		receiverCapabilities.SupportedLBand = 0U;
		// The value 2 is OR-ed in only with a network link, and LBandSettingsCapable below is true
		// only in that case.
		if (features.HasNetworkLink)
		{
			receiverCapabilities.SupportedLBand |= 2U;
		}
		receiverCapabilities.InternetRealtimeCapable = true;
		// RTXInternetCapable and DualRTXCapable both mirror RTXCapable, which comes from
		// HasUsbLink.
		receiverCapabilities.RTXInternetCapable = receiverCapabilities.RTXCapable;
		receiverCapabilities.NTRIPInternetCapable = true;
		receiverCapabilities.DirectInternetCapable = true;
		receiverCapabilities.LBandSettingsCapable = (receiverCapabilities.SupportedLBand != 0U);
		receiverCapabilities.DualRTXCapable = receiverCapabilities.RTXCapable;
		// NMEA port configuration also requires the catalog to have a port with corrections output.
		receiverCapabilities.NMEAPortConfigCapable = (features.HasSerialLink && portCatalog.CapablePortCount > 0U);
		receiverCapabilities.InstallOptionCapable = true;
		receiverCapabilities.SystemConfigCapable = true;
		// Reporting happens before the logging below, so the log lines describe values already
		// sent.
		SecondaryState.NotifyReceiverInfoReceived(receiverInfo, receiverCapabilities);
		Log.Instance<ReceiverCapabilityState>(this).Debug(ResourceText.GetString(22843));
		Log.Instance<ReceiverCapabilityState>(this).Debug(ResourceText.GetString(23262));
		Log.Instance<ReceiverCapabilityState>(this).DebugFormat(ResourceText.GetString(23222), receiverInfo.DeviceID);
		Log.Instance<ReceiverCapabilityState>(this).DebugFormat(ResourceText.GetString(23165), receiverInfo.SerialID);
		Log.Instance<ReceiverCapabilityState>(this).DebugFormat(ResourceText.GetString(23048), receiverInfo.Protocol);
		// The port byte is logged as its ZeroBasedReceiverPortID member name, and a value with no
		// matching member prints as its number.
		Log.Instance<ReceiverCapabilityState>(this).DebugFormat(ResourceText.GetString(23511), ((SatelliteIdConverter.ZeroBasedReceiverPortID)portIndex).ToString());
		if (receiverInfo.AlphaBetaFirmware)
		{
			Log.Instance<ReceiverCapabilityState>(this).Debug(ResourceText.GetString(23522));
		}
		else
		{
			Log.Instance<ReceiverCapabilityState>(this).Debug(ResourceText.GetString(23462));
		}
		// Each version is logged only when present, so a missing version produces no line.
		if (receiverInfo.ProductVersion != null)
		{
			Log.Instance<ReceiverCapabilityState>(this).DebugFormat(ResourceText.GetString(23401), receiverInfo.ProductVersion.Value, receiverInfo.ProductVersion.Date.ToString());
		}
		if (receiverInfo.ReferenceVersion != null)
		{
			Log.Instance<ReceiverCapabilityState>(this).DebugFormat(ResourceText.GetString(23346), receiverInfo.ReferenceVersion.Value, receiverInfo.ReferenceVersion.Date.ToString());
		}
		if (receiverInfo.CoreVersion != null)
		{
			Log.Instance<ReceiverCapabilityState>(this).DebugFormat(ResourceText.GetString(17655), receiverInfo.CoreVersion.Value, receiverInfo.CoreVersion.Date.ToString());
		}
		Log.Instance<ReceiverCapabilityState>(this).Debug(ResourceText.GetString(17592));
	}
}

/// <summary>
/// Logs, then hands control to a new InitialState whose Enter spends a retry, so each restart
/// consumes one of MaxRetries.
/// </summary>
internal sealed class RestartState : ComponentBase
{
	public override void Enter()
	{
		Log.Instance<RestartState>(this).Debug(ResourceText.GetString(17424));
		Log.Instance<RestartState>(this).Debug(ResourceText.GetString(17456));
		SecondaryState.NotifyContextChanged(new InitialState(), PrimaryState);
	}
}

/// <summary>
/// Signals completion through NotifyCompleted and subscribes to nothing, so no later message
/// changes state from here.
/// </summary>
internal sealed class FailedState : ComponentBase
{
	public override void Enter()
	{
		Log.Instance<FailedState>(this).Debug(ResourceText.GetString(17873));
		SecondaryState.NotifyCompleted();
		Log.Instance<FailedState>(this).Debug(ResourceText.GetString(17909));
	}
}
