namespace Brimeto.BRANELOR.PuckApp.UI.Common.Notifications
{
    /// <summary>
    /// The platform's display of notifications; the controllers show, update and dismiss their
    /// models through it.
    /// </summary>
    public interface INotificationView
    {
        void Show<T>(T notificationModel) where T : NotificationModel;

        void Update<T>(T notificationModel) where T : NotificationModel;

        void Dismiss<T>(T notificationModel) where T : NotificationModel;
    }
}
