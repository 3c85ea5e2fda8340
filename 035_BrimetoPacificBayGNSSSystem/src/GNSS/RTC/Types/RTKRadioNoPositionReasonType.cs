/*
 * Lists fixed codes 0 to 8 for why the RTK radio has no position; RadioLinkDown is 0, so it is
 * also the default.
 */
namespace Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types
{
    public enum RTKRadioNoPositionReasonType
    {
        // DO NOT CHANGE VALUES
        RadioLinkDown = 0,
        DataNotSynced = 1,
        LessThan4ComonSatellites = 2,
        NoBaseCoordinates = 3,
        LockedOnSignal = 4,
        ChannelDisabled = 5,
        PDOPTooHigh = 6,
        RTK2Failure = 7,
        CodeObservationMismatch = 8
    }
}
