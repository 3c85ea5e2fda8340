/*
 * Decodes a raw measurement payload into a RawData object: an 8-byte header with time of week,
 * week number and a satellite count, followed by that many 24-byte measurement blocks. Each block
 * becomes a RawDataEntry, and the entries are wrapped read-only together with the header values.
 * The result is stored in Data, and the object is marked valid with the frame timestamp. Any
 * exception during the reads is logged and leaves Data null and the object unmarked.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Brimeto.Logging;
using Brimeto.PacificBay.Core.Framing;

namespace Brimeto.PacificBay.GNSS.System.Protocols.UBX.ReceivedData
{
    internal sealed class ReceivedData_UBX_RXM_RAW : UBXReceivedDataBase
    {
        #region Properties

        /// <summary>The data from the frame</summary>
        public RawData Data { get; private set; }

        #endregion

        #region Values

        /// <summary>
        /// None and OK share 0, so a zero indicator matches both names; bits 1 and 2 can be set
        /// together, giving 3.
        /// </summary>
        [Flags]
        public enum LostLockIndicator : byte
        {
            None = 0,
            OK = 0, 
            CycleSlip = 1,
            HalfCycle = 2
        }

        /// <summary>
        /// These values are plain values, not flags; entries keep the raw byte, so a byte outside
        /// these names still passes through unchanged.
        /// </summary>
        public enum Quality : byte
        {
            None = 0,
            PseudoRangeDopplerValid = 4,
            PseudoRangeDopplerCarrierPhaseValid = 5,
            CarrierPhaseValid = 6,
        }

        #endregion
        
        #region Constructors

        public ReceivedData_UBX_RXM_RAW(IUBXReceivedFrame frame)
            : base(frame, UBXReceivedDataID.RXM_RAW)
        {
            try
            {
                // The header is read in a fixed order: time of week (4), signed week (2), count
                // (1) and reserved (1).
                uint iTOW = frame.GetUInt32Value();
                short week = frame.GetInt16Value();
                // The count is a byte, so at most 255 entries are read; the byte loop index stops
                // at 254 and cannot wrap.
                byte numberOfSVInstances = frame.GetValue();
                byte reserved1 = frame.GetValue();

                // Capacity is preset to the count; a count of 0 skips the loop and yields an
                // empty, non-null collection.
                List<RawData.RawDataEntry> entries = new List<RawData.RawDataEntry>(numberOfSVInstances);

                // Convert all the raw data entries into format of interest
                for (byte index = 0; index < numberOfSVInstances; index++)
                {
                    // Each block is read as two 8-byte doubles, a 4-byte float and four single
                    // bytes, 24 bytes in all; a count of 5, for example, consumes 120 bytes after
                    // the header.
                    double carrierPhase = frame.GetDoubleValue();
                    double pseudoRange = frame.GetDoubleValue();
                    float doppler = frame.GetSingleValue();
                    byte prn = frame.GetValue();
                    byte quality = frame.GetValue();
                    // The C/No byte is passed on as the entry's SNR value.
                    byte cn0 = frame.GetValue();
                    byte lostLockIndicator = frame.GetValue();

                    // Add the entry
                    entries.Add(new RawData.RawDataEntry(carrierPhase, pseudoRange, doppler, prn, quality, cn0, lostLockIndicator));
                }

                // Create a data object to return information back
                RawData dataForUBXProtocol = new RawData(iTOW, week, new ReadOnlyCollection<RawData.RawDataEntry>(entries));

                Data = dataForUBXProtocol;

                // This is reached only after every block is read, so a valid object never carries
                // a partial entry list.
                MarkValid(frame.Timestamp);
            }
            catch (Exception ex)
            {
                Log.Instance<ReceivedData_UBX_RXM_RAW>(this).Error(ex.Message, ex);
            }
        }

        #endregion

        #region Data Members
        
        public class RawData
        {
            #region Properties - Public

            public uint TimeOfWeekMS { get; private set; }
            public short Week { get; private set; }

            /// <summary>
            /// List of read-only raw data entries
            /// </summary>
            public ReadOnlyCollection<RawDataEntry> RawDataEntries { get; private set; }

            #endregion

            #region Constructors

            public RawData(
                uint timeofWeekMS,
                short week,
                ReadOnlyCollection<RawDataEntry> rawDataEntries)
            {
                TimeOfWeekMS = timeofWeekMS;
                Week = week;
                RawDataEntries = rawDataEntries;
            }

            #endregion

            #region Data Members

            /// <summary>
            /// Holds one satellite's measurement, with the values exactly as read and no unit
            /// conversion.
            /// </summary>
            public class RawDataEntry
            {
                #region Properties - Public

                /// <summary>
                /// Carrier phase measurement [cycles]
                /// </summary>
                public double CarrierPhase { get; private set; }

                /// <summary>
                /// Pseudo range measurement [m]
                /// </summary>
                public double PseudoRange { get; private set; }

                /// <summary>
                /// Doppler measurement [Hz]
                /// </summary>
                public float Doppler { get; private set; }

                /// <summary>
                /// Satellite Number
                /// </summary>
                public byte PRN { get; private set; }

                /// <summary>
                /// Quality
                /// </summary>
                public byte Quality { get; private set; }

                /// <summary>
                /// Signal strength C/No [dbHz]
                /// </summary>
                public byte SNR { get; private set; }

                /// <summary>
                /// Lost lock indicator
                /// </summary>
                public byte LostLock { get; private set; }
            
                #endregion

                #region Constructors

                public RawDataEntry(double carrierPhase,
                                    double pseudoRange,
                                    float doppler,
                                    byte prn,
                                    byte quality,
                                    byte snr,
                                    byte lostLock)
                {
                    CarrierPhase = carrierPhase;
                    PseudoRange = pseudoRange;
                    Doppler = doppler;
                    PRN = prn;
                    Quality = quality;
                    SNR = snr;
                    LostLock = lostLock;
                }

                #endregion
            }

            #endregion
  
        }

        #endregion
    }
}
