using System;
using Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types;

namespace Brimeto.PacificBay.GNSS.System.GNSS.RTC.Settings
{
    /// <summary>
    /// Used to indicate what to do with the FrameFlag, Epoch, and TectonicPlate fields.
    /// </summary>
    [Flags]
    public enum ApplyFlagType : ushort
    {
        None = 0x00,
        RTX = 0x0001,

        /// <summary>
        /// Every bit set, so it also covers flags added in future.
        /// </summary>
        All = 0xffff
    }

    /// <summary>
    /// Determines in which epoch users are positioned.
    /// </summary>
    [Flags]
    public enum FrameFlagType : byte
    {
        /// <summary>
        /// Zero value: with no bits set this is the default, so do not test it with HasFlag.
        /// </summary>
        LocalSite = 0x00,

        ITRFCurrentEpoch = 0x01,

        ITRFFixedEpoch = 0x02,

        Unknown = 0x04
    }

    public enum TectonicPlateType : byte
    {
        /// <summary>
        /// Only automatic plate selection is defined.
        /// </summary>
        Auto = 0x00
    }
}
