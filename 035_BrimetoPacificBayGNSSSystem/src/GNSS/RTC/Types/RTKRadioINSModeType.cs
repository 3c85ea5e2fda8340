namespace Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types
{
    /// <summary>
    /// Numeric codes must stay fixed because they are read as raw values.
    /// </summary>
    public enum RTKRadioINSModeType
    {
        // DO NOT CHANGE VALUES
        RTK = 0,
        INSRTK = 1,
        INS = 2
    }
}
