/*
 * Builds notifications for PositionAugmentationChangeModel using only DroidBuilder's shared
 * defaults, with no extra lights or vibration.
 */
using MvvmCross.Views;
using Brimeto.BRANELOR.PuckApp.UI.Common.Notifications.Models;

namespace Brimeto.BRANELOR.PuckApp.UI.Droid.Notifications.Builders
{
    public class PositionAugmentationChangedBuilder : DroidBuilder<PositionAugmentationChangeModel>
    {
        public PositionAugmentationChangedBuilder(IMvxViewsContainer container) : base(container)
        {
        }
    }
}
