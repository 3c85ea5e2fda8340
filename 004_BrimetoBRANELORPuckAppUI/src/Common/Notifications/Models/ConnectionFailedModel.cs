/*
 * Holds a notification for a failed connection attempt. Title and description are built once in
 * the constructor, so later language changes do not alter an existing instance. Tapping it leads
 * to the position source screen instead of the base class's home screen.
 */
using MvvmCross.ViewModels;

using Brimeto.BRANELOR.PuckApp.UI.Common.ViewModels;

namespace Brimeto.BRANELOR.PuckApp.UI.Common.Notifications.Models
{
    /// <summary>
    /// Alerts the user when there is an error establishing communication with the connected device
    /// </summary>
    public class ConnectionFailedModel : NotificationModel
    {
        public override string NotificationChannelID => "com.brimeto.branelor.gnssstatus.connection.failed";

        public ConnectionFailedModel(string receiverName, string reason)
        {
            _title = Vernacular.Catalog.GetString("[product_name]", "Don't translate");
            // The reason gains a " : " prefix. Receiver "R1" with reason "timeout" yields "Unable
            // to connect to R1.  : timeout ", then a CRLF and the location services sentence.
            string message = string.Format(" : {0}", reason);
            _description = Vernacular.Catalog.Format(
                Vernacular.Catalog.GetString("Unable to connect to {0}. {1} ", "{0} is receiver name. {1} is the failure reason"), receiverName, message) + "\r\n" +
            Vernacular.Catalog.GetString("Now connected to Location Services.");
            // Overrides the default request set by the base class field initializer.
            ActionViewModel = MvxViewModelRequest<PositionSourceViewModel>.GetDefaultRequest();
        }

        private readonly string _title;
        public override string Title => _title;

        private readonly string _description;
        public override string Description => _description;
    }
}
