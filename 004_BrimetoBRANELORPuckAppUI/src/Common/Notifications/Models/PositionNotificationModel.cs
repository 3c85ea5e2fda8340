namespace Brimeto.BRANELOR.PuckApp.UI.Common.Notifications.Models
{
    /// <summary>
    /// Indicates when a position source is active and streaming positions or not receiving positions based on 
    /// engine solution updates requests
    /// </summary>
    public class PositionNotificationModel : NotificationModel
    {
        /// <summary>
        /// Acquired and lost positions use separate channels, so each can carry its own Android
        /// channel settings. The channel is computed from HasPosition on every read, so set
        /// HasPosition before showing.
        /// </summary>
        public override string NotificationChannelID => HasPosition ?
            "com.brimeto.branelor.gnssstatus.position.acquired" :
            "com.brimeto.branelor.gnssstatus.position.lost";

        public string ReceiverName { get; set; }
        public bool HasPosition { get; set; }

        public override string Title => Vernacular.Catalog.GetString("[product_name]");

        public override string Description
        {
            get
            {
                string format = HasPosition ? Vernacular.Catalog.GetString("{0} receiving positions", "{0} is receiver name") : Vernacular.Catalog.GetString("{0} not receiving positions", "{0} is receiver name");

                return Vernacular.Catalog.Format(format, ReceiverName);
            }
        }
    }
}
