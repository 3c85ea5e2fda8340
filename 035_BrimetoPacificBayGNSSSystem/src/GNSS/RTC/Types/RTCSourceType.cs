/*
 * Lists correction sources under fixed numeric codes from 0 to 5, with None as 0 and so the
 * default.
 */
namespace Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types
{
    public enum RTCSourceType // DO NOT CHANGE VALUES
    {
        None = 0,
        Internet = 1,
        OmniSTAR = 2,
        OmniSTAR_and_Internet = 3,
        SBAS = 4,
        RTKRadio = 5
    }
}
