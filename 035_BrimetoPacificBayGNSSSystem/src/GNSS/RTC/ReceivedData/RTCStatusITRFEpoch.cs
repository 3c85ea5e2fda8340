/*
 * Holds ITRF epoch status values: a frame flag, an epoch, a tectonic plate number and three
 * velocity components, all zero until set. Equality compares all six values, and the == and !=
 * operators route through it. Clone returns a new instance with the same six values, built by a
 * private copy constructor that also passes the source to RTCReceivedDataBase.
 */
#region Includes

using System;

#endregion

namespace Brimeto.PacificBay.GNSS.System.GNSS.RTC.ReceivedData
{
    
    /// <summary>
    /// The RTCStatusITRFEpoch class contains base information that will be sent back from the ITRF Epoch Device or the <see cref="RealTimeCorrectionsEngine"/>.
    /// </summary>
    public class RTCStatusITRFEpoch : RTCReceivedDataBase, IRTCStatusITRFEpoch, ICloneable, IEquatable<IRTCStatusITRFEpoch>, IEquatable<RTCStatusITRFEpoch>
    {
        #region Public Properties

        /// <summary>
        /// FrameFlags
        /// </summary>
        public Int64 FrameFlag
        {
            get;
            set;
        }

        /// <summary>
        /// Epoch
        /// </summary>
        public Int64 Epoch
        {
            get;
            set;
        }

        /// <summary>
        /// Tectonic Plate
        /// </summary>
        public Int64 TectonicPlate
        {
            get;
            set;
        }

        /// <summary>
        /// Velocity X
        /// </summary>
        public Double VelocityX
        {
            get;
            set;
        }

        /// <summary>
        /// Velocity Y
        /// </summary>
        public Double VelocityY
        {
            get;
            set;
        }
        
        /// <summary>
        /// Velocity Z
        /// </summary>
        public Double VelocityZ
        {
            get;
            set;
        }

        #endregion

        #region Constructor/Destructor

        /// <summary>
        /// Constructor
        ///
        /// Creates a new <see cref="RTCStatusITRFEpoch"/> packet with default settings.
        /// </summary>
        public RTCStatusITRFEpoch() : base()
        {
            // A fresh instance reports zero for every field, so two default instances compare
            // equal on these values.
            FrameFlag = 0;
            Epoch = 0;
            TectonicPlate = 0;
            VelocityX = 0;
            VelocityY = 0;
            VelocityZ = 0;
        }

        #endregion

        #region Operator Overloads

        public static bool operator ==(RTCStatusITRFEpoch first, IRTCStatusITRFEpoch second)
        {
            // Static object.Equals returns true when both sides are null and false when only one
            // is; otherwise it calls the virtual Equals(Object) on first.
            return Equals(first, second);
        }

        public static bool operator !=(RTCStatusITRFEpoch first, IRTCStatusITRFEpoch second)
        {
            return !(first == second);
        }

        public override bool Equals(Object other)
        {
            // An object of any other type becomes null through the as cast and so yields false.
            return this.Equals(other as IRTCStatusITRFEpoch);
        }

        public bool Equals(RTCStatusITRFEpoch other)
        {
            return this.Equals((IRTCStatusITRFEpoch) other);
        }

        public bool Equals(IRTCStatusITRFEpoch other)
        {
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // There is no runtime type check, so any IRTCStatusITRFEpoch implementation with the
            // same six values counts as equal. Velocities use exact ==, so a NaN component makes
            // two distinct instances unequal.
            return FrameFlag == other.FrameFlag && Epoch == other.Epoch && TectonicPlate == other.TectonicPlate && VelocityX == other.VelocityX && VelocityY == other.VelocityY && VelocityZ == other.VelocityZ;
        }

        #endregion

        public override Int32 GetHashCode()
        {
            // A constant hash keeps equal instances' hashes equal no matter which fields change,
            // and every instance lands in the same bucket of a hashed collection.
            return 0;
        }

        #region Public Methods

        #region ICloneable

        public Object Clone()
        {
            return new RTCStatusITRFEpoch(this);
        }
        #endregion

        #endregion

        #region Constructors

        private RTCStatusITRFEpoch(RTCStatusITRFEpoch other) : base(other)
        {
            if (other == null)
            {
                // Rejects a null source with ArgumentNullException before any field is read.
                throw new ArgumentNullException("other");
            }

            this.FrameFlag = other.FrameFlag;
            this.Epoch = other.Epoch;
            this.TectonicPlate = other.TectonicPlate;
            this.VelocityX = other.VelocityX;
            this.VelocityY = other.VelocityY;
            this.VelocityZ = other.VelocityZ;
        }
        #endregion
    }
}
