using System;

namespace Brimeto.GNSSDirect
{
    /// <summary>
    /// Provides information on the RTX subsription status.
    /// </summary>
    [CLSCompliantEx(true)]
    public sealed class RTCStatusRTXSubscription
    {
        /// <summary>
        /// Gets the type.
        /// </summary>
        public RTXSubscriptionType Type
        {
            get;
            internal set;
        }

        /// <summary>
        /// Gets the start date.
        /// </summary>
        /// <value>Returns <c>DateTime.MinValue</c> if the value is not set on the device, or when
        /// unsupported.</value>
        public DateTime StartDate
        {
            // DateTime.MinValue marks a value not set on the device or unsupported, so check for
            // it before date arithmetic.
            get;
            internal set;
        }

        /// <summary>
        /// Gets the end date.
        /// </summary>
        /// <value>Returns <c>DateTime.MinValue</c> if the value is not set on the device, or when unsupported.</value>
        public DateTime EndDate
        {
            get;
            internal set;
        }

        /// <summary>
        /// Gets or sets the exemption.
        /// </summary>
        /// <value>The exemption value.</value>
        public RTXExemptionType Exemption
        {
            // Unlike the other members, Exemption has a public setter, so any holder of the status
            // can change it.
            get;
            set;
        }

        /// <summary>
        /// Copy constructor for RTCStatusRTXSubscription.
        /// </summary>
        /// <param name="other">The RTCStatusRTX_Subscription to copy.</param>
        public RTCStatusRTXSubscription(RTCStatusRTXSubscription other)
        {
            if (other == null)
            {
                throw new ArgumentNullException();
            }
            
            this.Type = other.Type;
            this.StartDate = other.StartDate;
            this.EndDate = other.EndDate;
            this.Exemption = other.Exemption;
        }

        /// <summary>
        /// There are no defaults; every value must be supplied.
        /// </summary>
        internal RTCStatusRTXSubscription(RTXSubscriptionType rtxType, DateTime startDate, DateTime endDate, RTXExemptionType exemption)
        {
            this.Type = rtxType;
            this.StartDate = startDate;
            this.EndDate = endDate;
            this.Exemption = exemption;
        }
    }
}
