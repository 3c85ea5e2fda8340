/*
 * Warns the user as RTX subscriptions reach their end dates. Each subscription type gets its own
 * updater, created the first time that type appears and discarded on connecting or disconnecting.
 * Updaters created after a connection share the model made in OnReceiverConnecting. An updater
 * chooses a state by walking date boundaries backwards from the end date. Hardware status messages
 * call WarnUserWhenApplicable on every updater.
 */
using System.Collections.Generic;
using Brimeto.GNSSDirect;
using TinyIoC;
using Brimeto.BRANELOR.PuckApp.Core.Common.Settings;
using Brimeto.BRANELOR.PuckApp.UI.Common.Notifications.Models;
using Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity.Events;
using System;

namespace Brimeto.BRANELOR.PuckApp.UI.Common.Notifications.Controllers
{
	public class RTXSubscriptionExpiry : NotificationControllerBase
	{
		private RTXSubscriptionExpiryModel _notificationModel;

		private Dictionary<RTXSubscriptionType, RTXSubscriptionNotificationUpdater> _subscriptionNotificationUpdaters;

		public RTXSubscriptionExpiry()
		{
			_subscriptionNotificationUpdaters = new Dictionary<RTXSubscriptionType, RTXSubscriptionNotificationUpdater>();
		}

		public override void OnGNSSEngineRTXSubscriptionStatusReceived(INotificationView view, RTXSubscriptionStatus subscriptions)
		{
			foreach (var subscription in subscriptions.Subscriptions)
				HandleRTXSubscription(view, subscription);
		}

		public void HandleRTXSubscription(INotificationView view, RTCStatusRTXSubscription subscription)
		{
			// Looks up the updater for this subscription type and creates one bound to the current
			// model the first time that type appears.
			RTXSubscriptionNotificationUpdater subscriptionUpdater = _subscriptionNotificationUpdaters.ContainsKey(subscription.Type) ? _subscriptionNotificationUpdaters[subscription.Type] : null;

			if (subscriptionUpdater == null)
			{
				subscriptionUpdater = new RTXSubscriptionNotificationUpdater(_notificationModel);
				_subscriptionNotificationUpdaters[subscription.Type] = subscriptionUpdater;

			}
			subscriptionUpdater.HandleRTXSubscription(view, subscription);
		}


		private class RTXSubscriptionNotificationUpdater
		{
			private RTXSubscriptionExpiryModel _notification;
			private bool _notificationShown;
			private bool _shouldWarnUser;

			public RTXSubscriptionNotificationUpdater(RTXSubscriptionExpiryModel notification)
			{
				_notification = notification;
			}

			/// <summary>
			/// Yields boundaries in this order: the end date, one day before it, seven days before
			/// it and one month before it. The position of the first boundary that applies becomes
			/// the state.
			/// </summary>
			private IEnumerator<DateTime> BoundariesFor(DateTime expiry)
			{
				yield return expiry;
				yield return expiry.AddDays(-1);
				yield return expiry.AddDays(-7);
				yield return expiry.AddMonths(-1);
			}

			public void HandleRTXSubscription(INotificationView view, RTCStatusRTXSubscription subscription)
			{
				// Don't bother if there is no expiry date
				if (subscription.Type == RTXSubscriptionType.None)
				{
					return;
				}

				// Subscriptions that have not started yet are of no interest
				if (subscription.StartDate >= DateTime.UtcNow)
				{
					// A notice already shown for this type is removed as well.
					if (_notificationShown)
					{
						view.Dismiss(_notification);
						_notificationShown = false;
					}

					return;
				}

				// When we get to a date in the future, but the last date is past, that is the state of the subscription to display
				var boundaries = BoundariesFor(subscription.EndDate);

				// The first boundary that is not in the future and lies after the start date wins.
				// Example: with the end date five days ahead, the end date and the day before it
				// are both in the future, so state rises to 2. The seven-day boundary has passed,
				// so the loop stops there with state 2.
				int state = 0;
				while (boundaries.MoveNext())
				{
					if (boundaries.Current <= DateTime.UtcNow && boundaries.Current > subscription.StartDate)
					{
						// Only a match at the end date itself, meaning the subscription has ended,
						// sets the state and expiry and marks a warning. Matches at later
						// boundaries leave _shouldWarnUser false.
						_shouldWarnUser = (state == 0);

						if (_shouldWarnUser)
						{
							_notification.State = (RTXSubscriptionExpiryModel.SubscriptionState)state;
							_notification.Expiry = subscription.EndDate;
						}

						// Runs on every match but acts only when _shouldWarnUser is true, and
						// clears that flag afterwards.
						WarnUserWhenApplicable(view);

						break;
					}

					state++;
				}

				// We ran out of dates to care about, clear out any current notification
				if (!Enum.IsDefined(typeof(RTXSubscriptionExpiryModel.SubscriptionState), state) && _notificationShown)
				{
					view.Dismiss(_notification);
					_notificationShown = false;
				}
			}

			public void WarnUserWhenApplicable(INotificationView view)
			{
				// Shows the notice the first time and updates it on later calls, so the notice
				// appears only once per updater.
				if (_shouldWarnUser)
				{
					if (_notificationShown)
						view.Update(_notification);
					else
					{
						view.Show(_notification);
						_notificationShown = true;
					}

					_shouldWarnUser = false;
				}
			}
		}

		public override void OnReceiverConnecting(INotificationView view, BasicWorkflowEventArgs eventArgs)
		{
			_subscriptionNotificationUpdaters.Clear();
			// Creates a fresh model named after the connecting receiver; updaters created from
			// here on share it.
			_notificationModel = new RTXSubscriptionExpiryModel(eventArgs.ConnectionInfo.Name);
		}

		public override void OnGNSSEngineHardwareStatusReceived(INotificationView view, HardwareStatus hardwareStatus)
		{
			// When we don't get subscription data, force the updaters to update,
			// but only when we're bothering them with warning user messages.
			foreach (var updater in new Dictionary<RTXSubscriptionType, RTXSubscriptionNotificationUpdater>(_subscriptionNotificationUpdaters).Values)
			{
				updater.WarnUserWhenApplicable(view);
			}
		}

		public override void OnReceiverDisconnect(INotificationView view, BasicWorkflowEventArgs eventArgs)
		{
			// Discards all updaters and the model, so subscriptions reported before the next
			// connecting event get updaters bound to no model.
			_subscriptionNotificationUpdaters.Clear();
			_notificationModel = null;
		}
	}
}
