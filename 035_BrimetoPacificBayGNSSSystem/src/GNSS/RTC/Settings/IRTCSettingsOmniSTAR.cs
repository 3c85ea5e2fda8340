using System;
using Brimeto.PacificBay.GNSS.Core.Constants;
using Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types;

namespace Brimeto.PacificBay.GNSS.System.GNSS.RTC.Settings
{
    public interface IRTCSettingsOmniSTAR : IEquatable< IRTCSettingsOmniSTAR >
    {
        /// <summary>
        /// Off disables OmniSTAR; the satellite, frequency and rate below then have no use.
        /// </summary>
        OmniSTARServiceType Service { get; set; }
        
        /// <summary>
        /// The OmniSTAR satellite link.
        /// Valid values: 1 to 65535
        /// </summary>
        OmniSTARSatelliteType Satellite{ get; set; }

        /// <summary>
        /// OmniSTAR frequency in Hz
        /// Valid values: 0 to 2147483647
        /// </summary>
        uint FrequencyHz{ get; set; }

        /// <summary>
        /// OmniSTAR bitrate in baud
        /// Valid values: 150 | 300 | 600 | 1200
        /// </summary>
        ushort DataRate{ get; set; }

        /// <summary>
        /// A copy so an edit does not change settings already sent.
        /// </summary>
        IRTCSettingsOmniSTAR Clone();
    }
}
