/*
 * Recognises the receiver during device detection. OnStart sends a PingFrame when the connection
 * can send. Incoming data passes through a single DataReceivedConverter that shares a
 * ConverterContext with this class. Each text message that arrives is parsed by ReceiverInfo2 into
 * an IDeviceInfo, which is published through Recognised. NotSupported discards its handlers, so
 * subscribing to it has no effect.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.Device.Framework.Basic;
using Brimeto.PacificBay.GNSS.System.Core;
using Brimeto.PacificBay.GNSS.System.DeviceDetection;

#region Internal Classes

internal sealed class ReceiverRecogniser : DeviceRecogniserBase
{
#region Fields
private ReadOnlyCollection<IBasicInputConverter> inputConverters;
private ProtectedEventHandler<IDeviceInfo> recognised;
private ConverterContext context = new ConverterContext();
private List<IBasicInputConverter> converters = new List<IBasicInputConverter>();

#endregion Fields

#region Protocol Members

    #region Events

    /// <summary>
    /// Lock-free subscribe: if another thread changed the field between the read and the
    /// CompareExchange, the loop retries with the newer delegate.
    /// </summary>
    public override event ProtectedEventHandler<IDeviceInfo> Recognised {
        add {
            ProtectedEventHandler<IDeviceInfo> handler = this.recognised;
            ProtectedEventHandler<IDeviceInfo> handler2;
            do {
                handler2 = handler;
                handler = Interlocked.CompareExchange<ProtectedEventHandler<IDeviceInfo>>(ref this.recognised, (ProtectedEventHandler<IDeviceInfo>) Delegate.Combine(handler2, value), handler);
            }
            while (handler2 != handler);
        }
        remove {
            ProtectedEventHandler<IDeviceInfo> handler = this.recognised;
            ProtectedEventHandler<IDeviceInfo> handler2;
            do {
                handler2 = handler;
                handler = Interlocked.CompareExchange<ProtectedEventHandler<IDeviceInfo>>(ref this.recognised, (ProtectedEventHandler<IDeviceInfo>) Delegate.Remove(handler2, value), handler);
            }
            while (handler2 != handler);
        }
    }

    /// <summary>
    /// Both accessors ignore the handler, so nothing is stored and nothing is ever invoked.
    /// </summary>
    public override event ProtectedEventHandler<IDeviceInfo> NotSupported {
        add {
        }
        remove {
        }
    }
#endregion Events
#endregion Protocol Members
#region Constructors

    public ReceiverRecogniser() {
        this.Description = ResourceText.GetString(22794);
        this.MinAttemptTimeMS = 5000;
        this.converters.Add(new DataReceivedConverter(this.context));
        // The read-only collection wraps the converters list itself, so anything added to that
        // list later would appear through InputConverters.
        this.inputConverters = new ReadOnlyCollection<IBasicInputConverter>(this.converters);
    }

#endregion Constructors

#region Properties

    public override ReadOnlyCollection<IBasicInputConverter> InputConverters {
        get {
            return this.inputConverters;
        }
    }

#endregion Properties

#region Methods

    public override void OnStart() {
        // Without a send-capable connection no ping goes out, and recognition then depends on text
        // arriving unprompted.
        if (!base.Connection.CanSendData) {
            return;
        }
        base.SendData(new PingFrame());
    }

    protected override void OnBasicDataReceived(IBasicReceivedData data) {
        // Anything that is not an IReceivedMessage of type Text is ignored.
        if (data is IReceivedMessage message) {
            if (message.MessageType == FrameType.Text) {
                // The cast assumes every text-typed message is a TextMessage; any other
                // implementation would throw here.
                ReceiverInfo2 info = new ReceiverInfo2(((TextMessage) data).Text);
                IDeviceInfo deviceInfo = new DeviceInfo();
                deviceInfo.Protocol = ResourceText.GetString(22794);
                deviceInfo.Chipset = ResourceText.GetString(22785);
                deviceInfo.DeviceID = info.ProductName;
                deviceInfo.AlphaBetaFirmware = false;
                deviceInfo.ProductVersion = info.FirmwareVersion;
                // A protocol version marks the firmware as alpha or beta and becomes the reference
                // version. Without one the flag stays false.
                if (info.ProtocolVersion != null) {
                    deviceInfo.AlphaBetaFirmware = true;
                    deviceInfo.ReferenceVersion = info.ProtocolVersion;
                }
                if (info.LoaderVersion != null) {
                    deviceInfo.CoreVersion = info.LoaderVersion;
                }
                deviceInfo.SerialID = info.Channel;
                this.recognised.Publish(deviceInfo);
            }
        }
    }

#endregion Methods
}

#endregion Internal Classes
