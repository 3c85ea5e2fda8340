/*
 * Notification controller that shows a lost-connection notice naming the receiver when a failure
 * is an unexpected disconnect, and dismisses it when a new connection attempt begins.
 */
using Brimeto.BRANELOR.PuckApp.UI.Common.Notifications.Models;
using Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity.Events;
using Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity;
using TinyIoC;
using Brimeto.BRANELOR.PuckApp.Core.Common.Settings;

namespace Brimeto.BRANELOR.PuckApp.UI.Common.Notifications.Controllers
{
	public class LostConnection : NotificationControllerBase
	{
		private LostConnectionModel _notification;


		public LostConnection()
		{
		}

		public override void OnReceiverFailed(INotificationView view, FailedWorkflowEventArgs failure)
		{
			// All other failure reasons are ignored here.
			if (failure.Reason == FailureReason.UnexpectedReceiverDisconnect)
			{
				var transientSettings = TinyIoCContainer.Current.Resolve<IAppSettingsManager>().TransientSettings;
				_notification = new LostConnectionModel(transientSettings.ConnectionInfo.Name);
				view.Show(_notification);
			}
		}

		public override void OnReceiverConnecting(INotificationView view, BasicWorkflowEventArgs eventArgs)
		{
			// The model reference is kept after dismissal, so each later connecting event
			// dismisses it again.
			if (_notification != null)
				view.Dismiss(_notification);
		}
	}
}
