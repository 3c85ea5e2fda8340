/*
 * Holds the text announcing which kind of position correction a receiver is delivering. The
 * controller sets Source and ReceiverName, and Description picks one translated sentence per
 * CorrectionType value. It inserts the receiver name each time it is read. The notification
 * channel is the same for every source.
 */
namespace Brimeto.BRANELOR.PuckApp.UI.Common.Notifications.Models
{
    /// <summary>
    /// Detects a change in a position source (ex: from uncorrected to internet RTK correcred positions)
    /// </summary>
    public class PositionAugmentationChangeModel : NotificationModel
    {
        /// <summary>
        /// Only None, Internet, SBAS and RTX have their own wording. Unknown shares the generic
        /// sentence with any other value.
        /// </summary>
        public enum CorrectionType
        {
            None,
            RTX,
            Internet,
            SBAS,
            Unknown
        }
        public override string NotificationChannelID => "com.brimeto.branelor.gnssstatus.position.augmentation.changed";

        public CorrectionType Source { get; set; }
        public string ReceiverName { get; set; }

        public override string Title => Vernacular.Catalog.GetString("[product_name]");

        public override string Description
        {
            get
            {
                string format;
                // Example: Source SBAS with receiver "R1" gives "R1 is providing SBAS corrected
                // positions".
                switch (Source)
                {
                    case CorrectionType.None:
                        format = Vernacular.Catalog.GetString("{0} is providing uncorrected positions", "{0} is receiver name");
                        break;
                    case CorrectionType.Internet:
                        format = Vernacular.Catalog.GetString("{0} is providing Internet corrected positions", "{0} is receiver name");
                        break;
                    case CorrectionType.SBAS:
                        format = Vernacular.Catalog.GetString("{0} is providing SBAS corrected positions", "{0} is receiver name");
                        break;
                    case CorrectionType.RTX:
                        format = Vernacular.Catalog.GetString("{0} is providing RTX corrected positions", "{0} is receiver name");
                        break;
                    default:
                        // Reached for Unknown and for any integer cast to the enum that has no
                        // named member.
                        format = Vernacular.Catalog.GetString("{0} is providing corrected positions", "{0} is receiver name");
                        break;
                }
                return Vernacular.Catalog.Format(format, ReceiverName);
            }
        }
    }
}
