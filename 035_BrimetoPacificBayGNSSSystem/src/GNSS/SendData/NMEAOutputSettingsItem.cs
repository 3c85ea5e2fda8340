namespace Brimeto.PacificBay.GNSS.System.GNSS.SendData
{
    /// <summary>
    /// One NMEA sentence to output, and its output interval in seconds (0 turns it off).
    /// </summary>
    public class NMEAOutputSettingsItem
    {
        public enum NMEAOutputType
        {
            GGA,
            GST,
            GLL,
            GSA,
            GSV,
            RMC,
            VTG,
            ZDA,
            GBS,
            GRS
        }

        public NMEAOutputType Type { get; private set; }

        public byte Interval { get; private set; }

        public NMEAOutputSettingsItem(NMEAOutputType type, byte interval)
        {
            Type = type;
            Interval = interval;
        }
    }
}
