/*
 * Turns a byte stream into typed messages. FrameAssembler is fed one byte at a time and collects
 * an ID byte, a length byte and that many payload bytes, then completes the frame. Each
 * ReceivedFrame subclass takes an assembled frame and checks that its ID matches the subclass's
 * capability. It then moves the read position past the two prefix bytes and reads its payload
 * fields in a fixed order. FrameInputConverter receives the resulting messages through its base
 * class and factory, and republishes the valid ones on its own event.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Brimeto.Logging;
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.Core.Framing;
using Brimeto.PacificBay.Device.Framework.Basic;
using Brimeto.PacificBay.Device.Framework.Frame;

// BEGIN INTERNAL TYPES //

/// <summary>
/// Input converter of assembled frames to received data
/// </summary>
internal sealed class FrameInputConverter
   : BasicInputConverter<FrameAssembler, ICapabilityReceivedMessage>
{
    /// <summary>
    /// Raised only for messages that are non-null and report IsValid, after the base class has
    /// handled them.
    /// </summary>
    public event ProtectedEventHandler<ICapabilityReceivedMessage> DataPublished;

    // constructors ................................

    public FrameInputConverter(IBasicReceivedDataFactory<FrameAssembler, ICapabilityReceivedMessage> factory) : base(factory)
    {
    }

    // event handlers ................................

    protected override void OnDataReceived(ICapabilityReceivedMessage data)
    {
        // The base handling runs first for every message, including null or invalid ones; the
        // filter below only limits what is republished.
        base.OnDataReceived(data);

        if (data != null && data.IsValid)
        {
            DataPublished.Publish(data);
        }
    }
}

/// <summary>
/// Base of the data parsed from a received frame
/// </summary>
internal abstract class ReceivedFrame
    : BaseMessage, ICapabilityReceivedMessage
{
    // constants ................................

    private const int MsgTypeIndex = 0x02;

    // properties ................................

    public ReceiverCapability FrameKind { get; private set; }

    // constructors ................................

    public ReceivedFrame(IFrameBuilder2 frame, ReceiverCapability frameKind)
    {
        FrameKind = frameKind;

        // Both checks throw out of the base constructor before a derived constructor's try block
        // starts, so the derived catch blocks never see these errors and no frame object is
        // created.
        if (!frame.IsValid)
        {
            throw new Exception("The received frame is not valid.");
        }

        if (frame.ID != (int)FrameKind)
        {
            throw new Exception("The received frame ID does not match the expected frame kind.");
        }

        // Moves the read position to offset 2, past the ID and length bytes that FrameAssembler
        // stores ahead of the payload, so the first FrameAccessor read in a subclass gets the
        // first payload byte.
        frame.Index = MsgTypeIndex;
    }

    protected ReceivedFrame(ReceivedFrame source)
        : base(source)
    {
        if (source == null)
        {
            throw new ArgumentNullException(nameof(source));
        }

        FrameKind = source.FrameKind;
    }
}

/// <summary>
/// Frame that is assembled byte by byte from an ID, a length and a payload
/// </summary>
internal class FrameAssembler : FrameReceivedDataBase, IFrameBuilder2
{
    // constants ................................

    public const int ByteOrderCode = 2;
    public const int LengthFieldSize = 2;
    /// <summary>
    /// Compared against Count, which includes the two prefix bytes, not against the payload length
    /// alone.
    /// </summary>
    public const int MaxPayloadSize = 253;
    /// <summary>
    /// The ID byte plus the length byte; Build subtracts this from Count to get the number of
    /// payload bytes received so far.
    /// </summary>
    public const int PrefixSize = 2;

    /// <summary>
    /// Starts as Sync, the enum's default value, so a new assembler treats its first byte as an ID.
    /// </summary>
    private ParseState _stateManager;

    private enum ParseState
    {
        Sync,
        Length,
        Payload,
    };


    /// <summary>
    /// Initializes a new instance of the FrameAssembler
    /// </summary>
    public FrameAssembler()
        : base((ByteOrderType)ByteOrderCode)
    {

    }

    /// <summary>
    /// Appends a byte of valid data
    /// </summary>
    public override FrameReceivedState Build(byte data)
    {
        // Stays ValidData unless the byte forces a resync, so the caller keeps feeding bytes
        // until the frame completes.
        var result = FrameReceivedState.ValidData;

        // Example: bytes 05 03 AA BB CC. 05 is taken as the ID (Count 1) and 03 as the length
        // (Count 2). AA makes Count 3, and 3 - 2 = 1 is not 3. After CC, Count is 5 and 5 - 2 = 3,
        // so the frame completes and the state returns to Sync.
        switch( _stateManager)
        {
            case ParseState.Sync:
                // CheckState only logs, so a Count mismatch here does not stop the byte from being
                // processed.
                CheckState(0 == Count, $"{nameof(_stateManager)} should be Sync with no data");

                // Any nonzero byte is accepted as an ID. A zero byte is dropped: the state stays
                // Sync and the result is InvalidData, so the caller can skip bytes until a nonzero
                // one arrives.
                if (data >= 0x01)
                {
                    ID = data;
                    Add(data);
                    _stateManager = ParseState.Length;
                    break;
                }
                else
                {
                    Reset();
                    result = FrameReceivedState.InvalidData;
                }
                break;

            case ParseState.Length:
                CheckState(Count != 0, $"Count should be more than 0, is {Count}");
                Add(data);
                // The length byte counts payload bytes only; the prefix is accounted for by
                // PrefixSize in the completion test.
                PayloadLength = data;
                _stateManager = ParseState.Payload;
                break;

            case ParseState.Payload:
                CheckState(Count != 0, $"Count should be more than 0, is {Count}");
                // This runs before the byte is added, so the last byte of a length L frame arrives
                // when Count is L + 1. Lengths up to 252 can complete; with 253 to 255 this check
                // trips first and the partial frame is reset.
                if (Count > MaxPayloadSize)
                {
                    Reset();
                    result = FrameReceivedState.InvalidData;
                    Log.Instance<FrameAssembler>(this).Error($"DCOL TransmitDecoder Error - Count > MaxLength: Frame.Reset()");
                    _stateManager = ParseState.Sync;
                    break;
                }

                Add(data);

                // Completion is tested only after a payload byte has been added.
                if (Count - PrefixSize == PayloadLength)
                {
                    Complete();
                    _stateManager = ParseState.Sync;
                }
                break;

            // Reached only if _stateManager holds a value outside the three states.
            default:
                result = FrameReceivedState.InvalidData;
                CheckState(false, "ERROR - invalid detection approach");
                break;
        };

        return result;
    }
    /// <summary>
    /// Checks that the condition is true; if it's not and frames have already been completed, logs the fact in debug
    /// </summary>
    /// <param name="condition">The condition that must be true</param>
    /// <param name="logMsgIfFalse">The message logged if the condition is false</param>
    protected void CheckState(bool condition, string logMsgIfFalse)
    {
        // The loop body runs at most once. It logs only when the condition is false and at least
        // one frame has already been completed. It never throws and never changes Build's result.
        bool conditionPassed = condition;
        while (!conditionPassed)
        {
            if (CompletedFramesCount == 0)
            {
                break;
            }
            Log.Instance<FrameAssembler>(this).Debug($"DCOL TransmitDecoder Frame Counts are Not Equal: {logMsgIfFalse}");
            break;
        }
    }
 }

/// <summary>
/// Frame holding a list of entries of four values each
/// </summary>
internal sealed class EntryListFrame
    : ReceivedFrame
{
    /// <summary>
    /// Byte mask selection
    /// </summary>
    [Flags]
    public enum StatusFlags : byte
    {
        Bit1 = 0x01,
        Bit2 = 0x02,
        Bit4 = 0x04,
        Bit8 = 0x08,
        Bit16 = 0x10,
        Bit32 = 0x20,
        Bit64 = 0x40,
        Bit128 = 0x80,
    }

    /// <summary>
    /// Byte mask selection
    /// </summary>
    [Flags]
    public enum ModeFlags : byte
    {
        /// <summary>
        /// Names in different groups share the same values, for example Alpha1, Beta1, Gamma1,
        /// Delta1 and Epsilon1 are all 0x01, so a value alone does not tell which group it belongs
        /// to.
        /// </summary>
        Alpha1 = 0x01,
        Alpha2 = 0x02,
        Alpha4 = 0x04,
        Alpha8 = 0x08,
        Beta1 = 0x01,
        Beta2 = 0x02,
        Beta4 = 0x04,
        Beta8 = 0x08,
        Gamma1 = 0x01,
        Gamma2 = 0x02,
        Gamma4 = 0x04,
        Gamma8 = 0x08,
        Delta1 = 0x01,
        Delta2 = 0x02,
        Delta4 = 0x04,
        Delta8 = 0x08,
        Delta16 = 0x10,
        Delta32 = 0x20,
        Epsilon1 = 0x01,
        Epsilon2 = 0x02,
        Epsilon4 = 0x04,
    }

    // properties ................................

    public ReadOnlyCollection<ValueQuad> Records { get; private set; }

    private List<ValueQuad> _localOverview;

    // constructors ................................

    public EntryListFrame(IFrameBuilder2 frame)
        : base(frame, ReceiverCapability.EntryList)
    {
        try
        {
            // The payload is a count byte followed by that many four-byte entries; a count of 0
            // gives an empty Records list.
            var satelliteCount = FrameAccessor.GetValue(frame);

            _localOverview = new List<ValueQuad>();

            ValueQuad _localSatelliteVisibility = null;
            // C# evaluates arguments left to right, so the four fields take consecutive bytes in
            // declaration order.
            for (int i = 0; i < satelliteCount; i++)
            {                    
                _localSatelliteVisibility = new ValueQuad(
                    FrameAccessor.GetValue(frame),
                    FrameAccessor.GetValue(frame),
                    FrameAccessor.GetValue(frame),
                    FrameAccessor.GetValue(frame)
                 );
                _localOverview.Add(_localSatelliteVisibility);

            }
            // The read-only collection wraps _localOverview rather than copying it.
            Records = new ReadOnlyCollection<ValueQuad>(_localOverview);

            SetTimestamp(frame.Timestamp);

            Log.Instance<EntryListFrame>(this).DebugFormat("Analyzed SatelliteVisibility with {0} satellites.", satelliteCount);
        }
        catch (Exception e)
        {
            // A failed read is logged and swallowed. The object is still created, with Records
            // left null and the timestamp not set.
            Log.Instance<EntryListFrame>(this).Error(e.Message, e);
        }
    }

    /// <summary>
    /// Entry of four byte values
    /// </summary>
    public sealed class ValueQuad
    {
        /// <summary>
        /// Holds four consecutive payload bytes in the order they were read.
        /// </summary>
        public ValueQuad(byte first, byte second, byte third, byte fourth)
        {
            First = first;
            Second = second;
            Third = third;
            Fourth = fourth;
        }

        public byte First { get; private set; }

        public byte Second { get; private set; }

        public byte Third { get; private set; }

        public byte Fourth { get; private set; }
    }
}

/// <summary>
/// Frame holding a list of records
/// </summary>
internal sealed class RecordListFrame
    : ReceivedFrame
{
    /// <summary>
    /// Byte mask selection
    /// </summary>
    [Flags]
    public enum RecordFlags : byte
    {
        Bit1 = 0x01,
        Bit2 = 0x02,
        Bit4 = 0x04,
        Bit8 = 0x08,
        Bit16 = 0x10,
        Bit32 = 0x20,
        Bit64 = 0x40,
        Bit128 = 0x80,
    }

    /// <summary>
    /// Byte mask selection
    /// </summary>
    [Flags]
    public enum RecordOptions : byte
    {
        /// <summary>
        /// As in EntryListFrame, the groups reuse the same values.
        /// </summary>
        Low1 = 0x01,
        Low2 = 0x02,
        Low4 = 0x04,
        Low8 = 0x08,
        Mid1 = 0x01,
        Mid2 = 0x02,
        Mid4 = 0x04,
        Mid8 = 0x08,
        High1 = 0x01,
        High2 = 0x02,
        High4 = 0x04,
        High8 = 0x08,
        Top1 = 0x01,
        Top2 = 0x02,
        Top4 = 0x04,
        Top8 = 0x08,
        Top16 = 0x10,
        Top32 = 0x20,
        Last1 = 0x01,
        Last2 = 0x02,
        Last4 = 0x04,
    }

    // properties ................................

    public ReadOnlyCollection<RecordEntry> Entries { get; private set; }

    private List<RecordEntry> _localOverview;

    // constructors ................................

    public RecordListFrame(IFrameBuilder2 frame)
        : base(frame, ReceiverCapability.RecordList)
    {
        try
        {
            // The payload is a count byte followed by that many entries of ten bytes each: four
            // bytes, a signed byte, a two-byte unsigned value and three more bytes.
            var satelliteCount = FrameAccessor.GetValue(frame);

            _localOverview = new List<RecordEntry>();

            RecordEntry _localSatelliteCounts = null;
            for (int i = 0; i < satelliteCount; i++)
            {
                _localSatelliteCounts = new RecordEntry(
                    FrameAccessor.GetValue(frame),
                    FrameAccessor.GetValue(frame),
                    FrameAccessor.GetValue(frame),
                    FrameAccessor.GetValue(frame),
                    FrameAccessor.GetSByteValue(frame),
                    FrameAccessor.GetUInt16Value(frame),
                    FrameAccessor.GetValue(frame),
                    FrameAccessor.GetValue(frame),
                    FrameAccessor.GetValue(frame)
                );
                _localOverview.Add(_localSatelliteCounts);
            }

            // If any entry read throws, this line is skipped and Entries stays null.
            Entries = new ReadOnlyCollection<RecordEntry>(_localOverview);

            SetTimestamp(frame.Timestamp);

            Log.Instance<RecordListFrame>(this).DebugFormat("Analyzed SatelliteCounts with {0} satellite overviews.", satelliteCount);
        }
        catch (Exception e)
        {
            Log.Instance<RecordListFrame>(this).Error(e.Message, e);
        }
    }

    /// <summary>
    /// Record of the list
    /// </summary>
    public sealed class RecordEntry
    {
        /// <summary>
        /// The parameter order matches the read order in RecordListFrame and ItemBlockFrame, so
        /// reordering the parameters changes which payload bytes land in which property.
        /// </summary>
        public RecordEntry(byte first, byte second, byte third, byte fourth, sbyte signed, ushort word, byte fifth, byte sixth, byte seventh)
        {
            First = first;
            Second = second;
            Third = third;
            Fourth = fourth;
            Signed = signed;
            Word = word;
            Fifth = fifth;
            Sixth = sixth;
            Seventh = seventh;
        }

        public byte First { get; private set; }

        public byte Second { get; private set; }

        public byte Third { get; private set; }

        public byte Fourth { get; private set; }

        public sbyte Signed { get; private set; }

        public ushort Word { get; private set; }

        public byte Fifth { get; private set; }

        public byte Sixth { get; private set; }

        public byte Seventh { get; private set; }
    }
}

/// <summary>
/// Frame holding a tagged block of items
/// </summary>
internal sealed class ItemBlockFrame
    : ReceivedFrame
{
    /// <summary>
    /// Byte mask selection
    /// </summary>
    [Flags]
    public enum BlockFlags : byte
    {
        Bit1 = 0x01,
        Bit2 = 0x02,
        Bit4 = 0x04,
        Bit8 = 0x08,
        Bit16 = 0x10,
        Bit32 = 0x20,
        Bit64 = 0x40,
        Bit128 = 0x80,
    }

    /// <summary>
    /// Byte mask selection
    /// </summary>
    [Flags]
    public enum BlockOptions : byte
    {
        Low1 = 0x01,
        Low2 = 0x02,
        Low4 = 0x04,
        Low8 = 0x08,
        Mid1 = 0x01,
        Mid2 = 0x02,
        Mid4 = 0x04,
        Mid8 = 0x08,
        High1 = 0x01,
        High2 = 0x02,
        High4 = 0x04,
        High8 = 0x08,
        Top1 = 0x01,
        Top2 = 0x02,
        Top4 = 0x04,
        Top8 = 0x08,
        Top16 = 0x10,
        Top32 = 0x20,
        Last1 = 0x01,
        Last2 = 0x02,
        Last4 = 0x04,
    }

    // properties ................................

    public ItemBlock Block { get; private set; }

    private List<ItemEntry> _localItems;

    // constructors ................................

    public ItemBlockFrame(IFrameBuilder2 frame)
        : base(frame, ReceiverCapability.ItemBlock)
    {
        try
        {
            // The first payload byte is read only to advance the position; its value is discarded.
            FrameAccessor.GetValue(frame);
            var blockTag = FrameAccessor.GetValue(frame);
            // The third payload byte gives the number of ten-byte items that follow.
            var itemCount = FrameAccessor.GetValue(frame);

            _localItems = new List<ItemEntry>();

            ItemEntry _localItem = null;
            for (int i = 0; i < itemCount; i++)
            {
                _localItem = new ItemEntry(
                    FrameAccessor.GetValue(frame),
                    FrameAccessor.GetValue(frame),
                    FrameAccessor.GetValue(frame),
                    FrameAccessor.GetValue(frame),
                    FrameAccessor.GetSByteValue(frame),
                    FrameAccessor.GetUInt16Value(frame),
                    FrameAccessor.GetValue(frame),
                    FrameAccessor.GetValue(frame),
                    FrameAccessor.GetValue(frame)
                );
                _localItems.Add(_localItem);
            }

            // The struct is filled in fully and then assigned, so if a read throws, Block keeps
            // its default value with a null Items collection.
            var block = new ItemBlock();
            block.Tag = blockTag;
            block.Items = new ReadOnlyCollection<ItemEntry>(_localItems);
            Block = block;

            SetTimestamp(frame.Timestamp);

            Log.Instance<ItemBlockFrame>(this).DebugFormat("Analyzed DOP Values", itemCount);
        }
        catch (Exception e)
        {
            // Errors are logged and swallowed, as in the other frame types, and the frame is still
            // constructed.
            Log.Instance<ItemBlockFrame>(this).Error(e.Message, e);
        }
    }

    /// <summary>
    /// Item of the block
    /// </summary>
    public sealed class ItemEntry
    {
        public ItemEntry(byte first, byte second, byte third, byte fourth, sbyte signed, ushort word, byte fifth, byte sixth, byte seventh)
        {
            First = first;
            Second = second;
            Third = third;
            Fourth = fourth;
            Signed = signed;
            Word = word;
            Fifth = fifth;
            Sixth = sixth;
            Seventh = seventh;
        }

        public byte First { get; private set; }

        public byte Second { get; private set; }

        public byte Third { get; private set; }

        public byte Fourth { get; private set; }

        public sbyte Signed { get; private set; }

        public ushort Word { get; private set; }

        public byte Fifth { get; private set; }

        public byte Sixth { get; private set; }

        public byte Seventh { get; private set; }
    }

    /// <summary>
    /// Tagged block of items
    /// </summary>
    public struct ItemBlock
    {
        /// <summary>
        /// Set from the second payload byte.
        /// </summary>
        public byte Tag { get; set; }

        public ReadOnlyCollection<ItemEntry> Items { get; set; }
    }
}

/// <summary>
/// Frame holding a measurement
/// </summary>
internal sealed class MeasurementFrame
    : ReceivedFrame
{
    // properties ................................

    public MeasurementData Measurement { get; private set; }

    // constructors ................................

    public MeasurementFrame(IFrameBuilder2 frame)
        : base(frame, ReceiverCapability.Measurement)
    {
        try
        {
            // Reads nine bytes in order: a four-byte unsigned value, two two-byte unsigned values
            // and one status byte.
            var measurement = new MeasurementData();

            measurement.Serial = FrameAccessor.GetUInt32Value(frame);
            measurement.Major = FrameAccessor.GetUInt16Value(frame);
            measurement.Minor = FrameAccessor.GetUInt16Value(frame);
            measurement.Status = FrameAccessor.GetValue(frame);

            Measurement = measurement;

            SetTimestamp(frame.Timestamp);

            Log.Instance<MeasurementFrame>(this).DebugFormat("Analyzed Time Values: Week: {0}, GpsSecOfWeek: {1}", measurement.Major, measurement.Serial, measurement.Minor);
        }
        catch (Exception e)
        {
            // On a read failure, Measurement keeps its default value, with every field zero.
            Log.Instance<MeasurementFrame>(this).Error(e.Message, e);
        }
    }

    /// <summary>
    /// Measurement values
    /// </summary>
    public struct MeasurementData
    {
        public uint Serial { get; set; }

        public ushort Major { get; set; }

        public ushort Minor { get; set; }

        public byte Status { get; set; }
    }
}

/// <summary>
/// Frame holding a reading
/// </summary>
internal sealed class ReadingFrame
    : ReceivedFrame
{
    // properties ................................

    public ReadingData Reading { get; private set; }

    // constructors ................................

    public ReadingFrame(IFrameBuilder2 frame)
        : base(frame, ReceiverCapability.Reading)
    {
        try
        {
            var reading = new ReadingData();

            // Reads one channel byte followed by two doubles, Minimum first and then Maximum.
            reading.Channel = FrameAccessor.GetValue(frame);
            reading.Minimum = FrameAccessor.GetDoubleValue(frame);
            reading.Maximum = FrameAccessor.GetDoubleValue(frame);

            Reading = reading;

            SetTimestamp(frame.Timestamp);

            Log.Instance<ReadingFrame>(this).DebugFormat("Analyzed reading values: {0} to {1}", reading.Minimum, reading.Maximum);
        }
        catch (Exception e)
        {
            // On failure, Reading keeps its default value: channel 0 and both limits 0.0.
            Log.Instance<ReadingFrame>(this).Error(e.Message, e);
        }
    }

    /// <summary>
    /// Reading values
    /// </summary>
    public struct ReadingData
    {
        public byte Channel { get; set; }

        public double Minimum { get; set; }

        public double Maximum { get; set; }
    }
}

// END INTERNAL TYPES //
