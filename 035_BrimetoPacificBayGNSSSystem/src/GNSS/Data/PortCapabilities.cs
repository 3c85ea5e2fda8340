namespace Brimeto.PacificBay.GNSS.System.GNSS.Data
{
    /// <summary>
    /// Port capability bits by what they allow.
    /// </summary>
    public static class PortCapabilities
    {
        /// <summary>
        /// The port can output NMEA.
        /// </summary>
        public const ReceiverPort.PortCapabilitiesType SupportsNMEA = ReceiverPort.PortCapabilitiesType.NMEAOutput;

        /// <summary>
        /// The port the receiver is connected through.
        /// </summary>
        public const ReceiverPort.PortCapabilitiesType PrimaryGNSS = ReceiverPort.PortCapabilitiesType.Connected;
    }
}
