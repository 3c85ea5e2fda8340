/*
 * Decodes one received frame into a typed payload record. The constructor reads a one-byte
 * sub-message ID and uses it to choose one of three layout readers. It stores the record that
 * reader returns in Payload and then copies the buffer's timestamp. The Standard and Extended
 * readers consume fields one after another from the read position left after the ID byte, while
 * the Summary reader seeks to fixed offsets from the payload start. Each reader logs and returns
 * null on failure, and a null result leaves Payload unset and skips the timestamp.
 */
using System;
using System.Collections.ObjectModel;
using Brimeto.Logging;
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.Core.Framing;
using Brimeto.PacificBay.Device.Framework.Frame;

/// <summary>
/// Each instance parses exactly one buffer, inside its constructor; nothing re-parses later, so
/// Payload and the timestamp are settled once construction ends.
/// </summary>
internal sealed class FrameParser2 : DcolReceivedDataBase
{
    /// <summary>
    /// Null when the sub-ID is 0x5D or above, when a layout reader failed, or when reading the ID
    /// itself threw. Consumers need to check it and switch on its Kind before casting to a concrete
    /// record.
    /// </summary>
    public IFrameBody Payload { get; private set; }

    /// <summary>
    /// The base constructor runs outside the try block, so a failure there propagates to the
    /// caller, while every later failure is only logged.
    /// </summary>
    public FrameParser2(FrameBuffer rawdcol)
        : base(rawdcol, (FrameType)75)
    {
        try
        {
            byte subMessageId = 0;
            // Consumes the ID byte and so moves the read position; the Standard and Extended
            // readers start right after it.
            FrameAccessor.GetValue(rawdcol, out subMessageId);

            IFrameBody definition = null;

            // Sub-IDs 0 through 0x5A use the Standard layout (0 by its case, the rest by the
            // default branch), 0x5B uses Extended, 0x5C uses Summary, and 0x5D through 0xFF
            // produce no payload. For example, 0x20 falls to default, passes the < 0x5B test and
            // is parsed as Standard with Header = 0x20.
            switch ((FrameKind)subMessageId)
            {
                case FrameKind.Standard:
                    definition = SopKepler(rawdcol, subMessageId);
                    break;

                case FrameKind.Extended:
                    definition = SopGgto(rawdcol);
                    break;

                case FrameKind.Summary:
                    definition = SopSbas(rawdcol);
                    break;

                default:
                    // The bound equals FrameKind.Extended, so every ID below the first
                    // non-Standard kind shares the Standard layout.
                    if (subMessageId < 0x5B)
                    {
                        definition = SopKepler(rawdcol, subMessageId);
                    }
                    break;
            }

            // A null here means either an unsupported sub-type or a layout method whose read
            // failed.
            if (definition == null)
            {
                // no valid parsed message
                return;
            }
            else
            {
                this.Payload = definition;
            }

            // Reached only after a payload was stored, so a frame without a payload is never
            // timestamped here.
            this.SetTimestamp(rawdcol.Timestamp);
        }
        catch (Exception e)
        {
            // Catches failures from the ID read or from SetTimestamp. The object is still
            // constructed: Payload is null if the ID read failed, or already set if only the
            // timestamp step threw.
            Log.Instance<FrameParser2>(this).Error(e.Message, e);
        }
    }

    /// <summary>
    /// Reads the Standard layout field by field, in wire order, from the current read position. The
    /// sub-ID is not read again but stored in Header, so one record type serves every ID from 0
    /// through 0x5A. Reordering or inserting a read shifts every later field.
    /// </summary>
    private IFrameBody SopKepler(FrameBuffer frame, byte subMessageTypeId)
    {
        StandardFrame kepler = null;

        try
        {
            kepler = new StandardFrame();

            kepler.Header = subMessageTypeId;

            // If each read consumes the size of its return type, the layout is a 1-byte Status,
            // two 16-bit values, 21 single bytes, a 32-bit Counter, 4 bytes, a 16-bit Checksum, 12
            // bytes and a 16-bit Crc, 50 bytes in all after the ID.
            kepler.Status = FrameAccessor.GetValue(frame);
            kepler.Sequence = FrameAccessor.GetUInt16Value(frame);
            kepler.Identifier = FrameAccessor.GetUInt16Value(frame);
            kepler.Reading1 = FrameAccessor.GetValue(frame);
            kepler.Reading2 = FrameAccessor.GetValue(frame);
            kepler.Reading3 = FrameAccessor.GetValue(frame);
            kepler.Reading4 = FrameAccessor.GetValue(frame);
            kepler.Reading5 = FrameAccessor.GetValue(frame);
            kepler.Reading6 = FrameAccessor.GetValue(frame);
            kepler.Reading7 = FrameAccessor.GetValue(frame);
            kepler.Reading8 = FrameAccessor.GetValue(frame);
            kepler.Reading9 = FrameAccessor.GetValue(frame);
            kepler.Reading10 = FrameAccessor.GetValue(frame);
            kepler.Reading11 = FrameAccessor.GetValue(frame);
            kepler.Reading12 = FrameAccessor.GetValue(frame);
            kepler.Reading13 = FrameAccessor.GetValue(frame);
            kepler.Reading14 = FrameAccessor.GetValue(frame);
            kepler.Reading15 = FrameAccessor.GetValue(frame);
            kepler.Reading16 = FrameAccessor.GetValue(frame);
            kepler.Reading17 = FrameAccessor.GetValue(frame);
            kepler.Reading18 = FrameAccessor.GetValue(frame);
            kepler.Reading19 = FrameAccessor.GetValue(frame);
            kepler.Reading20 = FrameAccessor.GetValue(frame);
            kepler.Reading21 = FrameAccessor.GetValue(frame);
            kepler.Counter = FrameAccessor.GetUInt32Value(frame);
            kepler.Reading22 = FrameAccessor.GetValue(frame);
            kepler.Reading23 = FrameAccessor.GetValue(frame);
            kepler.Reading24 = FrameAccessor.GetValue(frame);
            kepler.Reading25 = FrameAccessor.GetValue(frame);
            // Checksum and Crc are stored exactly as read; this class does not compare them
            // against the other bytes.
            kepler.Checksum = FrameAccessor.GetUInt16Value(frame);
            kepler.Reading26 = FrameAccessor.GetValue(frame);
            kepler.Reading27 = FrameAccessor.GetValue(frame);
            kepler.Reading28 = FrameAccessor.GetValue(frame);
            kepler.Reading29 = FrameAccessor.GetValue(frame);
            kepler.Reading30 = FrameAccessor.GetValue(frame);
            kepler.Reading31 = FrameAccessor.GetValue(frame);
            kepler.Reading32 = FrameAccessor.GetValue(frame);
            kepler.Reading33 = FrameAccessor.GetValue(frame);
            kepler.Reading34 = FrameAccessor.GetValue(frame);
            kepler.Reading35 = FrameAccessor.GetValue(frame);
            kepler.Reading36 = FrameAccessor.GetValue(frame);
            kepler.Reading37 = FrameAccessor.GetValue(frame);
            kepler.Crc = FrameAccessor.GetUInt16Value(frame);
        }
        catch (Exception e)
        {
            // A read can fail partway through. The partly filled record is then discarded, so
            // the caller gets a null payload after a failure.
            Log.Instance<FrameParser2>(this).Error(e.Message, e);
            return null;
        }

        // Returned as IFrameBody, whose Kind reports Standard even for IDs 1 through 0x5A.
        return kepler;
    }

    /// <summary>
    /// Reads the Extended layout sequentially from the current reader position. As with the
    /// Standard layout, a failure returns null rather than a partly filled record.
    /// </summary>
    private IFrameBody SopGgto(FrameBuffer frame)
    {
        ExtendedFrame geoPositioningService = null;

        try
        {
            geoPositioningService = new ExtendedFrame();

            geoPositioningService.Prefix = FrameAccessor.GetValue(frame);
            geoPositioningService.Level = FrameAccessor.GetInt16Value(frame);
            geoPositioningService.Offset = FrameAccessor.GetInt16Value(frame);
            geoPositioningService.Gain = FrameAccessor.GetInt16Value(frame);
            // Requests three consecutive 32-bit values, so Samples holds the three values read at
            // this point of the layout.
            geoPositioningService.Samples = FrameAccessor.GetUInt32Values(frame, 3);
            geoPositioningService.Bias = FrameAccessor.GetInt16Value(frame);
            // Each three-byte block is wrapped in a ReadOnlyCollection, which is a read-only view
            // over the returned array, so callers cannot assign elements through the property.
            geoPositioningService.ValueBlockA = new ReadOnlyCollection<byte>(FrameAccessor.GetValue(frame, 3));
            geoPositioningService.ValueBlockB = new ReadOnlyCollection<byte>(FrameAccessor.GetValue(frame, 3));
            geoPositioningService.Mode = FrameAccessor.GetValue(frame);
            geoPositioningService.Channel = FrameAccessor.GetValue(frame);
            geoPositioningService.Reserved1 = FrameAccessor.GetValue(frame);
            geoPositioningService.Reserved2 = FrameAccessor.GetValue(frame);
            geoPositioningService.Trailer = FrameAccessor.GetInt16Value(frame);
        }
        catch (Exception e)
        {
            Log.Instance<FrameParser2>(this).Error(e.Message, e);
            return null;
        }

        return geoPositioningService;
    }

    /// <summary>
    /// Unlike the other readers, this one ignores the current read position and seeks to offsets
    /// counted from the payload start, skipping bytes between groups. It leaves the buffer's Index
    /// just after Register15, so any later reader of the same buffer starts there.
    /// </summary>
    private IFrameBody SopSbas(FrameBuffer frame)
    {
        SummaryFrame sbasPositioning = null;

        try
        {
            // Every offset below is relative to this base. With PayloadStartIndex 10 the base is
            // 13, so Register01 is read at 66, Register02 at 70, the first run at 79, the second
            // run at 93 and Register15 at 109.
            var framePayloadDataStartIndex = ((IFrameReceivedData)frame).PayloadStartIndex + 3;

            sbasPositioning = new SummaryFrame();

            ((IFrameData)frame).Index = framePayloadDataStartIndex + 53;
            // Register01 is a single byte at +53, so the seek to +57 skips the three bytes after
            // it.
            sbasPositioning.Register01 = FrameAccessor.GetValue(frame);
            ((IFrameData)frame).Index = framePayloadDataStartIndex + 57;
            sbasPositioning.Register02 = FrameAccessor.GetUInt16Value(frame);
            ((IFrameData)frame).Index = framePayloadDataStartIndex + 66;
            // The seek just above puts this run at +66; six 16-bit reads end at +78, so the next
            // seek to +80 skips two bytes.
            sbasPositioning.Register03 = FrameAccessor.GetUInt16Value(frame);
            sbasPositioning.Register04 = FrameAccessor.GetUInt16Value(frame);
            sbasPositioning.Register05 = FrameAccessor.GetUInt16Value(frame);
            sbasPositioning.Register06 = FrameAccessor.GetUInt16Value(frame);
            sbasPositioning.Register07 = FrameAccessor.GetUInt16Value(frame);
            sbasPositioning.Register08 = FrameAccessor.GetUInt16Value(frame);
            ((IFrameData)frame).Index = framePayloadDataStartIndex + 80;
            // In this run Register13 and Register14 come before Register09 through Register12, so
            // the property numbering does not follow wire order. Six 16-bit reads from +80 end at
            // +92.
            sbasPositioning.Register13 = FrameAccessor.GetUInt16Value(frame);
            sbasPositioning.Register14 = FrameAccessor.GetUInt16Value(frame);
            sbasPositioning.Register09 = FrameAccessor.GetUInt16Value(frame);
            sbasPositioning.Register10 = FrameAccessor.GetUInt16Value(frame);
            sbasPositioning.Register11 = FrameAccessor.GetUInt16Value(frame);
            sbasPositioning.Register12 = FrameAccessor.GetUInt16Value(frame);
            ((IFrameData)frame).Index = framePayloadDataStartIndex + 96;
            // The seek just above to +96 skips the four bytes after the previous run before
            // reading the last register.
            sbasPositioning.Register15 = FrameAccessor.GetUInt16Value(frame);
        }
        catch (Exception e)
        {
            // As with the other layouts, a read failure after creation returns null, not a partly
            // filled record.
            Log.Instance<FrameParser2>(this).Error(e.Message, e);
            return null;
        }

        return sbasPositioning;
    }

    /// <summary>
    /// Holds one Standard-layout frame. Its properties are declared in wire order and are filled by
    /// SopKepler.
    /// </summary>
    public class StandardFrame : IFrameBody
    {
        /// <summary>
        /// Constant regardless of Header, so the interface Kind cannot tell sub-IDs apart; Header
        /// carries the exact ID.
        /// </summary>
        public FrameKind Kind3 => FrameKind.Standard;

        FrameKind IFrameBody.Kind => Kind3;

        public byte Header { get; set; }
        public byte Status { get; set; }
        public ushort Sequence { get; set; }
        public ushort Identifier { get; set; }
        public byte Reading1 { get; set; }
        public byte Reading2 { get; set; }
        public byte Reading3 { get; set; }
        public byte Reading4 { get; set; }
        public byte Reading5 { get; set; }
        public byte Reading6 { get; set; }
        public byte Reading7 { get; set; }
        public byte Reading8 { get; set; }
        public byte Reading9 { get; set; }
        public byte Reading10 { get; set; }
        public byte Reading11 { get; set; }
        public byte Reading12 { get; set; }
        public byte Reading13 { get; set; }
        public byte Reading14 { get; set; }
        public byte Reading15 { get; set; }
        public byte Reading16 { get; set; }
        public byte Reading17 { get; set; }
        public byte Reading18 { get; set; }
        public byte Reading19 { get; set; }
        public byte Reading20 { get; set; }
        public byte Reading21 { get; set; }
        public uint Counter { get; set; }
        public byte Reading22 { get; set; }
        public byte Reading23 { get; set; }
        public byte Reading24 { get; set; }
        public byte Reading25 { get; set; }
        public ushort Checksum { get; set; }
        public byte Reading26 { get; set; }
        public byte Reading27 { get; set; }
        public byte Reading28 { get; set; }
        public byte Reading29 { get; set; }
        public byte Reading30 { get; set; }
        public byte Reading31 { get; set; }
        public byte Reading32 { get; set; }
        public byte Reading33 { get; set; }
        public byte Reading34 { get; set; }
        public byte Reading35 { get; set; }
        public byte Reading36 { get; set; }
        public byte Reading37 { get; set; }
        public ushort Crc { get; set; }

        public enum AlarmCode : int
        {
            Warning = 2,
            Critical = 16,
        }

        public enum Polarity : int
        {
            Positive = 1,
            Negative = 2,
        }
    }

    /// <summary>
    /// Holds one Extended-layout frame, filled by SopGgto in property order.
    /// </summary>
    public class ExtendedFrame : IFrameBody
    {
        public FrameKind Kind4 => FrameKind.Extended;

        FrameKind IFrameBody.Kind => Kind4;

        public byte Prefix { get; set; }

        public short Level { get; set; }

        public short Offset { get; set; }

        public short Gain { get; set; }

        public ReadOnlyCollection<uint> Samples { get; set; }

        public short Bias { get; set; }

        public ReadOnlyCollection<byte> ValueBlockA { get; set; }

        public ReadOnlyCollection<byte> ValueBlockB { get; set; }

        public byte Mode { get; set; }

        public byte Channel { get; set; }

        public byte Reserved1 { get; set; }

        public byte Reserved2 { get; set; }

        public short Trailer { get; set; }

        /// <summary>
        /// Each member is one bit of a 32-bit value, so members combine with bitwise OR; Option32
        /// is the top bit, 2147483648u = 1u &lt;&lt; 31.
        /// </summary>
        [Flags]
        public enum CapabilityFlags : uint
        {
            Option01 = 1u,
            Option02 = 2u,
            Option03 = 4u,
            Option04 = 8u,
            Option05 = 16u,
            Option06 = 32u,
            Option07 = 64u,
            Option08 = 128u,
            Option09 = 256u,
            Option10 = 512u,
            Option11 = 1024u,
            Option12 = 2048u,
            Option13 = 4096u,
            Option14 = 8192u,
            Option15 = 16384u,
            Option16 = 32768u,
            Option17 = 65536u,
            Option18 = 131072u,
            Option19 = 262144u,
            Option20 = 524288u,
            Option21 = 1048576u,
            Option22 = 2097152u,
            Option23 = 4194304u,
            Option24 = 8388608u,
            Option25 = 16777216u,
            Option26 = 33554432u,
            Option27 = 67108864u,
            Option28 = 134217728u,
            Option29 = 268435456u,
            Option30 = 536870912u,
            Option31 = 1073741824u,
            Option32 = 2147483648u,
        }

        [Flags]
        public enum ExtendedFlags : uint
        {
            Flag01 = 1u,
            Flag02 = 2u,
            Flag03 = 4u,
            Flag04 = 8u,
            Flag05 = 16u,
            Flag06 = 32u,
            Flag07 = 64u,
            Flag08 = 128u,
            Flag09 = 256u,
            Flag10 = 512u,
            Flag11 = 1024u,
            Flag12 = 2048u,
            Flag13 = 4096u,
            Flag14 = 8192u,
            Flag15 = 16384u,
            Flag16 = 32768u,
            Flag17 = 65536u,
            Flag18 = 131072u,
            Flag19 = 262144u,
            Flag20 = 524288u,
            Flag21 = 1048576u,
            Flag22 = 2097152u,
            Flag23 = 4194304u,
            Flag24 = 8388608u,
            Flag25 = 16777216u,
            Flag26 = 33554432u,
            Flag27 = 67108864u,
            Flag28 = 134217728u,
            Flag29 = 268435456u,
            Flag30 = 536870912u,
            Flag31 = 1073741824u,
            Flag32 = 2147483648u,
        }

        /// <summary>
        /// Values are single bits like those of the flag enums, but without FlagsAttribute a
        /// combined value formats as a number rather than as a list of names.
        /// </summary>
        public enum BandCode : uint
        {
            Band01 = 1u,
            Band02 = 2u,
            Band03 = 4u,
            Band04 = 8u,
            Band05 = 16u,
            Band06 = 32u,
            Band07 = 64u,
            Band08 = 128u,
            Band09 = 256u,
            Band10 = 512u,
            Band11 = 1024u,
            Band12 = 2048u,
            Band13 = 4096u,
            Band14 = 8192u,
        }

        /// <summary>
        /// Covers only the low eight bits of its 32-bit backing type.
        /// </summary>
        [Flags]
        public enum AccessFlags : uint
        {
            Mask01 = 1u,
            Mask02 = 2u,
            Mask03 = 4u,
            Mask04 = 8u,
            Mask05 = 16u,
            Mask06 = 32u,
            Mask07 = 64u,
            Mask08 = 128u,
        }

        public enum Resolution : uint
        {
            Coarse = 8u,
            Fine = 16u,
        }
    }

    /// <summary>
    /// Holds the registers that SopSbas picks out at fixed offsets; Register01 is the only
    /// single-byte field.
    /// </summary>
    public class SummaryFrame : IFrameBody
    {
        public FrameKind Kind5 { get { return FrameKind.Summary; } }

        FrameKind IFrameBody.Kind { get { return Kind5; } }

        public Byte Register01 { get; set; }
        public UInt16 Register02 { get; set; }
        public UInt16 Register03 { get; set; }
        public UInt16 Register04 { get; set; }
        public UInt16 Register05 { get; set; }
        public UInt16 Register06 { get; set; }
        public UInt16 Register07 { get; set; }
        public UInt16 Register08 { get; set; }
        public UInt16 Register09 { get; set; }
        public UInt16 Register10 { get; set; }
        public UInt16 Register11 { get; set; }
        public UInt16 Register12 { get; set; }
        public UInt16 Register13 { get; set; }
        public UInt16 Register14 { get; set; }
        public UInt16 Register15 { get; set; }

        public enum PhaseCode : int
        {
            Idle = 0,
            Armed = 1,
            Active = 2,
            Fault = 255,
        }

        /// <summary>
        /// Byte-backed, with values 0 to 3 declared from highest to lowest; the order of
        /// declaration does not change the values.
        /// </summary>
        public enum StepCode : byte
        {
            NotActivated = 3,
            Expired = 2,
            Valid = 1,
            Step0 = 0,
        }
    }

    #region Enums

    /// <summary>
    /// The values double as sub-message IDs. The constructor casts the raw ID byte to this type, so
    /// an ID with no named member, such as 0x20, is still a valid FrameKind value and reaches the
    /// default branch.
    /// </summary>
    public enum FrameKind : int
    {
        Standard = 0,
        Extended = 0x5B,
        Summary = 0x5C,
    }

    public enum Switch : int
    {
        Off = 0,
        On = 1
    }

    #endregion

    #region Internal Constants

    private enum ParseResult : int
    {
        Success = 0,
        Failure = -256,
    }

    #endregion

    /// <summary>
    /// Common handle for the three records. Each record implements Kind explicitly and forwards it
    /// to its own public property that returns the same constant.
    /// </summary>
    public interface IFrameBody
    {
        FrameKind Kind { get; }
    }
}
