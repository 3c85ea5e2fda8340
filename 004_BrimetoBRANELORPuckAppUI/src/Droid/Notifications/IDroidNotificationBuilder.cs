using Android.App;

namespace Brimeto.BRANELOR.PuckApp.UI.Droid.Notifications
{
    /// <summary>
    /// An interface defining a contract for building native Android notifications
    /// </summary>
    /// <typeparam name="T">INotificationViewModel</typeparam>
    public interface IDroidNotificationBuilder<T>
    {
        /// <summary>
        /// Builds a native Android notification using the notification view model.
        /// </summary>
        /// <param name="notificationModel">An INotificationViewModel</param>
        /// <returns>The native android notification</returns>
        Notification Build(T notificationModel);
    }
}
