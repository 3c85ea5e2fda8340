using Brimeto.PacificBay.GNSS.System.GNSS.SendData;

/// <summary>
/// A client's request to apply NMEA output settings to the receiver.
/// </summary>
internal class NmeaOutputSettingsMessage
{
    public INMEAOutputSettings NMEASettings { get; private set; }

    public NmeaOutputSettingsMessage(INMEAOutputSettings nmeaSettings)
    {
        NMEASettings = nmeaSettings;
    }
}
