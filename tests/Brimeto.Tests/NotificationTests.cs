using System;
using System.Collections.ObjectModel;
using Brimeto.BRANELOR.PuckApp.UI.Common.Notifications;
using Brimeto.BRANELOR.PuckApp.UI.Common.Notifications.Models;
using Brimeto.GNSSDirect;
using Xunit;

namespace Brimeto.Tests
{
	[Collection("LocationService")]
	public class NotificationTests
	{
		/// <summary>
		/// The next model the notification view shows (or updates) that is a T.
		/// </summary>
		private static T Next<T>(ScreensApp app) where T : NotificationModel
		{
			NotificationModel model;
			while (app.View.Shown.TryTake(out model, 5000))
			{
				if (model is T)
					return (T)model;
			}
			throw new TimeoutException(typeof(T).Name + " was not shown");
		}

		private static PositionSolution Solution(PositionSolutionModeType mode, Augmentation.SourceType source)
		{
			return new PositionSolution
			{
				SolutionMode = mode,
				Augmentation = new Augmentation(Augmentation.SolutionType.CodeCorrected, Augmentation.EngineType.SBAS, source,
					Augmentation.OccupationType.Kinematic, Augmentation.FrequencyType.L1, Augmentation.NetworkType.None, Augmentation.RTXType.None)
			};
		}

		[Fact]
		public void ReceiverEventsLeadTheDispatcherToShowEachNotification()
		{
			using (var app = new ScreensApp(new ReceiverCapabilities()).Start())
			{
				app.NextConnect();
				ScreensApp.WaitFor(() => app.Workflow.CurrentState == BRANELOR.PuckApp.Core.Common.Connectivity.WorkflowStatus.Initialized);

				app.Receiver.Raise("HardwareStatusReceived", new HardwareStatus { PowerPercent = 0.1, BatteryLowPercent = 0.2 });
				Assert.Equal(0.2, Next<BatteryLowModel>(app).WarnLevel);
				app.Receiver.Raise("HardwareStatusReceived", new HardwareStatus { PowerPercent = 0.1, BatteryLowPercent = 0.2, ExternalAntenna = true });
				Assert.True(Next<AntennaStateChangeModel>(app).HasAntenna);

				// The first position is no news; its augmentation is, and so are a loss and a recovery.
				app.Receiver.Raise("PositionSolutionReceived", Solution(PositionSolutionModeType.LatLonAlt, Augmentation.SourceType.SBAS));
				Assert.Equal(PositionAugmentationChangeModel.CorrectionType.SBAS, Next<PositionAugmentationChangeModel>(app).Source);
				app.Receiver.Raise("PositionSolutionReceived", Solution(PositionSolutionModeType.Old, Augmentation.SourceType.SBAS));
				Assert.False(Next<PositionNotificationModel>(app).HasPosition);
				app.Receiver.Raise("PositionSolutionReceived", Solution(PositionSolutionModeType.LatLon, Augmentation.SourceType.SBAS));
				Assert.True(Next<PositionNotificationModel>(app).HasPosition);

				DateTime now = DateTime.UtcNow;
				app.Receiver.Raise("RTXSubscriptionStatusReceived", new RTXSubscriptionStatus(new ReadOnlyCollection<RTCStatusRTXSubscription>(new[]
				{
					new RTCStatusRTXSubscription(RTXSubscriptionType.CenterPoint, now.AddDays(-30), now.AddHours(-1), RTXExemptionType.None)
				})));
				Assert.Equal(now.AddHours(-1), Next<RTXSubscriptionExpiryModel>(app).Expiry);

				// Internet corrections without a server fail validation.
				var invalid = new RealtimeSettings(app.Settings.RealtimeSettings);
				Assert.Equal(InternetServerType.None, invalid.InternetSettings.Server);
				invalid.RTCSettings.Source = RTCSourceType.Internet;
				app.Settings.RealtimeSettings = invalid;
				Next<InvalidRealtimeSettingsModel>(app);

				app.Receiver.Raise("Disconnected", new ReceiverDisconnect(DisconnectedReason.Unknown));
				Next<LostConnectionModel>(app);
			}
		}
	}
}
