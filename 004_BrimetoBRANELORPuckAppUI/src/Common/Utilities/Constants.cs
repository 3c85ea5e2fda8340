/*
 * Collects the unit conversion factors used across the UI as compile-time constants, most named X
 * per Y so that a value in Y times the factor gives X. Many are derived from others, chiefly
 * FeetPerMeter, so changing a base value shifts every factor built on it. Because they are consts,
 * their values are copied into compiled callers, which keep the old values until they are rebuilt.
 */
using System;

namespace Brimeto.BRANELOR.PuckApp.UI.Common.Utilities
{
    /// <summary>
    /// Utility class providing unit conversion constants
    /// </summary>
    public static class Constants
    {
        public const double InchesPerFoot = 12.0;
        /// <summary>
        /// Holds the same value as InchesPerFoot.
        /// </summary>
        public const double InchesPerFeet = 12.0;
        public const double FeetPerYard = 3.0;
        public const double YardsPerMile = 1760.0;
        public const double FeetPerMile = 5280.0;
        public const double MetersPerInch = 0.0254;
        public const double CentimetersPerMeter = 100.0;
        public const double MetersPerKilometer = 1000.0;
        public const double FeetPerMeter = 3.2808398950131235;
        /// <summary>
        /// Slightly smaller than FeetPerMeter, by about 2 parts per million, so 1000 m gives about
        /// 3280.833 survey feet versus 3280.840 feet.
        /// </summary>
        public const double USSurveyFeetPerMeter = 3.28083333333;
        /// <summary>
        /// The 1.0 forces floating division; 1 / 1852 would be integer division and give 0.
        /// </summary>
        public const double NauticalMilesPerMeter = 1.0 / 1852;
        public const double KilometersPerMeter = 1 / MetersPerKilometer;
        public const double MillimetersPerMeter = 1000;
        public const double NamibianMetersPerMeter = 0.999986403685;
        public const double FeetPerChain = 66;
        public const double LinksPerChain = 100;
        /// <summary>
        /// FeetPerMeter / 66, about 0.04971, so one chain is 20.1168 m.
        /// </summary>
        public const double ChainsPerMeter = FeetPerMeter / FeetPerChain;
        /// <summary>
        /// 100 links per chain times about 0.04971 chains per meter gives about 4.971 links per
        /// meter.
        /// </summary>
        public const double LinksPerMeter = LinksPerChain * ChainsPerMeter;
        public const double InchesPerMeter = FeetPerMeter * InchesPerFoot;
        public const double YardsPerMeter = FeetPerMeter / FeetPerYard;
        public const double MilesPerMeter = FeetPerMeter / FeetPerMile;
        public const double AcresPerSquareMeter = 0.000247105;
        public const double SquareFeetPerSquareMeter = FeetPerMeter * FeetPerMeter;
        public const double HectaresPerSquareMeter = 1 / 10000.0;
        public const double SquareKilometersPerSquareMeter = 1 / (MetersPerKilometer * MetersPerKilometer);
        public const double SquareMilesPerSquareMeter = MilesPerMeter * MilesPerMeter;
        public const double RadiansPerGon = Math.PI / 200.0;
        public const double GonsPerRadian = 200 / Math.PI;
        public const double RadiansPerDegree = Math.PI / 180.0;
        public const double DegreesPerRadian = 180 / Math.PI;
        /// <summary>
        /// Pi over 3200 means a full circle of 2 pi radians is 6400 mils.
        /// </summary>
        public const double RadiansPerMil = Math.PI / 3200d;
        public const double MilsPerRadian = 1 / RadiansPerMil;
        public const double SecondsPerMinute = 60;
        public const double MinutesPerHour = 60;
        public const double SecondsPerHour = SecondsPerMinute * MinutesPerHour;
        public const double MilliSecondsPerSecond = 1000;
        public const double HoursPerDay = 24;
        public const double DaysPerWeek = 7;
        public const double MinutesPerDegree = 60;
        public const double SecondsPerDegree = 60.0 * 60.0; // Seconds per deg
        public const double HoursPerWeek = DaysPerWeek * HoursPerDay;
        public const double MinutesPerWeek = HoursPerWeek * MinutesPerHour;
        public const double MinutesPerDay = HoursPerDay * MinutesPerHour;
        public const double SecondsPerWeek = HoursPerWeek * SecondsPerHour;
        public const double SecondsPerDay = HoursPerDay * SecondsPerHour;
        public const double MilliSecondsPerWeek = 7 * HoursPerDay * SecondsPerHour * MilliSecondsPerSecond;
        /// <summary>
        /// 24 * 60 * 60 is integer arithmetic giving 86400, which is widened to double when
        /// multiplied, so the result is 86,400,000.
        /// </summary>
        public const double MilliSecondsPerDay = 24 * 60 * 60 * MilliSecondsPerSecond;
        public const double MilliSecondsPerHour = MinutesPerHour * SecondsPerMinute * MilliSecondsPerSecond;
        public const double MilliSecondsPerMinute = SecondsPerMinute * MilliSecondsPerSecond;
        public const double ApproxWorldRadius = 6378388.0; // Approximate radius of the world in meters
        /// <summary>
        /// C# resolves constants regardless of declaration order, so this may use
        /// RadiansPerMeterAtEquator below. The result equals ApproxWorldRadius, so one degree of
        /// arc is about 111,324 m.
        /// </summary>
        public const double MetersPerRadianAtEquator = 1 / RadiansPerMeterAtEquator;
        public const double RadiansPerMeterAtEquator = 1 / ApproxWorldRadius;
        /// <summary>
        /// 3600 / 1000 = 3.6, so 10 m/s times this gives 36 km/h.
        /// </summary>
        public const double MetersPerSecondToKilometersPerHour = SecondsPerHour / MetersPerKilometer;
        public const string DegreeSymbol = "°";
    }
}
