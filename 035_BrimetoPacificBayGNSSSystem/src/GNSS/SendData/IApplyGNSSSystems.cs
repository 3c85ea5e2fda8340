/*
 * Send-data item carrying read-only on/off flags for the GLONASS, Galileo, BeiDou and QZSS
 * systems.
 */
namespace Brimeto.PacificBay.GNSS.System.GNSS.SendData
{
    public interface IApplyGNSSSystems : IGNSSSendData
    {
        bool EnableGLONASS { get; }
        bool EnableGalileo { get; }
        bool EnableBeiDou { get; }
        bool EnableQZSS { get; }
    }
}
