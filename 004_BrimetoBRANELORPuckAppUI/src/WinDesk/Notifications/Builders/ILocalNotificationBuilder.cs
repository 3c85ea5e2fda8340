/*
 * Builds a system tray icon from a notification model; contravariant in T.
 */
namespace Brimeto.BRANELOR.PuckApp.UI.WinDesk.Notifications.Builders
{
    using global::UIFramework.WinDesk.SystemTray;

    public interface ILocalNotificationBuilder<in T>
    {
        SystemTrayIcon Build(T notificationModel);
    }
}
