/*
 * Decodes a status frame whose first payload byte selects its layout. 160 reads a report with
 * sequence, channel, a 32-bit timestamp and status. 161 reads an acknowledgement value, and 162
 * carries no payload. Any other type byte also leaves Payload null. A read failure is logged,
 * leaves Payload null and skips SetTimestamp.
 */
using System;

using Brimeto.Logging;
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.Core.Framing;

internal sealed class StatusFrame2 : DcolReceivedDataBase
{
    public interface IStatusPayload
    {
        byte PayloadId { get; }
    }

    public class ModeStatusPayload : IStatusPayload
    {
        private byte _mode;
        private byte _value;

        public byte Mode { get => _mode; set => _mode = value; }

        public byte Value { get => _value; set => _value = value; }

        /// <summary>
        /// Returns Mode, which the constructor fills with the raw type byte, so an acknowledgement
        /// reports 161.
        /// </summary>
        byte IStatusPayload.PayloadId => Mode;
    }

    public class StatusReportPayload : IStatusPayload
    {
        private byte _code;
        private byte _sequence;
        private byte _channel;
        private uint _timestamp;
        private byte _status;

        public byte Code { get => _code; set => _code = value; }

        public byte Sequence { get => _sequence; set => _sequence = value; }

        public byte Channel { get => _channel; set => _channel = value; }

        public uint Timestamp { get => _timestamp; set => _timestamp = value; }

        public byte Status { get => _status; set => _status = value; }

        /// <summary>
        /// Code holds the raw type byte, so a decoded report's PayloadId is 160.
        /// </summary>
        byte IStatusPayload.PayloadId => Code;

        public enum ReportSize
        {
            Short = 13,
            Long = 15
        }
    }

    public enum StatusFrameType
    {
        Report = 160,
        Ack = 161,
        Idle = 162
    }

    public enum SlotIndex
    {
        Slot0 = 0,
        Slot1 = 1,
        Slot2 = 2,
        Slot3 = 3,
        Slot4 = 4,
        Slot5 = 5,
        Slot6 = 6,
        Slot7 = 7,
        Slot8 = 8,
        Slot9 = 9
    }

    public StatusFrame2(FrameBuffer frame)
        : base(frame, (FrameType)119)
    {
        try
        {
            // The type byte is read first, and every later read depends on its value.
            byte raw_payload_type = FrameAccessor.GetValue(frame);

            // cast raw value to enum
            StatusFrameType payload_type = (StatusFrameType)raw_payload_type;

            switch (payload_type)
            {
                case StatusFrameType.Report:
                    // The initializer's reads run in the order written, matching the wire order of
                    // the report fields. Payload is assigned only after all of them succeed.
                    StatusReportPayload report = new StatusReportPayload
                    {
                        Code = raw_payload_type,
                        Sequence = FrameAccessor.GetValue(frame),
                        Channel = FrameAccessor.GetValue(frame),
                        Timestamp = FrameAccessor.GetUInt32Value(frame),
                        Status = FrameAccessor.GetValue(frame)
                    };

                    this.Payload = report;

                    break;
                case StatusFrameType.Ack:
                    ModeStatusPayload mode = new ModeStatusPayload
                    {
                        Mode = raw_payload_type,
                        Value = FrameAccessor.GetValue(frame)
                    };
                    this.Payload = mode;
                    break;
                // Idle frames carry nothing after the type byte, so Payload stays null. An
                // unlisted type byte matches no case and also leaves it null.
                case StatusFrameType.Idle:
                    break;
            }

            // Reached for any type byte, known or not, provided no read threw.
            SetTimestamp(frame.Timestamp);
        }
        catch (Exception ex)
        {
            Log.Instance<StatusFrame2>(this).Error(ex.Message, ex);
        }
    }

    private IStatusPayload _payload;
    public IStatusPayload Payload { get => _payload; private set => _payload = value; }

}
