namespace UIFramework.WinDesk.Alerts
{
    /// <summary>
    /// Shows modal alerts in one window; CommonWindowFrame implements it.
    /// </summary>
    public interface IModalAlertService
    {
        /// <summary>
        /// Shows the alert; the handler receives the answer once it is dismissed.
        /// </summary>
        void ShowAlert(AlertViewModel alert, AlertDialogResultEventHandler handler);
    }
}
