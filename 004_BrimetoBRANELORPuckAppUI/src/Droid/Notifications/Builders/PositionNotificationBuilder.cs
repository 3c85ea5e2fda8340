/*
 * Builds PositionNotificationModel notifications on the shared defaults and adds vibration only
 * when the model reports no position.
 */
using MvvmCross.Views;
using Brimeto.BRANELOR.PuckApp.UI.Common.Notifications.Models;
using Android.Media;

namespace Brimeto.BRANELOR.PuckApp.UI.Droid.Notifications.Builders
{
    public class PositionNotificationBuilder : DroidBuilder<PositionNotificationModel>
    {
        public PositionNotificationBuilder(IMvxViewsContainer container) : base(container)
        {
        }

        protected override Android.Support.V4.App.NotificationCompat.Builder BuildImpl(PositionNotificationModel notificationModel)
        {
            var builder = base.BuildImpl(notificationModel);

            // The pattern alternates off and on times, giving three 100 ms pulses with 0 ms gaps.
            // When a position exists, no vibration is set.
            if(!notificationModel.HasPosition)
                builder.SetVibrate(new[] {0L, 100L, 0L, 100L, 0L, 100L});

            return builder;
        }
    }
}
