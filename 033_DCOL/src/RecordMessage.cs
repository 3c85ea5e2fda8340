/*
 * Decodes a record frame by reading a leading kind byte and handing the rest of the frame to one
 * reader per kind. Each reader fills its own record class, and all of them are exposed through the
 * shared IRecord interface. The constructor stores the reader's result in Record and sets the
 * message time only when a record was produced. The constructor and every reader catch and log
 * exceptions, so a malformed frame yields a message whose Record is null instead of a thrown
 * error.
 */
using System;
using Brimeto.Logging;
using Brimeto.PacificBay.Core.Framing;

/// <summary>
/// Receive record frame holding one of several record kinds
/// </summary>
internal sealed class RecordMessage : DcolReceivedDataBase
{
    #region Enums
    /// <summary>
    /// Kind of record
    /// </summary>
    public enum RecordKind : byte
    {
        Basic = 1,
        Extended = 5,
        Text = 49,
        Label = 50
    }
    #endregion

    /// <summary>
    /// Frame type identifier of this frame
    /// </summary>
    private const ushort FrameTypeId = 173;

    #region Properties
    /// <summary>
    /// Get the received record
    /// </summary>
    public IRecord Record
    {
        get { return m_record; }
        private set { m_record = value; }
    }
    #endregion

    /// <summary>
    /// Constructor
    /// </summary>
    public RecordMessage(FrameBuffer frame)
        : base(frame, (FrameType)FrameTypeId)
    {
        try
        {
            // The first value read from the frame is cast to RecordKind. The cast never fails, so
            // a byte such as 2 matches no case and leaves Record null.
            switch ((RecordKind)FrameAccessor.GetValue(frame))
            {
                case RecordKind.Basic:
                    Record = ReadBasicRecord(frame);
                    break;
                case RecordKind.Extended:
                    Record = ReadExtendedRecord(frame);
                    break;
                case RecordKind.Text:
                    Record = ReadTextRecord(frame);
                    break;
                case RecordKind.Label:
                    Record = ReadLabelRecord(frame);
                    break;
            }

            // Record stays null for an unknown kind, or when a reader caught an error. The
            // timestamp is therefore set only on a message that carries a record.
            if (Record != null)
            {
                SetTimestamp(frame.Timestamp);
            }
        }
        catch (Exception ex)
        {
            Log.Instance(this).Error(ex.Message, ex);
        }
    }

    #region Methods
    /// <summary>
    /// Read a basic record
    /// </summary>
    private IRecord ReadBasicRecord(FrameBuffer frame)
    {
        try
        {
            // Object-initializer assignments run in the order written, so this order is the
            // decoded layout: level, mode, the UInt32 value, then the UInt16 length. Reordering
            // these lines changes which bytes land in which field.
            return new BasicRecord()
            {
                Code = RecordKind.Basic,
                Level = FrameAccessor.GetValue(frame),
                Mode = FrameAccessor.GetValue(frame),
                Value = FrameAccessor.GetUInt32Value(frame),
                Length = FrameAccessor.GetUInt16Value(frame)
            };
        }
        catch (Exception ex)
        {
            // A failure part-way through discards the fields already read. The null returned here
            // makes the constructor skip the timestamp.
            Log.Instance(this).Error(ex.Message, ex);
        }
        return null;
    }

    /// <summary>
    /// Read an extended record
    /// </summary>
    private IRecord ReadExtendedRecord(FrameBuffer frame)
    {
        try
        {
            // As with the basic record, initializer order fixes the read order: four single
            // values, the UInt32 value, two UInt16 values, then a trailing checksum. The checksum
            // is stored as read and is not compared against anything here.
            return new ExtendedRecord()
            {
                Code = RecordKind.Extended,
                Level = FrameAccessor.GetValue(frame),
                Mode = FrameAccessor.GetValue(frame),
                Flags = FrameAccessor.GetValue(frame),
                Phase = FrameAccessor.GetValue(frame),
                Value = FrameAccessor.GetUInt32Value(frame),
                Count = FrameAccessor.GetUInt16Value(frame),
                Length = FrameAccessor.GetUInt16Value(frame),
                Checksum = FrameAccessor.GetValue(frame)
            };
        }
        catch (Exception ex)
        {
            Log.Instance(this).Error(ex.Message, ex);
        }
        return null;
    }

    /// <summary>
    /// Read a text record
    /// </summary>
    private IRecord ReadTextRecord(FrameBuffer frame)
    {
        try
        {
            // The string length passed is the frame's PayloadLength, the same as for a label
            // record. Text and label records differ only in the class and property that receive
            // the string.
            return new TextRecord()
            {
                Code = RecordKind.Text,
                Text = FrameAccessor.GetStringValue(frame, frame.PayloadLength)
            };
        }
        catch (Exception ex)
        {
            Log.Instance(this).Error(ex.Message, ex);
        }
        return null;
    }

    /// <summary>
    /// Read a label record
    /// </summary>
    private IRecord ReadLabelRecord(FrameBuffer frame)
    {
        try
        {
            return new LabelRecord()
            {
                Code = RecordKind.Label,
                Label = FrameAccessor.GetStringValue(frame, frame.PayloadLength)
            };
        }
        catch (Exception ex)
        {
            Log.Instance(this).Error(ex.Message, ex);
        }
        return null;
    }
    #endregion

    /// <summary>
    /// Storage location for Record property
    /// </summary>
    private IRecord m_record;

    #region Records
    /// <summary>
    /// Common interface of the records
    /// </summary>
    public interface IRecord
    {
        /// <summary>
        /// Each record class implements Kind explicitly by returning its Code. The kind is thus
        /// readable through IRecord, while Code stays settable on the concrete type.
        /// </summary>
        RecordKind Kind { get; }
    }

    /// <summary>
    /// Basic record
    /// </summary>
    public class BasicRecord : IRecord
    {
        /// <summary>
        /// The readers store Level and Mode as raw bytes and do not convert them to this enum.
        /// </summary>
        public enum BasicOption : int
        {
            None = 0,
            First = 1,
            Vbs = 2,
            G2 = 3,
            Hp = 4,
            Xp = 5,
            L1 = 8,
            G4 = 9,
            HpG2 = 10,
            HpXp = 11
        }

        /// <summary>
        /// The reader sets Code to the kind it was dispatched on, so for records built here Code
        /// matches the kind byte.
        /// </summary>
        public RecordKind Code { get; set; }
        public byte Level { get; set; }
        public byte Mode { get; set; }
        public uint Value { get; set; }
        public ushort Length { get; set; }

        RecordKind IRecord.Kind
        {
            get { return Code; }
        }
    }

    /// <summary>
    /// Extended record
    /// </summary>
    public class ExtendedRecord : IRecord
    {
        public enum ExtendedState : int
        {
            Searching = 0,
            Acquiring = 1,
            Tracking = 2,
            Converging = 3,
            Synchronizing = 4,
            Decoding = 5,
            Degraded = 6,
            Locked = 7
        }

        /// <summary>
        /// The underlying type is byte, matching the single-byte fields of the extended record,
        /// whereas ExtendedState uses int.
        /// </summary>
        public enum ExtendedCode : byte
        {
            AmSat = 3,
            EaSat2 = 5,
            AorE = 9,
            AorW = 11,
            Ior = 12,
            Por = 14,
            MsvE = 24,
            MsvC = 25,
            MsvW = 26,
            AfSat = 52,
            EaSat = 55,
            OcSat = 60,
            ApSat = 61,
            ApSat2 = 62,
            AmSat2 = 100,
            Code110 = 110
        }

        public RecordKind Code { get; set; }
        public byte Level { get; set; }
        public byte Mode { get; set; }
        public byte Flags { get; set; }
        public byte Phase { get; set; }
        public uint Value { get; set; }
        public ushort Count { get; set; }
        public ushort Length { get; set; }
        public byte Checksum { get; set; }

        RecordKind IRecord.Kind
        {
            get { return Code; }
        }
    }

    /// <summary>
    /// Text record
    /// </summary>
    public class TextRecord : IRecord
    {
        public RecordKind Code { get; set; }
        public string Text { get; set; }

        RecordKind IRecord.Kind
        {
            get { return Code; }
        }
    }

    /// <summary>
    /// Label record
    /// </summary>
    public class LabelRecord : IRecord
    {
        public RecordKind Code { get; set; }
        public string Label { get; set; }

        RecordKind IRecord.Kind
        {
            get { return Code; }
        }
    }
    #endregion
}
