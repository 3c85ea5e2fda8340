using System;
using Brimeto.PacificBay.GNSS.System.GNSS.Data;

namespace Brimeto.PacificBay.GNSS.System.GNSS.Capabilities
{
    /// <summary>
    /// Satellite systems as bits of IReceiverCapabilities.SupportedGNSS.
    /// </summary>
    [Flags]
    public enum GNSSSignalConstellation
    {
        GPS = ReceiverCapabilitiesConstants.GNSS.GPS,
        SBAS = ReceiverCapabilitiesConstants.GNSS.SBAS,
        GLONASS = ReceiverCapabilitiesConstants.GNSS.GLONASS,
        GALILEO = ReceiverCapabilitiesConstants.GNSS.Galileo,
        BEIDOU = ReceiverCapabilitiesConstants.GNSS.BeiDou,
        QZSS = ReceiverCapabilitiesConstants.GNSS.QZSS
    }
}
