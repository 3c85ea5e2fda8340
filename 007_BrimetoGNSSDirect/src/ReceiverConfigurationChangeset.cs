/*
 * Flags, so ReceiverSettings | RealtimeSettings gives 3, meaning both changed.
 */
using System;

namespace Brimeto.GNSSDirect
{
    [CLSCompliantEx( true )]
    [Flags]
    public enum ReceiverConfigurationChangeset : int
    {
        None = 0,
        ReceiverSettings = 1,
        RealtimeSettings = 2
    }
}
