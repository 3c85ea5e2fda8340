/*
 * Builds a ByteDoubleData value from one received frame. The constructor reads a byte and then
 * three values in a fixed order, stores them in Data, takes over the frame's timestamp and logs
 * Speed and VerticalSpeed at debug level. If any read throws, the error is logged and swallowed.
 * The object is still created, with Data at its all-zero default and no timestamp set here.
 */
using Brimeto.PacificBay.Core.Framing;
using Brimeto.Logging;
using System;

internal sealed class ByteDoubleFrame : ReceivedFrame
{
    public struct ByteDoubleData
    {
        private byte m_bKind;
        private double m_dSpeed;
        private double m_dCourse;
        private double m_dVerticalSpeed;
        public byte Kind
        {
           get { return m_bKind; }
           set { m_bKind = value; }
        }
        public double Speed
        {
           get { return m_dSpeed; }
           set { m_dSpeed = value; }
        }
        public double Course
        {
           get { return m_dCourse; }
           set { m_dCourse = value; }
        }
        public double VerticalSpeed
        {
           get { return m_dVerticalSpeed; }
           set { m_dVerticalSpeed = value; }
        }
    }

    /// <summary>
    /// Only the constructor assigns this, through the private setter. Because ByteDoubleData is a
    /// struct, callers receive a copy, so changing its properties leaves the frame's stored content
    /// unchanged.
    /// </summary>
    private ByteDoubleData m_oData;
    /// <summary>
    ///Structure which stores the frame content 
    /// </summary>
    public ByteDoubleData Data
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

    public ByteDoubleFrame(IFrameBuilder2 frame) :
          base(frame, ReceiverCapability.ByteDouble)
    {
        try
        {
            ByteDoubleData data = new ByteDoubleData();

            data.Kind = FrameAccessor.GetValue(frame);
            data.Speed = FrameAccessor.GetSingleValue(frame);
            data.Course = FrameAccessor.GetSingleValue(frame);
            data.VerticalSpeed = FrameAccessor.GetSingleValue(frame);

            Data = data;
            SetTimestamp(frame.Timestamp);

            Log.Instance<ByteDoubleFrame>(this).DebugFormat(ResourceText.GetString(29894), data.Speed, data.VerticalSpeed);
        }
        catch (Exception ex)
        {
            Log.Instance<ByteDoubleFrame>(this).Error(ex.Message, ex);
        }
    }
}
