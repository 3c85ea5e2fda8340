namespace Brimeto.GNSSDirectUIInvoker
{
    /// <summary>
    /// The receiver operation an operation request asks the user to allow; App reads it from the
    /// "m" arguments ("i", "off", "r", "n", "nc").
    /// </summary>
    public enum ReceiverOperationType
    {
        InstallOption,
        PowerDown,
        Reset,
        NMEA,
        NMEAOnConnectedPort
    }
}
