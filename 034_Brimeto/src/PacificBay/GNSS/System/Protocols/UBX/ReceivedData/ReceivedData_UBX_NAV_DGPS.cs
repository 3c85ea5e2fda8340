/*
 * Decodes a differential correction payload into a DGPSData object that holds a fixed header and
 * one ChannelDataEntry per reported channel. A count byte in the header decides how many 12-byte
 * entries are read after it. The entries are wrapped in a read-only collection and stored in Data,
 * and the object is marked valid only when every read succeeds. A read that throws is logged and
 * leaves Data null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Brimeto.Logging;
using Brimeto.PacificBay.Core.Framing;

namespace Brimeto.PacificBay.GNSS.System.Protocols.UBX.ReceivedData
{
    internal sealed class ReceivedData_UBX_NAV_DGPS :
        UBXReceivedDataBase
    {
        #region Properties

        /// <summary>The data from the frame</summary>
        public DGPSData Data { get; private set; }

        #endregion

        #region Values

        #region DGPS sources

        public enum DGPS : byte
        {
            None = 0,
            DGPSUsed = 16
        }

        public enum DGPSCorrectionStatus : byte
        {
            None = 0,
            PseudoRangeAndPseudoRangeRangeCorrection = 1
        }

        #endregion

        #endregion

        #region Constructors

        public ReceivedData_UBX_NAV_DGPS(IUBXReceivedFrame frame)
            : base(frame, UBXReceivedDataID.NAV_DGPS)
        {
            try
            {
                // The header is read in a fixed order with no offsets: time of week (4), age (4),
                // base ID (2), base health (2), count (1), status (1) and reserved (2), which is
                // 16 bytes before the first entry.
                uint iTOW = frame.GetUInt32Value();
                int age = frame.GetInt32Value();
                short baseId = frame.GetInt16Value();
                short baseHealth = frame.GetInt16Value();
                // This count bounds the loop below and sets how many bytes follow; it is not
                // stored, but on success it equals ChannelData.Count.
                byte casesAvailable = frame.GetValue();
                byte status = frame.GetValue();
                ushort reserved2 = frame.GetUInt16Value();

                // Capacity matches the count, so the list never grows; a count of 0 gives an empty
                // collection rather than null.
                List<DGPSData.ChannelDataEntry> entries = new List<DGPSData.ChannelDataEntry>(casesAvailable);

                // These are declared once and overwritten on each pass; ChannelDataEntry receives
                // them by value, so earlier entries keep their own numbers.
                byte svID = 0;
                byte flags = 0;
                ushort ageC = 0;
                float prc = 0f;
                float prrc = 0f;

                // Convert all the raw data entries into format of interest
                for (byte index = 0; index < casesAvailable; index++)
                {
                    // Each entry is 12 bytes: ID (1), flags (1), age (2) and two 4-byte floats;
                    // with a count of 3 the loop consumes 36 bytes.
                    svID = frame.GetValue();
                    flags = frame.GetValue();
                    ageC = frame.GetUInt16Value();
                    prc = frame.GetSingleValue();
                    prrc = frame.GetSingleValue();

                    // Add the entry
                    entries.Add(new DGPSData.ChannelDataEntry(svID, flags, ageC, prc, prrc));
                }

                // Create a data object to return information back
                DGPSData dataForUBXProtocol = new DGPSData(iTOW, age, baseId, baseHealth, status, new ReadOnlyCollection<DGPSData.ChannelDataEntry>(entries));

                // Data is set only after the loop, so a failure partway through never exposes a
                // partial channel list.
                Data = dataForUBXProtocol;

                MarkValid(frame.Timestamp);
            }
            catch (Exception ex)
            {
                Log.Instance<ReceivedData_UBX_NAV_DGPS>(this).Error(ex.Message, ex);
            }
        }
        
        #endregion

        #region Data Members
        
        /// <summary>
        /// Values are fixed at construction, and the private setters keep them from being changed
        /// outside the class.
        /// </summary>
        public class DGPSData
        {
            #region Properties - Public

            /// <summary>
            /// Timeof frame data.
            /// </summary>
            public uint TimeOfWeekMS { get; private set; }

            /// <summary>
            /// Age of RTC in milliseconds.
            /// </summary>
            public int RTCAge { get; private set; }

            /// <summary>
            /// Base station ID
            /// </summary>
            public short BaseID { get; private set; }

            /// <summary>
            /// Base station health code
            /// </summary>
            public short BaseHealth { get; private set; }
            
            /// <summary>
            /// Status (true, if DGPS corrections are applied)
            /// </summary>
            public byte Status { get; private set; }
            
            /// <summary>
            /// List of per-channel correction data
            /// </summary>
            public ReadOnlyCollection<ChannelDataEntry> ChannelData { get; private set; }

            #endregion

            #region Constructors

            public DGPSData(
                uint timeofWeekMS,
                int rtcAge,
                short baseID,
                short baseHealth,
                byte status,
                ReadOnlyCollection<ChannelDataEntry> channelData)
            {
                TimeOfWeekMS = timeofWeekMS;

                RTCAge = rtcAge;
                BaseID = baseID;
                BaseHealth = baseHealth;

                Status = status;

                ChannelData = channelData;
            }

            #endregion

            #region Data Members

            /// <summary>
            /// The constructor's svID argument is stored as PRN; RTCAge here is the 16-bit
            /// per-channel age, separate from the 32-bit age in the header.
            /// </summary>
            public class ChannelDataEntry
            {
                #region Properties - Public

                public byte PRN { get; private set; }

                public byte Flags { get; private set; }

                public ushort RTCAge { get; private set; }

                public float PRC { get; private set; }

                public float PRRC { get; private set; }

                #endregion

                #region Constructors

                public ChannelDataEntry(byte svID, byte flags, ushort rtcAge, float prc, float prrc)
                {
                    PRN = svID;
                    Flags = flags;
                    RTCAge = rtcAge;
                    PRC = prc;
                    PRRC = prrc;
                }

                #endregion
            }

            #endregion
        }

        #endregion
    }
}
