/*
 * Reads three values from a received frame, in a fixed order, into a DoubleValueTriple. It stores
 * the result in Data, takes over the frame's timestamp and logs all three values at debug level. A
 * failure inside the try is logged and swallowed, so the frame object still exists with Data left
 * at zero and no timestamp set here.
 */
using Brimeto.PacificBay.Core.Framing;
using Brimeto.Logging;
using System;

internal sealed class DoubleValueTripleFrame : ReceivedFrame
{
    public struct DoubleValueTriple
    {
        private double m_dFirstValue;
        private double m_dSecondValue;
        private double m_dThirdValue;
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
    }

    private DoubleValueTriple m_oData;
    /// <summary>
    ///Structure which stores the frame content 
    /// </summary>
    public DoubleValueTriple Data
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

    /// <summary>
    /// The base constructor runs before the try block, so an exception thrown there is not caught
    /// here and reaches the caller.
    /// </summary>
    public DoubleValueTripleFrame(IFrameBuilder2 frame) :
          base(frame, ReceiverCapability.DoubleValueTriple)
    {
        try
        {
            DoubleValueTriple data = new DoubleValueTriple();

            data.FirstValue = FrameAccessor.GetDoubleValue(frame);
            data.SecondValue = FrameAccessor.GetDoubleValue(frame);
            data.ThirdValue = FrameAccessor.GetDoubleValue(frame);

            Data = data;
            SetTimestamp(frame.Timestamp);

            Log.Instance<DoubleValueTripleFrame>(this).DebugFormat(ResourceText.GetString(19435), data.FirstValue, data.SecondValue, data.ThirdValue);
        }
        catch (Exception ex)
        {
            Log.Instance<DoubleValueTripleFrame>(this).Error(ex.Message, ex);
        }
    }
}
