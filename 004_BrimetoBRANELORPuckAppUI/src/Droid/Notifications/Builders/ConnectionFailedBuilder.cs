/*
 * Builds ConnectionFailedModel notifications. The base BuildImpl supplies title, text, icon and
 * tap action, and this override then adds an LED flash and a short vibration.
 */
using Android.Media;
using MvvmCross.Views;
using Brimeto.BRANELOR.PuckApp.UI.Common.Notifications.Models;

namespace Brimeto.BRANELOR.PuckApp.UI.Droid.Notifications.Builders
{
    public class ConnectionFailedBuilder : DroidBuilder<ConnectionFailedModel>
    {
        public ConnectionFailedBuilder(IMvxViewsContainer container) : base(container)
        {
        }

        protected override Android.Support.V4.App.NotificationCompat.Builder BuildImpl(ConnectionFailedModel notificationModel)
        {
            var builder = base.BuildImpl(notificationModel);
            // The LED uses the given colour value, on for 200 ms and off for 100 ms.
            builder.SetLights(17170458, 200, 100);
            // Android vibration patterns start with a delay and then alternate on and off times:
            // here a 0 ms wait, then one 100 ms pulse.
            builder.SetVibrate(new[] {0L, 100L});
            return builder;
        }
    }
}
