using System;
using System.Globalization;

namespace Brimeto.PacificBay.GNSS.System.GNSS.RTC.Settings
{
    /// <summary>
    /// 
    /// Represents a settings instance for SBAS settings.
    /// 
    /// </summary>
    public class RTCSettingsSBAS : IRTCSettingsSBAS
    {
        #region IRTCParameters implementation
        /// <summary>
        /// 
        /// Indicates whether the receiver can use and track SBAS test mode SVs.
        /// 
        /// </summary>
        public bool AllowTestMode { get; set; }
        #endregion

        #region string implementation
        /// <summary>
        /// 
        /// Gets a string representing the current instance.
        /// 
        /// </summary>
        /// <returns>
        /// 
        /// A description of the current instance.
        /// 
        /// </returns>
        public override string ToString()
        {
            // InvariantCulture keeps the output the same on every machine. The bool prints as True
            // or False.
            return string.Format(CultureInfo.InvariantCulture,
                "[AllowTestMode: {0}]",
                AllowTestMode);
        }
        #endregion

        #region ctor
        /// <summary>
        /// 
        /// Initializes a new instance of the RTCSettingsSBAS class.
        /// 
        /// </summary>
        public RTCSettingsSBAS()
        {
            // SBAS test-mode SVs are not allowed by default.
            AllowTestMode = false;
        }
        #endregion

        #region Clone

        #region Public Methods

        /// <summary>
        /// 
        /// Creates a deep copy of the <see cref="RTCSettingsSBAS">SBAS settings</see>.
        /// 
        /// </summary>
        /// <returns>
        /// 
        /// An copy of the <see cref="RTCSettingsSBAS">SBAS settings</see>.
        /// 
        /// </returns>
        public virtual IRTCSettingsSBAS Clone()
        {
            // The single bool is a value type, so the copy shares nothing with the source. A
            // subclass that does not override Clone gets a base-class copy.
            return new RTCSettingsSBAS(AllowTestMode);
        }

        #endregion

        #endregion

        #region ctor
        /// <summary>
        /// 
        /// Provides a deep copy constructor for instances of RTCSettingsSBAS class.
        /// 
        /// </summary>
        /// <param name="allowTestMode">
        /// 
        /// Whether SBAS test mode SVs may be used.
        /// 
        /// </param>
        private RTCSettingsSBAS(
            bool allowTestMode)
        {
            AllowTestMode = allowTestMode;
        }
        #endregion

        #region Equality

        #region Hidden members

        /// <summary>
        /// 
        /// Fetches unique hashcode associated with the object.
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
        /// A hashcode suitable for use in hashing algorithms and 
        /// data structures such as a hash table.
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

        #region Public operators

        /// <summary>
        /// 
        /// Indicates whether the two instances are equal.
        /// 
        /// </summary>
        /// <param name="lhs">
        /// 
        /// Left hand operand.
        /// 
        /// </param>
        /// <param name="rhs">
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
            RTCSettingsSBAS lhs,
            IRTCSettingsSBAS rhs)
        {
            // object.Equals settles same-reference and null operands, then calls Equals(object).
            return object.Equals(lhs, rhs);
        }

        /// <summary>
        /// 
        /// Indicates whether the two instances are not equal.
        /// 
        /// </summary>
        /// <param name="lhs">
        /// 
        /// Left hand operand.
        /// 
        /// </param>
        /// <param name="rhs">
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
            RTCSettingsSBAS lhs,
            IRTCSettingsSBAS rhs)
        {
            return !(lhs == rhs);
        }

        #endregion

        #region object implementations

        /// <summary>
        /// 
        /// Indicates whether an instance is equal to another.
        /// 
        /// </summary>
        /// <param name="obj">
        /// 
        /// An object to compare to this instance.
        /// 
        /// </param>
        /// <returns>
        /// 
        /// True if <paramref name="obj" /> is an instance of RTCSettingsSBAS 
        /// and has the same values as the instance; false otherwise.
        /// 
        /// </returns>
        public override bool Equals(
            object obj)
        {
            // Only RTCSettingsSBAS and its subclasses get past the as-cast. Other implementations
            // compare unequal.
            return Equals((IRTCSettingsSBAS)(obj as RTCSettingsSBAS));
        }

        #endregion

        #region IEquatable implementations
        /// <summary>
        /// 
        /// Indicates whether the current RTCSettingsSBAS object and another 
        /// RTCSettingsSBAS object are equal.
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
            IRTCSettingsSBAS other)
        {
            // other is typed as the interface, so this is a reference comparison, not the
            // overloaded operator.
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // Only the exact same runtime type can be equal. A subclass instance with the same
            // flag is not equal to a base instance.
            if (other.GetType() != GetType())
                return false;

            return AllowTestMode == other.AllowTestMode;

        }

        #endregion

        #endregion
    }
}
