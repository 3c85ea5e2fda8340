/*
 * Decodes a UBX-RXM-RAWX frame into a RawData snapshot of per-satellite raw measurements. The
 * constructor reads fields in turn through FrameAccessor, so the order of calls is the frame's
 * layout: a header with time of week, week, UTC offset, satellite count and receiver status, then
 * one fixed block per satellite. Each block becomes an immutable RawDataEntry, and the entries and
 * header go into RawData. That RawData is stored in Data before the object is marked valid with
 * the frame's timestamp. Any exception during decoding is logged, and this constructor then
 * neither sets Data nor marks the object valid.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Brimeto.Logging;
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.Core.Framing;
using Brimeto.PacificBay.Device;
using Brimeto.PacificBay.Device.Framework.Basic;
using Brimeto.PacificBay.GNSS.System.GNSS;
using Brimeto.PacificBay.GNSS.System.GNSS.Data;

using Brimeto.PacificBay.GNSS.System.Protocols;
using Brimeto.PacificBay.GNSS.System.Protocols.UBX;
using Brimeto.PacificBay.GNSS.System.Protocols.UBX.ReceivedData;

namespace Brimeto.PacificBay.GNSS.System.Protocols.UBX.ReceivedData
{
    //--------------------------

    //UBX-RXM-RAWX (0x02 0x15)

    //--------------------------

    internal sealed class ReceivedData_UBX_RXM_RAWX : UBXReceivedDataBase
    {
        #region types 
        /// <summary>
        /// The raw measurement data carried by this packet
        /// </summary>
        public class RawData
        {
            /// <summary>
            /// Stores the header values and the caller's read-only entry list as given; all setters
            /// are private, so a RawData does not change after construction.
            /// </summary>
            public RawData(double timeofWeekSecs,
                           UInt16 week,
                           Byte utcOffset,
                           Byte receiverStatus,
                           ReadOnlyCollection<RawDataEntry> rawDataEntries)
            {
               TimeOfWeekSecs = timeofWeekSecs;
               Week = week;
               UTCOffset = utcOffset;
               ReceiverStatus = receiverStatus;
               RawDataEntries = rawDataEntries;
            }

            public class RawDataEntry
            {
                #region types
                /// <summary>
                /// One entry per satellite block; the dopplerPhaseStDev argument ends up in
                /// DopplerStDev.
                /// </summary>
                public RawDataEntry(double pseudoRange,
                                    double carrierPhase,
                                    Single doppler,
                                    Byte system,
                                    Byte prn,
                                    Byte glonassFrequencyID,
                                    Byte snr,
                                    Byte pseudoRangeStDev,
                                    Byte carrierPhaseStDev,
                                    Byte dopplerPhaseStDev,
                                    Byte trackingStatus)
                {
                    PseudoRange = pseudoRange;
                    CarrierPhase = carrierPhase;
                    Doppler = doppler;
                    System = system;
                    PRN = prn;
                    GlonassFrequencyID = glonassFrequencyID;
                    SNR = snr;
                    PseudoRangeStDev = pseudoRangeStDev;
                    CarrierPhaseStDev = carrierPhaseStDev;
                    DopplerStDev = dopplerPhaseStDev;
                    TrackingStatus = trackingStatus;
                }
                #endregion

                #region properties
                public double PseudoRange { get; private set; } // GNSS pseudorange measurement (m)
                public double CarrierPhase { get; private set; } // GNSS carrier phase measurement (cycles)
                public Single Doppler { get; private set; } // GNSS Hz measurement Doppler Hz (positive)
                public Byte System { get; private set; } // GNSS Satellite System
                public Byte PRN { get; private set; } // GNSS satellite number
                public Byte GlonassFrequencyID { get; private set; } // GLONASS frequency ID
                public UInt16 LockTime { get; private set; } // Carrier phase locktime counter (maximum 64500 ms);
                public Byte SNR { get; private set; } // Signal strength indication
                public Byte PseudoRangeStDev { get; private set; } //Estimated pseudorange measurement standard deviation
                public Byte CarrierPhaseStDev { get; private set; } // Estimated carrier phase standard deviation
                public Byte DopplerStDev { get; private set; } // Estimated doppler measurement standard deviation
                public Byte TrackingStatus { get; private set; }
                #endregion
            }
            #region properties
            public double TimeOfWeekSecs { get; private set; }
            public UInt16 Week { get; private set; }
            public Byte UTCOffset { get; private set; }
            public Byte ReceiverStatus { get; private set; }
            /// <summary>
            /// Entries appear in frame order; the list is empty when the frame reports no
            /// satellites.
            /// </summary>
            public ReadOnlyCollection<RawDataEntry> RawDataEntries { get; private set; }
            #endregion
        }
        #endregion

        /// <summary>
        /// Bit flags for an entry's TrackingStatus, which is kept as a plain Byte; cast it to test
        /// bits, e.g. 0x03 means pseudorange and carrier phase both valid, and 0x07 adds HalfCycle.
        /// </summary>
        [Flags]
        public enum TrackingStatus : byte
        {
            None = 0,
            PseudoRangeValid = 0x01,
            CarrierPhaseValid = 0x02,
            HalfCycle = 0x04,
            SubHalfCycle = 0x08
        }

        #region constructor
        public ReceivedData_UBX_RXM_RAWX(IUBXReceivedFrame frame)
            : base(frame, UBXReceivedDataID.RXM_RAWX)
        {
            try
            {
                double timeOfWeek = FrameAccessor.GetDoubleValue(frame);   
                UInt16 week = FrameAccessor.GetUInt16Value(frame);   

                byte utcOffset = FrameAccessor.GetValue(frame);
                // numSVs is a byte, so a frame describes 0 to 255 satellites; 0 skips the loop and
                // yields an empty entry list.
                byte numSVs = FrameAccessor.GetValue(frame);
                byte receiverStatus = FrameAccessor.GetValue(frame);
                // mess1 to mess3 are read only to step past them so the satellite blocks start in
                // place; their values are not kept.
                byte mess1 = FrameAccessor.GetValue(frame);
                byte mess2 = FrameAccessor.GetValue(frame);
                byte mess3 = FrameAccessor.GetValue(frame);

                List<RawData.RawDataEntry> svData = new List<RawData.RawDataEntry>(numSVs);
                // Every local is reassigned in each pass before the entry is built, so no value
                // carries over from one satellite to the next.
                double carrierPhase = 0;
                double pseudoRange = 0;
                Single doppler = 0;
                byte system = 0;
                byte PRN = 0;
                byte glonassFrequencyId = 0;
                byte snr = 0;
                byte pseudoRangeStDev = 0;
                byte carrierPhaseStDev = 0;
                byte dopplerStDev = 0;
                byte trackingStatus = 0;
                byte dummy;
                // The byte counter cannot wrap: with numSVs at 255 the test fails at i = 255. By
                // the types' sizes a block is 32 bytes (8 + 8 + 4, four single bytes, a UInt16,
                // six single bytes), so three satellites take 96 bytes after the header.
                for (byte i = 0; i < numSVs; i++)
                {
                   pseudoRange = FrameAccessor.GetDoubleValue(frame);
                   carrierPhase = FrameAccessor.GetDoubleValue(frame);
                   doppler = FrameAccessor.GetSingleValue(frame);
                   system = FrameAccessor.GetValue(frame);
                   PRN = FrameAccessor.GetValue(frame);
                   dummy = FrameAccessor.GetValue(frame);                  
                   glonassFrequencyId = FrameAccessor.GetValue(frame);
                   // This UInt16 is read only to advance to the signal-strength and deviation
                   // bytes.
                   FrameAccessor.GetUInt16Value(frame);
                   snr = FrameAccessor.GetValue(frame);
                   pseudoRangeStDev = FrameAccessor.GetValue(frame);
                   carrierPhaseStDev = FrameAccessor.GetValue(frame);
                   dopplerStDev = FrameAccessor.GetValue(frame);         
                   trackingStatus = FrameAccessor.GetValue(frame);
                   // The block's trailing byte is consumed so the next pass starts at the next
                   // satellite's pseudorange.
                   dummy = FrameAccessor.GetValue(frame);
                   // The block holds pseudorange before carrier phase, the order the constructor
                   // takes them.
                   svData.Add(new RawData.RawDataEntry(pseudoRange, carrierPhase, doppler, system, PRN,
                    glonassFrequencyId, snr, pseudoRangeStDev, carrierPhaseStDev, dopplerStDev, trackingStatus));
                }

                // Wrapping the list in a read-only view stops consumers of Data from adding or
                // removing entries.
                RawData data = new RawData(
                    timeOfWeek, 
                    week, 
                    utcOffset,
                    receiverStatus,
                    new ReadOnlyCollection<RawData.RawDataEntry>(svData));

                // Data is assigned only after every block has decoded, so a failure part way
                // leaves it null.
                this.Data = data;
              
                // Reached only when no read threw, so a valid mark from here means Data is fully
                // populated.
                MarkValid(frame.Timestamp);

            }
            catch (Exception e)
            {
                // Decoding errors are logged, not rethrown, so construction still succeeds;
                // callers should check validity or a null Data before use.
                Log.Instance<ReceivedData_UBX_RXM_RAWX>(this).Error(e.Message, e);
            }

        }
      

        #endregion

        #region data
        /// <summary>
        /// The raw measurement data carried by this packet
        /// </summary>
        public RawData Data { get; private set; }
        #endregion
    }
}
