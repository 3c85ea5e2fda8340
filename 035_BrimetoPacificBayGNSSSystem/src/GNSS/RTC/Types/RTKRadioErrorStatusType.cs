namespace Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types
{
    /// <summary>
    /// Numeric codes must stay fixed because they are read as raw values.
    /// </summary>
    public enum RTKRadioErrorStatusType
    {
        // DO NOT CHANGE VALUES
        NoError = 0,
        RMSExceedsThreshold = 1,
    }
}
