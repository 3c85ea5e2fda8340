/*
 * Holds the text for an external power change notification. Description joins ReceiverName with a
 * translated "connected" or "disconnected" picked from IsCharging. The text is recomputed on every
 * read, so it reflects the latest values set by the controller.
 */
namespace Brimeto.BRANELOR.PuckApp.UI.Common.Notifications.Models
{
    /// <summary>
    /// Alerts when the connected device has detected a change in external power connectivity
    /// </summary>
    public class BatteryStateChangeModel : NotificationModel
    {
        public override string NotificationChannelID => "com.brimeto.branelor.gnssstatus.battery.changed";

        public string ReceiverName { get; set; }

        public bool IsCharging { get; set; }

        public override string Title => Vernacular.Catalog.GetString("[product_name]", "Don't translate");

        public override string Description
        {
            get
            {
                string format = Vernacular.Catalog.GetString("{0} external power source {1}", "{0} is receiver name, {1} will be replaced with 'connected' or 'disconnected'");
                // Charging is shown as "connected"; example: "R1" with IsCharging false reads "R1
                // external power source disconnected".
                string state = IsCharging ? Vernacular.Catalog.GetString("connected") : Vernacular.Catalog.GetString("disconnected");
                return Vernacular.Catalog.Format(format, ReceiverName, state);
            }
        }
    }
}
