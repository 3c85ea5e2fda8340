/*
 * Builds the UserSettingsNotificationModel notifications that PreferencesView shows after an
 * import or share, using only DroidBuilder defaults.
 */
using MvvmCross.Views;
using Brimeto.BRANELOR.PuckApp.UI.Common.Notifications.Models;

namespace Brimeto.BRANELOR.PuckApp.UI.Droid.Notifications.Builders
{
    public class SettingsNotificationBuilder : DroidBuilder<UserSettingsNotificationModel>
    {
        public SettingsNotificationBuilder(IMvxViewsContainer container) : base(container)
        {
        }
    }
}
