/*
 * Shared Build for the notification builders. It posts the model's title and description as a
 * system notification on the application's tray icon. When the model has an ActionViewModel,
 * clicking the notification brings the main window forward and shows that view model.
 */
namespace Brimeto.BRANELOR.PuckApp.UI.WinDesk.Notifications.Builders
{
  using System;
  using System.IO;
  using System.Windows;
  using Brimeto.BRANELOR.PuckApp.UI.Common.Notifications;
  using UIFramework.WinDesk.SystemTray;
  using MvvmCross;
  using Brimeto.BRANELOR.PuckApp.UI.WinDesk;

  public abstract class LocalBuilder<T> : ILocalNotificationBuilder<T> where T : NotificationModel
  {
    public virtual SystemTrayIcon Build(T notificationModel)
    {
      // This cast runs outside the try, so it throws to the caller if Application.Current is not
      // App.
      SystemTrayIcon systemTrayIcon = ((App)Application.Current).SystemTrayIcon;
      try
      {
        Action toastAction = null;
        if (notificationModel.ActionViewModel != null)
        {
          toastAction = () =>
          {
            if (Application.Current.MainWindow.WindowState == WindowState.Minimized)
            {
              Application.Current.MainWindow.WindowState = WindowState.Normal;
            }

            Application.Current.MainWindow.Activate();

            // The dispatcher is resolved when the notification is clicked, not when it is built.
            var mvxViewDispatcher = Mvx.Resolve<MvvmCross.Core.Views.IMvxViewDispatcher>();
            mvxViewDispatcher.ShowViewModel(notificationModel.ActionViewModel);
          };
        }

        var observer = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"observer.ico");

        systemTrayIcon.PostSystemNotification(notificationModel.Title, notificationModel.Description, observer, toastAction);
      }
      catch (Exception)
      {
      }

      // Exceptions while posting are swallowed, so the same tray icon is returned whether or not
      // the notification appeared.
      return systemTrayIcon;
    }
  }
}
