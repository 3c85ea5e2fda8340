/*
 * Defines the status carried by OmniSTARStatusReceived: service and tracking status from the
 * shared enumerations, the satellite, FrequencyHz, data rate, error rate and SNR. The status is
 * cloneable and equatable.
 */
using System;
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.GNSS.Core.Constants;
using Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types;

namespace Brimeto.PacificBay.GNSS.System.GNSS.RTC.ReceivedData
{
    public interface IRTCStatusOmniSTAR : IRTCReceivedData
                                        , IPublishable
                                        , ICloneable
                                        , IEquatable<IRTCStatusOmniSTAR>
    {
        OmniSTARServiceType Service { get; set; }
        OmniSTARStatusType Status { get; set; }
        OmniSTARSatelliteType SVID { get; set; }
        uint FrequencyHz { get; set; }
        ushort DataRate { get; set; }
        int ErrorRate { get; set; }
        double SNR { get; set; }
    }
}
