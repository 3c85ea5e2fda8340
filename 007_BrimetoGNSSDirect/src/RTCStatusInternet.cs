using System;

namespace Brimeto.GNSSDirect
{
    /// <summary>
    /// Provides information about the RTC Internet status.
    /// </summary>
    [CLSCompliantEx(true)]
    public sealed class RTCStatusInternet
    {
        /// <summary>
        /// The Internet server type RTX or NTRIP currently in use or configured.
        /// </summary>
        public InternetServerType ServerType
        {
            get;
            internal set;
        }

        /// <summary>
        /// Is Internet current connected.
        /// </summary>
        /// <remarks><c>true</c> if the Internet is connceted; otherwise <c>false</c>.</remarks>
        public bool IsConnected
        {
            get;
            internal set;
        }

        /// <summary>
        /// The error type.
        /// </summary>
        /// <remarks>Returns <c>None</c> if there is no connection error.</remarks>
        /// <value>The RTX or NTRIP connection error.</value>
        public InternetConnectionError ConnectionError
        {
            get;
            internal set;
        }

        /// <summary>
        /// The Number of bytes received.
        /// </summary>
        /// <value>The number of bytes received form the correction source, or 0 when unsupported.</value>
        /// <remarks>Number of bytes received.</remarks>
        public long BytesReceived
        {
            get;
            internal set;
        }

        /// <summary>
        /// The Connection time.
        /// </summary>
        /// <value>The time in minutes GNSS Direct has been connected to the Internet, 0 when unsupported.</value>
        /// <remarks>Connection time.</remarks>
        public long TimeConnected
        {
            get;
            internal set;
        }

        /// <summary>
        /// Copy constructor of RTCStatusInternet .
        /// </summary>
        /// <param name="other">RTCStatusInternet to copy.</param>
        public RTCStatusInternet(RTCStatusInternet other)
        {
            if (other == null)
            {
                // Throws ArgumentNullException with no parameter name.
                throw new ArgumentNullException();
            }

            // All members are value types, so this is a complete copy.
            this.ServerType = other.ServerType;
            this.IsConnected = other.IsConnected;
            this.ConnectionError = other.ConnectionError;
            this.BytesReceived = other.BytesReceived;
            this.TimeConnected = other.TimeConnected;
        }

        internal RTCStatusInternet()
        {
            // Nothing is reported yet: no server, not connected, zero bytes and zero minutes.
            // ConnectionError is not set and keeps the enum's zero value.
            this.ServerType = InternetServerType.None;
            this.IsConnected = false;
            this.BytesReceived = 0;
            this.TimeConnected = 0;
        }
    }
}
