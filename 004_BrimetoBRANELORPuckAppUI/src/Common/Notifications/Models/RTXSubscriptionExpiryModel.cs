/*
 * Holds the text warning that an RTX subscription has expired or will expire. PositionSourceName
 * is fixed by the constructor, while Expiry and State are set afterwards. Description chooses one
 * of two sentences: an expired message, or a "will expire on" message shared by the three upcoming
 * states.
 */
using System;

namespace Brimeto.BRANELOR.PuckApp.UI.Common.Notifications.Models
{
    /// <summary>
    /// Alerts when an RTX Subscription is about to expire or has expired
    /// </summary>
    public class RTXSubscriptionExpiryModel : NotificationModel
    {
        public override string NotificationChannelID => "com.brimeto.branelor.gnssstatus.rtx.subscription.expiry";

        /// <summary>
        /// ExpiresInADay, ExpiresInAWeek and ExpiresInAMonth produce identical text; only Expired
        /// is handled differently.
        /// </summary>
        public enum SubscriptionState
        {
            Expired,
            ExpiresInADay,
            ExpiresInAWeek,
            ExpiresInAMonth
        }

        public RTXSubscriptionExpiryModel(string positionSourceName)
        {
            PositionSourceName = positionSourceName;
        }

        public string PositionSourceName { get; private set; }

        public DateTime Expiry { get; set; }
        public SubscriptionState State { get; set; }

        public override string Title => Vernacular.Catalog.GetString("[product_name]");

        public override string Description
        {
            get
            {
                string format;
                if (State == SubscriptionState.Expired)
                {
                    format = Vernacular.Catalog.GetString("RTX Subscription for {0} has expired", "{0} is position source name");
                }
                else
                {
                    // {1:f} is the culture's full date pattern with a short time.
                    format = Vernacular.Catalog.GetString("RTX Subscription for {0} will expire on {1:f}", "{0} is position source name, {1:f} is a date");
                }

                // ToLocalTime treats an Unspecified Kind as UTC. Expiry is still passed in the
                // expired case, but that format ignores it.
                return Vernacular.Catalog.Format(format, PositionSourceName, Expiry.ToLocalTime());
            }
        }
    }
}
