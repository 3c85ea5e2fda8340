using System;
using Brimeto.PacificBay.GNSS.System.GNSS.Data;

namespace Brimeto.PacificBay.GNSS.System.GNSS.Capabilities
{
    /// <summary>
    /// Frequency bands as bits of IReceiverCapabilities.SupportedFrequencyBands.
    /// </summary>
    [Flags]
    public enum FrequencyBand
    {
        L1 = ReceiverCapabilitiesConstants.FrequencyBands.L1,
        L1_OF = ReceiverCapabilitiesConstants.FrequencyBands.G1,
        E1 = ReceiverCapabilitiesConstants.FrequencyBands.E1,
        B1I = ReceiverCapabilitiesConstants.FrequencyBands.B1
    }
}
