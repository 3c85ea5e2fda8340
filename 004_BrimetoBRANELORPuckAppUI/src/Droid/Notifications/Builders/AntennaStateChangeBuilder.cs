/*
 * Builds notifications for AntennaStateChangeModel using only DroidBuilder's shared defaults, with
 * no extra lights or vibration.
 */
using MvvmCross.Views;
using Brimeto.BRANELOR.PuckApp.UI.Common.Notifications.Models;

namespace Brimeto.BRANELOR.PuckApp.UI.Droid.Notifications.Builders
{
    public class AntennaStateChangeBuilder : DroidBuilder<AntennaStateChangeModel>
    {
        public AntennaStateChangeBuilder(IMvxViewsContainer container) : base(container)
        {
        }
    }
}
