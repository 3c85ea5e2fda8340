/*
 * Send-data item carrying one option key as a string.
 */
namespace Brimeto.PacificBay.GNSS.System.GNSS.SendData
{
    public interface IInstallOption : IGNSSSendData
    {
        string OptionKey { get; }
    }
}
