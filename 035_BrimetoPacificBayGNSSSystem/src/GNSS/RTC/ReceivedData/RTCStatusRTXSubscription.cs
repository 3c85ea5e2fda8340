using System;
using Brimeto.PacificBay.GNSS.Core.Data;
using Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types;

namespace Brimeto.PacificBay.GNSS.System.GNSS.RTC.ReceivedData
{
    /// <summary>
    /// 
    /// Provides an object to hold status messages for RTX Subscription Corrections.
    /// 
    /// </summary>
    public class RTCStatusRTXSubscription : RTCReceivedDataBase, IRTCStatusRTXSubscription
    {
        #region Properties

        /// <summary>
        /// 
        /// The RTX Subscription Service type.
        /// 
        /// </summary>
        public RTXSubscriptionType Type { get; set; }

        /// <summary>
        /// 
        /// The RTX Subscription start date.
        /// 
        /// </summary>
        public DateTime StartDate { get; set; }

        /// <summary>
        /// 
        /// The RTX Subscription end date.
        /// 
        /// </summary>
        public DateTime EndDate { get; set; }

        /// <summary>
        /// 
        /// The RTX Subscription Flags.
        /// 
        /// </summary>
        public RTXExemptionType Exemption { get; set; }

        #endregion

        #region ctor

        /// <summary>
        /// 
        /// Initializes a new instance of the RTCStatusRTXSubscription class to default values.
        /// 
        /// </summary>
        public RTCStatusRTXSubscription()
        {
            // Both dates default to the same GPSDateTime.GPSStartDate value. A fresh instance
            // therefore has a zero-length span, and two fresh instances compare equal.
            Type = RTXSubscriptionType.None;
            StartDate = GPSDateTime.GPSStartDate;
            EndDate = GPSDateTime.GPSStartDate;
            Exemption = RTXExemptionType.None;
        }
        #endregion

        #region Equality

        #region Public operators

        /// <summary>
        /// 
        /// Indicates whether the two instances are equal.
        /// 
        /// </summary>
        /// <param name="first">
        /// 
        /// Left hand operand.
        /// 
        /// </param>
        /// <param name="second">
        /// 
        /// Right hand operand.
        /// 
        /// </param>
        /// <returns>
        /// 
        /// True if values are equivalent; false otherwise.
        /// 
        /// </returns>
        public static bool operator ==(
            RTCStatusRTXSubscription first,
            IRTCStatusRTXSubscription second)
        {
            // object.Equals settles same-reference and null operands, then calls Equals(object).
            // Two nulls are equal.
            return object.Equals(first, second);
        }

        /// <summary>
        /// 
        /// Indicates whether the two instances are not equal.
        /// 
        /// </summary>
        /// <param name="first">
        /// 
        /// Left hand operand.
        /// 
        /// </param>
        /// <param name="second">
        /// 
        /// Right hand operand.
        /// 
        /// </param>
        /// <returns>
        /// 
        /// False if values are equivalent; true otherwise.
        /// 
        /// </returns>
        public static bool operator !=(
            RTCStatusRTXSubscription first,
            IRTCStatusRTXSubscription second)
        {
            return !(first == second);
        }

        #endregion

        #region object implementations

        /// <summary>
        /// 
        /// Indicates whether an instance is equal to another.
        /// 
        /// </summary>
        /// <param name="other">
        /// 
        /// An object to compare to this instance.
        /// 
        /// </param>
        /// <returns>
        /// 
        /// True if <paramref name="other" /> is an instance of 
        /// RTCStatusRTXSubscription and has the same value as the instance; 
        /// false otherwise.
        /// 
        /// </returns>
        public override bool Equals(object other)
        {
            // Anything that is not an IRTCStatusRTXSubscription becomes null here and compares
            // unequal.
            return Equals(other as IRTCStatusRTXSubscription);
        }

        #endregion

        #region IEquatable implementations

        /// <summary>
        /// 
        /// Returns a value indicating whether the current instance is equal to another 
        /// object of the same type.
        /// 
        /// </summary>
        /// <param name="other">
        /// 
        /// The object to compare with the current object.
        /// 
        /// </param>
        /// <returns>
        /// 
        /// True if the current object is equal to the other parameter; otherwise, false.
        /// 
        /// </returns>
        public bool Equals(
            RTCStatusRTXSubscription other)
        {
            // The cast selects the interface overload. Without it this call would resolve to
            // itself and recurse until the stack overflows.
            return Equals((IRTCStatusRTXSubscription)other);
        }

        public bool Equals(
            IRTCStatusRTXSubscription other)
        {
            // other is typed as the interface, so this is a reference comparison, not a call to
            // the overloaded operator.
            if (other == null)
                return false;

            // No runtime-type check follows. Any IRTCStatusRTXSubscription implementation with
            // matching values is equal to this one, whatever its class.
            if (ReferenceEquals(this, other))
                return true;

            // Not comparing Type as it will cause the unit tests to fail as sub class is cloned rather then the base class
            // For ublox types we do not have the ability to use the ublox types rather then the Brimeto types.
            // See RTCManager

            return Type == other.Type
                && Object.Equals(StartDate, other.StartDate)
                && Object.Equals(EndDate, other.EndDate)
                && Exemption == other.Exemption;
        }

        /// <summary>
        /// 
        /// Fetches unique hashcode associated with the instance.
        /// 
        /// <para>
        /// 
        /// Two equal objects return the same value, however the value
        /// is not guaranteed to be unique if values in the instance change.
        /// 
        /// </para>
        /// </summary>
        /// <returns>
        /// 
        /// A hashcode for this instance suitable for use in hashing algorithms 
        /// and data structures such as a hash table.
        /// 
        /// <para>
        /// 
        /// Due to the mutable nature of the type this method always returns a 
        /// constant value of 0.
        /// 
        /// </para>
        /// </returns>
        public override int GetHashCode()
        {
            // Only rely on the immutable instances.  
            // This is less than ideal, but has to be done due to 
            // the mutable nature of this type.
            return 0;
        }
        #endregion

        #region Clone

        #region Public Methods

        /// <summary>
        /// 
        /// Creates a deep copy of the <see cref="RTCStatusRTXSubscription">status instance</see>.
        /// 
        /// </summary>
        /// <returns>
        /// 
        /// An copy of the <see cref="RTCStatusRTXSubscription">status instance</see>.
        /// 
        /// </returns>
        public object Clone()
        {
            // Clone uses the private copy constructor, so the state held by RTCReceivedDataBase is
            // copied too.
            return new RTCStatusRTXSubscription(this);
        }

        #endregion

        #region Constructors/Destructors

        /// <summary>
        /// Provides a deep copy constructor for instances of RTCStatusRTXSubscription class.
        /// </summary>
        /// <param name="other">
        /// 
        /// The instance to copy properties from.
        /// 
        /// </param>
        private RTCStatusRTXSubscription(
            RTCStatusRTXSubscription other)
            : base(other)
        {
            // base(other) runs before this check, so a null other reaches the base constructor
            // first.
            if (other == null)
                throw new ArgumentNullException("other");

            Type = other.Type;
            // DateTime is a value type, so the copy's dates stay independent of the source's.
            StartDate = other.StartDate;
            EndDate = other.EndDate;
            Exemption = other.Exemption;
        }
        #endregion

        #endregion
    }
    #endregion
}
