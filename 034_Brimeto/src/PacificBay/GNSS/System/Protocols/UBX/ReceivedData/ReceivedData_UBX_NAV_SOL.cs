/*
 * Decodes a UBX NAV-SOL frame payload into an immutable SOLData record. The record holds time, fix
 * type, ECEF position and velocity, accuracy estimates, PDOP and satellite count. The constructor
 * pulls each field from the frame through FrameAccessor in fixed payload order, builds SOLData,
 * then sets Data and calls MarkValid with the frame timestamp. If any read throws, the error is
 * logged and Data stays null without MarkValid. FixType and SolutionFlagsType give names to the
 * raw fix and flag bytes, which SOLData stores as plain Byte values.
 */
using System;
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.Core.Framing;
using Brimeto.PacificBay.GNSS.System.Protocols.UBX.ReceivedData;
using Brimeto.Logging;

namespace Brimeto.PacificBay.GNSS.System.Protocols.UBX.ReceivedData
{
    internal sealed class ReceivedData_UBX_NAV_SOL : UBXReceivedDataBase
    {
        public SOLData Data { get; private set; }

        public ReceivedData_UBX_NAV_SOL(IUBXReceivedFrame frame)
            : base(frame, UBXReceivedDataID.NAV_SOL)
        {
            // By the widths read, the payload consumed is 48 bytes: 4+4+2+1+1, three 4-byte
            // coordinates, 4, three 4-byte velocities, 4, 2, 1 and 1. Inserting, removing or
            // reordering a read shifts every later field.
            try
            {
                UInt32 timeOfWeek = FrameAccessor.GetUInt32Value(frame); // time of week
                Int32 timeOfWeekFraction = FrameAccessor.GetInt32Value(frame); // time of week fraction
                Int16 week = FrameAccessor.GetInt16Value(frame); // GPS week
                Byte fixType = FrameAccessor.GetValue(frame); // GPS fix type
                Byte flags = FrameAccessor.GetValue(frame); // GPS fix status flags
                Int32 ecefX = FrameAccessor.GetInt32Value(frame); // ECEF X
                Int32 ecefY = FrameAccessor.GetInt32Value(frame); // ECEF Y
                Int32 ecefZ = FrameAccessor.GetInt32Value(frame); // ECEF Z
                UInt32 posEstimate = FrameAccessor.GetUInt32Value(frame); // Position estimate
                Int32 ecefvelX = FrameAccessor.GetInt32Value(frame); // ECEF Velocity X
                Int32 ecefvelY = FrameAccessor.GetInt32Value(frame); // ECEF Velocity Y
                Int32 ecefvelZ = FrameAccessor.GetInt32Value(frame); // ECEF Velocity Z
                UInt32 spdEstimate = FrameAccessor.GetUInt32Value(frame); // Speed estimate
                UInt16 pDop = FrameAccessor.GetUInt16Value(frame); // PDOP
                // This byte must still be consumed so that posSVCount comes from the correct
                // position.
                FrameAccessor.GetValue(frame); // reserved
                Byte posSVCount = FrameAccessor.GetValue(frame); // Number of current satellites used for a position

                // Values pass through unscaled; any unit conversion is left to consumers of
                // SOLData.
                SOLData solData = new SOLData(timeOfWeek, timeOfWeekFraction, week, fixType, flags, ecefX, ecefY, ecefZ, posEstimate, ecefvelX, ecefvelY, ecefvelZ, 
                    spdEstimate, pDop, posSVCount);

                Data = solData;
                MarkValid(frame.Timestamp);
            }
            catch (Exception ex)
            {
                Log.Instance<ReceivedData_UBX_NAV_SOL>(this).Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// None and NoFix share the value 0, so either name matches a fix byte of 0.
        /// </summary>
        public enum FixType : Byte
        {
            None = 0,
            NoFix = 0x00,
            DeadReckoningOnly = 0x01,
            TwoDimensions = 0x02,
            ThreeDimensions = 0x03,
            GPSAndDeadReckoning = 0x04,
            TimeOnly = 0x05
        }

        /// <summary>
        /// The bits combine: a flag byte 0x0D reads as GPSFixOK | WeekSet | TimeOfWeekSet, with
        /// DGPSSolution clear.
        /// </summary>
        [Flags]
        public enum SolutionFlagsType : Byte
        {
            None = 0,
            GPSFixOK = 0x01,
            DGPSSolution = 0x02,
            WeekSet = 0x04,
            TimeOfWeekSet = 0x08,
        }

        /// <summary>
        /// All properties have private setters assigned only in the constructor, so a SOLData
        /// instance does not change after parsing.
        /// </summary>
        public class SOLData
        {
            public UInt32 TimeOfWeekMS { get; private set; }
            public Int32 TimeOfWeekFractionalNS { get; private set; }
            public Int16 Week { get; private set; }
            public Byte FixType { get; private set; }
            public Byte SolutionFlags { get; private set; }
            public Int32 ECEFX { get; private set; }
            public Int32 ECEFY { get; private set; }
            public Int32 ECEFZ { get; private set; }
            public UInt32 PositionEstimate { get; private set; }
            public Int32 ECEFVelocityX { get; private set; }
            public Int32 ECEFVelocityY { get; private set; }
            public Int32 ECEFVelocityZ { get; private set; }
            public UInt32 SpeedEstimate { get; private set; }
            public UInt16 PDOP { get; private set; }
            public Byte PositionSVCount { get; private set; }

            public SOLData(UInt32 timeOfWeekMS, Int32 timeOfWeekFractionalNS, Int16 week, Byte fixType, Byte solutionFlags, Int32 ecefX, Int32 ecefY, Int32 ecefZ, 
                UInt32 positionEstimate, Int32 ecefVelocityX, Int32 ecefVelocityY, Int32 ecefVelocityZ, UInt32 speedEstimate, 
                UInt16 pdop, Byte positionSVCount)
            {
                TimeOfWeekMS = timeOfWeekMS;
                TimeOfWeekFractionalNS = timeOfWeekFractionalNS;
                Week = week;
                FixType = fixType;
                SolutionFlags = solutionFlags;
                ECEFX = ecefX;
                ECEFY = ecefY;
                ECEFZ = ecefZ;
                PositionEstimate = positionEstimate;
                ECEFVelocityX = ecefVelocityX;
                ECEFVelocityY = ecefVelocityY;
                ECEFVelocityZ = ecefVelocityZ;
                SpeedEstimate = speedEstimate;
                PDOP = pdop;
                PositionSVCount = positionSVCount;
            }
        }
    }
}
