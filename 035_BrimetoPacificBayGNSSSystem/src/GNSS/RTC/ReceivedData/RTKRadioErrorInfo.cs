using Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types;
using System;

namespace Brimeto.PacificBay.GNSS.System.GNSS.RTC.ReceivedData
{
    /// <summary>
    /// Holds the error details reported by the RTK radio. The defaults mean "no error reported and
    /// not yet initialised" rather than a confirmed healthy radio.
    /// </summary>
    public class RTKRadioErrorInfo : RTCReceivedDataBase, IRTKRadioErrorInfo
    {
        #region Properties

        /// <summary>
        /// Defines the active RTK radio error, if any.
        /// </summary>
        public RTKRadioErrorStatusType ErrorStatus { get; set; }

        /// <summary>
        /// Defines additional information about the active RTK radio error.
        /// </summary>
        public RTKRadioAdditionalErrorInfoType AdditionalErrorInfo { get; set; }

        /// <summary>
        /// Indicates whether onboard GPS has entered into some undefined error upon init.
        /// </summary>
        public bool BadInit { get; set; }

        /// <summary>
        /// Defines the number of messages that remain untill the radio is forced to restart (stop all
        /// active operations and reinit) in order to avoid getting stuck in a bad init on certain
        /// channel.
        /// </summary>
        public int CurrentInitCount { get; set; }

        #endregion //Properties

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="RTKRadioErrorInfo"/> class.
        /// </summary>
        public RTKRadioErrorInfo()
        {
            // NoError together with NotInitialised means no error report has been applied yet, not
            // that the radio was checked and found fine.
            ErrorStatus = RTKRadioErrorStatusType.NoError;
            AdditionalErrorInfo = RTKRadioAdditionalErrorInfoType.NotInitialised;
            BadInit = false;
            // -1 means the restart countdown is not available. It uses the same convention as
            // CurrentInitCount in RTCStatusRTKRadio.
            CurrentInitCount = -1;
        }

        #endregion //Constructors

        #region ICloneable Members

        /// <summary>
        /// Creates a copy of this <see cref="RTKRadioErrorInfo"/> instance
        /// </summary>
        /// <returns>A copy of this <see cref="RTKRadioErrorInfo"/> instance</returns>
        public object Clone() { return new RTKRadioErrorInfo(this); }

        /// <summary>
        /// Initializes a new instance of the <see cref="RTKRadioErrorInfo"/> class.
        /// </summary>
        /// <param name="other">The <see cref="RTKRadioErrorInfo"/> object to copy.</param>
        private RTKRadioErrorInfo(RTKRadioErrorInfo other) : base(other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            // All copied values are enums, bools or ints, so the clone is fully independent. Any
            // property added later must also be copied here.
            ErrorStatus = other.ErrorStatus;
            AdditionalErrorInfo = other.AdditionalErrorInfo;
            BadInit = other.BadInit;
            CurrentInitCount = other.CurrentInitCount;
        }
        #endregion //ICloneable Members
    }
}
