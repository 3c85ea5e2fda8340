/*
 * Decodes a header frame into HeaderData: an unsigned 32-bit sequence number, an unsigned 16-bit
 * identifier and four single bytes, read in that order. It stores the result in Data and sets the
 * timestamp from the frame. The debug line reports the identifier and the sequence number. Read
 * failures are logged and swallowed, so Data keeps its zero default. The two nested flag enums
 * name the eight bits of a byte.
 */
using Brimeto.PacificBay.Core.Framing;
using Brimeto.Logging;
using System;

internal sealed class HeaderFrame : ReceivedFrame
{
    private HeaderData m_oData;
    /// <summary>
    ///Get structure that stores the frame values
    /// </summary>
    public HeaderData Data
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
    public HeaderFrame(IFrameBuilder2 frame) :
          base(frame, ReceiverCapability.Header)
    {
        try
        {
            HeaderData oData = new HeaderData();
            oData.SequenceNumber = FrameAccessor.GetUInt32Value(frame);
            oData.Identifier = FrameAccessor.GetUInt16Value(frame);
            oData.FirstByte = FrameAccessor.GetValue(frame);
            oData.SecondByte = FrameAccessor.GetValue(frame);
            oData.ThirdByte = FrameAccessor.GetValue(frame);
            oData.FourthByte = FrameAccessor.GetValue(frame);
            // Assigned only after all six reads succeed, so a failure partway never leaves a
            // half-filled header in Data.
            Data = oData;

            SetTimestamp(frame.Timestamp);

          Log.Instance<HeaderFrame>(this).DebugFormat(ResourceText.GetString(19310), oData.Identifier, oData.SequenceNumber);
        }
        catch (Exception ex)
        {
            Log.Instance<HeaderFrame>(this).Error(ex.Message, ex);
        }

    }
    /// <summary>
    ///Structure which stores the frame values
    /// </summary>
    public struct HeaderData
    {
        private uint m_unSequenceNumber;
        private ushort m_usIdentifier;
        private byte m_bFirstByte;
        private byte m_bSecondByte;
        private byte m_bThirdByte;
        private byte m_bFourthByte;
        public uint SequenceNumber
        {
           get { return m_unSequenceNumber; }
           set { m_unSequenceNumber = value; }
        }
        public ushort Identifier
        {
           get { return m_usIdentifier; }
           set { m_usIdentifier = value; }
        }
        public byte FirstByte
        {
           get { return m_bFirstByte; }
           set { m_bFirstByte = value; }
        }
        public byte SecondByte
        {
           get { return m_bSecondByte; }
           set { m_bSecondByte = value; }
        }
        public byte ThirdByte
        {
           get { return m_bThirdByte; }
           set { m_bThirdByte = value; }
        }
        public byte FourthByte
        {
           get { return m_bFourthByte; }
           set { m_bFourthByte = value; }
        }
    }

    /// <summary>
    /// Bit0 to Bit7 cover every bit of a byte, so any byte value casts to a combination of named
    /// flags.
    /// </summary>
    [Flags()]
    public enum StatusFlags : byte
    {
        Bit0 = 0x01,
        Bit1 = 0x02,
        Bit2 = 0x04,
        Bit3 = 0x08,
        Bit4 = 0x10,
        Bit5 = 0x20,
        Bit6 = 0x40,
        Bit7 = 0x80
    }

    [Flags()]
    public enum ModeFlags : byte
    {
        Bit0 = 0x01,
        Bit1 = 0x02,
        Bit2 = 0x04,
        /// <summary>
        /// Bit2Alias has the same value as Bit2, so 0x04 has two names and Enum.ToString may print
        /// either one for it.
        /// </summary>
        Bit2Alias = 0x04,
        Bit3 = 0x08,
        Bit4 = 0x10,
        Bit5 = 0x20,
        Bit6 = 0x40,
        Bit7 = 0x80
    }
}
