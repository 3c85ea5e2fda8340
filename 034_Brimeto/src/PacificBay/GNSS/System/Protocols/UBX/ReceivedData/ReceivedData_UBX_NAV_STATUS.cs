/*
 * Decodes a UBX NAV-STATUS frame payload into an immutable StatusData record of time of week, fix
 * type, status flag bytes and start-up timing. The constructor reads 16 bytes in payload order
 * through FrameAccessor: a 4-byte value, four single bytes, then two 4-byte values. It then sets
 * Data and calls MarkValid with the frame's timestamp. On any exception it only logs, so Data
 * stays null and the object is not marked valid.
 */
using System;
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.Core.Framing;
using Brimeto.PacificBay.GNSS.System.Protocols.UBX.ReceivedData;
using Brimeto.Logging;

namespace Brimeto.PacificBay.GNSS.System.Protocols.UBX.ReceivedData
{
    internal sealed class ReceivedData_UBX_NAV_STATUS : UBXReceivedDataBase
    {
        public StatusData Data { get; private set; }

        public ReceivedData_UBX_NAV_STATUS(IUBXReceivedFrame frame)
            : base(frame, UBXReceivedDataID.NAV_STATUS)
        {
            try
            {
                UInt32 timeOfWeek = FrameAccessor.GetUInt32Value(frame); // time of week
                Byte fixType = FrameAccessor.GetValue(frame); // GPS fix type
                Byte flags = FrameAccessor.GetValue(frame); // Navigation status flags
                Byte fixstat = FrameAccessor.GetValue(frame); // Fix status information
                Byte flags2 = FrameAccessor.GetValue(frame); // Extra flags
                UInt32 timeToFirstFix = FrameAccessor.GetUInt32Value(frame); // Time to first fix
                UInt32 timeSinceStart = FrameAccessor.GetUInt32Value(frame); // Time since start-up 
                // The order of the arguments must match StatusData's constructor, since several
                // adjacent parameters share the Byte or UInt32 type and a swap would still
                // compile.
                StatusData stData = new StatusData(timeOfWeek, fixType, flags, fixstat, flags2, timeToFirstFix, timeSinceStart);

                Data = stData;
                MarkValid(frame.Timestamp);
            }
            catch (Exception ex)
            {
                Log.Instance<ReceivedData_UBX_NAV_STATUS>(this).Error(ex.Message, ex);
            }
        }

        public class StatusData
        {
            /// <summary>
            /// This enum is declared without an underlying type, so it is int-based, and the Byte
            /// NavigationFlags must be cast before its bits are tested; for example, 0x05 gives
            /// GPSFixOK | WeekNumberSet. With no zero member, a value of 0 has no name.
            /// </summary>
            [Flags]
            public enum NavigationStatusFlags
            {
                GPSFixOK = 0x01,
                DifferentialSolution = 0x02,
                WeekNumberSet = 0x04,
                TimeOfWeekSet = 0x08,
            }

            public UInt32 TimeOfWeekMS { get; private set; }
            public Byte FixType { get; private set; }
            public Byte NavigationFlags { get; private set; }
            public Byte FixStatus { get; private set; }
            public Byte Flags2 { get; private set; }
            public UInt32 TimeToFirstFix { get; private set; }
            public UInt32 TimeSinceStartMS { get; private set; }

            public StatusData(UInt32 timeOfWeekMS, Byte fixType, Byte navigationFlags, Byte fixStatus, Byte flags2, UInt32 timeToFirstFix, UInt32 timeSinceStartMS)
            {
                TimeOfWeekMS = timeOfWeekMS;
                FixType = fixType;
                NavigationFlags = navigationFlags;
                FixStatus = fixStatus;
                Flags2 = flags2;
                TimeToFirstFix = timeToFirstFix;
                TimeSinceStartMS = timeSinceStartMS;
            }
        }
    }
}
