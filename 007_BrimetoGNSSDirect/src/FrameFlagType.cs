/*
 * Byte flags; LocalSite is zero, so HasFlag(LocalSite) is always true.
 */
using System;

namespace Brimeto.GNSSDirect
{
    [CLSCompliantEx( true )]
    [Flags]
    public enum FrameFlagType : byte
    {
        LocalSite = 0x00,
        ITRFCurrentEpoch = 0x01,
        ITRFFixedEpoch = 0x02,
        Unknown = 0x04
    }
}
