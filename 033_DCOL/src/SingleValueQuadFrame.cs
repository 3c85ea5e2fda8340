/*
 * Reads Pdop, Hdop, Vdop and Tdop from a received frame in that order, stores them in Data and
 * sets the timestamp from the frame, logging only Pdop at debug level. Each value is fetched
 * through GetSingleValue and held in a double field. If a read throws, the error is logged and
 * swallowed, so the object exists with Data still zero.
 */
using Brimeto.PacificBay.Core.Framing;
using Brimeto.Logging;
using System;

internal sealed class SingleValueQuadFrame : ReceivedFrame
{
    public struct SingleValueQuad
    {
        private double m_dPdop;
        private double m_dHdop;
        private double m_dVdop;
        private double m_dTdop;
        public double Pdop
        {
           get { return m_dPdop; }
           set { m_dPdop = value; }
        }
        public double Hdop
        {
           get { return m_dHdop; }
           set { m_dHdop = value; }
        }
        public double Vdop
        {
           get { return m_dVdop; }
           set { m_dVdop = value; }
        }
        public double Tdop
        {
           get { return m_dTdop; }
           set { m_dTdop = value; }
        }
    }

    private SingleValueQuad m_oData;
    /// <summary>
    ///Structure which stores the frame content 
    /// </summary>
    public SingleValueQuad Data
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

    public SingleValueQuadFrame(IFrameBuilder2 frame) :
          base(frame, ReceiverCapability.SingleValueQuad)
    {
        try
        {
            SingleValueQuad data = new SingleValueQuad();

            data.Pdop = FrameAccessor.GetSingleValue(frame);
            data.Hdop = FrameAccessor.GetSingleValue(frame);
            data.Vdop = FrameAccessor.GetSingleValue(frame);
            data.Tdop = FrameAccessor.GetSingleValue(frame);

            // Data is set only once all four reads succeed, so callers never see a partly filled
            // quad.
            Data = data;
            SetTimestamp(frame.Timestamp);

            Log.Instance<SingleValueQuadFrame>(this).DebugFormat(ResourceText.GetString(19407), data.Pdop);
        }
        catch (Exception ex)
        {
            Log.Instance<SingleValueQuadFrame>(this).Error(ex.Message, ex);
        }
    }
}
