/*
 * Lists subscription kinds with implicit values counting up from None (0), so inserting or
 * reordering members shifts the number of every member after it.
 */
namespace Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types
{
    public enum RTXSubscriptionType
    {
        None,
        CenterPointFastInit,
        CenterPoint,
        xFill,
        RangePoint,
        FieldPoint,
        ViewPoint,
        OmniSTAR_G2,
        OmniSTAR_HP,
        OmniSTAR_XP,
        OmniSTAR_Inmarsat,
        OmniSTAR_Panel,
        OmniSTAR_Custom,
        CentrePointGeographicalAreaFile
    }
}
