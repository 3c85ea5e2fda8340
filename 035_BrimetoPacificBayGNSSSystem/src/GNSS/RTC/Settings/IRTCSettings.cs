using System;
using System.Linq;
using Brimeto.PacificBay.Device.Framework.Basic;
using Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types;

namespace Brimeto.PacificBay.GNSS.System.GNSS.RTC.Settings
{
    public interface IRTCSettings : IEquatable<IRTCSettings>
    {
        /// <summary>
        /// Primary correction source; BackupSource is used next.
        /// </summary>
        RTCSourceType Source { get; set; }
        
        RTCBackupSourceType BackupSource { get; set; }

        /// <summary>
        /// The number of milliseconds before removing RTC calibration from the solution. 
        /// </summary>
        RTCAgeLimit RTCAgeLimit { get; set; }


        /// <summary>
        /// Zero - Use the receivers internal antenna
        /// Non-Zero:
        /// Combination of values defined in UserConfigConstants.AntennaConstants.
        /// SeeEquipment Codes Section 2.1.4 of BrimetoRTXSetupProtocolV2.pdf for detailed information.
        /// 
        /// Antenna Height, Antenna Offset, Antenna Offset Horizontal Azimuth 
        /// Hence, since these are in the same transaction as part of the SettingsToReceiver
        /// transaction, we need to consider how we wish to define these entities. As is the
        /// AntennaType encodes these other entities according to the following bit table.
        /// +=============+==========================================================+=========+
        /// |    BITS     |                           VALUES                         | RESOLUTION
        /// +=============+==========================================================+=========+
        /// |  14 & 15    | Reserved
        /// |  2 - 13     | Antenna Height (0m through to 81.91m)
        /// |  0 And 1    |  => b01 = Vertical Antenna Offset
        /// |             |  => b0  = Horizontal Antenna Offset
        /// |             |  => b1  =  (0) Horizontal Azimuth     or      (1) Horizontal Radius
        /// +=============+==========================================================+=========+
        /// </summary>
        int AntennaType { get; set; }

        /// <summary>
        /// Returns a typed copy so settings can be changed without altering the one in use.
        /// </summary>
        IRTCSettings Clone();
    }
}
