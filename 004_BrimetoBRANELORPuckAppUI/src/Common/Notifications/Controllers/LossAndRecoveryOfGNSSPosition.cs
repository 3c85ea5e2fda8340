using Brimeto.GNSSDirect;
using Brimeto.Logging;
using TinyIoC;
using Brimeto.BRANELOR.PuckApp.Core.Common.Settings;
using Brimeto.BRANELOR.PuckApp.UI.Common.Notifications.Models;
using Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity.Events;

namespace Brimeto.BRANELOR.PuckApp.UI.Common.Notifications.Controllers
{
	/// <summary>
	/// Tracks position across a connection. The first fix after connecting is silent, a later loss
	/// shows a notification, and a regain updates it.
	/// </summary>
	public class LossAndRecoveryOfGNSSPosition : NotificationControllerBase
	{
		private PositionNotificationModel _notification;
		private bool _previouslyHadPosition;
		/// <summary>
		/// Set only by OnReceiverConnecting. Until the first real fix, losses and no-fix modes are
		/// ignored.
		/// </summary>
		private bool _neverHadAPosition;
		private bool _hasRecoveredPosition;

		/// <summary>
		/// Depending on the position they get, they will have a notification appear.
		/// Notification will go from having no position, to having a position once it is available.
		/// If the user receives a position, and then it is lost, the notification will change to let them know.
		/// If the position is regained, it will change in the notification again.
		/// </summary>
		/// <param name="view">View to change</param>
		/// <param name="positionSolution">Positions received from GNSS Receiver</param>
		public override void OnGNSSEnginePositionSolutionReceived(INotificationView view, PositionSolution positionSolution)
		{
			if (_notification == null || positionSolution == null)
				return;

			switch (positionSolution.SolutionMode)
			{
				// These three modes all count as having no position.
				case PositionSolutionModeType.None:
				case PositionSolutionModeType.Old:
				case PositionSolutionModeType.ClockOnly:
					if (_neverHadAPosition)
						return;

					if (!_previouslyHadPosition) // We're showing soemthing other than a no-position situation already.  Don't stomp it
						return;

					_previouslyHadPosition = false;
					_notification.HasPosition = false;

					// A null view skips only the display; the state flags still change.
					if (view != null)
					{
						// The first loss uses Show. After any regain the notification already
						// exists, so a later loss uses Update.
						if (_hasRecoveredPosition)
							view.Update(_notification);
						else
							view.Show(_notification);
					}

					Log.Instance(this).Info("Displaying notification of lost positions");
					break;
				default:

					// When moving from no position to a position
					if (_previouslyHadPosition || _neverHadAPosition)
					{
						_neverHadAPosition = false;
						_previouslyHadPosition = true;
						return; // Don't display anything (the user hasn't yet received any position)
					}

					_hasRecoveredPosition = true;
					_notification.HasPosition = true;
					_previouslyHadPosition = true;

					if (view != null)
						view.Update(_notification);

					Log.Instance(this).Info("Displaying notification of regained positions");
					break;
			} 
		}

		public override void OnReceiverConnecting(INotificationView view, BasicWorkflowEventArgs workflowEvent)
		{
			// Resets the state so the next connection starts as though no position was ever held.
			_previouslyHadPosition = false;
			_hasRecoveredPosition = false;
			_neverHadAPosition = true;

			// OnReceiverConnecting is called when the app switches from autoselecting receivers to using the selected receiver
			// The notification won't always be null!
			if (_notification != null && view != null)
				view.Dismiss(_notification);

			// Each connection gets a fresh model carrying that receiver's name.
			_notification = new PositionNotificationModel();
			var transientSettings = TinyIoCContainer.Current.Resolve<IAppSettingsManager>().TransientSettings;
			_notification.ReceiverName = transientSettings.ConnectionInfo.Name;
		}
	}
}
