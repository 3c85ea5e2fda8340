/*
 * Shows a notification each time a connected receiver switches between charging and not charging.
 * OnReceiverInitialized creates the model with the connection name. Each hardware status update
 * compares IsCharging with the previous reading. The first reading after initialization or
 * disconnect only records a baseline. On a change, any visible notification is dismissed before
 * the refreshed one is shown, so only one is on screen. OnReceiverDisconnect dismisses a visible
 * notification and resets the baseline.
 */
using Brimeto.GNSSDirect;
using Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity.Events;
using Brimeto.BRANELOR.PuckApp.UI.Common.Notifications.Models;

namespace Brimeto.BRANELOR.PuckApp.UI.Common.Notifications.Controllers
{
    public class BatteryStateChange : NotificationControllerBase
    {
        private BatteryStateChangeModel _notification;
        public bool? _prevBatteryCharging;
        private bool _notificationShown;

        public override void OnGNSSEngineHardwareStatusReceived(INotificationView view, HardwareStatus hardwareState)
        {
            if (_notification == null)
            {
                return;
            }

            if (!_prevBatteryCharging.HasValue)
            {
                _prevBatteryCharging = hardwareState.IsCharging;
                return;
            }

            // Example: stored false and reported true dismisses any visible notification, stores
            // true and shows "connected". A repeated true does nothing.
            if (_prevBatteryCharging.HasValue && (_prevBatteryCharging.Value != hardwareState.IsCharging))
            {
                if (_notificationShown)
                {
                    view.Dismiss(_notification);
                    _notificationShown = false;
                }
                _prevBatteryCharging = hardwareState.IsCharging;
                // The model is shared across changes, so its flag must be updated before Show for
                // the description to match the new state.
                _notification.IsCharging = hardwareState.IsCharging;
                view.Show(_notification);
                _notificationShown = true;
                return;
            }
        }

        public override void OnReceiverInitialized(INotificationView view, BasicWorkflowEventArgs eventArgs)
        {
            _notification = new BatteryStateChangeModel();
            _notification.ReceiverName = eventArgs.ConnectionInfo.Name;
        }

        public override void OnReceiverDisconnect(INotificationView view, BasicWorkflowEventArgs eventArgs)
        {
            if (_notificationShown)
            {
                view.Dismiss(_notification);
                _notificationShown = false;
                _notification = null;
            }
            _prevBatteryCharging = null;
        }
    }
}
