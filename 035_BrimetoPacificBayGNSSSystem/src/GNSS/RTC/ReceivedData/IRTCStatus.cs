/*
 * Defines the general correction status carried by RTCStatusReceived: correction age, station,
 * antenna type and an error kind from RTXErrorType. The status is cloneable and equatable against
 * other IRTCStatus values, so consumers can copy and compare snapshots.
 */
using System;
using Brimeto.PacificBay.Core;

namespace Brimeto.PacificBay.GNSS.System.GNSS.RTC.ReceivedData
{
    public enum RTXErrorType
    {
        None,
        MarineArea,
        Expired
    }

    public interface IRTCStatus : IRTCReceivedData
                                , IPublishable
                                , ICloneable
                                , IEquatable<IRTCStatus>
    {
        #region Properties
        #region RTCAge
        /// <summary>
        /// Age of the RTC correction data in milliseconds.
        /// </summary>
        int RTCAge { get; set; }
        #endregion

        #region StationID
        int StationID { get; set; }
        #endregion

        #region AntennaType
        int AntennaType { get; set; }
        #endregion

        #region RTXError
        RTXErrorType RTXError { get; set; }
        #endregion
        #endregion
    }
}
