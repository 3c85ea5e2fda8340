using System;

namespace Brimeto.PacificBay.GNSS.System.Protocols.UBX.SendData
{
    /// <summary>
    /// Uses the same class * 256 + ID encoding as the received IDs. For example, CFG_MSG is 0x06
    /// 0x01 = 1537.
    /// </summary>
    internal enum UBXSendDataID:UInt16
    {
        None = 0,

        CFG_PRT = 1536,   // (0x6) 
        CFG_MSG = 1537,   // (0x6) 
        CFG_RST = 1540,   // (0x6) 
        CFG_SBAS = 1558,   // (0x6) 
        CFG_NAVX5 = 1571,   // (0x6) 
        CFG_NAV5 = 1572,   // (0x6) 
        CFG_GNSS = 1598,   // (0x6) 
        MON_VER = 2564,   // (0x0A)  
        AID_HUI = 2818,   // (0x0B)  

    }
}
