using System;
using System.Globalization;
using Vernacular;

namespace Brimeto.BRANELOR.PuckApp.UI.Common.Utilities
{
    /// <summary>
    /// Formats a distance given in metres in the unit system's unit: metres, or feet for US.
    /// </summary>
    public static class DistanceConverter
    {
        /// <param name="metres">The distance; NaN or infinity gives <paramref name="unknownSymbol"/>.</param>
        /// <param name="decimalPlaces">Digits after the decimal separator, in the current culture.</param>
        /// <param name="showUnits">Whether the unit's abbreviation follows the number.</param>
        /// <param name="useUSSurveyFeet">US survey feet instead of international feet for US.</param>
        public static string Format(double metres, UnitSystem unitSystem, int decimalPlaces, bool showUnits, bool useUSSurveyFeet, string unknownSymbol)
        {
            if (double.IsNaN(metres) || double.IsInfinity(metres))
                return unknownSymbol;

            double value = metres;
            string unit = Catalog.GetString("m", "Abbreviation for metres");
            if (unitSystem == UnitSystem.US)
            {
                value = metres * (useUSSurveyFeet ? Constants.USSurveyFeetPerMeter : Constants.FeetPerMeter);
                unit = useUSSurveyFeet ? Catalog.GetString("sft", "Abbreviation for US survey feet") : Catalog.GetString("ft", "Abbreviation for feet");
            }

            string number = value.ToString("N" + decimalPlaces, CultureInfo.CurrentCulture);
            return showUnits ? number + " " + unit : number;
        }

        /// <summary>
        /// An altitude is a vertical distance: it is shown in the same units as any other.
        /// </summary>
        public static string FormatAviationAltitude(double metres, UnitSystem unitSystem, int decimalPlaces, bool showUnits, bool useUSSurveyFeet, string unknownSymbol)
        {
            return Format(metres, unitSystem, decimalPlaces, showUnits, useUSSurveyFeet, unknownSymbol);
        }
    }
}
