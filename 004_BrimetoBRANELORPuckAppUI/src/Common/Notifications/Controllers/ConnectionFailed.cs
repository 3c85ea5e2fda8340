/*
 * Notification controller that, when a receiver fails, shows the humanized failure text together
 * with the receiver name, except for network connections.
 */
using Brimeto.GNSSDirect;
using TinyIoC;
using Brimeto.BRANELOR.PuckApp.Core.Common.Settings;
using Brimeto.BRANELOR.PuckApp.UI.Common.Notifications.Models;
using Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity.Events;
using Brimeto.BRANELOR.PuckApp.UI.Common.Connectivity;
using Brimeto.PacificBay.Connections.Core;

namespace Brimeto.BRANELOR.PuckApp.UI.Common.Notifications.Controllers
{
	public class ConnectionFailed : NotificationControllerBase
	{
		private ConnectionFailedModel _notification;

		public ConnectionFailed()
		{
		}

		public override void OnReceiverFailed(INotificationView view, FailedWorkflowEventArgs failure)
		{
			var message = failure.Humanize();

			var transientSettings = TinyIoCContainer.Current.Resolve<IAppSettingsManager>().TransientSettings;
			// Network connections get no notification here. For other connections a new model
			// replaces the stored one on each failure, and this class never dismisses earlier
			// ones.
			if (transientSettings.ConnectionInfo.ConnectionType != ConnectionType.Network)
			{
				_notification = new ConnectionFailedModel(transientSettings.ConnectionInfo.Name, message);
				view.Show(_notification);
			}
		}
	}
}
