/*
 * Builds notifications for InvalidRealtimeSettingsModel using only DroidBuilder's shared defaults,
 * with no extra lights or vibration.
 */
using MvvmCross.Views;
using Brimeto.BRANELOR.PuckApp.UI.Common.Notifications.Models;

namespace Brimeto.BRANELOR.PuckApp.UI.Droid.Notifications.Builders
{
    public class InvalidRealtimeSettingsBuilder : DroidBuilder<InvalidRealtimeSettingsModel>
    {
        public InvalidRealtimeSettingsBuilder(IMvxViewsContainer container) : base(container)
        {
        }
    }
}
