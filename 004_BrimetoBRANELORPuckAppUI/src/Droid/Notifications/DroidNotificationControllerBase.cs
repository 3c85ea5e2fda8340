/*
 * Adds a no-op hook that DroidNotificationDispatcher calls when the location provider's enabled
 * state changes. Subclasses override it.
 */
using Brimeto.BRANELOR.PuckApp.UI.Common.Notifications;

namespace Brimeto.BRANELOR.PuckApp.UI.Droid.Notifications
{
    public abstract class DroidNotificationControllerBase : NotificationControllerBase
    {
        public virtual void OnMockLocationsEnabledChange(INotificationView view, bool isEnabled)
        { }
    }
}
