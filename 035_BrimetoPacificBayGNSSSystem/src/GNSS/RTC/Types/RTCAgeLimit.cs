/*
 * Lists correction age limits in rising order; values are implicit, so reordering changes every
 * stored number after the move.
 */
namespace Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types
{
    public enum RTCAgeLimit // DO NOT CHANGE ORDER
    {
        None,
        FifteenSeconds,
        TwentySeconds,
        TwentyFiveSeconds,
        OneMinute,
        TwoMinutes,
        FourMinutes
    };
}
