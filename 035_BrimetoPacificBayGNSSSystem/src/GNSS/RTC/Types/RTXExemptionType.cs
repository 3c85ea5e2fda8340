/*
 * Lists the exemption kinds None and E1 to E3, with implicit values 0 to 3.
 */
namespace Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types
{
    public enum RTXExemptionType
    {
        None,
        E1,
        E2,
        E3,
    }
}
