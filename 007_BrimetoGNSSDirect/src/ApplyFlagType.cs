/*
 * Flag set where All covers the low sixteen bits, including RTX.
 */
using System;

namespace Brimeto.GNSSDirect
{
    [CLSCompliantEx( true )]
    [Flags]
    public enum ApplyFlagType : int
    {
        None = 0x00000,
        RTX = 0x00001,
        All = 0xFFFF
    }
}
