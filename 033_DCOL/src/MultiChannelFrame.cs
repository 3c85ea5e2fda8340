/*
 * Reads nine values and a trailing unsigned 16-bit status word from a received frame, in field
 * order, into MultiChannelData. It then stores the result in Data and sets the timestamp from the
 * frame. Each of the nine values is fetched through GetSingleValue and kept in a double field. An
 * exception during reading is logged and swallowed, leaving Data at its all-zero default.
 */
using Brimeto.PacificBay.Core.Framing;
using Brimeto.Logging;
using System;

internal sealed class MultiChannelFrame : ReceivedFrame
{
    public struct MultiChannelData
    {
        private double m_dFirstValue;
        private double m_dSecondValue;
        private double m_dThirdValue;
        private double m_dFourthValue;
        private double m_dFifthValue;
        private double m_dSixthValue;
        private double m_dSeventhValue;
        private double m_dEighthValue;
        private double m_dNinthValue;
        private ushort m_usStatusWord;
        public double FirstValue
        {
           get { return m_dFirstValue; }
           set { m_dFirstValue = value; }
        }
        public double SecondValue
        {
           get { return m_dSecondValue; }
           set { m_dSecondValue = value; }
        }
        public double ThirdValue
        {
           get { return m_dThirdValue; }
           set { m_dThirdValue = value; }
        }
        public double FourthValue
        {
           get { return m_dFourthValue; }
           set { m_dFourthValue = value; }
        }
        public double FifthValue
        {
           get { return m_dFifthValue; }
           set { m_dFifthValue = value; }
        }
        public double SixthValue
        {
           get { return m_dSixthValue; }
           set { m_dSixthValue = value; }
        }
        public double SeventhValue
        {
           get { return m_dSeventhValue; }
           set { m_dSeventhValue = value; }
        }
        public double EighthValue
        {
           get { return m_dEighthValue; }
           set { m_dEighthValue = value; }
        }
        public double NinthValue
        {
           get { return m_dNinthValue; }
           set { m_dNinthValue = value; }
        }
        public ushort StatusWord
        {
           get { return m_usStatusWord; }
           set { m_usStatusWord = value; }
        }
    }

    /// <summary>
    /// Written only by the constructor. Because the struct is returned by value, callers get a copy
    /// and cannot change the frame's stored content.
    /// </summary>
    private MultiChannelData m_oData;
    /// <summary>
    ///Structure which stores the frame content 
    /// </summary>
    public MultiChannelData Data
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

    public MultiChannelFrame(IFrameBuilder2 frame) :
          base(frame, ReceiverCapability.MultiChannel)
    {
        try
        {
            MultiChannelData data = new MultiChannelData();

            // Every call passes only the frame, so the order of these calls decides which value
            // lands in which field. Reordering them would shift all the fields that follow,
            // StatusWord included.
            data.FirstValue = FrameAccessor.GetSingleValue(frame);
            data.SecondValue = FrameAccessor.GetSingleValue(frame);
            data.ThirdValue = FrameAccessor.GetSingleValue(frame);
            data.FourthValue = FrameAccessor.GetSingleValue(frame);
            data.FifthValue = FrameAccessor.GetSingleValue(frame);
            data.SixthValue = FrameAccessor.GetSingleValue(frame);
            data.SeventhValue = FrameAccessor.GetSingleValue(frame);
            data.EighthValue = FrameAccessor.GetSingleValue(frame);
            data.NinthValue = FrameAccessor.GetSingleValue(frame);
            data.StatusWord = FrameAccessor.GetUInt16Value(frame);

            Data = data;
            SetTimestamp(frame.Timestamp);

            // The arguments are passed as ThirdValue, SecondValue, FifthValue, so argument index 0
            // is ThirdValue, 1 is SecondValue and 2 is FifthValue.
            Log.Instance<MultiChannelFrame>(this).DebugFormat(ResourceText.GetString(19361), data.ThirdValue, data.SecondValue, data.FifthValue);
        }
        catch (Exception ex)
        {
            // Data is set only after all ten reads succeed, so after a failure it still holds the
            // zero default.
            Log.Instance<MultiChannelFrame>(this).Error(ex.Message, ex);
        }
    }
}
