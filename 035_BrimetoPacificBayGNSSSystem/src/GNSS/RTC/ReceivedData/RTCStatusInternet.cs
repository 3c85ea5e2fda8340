#region Includes

using System;
using System.Globalization;

using Brimeto.PacificBay.GNSS.Corrections;

#endregion

namespace Brimeto.PacificBay.GNSS.System.GNSS.RTC.ReceivedData
{
    /// <summary>
    /// The RTCStatusInternet class contains information that is received from the <see cref="RealTimeCorrectionsEngine"/> that contains the status of the current Internet server connection.
    /// </summary>
    public class RTCStatusInternet : RTCReceivedDataBase, IRTCStatusInternet, ICloneable, IEquatable<IRTCStatusInternet>, IEquatable<RTCStatusInternet>
    {
        #region Public Properties

        /// <summary>
        /// The Internet Server Type.
        /// </summary>
        public InternetServerType ServerType { get; set; }

        /// <summary>
        /// Indicates whether the connection is connected to the server.
        /// </summary>
        public bool IsConnected { get; set; }

        /// <summary>
        /// The last connection error received.
        /// </summary>
        public InternetConnectionError ConnectionError { get; set; }

        /// <summary>
        /// The total bytes received since the connection began.
        /// </summary>
        public Int64 BytesReceived { get; set; }

        /// <summary>
        /// The total time (in seconds) that the connection has been connected to the server.
        /// </summary>
        public Int64 TimeConnected { get; set; }
        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        ///
        /// Creates a new <see cref="RTCStatusInternet"/> object with default settings.
        /// </summary>
        public RTCStatusInternet() : base()
        {
            // ConnectionError is not set here and keeps its enum default.
            ServerType = default( InternetServerType );
            IsConnected = false;
            BytesReceived = 0;
            TimeConnected = 0;
        }
        #endregion

        #region Public Methods

        #region ICloneable

        public Object Clone()
        {
            return new RTCStatusInternet(this);
        }

        #endregion

        /// <summary>
        /// Invariant culture formats the numbers the same way on every locale.
        /// </summary>
        public override String ToString()
        {
            return string.Format( CultureInfo.InvariantCulture, "[ ServerType: {0}, IsConnected: {1}, ConnectionError: {2}, BytesReceived: {3}, Time Connected (seconds): {4} ]",
                ServerType, IsConnected, ConnectionError, BytesReceived, TimeConnected );
        }

        #endregion

        #region Operator Overloads

        /// <summary>
        /// Both operands are the concrete type. When either side is typed as IRTCStatusInternet, ==
        /// falls back to reference comparison.
        /// </summary>
        public static bool operator ==( RTCStatusInternet first, RTCStatusInternet second )
        {
            return Equals( first, second );
        }

        public static bool operator !=( RTCStatusInternet first, RTCStatusInternet second )
        {
            return !( first == second );
        }

        public override bool Equals( Object other )
        {
            // Only RTCStatusInternet instances survive this cast. Other IRTCStatusInternet
            // implementations compare unequal through Equals(Object).
            return Equals( other as RTCStatusInternet );
        }

        public bool Equals( IRTCStatusInternet other )
        {
            if( other == null ) return false;

            if( ReferenceEquals( this, other ) ) return true;

            // The exact type must match, so a derived instance never equals a base one.
            if( other.GetType() != this.GetType() ) return false;

            // BytesReceived and TimeConnected are included, so two snapshots of one connection
            // taken at different times usually compare unequal.
            return ServerType == other.ServerType && 
                    IsConnected == other.IsConnected && 
                    ConnectionError == other.ConnectionError && 
                    BytesReceived == other.BytesReceived && 
                    TimeConnected == other.TimeConnected;
        }

        public bool Equals( RTCStatusInternet other )
        {
            return Equals( ( IRTCStatusInternet )other );
        }
        #endregion

        public override Int32 GetHashCode()
        {
            return 0;
        }

        #region Constructors

        private RTCStatusInternet( RTCStatusInternet other ) : base( other )
        {
            if( other == null )
            {
                throw new ArgumentNullException( "other" );
            }

            this.ServerType = other.ServerType;
            this.IsConnected = other.IsConnected;
            this.ConnectionError = other.ConnectionError;
            this.BytesReceived = other.BytesReceived;
            this.TimeConnected = other.TimeConnected;
        }
        #endregion
    }
}
