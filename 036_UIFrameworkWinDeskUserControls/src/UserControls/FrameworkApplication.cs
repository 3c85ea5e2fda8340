using System;
using System.Collections.Generic;
using System.Windows;
using UIFramework.WinDesk.Alerts;

namespace UIFramework.WinDesk.UserControls
{
    /// <summary>
    /// The base of applications built on this framework: it keeps the modal alert service of each
    /// window, which the window frames register once they are loaded.
    /// </summary>
    public class FrameworkApplication : Application, IMultiWindowApp
    {
        private readonly Dictionary<IntPtr, IModalAlertService> _modalAlertServices = new Dictionary<IntPtr, IModalAlertService>();

        /// <summary>
        /// A later registration for the same window replaces the earlier one.
        /// </summary>
        public void RegisterModalAlertService(IntPtr windowHandle, IModalAlertService alertService)
        {
            _modalAlertServices[windowHandle] = alertService;
        }

        public IModalAlertService GetModalAlertService(IntPtr windowHandle)
        {
            IModalAlertService alertService;
            _modalAlertServices.TryGetValue(windowHandle, out alertService);
            return alertService;
        }
    }
}
