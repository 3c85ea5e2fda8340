/*
 * Bundles receiver and realtime settings into one cloneable, equatable send-data item; Differences
 * compares it with another configuration part by part.
 */
using System;

namespace Brimeto.PacificBay.GNSS.System.GNSS.SendData
{
    using Brimeto.PacificBay.GNSS.System.GNSS.RTC.SendData;

    [Flags]
    public enum ReceiverConfigurationDifference
    {
        Equal = 0,
        ReceiverSettings = 1 << 0,
        RealtimeSettings = 1 << 1,

        All =
              ReceiverSettings
            | RealtimeSettings,
    }

    public interface IReceiverConfiguration
        : IGNSSSendData
        , ICloneable
        , IEquatable<IReceiverConfiguration>
    {
        IReceiverSettings ReceiverSettings { get; set; }
        IRealtimeSettings RealtimeSettings { get; set; }

        /// <summary>
        /// The result combines flags: Equal (0) when neither part differs, RealtimeSettings (2)
        /// when only that part differs, All (3) when both do.
        /// </summary>
        ReceiverConfigurationDifference Differences(IReceiverConfiguration other);
    }
}
