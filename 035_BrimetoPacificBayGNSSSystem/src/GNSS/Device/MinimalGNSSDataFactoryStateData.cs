/*
 * Holds the last hardware status, week/time, tracking state, position solution, RTC status and
 * SBAS status. No constructor sets them, so all start null.
 */
using Brimeto.PacificBay.GNSS.Core.Data.Epoch;
using Brimeto.PacificBay.GNSS.System.GNSS.ReceivedData.Status;
using Brimeto.PacificBay.GNSS.System.GNSS.RTC.ReceivedData;


namespace Brimeto.PacificBay.GNSS.System.GNSS.Device
{
#pragma warning disable CS1591


    /// <summary>
    /// Class for basic data factory state data
    /// </summary>
    public class MinimalGNSSDataFactoryStateData
    {
        #region Public members

        public IHardwareStatus HardwareStatus { get; set; }

        public IWeekTime WeekTime { get; set; }

        public ITrackingState TrackingState { get; set; }

        public IPositionSolution PositionSolution { get; set; }

        public IRTCStatus RTCStatus { get; set; }

        public IRTCStatusSBAS SBASStatus { get; set; }

        #endregion
    }
#pragma warning restore CS1591
}
