/*
 * Turns a NotificationModel into an Android notification. BuildImpl fills a NotificationCompat
 * builder with the channel, priority, public visibility, title, text, big-text style, small icon
 * and an optional tap action, and the public Build finalises it. Subclasses override BuildImpl,
 * call the base first and then add lights or vibration, so the shared settings live in one place.
 */
using Android.App;
using MvvmCross.Views;
using Android.Support.V4.App;
using Brimeto.BRANELOR.PuckApp.UI.Common.Notifications;
using MvvmCross.Platforms.Android.Views;
using Android.Media;

namespace Brimeto.BRANELOR.PuckApp.UI.Droid.Notifications.Builders
{
    public abstract class DroidBuilder<T> : IDroidNotificationBuilder<T> where T : NotificationModel
    {
        private IMvxAndroidViewsContainer _container;

        protected DroidBuilder(IMvxViewsContainer container)
        {
            // The cast throws InvalidCastException at construction if the container is not the
            // Android variant, which GetIntentFor needs.
            _container = (IMvxAndroidViewsContainer)container;
        }

        protected virtual NotificationCompat.Builder BuildImpl(T notificationModel)
        {
            var builder = new NotificationCompat.Builder(Android.App.Application.Context, notificationModel.NotificationChannelID);
            builder.SetPriority((int)notificationModel.Priority);
            builder.SetVisibility((int)NotificationVisibility.Public);
            builder.SetContentTitle(notificationModel.Title);
            builder.SetContentText(notificationModel.Description);

            if (notificationModel.ActionViewModel != null)
            {
                var intent = _container.GetIntentFor(notificationModel.ActionViewModel);
                // The intent is started from the application context rather than an activity, so
                // Android requires NewTask.
                intent.AddFlags(Android.Content.ActivityFlags.NewTask);
                builder.SetContentIntent(PendingIntent.GetActivity(Android.App.Application.Context, 0, intent, PendingIntentFlags.UpdateCurrent));
            }
            // The description is set both as the collapsed text and as the expanded big text.
            builder.SetStyle(new NotificationCompat.BigTextStyle().BigText(notificationModel.Description));
            builder.SetSmallIcon(Resource.Drawable.brimeto_logo);
            return builder;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments to public methods", Justification = "This should only be called by DroidNotificationView")]
        public Notification Build(T notificationModel)
        {
            // Each call creates a new builder, so built notifications share no builder state.
            return BuildImpl(notificationModel).Build();
        }
    }
}
