using Brimeto.BRANELOR.PuckApp.UI.Common.Notifications.Models;

namespace Brimeto.BRANELOR.PuckApp.UI.Common.Notifications.Controllers
{
	/// <summary>
	/// Keeps at most one invalid-settings warning on screen by reusing a single model.
	/// </summary>
	public class InvalidConfigurationDetected : NotificationControllerBase
	{
		private bool _notificationShown;
		private InvalidRealtimeSettingsModel _notification;

		public InvalidConfigurationDetected() 
		{
			_notification = new InvalidRealtimeSettingsModel();
		}

		public override void OnInvalidRealtimeSettingsDetected(INotificationView view)
		{
			if (_notification == null)
			{
				return;
			}
			
			// Dismissing before showing again means repeated calls leave one warning, not a stack.
			if (_notificationShown)
			{
				// Cancel the previus notification so we don't get it stacking up with repeated code calls
				view.Dismiss(_notification);
				_notificationShown = false;
			}
			
			// Show the warning
			view.Show(_notification);
			_notificationShown = true;
		}
	}
}
