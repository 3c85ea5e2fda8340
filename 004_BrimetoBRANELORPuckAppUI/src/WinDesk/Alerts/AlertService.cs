/*
 * Wraps the application's modal alert service for the main window behind a simple alert and
 * confirm interface. The constructor calls Reset, which looks up the service by the main window's
 * handle and keeps it. Show and Confirm build an AlertViewModel, hand it to that service and pass
 * the dialog's result to the caller's callback. The callback runs only when it is non-null.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using UIFramework.WinDesk.Alerts;
using Vernacular;

namespace Brimeto.BRANELOR.PuckApp.UI.WinDesk.Alerts
{
  public class AlertService : Brimeto.BRANELOR.PuckApp.UI.Common.Abstractions.IAlertService
  {
    /// <summary>
    /// Null until Reset finds a service; while it is null, Show and Confirm return without showing
    /// anything.
    /// </summary>
    private IModalAlertService modalAlertSvc;

    public AlertService()
    {
      this.Reset();
    }

    public void Reset()
    {
      IntPtr currentWindowHandle = new WindowInteropHelper(Application.Current.MainWindow).Handle;
      IModalAlertService currentAlertService = ((IMultiWindowApp) Application.Current).GetModalAlertService(currentWindowHandle);
      // A null lookup leaves any service found earlier in place instead of clearing it.
      if (currentAlertService == null)
        return;
      this.modalAlertSvc = currentAlertService;
    }

    public void Show(string title, string message)
    {
      // An empty callback, so the single-button overload shares the same display path.
      this.Show(title, message, (Action) (() => { }));
    }

    public void Show(string title, string message, Action onResponse)
    {
      if (this.modalAlertSvc == null)
        return;
      // Only the localized OK button is shown, and the button result is ignored.
      this.modalAlertSvc.ShowAlert(new AlertViewModel(title, message, Catalog.GetString("OK"), string.Empty, AlertButtons.PositiveButtonOnly, false, false), (AlertDialogResultEventHandler) (isPositiveButtonResult =>
      {
        if (onResponse == null)
          return;
        onResponse();
      }));
    }

    public void Confirm(string title, string message, Action<bool> onResponse)
    {
      // Button labels default to localized Confirm and Cancel strings from Catalog.
      this.Confirm(title, message, Catalog.GetString("Confirm"), Catalog.GetString("Cancel"), onResponse);
    }

    public void Confirm(
      string title,
      string message,
      string positiveButtonTitle,
      string negativeButtonTitle,
      Action<bool> onResponse)
    {
      if (this.modalAlertSvc == null)
        return;
      this.modalAlertSvc.ShowAlert(new AlertViewModel(title, message, positiveButtonTitle, negativeButtonTitle, AlertButtons.BothButtons, true, false), (AlertDialogResultEventHandler) (a =>
      {
        if (onResponse == null)
          return;
        // The boolean button result goes through unchanged.
        onResponse(a);
      }));
    }
  }
}
