namespace Brimeto.BRANELOR.PuckApp.UI.Common.Utilities
{
    /// <summary>
    /// Enumeration for selecting between Metric and US unit systems
    /// </summary>
    public enum UnitSystem
    {
        /// <summary>
        /// Metric is 0, so it is the value of default(UnitSystem).
        /// </summary>
        Metric,
        US
    }
}
