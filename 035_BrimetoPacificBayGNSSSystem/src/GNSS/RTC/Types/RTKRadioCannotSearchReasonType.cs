/*
 * Lists fixed codes 0 to 7 for why the RTK radio cannot search; Unknown is 0, so it is also the
 * default value.
 */
namespace Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types
{
    public enum RTKRadioCannotSearchReasonType
    {
        // DO NOT CHANGE VALUES
        Unknown = 0,
        RTK1CannotAutoInitialise = 1,
        SearchDisabled = 2,
        NotStatic = 3,
        LessThan5CommonSVs = 4,
        InsufficientMeasurementAveraging = 5,
        InsufficientL2Measurements = 6,
        CancelledPoorPropagationRatio = 7,
    }
}
