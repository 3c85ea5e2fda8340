using System.Collections.ObjectModel;

namespace Brimeto.GNSSDirect
{
    /// <summary>
    /// Provides the RTX subscriptions reported by the receiver.
    /// </summary>
    [CLSCompliantEx(true)]
    public sealed class RTXSubscriptionStatus
    {
        /// <summary>
        /// Gets the RTX subscriptions.
        /// </summary>
        public ReadOnlyCollection<RTCStatusRTXSubscription> Subscriptions
        {
            get;
            private set;
        }

        internal RTXSubscriptionStatus(ReadOnlyCollection<RTCStatusRTXSubscription> subscriptions)
        {
            this.Subscriptions = subscriptions;
        }
    }
}
