using System;
using System.IO;
using System.Windows;
using Windows.Data.Xml.Dom;
using Windows.UI.Notifications;

namespace Brimeto.BRANELOR.PuckApp.UI.WinDesk.Notifications
{
  /// <summary>
  /// Windows toast notification generator
  /// </summary>
  public class SystemNotificationGenerator
  {
    /// <summary>
    /// Windows toast notifier
    /// </summary>
    static ToastNotifier notifier;

    private const int ToastLifetimeSeconds = 30;

    /// <summary>
    /// Generates and shows a windows toast notification.
    /// </summary>
    /// <param name="title">Notification title</param>
    /// <param name="message">Notification message</param>
    /// <param name="action">Delegate to be performed when notification is clicked by the user</param>
    public static void GenerateNotification(string title, string message, Action action)
    {
      // The notifier is created once and cached for the process; this lazy check is not guarded
      // against concurrent first calls.
      if (notifier == null)
        notifier = ToastNotificationManager.CreateToastNotifier(App.APP_ID);

      // An empty title would leave the first text line blank, so a localized default is used.
      if (string.IsNullOrEmpty(title)) title = Vernacular.Catalog.GetString("Brimeto RTK");

      var toastDom = ToastNotificationManager.GetTemplateContent(ToastTemplateType.ToastImageAndText02);
      var toastXmlNodeList = toastDom.GetElementsByTagName("text");
      // The chosen template has two text elements; index 0 holds the title and index 1 the
      // message.
      toastXmlNodeList[0].AppendChild(toastDom.CreateTextNode(title));
      toastXmlNodeList[1].AppendChild(toastDom.CreateTextNode(message));

      // Path to an image to display in the toast.  
      toastDom.GetElementsByTagName("image")[0].Attributes.GetNamedItem("src").NodeValue =
        Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"observer.ico");

      ToastNotification toast = new ToastNotification(toastDom);
      // Example: a toast shown at 12:00:00 drops out of the notification list at 12:00:30.
      toast.ExpirationTime = DateTimeOffset.Now.AddSeconds(ToastLifetimeSeconds);
      toast.Activated += (d, te) =>
      {
        // Activation can come after the WPF application has shut down; the check skips dispatching
        // in that case.
        if (Application.Current != null)
        {
          Application.Current.Dispatcher.Invoke(() =>
          {
            // The cast assumes MainWindow is a ResizingWindowBase and throws otherwise.
            if (Application.Current.MainWindow.WindowState == System.Windows.WindowState.Minimized)
            {
              ((UIFramework.WinDesk.UserControls.ResizingWindowBase)Application.Current.MainWindow).RestoreFromSystemTray();
            }

            action?.Invoke();
          });
        }
      };

      notifier.Show(toast);
    }
  }
}
