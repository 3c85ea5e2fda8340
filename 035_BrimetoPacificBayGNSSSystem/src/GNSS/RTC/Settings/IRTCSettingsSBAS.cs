/*
 * SBAS settings hold only whether test mode is allowed, plus a typed Clone.
 */
using System;

namespace Brimeto.PacificBay.GNSS.System.GNSS.RTC.Settings
{
    public interface IRTCSettingsSBAS : IEquatable< IRTCSettingsSBAS >
    {
        bool AllowTestMode { get; set; }

        IRTCSettingsSBAS Clone();
    }
}
