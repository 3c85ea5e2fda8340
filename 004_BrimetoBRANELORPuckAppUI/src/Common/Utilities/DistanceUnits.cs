/*
 * Lists the distance units the app can handle, and each member except Meters has a matching
 * per-meter factor in Constants.
 */
namespace Brimeto.BRANELOR.PuckApp.UI.Common.Utilities
{
    /// <summary>
    /// Enumeration which defines distance units
    /// </summary>
    public enum DistanceUnits
    {
        Meters,
        Feet,
        Inches,
        Yards,
        Kilometers,
        Miles,
        NauticalMiles,
        USSurveyFeet,
        Millimeters,
        NamibianMeters,
        Chains,
        Links,
        Centimeters
    }
}
