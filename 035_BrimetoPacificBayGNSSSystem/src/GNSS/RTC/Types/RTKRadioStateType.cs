/*
 * Lists RTK radio states under fixed codes, from Disabled (0) up to Initialised (5).
 */
namespace Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types
{
    public enum RTKRadioStateType
    {
        // DO NOT CHANGE VALUES
        Disabled = 0,
        NoRTKPosition = 1,
        UnableToSearch = 2,
        Searching = 3,
        Propagating = 4,
        Initialised = 5
    }
}
