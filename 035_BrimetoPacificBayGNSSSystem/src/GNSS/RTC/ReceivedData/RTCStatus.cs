#region Includes

using System;

using Brimeto.PacificBay.GNSS.Corrections;

#endregion

namespace Brimeto.PacificBay.GNSS.System.GNSS.RTC.ReceivedData
{
    /// <summary>
    /// The RTCStatus class contains base information that is received from the <see cref="RealTimeCorrectionsEngine"/>.
    /// </summary>
    public class RTCStatus : RTCReceivedDataBase, IRTCStatus, ICloneable, IEquatable<IRTCStatus>, IEquatable<RTCStatus>
    {
        #region Public Properties

        /// <summary>
        /// RTCAge
        /// 
        /// A value that indicates the age in seconds of the correction data that has been
        /// applied to the last received position fix by the GNSS Receiver.
        /// </summary>
        public int RTCAge
        {
            get;
            set;
        }

        /// <summary>
        /// StationID
        /// 
        /// A value that contains the correction stream station ID of the correction data.
        /// </summary>
        public int StationID
        {
            get;
            set;
        }

        /// <summary>
        /// Antenna Type
        ///
        /// A value which contains the type of antenna being used in the Statically
        /// Determined Antenna Reference Point (ARP) technology.
        /// </summary>
        public int AntennaType
        {
            get;
            set;
        }

        /// <summary>
        /// Real Time Extended Error Type
        /// </summary>
        public RTXErrorType RTXError
        {
            get;
            set;
        }

        #endregion

        #region Constructor/Destructor

        /// <summary>
        /// Constructor
        ///
        /// Creates a new <see cref="RTCStatus"/> packet with default settings.
        /// </summary>
        public RTCStatus() : base()
        {
            // The numeric fields default to -1 and RTXError to None. A new status therefore
            // differs from one holding a received value of 0 or above.
            RTCAge = -1;
            StationID = -1;
            AntennaType = -1;
            RTXError = RTXErrorType.None;
        }

        #endregion

        #region Public Methods

        #region ICloneable

        public Object Clone()
        {
            return new RTCStatus(this);
        }

        #endregion

        #endregion

        #region Operator Overloads

        /// <summary>
        /// object.Equals makes two nulls equal and a single null unequal.
        /// </summary>
        public static bool operator ==(RTCStatus first, IRTCStatus second)
        {
            return Equals(first, second);
        }

        public static bool operator !=(RTCStatus first, IRTCStatus second)
        {
            return !(first == second);
        }

        public override bool Equals(Object other)
        {
            return this.Equals(other as IRTCStatus);
        }

        public bool Equals(RTCStatus other)
        {
            return this.Equals((IRTCStatus)other);
        }

        /// <summary>
        /// Only these four fields are compared. Data held by RTCReceivedDataBase plays no part.
        /// </summary>
        public bool Equals(IRTCStatus other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // The exact type must match, so a derived status never equals a plain RTCStatus, even
            // when the fields are equal.
            if (this.GetType() != other.GetType())
            {
                return false;
            }

            return  RTCAge == other.RTCAge &&
                    StationID == other.StationID &&
                    AntennaType == other.AntennaType &&
                    RTXError == other.RTXError;
        }

        #endregion

        public override Int32 GetHashCode()
        {
            return 0;
        }

        #region Constructors

        /// <summary>
        /// Copies the base data through base(other) and then the four fields, so the clone equals
        /// its source.
        /// </summary>
        private RTCStatus(RTCStatus other) : base(other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            RTCAge = other.RTCAge;
            StationID = other.StationID;
            AntennaType = other.AntennaType;
            RTXError = other.RTXError;
        }

        #endregion
    }
}
