/*
 * Keeps a low-battery warning in step with hardware status updates once a receiver has
 * initialized. The warning is shown while the receiver is not charging and its power is at or
 * below BatteryLowPercent. It is dismissed as soon as either condition stops holding.
 * _notificationShown stops repeated low readings from showing it again. Disconnecting dismisses a
 * visible warning.
 */
using Brimeto.GNSSDirect;
using Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity.Events;
using Brimeto.BRANELOR.PuckApp.UI.Common.Notifications.Models;

namespace Brimeto.BRANELOR.PuckApp.UI.Common.Notifications.Controllers
{
    public class BatteryLow : NotificationControllerBase
    {
        private BatteryLowModel _notification;
        private bool _notificationShown;

        public override void OnGNSSEngineHardwareStatusReceived(INotificationView view, HardwareStatus status)
        {
            if (_notification == null)
            {
                return;
            }

            // The comparison is inclusive: with a threshold of 15, a power of 15 counts as low,
            // while 16 or any charging reading clears it.
            if (!status.IsCharging && status.BatteryLowPercent >= status.PowerPercent)
            {
                // WarnLevel is refreshed on every low reading, but a notification already shown is
                // not shown again.
                _notification.WarnLevel = status.BatteryLowPercent;
                if (!_notificationShown)
                {
                    view.Show(_notification);
                    _notificationShown = true;
                }
            }
            else if (_notificationShown)
            {
                view.Dismiss(_notification);
                _notificationShown = false;
            }
        }

        public override void OnReceiverInitialized(INotificationView view, BasicWorkflowEventArgs eventArgs)
        {
            _notification = new BatteryLowModel();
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
        }
    }
}
