/*
 * Holds receiver charging, power, battery threshold, antenna and accuracy flags as settable
 * properties and, through IEquatable, lets two status values be compared for equality.
 */
using System;

namespace Brimeto.PacificBay.GNSS.System.GNSS.ReceivedData.Status
{
    public interface IHardwareStatus : IEquatable<IHardwareStatus>
    {
        bool IsCharging { get; set; }
        double PowerPercent { get; set; }
        double BatteryLowPercent { get; set; }
        double BatteryDeadPercent { get; set; }
        bool AntennaConnected { get; set; }
        bool ExternalAntenna { get; set; }
        bool HighAccuracyEnabled { get; set; }
    }
}
