/*
 * Defines one subscription entry: its type, start and end dates and an exemption kind. These
 * entries arrive as values in the dictionary of RTXSubscriptionStatusReceived, keyed by
 * RTXSubscriptionType.
 */
using System;
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types;

namespace Brimeto.PacificBay.GNSS.System.GNSS.RTC.ReceivedData
{
    public interface IRTCStatusRTXSubscription : IRTCReceivedData
                                               , IPublishable
                                               , ICloneable
                                               , IEquatable< IRTCStatusRTXSubscription >
    {
        RTXSubscriptionType Type { get; set; }
        DateTime StartDate { get; set; }
        DateTime EndDate { get; set; }
        RTXExemptionType Exemption { get; set; }
    }
}
