/*
 * Solution modes numbered from None at zero to LatLonAlt at four.
 */
namespace Brimeto.GNSSDirect
{
    [CLSCompliantEx( true )]
    public enum PositionSolutionModeType : int
    {
        None = 0,
        Old,
        ClockOnly,
        LatLon,
        LatLonAlt,
    }
}
