/*
 * Defines RTK radio settings: flags, mode, application, INS mode, base mode, station number,
 * channel ID and an enable switch. Clone returns a typed copy rather than object.
 */
using System;
using Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types;

namespace Brimeto.PacificBay.GNSS.System.GNSS.RTC.Settings
{
    public interface IRTCSettingsRTKRadio : IEquatable< IRTCSettingsRTKRadio >
    {
        RTKRadioFlagType RTKFlags { get; set; }

        RTKRadioModeType RTKMode { get; set; }

        RTKRadioApplicationType RTKApplication { get; set; }

        RTKRadioINSModeType INSMode { get; set; }

        int StationID { get; set; }

        bool EnableRTKRadio { get; set; }

        int RTKRadioChannelID { get; set; }

        RTKRadioBaseModeType RTKRadioBaseMode { get; set; }

        IRTCSettingsRTKRadio Clone();
    }
}
