/*
 * Holds the text for a user settings share or import result. IsSharing selects both the
 * notification channel and the sentence, and DidSucceed picks the succeeded or failed wording. The
 * four combinations insert SettingsName into the chosen translated sentence each time the
 * description is read.
 */
namespace Brimeto.BRANELOR.PuckApp.UI.Common.Notifications.Models
{
    /// <summary>
    /// Alerts when an user sharing or import operation succeeds or fails
    /// </summary>
    public class UserSettingsNotificationModel: NotificationModel
    {
        /// <summary>
        /// Share and import results go to separate channels, while success and failure share a
        /// channel.
        /// </summary>
        public override string NotificationChannelID => IsSharing ?
            "com.brimeto.branelor.gnssstatus.settings.share" :
            "com.brimeto.branelor.gnssstatus.settings.import";

        public string SettingsName { get; set; }
        public bool IsSharing { get; set; }
        public bool DidSucceed { get; set; }

        public override string Title => Vernacular.Catalog.GetString("[product_name]");

        public override string Description
        {
            get
            {
                // Example: IsSharing true, DidSucceed false and SettingsName "Survey" gives
                // "Sharing of Survey settings failed".
                if (IsSharing)
                {
                    string shareString = DidSucceed ?
                        Vernacular.Catalog.GetString("Sharing of {0} settings succeeded", "{0} is name of user settings") :
                        Vernacular.Catalog.GetString("Sharing of {0} settings failed", "{0} is name of user settings");

                    return Vernacular.Catalog.Format(shareString, SettingsName);
                }

                // Reached whenever IsSharing is false, so this is the import wording.
                string importString = DidSucceed ?
                    Vernacular.Catalog.GetString("Import of {0} settings succeeded", "{0} is name of user settings") :
                    Vernacular.Catalog.GetString("Import of {0} settings failed", "{0} is name of user settings");

                return Vernacular.Catalog.Format(importString, SettingsName);
            }
        }
    }
}
