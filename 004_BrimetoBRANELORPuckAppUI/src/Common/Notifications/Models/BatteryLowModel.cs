/*
 * Holds the text for a low-battery warning. Description formats WarnLevel with the P0 percent
 * specifier, so the value is read as a fraction.
 */
namespace Brimeto.BRANELOR.PuckApp.UI.Common.Notifications.Models
{
    /// <summary>
    /// Warns when the connected device has reached a low power level
    /// </summary>
    public class BatteryLowModel : NotificationModel
    {
        public override string NotificationChannelID => "com.brimeto.branelor.gnssstatus.battery.low";

        public string ReceiverName { get; set; }

        public double WarnLevel { get; set; }

        public override string Title => Vernacular.Catalog.GetString("[product_name]", "Don't translate");

        public override string Description
        {
            get
            {
                // P0 multiplies by 100 and rounds to whole percent: WarnLevel 0.15 renders as
                // about 15 %, while 15 would render as 1,500 %.
                return Vernacular.Catalog.Format(Vernacular.Catalog.GetString("{0} battery level is below {1:P0}, please connect to a power source", "{0} is receiver name, {1:P0} is battery charge percent"),
                    ReceiverName, WarnLevel);
            }
        }
    }
}
