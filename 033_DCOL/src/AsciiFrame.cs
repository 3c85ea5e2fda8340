using System;
using System.Text;
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.Core.Framing;
using Brimeto.Logging;

internal sealed class AsciiFrame : DcolReceivedDataBase
{
    public AsciiFields Payload { get; private set; }

    /// <summary>
    /// Fields hold the raw fixed-width text with padding kept; no trimming or parsing is done here.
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
            // Fields are read strictly in sequence, each read taking the next chunk of the frame.
            // Reordering or resizing any read shifts every later field. The widths
            // 8+8+5+5+5+8+2+2+2+10+31+31+31 add up to 148 characters in total.
            byte[] token = FrameAccessor.GetValue(frame, 8);

            {
                {
                    var tsdate = token;
                    // Encoding.ASCII turns any byte above 0x7F into '?', so fields keep their byte
                    // length but not non-ASCII content.
                    content.SourceId = Encoding.ASCII.GetString(tsdate, 0, tsdate.Length);
                    token = FrameAccessor.GetValue(frame, 8);
                }

                var gpgga = token;
                content.TargetId = Encoding.ASCII.GetString(gpgga, 0, gpgga.Length);
                token = FrameAccessor.GetValue(frame, 5);
            }

            var plat = token;
            content.CodeA = Encoding.ASCII.GetString(plat, 0, plat.Length);
            token = FrameAccessor.GetValue(frame, 5);

            {
                var north = token;
                content.CodeB = Encoding.ASCII.GetString(north, 0, north.Length);
                token = FrameAccessor.GetValue(frame, 5);
            }

            var plon = token;
            content.CodeC = Encoding.ASCII.GetString(plon, 0, plon.Length);
            token = FrameAccessor.GetValue(frame, 8);

            {
                var ew = token;
                content.Date = Encoding.ASCII.GetString(ew, 0, ew.Length);
                token = FrameAccessor.GetValue(frame, 2);
            }

            var extqual = token;
            content.FlagsA = Encoding.ASCII.GetString(extqual, 0, extqual.Length);
            token = FrameAccessor.GetValue(frame, 2);

            {
                var nstat = token;
                content.FlagsB = Encoding.ASCII.GetString(nstat, 0, nstat.Length);
                token = FrameAccessor.GetValue(frame, 2);
            }

            var hdop = token;
            content.Checksum = Encoding.ASCII.GetString(hdop, 0, hdop.Length);
            token = FrameAccessor.GetValue(frame, 10);

            {
                var alt = token;
                content.Reserved = Encoding.ASCII.GetString(alt, 0, alt.Length);
                token = FrameAccessor.GetValue(frame, 31);
            }

            var geoid = token;
            content.Description = Encoding.ASCII.GetString(geoid, 0, geoid.Length);
            token = FrameAccessor.GetValue(frame, 31);

            {
                var aod = token;
                content.Remarks = Encoding.ASCII.GetString(aod, 0, aod.Length);
                token = FrameAccessor.GetValue(frame, 31);
            }

            var sid = token;
            content.Trailer = Encoding.ASCII.GetString(sid, 0, sid.Length);

            // Payload is assigned only after all thirteen fields are decoded, so it is never
            // exposed half-filled.
            this.Payload = content;
            // The frame's own publish timestamp is used rather than the current time.
            SetTimestamp(((IPublishable)frame).Timestamp);
        }
        catch (Exception ex)
        {
            // The exception is logged and swallowed, so a failed read leaves Payload null and the
            // timestamp unset; callers must check Payload before using it.
            Log.Instance<AsciiFrame>(this).Error(ex.Message, ex);
        }
    }
}
