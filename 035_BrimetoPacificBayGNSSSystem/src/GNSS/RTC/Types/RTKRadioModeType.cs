namespace Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types
{
    /// <summary>
    /// Numeric codes must stay fixed because they are read as raw values.
    /// </summary>
    public enum RTKRadioModeType
    {
        // DO NOT CHANGE VALUES
        Static = 0,
        Roving = 1
    }
}
