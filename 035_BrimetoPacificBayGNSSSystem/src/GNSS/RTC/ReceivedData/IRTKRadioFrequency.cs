using System;
using Brimeto.PacificBay.Core;

namespace Brimeto.PacificBay.GNSS.System.GNSS.RTC.ReceivedData
{
    /// <summary>
    /// One selectable radio channel; at most one in a set should be flagged IsSelected.
    /// </summary>
    public interface IRTKRadioFrequency : IRTCReceivedData
                                        , IPublishable
                                        , ICloneable
    {
        /// <summary>
        /// The ChannelID of this Frequency.
        /// </summary>
        int ChannelID { get; set; }

        /// <summary>
        /// The frequency to which the RTK radio is tuned in Hz.
        /// </summary>
        double Frequency { get; set; }

        /// <summary>
        /// True if it is the currently selected frequency for the RTK Radio.
        /// </summary>
        bool IsSelected { get; set; }
    }
}
