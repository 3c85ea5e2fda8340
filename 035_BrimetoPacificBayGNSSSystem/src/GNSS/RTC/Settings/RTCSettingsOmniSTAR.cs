using System;
using System.Globalization;
using Brimeto.PacificBay.GNSS.Core.Constants;
using Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types;

namespace Brimeto.PacificBay.GNSS.System.GNSS.RTC.Settings
{
    /// <summary>
    /// 
    /// Represents a settings instance for OmniSTAR settings.
    /// 
    /// </summary>
    public class RTCSettingsOmniSTAR : IRTCSettingsOmniSTAR
    {
        #region Properties
        /// <summary>
        /// 
        /// The OmniSTAR service to connect to.
        /// 
        /// </summary>
        public OmniSTARServiceType Service { get; set; }

        /// <summary>
        /// 
        /// The OmniSTAR Satellite to connect to when using XP, G2, or HP.
        /// 
        /// </summary>
        public OmniSTARSatelliteType Satellite { get; set; }
        
        /// <summary>
        /// 
        /// The frequency in Hz to use for connectivity.
        /// 
        /// </summary>
        public UInt32 FrequencyHz { get; set; }

        /// <summary>
        /// 
        /// The dataRate of the OmniSTAR source.
        /// 
        /// </summary>
        public UInt16 DataRate { get; set; }
        #endregion

        #region ctor
        /// <summary>
        /// 
        /// Initializes a new instance of the RTCSettingsOmniSTAR class.
        /// 
        /// </summary>
        public RTCSettingsOmniSTAR()
        {
            // A fresh instance is off with no satellite, and its numeric fields start at 0. Two
            // fresh instances compare equal.
            Service = OmniSTARServiceType.Off;
            Satellite = OmniSTARSatelliteType.AutoSelect;
            FrequencyHz = 0;
            DataRate = 0;
        }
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
            // InvariantCulture keeps FrequencyHz and DataRate formatted the same on every machine.
            return string.Format(CultureInfo.InvariantCulture,
                "[Service: {0}, Satellite: {1}, FrequencyHz: {2}, DataRate: {3}]",
                Service, Satellite, FrequencyHz, DataRate);
        }
        #endregion        
        #region Clone

        #region Public Methods

        /// <summary>
        /// 
        /// Creates a deep copy of the <see cref="RTCSettingsOmniSTAR">OmniSTAR settings</see>.
        /// 
        /// </summary>
        /// <returns>
        /// 
        /// An copy of the <see cref="RTCSettingsOmniSTAR">OmniSTAR settings</see>.
        /// 
        /// </returns>
        public virtual IRTCSettingsOmniSTAR Clone()
        {
            // All four properties are value types, so the copy shares nothing with the source. A
            // subclass that does not override Clone gets a base-class copy, which still compares
            // equal because Equals makes no runtime-type check.
            return new RTCSettingsOmniSTAR(
                Service, Satellite, FrequencyHz, DataRate);
        }

        #endregion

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
            RTCSettingsOmniSTAR lhs, IRTCSettingsOmniSTAR rhs)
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
            RTCSettingsOmniSTAR lhs, IRTCSettingsOmniSTAR rhs)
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
        /// True if <paramref name="obj" /> is an instance of RTCSettingsOmniSTAR 
        /// and has the same values as the instance; false otherwise.
        /// 
        /// </returns>
        public override bool Equals(object obj)
        {
            // Any IRTCSettingsOmniSTAR passes this cast, not only this class.
            return Equals(obj as IRTCSettingsOmniSTAR);
        }

        #endregion

        #region IEquatable implementations
        /// <summary>
        /// 
        /// Indicates whether the current RTCSettingsOmniSTAR object and another 
        /// RTCSettingsOmniSTAR object are equal.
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
            IRTCSettingsOmniSTAR other)
        {
            // other is typed as the interface, so this is a reference comparison, not the
            // overloaded operator.
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // No runtime-type check is made. Any implementation with the same four values is
            // equal, whichever class it is.
            return Service == other.Service 
                && Satellite == other.Satellite
                && FrequencyHz == other.FrequencyHz
                && DataRate == other.DataRate;
        }

        #endregion

        #endregion

        #region ctor
        /// <summary>
        /// 
        /// Provides a deep copy constructor for instances of RTCSettingsOmniSTAR class.
        /// 
        /// </summary>
        private RTCSettingsOmniSTAR(
            OmniSTARServiceType service,
            OmniSTARSatelliteType satellite,
            uint frequencyHz,
            ushort dataRate)
        {
            // A new property must be added to this constructor, Clone, Equals and ToString
            // together. Otherwise copies drop it without any error.
            Service = service;
            Satellite = satellite;
            FrequencyHz = frequencyHz;
            DataRate = dataRate;
        }
        #endregion
    }
}
