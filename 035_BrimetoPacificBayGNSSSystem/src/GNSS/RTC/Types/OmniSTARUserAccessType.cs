/*
 * Lists the OmniSTAR user access states, with None as the default value.
 */
namespace Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types
{
    public enum OmniSTARUserAccessType
    {
        None,
        Unavailable,
        UserEnabled,
        UserDisabled,
    }
}
