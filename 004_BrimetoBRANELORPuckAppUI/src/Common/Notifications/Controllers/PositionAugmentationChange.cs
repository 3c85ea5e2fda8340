/*
 * Notification controller that works out which correction source each position solution uses and
 * shows or updates a notice when that source changes. OnReceiverConnecting creates a new model and
 * resets the previous source to None. Solutions are therefore ignored before the first connecting
 * event, and solutions without corrections at the start raise no notice. OnReceiverDisconnect
 * dismisses a notice that is shown.
 */
using static Brimeto.GNSSDirect.Augmentation;
using Brimeto.GNSSDirect;
using TinyIoC;
using Brimeto.BRANELOR.PuckApp.Core.Common.Settings;
using Brimeto.BRANELOR.PuckApp.UI.Common.Notifications.Models;
using Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity.Events;

namespace Brimeto.BRANELOR.PuckApp.UI.Common.Notifications.Controllers
{
	public class PositionAugmentationChange : NotificationControllerBase
	{
		private bool _shown;
		private PositionAugmentationChangeModel _notification;
		private PositionAugmentationChangeModel.CorrectionType _previousCorrection;

		/// <summary>
		/// A message will appear when the corrections source changes.
		/// </summary>
		/// <param name="view">View to change</param>
		/// <param name="position">The sattelite solution used for positioning data</param>
		public override void OnGNSSEnginePositionSolutionReceived(INotificationView view, PositionSolution position)
		{
			// Nothing happens until OnReceiverConnecting has created the model.
			if (_notification == null)
				return;

			var currentCorrection = PositionAugmentationChangeModel.CorrectionType.None;

			// A solution without augmentation data counts as no corrections.
			if (position.Augmentation != null)
			{
				// The RTX engine takes precedence over the source field.
				if (position.Augmentation.Engine == EngineType.RTX)
					currentCorrection = PositionAugmentationChangeModel.CorrectionType.RTX;
				else
				{
					switch (position.Augmentation.Source)
					{
						case SourceType.Internet:
							currentCorrection = PositionAugmentationChangeModel.CorrectionType.Internet;
							break;
						case SourceType.SBAS:
							currentCorrection = PositionAugmentationChangeModel.CorrectionType.SBAS;
							break;
						case SourceType.None:
							currentCorrection = PositionAugmentationChangeModel.CorrectionType.None;
							break;
						default:
							currentCorrection = PositionAugmentationChangeModel.CorrectionType.Unknown;
							break;
					}
				}
			}

			// Example: the previous source is None and a solution arrives with source SBAS, so the
			// notice is shown with SBAS. A later solution without augmentation switches back to
			// None and updates the notice already shown.
			if (_previousCorrection != currentCorrection)
			{
				_notification.Source = currentCorrection;

				if (_shown)
					view.Update(_notification);
				else
				{
					view.Show(_notification);
					_shown = true;
				}
			}

			_previousCorrection = currentCorrection;
		}

		public override void OnReceiverDisconnect(INotificationView view, BasicWorkflowEventArgs eventArgs)
		{
			if (_shown)
			{
				view.Dismiss(_notification);
				// With _shown reset, the next change after reconnecting shows the notice instead
				// of updating it.
				_shown = false;
			}
		}

		public override void OnReceiverConnecting(INotificationView view, BasicWorkflowEventArgs eventArgs)
		{
			_notification = new PositionAugmentationChangeModel();
			var transientSettings = TinyIoCContainer.Current.Resolve<IAppSettingsManager>().TransientSettings;
			_notification.ReceiverName = transientSettings.ConnectionInfo.Name;
			_previousCorrection = PositionAugmentationChangeModel.CorrectionType.None; // Start at no corrections
		}
	}
}
