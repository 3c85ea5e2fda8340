/*
 * Holds the two UBX start-marker bytes, STX1 then STX2, that open a frame.
 */
namespace Brimeto.PacificBay.GNSS.System.Protocols.UBX
{
    static class UBXConstants
    {
        public static class Markers
        {
            public const byte STX1 = 0xB5; // 181
            public const byte STX2 = 0x62; // 98
        }
    }
}
