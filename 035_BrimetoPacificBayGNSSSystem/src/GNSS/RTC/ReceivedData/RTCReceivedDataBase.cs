using System;
using Brimeto.PacificBay.Core;

namespace Brimeto.PacificBay.GNSS.System.GNSS.RTC.ReceivedData
{
    /// <summary>
    /// Base for realtime correction status; valid once it carries a time stamp.
    /// </summary>
    public abstract class RTCReceivedDataBase : PublishableBase, IRTCReceivedData
    {
        protected RTCReceivedDataBase()
        {
        }

        protected RTCReceivedDataBase(RTCReceivedDataBase other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            Timestamp = other.Timestamp;
        }
    }
}
