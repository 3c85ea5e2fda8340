namespace Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types
{
    public enum RTCBackupSourceType
    { // DO NOT CHANGE VALUES
        None = 0,
        SBAS = 2,
    }
}
