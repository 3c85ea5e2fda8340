using System;
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types;

namespace Brimeto.PacificBay.GNSS.System.GNSS.RTC.ReceivedData
{
    public interface IRTKRadioErrorInfo : IRTCReceivedData
                                        , IPublishable
                                        , ICloneable
    {
        RTKRadioErrorStatusType ErrorStatus { get; set; }

        RTKRadioAdditionalErrorInfoType AdditionalErrorInfo { get; set; }

        /// <summary>
        /// indicates whether DPOIntialise was finalsied, ie, the LBB solution was accepted as the final basestation coordinates
        /// Will remian false until initialisation is complete or more than 3 initialisation attempts have been made.
        /// Note No 2 may change status during a session as further initialisations are run.
        /// </summary>
        bool BadInit { get; set; }

        /// <summary>
        /// Initialisation attempts so far; BadInit waits on it going above 3.
        /// </summary>
        int CurrentInitCount { get; set; }
        
    }
}
