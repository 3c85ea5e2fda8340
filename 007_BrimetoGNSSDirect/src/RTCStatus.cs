using System;

namespace Brimeto.GNSSDirect
{
    /// <summary>
    /// Current status of the RTC processing.
    /// </summary>
    [CLSCompliantEx(true)]
    public sealed class RTCStatus
    {
        /// <summary>
        /// The RTC age.
        /// </summary>
        /// <value>The RTC age in seconds, or -1 when unsupported.</value>
        public int RTCAge
        { 
            get;
            internal set;
        }

        /// <summary>
        /// The antenna type.
        /// </summary>
        /// <value>The antennatype index as shown in the Antenna Type description file, for example PBAntennaTypes_0707.txt, or 0 when upsupported or when no value was cached.</value>
        /// <remarks>The antenna type as an integer.</remarks>
        public int AntennaType
        {
            get;
            internal set;
        }

        /// <summary>
        /// The Error type.
        /// </summary>
        /// <value>The reason why a connection to the RTX service failed.</value>
        /// <remarks>The error type RTCStatus.</remarks>
        public RTXErrorType RTXError
        {
            get;
            internal set;
        }

        /// <summary>
        /// Copy constructor for RTCStatus.
        /// </summary>
        /// <param name="other">The RTCStatus to copy.</param>
        public RTCStatus(RTCStatus other)
        {
            if (other == null)
            {
                // Throws ArgumentNullException with no parameter name.
                throw new ArgumentNullException();
            }

            RTCAge = other.RTCAge;
            AntennaType = other.AntennaType;
            RTXError = other.RTXError;
        }

        /// <summary>
        /// Constructs an RTCStatus with the given values.
        /// </summary>
        /// <param name="rtcAge">The RTC age.</param>
        /// <param name="antennaType">The antenna type.</param>
        /// <param name="rtxError">The RTX error.</param>
        internal RTCStatus(int rtcAge, int antennaType, RTXErrorType rtxError)
        {
            // Values are stored as given; no range is checked here.
            RTCAge = rtcAge;
            AntennaType = antennaType;
            RTXError = rtxError;
        }

        internal RTCStatus()
        {
            // For clarity named to reflect that this is an unknown antenna
            const int Unked = 0;

            // The default status means no data: age -1 marks unsupported, antenna 0 marks unknown,
            // and there is no RTX error.
            RTCAge = -1;
            AntennaType = Unked;
            RTXError = RTXErrorType.None;
        }
    }
}
