/*
 * Shows a notification each time a connected receiver reports that its external antenna was
 * plugged in or removed. OnReceiverInitialized creates the model and stamps it with the connection
 * name. Each hardware status update then compares ExternalAntenna with the previous reading. On a
 * change, any notification already on screen is dismissed before the updated one is shown, so at
 * most one is visible. OnReceiverDisconnect dismisses a visible notification and clears the stored
 * reading, so the next connection starts over.
 */
using Brimeto.GNSSDirect;
using Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity.Events;
using Brimeto.BRANELOR.PuckApp.UI.Common.Notifications.Models;

namespace Brimeto.BRANELOR.PuckApp.UI.Common.Notifications.Controllers
{
    public class AntennaStateChange : NotificationControllerBase
    {
        private AntennaStateChangeModel _notification;
        public bool? _prevAntennaConnection;
        private bool _notificationShown;

        public override void OnGNSSEngineHardwareStatusReceived(INotificationView view, HardwareStatus hardwareState)
        {
            // Until a receiver has initialized there is no model, so updates are ignored and no
            // reading is recorded.
            if (_notification == null)
            {
                return;
            }

            // The first status after initialization or disconnect only records a reading, so
            // connecting alone never raises a notification.
            if (!_prevAntennaConnection.HasValue)
            {
                _prevAntennaConnection = hardwareState.ExternalAntenna;
                return;
            }

            if (_prevAntennaConnection.HasValue && (_prevAntennaConnection.Value != hardwareState.ExternalAntenna))
            {
                if (_notificationShown)
                {
                    view.Dismiss(_notification);
                    _notificationShown = false;
                }
                _prevAntennaConnection = hardwareState.ExternalAntenna;
                _notification.HasAntenna = hardwareState.ExternalAntenna;
                view.Show(_notification);
                _notificationShown = true;
                return;
            }
        }

        public override void OnReceiverInitialized(INotificationView view, BasicWorkflowEventArgs eventArgs)
        {
            _notification = new AntennaStateChangeModel();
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
            _prevAntennaConnection = null;
        }
    }
}
