using System;
using System.Globalization;

namespace Brimeto.PacificBay.GNSS.System.GNSS.RTC.Settings
{
    /// <summary>
    /// 
    /// Represents settings for an ITRF Epoch message.
    /// 
    /// </summary>
    public class RTCSettingsITRFEpoch : IRTCSettingsITRFEpoch
    {
        #region IRTCParameters implementations
        /// <summary>
        /// 
        /// Specifies the coordinate system in which the new site coordinates
        /// are given.
        /// 
        /// </summary>
        public FrameFlagType FrameFlag { get; set; }

        /// <summary>
        /// 
        /// Specifies will apply to which GPS measurements
        /// the new coordinate will apply to.
        /// 
        /// </summary>
        public short Epoch { get; set; }

        /// <summary>
        /// 
        /// Specifies a tectonic plate to which the set of 
        /// velocities will be applied to the reference site coordinates.
        /// <para>
        /// 
        /// Used only when PredictedCrustalVelocities is used.
        /// 
        /// </para>
        /// </summary>
        public TectonicPlateType TectonicPlate { get; set; }

        /// <summary>
        /// 
        /// Indicates which device the settings will be applied to in the message.
        /// If all is not specified then settings will be ignored to specific device types.
        /// 
        /// </summary>
        public ApplyFlagType ApplyFlag { get; set; }
        #endregion

        #region ctor
        /// <summary>
        /// 
        /// Creates an instance of the RTCSettingsITRFEpoch class.
        /// 
        /// </summary>
        public RTCSettingsITRFEpoch()
        {
            // Two default-constructed instances compare equal, since Equals checks exactly these
            // four properties.
            FrameFlag = FrameFlagType.ITRFFixedEpoch;
            Epoch = 0;
            TectonicPlate = TectonicPlateType.Auto;
            ApplyFlag = ApplyFlagType.All;
        }

        /// <summary>
        /// 
        /// Creates an instance of the RTCSettingsITRFEpoch.
        /// 
        /// </summary>
        public RTCSettingsITRFEpoch(
            FrameFlagType frameFlag, 
            short epoch, 
            TectonicPlateType tectonicPlate, 
            ApplyFlagType applyFlag)
        {
            // No range check is made. Any short value, including a negative one, is stored as
            // given.
            FrameFlag = frameFlag;
            Epoch = epoch;
            TectonicPlate = tectonicPlate;
            ApplyFlag = applyFlag;
        }
        #endregion

        #region string implementations
        /// <summary>
        /// 
        /// Returns a string for the ITRF Epoch.  This string is used for debugging
        /// purposes only.
        /// 
        /// </summary>
        /// <returns>
        /// 
        /// A language-neutral string for debugging.
        /// 
        /// </returns>
        public override string ToString()
        {
            // InvariantCulture keeps Epoch formatted the same on every machine. An enum prints by
            // member name, or as a number when its value matches no named member.
            return string.Format(CultureInfo.InvariantCulture, 
                "[FrameFlag: {0}, Epoch: {1}, TectonicPlate: {2}, ApplyFlags: {3}]", 
                FrameFlag, Epoch, TectonicPlate, ApplyFlag);
        }
        #endregion

        #region Clone

        #region Public Methods

        /// <summary>
        /// 
        /// Creates a deep copy of the <see cref="RTCSettingsITRFEpoch">status settings</see>.
        /// 
        /// </summary>
        /// <returns>
        /// 
        /// An copy of the <see cref="RTCSettingsITRFEpoch">status settings</see>.
        /// 
        /// </returns>
        public virtual IRTCSettingsITRFEpoch Clone()
        {
            // All four properties are value types, so the copy shares nothing with the source. A
            // subclass that does not override Clone gets a base-class copy.
            return new RTCSettingsITRFEpoch(FrameFlag, Epoch, TectonicPlate, ApplyFlag);
        }

        #endregion

        #endregion

        #region Equality

        #region hidden members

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
            RTCSettingsITRFEpoch lhs, 
            IRTCSettingsITRFEpoch rhs)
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
            RTCSettingsITRFEpoch lhs,
            IRTCSettingsITRFEpoch rhs)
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
        /// True if <paramref name="obj" /> is an instance of RTCSettingsITRFEpoch 
        /// and has the same values as the instance; false otherwise.
        /// 
        /// </returns>
        public override bool Equals(object obj)
        {
            // Only RTCSettingsITRFEpoch and its subclasses get past the as-cast. Any other object,
            // including another IRTCSettingsITRFEpoch implementation, compares unequal here.
            return Equals((IRTCSettingsITRFEpoch)(obj as RTCSettingsITRFEpoch));
        }
        #endregion

        #region IEquatable implementations
        /// <summary>
        /// 
        /// Indicates whether the current RTCSettingsITRFEpoch object and another 
        /// RTCSettingsITRFEpoch object are equal.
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
            IRTCSettingsITRFEpoch other)
        {
            // other is typed as the interface, so this is a reference comparison, not the
            // overloaded operator.
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // No runtime-type check is made. Through this overload, another implementation with
            // the same four values is equal, although Equals(object) rejects it.
            return FrameFlag == other.FrameFlag
                && Epoch == other.Epoch
                && TectonicPlate == other.TectonicPlate
                && ApplyFlag == other.ApplyFlag;
        }

        #endregion

        #endregion
    }
}
