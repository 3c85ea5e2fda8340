/*
 * Holds the text for an antenna change notification. Description joins ReceiverName with a
 * translated "connected" or "disconnected" chosen from HasAntenna. The text is rebuilt on every
 * read, so it follows the values the controller sets before showing it.
 */
namespace Brimeto.BRANELOR.PuckApp.UI.Common.Notifications.Models
{
    /// <summary>
    /// Alerts when the connected device has detected a change in external antenna connectivity
    /// </summary>
    public class AntennaStateChangeModel : NotificationModel
    {
        public override string NotificationChannelID => "com.brimeto.branelor.gnssstatus.antenna.changed";

        public string ReceiverName { get; set; }
        public bool HasAntenna { get; set; }

        public override string Title => Vernacular.Catalog.GetString("[product_name]", "Don't Translate");

        public override string Description
        {
            get
            {
                // Example: ReceiverName "R1" with HasAntenna true gives "R1 external antenna is
                // connected" before translation.
                string format = Vernacular.Catalog.GetString("{0} external antenna is {1}", "{0} is receiver name, {1} will be replaced with 'connected' or 'disconnected'");
                string state = HasAntenna ? Vernacular.Catalog.GetString("connected") : Vernacular.Catalog.GetString("disconnected");
                return Vernacular.Catalog.Format(format, ReceiverName, state);
            }
        }
    }
}
