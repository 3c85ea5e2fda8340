/*
 * Holds a lost-connection notification whose description is fixed at construction from the
 * receiver name. Tapping it opens the position source screen rather than the base default.
 */
using MvvmCross.ViewModels;

using Brimeto.BRANELOR.PuckApp.UI.Common.ViewModels;

namespace Brimeto.BRANELOR.PuckApp.UI.Common.Notifications.Models
{
    /// <summary>
    /// Alerts when a connection device has lost the network connection
    /// </summary>
    public class LostConnectionModel : NotificationModel
    {
        public override string NotificationChannelID => "com.brimeto.branelor.gnssstatus.connection.lost";

        public LostConnectionModel(string receiverName)
        {
            _description = Vernacular.Catalog.Format(Vernacular.Catalog.GetString("Lost connection to {0}", "{0} is receiver name"), receiverName);
            ActionViewModel = MvxViewModelRequest<PositionSourceViewModel>.GetDefaultRequest();
        }

        /// <summary>
        /// This field initializer runs before the constructor body, so the title is set before the
        /// description.
        /// </summary>
        readonly string _title = Vernacular.Catalog.GetString("[product_name]", "Don't translate");
        public override string Title => _title;

        private readonly string _description;
        public override string Description => _description;
    }
}
