using Brimeto.GNSSDirect;

namespace Brimeto.GNSSDirect
{
    /// <summary>
    /// The types of tectonic plates.
    /// </summary>
    [CLSCompliantEx(true)]
    public enum TectonicPlateType : byte
    {
        /// <summary>
        /// The receiver determines the plate automatically.
        /// </summary>
        Auto = 0,
    }

    /// <summary>
    /// The SBAS Satellites types.
    /// </summary>
    [CLSCompliantEx(true)]
    public enum SBASType : int
    {
        /// <summary>
        /// Invalid
        /// </summary>
        Invalid = 0,

        /// <summary>
        /// WAAS sats.
        /// </summary>
        WAAS = 1,

        /// <summary>
        /// EGNOS sats.
        /// </summary>
        EGNOS = 2,

        /// <summary>
        /// MSAS sats.
        /// </summary>
        MSAS = 3,

        /// <summary>
        /// QZSS satellites.
        /// </summary>
        QZSS = 4,

        /// <summary>
        /// GAGAN satellite.
        /// </summary>
        GAGAN = 5,

        /// <summary>
        /// SDCM satellites.
        /// </summary>
        SDCM = 6,

        /// <summary>
        /// AUSNZ satellites.
        /// </summary>
        AUSNZ = 7
    }

    /// <summary>
    /// band type of tracking channel.
    /// </summary>
    [CLSCompliantEx(true)]
    public enum SVBandType : int
    {
        /// <summary>
        /// These values are sent as integers by the service, so they must not be renumbered.
        /// </summary>
        None        =  0,
        L1          =  1,
        L2          =  2,
        L5          =  3,
        G1          =  4,
        G2          =  5,
        G3          =  6,
        E1          =  7,
        E5A         =  8,
        E5B         =  9,
        E5AB        = 10,
        E6          = 11,
        B1          = 12,
        B2          = 13,
        B3          = 14
    }

    /// <summary>
    /// track type of tracking channel.
    /// </summary>
    [CLSCompliantEx(true)]
    public enum SVTrackType : int
    {
        /// <summary>
        /// Values are fixed by the service protocol; new entries must be added at the end with new
        /// numbers.
        /// </summary>
        None                = 0,
        CA                  = 1,
        P                   = 2,
        L2EnhancedXCorr     = 3,
        L2CCM               = 4,
        L2CCL               = 5,
        L2CCMCL             = 6,
        L5I                 = 7,
        L5Q                 = 8,
        L5IQ                = 9,
        Y                   = 10,
        M                   = 11,
        BPSK10PD            = 12,
        BPSK10P             = 13,
        BPSK10D             = 14,
        AltBOCCompPD        = 15,
        AltBOCCompP         = 16,
        AltBOCCompD         = 17,
        AltBOCPD            = 18,
        BOCPD               = 19,
        BOCP                = 20,
        BOCD                = 21,
        MBOCPD              = 22,
        MBOCP               = 23,
        MBOCD               = 24,
        BPSK2B1             = 25,
        BPSK2B12            = 26,
        BPSK2B2             = 27,
        BPSK10B3            = 28,
        QZSSL1CASBAS        = 29,
        QZSSLEX             = 30,
        G3PD                = 31,
        G3P                 = 32,
        G3D                 = 33,
        E6PD                = 34,
        E6P                 = 35,
        E6D                 = 36
    }
}
