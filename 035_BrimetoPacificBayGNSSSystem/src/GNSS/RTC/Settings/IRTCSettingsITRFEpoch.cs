/*
 * Defines ITRF epoch settings with typed fields: frame flag, a short epoch, tectonic plate and an
 * ApplyFlagType value, plus a Clone that returns the interface type.
 */
using System;
using Brimeto.PacificBay.GNSS.Corrections;
using Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types;

namespace Brimeto.PacificBay.GNSS.System.GNSS.RTC.Settings
{
    public interface IRTCSettingsITRFEpoch : IEquatable< IRTCSettingsITRFEpoch >
    {
        FrameFlagType FrameFlag { get; set; }

        short Epoch { get; set; }

        TectonicPlateType TectonicPlate { get; set; }

        ApplyFlagType ApplyFlag { get; set; }

        IRTCSettingsITRFEpoch Clone();
    }
}
