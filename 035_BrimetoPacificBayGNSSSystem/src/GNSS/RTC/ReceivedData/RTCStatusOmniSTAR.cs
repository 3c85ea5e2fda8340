using System;
using Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types;
using Brimeto.PacificBay.GNSS.Core.Constants;

namespace Brimeto.PacificBay.GNSS.System.GNSS.RTC.ReceivedData
{
    /// <summary>
    /// 
    /// Provides an object to hold status messages for OmniSTAR RTC Corrections.
    /// 
    /// </summary>
    public class RTCStatusOmniSTAR : RTCReceivedDataBase, IRTCStatusOmniSTAR
    {
        #region Properties

        /// <summary>
        /// 
        /// The OmniSTAR service type currently being displayed.
        /// 
        /// </summary>
        public OmniSTARServiceType Service { get; set; }

        /// <summary>
        /// 
        /// The current OmniSTAR status.
        /// 
        /// </summary>
        public OmniSTARStatusType Status { get; set; }

        /// <summary>
        /// 
        /// The current OmniSTAR Satellite ID.
        /// 
        /// </summary>
        public OmniSTARSatelliteType SVID { get; set; }

        /// <summary>
        /// 
        /// The current OmniSTAR frequency in Hz.
        /// 
        /// </summary>
        public UInt32 FrequencyHz { get; set; }

        /// <summary>
        /// 
        /// The current OmniSTAR data rate in Hz.
        /// 
        /// </summary>
        public UInt16 DataRate { get; set; }

        /// <summary>
        /// 
        /// The current OmniSTAR error rate.
        /// 
        /// </summary>
        public Int32 ErrorRate { get; set; }

        /// <summary>
        /// 
        /// The current OmniSTAR Signal to Noise Ratio.
        /// 
        /// </summary>
        public Double SNR { get; set; }

        #endregion

        #region ctor

        /// <summary>
        /// 
        /// Initializes a new instance of the RTCStatusOmniSTAR class to default values.
        /// 
        /// </summary>
        public RTCStatusOmniSTAR()
        {
            // These defaults describe a status before any message is received. Two fresh instances
            // compare equal because Equals checks every one of these properties.
            Service = OmniSTARServiceType.Off;
            Status = OmniSTARStatusType.None;
            SVID = OmniSTARSatelliteType.AutoSelect;
            FrequencyHz = 0;
            DataRate = 0;
            // ErrorRate starts at -1 rather than 0, so a fresh instance is not equal to one that
            // reports an error rate of 0.
            ErrorRate = -1;
            SNR = 0;
        }
        #endregion

        #region Clone

        #region Public Methods

        /// <summary>
        /// 
        /// Creates a deep copy of the <see cref="RTCStatusOmniSTAR">status instance</see>.
        /// 
        /// </summary>
        /// <returns>
        /// 
        /// An copy of the <see cref="RTCStatusOmniSTAR">status instance</see>.
        /// 
        /// </returns>
        public object Clone()
        {
            // Clone goes through the private copy constructor, so the copy gets the state copied
            // by RTCReceivedDataBase as well as the fields set here.
            return new RTCStatusOmniSTAR(this);
        }

        #endregion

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
            RTCStatusOmniSTAR first,
            IRTCStatusOmniSTAR second)
        {
            // object.Equals settles same-reference and null operands itself and otherwise calls
            // the Equals(object) override. Two nulls compare equal; one null compares unequal.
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
            RTCStatusOmniSTAR first,
            IRTCStatusOmniSTAR second)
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
        /// RTCStatusOmniSTAR and has the same value as the instance; 
        /// false otherwise.
        /// 
        /// </returns>
        public override bool Equals(object other)
        {
            // Anything that is not an IRTCStatusOmniSTAR becomes null here and compares unequal.
            return Equals(other as IRTCStatusOmniSTAR);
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
            RTCStatusOmniSTAR other)
        {
            // The cast selects the interface overload. Without it this call would resolve to this
            // same method and recurse until the stack overflows.
            return Equals((IRTCStatusOmniSTAR)other);
        }

        public bool Equals(
            IRTCStatusOmniSTAR other)
        {
            // other is typed as the interface, so this is a reference comparison and does not call
            // back into the overloaded == operator.
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // Only the exact same runtime type can be equal. A subclass instance is never equal to
            // a base instance, even with matching values.
            if (GetType() != other.GetType())
                return false;

            // SNR uses exact double equality, so values that differ only by rounding compare
            // unequal. Every property copied by the copy constructor must also be compared here.
            return Service == other.Service
                && Status == other.Status
                && Object.Equals(SVID, other.SVID)
                && FrequencyHz == other.FrequencyHz
                && DataRate == other.DataRate
                && ErrorRate == other.ErrorRate
                && SNR == other.SNR;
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

        #endregion

        #region Constructors/Destructors
        /// <summary>
        /// Provides a deep copy constructor for instances of RTCStatusOmniSTAR class.
        /// </summary>
        /// <param name="other">
        /// 
        /// The instance to copy properties from.
        /// 
        /// </param>
        private RTCStatusOmniSTAR(
            RTCStatusOmniSTAR other)
            : base(other)
        {
            // base(other) runs before this check, so a null other reaches the RTCReceivedDataBase
            // constructor first.
            if (other == null)
                throw new ArgumentNullException("other");

            Status = other.Status;
            Service = other.Service;
            SVID = other.SVID;
            FrequencyHz = other.FrequencyHz;
            DataRate = other.DataRate;
            ErrorRate = other.ErrorRate;
            SNR = other.SNR;
        }

        #endregion
    }
}
