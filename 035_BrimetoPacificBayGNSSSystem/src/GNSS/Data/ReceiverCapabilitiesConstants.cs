/*
 * Collects single-bit masks for satellite systems and frequency bands. Combine them with bitwise
 * OR and test a capability word against them with AND.
 */
namespace Brimeto.PacificBay.GNSS.System.GNSS.Data
{
    public static class ReceiverCapabilitiesConstants
    {
        public static class GNSS
        {
            public const int GPS = 0x00000001;
            public const int SBAS = 0x00000002;
            public const int GLONASS = 0x00000004;
            public const int Galileo = 0x00000008;
            public const int BeiDou = 0x00000010;
            public const int QZSS = 0x00000020;
            public const int Luch = 0x00000040;

            /// <summary>
            /// Default is 0x3, meaning GPS and SBAS together.
            /// </summary>
            public const int Default = GPS | SBAS;
        }

        public static class FrequencyBands
        {
            public const int L1 = 0x00000001;
            public const int L2 = 0x00000002;
            public const int L5 = 0x00000004;
            public const int G1 = 0x00000008;
            public const int G2 = 0x00000010;
            public const int G3 = 0x00000020;
            public const int E1 = 0x00000040;
            public const int E5B = 0x00000080;
            public const int E5AB = 0x00000100;
            /// <summary>
            /// The band masks skip 0x200, so B1 starts at 0x400 and no band uses that bit.
            /// </summary>
            public const int B1 = 0x00000400;
            public const int B2 = 0x00000800;
            public const int B3 = 0x00001000;
        }
    }
}
