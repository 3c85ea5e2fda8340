using System;

namespace Brimeto.PacificBay.GNSS.System.Protocols.UBX.ReceivedData
{
    /// <summary>
    /// Each value is class * 256 + message ID. For example, 0x02 0x15 gives 2*256 + 21 = 533.
    /// </summary>
    internal enum UBXReceivedDataID : UInt16
    {
        None = 0,

        NAV_POSLLH = 258,  // (0x0102) 
        NAV_STATUS = 259,  // (0x0103)
        NAV_DOP = 260,     // (0x0104)
        NAV_SOL = 262,     // (0x0106)
        NAV_VELNED = 274,  // (0x0112)
        NAV_TIMEGPS = 288, // (0x0120)
        NAV_CLOCK = 290,   // (0x0122)
        NAV_SVINFO = 304,  // (0x0130)
        NAV_DGPS = 305,    // (0x0131)
        NAV_SBAS = 306,    // (0x0132)

        RXM_RAW = 528,     // (02 10)
        RXM_RAWX = 533,    // (02 15)

        CFG_PRT = 1536,    // (0600)
        CFG_SBAS = 1558,   // (0616)
        CFG_GNSS = 1598,   // (063E)

        /// <summary>
        /// Class 0x0A, ID 0x04.
        /// </summary>
        MON_VER = 2564,

        AID_HUI = 2818     // (0B02)
    }

    /// <summary>
    /// These values start at 0xF000, which keeps them apart from the class/ID values in
    /// UBXReceivedDataID. Unassigned members count up by one, so GLL = 0xF001 and ZDA = 0xF008.
    /// </summary>
    internal enum UBXReceivedDataNMEAID : UInt16
    {
        None = 0,

        GGA = 0xF000,       // Fix Data.
        GLL,                // Geographic position - latitude and longitude (GLL)
        GSA,                // GPS DOP and active satellites
        GSV,                // Satellites in View
        RMC,                // Recommended Minimum data
        VTG,                // Course over ground and ground speed    
        GST = 0xF007,       // Position Error Statistics
        ZDA,                // Time & Date    

        GNS = 0xF00D,  // UTC, Position and fix related data
    }
}
