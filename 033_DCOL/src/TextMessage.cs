using System;
using System.Text;
using Brimeto.Logging;
using Brimeto.PacificBay.Core.Framing;


/// <summary>
/// Receive text message frame
/// </summary>
internal sealed class TextMessage : DcolReceivedDataBase
{
    /// <summary>
    /// Frame type identifier of this frame
    /// </summary>
    private const ushort FrameTypeId = 110;

    /// <summary>
    /// Get the text body
    /// </summary>
    public string Text
    {
        get { return m_text; }
        private set { m_text = value; }
    }

    /// <summary>
    /// Constructor
    /// </summary>
    public TextMessage(FrameBuffer frame)
        : base(frame, (FrameType)FrameTypeId)
    {
        try
        {
            byte[] bytes;               

            // The whole payload length is read as text bytes, so the frame carries nothing but the
            // message body.
            FrameAccessor.GetValue(frame, out bytes, frame.PayloadLength, false);               

            // ASCII decoding turns any byte above 127 into a replacement character.
            Text = Encoding.ASCII.GetString(bytes, 0, bytes.Length);
            
            SetTimestamp(frame.Timestamp);
        }
        catch (Exception ex)
        {
            // After a failure Text stays null and no timestamp is set.
            Log.Instance(this).Error(ex.Message, ex);
        }
    }

    /// <summary>
    /// Storage location for Text property
    /// </summary>
    private string m_text;
 
}
