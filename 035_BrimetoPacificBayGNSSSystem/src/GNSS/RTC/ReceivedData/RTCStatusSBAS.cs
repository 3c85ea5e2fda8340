using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Brimeto.PacificBay.GNSS.Core.Data;

namespace Brimeto.PacificBay.GNSS.System.GNSS.RTC.ReceivedData
{
    /// <summary>
    /// 
    /// Provides an object to hold status messages for SBAS RTC Corrections.
    /// 
    /// </summary>
    public class RTCStatusSBAS : RTCReceivedDataBase, IRTCStatusSBAS
    {
        #region Members

        /// <summary>
        /// 
        /// Holds reference to the satellite details used in this PVT.
        /// 
        /// </summary>
        private ReadOnlyCollection<SatelliteDetails> _satellites;

        #endregion

        #region Properties

        /// <summary>
        /// 
        /// Gets the satellites used in GNSS calculation.
        /// 
        /// </summary>
        public ReadOnlyCollection<SatelliteDetails> Satellites
        {
            // Satellites is null when the instance was built from a null array. Check for null
            // before reading Count.
            get
            {
                return _satellites;
            }
        }

        #endregion

        #region Constructor
        /// <summary>
        /// 
        /// Creates a new instance of the <see cref="RTCStatusSBAS">instance</see>.
        /// 
        /// </summary>
        /// <param name="svDetails">
        /// 
        /// The list of the visible and used satellite details.
        /// 
        /// </param>
        public RTCStatusSBAS(SatelliteDetails[] svDetails)
        {
            // A null array leaves _satellites null rather than empty, and Equals and the copy
            // constructor both keep that distinction. ReadOnlyCollection wraps the caller's array
            // without copying it, so later writes to that array show through Satellites.
            if (svDetails != null)
            {
                // Set the list of visible and used satellites
                // Make it read only
                _satellites = new ReadOnlyCollection<SatelliteDetails>(svDetails);
            }
        }
        #endregion

        #region Clone

        #region Public Methods
        /// <summary>
        /// 
        /// Creates a deep copy of the <see cref="RTCStatusSBAS">status instance</see>.
        /// 
        /// </summary>
        /// <returns>
        /// 
        /// An copy of the <see cref="RTCStatusSBAS">status instance</see>.
        /// 
        /// </returns>
        public object Clone()
        {
            // The private copy constructor builds a new backing array, so the clone does not share
            // the source's array.
            return new RTCStatusSBAS(this);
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
            RTCStatusSBAS first,
            IRTCStatusSBAS second)
        {
            // object.Equals settles same-reference and null operands, then calls Equals(object).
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
            RTCStatusSBAS first,
            IRTCStatusSBAS second)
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
        /// True if <paramref name="other" /> is an instance of RTCStatusSBAS and has
        /// the same value as the instance; false otherwise.
        /// 
        /// </returns>
        public override bool Equals(object other)
        {
            return Equals(other as IRTCStatusSBAS);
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
            RTCStatusSBAS other)
        {
            // The cast selects the interface overload. Without it this call would resolve to
            // itself and recurse until the stack overflows.
            return Equals((IRTCStatusSBAS)other);
        }

        public bool Equals(
            IRTCStatusSBAS other)
        {
            // other is typed as the interface, so this is a reference comparison, not the
            // overloaded operator.
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // Only the exact same runtime type can be equal.
            if (GetType() != other.GetType())
                return false;

            // Satellites
            if (Satellites == null && other.Satellites == null)
                return true;

            // Once the both-null case has returned, a single null side means unequal. A null list
            // and an empty list are therefore never equal.
            if (Satellites == null || other.Satellites == null)
                return false;

            if (Satellites.Count != other.Satellites.Count)
                return false;

            // Satellites are compared index by index. The same satellites in a different order
            // make the instances unequal.
            for (int i = 0; i < Satellites.Count; i++)
            {
                if (Satellites[i] != other.Satellites[i])
                    return false;
            }

            return true;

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
        /// Creates a new instance of the <see cref="RTCStatusSBAS" /> class.
        /// Provides a deep copy constructor for instances of RTCStatusSBAS class.
        /// </summary>
        /// <param name="other">
        /// 
        /// The instance to copy properties from.
        /// 
        /// </param>
        private RTCStatusSBAS(
            RTCStatusSBAS other)
            : base(other)
        {
            // base(other) runs before this check, so a null other reaches the base constructor
            // first.
            if (other == null)
                throw new ArgumentNullException("other");

            // A null list stays null, so the copy still equals its source under the both-null rule
            // in Equals.
            if (other.Satellites == null)
            {
                _satellites = null;
            }
            else if (other.Satellites.Count == 0)
            {
                // If the list is empty the ToArray method will be called which is a performance overhead
                _satellites = new ReadOnlyCollection<SatelliteDetails>(new List<SatelliteDetails>().ToArray());
            }
            else
            {
                // A new array means later writes to the source's backing array do not reach the
                // copy. CopyTo carries each element over as it is, without cloning it.
                SatelliteDetails[] details = new SatelliteDetails[other.Satellites.Count];
                other.Satellites.CopyTo(details, 0);
                _satellites = new ReadOnlyCollection<SatelliteDetails>(details);
            }
        }
        #endregion
    }
}
