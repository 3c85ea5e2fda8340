/// <summary>
/// Wrapper DCOL object that gives easier access
/// to some DCOL object properties
/// </summary>
internal sealed class ReceiverFeatures
{
    /// <summary>
    /// Gets the header format.
    /// </summary>
    public byte HeaderFormat { get { return Header.Reading33; } }

    /// <summary>
    /// Gets the header size.
    /// </summary>
    public ushort HeaderSize { get { return Header.Crc; } }

    /// <summary>
    /// Gets the generation level.
    /// </summary>
    public byte GenerationLevel { get { return Header.Reading3; } }

    /// <summary>
    /// Gets a value indicating whether an extended header is present.
    /// </summary>
    public bool HasExtendedHeader { get { return (Header.Reading34 & 0x2) == 0x2; } }

    /// <summary>
    /// Gets a value indicating whether a serial link is present.
    /// </summary>
    public bool HasSerialLink { get { return Header.Reading13 == 1; } }

    /// <summary>
    /// Gets the capability revision.
    /// </summary>
    public short CapabilityRevision { get { return Capabilities.Trailer; } }

    /// <summary>
    /// Gets a value indicating whether RTK base operation is supported.
    /// </summary>
    public bool SupportsRtkBase { get { return (Capabilities.Samples[0] & 128) == 128; } }

    /// <summary>
    /// Gets a value indicating whether Bluetooth is supported.
    /// </summary>
    public bool SupportsBluetooth { get { return (Capabilities.Samples[0] & 0x40000) == 0x40000; } }

    /// <summary>
    /// Gets a value indicating whether the legacy mode is missing.
    /// </summary>
    public bool LacksLegacyMode { get { return (Capabilities.Samples[0] & 0x8000) != 0x8000; } }

    /// <summary>
    /// Gets a value indicating whether the full tier is supported.
    /// </summary>
    public bool SupportsFullTier { get { return (Capabilities.Samples[0] & 0x20000000) == 0x20000000; } }

    /// <summary>
    /// Gets a value indicating whether the L5 auxiliary is supported.
    /// </summary>
    public bool SupportsL5Auxiliary { get { return (Capabilities.Samples[1] & 0x800) == 0x800; } }

    /// <summary>
    /// Gets a value indicating whether multiple frequencies are missing.
    /// </summary>
    public bool LacksMultiFrequency { get { return (Capabilities.Samples[1] & 0x1000) != 0x1000; } }

    /// <summary>
    /// Gets a value indicating whether the L2 band is present.
    /// </summary>
    public bool HasL2Band { get { return (Capabilities.Samples[1] & 0x1) == 0x1; } }

    /// <summary>
    /// Gets a value indicating whether the L5 band is present.
    /// </summary>
    public bool HasL5Band { get { return (Capabilities.Samples[1] & 0x800000) == 0x800000; } }

    /// <summary>
    /// Gets a value indicating whether the L1C band is present.
    /// </summary>
    public bool HasL1cBand { get { return (Capabilities.Samples[1] & 0x100000) == 0x100000; } }

    /// <summary>
    /// Gets a value indicating whether SBAS is supported.
    /// </summary>
    public bool HasSbasSupport { get { return (Capabilities.Samples[2] & 0x4) == 0x4; } }

    /// <summary>
    /// Gets a value indicating whether a USB link is present.
    /// </summary>
    public bool HasUsbLink { get { return (Capabilities.Reserved2 & 0x8) == 0x8; } }

    /// <summary>
    /// Gets a value indicating whether a network link is present.
    /// </summary>
    public bool HasNetworkLink { get { return (Capabilities.Reserved2 & 0x10) == 0x10; } }

    /// <summary>
    /// Gets the serial port offset.
    /// </summary>
    public ushort SerialPortOffset { get { return PortData.Register15; } }

    /// <summary>
    /// Gets the USB port offset.
    /// </summary>
    public ushort UsbPortOffset { get { return PortData.Register05; } }

    /// <summary>
    /// Gets the Bluetooth port offset.
    /// </summary>
    public ushort BluetoothPortOffset { get { return PortData.Register02; } }

    /// <summary>
    /// Gets the network port offset.
    /// </summary>
    public ushort NetworkPortOffset { get { return PortData.Register06; } }

    /// <summary>
    /// Gets the serial port count.
    /// </summary>
    public ushort SerialPortCount { get { return PortData.Register04; } }

    /// <summary>
    /// Gets the USB port count.
    /// </summary>
    public ushort UsbPortCount { get { return PortData.Register07; } }

    /// <summary>
    /// Gets the Bluetooth port count.
    /// </summary>
    public ushort BluetoothPortCount { get { return PortData.Register03; } }

    /// <summary>
    /// Gets the network port count.
    /// </summary>
    public ushort NetworkPortCount { get { return PortData.Register09; } }

    /// <summary>
    /// Gets the RTK port count.
    /// </summary>
    public ushort RtkPortCount { get { return PortData.Register10; } }

    /// <summary>
    /// Gets the first port mask.
    /// </summary>
    public ushort PortMaskA { get { return PortData.Register11; } }

    /// <summary>
    /// Gets the second port mask.
    /// </summary>
    public ushort PortMaskB { get { return PortData.Register12; } }

    /// <summary>
    /// Gets the third port mask.
    /// </summary>
    public ushort PortMaskC { get { return PortData.Register13; } }

    /// <summary>
    /// Gets the fourth port mask.
    /// </summary>
    public ushort PortMaskD { get { return PortData.Register14; } }

    /// <summary>
    /// Gets the readonly composition.
    /// </summary>
    /// <value>
    /// The readonly holding the mapping of DCOL request and corresponding DCOL
    /// response which has been collected for a connected GNSS device so far.
    /// </value>
    public System.Collections.ObjectModel.ReadOnlyDictionary<FrameParser2.FrameKind, FrameParser2.IFrameBody> PortTable { get; private set; }
    /// <summary>
    /// Gets the header frame.
    /// </summary>
    public FrameParser2.StandardFrame Header { get; private set; }
    /// <summary>
    /// Gets the capabilities frame.
    /// </summary>
    public FrameParser2.ExtendedFrame Capabilities { get; private set; }
    /// <summary>
    /// Gets the port data frame.
    /// </summary>
    public FrameParser2.SummaryFrame PortData { get; private set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="ReceiverFeatures"/> class.
    /// </summary>
    /// <param name="collection">The collection.</param>
    public ReceiverFeatures(System.Collections.ObjectModel.ReadOnlyDictionary<FrameParser2.FrameKind, FrameParser2.IFrameBody> collection)
    {
        // Every property of this class reads one of the three frames, so an instance built this
        // way can answer all of them.
        PortTable = collection;
        // The dictionary indexer throws KeyNotFoundException if any of the three frame kinds is
        // missing, so the collection must hold all three before construction.
        Header = (FrameParser2.StandardFrame)PortTable[FrameParser2.FrameKind.Standard];
        Capabilities = (FrameParser2.ExtendedFrame)PortTable[FrameParser2.FrameKind.Extended];
        // The casts throw InvalidCastException if a key maps to a body of another frame type.
        PortData = (FrameParser2.SummaryFrame)PortTable[FrameParser2.FrameKind.Summary];
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ReceiverFeatures"/> class.
    /// </summary>
    /// <param name="obj">The obj.</param>
    public ReceiverFeatures(FrameParser2.StandardFrame obj)
    {
        // Only the header-based properties work on an instance built this way; reading capability
        // or port properties throws NullReferenceException because the other frames stay null.
        Header = obj;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ReceiverFeatures"/> class.
    /// </summary>
    /// <param name="obj">The obj.</param>
    public ReceiverFeatures(FrameParser2.ExtendedFrame obj)
    {
        // Only the capability properties work here; header and port properties dereference frames
        // that stay null.
        Capabilities = obj;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ReceiverFeatures"/> class.
    /// </summary>
    /// <param name="obj">The obj.</param>
    public ReceiverFeatures(FrameParser2.SummaryFrame obj)
    {
        // Only the port offset, count and mask properties work here; header and capability
        // properties dereference frames that stay null.
        PortData = obj;
    }
}
