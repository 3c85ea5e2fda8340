/*
 * Bit flags for L-band sources, where Both equals OmniSTAR combined with RTX.
 */
using System;

namespace Brimeto.PacificBay.GNSS.System.GNSS.Data
{
    [Flags]
    public enum LBandType
    {
        None = 0x00,
        OmniSTAR = 0x01,
        RTX = 0x02,
        Both = 0x03
    }
}
