/*
 * Builds notifications for RTXSubscriptionExpiryModel using only DroidBuilder's shared defaults,
 * with no extra lights or vibration.
 */
using MvvmCross.Views;
using Brimeto.BRANELOR.PuckApp.UI.Common.Notifications.Models;

namespace Brimeto.BRANELOR.PuckApp.UI.Droid.Notifications.Builders
{
    public class RTXSubscriptionExpiryBuilder : DroidBuilder<RTXSubscriptionExpiryModel>
    {
        public RTXSubscriptionExpiryBuilder(IMvxViewsContainer container) : base(container)
        {
        }
    }
}
