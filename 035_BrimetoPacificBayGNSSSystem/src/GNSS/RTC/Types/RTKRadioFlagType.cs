namespace Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types
{
    /// <summary>
    /// Numeric codes must stay fixed because they are read as raw values.
    /// </summary>
    public enum RTKRadioFlagType
    {
        // DO NOT CHANGE VALUES
        DontRestartRoverRTK = 0,
        UseCMRFromStationOnly = 1,
    }
}
