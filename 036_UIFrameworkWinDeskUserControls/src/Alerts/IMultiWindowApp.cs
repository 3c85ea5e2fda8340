using System;

namespace UIFramework.WinDesk.Alerts
{
    /// <summary>
    /// An application that keeps the modal alert service of each of its windows, by window handle.
    /// </summary>
    public interface IMultiWindowApp
    {
        void RegisterModalAlertService(IntPtr windowHandle, IModalAlertService alertService);

        /// <summary>
        /// Null when no service is registered for the window.
        /// </summary>
        IModalAlertService GetModalAlertService(IntPtr windowHandle);
    }
}
