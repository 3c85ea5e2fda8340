/*
 * Decodes a received frame into thirteen fixed-width ASCII text fields and exposes them as a
 * single payload object. The constructor reads the fields one after another with widths that add
 * up to 148 bytes: 8+8+5+5+5+8+2+2+2+10+31+31+31. It then records the frame's timestamp. Any
 * failure is logged rather than thrown.
 */
using System;
using System.Text;
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.Core.Framing;
using Brimeto.Logging;

internal sealed class AsciiFrame : DcolReceivedDataBase
{
    /// <summary>
    /// Stays null if decoding fails, so callers must check it before reading fields.
    /// </summary>
    public AsciiFields Payload { get; private set; }

    /// <summary>
    /// Holds the decoded strings exactly as read, with no trimming or validation.
    /// </summary>
    public class AsciiFields
    {
        public string SourceId;
        public string TargetId;
        public string CodeA;
        public string CodeB;
        public string CodeC;
        public string Date;
        public string FlagsA;
        public string FlagsB;
        public string Checksum;
        public string Reserved;
        public string Description;
        public string Remarks;
        public string Trailer;
    }

    public AsciiFrame(FrameBuffer frame)
        : base(frame, FrameType.Ascii)
    {
        try
        {
            AsciiFields content = new AsciiFields();
            // The field order and widths define the frame layout. Changing one width shifts every
            // later field.
            byte[] token = FrameAccessor.GetValue(frame, 8);
            // Encoding.ASCII turns any byte above 127 into '?', so non-ASCII content is not
            // preserved.
            content.SourceId = Encoding.ASCII.GetString(token, 0, token.Length);
            token = FrameAccessor.GetValue(frame, 8);
            content.TargetId = Encoding.ASCII.GetString(token, 0, token.Length);
            token = FrameAccessor.GetValue(frame, 5);
            content.CodeA = Encoding.ASCII.GetString(token, 0, token.Length);
            token = FrameAccessor.GetValue(frame, 5);
            content.CodeB = Encoding.ASCII.GetString(token, 0, token.Length);
            token = FrameAccessor.GetValue(frame, 5);
            content.CodeC = Encoding.ASCII.GetString(token, 0, token.Length);
            token = FrameAccessor.GetValue(frame, 8);
            content.Date = Encoding.ASCII.GetString(token, 0, token.Length);
            token = FrameAccessor.GetValue(frame, 2);
            content.FlagsA = Encoding.ASCII.GetString(token, 0, token.Length);
            token = FrameAccessor.GetValue(frame, 2);
            content.FlagsB = Encoding.ASCII.GetString(token, 0, token.Length);
            token = FrameAccessor.GetValue(frame, 2);
            content.Checksum = Encoding.ASCII.GetString(token, 0, token.Length);
            token = FrameAccessor.GetValue(frame, 10);
            content.Reserved = Encoding.ASCII.GetString(token, 0, token.Length);
            token = FrameAccessor.GetValue(frame, 31);
            content.Description = Encoding.ASCII.GetString(token, 0, token.Length);
            token = FrameAccessor.GetValue(frame, 31);
            content.Remarks = Encoding.ASCII.GetString(token, 0, token.Length);
            token = FrameAccessor.GetValue(frame, 31);
            content.Trailer = Encoding.ASCII.GetString(token, 0, token.Length);

            // Assigned only after all thirteen fields decode, so a partly filled payload is never
            // exposed.
            this.Payload = content;
            SetTimestamp(frame.Timestamp);
        }
        catch (Exception ex)
        {
            // After an error, both Payload and the timestamp stay unset, and construction still
            // completes.
            Log.Instance<AsciiFrame>(this).Error(ex.Message, ex);
        }
    }
}
