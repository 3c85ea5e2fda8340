namespace Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types
{
    /// <summary>
    /// Numeric codes must stay fixed because they are read as raw values.
    /// </summary>
    public enum RTKRadioApplicationType
    {
        // DO NOT CHANGE VALUES
        RTK1 = 0,
        RTK15_175_L1 = 1,
        RTK15_175_Wide = 2
    }
}
