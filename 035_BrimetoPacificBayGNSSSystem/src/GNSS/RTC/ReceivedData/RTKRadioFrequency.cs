using System;

namespace Brimeto.PacificBay.GNSS.System.GNSS.RTC.ReceivedData
{
    /// <summary>
    /// One selectable radio channel. ChannelID is the key used to pick it, and IsSelected marks the
    /// channel currently in use.
    /// </summary>
    public class RTKRadioFrequency : RTCReceivedDataBase, IRTKRadioFrequency
    {
        #region Properties

        /// <summary>
        /// Get and set the ID to be used
        /// when selecting a particular frequency
        /// </summary>
        public int ChannelID { get; set; }

        /// <summary>
        /// Get and set the frequency that
        /// the RTK Radio Channel is tuned to
        /// </summary>
        public double Frequency { get; set; }

        /// <summary>
        /// Get and set whether or not the RTK Radio Channel is in use
        /// </summary>
        public bool IsSelected { get; set; }
        #endregion

        #region Constructors

        /// <summary>
        /// Default Constructor.
        /// </summary>
        public RTKRadioFrequency()
        {
            // -1 is not a valid channel ID, so an instance that was never filled in can be
            // detected. A Frequency of 0.0 likewise means "not set".
            ChannelID = -1;
            Frequency = 0.0;
            IsSelected = false;
        }
        #endregion

        #region ICloneable Members

        /// <summary>
        /// Creates a copy of this <see cref="RTKRadioFrequency"/> instance
        /// </summary>
        /// <returns>A copy of this <see cref="RTKRadioFrequency"/> instance</returns>
        public object Clone() { return new RTKRadioFrequency(this); }

        /// <summary>
        /// Initializes a new instance of the <see cref="RTKRadioFrequency"/> class.
        /// </summary>
        /// <param name="other">The <see cref="RTKRadioFrequency"/> object to copy.</param>
        private RTKRadioFrequency(RTKRadioFrequency other) : base(other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            // Only value types are copied, so changing a clone's selection or frequency never
            // affects the source.
            ChannelID = other.ChannelID;
            Frequency = other.Frequency;
            IsSelected = other.IsSelected;
        }
        #endregion
    }
}
