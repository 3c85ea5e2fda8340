/*
 * Extends the minimal state holder with OmniSTAR status, ITRF epoch status and a table of RTX
 * subscription statuses, all settable.
 */
using System.Collections.Generic;
using Brimeto.PacificBay.GNSS.Core.Data.Epoch;
using Brimeto.PacificBay.GNSS.System.GNSS.ReceivedData.Status;
using Brimeto.PacificBay.GNSS.System.GNSS.RTC.ReceivedData;
using Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types;


namespace Brimeto.PacificBay.GNSS.System.GNSS.Device
{
#pragma warning disable CS1591


    /// <summary>
    /// Class for data factory state data
    /// </summary>
    public class GNSSDataFactoryStateData : MinimalGNSSDataFactoryStateData
    {
        #region Constructors


        /// <summary>
        /// Constructor
        /// </summary>
        public GNSSDataFactoryStateData()
        {
            // The table starts empty rather than null, so entries can be stored by subscription
            // type without a null check unless the setter later replaces it; each type holds at
            // most one status.
            RTXSubscriptionStatusEntries = new Dictionary<RTXSubscriptionType, IRTCStatusRTXSubscription>();
        }

        #endregion


        #region Properties

        public IRTCStatusOmniSTAR OmniSTARStatus { get; set; }

        public IRTCStatusITRFEpoch ITRFEpochStatus { get; set; }

        public Dictionary<RTXSubscriptionType, IRTCStatusRTXSubscription> RTXSubscriptionStatusEntries { get; set; }

        #endregion
    }
#pragma warning restore CS1591
}
