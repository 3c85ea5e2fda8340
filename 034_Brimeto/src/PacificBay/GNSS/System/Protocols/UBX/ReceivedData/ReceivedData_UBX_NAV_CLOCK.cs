/*
 * Decodes a clock solution payload into a ClockData object by reading five fixed 32-bit fields in
 * order, storing the result in Data and marking the object valid with the frame timestamp. If any
 * read throws, the error is logged, and Data stays null without MarkValid being called.
 */
using System;
using Brimeto.Logging;
using Brimeto.PacificBay.Core.Framing;

namespace Brimeto.PacificBay.GNSS.System.Protocols.UBX.ReceivedData
{
    internal sealed class ReceivedData_UBX_NAV_CLOCK : UBXReceivedDataBase
    {
        #region Properties

        /// <summary>The data from the frame</summary>
        public ClockData Data { get; private set; }

        #endregion

        #region Constructors

        public ReceivedData_UBX_NAV_CLOCK(IUBXReceivedFrame frame)
            : base(frame, UBXReceivedDataID.NAV_CLOCK)
        {
            try
            {
                // The reads take no offset, so their order must match the payload: time of week,
                // bias, drift, time estimate and frequency estimate, 4 bytes each and 20 bytes in
                // all.
                uint iTOW = frame.GetUInt32Value();
                // Bias and drift are read as signed values so that negative values are kept; the
                // two estimates are unsigned.
                int bias = frame.GetInt32Value();
                int drift = frame.GetInt32Value();
                uint timeEstimate = frame.GetUInt32Value();
                uint frequencyEstimate = frame.GetUInt32Value();

                // Create a data object to return information back
                ClockData dataForUBXProtocol = new ClockData(iTOW, bias, drift, timeEstimate, frequencyEstimate);

                Data = dataForUBXProtocol;

                // This is reached only after all five reads succeed, so a valid object always has
                // a non-null Data.
                MarkValid(frame.Timestamp);
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so construction does not fail on a bad
                // payload.
                Log.Instance<ReceivedData_UBX_NAV_CLOCK>(this).Error(ex.Message, ex);
            }
        }

        #endregion

        #region Data Members

        public class ClockData
        {
            #region Properties - Public

            /// <summary>
            /// Time of week
            /// </summary>
            public uint TimeOfWeekMS { get; private set; }

            /// <summary>
            /// Clock Bias
            /// </summary>
            public int ClockBias { get; private set; }

            /// <summary>
            /// Clock Drift
            /// </summary>
            public int ClockDrift { get; private set; }

            /// <summary>
            /// Time estimate
            /// </summary>
            public uint TimeEstimate { get; private set; }

            /// <summary>
            /// Frequency estimate
            /// </summary>
            public uint FrequencyEstimate { get; private set; }

            #endregion

            #region Constructors

            public ClockData(
                uint timeOfWeekMS,
                int clockBias,
                int clockDrift,
                uint timeEstimate,
                uint frequencyEstimate
                )
            {
                TimeOfWeekMS = timeOfWeekMS;
                ClockBias = clockBias;
                ClockDrift = clockDrift;
                TimeEstimate = timeEstimate;
                FrequencyEstimate = frequencyEstimate;
            }
  
            #endregion
        }
        #endregion
    }
}
