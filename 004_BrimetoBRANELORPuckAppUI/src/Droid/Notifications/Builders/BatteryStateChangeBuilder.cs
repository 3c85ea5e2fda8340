/*
 * Builds notifications for BatteryStateChangeModel using only DroidBuilder's shared defaults, with
 * no extra lights or vibration.
 */
using MvvmCross.Views;
using Brimeto.BRANELOR.PuckApp.UI.Common.Notifications.Models;

namespace Brimeto.BRANELOR.PuckApp.UI.Droid.Notifications.Builders
{
    public class BatteryStateChangeBuilder : DroidBuilder<BatteryStateChangeModel>
    {
        public BatteryStateChangeBuilder(IMvxViewsContainer container) : base(container)
        {
        }
    }
}
