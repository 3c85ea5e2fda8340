/*
 * Defines an RTK radio status snapshot: radio state, reasons for having no position or being
 * unable to search, search and initialisation counters, the current initialisation count and RMS.
 * Unlike its sibling status types, it declares no IEquatable.
 */
using System;
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.GNSS.Core.Constants;
using Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types;

namespace Brimeto.PacificBay.GNSS.System.GNSS.RTC.ReceivedData
{
    public interface IRTCStatusRTKRadio : IRTCReceivedData
                                        , IPublishable
                                        , ICloneable
    {
        RTKRadioStateType RTKStatus { get; set; }

        RTKRadioNoPositionReasonType NoPositonReason { get; set; }

        RTKRadioCannotSearchReasonType CannotSearchReason { get; set; }

        int SearchCounter { get; set; }

        int InitCounter { get; set; }

        int CurrentInitCount { get; set; }

        double RMS { get; set; }
    }
}
