namespace Brimeto.BRANELOR.PuckApp.UI.Common.Notifications.Models
{
    /// <summary>
    /// Alerts when applications saved position source settings are not present or compatable with applications
    /// current state
    /// </summary>
    public class InvalidRealtimeSettingsModel : NotificationModel
    {
        public override string NotificationChannelID => "com.brimeto.branelor.gnssstatus.invalid.realtime.settings";

        public override string Title
        {
            get { return Vernacular.Catalog.GetString("[product_name]", "Don't Translate"); }
        }

        /// <summary>
        /// Carries no per-event data, so every instance shows identical text. Tapping opens the
        /// default home screen.
        /// </summary>
        public override string Description
        {
            get { return Vernacular.Catalog.GetString("Detected invalid configuration. The position source has been configured to use defaults."); }
        }
    }
}
