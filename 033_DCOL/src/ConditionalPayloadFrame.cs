/*
 * Decodes a frame whose payload may stop after any of several optional blocks. The constructor
 * first reads Primary. Before each further block it checks whether the payload length still
 * exceeds the frame's current Index minus 2, and it reads that block only if so; the fields of a
 * skipped block stay zero. The filled ConditionalPayloadData is stored in Data along with the
 * frame's timestamp. Any exception is logged and swallowed, which leaves Data at its default. Two
 * nested enums give names to byte codes and to single-bit options.
 */
using Brimeto.PacificBay.Core.Framing;
using Brimeto.Logging;
using System;

internal sealed class ConditionalPayloadFrame : ReceivedFrame
{
    /// <summary>
    /// Default construction zeroes every field, and that zero is the value each skipped optional
    /// block leaves behind.
    /// </summary>
    public struct ConditionalPayloadData
    {
        private float m_fPrimary;
        private byte m_bMode;
        private byte m_bStatus;
        private float m_fReading;
        private byte m_bChannel;
        private byte m_bFlags;
        private byte m_bLevel;
        private short m_sOffset;
        private byte m_bMarker;
        private int m_iCounter;
        private byte m_bCode;
        private float m_fGain;
        private byte m_bExtra;
        public float Primary
        {
           get { return m_fPrimary; }
           set { m_fPrimary = value; }
        }
        public byte Mode
        {
           get { return m_bMode; }
           set { m_bMode = value; }
        }
        public byte Status
        {
           get { return m_bStatus; }
           set { m_bStatus = value; }
        }
        public float Reading
        {
           get { return m_fReading; }
           set { m_fReading = value; }
        }
        public byte Channel
        {
           get { return m_bChannel; }
           set { m_bChannel = value; }
        }
        public byte Flags
        {
           get { return m_bFlags; }
           set { m_bFlags = value; }
        }
        public byte Level
        {
           get { return m_bLevel; }
           set { m_bLevel = value; }
        }
        public short Offset
        {
           get { return m_sOffset; }
           set { m_sOffset = value; }
        }
        public byte Marker
        {
           get { return m_bMarker; }
           set { m_bMarker = value; }
        }
        public int Counter
        {
           get { return m_iCounter; }
           set { m_iCounter = value; }
        }
        public byte Code
        {
           get { return m_bCode; }
           set { m_bCode = value; }
        }
        public float Gain
        {
           get { return m_fGain; }
           set { m_fGain = value; }
        }
        public byte Extra
        {
           get { return m_bExtra; }
           set { m_bExtra = value; }
        }
    }

    /// <summary>
    /// Only the constructor assigns this; the getter returns a copy of the struct.
    /// </summary>
    private ConditionalPayloadData m_oData;
    /// <summary>
    ///Structure which stores the frame content 
    /// </summary>
    public ConditionalPayloadData Data
    {
        get
        {
            return m_oData;
        }
        private set
        {
            m_oData = value;
        }
    }

    public ConditionalPayloadFrame(IFrameBuilder2 frame) :
          base(frame, ReceiverCapability.ConditionalPayload)
    {
        try
        {
            ConditionalPayloadData data = new ConditionalPayloadData();

            data.Primary = FrameAccessor.GetSingleValue(frame);

            // Worked case: if Index is 6 after Primary, index is 4. A PayloadLength of 10 passes,
            // so the Mode, Status, Reading and Channel block is read. A PayloadLength of 4 fails,
            // so those four fields keep 0.
            int index = frame.Index - 2;
            if (frame.PayloadLength > index)
            {
                data.Mode = FrameAccessor.GetValue(frame);
                data.Status = FrameAccessor.GetValue(frame);
                data.Reading = FrameAccessor.GetSingleValue(frame);
                data.Channel = FrameAccessor.GetValue(frame);
            }

            // Recomputed because reading a block may move Index on. Nothing reads the frame after
            // a failed check, so every later check compares the same numbers and fails as well.
            index = frame.Index - 2;
            if (frame.PayloadLength > index)
            {
                data.Flags = FrameAccessor.GetValue(frame);
            }

            index = frame.Index - 2;
            if (frame.PayloadLength > index)
            {
                data.Level = FrameAccessor.GetValue(frame);
                data.Offset = FrameAccessor.GetInt16Value(frame);
                data.Marker = FrameAccessor.GetValue(frame);
                data.Counter = FrameAccessor.GetInt32Value(frame);
            }

            index = frame.Index - 2;
            if (frame.PayloadLength > index)
            {
                data.Code = FrameAccessor.GetValue(frame);
                data.Gain = FrameAccessor.GetSingleValue(frame);
            }

            index = frame.Index - 2;
            // Set explicitly so that Extra reads 0 when the payload ends before it, matching the
            // zero in the other skipped fields.
            data.Extra = 0;
            if (frame.PayloadLength > index)
            {
                data.Extra = FrameAccessor.GetValue(frame);
            }

            Data = data;
            SetTimestamp(frame.Timestamp);

            // The debug output shows Reading, which is still 0 when its block was skipped.
            Log.Instance<ConditionalPayloadFrame>(this).DebugFormat(ResourceText.GetString(19249), data.Reading);
        }
        catch (Exception ex)
        {
            Log.Instance<ConditionalPayloadFrame>(this).Error(ex.Message, ex);
        }
    }

    /// <summary>
    /// Byte codes from 0 to 42; the named ones are those the received data factory tells apart.
    /// </summary>
    public enum PayloadCode : byte
    {
        /// <summary>
        /// Code is a byte, so casting it to this enum yields a named member for 0 through 42 and an
        /// unnamed numeric value for 43 to 255.
        /// </summary>
        None = 0,
        Autonomous = 1,
        AutonomousHeld = 2,
        Dgps = 3,
        DgpsHeld = 4,
        Sbas = 5,
        SbasHeld = 6,
        RtkFloat = 7,
        RtkFloatHeld = 8,
        RtkFloatMoving = 9,
        RtkFixed = 10,
        RtkFixedHeld = 11,
        OmniStarHp = 12,
        OmniStarHpFloat = 13,
        OmniStarVbs = 14,
        OmniStarXp = 15,
        OmniStarG2 = 16,
        OmniStarHpHeld = 17,
        OmniStarVbsHeld = 18,
        OmniStarHpXp = 19,
        OmniStarHpG2 = 20,
        RtxCenterPoint = 21,
        RtxCenterPointHeld = 22,
        RtxFieldPoint = 23,
        RtxFieldPointHeld = 24,
        RtxViewPoint = 25,
        RtxConverging = 26,
        RtxConvergingHeld = 27,
        RtxRangePoint = 28,
        RtxRangePointHeld = 29,
        RtxFill = 30,
        RtxFillHeld = 31,
        Code32 = 32,
        Code33 = 33,
        Code34 = 34,
        Code35 = 35,
        Code36 = 36,
        Code37 = 37,
        Code38 = 38,
        Code39 = 39,
        Code40 = 40,
        Code41 = 41,
        Code42 = 42
    }

    /// <summary>
    /// Each member is a distinct single bit from 1 to 16, so members combine with bitwise OR and
    /// are tested with AND. Without the Flags attribute, ToString on a combination such as 3 prints
    /// the number rather than names.
    /// </summary>
    public enum OptionFlags : int
    {
        Option1 = 1,
        Option2 = 2,
        Option3 = 4,
        Option4 = 8,
        Option5 = 16
    }
}
