/*
 * Decodes a UBX NAV-TIMEGPS frame payload into an immutable TimeGPSData record. The record holds
 * GPS time of week, its fraction, week number, UTC offset, validity flags and time estimate. The
 * constructor reads these 16 bytes in payload order through FrameAccessor, then sets Data and
 * calls MarkValid with the frame timestamp. If a read throws, the error is logged, Data stays null
 * and MarkValid is not called.
 */
using System;
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.Core.Framing;
using Brimeto.PacificBay.GNSS.System.Protocols.UBX.ReceivedData;
using Brimeto.Logging;

namespace Brimeto.PacificBay.GNSS.System.Protocols.UBX.ReceivedData
{
    internal sealed class ReceivedData_UBX_NAV_TIMEGPS : UBXReceivedDataBase
    {
        public TimeGPSData Data { get; private set; }

        public ReceivedData_UBX_NAV_TIMEGPS(IUBXReceivedFrame frame)
            : base(frame, UBXReceivedDataID.NAV_TIMEGPS)
        {
            try
            {
                UInt32 timeOfWeek = FrameAccessor.GetUInt32Value(frame); // time of week
                Int32 timeOfWeekFraction = FrameAccessor.GetInt32Value(frame); // time of week fraction
                Int16 week = FrameAccessor.GetInt16Value(frame); // GPS week
                Byte utcOffsetSecs = FrameAccessor.GetValue(frame); // Leap second offset UTC to GPS time
                // This is kept as a raw byte; cast it to ValidFlags to test which time fields are
                // marked valid.
                Byte flags = FrameAccessor.GetValue(frame); // bitfield
                UInt32 timeEstimate = FrameAccessor.GetUInt32Value(frame); // Time estimate

                TimeGPSData timeGpsData = new TimeGPSData(timeOfWeek, timeOfWeekFraction, week, utcOffsetSecs, flags, timeEstimate);

                Data = timeGpsData;
                MarkValid(frame.Timestamp);
            }
            catch (Exception ex)
            {
                Log.Instance<ReceivedData_UBX_NAV_TIMEGPS>(this).Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// The bits combine: flags 0x03 means TimeOfWeek | Week, with the UTC bit clear, and 0x00
        /// maps to None.
        /// </summary>
        [Flags]
        public enum ValidFlags : byte
        {
            None = 0,
            TimeOfWeek = 0x01,
            Week = 0x02,
            UTC = 0x04,
        }

        /// <summary>
        /// Properties are assigned only by the constructor, so the record does not change after
        /// parsing.
        /// </summary>
        public class TimeGPSData
        {
            public UInt32 TimeOfWeekMS { get; private set; }
            public Int32 TimeOfWeekFractionalNS { get; private set; }
            public Int16 Week { get; private set; }
            public Byte UTCOffsetSecs { get; private set; }
            public Byte ValidFlags { get; private set; }
            public UInt32 TimeEstimate { get; private set; }

            public TimeGPSData(UInt32 timeOfWeekMS, Int32 timeOfWeekFractionalNS, Int16 week, Byte utcOffsetSecs, Byte validFlags, UInt32 timeEstimate)
            {
                TimeOfWeekMS = timeOfWeekMS;
                TimeOfWeekFractionalNS = timeOfWeekFractionalNS;
                Week = week;
                UTCOffsetSecs = utcOffsetSecs;
                ValidFlags = validFlags;
                TimeEstimate = timeEstimate;
            }
        }
    }
}
