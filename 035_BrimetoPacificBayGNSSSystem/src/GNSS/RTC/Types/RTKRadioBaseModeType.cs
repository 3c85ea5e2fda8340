namespace Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types
{
    /// <summary>
    /// Numeric codes must stay fixed because they are read as raw values.
    /// </summary>
    public enum RTKRadioBaseModeType
    {
        // DO NOT CHANGE VALUES
        TT450s_4800 = 0,
        TT450s_9600 = 1,
        TTII_4800 = 2
    }
}
