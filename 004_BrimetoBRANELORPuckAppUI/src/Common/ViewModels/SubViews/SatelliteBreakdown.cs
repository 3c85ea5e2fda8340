namespace Brimeto.BRANELOR.PuckApp.UI.Common.ViewModels.SubViews
{
    using System;
    using Brimeto.GNSSDirect;

    /// <summary>
    /// Holds one row of the satellite table: a system and the counts of satellites in use and
    /// tracked. It looks up the system's display name in a translated array.
    /// </summary>
    public class SatelliteBreakdown
    {
        /// <summary>
        /// Static, so it is translated once when the type is first used, not for each row. The
        /// order must match the GNSSType integer values, starting with "Invalid" at index 0,
        /// because SystemName and ToString index it with the enum cast to int.
        /// </summary>
        private static readonly string[] SystemNames = new string[] { Vernacular.Catalog.GetString("Invalid"),
                                                                      Vernacular.Catalog.GetString("GPS", "Satellite system"),
                                                                      Vernacular.Catalog.GetString("SBAS", "Satellite system"),
                                                                      Vernacular.Catalog.GetString("GLONASS", "Satellite system"),
                                                                      Vernacular.Catalog.GetString("Galileo", "Satellite system"),
                                                                      Vernacular.Catalog.GetString("QZSS", "Satellite system"),
                                                                      Vernacular.Catalog.GetString("BeiDou", "Satellite system"),
                                                                      Vernacular.Catalog.GetString("OmniSTAR", "Satellite system")};

        public GNSSType System
        { get; set; }

        /// <summary>
        /// An enum value outside 0 to 7 would throw IndexOutOfRangeException here.
        /// </summary>
        public String SystemName { get { return SystemNames[(int)System]; } }

        public int InUse
        { get; set; }

        public int Tracked
        { get; set; }

        public override string ToString()
        {
            // Reads the name from the array directly. With no translation, a system named GPS with
            // 8 in use and 12 tracked gives "GPS: 8 (12 tracked)".
            return Vernacular.Catalog.Format(Vernacular.Catalog.GetString("{0}: {1} ({2} tracked)", "{0} is a satellite system, {1} and {2} are numbers")
                                            , SystemNames[(int)System], InUse, Tracked);
        }
    }
}
