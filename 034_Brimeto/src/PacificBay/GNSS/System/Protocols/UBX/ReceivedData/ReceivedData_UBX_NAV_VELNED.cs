/*
 * Decodes a UBX NAV-VELNED frame payload into an immutable VELNEDData record. The record holds
 * north, east and down velocity, 3D and 2D speed, heading, and speed and heading estimates. The
 * constructor reads nine 4-byte values, 36 bytes in all, in payload order through FrameAccessor.
 * It then sets Data and calls MarkValid with the frame timestamp. On any exception it only logs,
 * so Data stays null and the object is not marked valid.
 */
using System;
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.Core.Framing;
using Brimeto.PacificBay.GNSS.System.Protocols.UBX.ReceivedData;
using Brimeto.Logging;

namespace Brimeto.PacificBay.GNSS.System.Protocols.UBX.ReceivedData
{
    internal sealed class ReceivedData_UBX_NAV_VELNED : UBXReceivedDataBase
    {
        public VELNEDData Data { get; private set; }

        public ReceivedData_UBX_NAV_VELNED(IUBXReceivedFrame frame)
            : base(frame, UBXReceivedDataID.NAV_VELNED)
        {
            try
            {
                UInt32 timeOfWeek = FrameAccessor.GetUInt32Value(frame); // time of week
                // The velocity components and the heading are read signed, while the speeds and
                // estimates are read unsigned. Changing a read's type changes how the same four
                // bytes are interpreted.
                Int32 velocityNorth = FrameAccessor.GetInt32Value(frame); // NED north velocity
                Int32 velocityEast = FrameAccessor.GetInt32Value(frame); // NED east velocity
                Int32 velocityDown = FrameAccessor.GetInt32Value(frame); // NED down velocity
                UInt32 speed3D = FrameAccessor.GetUInt32Value(frame); // Speed 3d
                UInt32 speed2D = FrameAccessor.GetUInt32Value(frame); // Speed 2d
                Int32 heading = FrameAccessor.GetInt32Value(frame); // Heading
                UInt32 speedEstimate = FrameAccessor.GetUInt32Value(frame); // Speed estimate
                UInt32 headingEstimate = FrameAccessor.GetUInt32Value(frame); // Heading estimate

                // Values are stored as read, with no scaling into physical units.
                VELNEDData velocityData = new VELNEDData(timeOfWeek, velocityNorth, velocityEast, velocityDown, speed3D, speed2D, heading, speedEstimate, headingEstimate);

                Data = velocityData;
                MarkValid(frame.Timestamp);
            }
            catch (Exception ex)
            {
                Log.Instance<ReceivedData_UBX_NAV_VELNED>(this).Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Properties are set only in the constructor, so each instance is a fixed snapshot of one
        /// frame.
        /// </summary>
        public class VELNEDData
        {
            public UInt32 TimeOfWeekMS { get; private set; }
            public Int32 VelocityNorth { get; private set; }
            public Int32 VelocityEast { get; private set; }
            public Int32 VelocityDown { get; private set; }
            public UInt32 Speed3D { get; private set; }
            public UInt32 Speed2D { get; private set; }
            public Int32 Heading { get; private set; }
            public UInt32 SpeedEstimate { get; private set; }
            public UInt32 HeadingEstimate { get; private set; }

            public VELNEDData(UInt32 timeOfWeekMS, Int32 velocityNorth, Int32 velocityEast, Int32 velocityDown, UInt32 speed3D, UInt32 speed2D, Int32 heading, UInt32 speedEstimate, UInt32 headingEstimate)
            {
                TimeOfWeekMS = timeOfWeekMS;
                VelocityNorth = velocityNorth;
                VelocityEast = velocityEast;
                VelocityDown = velocityDown;
                Speed3D = speed3D;
                Speed2D = speed2D;
                Heading = heading;
                SpeedEstimate = speedEstimate;
                HeadingEstimate = headingEstimate;
            }
        }
    }
}
