namespace UIFramework.WinDesk.Alerts
{
    /// <summary>
    /// The buttons a modal alert offers.
    /// </summary>
    public enum AlertButtons
    {
        PositiveButtonOnly,
        BothButtons
    }
}
