/*
 * Send-data item carrying one elevation mask as a byte, 0 to 255.
 */
namespace Brimeto.PacificBay.GNSS.System.GNSS.SendData
{
    public interface IApplyElevationMask : IGNSSSendData
    {
        byte ElevationMask { get; }
    }
}
