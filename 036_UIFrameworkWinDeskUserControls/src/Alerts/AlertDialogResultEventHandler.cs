namespace UIFramework.WinDesk.Alerts
{
    /// <summary>
    /// Receives the answer to a modal alert: true for the positive button, false for the negative.
    /// </summary>
    public delegate void AlertDialogResultEventHandler(bool isPositiveButtonResult);
}
