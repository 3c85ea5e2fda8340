using Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types;
using System;

namespace Brimeto.PacificBay.GNSS.System.GNSS.RTC.ReceivedData
{
    /// <summary>
    /// Holds one status report from the onboard RTK radio. A new instance reads as "radio off,
    /// nothing known" until its properties are set from received data.
    /// </summary>
    public class RTCStatusRTKRadio : RTCReceivedDataBase, IRTCStatusRTKRadio
    {
        #region Properties

        /// <summary>
        /// Defines the current onboard RTK state.
        /// </summary>
        public RTKRadioStateType RTKStatus { get; set; }

        /// <summary>
        /// Defines why the RTK radio can't compute a GPS+ position based on corrections received.
        /// </summary>
        public RTKRadioNoPositionReasonType NoPositonReason { get; set; }

        /// <summary>
        /// Defines why the RTK radio hasn't been set to search.
        /// </summary>
        public RTKRadioCannotSearchReasonType CannotSearchReason { get; set; }

        /// <summary>
        /// Defines how many messages are left until condition to timeout radio search. -1 = N/A
        /// </summary>
        public int SearchCounter { get; set; }

        /// <summary>
        /// Defines the number of messages until radio initialization attempt ceases due to timeout.
        /// </summary>
        public int InitCounter { get; set; }

        /// <summary>
        /// Defines the number of messages that remain untill the radio is forced to restart (stop all
        /// active operations and reinit) in order to avoid getting stuck in a bad init on certain
        /// channel.
        /// </summary>
        public int CurrentInitCount { get; set; }

        /// <summary>
        /// Defines the onboard computed RMS value.
        /// </summary>
        public double RMS { get; set; }

        #endregion //Properties

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="RTCStatusRTKRadio"/> class.
        /// </summary>
        public RTCStatusRTKRadio()
        {
            // These defaults describe a disabled radio, so a record that was never filled in is
            // not mistaken for a working one.
            RTKStatus = RTKRadioStateType.Disabled;
            NoPositonReason = RTKRadioNoPositionReasonType.ChannelDisabled;
            CannotSearchReason = RTKRadioCannotSearchReasonType.Unknown;
            // -1 marks all three counters as not available. Any code that shows them or counts
            // down should treat negative values as "no count", not as a number of messages.
            SearchCounter = -1;
            InitCounter = -1;
            CurrentInitCount = -1;
            // 0.0 is used here as "no RMS computed yet". It cannot be told apart from a real zero
            // RMS.
            RMS = 0.0;
        }

        #endregion //Constructors

        #region ICloneable Members

        /// <summary>
        /// Creates a copy of this <see cref="RTCStatusRTKRadio"/> instance
        /// </summary>
        /// <returns>A copy of this <see cref="RTCStatusRTKRadio"/> instance</returns>
        public object Clone() { return new RTCStatusRTKRadio(this); }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="RTCStatusRTKRadio"/> class.
        /// </summary>
        /// <param name="other">The <see cref="RTCStatusRTKRadio"/> object to copy.</param>
        private RTCStatusRTKRadio(RTCStatusRTKRadio other) : base(other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            // Every field copied here is an enum, int or double, so the copy shares no state with
            // the source. A new property must be added here too, or clones will silently keep its
            // default.
            RTKStatus = other.RTKStatus;
            NoPositonReason = other.NoPositonReason;
            CannotSearchReason = other.CannotSearchReason;
            SearchCounter = other.SearchCounter;
            InitCounter = other.InitCounter;
            CurrentInitCount = other.CurrentInitCount;
            RMS = other.RMS;
        }
        #endregion //ICloneable Members
    }
}
