/*
 * Decodes an extended status frame into a FrameSections tree by reading the frame strictly in wire
 * order. The order is a fixed header, a position block, optional extra, quality and channel
 * sections, and finally a list of signal entries. The header's Mode byte and its first Flags byte
 * decide which optional sections are present, so the header must be decoded before anything after
 * it. Each section is read in its own try block. Any exception is logged and the constructor
 * returns early, leaving Details null. Only a fully parsed frame is exposed through Details and
 * gets its timestamp set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Brimeto.Logging;
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.Core.Framing;
using Brimeto.PacificBay.GNSS.Core.Algorithms;

/// <summary>
/// Input message: header, position and optional sections
/// </summary>
internal sealed class ExtendedStatusFrame : ReceivedFrameBase
{
    /// <summary>
    /// Null until every section has been read without an exception, so callers must check it before
    /// use.
    /// </summary>
    public FrameSections Details { get; private set; }

    /// <summary>
    /// Constructs this message type from a packed frame
    /// </summary>
    public ExtendedStatusFrame(IFrameHandler frame)
        : base(frame, (ReceiverState)7)
    {
        // Set by any failing section so that the constructor stops before reading further bytes,
        // because each later section starts at the read position the earlier ones left behind.
        bool HasError = false;
        byte raw_length = 0;
        // Built up locally and assigned to Details only at the end, so a partly decoded frame is
        // never exposed.
        FrameSections input = new FrameSections();

        // Get raw length
        try
        {
            // The first byte of the frame goes into raw_length. Like every later length byte, it
            // is overwritten by the next section's read, and only the channel section compares its
            // value against anything.
            FrameAccessor.GetValue(frame, out raw_length);
        }
        catch (Exception ex)
        {
            HasError = true;
            Log.Instance<ExtendedStatusFrame>(this).Error(ex.Message, ex);
        }
        if (HasError)
        {
            return;
        }

        // read fixed values
        try
        {
            input.Header = new FrameHeader();

            // The header section begins with its own length byte. The fields below are consumed in
            // exactly the order declared in FrameHeader, so reordering either one breaks the
            // decode.
            FrameAccessor.GetValue(frame, out raw_length);
            FrameAccessor.GetValue(frame, out input.Header.Revision);
            FrameAccessor.GetValue(frame, out input.Header.Counter);
            FrameAccessor.GetValue(frame, out input.Header.Format);
            FrameAccessor.GetValue(frame, out input.Header.ItemCount);
            FrameAccessor.GetValue(frame, out input.Header.Level);
            FrameAccessor.GetValue(frame, out input.Header.Phase);
            // Flags is a variable-length byte run. ReadBuffer, as ReceivedFrameData implements it,
            // keeps reading while bit 0x80 of the last byte read is set, so it yields at least one
            // byte and Flags[0] can be indexed later.
            frame.ReadBuffer(ref input.Header.Flags);
            FrameAccessor.GetValue(frame, out input.Header.Reserved);
            FrameAccessor.GetValue(frame, out input.Header.Mode);
            FrameAccessor.GetValue(frame, out input.Header.Quality);

        }
        catch (Exception ex)
        {
            HasError = true;
            Log.Instance<ExtendedStatusFrame>(this).Error(ex.Message, ex);
        }
        if (HasError)
        {
            return;
        }

        // latitude, longitude and height
        try
        {
            input.Position = new PositionSection();

            FrameAccessor.GetValue(frame, out raw_length);
            // Latitude and longitude are read into longs with a width argument of 6 and byte order
            // 1. Their scale factors are applied only in the debug conversion at the end.
            FrameAccessor.GetValue(frame, out input.Position.Latitude, 6, (ByteOrderType)1);
            FrameAccessor.GetValue(frame, out input.Position.Longitude, 6, (ByteOrderType)1);
            FrameAccessor.GetValue(frame, out input.Position.Altitude);
            FrameAccessor.GetValue(frame, out input.Position.VelocityX);
            FrameAccessor.GetValue(frame, out input.Position.VelocityY);
            FrameAccessor.GetValue(frame, out input.Position.VelocityZ);
            FrameAccessor.GetValue(frame, out input.Position.ClockBias);
            FrameAccessor.GetValue(frame, out input.Position.ClockDrift);
            FrameAccessor.GetValue(frame, out input.Position.SigmaX);
            FrameAccessor.GetValue(frame, out input.Position.SigmaY);
            FrameAccessor.GetValue(frame, out input.Position.SigmaZ);
            FrameAccessor.GetValue(frame, out input.Position.Hdop);
            FrameAccessor.GetValue(frame, out input.Position.Vdop);
            FrameAccessor.GetValue(frame, out input.Position.Tdop);
            FrameAccessor.GetValue(frame, out input.Position.Precision7);
            FrameAccessor.GetValue(frame, out input.Position.Precision8);
        }
        catch (Exception ex)
        {
            HasError = true;
            Log.Instance<ExtendedStatusFrame>(this).Error(ex.Message, ex);
        }
        if (HasError)
        {
            return;
        }

        try
        {
            bool fOptional = false;
            // Mode is cast straight to ModeCode. Values without a named member, such as 18 to 25,
            // are still legal casts and fall to the default branch.
            FrameHeader.ModeCode methodType = (FrameHeader.ModeCode)input.Header.Mode;
            switch (methodType)
            {
                // Only modes 3, 4, 5 and 6 carry the extra section, and SBAS codes 7 to 9 do not.
                // Adding a case here shifts where every following section is read from.
                case FrameHeader.ModeCode.DgpsHeld:
                case FrameHeader.ModeCode.SbasWaas:
                case FrameHeader.ModeCode.SbasEgnos:
                case FrameHeader.ModeCode.SbasMsas:
                    fOptional = true;
                    break;
                default:
                    fOptional = false;
                    break;
            }
            if (fOptional)
            {
                input.Extra = new ExtraSection();

                FrameAccessor.GetValue(frame, out raw_length);
                FrameAccessor.GetValue(frame, out input.Extra.Index);
                FrameAccessor.GetValue(frame, out input.Extra.Offset);
                // Extra is another run continued by bit 0x80, so its length comes from the data
                // itself rather than from the preceding length byte.
                frame.ReadBuffer(ref input.Extra.Extra);
            }
        }
        catch (Exception ex)
        {
            HasError = true;
            Log.Instance<ExtendedStatusFrame>(this).Error(ex.Message, ex);
        }
        if (HasError)
        {
            return;
        }


        try
        {
            // Bit 0x02 of the first flags byte signals the quality section. Flag bytes after the
            // first are not inspected.
            if ((input.Header.Flags[0] & (byte)FrameHeader.StatusFlags.Secondary) == (byte)FrameHeader.StatusFlags.Secondary)
            {
                input.Quality = new QualitySection();

                FrameAccessor.GetValue(frame, out raw_length);
                FrameAccessor.GetValue(frame, out input.Quality.Epoch);
                FrameAccessor.GetValue(frame, out input.Quality.Bias);
                frame.ReadBuffer(ref input.Quality.Suffix);

                // Limit is present only when bit 0x01 of the first suffix byte is set. Otherwise
                // it stays 0 and the next section starts directly after the suffix.
                if ((input.Quality.Suffix[0] & (byte)QualitySection.QualityFlags.Valid) == (byte)QualitySection.QualityFlags.Valid)
                {
                    FrameAccessor.GetValue(frame, out input.Quality.Limit);
                }
            }
        }
        catch (Exception ex)
        {
            HasError = true;
            Log.Instance<ExtendedStatusFrame>(this).Error(ex.Message, ex);
        }
        if (HasError)
        {
            return;
        }

        try
        {

            // Bit 0x10 of the first flags byte signals the channel summary.
            if ((input.Header.Flags[0] & (byte)FrameHeader.StatusFlags.Tertiary) == (byte)FrameHeader.StatusFlags.Tertiary)
            {
                input.Channels = new ChannelSummary();

                FrameAccessor.GetValue(frame, out raw_length);
                frame.ReadBuffer(ref input.Channels.Header);

                // The running byte count starts at one plus the summary header bytes and is
                // compared with this section's length byte. If the header alone already reaches
                // that length, no entries are read and Entries stays null.
                int remaining_bytes = 1 + input.Channels.Header.Length;
                if (remaining_bytes < raw_length)
                {
                    List<ChannelEntry> fields = new List<ChannelEntry>();
                    ChannelEntry field = null;
                    int length = 0;
                    bool fLooping = true;

                    while (fLooping == true)
                    {
                        field = new ChannelEntry();
                        frame.ReadBuffer(ref field.Bytes);
                        // The upper nibble of the first prefix byte gives the width of the value
                        // that follows, from 0 to 15 bytes. For example, a prefix of 0x30 means
                        // three value bytes.
                        length = (field.Bytes[0] & 0xF0) >> 4;
                        FrameAccessor.GetValue(frame, out field.Value, length, (ByteOrderType)1);

                        // add this field length to remaining
                        remaining_bytes += field.Bytes.Length + length;

                        // add this field to list
                        fields.Add(field);

                        // Take a length byte of 10 and a two-byte summary header, so the count
                        // starts at 3. A one-byte prefix 0x30 adds 1 + 3 to reach 7, then a prefix
                        // 0x20 adds 1 + 2 to reach 10, and the loop stops with two entries. The
                        // count may overshoot the length byte and the loop still ends.
                        if (remaining_bytes >= raw_length)
                        {
                            fLooping = false;     // done
                        }
                    }

                    // move list to array
                    input.Channels.Entries = fields.ToArray();
                    fields = null;

                }

            }
        }
        catch (Exception ex)
        {
            HasError = true;
            Log.Instance<ExtendedStatusFrame>(this).Error(ex.Message, ex);
        }
        if (HasError)
        {
            return;
        }


        try
        {
            // The signal list has its own length byte, but the number of entries comes from the
            // header's ItemCount.
            FrameAccessor.GetValue(frame, out raw_length);

            int signalCount = input.Header.ItemCount;
            // With an ItemCount of 0, no entries are read and Signals stays null rather than
            // empty.
            if (signalCount > 0)
            {
                List<SignalEntry> signals = new List<SignalEntry>(signalCount);
                SignalEntry signal = null;
                for (int i = 0; i < signalCount; i++)
                {
                    signal = new SignalEntry();
                    FrameAccessor.GetValue(frame, out signal.Kind);
                    FrameAccessor.GetValue(frame, out signal.Level);
                    // Each payload is a run continued by bit 0x80, so signal entries can differ in
                    // size.
                    frame.ReadBuffer(ref signal.Payload);
                    signals.Add(signal);
                }
                input.Signals = new ReadOnlyCollection<SignalEntry>(signals);
                signals = null;
            }
        }
        catch (Exception ex)
        {
            HasError = true;
            Log.Instance<ExtendedStatusFrame>(this).Error(ex.Message, ex);
        }
        if (HasError)
        {
            return;
        }

        // Reached only when every section decoded, so Details and the timestamp are always set
        // together.
        Details = input;
        SetTimestamp(frame.Timestamp);
        // The debug values rescale the fixed-point fields: latitude by 2^-40 and longitude by
        // 2^-39, each then multiplied by GNSSAlgorithms.DegreesToRadians. For example, a raw
        // latitude of 2^41 becomes 2.0 before that multiply.
        double lat = Details.Position.Latitude / Math.Pow(2, 40) * GNSSAlgorithms.DegreesToRadians;
        double lon = Details.Position.Longitude / Math.Pow(2, 39) * GNSSAlgorithms.DegreesToRadians;
        // Altitude is divided by 2^12, so a raw 409600 is logged as a height of 100.
        double height = (double)Details.Position.Altitude / Math.Pow(2, 12);
        Log.Instance<ExtendedStatusFrame>(this).DebugFormat("Lat: {0} rad, Lon: {1} rad, Height: {2} m", lat, lon, height);
    }

    public class FrameHeader
    {
        public short Revision;

        public int Counter;

        public byte Format;

        /// <summary>
        /// Number of signal entries read at the end of the frame. Being a byte, it caps that list
        /// at 255.
        /// </summary>
        public byte ItemCount;

        public byte Level;

        public byte Phase;

        /// <summary>
        /// Variable-length flag run. Only bits 0x02 and 0x10 of its first byte are tested, and they
        /// gate the quality and channel sections.
        /// </summary>
        public byte[] Flags;

        public byte Reserved;

        public byte Mode;

        public byte Quality;

        public enum HeaderPhase
        {
            Autonomous = 0,
            CodeDifferential = 1,
            Sbas = 2,
            Float = 3,
            Fixed = 4,
            Phase5 = 5
        };

        /// <summary>
        /// Codes with no member here, such as 18 to 25 or 28, still cast and simply select no extra
        /// section.
        /// </summary>
        public enum ModeCode : byte
        {
            NoFix = 0,
            Autonomous = 1,
            Dgps = 2,
            DgpsHeld = 3,
            SbasWaas = 4,
            SbasEgnos = 5,
            SbasMsas = 6,
            SbasGagan = 7,
            SbasSdcm = 8,
            SbasBds = 9,
            RtkFloat = 10,
            RtkFixed = 11,
            VrsFloat = 12,
            VrsFixed = 13,
            OmniStar = 14,
            RtxCenterPoint = 15,
            RtxFieldPoint = 16,
            RtxConverging = 17,
            RtxConvergingHeld = 26,
            RtxViewPoint = 27,
            RtxPending = 29,
            RtxRangePoint = 30,
            RtxFill = 31
        };

        /// <summary>
        /// Alt0 to Alt5 reuse the values 0 to 5, so each of those numbers has two names in this
        /// enum.
        /// </summary>
        public enum ChannelBand
        {
            Unknown = 0,
            Other = 1,
            L1 = 2,
            L1L2 = 3,
            L2 = 4,
            L1L5 = 5,
            Alt0 = 0,
            Alt1 = 1,
            Alt2 = 2,
            Alt3 = 3,
            Alt4 = 4,
            Alt5 = 5,
            L2L5 = 6,
            L1L2Partial = 7
        };

        /// <summary>
        /// Masks tested against Flags[0]: Secondary gates the quality section and Tertiary gates
        /// the channel summary.
        /// </summary>
        [Flags]
        public enum StatusFlags : byte
        {
            Primary = 0x1,
            Secondary = 0x2,
            Tertiary = 0x10
        };

        [Flags]
        public enum HeaderFlags : byte
        {
            Flag1 = 0x1,
            Flag2 = 0x2,
            Flag4 = 0x4,
            Flag8 = 0x8,
            Flag16 = 0x10
        };
    }

    /// <summary>
    /// Position fields in wire order. Altitude is a fixed-point value divided by 2^12 for the debug
    /// log.
    /// </summary>
    public class PositionSection
    {
        public long Latitude;

        public long Longitude;

        public int Altitude;

        public int VelocityX;

        public int VelocityY;

        public int VelocityZ;

        public int ClockBias;

        public int ClockDrift;

        public ushort SigmaX;

        public ushort SigmaY;

        public ushort SigmaZ;

        public ushort Hdop;

        public ushort Vdop;

        public ushort Tdop;

        public ushort Precision7;

        public ushort Precision8;
    }

    /// <summary>
    /// Present only for header modes 3 to 6. Otherwise FrameSections.Extra stays null.
    /// </summary>
    public class ExtraSection
    {
        public byte Index;

        public short Offset;

        public byte[] Extra;
    }

    public class QualitySection
    {
        public int Epoch;

        public int Bias;

        public byte[] Suffix;

        /// <summary>
        /// Read only when the Valid bit of Suffix[0] is set, and stays 0 otherwise.
        /// </summary>
        public short Limit;

        [Flags]
        public enum QualityFlags : byte
        {
            Valid = 0x1
        };
    }

    /// <summary>
    /// Entries stays null when the section length leaves no room after the header.
    /// </summary>
    public class ChannelSummary
    {
        public byte[] Header;

        public ChannelEntry[] Entries;
    }

    /// <summary>
    /// One channel value with its prefix bytes. The upper nibble of Bytes[0] gives how many bytes
    /// Value was read from.
    /// </summary>
    public class ChannelEntry
    {
        public byte[] Bytes;

        public long Value;
    }

    public class SignalEntry
    {
        public byte Kind;

        public byte Level;

        public byte[] Payload;

        [Flags]
        public enum SignalFlags : byte
        {
            Option1 = 0x1,
            Option2 = 0x2,
            Option4 = 0x4,
            Option8 = 0x8,
            Option16 = 0x10
        };
    }

    /// <summary>
    /// A section property is null when that section was absent. Header and Position are always set
    /// once Details is assigned.
    /// </summary>
    public class FrameSections
    {
        public FrameHeader Header { get; set; }

        public PositionSection Position { get; set; }

        public ExtraSection Extra { get; set; }

        public QualitySection Quality { get; set; }

        public ChannelSummary Channels { get; set; }

        public ReadOnlyCollection<SignalEntry> Signals { get; set; }
    }
}
