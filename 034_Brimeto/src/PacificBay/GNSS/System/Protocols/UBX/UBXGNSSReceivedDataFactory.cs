/*
 * Collects UBX messages into one slot per message type and turns each complete epoch into week
 * time, tracking state, a position solution, RTC status and SBAS status, which are stored in
 * shared state and raised as events. Most handlers accept a message only when the filled slots
 * match the order NAV_SOL, SVINFO, STATUS, POSLLH, DOP, VELNED, TIMEGPS, CLOCK, SBAS, DGPS, then
 * RXM_RAW or RXM_RAWX. A gap publishes an empty epoch and drops those messages until the next
 * epoch start. Depending on chipset and version, NAV_SOL or RXM_RAWX closes the epoch and calls
 * ProcessDataPackets, whose steps read values that earlier steps stored. Nothing is accepted
 * before OnBootComplete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Logging;
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.GNSS.Core.Algorithms;
using Brimeto.PacificBay.GNSS.System.Core;
using Brimeto.PacificBay.GNSS.System.GNSS;
using Brimeto.PacificBay.GNSS.System.GNSS.Data;
using Brimeto.PacificBay.GNSS.System.GNSS.Device;
using Brimeto.PacificBay.GNSS.System.GNSS.ReceivedData.Status;
using Brimeto.PacificBay.GNSS.System.GNSS.RTC.ReceivedData;
using Brimeto.PacificBay.GNSS.System.Protocols.UBX.ReceivedData;
using CoreData = Brimeto.PacificBay.GNSS.Core.Data;
using CoreEpoch = Brimeto.PacificBay.GNSS.Core.Data.Epoch;
using ComputedHeading = Brimeto.PacificBay.GNSS.Core.Data.Heading;
using Position3D = Brimeto.PacificBay.GNSS.Core.Data.Position3D;
using CoreSVID = Brimeto.PacificBay.GNSS.Core.Data.SVID;
using IHardwareStatus = Brimeto.PacificBay.GNSS.System.GNSS.ReceivedData.Status.IHardwareStatus;
using IWeekTime = Brimeto.PacificBay.GNSS.Core.Data.Epoch.IWeekTime;
using SV_SVInfoData = Brimeto.PacificBay.GNSS.System.Protocols.UBX.ReceivedData.ReceivedData_UBX_NAV_SVINFO.SVInfoData;
using SOL_FixType = Brimeto.PacificBay.GNSS.System.Protocols.UBX.ReceivedData.ReceivedData_UBX_NAV_SOL.FixType;
using DGPS_CorrectionStatus = Brimeto.PacificBay.GNSS.System.Protocols.UBX.ReceivedData.ReceivedData_UBX_NAV_DGPS.DGPSCorrectionStatus;

namespace Brimeto.PacificBay.GNSS.System.Protocols.UBX
{

    /// <summary>
    /// Each event below is raised through a Publish helper. The helper first records the value in
    /// StateData and raises the event only once ReceiverCapabilities is set.
    /// </summary>
    internal sealed class UBXGNSSReceivedDataFactory :
        GNSSReceivedDataFactoryBase<UBXReceivedFrame, IUBXReceivedData>,
        GNSS.ReceivedData.Status.IReceiverStatusEvents,
        GNSS.ReceivedData.Epoch.IEpochDataEvents,
        IRealtimeStatusEvents
    {

        #region Events

        /// <summary>
        /// Raised only for a status that differs from the one already held in StateData.
        /// </summary>
        public event ProtectedEventHandler<IHardwareStatus> HardwareStatusReceived;
        /// <summary>
        /// Raised once per accepted epoch, before any other epoch data, because a rejected week
        /// time discards the whole epoch.
        /// </summary>
        public event ProtectedEventHandler<IWeekTime> WeekTimeReceived;
        public event ProtectedEventHandler<CoreEpoch.ITrackingState> TrackingStateReceived;
        public event ProtectedEventHandler<CoreEpoch.IPositionSolution> PositionSolutionReceived;

        /// <summary>
        /// The status carries an age of -1 when no NAV_DGPS arrived in the epoch or when the mean
        /// age rounds down to zero.
        /// </summary>
        public event ProtectedEventHandler<IRTCStatus> RTCStatusReceived;
        /// <summary>
        /// The empty accessors discard every subscription, so handlers attached here are never
        /// called.
        /// </summary>
        public event ProtectedEventHandler<IRTCStatusInternet> InternetStatusReceived { add { } remove { } }
        /// <summary>
        /// Carries the SBAS correction satellite first and the other SBAS satellites after it. A
        /// status built with a null list means there is no SBAS data.
        /// </summary>
        public event ProtectedEventHandler<IRTCStatusSBAS> SBASStatusReceived;

        #endregion

        #region Vars, Properties

        /// <summary>
        /// Holds the last published week time, tracking state, position solution, hardware, RTC and
        /// SBAS status. Later processing steps read values that earlier steps wrote here, and the
        /// change filters compare against it.
        /// </summary>
        private MinimalGNSSDataFactoryStateData StateData { get; set; }

        /// <summary>
        /// One slot per UBX message type for the epoch being assembled. Null means the message has
        /// not yet arrived this epoch, and OnDataReceived checks message order from the pattern of
        /// null and filled slots.
        /// </summary>
        private ReceivedData_UBX_NAV_POSLLH Data_NAV_POSLLH { get; set; }
        private ReceivedData_UBX_NAV_STATUS Data_NAV_STATUS { get; set; }
        private ReceivedData_UBX_NAV_DOP Data_NAV_DOP { get; set; }
        private ReceivedData_UBX_NAV_SOL Data_NAV_SOL { get; set; }
        private ReceivedData_UBX_NAV_VELNED Data_NAV_VELNED { get; set; }
        private ReceivedData_UBX_NAV_TIMEGPS Data_NAV_TIMEGPS { get; set; }
        private ReceivedData_UBX_NAV_CLOCK Data_NAV_CLOCK { get; set; }
        private ReceivedData_UBX_NAV_SVINFO Data_NAV_SVINFO { get; set; }
        private ReceivedData_UBX_NAV_DGPS Data_NAV_DGPS { get; set; }
        private ReceivedData_UBX_NAV_SBAS Data_NAV_SBAS { get; set; }
        /// <summary>
        /// The raw measurement slots come last in the ordered sequence. On protocol major version 3
        /// and above, RXM_RAWX also closes the epoch.
        /// </summary>
        private ReceivedData_UBX_RXM_RAW Data_RXM_RAW { get; set; }
        private ReceivedData_UBX_RXM_RAWX Data_RXM_RAWX { get; set; }
        /// <summary>
        /// Stored whenever it arrives, outside the order checks, and cleared with the other slots.
        /// </summary>
        private ReceivedData_UBX_AID_HUI Data_AID_HUI { get; set; }

        /// <summary>
        /// Set when a message arrives out of order. While it is true, the ordered NAV handlers,
        /// RXM_RAW and the version 2 RXM_RAWX handler drop their input until a NAV_SOL, or an
        /// RXM_RAWX on version 3 and up, clears it.
        /// </summary>
        private bool SkipToEpochStart { get; set; }
        /// <summary>
        /// Set by the first RXM_RAW or RXM_RAWX, and Reset does not clear it. On version 3 and up
        /// it changes NAV_SOL from closing the epoch to only opening it.
        /// </summary>
        private bool RawDataReceived { get; set; }

        /// <summary>
        /// Its chipset, product version and device ID choose the NAV_SOL handling and the CEA scale
        /// factors.
        /// </summary>
        private IReceiverInfo ReceiverInfo { get; set; }
        /// <summary>
        /// Null until OnBootComplete. While it is null, OnDataReceived drops all input and the
        /// Publish helpers raise no events.
        /// </summary>
        private UBXReceiverCapabilities ReceiverCapabilities { get; set; }
        /// <summary>
        /// The previous heading, passed to CalculateHeading so that heading carries over between
        /// epochs. Reset clears it.
        /// </summary>
        private ComputedHeading LastHeading { get; set; }

        /// <summary>
        /// True when some tracked channel has flag bit 0x80 set while the NAV_SOL solution flags
        /// have bit 0x02 set. False when either message is missing.
        /// </summary>
        private bool IsDoingPPP
        {
            get
            {
                if (Data_NAV_SVINFO == null || Data_NAV_SVINFO.Data == null || Data_NAV_SOL == null)
                    return false;

                foreach (SV_SVInfoData.ChannelDataEntry svData in Data_NAV_SVINFO.Data.ChannelDataEntries)
                {
                    // The NAV_SOL bit is the same for every channel, so the result depends on
                    // whether any single channel carries 0x80.
                    if ((svData.Flags & 0x80) == 0x80 && (Data_NAV_SOL.Data.SolutionFlags & 0x02) == 0x02)
                        return true;
                }

                return false;
            }
        }

        #endregion

        #region Construct, Destruct

        /// <summary>
        /// Starts with all slots empty, no skip pending, no raw data seen and no capabilities, so
        /// every message is dropped until OnBootComplete.
        /// </summary>
        public UBXGNSSReceivedDataFactory(GNSSDataFactoryStateData stateData)
        {
            StateData = stateData;

            ResetEpochData();

            SkipToEpochStart = false;
            RawDataReceived = false;

            ReceiverCapabilities = null;
            LastHeading = null;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Files each decoded message into its slot after checking that exactly the expected
        /// earlier slots are filled and the later ones are empty. When a closing message arrives,
        /// it runs epoch processing.
        /// </summary>
        public override void OnDataReceived(IUBXReceivedData receivedData)
        {
            // Before boot completes there is no receiver info to pick the NAV_SOL path, so every
            // message is dropped, AID_HUI included.
            if (ReceiverCapabilities == null)
                return;

            switch (receivedData.ID)
            {
                case (UBXReceivedDataID.NAV_POSLLH):
                    if (SkipToEpochStart) break;
                    // POSLLH is accepted only after SOL, SVINFO and STATUS and before every later
                    // slot. A POSLLH slot that is already filled means a duplicate, which also
                    // counts as a gap.
                    if (Data_NAV_SOL == null || Data_NAV_SVINFO == null || Data_NAV_STATUS == null || Data_NAV_POSLLH != null ||
                        Data_NAV_DOP != null || Data_NAV_VELNED != null || Data_NAV_TIMEGPS != null ||
                        Data_NAV_CLOCK != null || Data_NAV_SBAS != null || Data_NAV_DGPS != null)
                    {
                        // From here the ordered handlers drop input until a NAV_SOL resynchronises
                        // on an epoch start.
                        SkipToEpochStart = true;
                        Log.Instance(this).Debug("[UBX] WARNING: Skip in epoch data detected (NAV_POSLLH: 0x0102), data loss has occured, resyncing...");
                        // This also clears every slot, so the partial epoch is discarded rather
                        // than merged into the next one.
                        PublishEmptyEpoch();
                    }
                    else Data_NAV_POSLLH = (ReceivedData_UBX_NAV_POSLLH)receivedData;
                    break;
                case (UBXReceivedDataID.NAV_STATUS):
                    if (SkipToEpochStart) break;
                    if (Data_NAV_SOL == null || Data_NAV_SVINFO == null || Data_NAV_STATUS != null || Data_NAV_POSLLH != null ||
                        Data_NAV_DOP != null || Data_NAV_VELNED != null || Data_NAV_TIMEGPS != null ||
                        Data_NAV_CLOCK != null || Data_NAV_SBAS != null || Data_NAV_DGPS != null)
                    {
                        SkipToEpochStart = true;
                        Log.Instance(this).Debug("[UBX] WARNING: Skip in epoch data detected (NAV_STATUS: 0x0103), data loss has occured, resyncing...");
                        PublishEmptyEpoch();
                    }
                    else Data_NAV_STATUS = (ReceivedData_UBX_NAV_STATUS)receivedData;
                    break;
                case (UBXReceivedDataID.NAV_DOP):
                    if (SkipToEpochStart) break;
                    if (Data_NAV_SOL == null || Data_NAV_SVINFO == null || Data_NAV_STATUS == null || Data_NAV_POSLLH == null ||
                        Data_NAV_DOP != null || Data_NAV_VELNED != null || Data_NAV_TIMEGPS != null ||
                        Data_NAV_CLOCK != null || Data_NAV_SBAS != null || Data_NAV_DGPS != null)
                    {
                        SkipToEpochStart = true;
                        Log.Instance(this).Debug("[UBX] WARNING: Skip in epoch data detected (NAV_DOP: 0x0104), data loss has occured, resyncing...");
                        PublishEmptyEpoch();
                    }
                    else Data_NAV_DOP = (ReceivedData_UBX_NAV_DOP)receivedData;
                    break;
                // NAV_SOL has no order check of its own. What it does depends on the chipset and
                // protocol version.
                case (UBXReceivedDataID.NAV_SOL):
                    // Chipset names are compared case-insensitively. An unlisted chipset reaches
                    // the default and leaves NAV_SOL unstored, so no epoch can start for it.
                    switch (ReceiverInfo.Chipset.ToLowerInvariant())
                    {
                        case ("u-blox 6"):
                        case ("u-blox 7"):
                            // Here NAV_SOL closes the previous epoch and opens the next. The old
                            // SOL and all later slots must be filled, NAV_DGPS only when the
                            // receiver is DGPS capable; the raw slots are not required.
                            if (Data_NAV_SOL != null && Data_NAV_SVINFO != null && Data_NAV_STATUS != null && Data_NAV_POSLLH != null &&
                                Data_NAV_DOP != null && Data_NAV_VELNED != null && Data_NAV_TIMEGPS != null &&
                                Data_NAV_CLOCK != null && Data_NAV_SBAS != null && (ReceiverCapabilities.DGPSCapable ? Data_NAV_DGPS != null : true))
                            {
                                this.ProcessDataPackets();
                            }
                            else
                                this.PublishEmptyEpoch();

                            // Processing or the empty epoch has just cleared the slots, so the new
                            // SOL becomes the first message of a fresh epoch and any
                            // resynchronisation ends.
                            SkipToEpochStart = false;
                            Data_NAV_SOL = (ReceivedData_UBX_NAV_SOL)receivedData;
                            return;
                        case ("u-blox"):
                        case ("u-blox 8"):
                            // Protocol major version 2 follows the same path as the 6 and 7
                            // chipsets. Major versions below 2 store nothing and return at the
                            // end.
                            if (ReceiverInfo.ProductVersion.Major == 2)
                            {
                                if (Data_NAV_SOL != null && Data_NAV_SVINFO != null && Data_NAV_STATUS != null && Data_NAV_POSLLH != null &&
                                    Data_NAV_DOP != null && Data_NAV_VELNED != null && Data_NAV_TIMEGPS != null &&
                                    Data_NAV_CLOCK != null && Data_NAV_SBAS != null && (ReceiverCapabilities.DGPSCapable ? Data_NAV_DGPS != null : true))
                                {
                                    this.ProcessDataPackets();
                                }
                                else
                                    this.PublishEmptyEpoch();

                                SkipToEpochStart = false;
                                Data_NAV_SOL = (ReceivedData_UBX_NAV_SOL)receivedData;
                                return;
                            }
                            else if (ReceiverInfo.ProductVersion.Major >= 3)
                            {
                                // Skipped only when raw data has been seen and a gap is pending.
                                // The SOL is then dropped, and the next RXM_RAWX resynchronises.
                                if ((RawDataReceived && SkipToEpochStart) == false)
                                {
                                    // With raw data, NAV_SOL only opens the epoch and RXM_RAWX
                                    // closes it. Without raw data, NAV_SOL itself decides whether
                                    // to close the current epoch.
                                    if (!RawDataReceived)
                                    {
                                        // An empty SOL slot means no earlier SOL opened an epoch.
                                        if (Data_NAV_SOL == null)
                                        {
                                            // A full set of later slots counts as an epoch
                                            // awaiting this SOL, with NAV_DGPS required whatever
                                            // the DGPS capability. The SOL is stored and the epoch
                                            // processed at once.
                                            if (Data_NAV_SVINFO != null && Data_NAV_STATUS != null && Data_NAV_POSLLH != null &&
                                                Data_NAV_DOP != null && Data_NAV_VELNED != null && Data_NAV_TIMEGPS != null &&
                                                Data_NAV_CLOCK != null && Data_NAV_SBAS != null && Data_NAV_DGPS != null)
                                            {
                                                SkipToEpochStart = false;
                                                Data_NAV_SOL = (ReceivedData_UBX_NAV_SOL)receivedData;
                                                this.ProcessDataPackets();
                                                return;
                                            }
                                            else
                                                Log.Instance(this).Debug("[UBX] WARNING: Skip in epoch data detected (NAV_SOL: 0x0106), data loss has occured, resyncing...");

                                            // Anything short of the full set is treated as a gap
                                            // and discarded before the SOL is stored below.
                                            this.PublishEmptyEpoch();
                                        }
                                        else if (Data_NAV_SOL != null || Data_NAV_SVINFO != null || Data_NAV_STATUS != null || Data_NAV_POSLLH != null ||
                                                 Data_NAV_DOP != null || Data_NAV_VELNED != null || Data_NAV_TIMEGPS != null || Data_NAV_CLOCK != null ||
                                                 Data_NAV_SBAS != null || Data_NAV_DGPS != null)
                                        {
                                            // The condition includes the already filled SOL slot,
                                            // so this branch always processes the epoch opened by
                                            // the previous SOL before the new one replaces it.
                                            this.ProcessDataPackets();
                                        }
                                    }

                                    // Every path that did not return reaches this point, so the
                                    // new SOL opens the next epoch here.
                                    SkipToEpochStart = false;
                                    Data_NAV_SOL = (ReceivedData_UBX_NAV_SOL)receivedData;
                                }
                            }

                            return;
                        default:
                            return;
                    }
                case (UBXReceivedDataID.NAV_VELNED):
                    if (SkipToEpochStart) break;
                    // VELNED needs every slot up to DOP and none after it. The handlers below
                    // follow the same pattern, each needing all earlier slots filled and its own
                    // and later ones empty.
                    if (Data_NAV_SOL == null || Data_NAV_SVINFO == null || Data_NAV_STATUS == null || Data_NAV_POSLLH == null ||
                        Data_NAV_DOP == null || Data_NAV_VELNED != null || Data_NAV_TIMEGPS != null ||
                        Data_NAV_CLOCK != null || Data_NAV_SBAS != null || Data_NAV_DGPS != null)
                    {
                        SkipToEpochStart = true;
                        Log.Instance(this).Debug("[UBX] WARNING: Skip in epoch data detected (NAV_VELNED: 0x0112), data loss has occured, resyncing...");
                        PublishEmptyEpoch();
                    }
                    else Data_NAV_VELNED = (ReceivedData_UBX_NAV_VELNED)receivedData;
                    break;
                case (UBXReceivedDataID.NAV_TIMEGPS):
                    if (SkipToEpochStart) break;
                    if (Data_NAV_SOL == null || Data_NAV_SVINFO == null || Data_NAV_STATUS == null || Data_NAV_POSLLH == null ||
                        Data_NAV_DOP == null || Data_NAV_VELNED == null || Data_NAV_TIMEGPS != null ||
                        Data_NAV_CLOCK != null || Data_NAV_SBAS != null || Data_NAV_DGPS != null)
                    {
                        SkipToEpochStart = true;
                        Log.Instance(this).Debug("[UBX] WARNING: Skip in epoch data detected (NAV_TIMEGPS: 0x0120), data loss has occured, resyncing...");
                        PublishEmptyEpoch();
                    }
                    else Data_NAV_TIMEGPS = (ReceivedData_UBX_NAV_TIMEGPS)receivedData;
                    break;
                case (UBXReceivedDataID.NAV_CLOCK):
                    if (SkipToEpochStart) break;
                    if (Data_NAV_SOL == null || Data_NAV_SVINFO == null || Data_NAV_STATUS == null || Data_NAV_POSLLH == null ||
                        Data_NAV_DOP == null || Data_NAV_VELNED == null || Data_NAV_TIMEGPS == null ||
                        Data_NAV_CLOCK != null || Data_NAV_SBAS != null || Data_NAV_DGPS != null)
                    {
                        SkipToEpochStart = true;
                        Log.Instance(this).Debug("[UBX] WARNING: Skip in epoch data detected (NAV_CLOCK: 0x0122), data loss has occured, resyncing...");
                        PublishEmptyEpoch();
                    }
                    else Data_NAV_CLOCK = (ReceivedData_UBX_NAV_CLOCK)receivedData;
                    break;
                // SVINFO must come directly after SOL. Any other filled slot marks a gap or a
                // duplicate.
                case (UBXReceivedDataID.NAV_SVINFO):
                    if (SkipToEpochStart) break;
                    if (Data_NAV_SOL == null || Data_NAV_SVINFO != null || Data_NAV_STATUS != null || Data_NAV_POSLLH != null ||
                        Data_NAV_DOP != null || Data_NAV_VELNED != null || Data_NAV_TIMEGPS != null ||
                        Data_NAV_CLOCK != null || Data_NAV_SBAS != null || Data_NAV_DGPS != null)
                    {
                        SkipToEpochStart = true;
                        Log.Instance(this).Debug("[UBX] WARNING: Skip in epoch data detected (NAV_SVINFO: 0x0130), data loss has occured, resyncing...");
                        PublishEmptyEpoch();
                    }
                    else Data_NAV_SVINFO = (ReceivedData_UBX_NAV_SVINFO)receivedData;
                    break;
                case (UBXReceivedDataID.NAV_DGPS):
                    if (SkipToEpochStart) break;
                    // DGPS needs every slot through SBAS, so these receivers send NAV_SBAS before
                    // NAV_DGPS.
                    if (Data_NAV_SOL == null || Data_NAV_SVINFO == null || Data_NAV_STATUS == null || Data_NAV_POSLLH == null || Data_NAV_DOP == null ||
                        Data_NAV_VELNED == null || Data_NAV_TIMEGPS == null || Data_NAV_CLOCK == null || Data_NAV_SBAS == null || Data_NAV_DGPS != null)
                    {
                        SkipToEpochStart = true;
                        Log.Instance(this).Debug("[UBX] WARNING: Skip in epoch data detected (NAV_DGPS: 0x0131), data loss has occured, resyncing...");
                        PublishEmptyEpoch();
                    }
                    else Data_NAV_DGPS = (ReceivedData_UBX_NAV_DGPS)receivedData;
                    break;
                case (UBXReceivedDataID.NAV_SBAS):
                    if (SkipToEpochStart) break;
                    if (Data_NAV_SOL == null || Data_NAV_SVINFO == null || Data_NAV_STATUS == null || Data_NAV_POSLLH == null || Data_NAV_DOP == null ||
                        Data_NAV_VELNED == null || Data_NAV_TIMEGPS == null || Data_NAV_CLOCK == null || Data_NAV_SBAS != null || Data_NAV_DGPS != null)
                    {
                        SkipToEpochStart = true;
                        Log.Instance(this).Debug("[UBX] WARNING: Skip in epoch data detected (NAV_SBAS: 0x0132), data loss has occured, resyncing...");
                        PublishEmptyEpoch();
                    }
                    else Data_NAV_SBAS = (ReceivedData_UBX_NAV_SBAS)receivedData;
                    break;
                case (UBXReceivedDataID.RXM_RAW):
                    // Recorded before the skip check, so raw data counts as seen even while
                    // resynchronising.
                    RawDataReceived = true;
                    if (SkipToEpochStart) break;
                    // NAV_DGPS is required only for DGPS-capable receivers. A second RXM_RAW in
                    // the same epoch also counts as a gap.
                    if (Data_NAV_SOL == null || Data_NAV_SVINFO == null || Data_NAV_STATUS == null || Data_NAV_POSLLH == null || Data_NAV_DOP == null ||
                        Data_NAV_VELNED == null || Data_NAV_TIMEGPS == null || Data_NAV_CLOCK == null || Data_NAV_SBAS == null ||
                        ((Data_NAV_DGPS == null && ReceiverCapabilities.DGPSCapable) || Data_RXM_RAW != null))
                    {
                        SkipToEpochStart = true;
                        Log.Instance(this).Debug("[UBX] WARNING: Skip in epoch data detected (NAV_RAW: 0x0210), data loss has occured, resyncing...");
                        PublishEmptyEpoch();
                    }
                    else Data_RXM_RAW = (ReceivedData_UBX_RXM_RAW)receivedData;
                    break;
                case (UBXReceivedDataID.RXM_RAWX):
                    RawDataReceived = true;
                    // On version 2, RAWX is just the last ordered message and NAV_SOL closes the
                    // epoch. On version 3 and up, RAWX itself closes it.
                    if (ReceiverInfo.ProductVersion.Major == 2)
                    {
                        if (SkipToEpochStart) break;
                        if (Data_NAV_SOL == null || Data_NAV_SVINFO == null || Data_NAV_STATUS == null || Data_NAV_POSLLH == null || Data_NAV_DOP == null ||
                            Data_NAV_VELNED == null || Data_NAV_TIMEGPS == null || Data_NAV_CLOCK == null || Data_NAV_SBAS == null ||
                            ((Data_NAV_DGPS == null && ReceiverCapabilities.DGPSCapable) || Data_RXM_RAWX != null))
                        {
                            SkipToEpochStart = true;
                            Log.Instance(this).Debug("[UBX] WARNING: Skip in epoch data detected (NAV_RAWX: 0x0215), data loss has occured, resyncing...");
                            PublishEmptyEpoch();
                        }
                        else Data_RXM_RAWX = (ReceivedData_UBX_RXM_RAWX)receivedData;
                    }
                    else if (ReceiverInfo.ProductVersion.Major >= 3)
                    {
                        // True when every NAV slot from SOL to SBAS is filled, plus NAV_DGPS if
                        // the receiver is DGPS capable.
                        bool bWaitForDGPS = Data_NAV_SOL != null && Data_NAV_SVINFO != null && Data_NAV_STATUS != null && Data_NAV_POSLLH != null &&
                            Data_NAV_DOP != null && Data_NAV_VELNED != null && Data_NAV_TIMEGPS != null && Data_NAV_CLOCK != null && Data_NAV_SBAS != null &&
                            (Data_NAV_DGPS != null || !ReceiverCapabilities.DGPSCapable);

                        // Both halves require bWaitForDGPS and together cover both states of the
                        // RAWX slot, so this amounts to bWaitForDGPS alone. A pending skip does
                        // not block processing here.
                        if ((Data_RXM_RAWX != null && bWaitForDGPS) || (Data_RXM_RAWX == null && bWaitForDGPS))
                        {
                            ProcessDataPackets();
                        }
                        else
                        {
                            // Only the DGPS and SBAS gaps are logged; any other missing slot goes
                            // straight to the empty epoch.
                            if (Data_NAV_DGPS == null && ReceiverCapabilities.DGPSCapable)
                                Log.Instance(this).Debug("[UBX] WARNING: Skip in epoch data detected (NAV_DGPS: 0x0131), data loss has occured, resyncing...");
                            if (Data_NAV_SBAS == null)
                                Log.Instance(this).Debug("[UBX] WARNING: Skip in epoch data detected (NAV_SBAS: 0x0132), data loss has occured, resyncing...");
                            PublishEmptyEpoch();
                        }

                        // After processing or the empty epoch the slots are clear, so storing RAWX
                        // here ends any resynchronisation. RAWX stays the only filled slot until
                        // the next SOL.
                        SkipToEpochStart = false;
                        Data_RXM_RAWX = (ReceivedData_UBX_RXM_RAWX)receivedData;
                    }

                    break;
                case (UBXReceivedDataID.AID_HUI):
                    Data_AID_HUI = (ReceivedData_UBX_AID_HUI)receivedData;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Records the receiver and publishes an initial empty tracking state and a fixed hardware
        /// status: antenna connected and internal, with power at 1, which the log prints as a
        /// percentage.
        /// </summary>
        public void OnBootComplete(IReceiverInfo info, UBXReceiverCapabilities capabilities)
        {
            IHardwareStatus status = new GNSS.ReceivedData.Status.HardwareStatus();
            status.AntennaConnected = true;
            status.ExternalAntenna = false;
            status.PowerPercent = 1;

            // Runs while ReceiverCapabilities can still be null. On a first boot, the empty
            // tracking state is therefore stored in StateData without raising the event.
            PublishTrackingState(new CoreEpoch.TrackingState());

            // Setting the capabilities enables OnDataReceived and event raising in every Publish
            // helper.
            ReceiverInfo = info;
            ReceiverCapabilities = capabilities;
            // Published once the capabilities are set, so the event is raised.
            PublishHardwareStatus(status);
        }

        /// <summary>
        /// Clears only the resync flag and the heading history. The epoch slots, RawDataReceived,
        /// receiver info and capabilities stay as they are.
        /// </summary>
        public override void Reset()
        {
            SkipToEpochStart = false;
            LastHeading = null;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Turns the filled slots into published data, and the order matters. Week time goes first
        /// because ProcessPositionWeekTime reads StateData.WeekTime. Tracking state comes before
        /// position and SBAS because both read StateData.TrackingState.
        /// </summary>
        private void ProcessDataPackets()
        {
            if (ProcessWeekTime() == false)
            {
                PublishEmptyEpoch(); // We're dumping the entire epoch since we don't have a valid epoch re GPS Time
                return;
            }

            ProcessTrackingState();
            ProcessPositionSolution();
            ProcessRTCStatus();
            ProcessSBASStatus();
            // Clearing the slots last lets every step read the same epoch. The caller then stores
            // the next SOL or RAWX into the empty slots.
            ResetEpochData();
        }

        /// <summary>
        /// Validates the time from NAV_SOL and publishes it. A false result makes
        /// ProcessDataPackets discard the epoch.
        /// </summary>
        private bool ProcessWeekTime()
        {
            // Solution-flag bits 0x4 and 0x8 must both be set and the fix type must not be None;
            // otherwise the whole epoch is dropped.
            if (Data_NAV_SOL == null ||
                (Data_NAV_SOL.Data.SolutionFlags & 0x4) != 0x4 ||
                (Data_NAV_SOL.Data.SolutionFlags & 0x8) != 0x8 ||
                Data_NAV_SOL.Data.FixType == (byte)SOL_FixType.None) // Time is invalid if we don't have a position
            {
                Log.Instance(this).Debug("[UBX] [WeekTime] Epoch is empty, there is no data.");
                return false;
            }

            if (Data_NAV_SOL.Data.Week == -1 || Data_NAV_SOL.Data.Week == 0)
            {
                Log.Instance(this).Debug("[UBX] [WeekTime] Dropping packet with invalid week number.");
                return false; // Need valid week number if we're going to publish anything, don't want 0 deg lat/lon
            }

            // The week is cast to ushort only after the -1 and 0 checks. The UTC offset comes from
            // NAV_TIMEGPS when that is valid.
            IWeekTime weekTime = new CoreEpoch.WeekTime(new CoreData.GPSDateTime((ushort)Data_NAV_SOL.Data.Week, Data_NAV_SOL.Data.TimeOfWeekMS, GetUTCOffset()));
            PublishWeekTime(weekTime);

            return true;
        }

        /// <summary>
        /// Builds and publishes a new tracking state from the NAV_SVINFO channels. Without SVINFO
        /// nothing is published, and StateData keeps the previous epoch's tracking state for the
        /// later steps.
        /// </summary>
        private void ProcessTrackingState()
        {
            if (Data_NAV_SVINFO == null)
                return; // Need the tracking state for the RTC status, etc.

            CoreEpoch.ITrackingState newTrackingState = new CoreEpoch.TrackingState();
            CoreData.SatelliteDetails svDetails = null;
            CoreData.SVBandDetails bandDetails = null;
            bool inCorrections = false;
            CoreSVID svid = null;
            foreach (Protocols.UBX.ReceivedData.ReceivedData_UBX_NAV_SVINFO.SVInfoData.ChannelDataEntry svData in Data_NAV_SVINFO.Data.ChannelDataEntries)
            {
                // A PRN that the SVID mapping marks invalid is skipped, so it appears neither in
                // the tracking state nor in the satellite list.
                svid = CoreSVID.GetFromUBXPRN(svData.PRN);
                if (!svid.IsValid) continue; // Got an invalid SV, skip this one.

                svDetails = new CoreData.SatelliteDetails(svid);
                // NAV_SVINFO gives azimuth and elevation in degrees, and the tracking state holds
                // radians.
                svDetails.Azimuth = svData.Azimuth * GNSSAlgorithms.DegreesToRadians;
                svDetails.Elevation = svData.Elevation * GNSSAlgorithms.DegreesToRadians;
                // Channel flag bits: 0x08 means ephemeris available, 0x10 disabled, and 0x01 used
                // in the solution.
                svDetails.EphemerisAvailable = ((svData.Flags & 0x08) == 0x08);
                svDetails.IsDisabled = ((svData.Flags & 0x10) == 0x10);
                svDetails.IsDisabled = ((svData.Flags & 0x10) == 0x10);
                svDetails.IsUsed = ((svData.Flags & 0x01) == 0x01);

                // Bit 0x02 marks the channel as carrying corrections, and the value is passed into
                // the band details.
                inCorrections = ((svData.Flags & 0x02) == 0x02);

                // Each system gets one band: L1 for GPS, QZSS and SBAS, G1 for GLONASS, B1 for
                // BeiDou and E1 for Galileo. Other systems get no band.
                switch (svDetails.ID.System)
                {
                    case (CoreData.GNSSType.GPS):
                    case (CoreData.GNSSType.QZSS):
                    case (CoreData.GNSSType.SBAS):
                        // A zero SNR adds no band, so the satellite is still listed but carries no
                        // band details.
                        if (svData.SNR != 0)
                        {
                            bandDetails = new CoreData.SVBandDetails(svData.SNR, true, inCorrections);
                            svDetails.SetBand(CoreData.SVBandType.L1, bandDetails);
                        }
                        break;
                    case (CoreData.GNSSType.GLONASS):
                        if (svData.SNR != 0) // If SNR is 0 but EphemerisAvailable is valid, it's Almanac data
                        {
                            bandDetails = new CoreData.SVBandDetails(svData.SNR, true, inCorrections);
                            svDetails.SetBand(CoreData.SVBandType.G1, bandDetails);
                        }
                        break;
                    case (CoreData.GNSSType.BeiDou):
                        if (svData.SNR != 0) // If SNR is 0 but EphemerisAvailable is valid, it's Almanac data
                        {
                            bandDetails = new CoreData.SVBandDetails(svData.SNR, true, inCorrections);
                            svDetails.SetBand(CoreData.SVBandType.B1, bandDetails);
                        }
                        break;
                    case (CoreData.GNSSType.Galileo):
                        if (svData.SNR != 0) // If SNR is 0 but EphemerisAvailable is valid, it's Almanac data
                        {
                            bandDetails = new CoreData.SVBandDetails(svData.SNR, true, inCorrections);
                            svDetails.SetBand(CoreData.SVBandType.E1, bandDetails);
                        }
                        break;
                    default:
                        break;
                }

                // The satellite is added whether or not a band was set.
                newTrackingState.SetDetails(svDetails);
            }

            // Published before the position steps run, because they read it back from StateData.
            PublishTrackingState(newTrackingState);
        }

        /// <summary>
        /// Fills a new solution piece by piece from the slots. A step whose message is missing
        /// leaves its part unset.
        /// </summary>
        private void ProcessPositionSolution()
        {
            CoreEpoch.PositionSolution positionSolution = new CoreEpoch.PositionSolution();
            ProcessPositionSolutionMode(positionSolution);
            ProcessPositionClock(positionSolution);
            ProcessPositionWeekTime(positionSolution);
            ProcessPositionSatellites(positionSolution);
            ProcessPositionDOPInfo(positionSolution);
            ProcessPositionLatLonAlt(positionSolution);
            ProcessPositionVelocityHeading(positionSolution);
            // Must run before ProcessPositionCEA, which reads the augmentation to choose the CEA
            // scale factors.
            ProcessPositionAugmentation(positionSolution);
            ProcessPositionCEA(positionSolution);
            PublishPositionSolution(positionSolution);
        }

        /// <summary>
        /// Maps the NAV_SOL fix type onto a solution mode. Dead reckoning alone counts as no fix,
        /// while dead reckoning combined with GPS counts as a 2D fix.
        /// </summary>
        private void ProcessPositionSolutionMode(CoreEpoch.PositionSolution positionSolution)
        {
            if (Data_NAV_SOL == null)
                return; // Need the solution to determine position mode

            switch ((SOL_FixType)Data_NAV_SOL.Data.FixType)
            {
                case (SOL_FixType.None):
                    positionSolution.SolutionMode = CoreEpoch.PositionSolutionModeType.None;
                    break;
                case (SOL_FixType.DeadReckoningOnly):
                    positionSolution.SolutionMode = CoreEpoch.PositionSolutionModeType.None;
                    break;
                case (SOL_FixType.TwoDimensions):
                case (SOL_FixType.GPSAndDeadReckoning):
                    positionSolution.SolutionMode = CoreEpoch.PositionSolutionModeType.LatLon;
                    break;
                case (SOL_FixType.ThreeDimensions):
                    positionSolution.SolutionMode = CoreEpoch.PositionSolutionModeType.LatLonAlt;
                    break;
                case (SOL_FixType.TimeOnly):
                    positionSolution.SolutionMode = CoreEpoch.PositionSolutionModeType.ClockOnly;
                    break;
                default:
                    positionSolution.SolutionMode = CoreEpoch.PositionSolutionModeType.None;
                    break;
            }
        }

        /// <summary>
        /// Copies the NAV_CLOCK bias and drift into the solution without scaling.
        /// </summary>
        private void ProcessPositionClock(CoreEpoch.PositionSolution positionSolution)
        {
            if (Data_NAV_CLOCK == null)
                return; // Need the clock data

            positionSolution.Clock = new CoreData.Clock(Data_NAV_CLOCK.Data.ClockBias, Data_NAV_CLOCK.Data.ClockDrift);
        }

        /// <summary>
        /// Pairs the week of the week time just published with the NAV_POSLLH time of week. NAV_SOL
        /// is not null-checked here because ProcessWeekTime has already required it.
        /// </summary>
        private void ProcessPositionWeekTime(CoreEpoch.PositionSolution positionSolution)
        {
            if (Data_NAV_POSLLH == null)
                return; // Need the updated position for the position time

            if ((Data_NAV_SOL.Data.SolutionFlags & 0x4) == 0x4 && StateData.WeekTime != null)
            {
                // WeekTime from the UBX protocol is always behind by 1 second since TOW has to be STOW+1
                //	Use the time read from the EpochStart and update with the current TOWMS if the EpochStart is valid
                positionSolution.WeekTime = new CoreData.GPSDateTime(StateData.WeekTime.DateTime.Week, Data_NAV_POSLLH.Data.TimeOfWeekMS);
            }
        }

        /// <summary>
        /// Lists the IDs of the satellites marked used in the stored tracking state. That is this
        /// epoch's state when NAV_SVINFO arrived and the previous one otherwise.
        /// </summary>
        private void ProcessPositionSatellites(CoreEpoch.PositionSolution positionSolution)
        {
            CoreEpoch.ITrackingState trackingState = StateData.TrackingState;
            if (trackingState == null)
                return; // Tracking state holds SV Information

            List<CoreSVID> svInfo = new List<CoreSVID>();

            foreach (CoreData.SatelliteDetails svDetails in trackingState)
            {
                if (svDetails.IsUsed)
                    svInfo.Add(svDetails.ID);
            }

            positionSolution.Satellites = svInfo.ToArray();
        }

        private void ProcessPositionDOPInfo(CoreEpoch.PositionSolution positionSolution)
        {
            if (Data_NAV_DOP == null)
                return; // Need the DOP information

            CoreData.DOPInfo dopInfo = new CoreData.DOPInfo();
            // DOP values arrive scaled by 100, so a raw PDOP of 150 becomes 1.5.
            dopInfo.PDOP = Data_NAV_DOP.Data.PDOP / 100.0;
            dopInfo.TDOP = Data_NAV_DOP.Data.TDOP / 100.0;
            dopInfo.VDOP = Data_NAV_DOP.Data.VDOP / 100.0;
            dopInfo.HDOP = Data_NAV_DOP.Data.HDOP / 100.0;

            positionSolution.DOPInfo = dopInfo;
        }

        private void ProcessPositionLatLonAlt(CoreEpoch.PositionSolution positionSolution)
        {
            if (Data_NAV_POSLLH == null)
                return; // Need the updated position

            // Latitude and longitude arrive as degrees times 10^7, and altitude in millimetres. A
            // raw latitude of 473977418 becomes 47.3977418 degrees before conversion to radians,
            // and 512345 mm becomes 512.345 m.
            double latitude = (Data_NAV_POSLLH.Data.Latitude / 10000000.0) * GNSSAlgorithms.DegreesToRadians;
            double longitude = (Data_NAV_POSLLH.Data.Longitude / 10000000.0) * GNSSAlgorithms.DegreesToRadians;
            double altitude = (Data_NAV_POSLLH.Data.AltitudeHAE / 1000.0);

            positionSolution.Position = new Position3D(latitude, longitude, altitude, true);
        }

        private void ProcessPositionVelocityHeading(CoreEpoch.PositionSolution positionSolution)
        {
            if (Data_NAV_VELNED == null)
                return; // Need the updated velocity information

            // Velocities arrive in cm/s, so north 300 and east 400 become 3 and 4 m/s.
            double VelN = Data_NAV_VELNED.Data.VelocityNorth / 100.0;
            double VelE = Data_NAV_VELNED.Data.VelocityEast / 100.0;
            double VelD = Data_NAV_VELNED.Data.VelocityDown / 100.0;

            // The 2D velocity pairs horizontal speed with the down component. With the values
            // above, the horizontal speed is sqrt(9 + 16) = 5 m/s.
            positionSolution.Velocity2D = new CoreData.Axis2D(Math.Sqrt(VelE * VelE + VelN * VelN), VelD);
            positionSolution.Velocity3D = new CoreData.Axis3D(VelN, VelE, VelD);
            // LastHeading feeds the next call, so the heading history spans epochs until Reset.
            positionSolution.Heading = GNSSAlgorithms.CalculateHeading(positionSolution.Velocity3D, LastHeading);
            LastHeading = positionSolution.Heading;
        }

        private void ProcessPositionCEA(CoreEpoch.PositionSolution positionSolution)
        {
            if (Data_NAV_POSLLH == null)
                return; // Need the position for CEA

            // Both estimates are divided by 10000, so a raw estimate of 2500 becomes 0.25.
            positionSolution.RawCEA = new CoreData.Axis2D(Data_NAV_POSLLH.Data.HorizontalEstimate / 10000.0, (Data_NAV_POSLLH.Data.VerticalEstimate / 10000.0));
            positionSolution.CEA = AdjustCEAs(positionSolution.RawCEA, positionSolution);
        }

        /// <summary>
        /// Applies device-specific factors chosen by correction state, then raises vertical to at
        /// least 1.3 times horizontal for every device. For an uncorrected NEO-6P, horizontal 0.25
        /// becomes max(6.0, 5.0) = 6.0. Vertical 0.3 becomes 9.6 - 3 = 6.6, which the final floor
        /// raises to 7.8.
        /// </summary>
        private CoreData.Axis2D AdjustCEAs(CoreData.Axis2D cea, CoreEpoch.PositionSolution positionSolution)
        {
            // Device IDs are compared case-insensitively. Unlisted devices keep the raw values and
            // get only the vertical floor.
            switch (ReceiverInfo.DeviceID.ToUpperInvariant())
            {
                case ("NEO-6P"):
                case ("NEO-6T"):
                case ("NEO-7P"):
                    // Reads the augmentation that ProcessPositionAugmentation set on every path,
                    // so that step must run first.
                    if (positionSolution.Augmentation.Solution == CoreData.Augmentation.SolutionType.Uncorrected) // No Corrections
                    {
                        cea.Horizontal = Math.Max((cea.Horizontal * 24.0), 5.0);
                        cea.Vertical = (cea.Vertical * 32.0) + -3.0;
                    }
                    else // With Corrections
                    {
                        // The PPP factors apply only with an SBAS source and IsDoingPPP. Every
                        // other corrected solution uses the non-PPP factors.
                        if (positionSolution.Augmentation.Source == CoreData.Augmentation.SourceType.SBAS && IsDoingPPP) // With Corrections (PPP)
                        {
                            cea.Horizontal *= 13.5;
                            cea.Vertical *= 18.75;
                        }
                        else // With Corrections (Non-PPP)
                        {
                            cea.Horizontal *= 16.25;
                            cea.Vertical *= 22.5;
                        }
                    }
                    break;
                case ("NEO-M8T"):
                case ("NEO-M8N"):
                    if (positionSolution.Augmentation.Solution == CoreData.Augmentation.SolutionType.Uncorrected) // No Corrections
                    {
                        // For these devices the uncorrected horizontal value has a floor of 3.0,
                        // against 5.0 for the older devices.
                        cea.Horizontal = Math.Max((cea.Horizontal * 22.5), 3.0);
                        cea.Vertical *= 20.0;
                    }
                    else // With Corrections
                    {
                        if (positionSolution.Augmentation.Source == CoreData.Augmentation.SourceType.SBAS) // With Corrections (SBAS)
                        {
                            cea.Horizontal *= 16.5;
                            cea.Vertical *= 23.0;
                        }
                        else // With Corrections (Non-SBAS)
                        {
                            cea.Horizontal *= 10.0;
                            cea.Vertical *= 12.0;
                        }
                    }
                    break;
                default:
                    break;
            }

            // Applied after the device factors, so a vertical value below 1.3 times the horizontal
            // is raised to that level.
            cea.Vertical = Math.Max(cea.Vertical, cea.Horizontal * 1.3);

            return cea;
        }

        /// <summary>
        /// Chooses the correction type from NAV_SOL, NAV_DGPS, NAV_SBAS and NAV_STATUS. Every path
        /// sets an augmentation, and the default is uncorrected L1 static.
        /// </summary>
        private void ProcessPositionAugmentation(CoreEpoch.PositionSolution positionSolution)
        {
            // Without NAV_DGPS the solution counts as uncorrected, so a receiver that sends no
            // NAV_DGPS is never reported as corrected.
            if (Data_NAV_SOL == null || Data_NAV_DGPS == null)
            {
                positionSolution.Augmentation = new CoreData.Augmentation(
                    CoreData.Augmentation.SolutionType.Uncorrected, CoreData.Augmentation.EngineType.None,
                    CoreData.Augmentation.SourceType.None, CoreData.Augmentation.OccupationType.Static,
                    CoreData.Augmentation.FrequencyType.L1, CoreData.Augmentation.NetworkType.None, CoreData.Augmentation.RTXType.None);
                return;
            }

            // NAV_SOL bit 0x02 must be set before any correction is reported. Otherwise the
            // solution is uncorrected whatever the DGPS status says.
            if ((Data_NAV_SOL.Data.SolutionFlags & 0x02) == 0x02)
            {
                switch ((DGPS_CorrectionStatus)Data_NAV_DGPS.Data.Status)
                {
                    case (DGPS_CorrectionStatus.None):
                        // With no DGPS correction status, SBAS is reported when a geo PRN is set
                        // and service bit 0x02 is on. NAV_STATUS bit 0x02 is the fallback,
                        // reported as SBAS with network type P2Connect.
                        if (Data_NAV_SBAS != null && Data_NAV_SBAS.Data.PRNGeo != 0 && (Data_NAV_SBAS.Data.Service & 0x02) == 0x02)
                        {
                            positionSolution.Augmentation = new CoreData.Augmentation(
                                CoreData.Augmentation.SolutionType.CodeCorrected, CoreData.Augmentation.EngineType.SBAS,
                                CoreData.Augmentation.SourceType.SBAS, CoreData.Augmentation.OccupationType.Static,
                                CoreData.Augmentation.FrequencyType.L1, CoreData.Augmentation.NetworkType.None, CoreData.Augmentation.RTXType.None);
                        }
                        else if (Data_NAV_STATUS != null && (Data_NAV_STATUS.Data.NavigationFlags & 0x02) == 0x02)
                        {
                            positionSolution.Augmentation = new CoreData.Augmentation(
                                CoreData.Augmentation.SolutionType.CodeCorrected, CoreData.Augmentation.EngineType.SBAS,
                                CoreData.Augmentation.SourceType.SBAS, CoreData.Augmentation.OccupationType.Static,
                                CoreData.Augmentation.FrequencyType.L1, CoreData.Augmentation.NetworkType.P2Connect, CoreData.Augmentation.RTXType.None);
                        }
                        else
                            positionSolution.Augmentation = new CoreData.Augmentation(
                                CoreData.Augmentation.SolutionType.Uncorrected, CoreData.Augmentation.EngineType.None,
                                CoreData.Augmentation.SourceType.None, CoreData.Augmentation.OccupationType.Static,
                                CoreData.Augmentation.FrequencyType.L1, CoreData.Augmentation.NetworkType.None, CoreData.Augmentation.RTXType.None);
                        break;
                    // A pseudorange plus range-rate correction is reported as code-corrected from
                    // an internet source.
                    case (DGPS_CorrectionStatus.PseudoRangeAndPseudoRangeRangeCorrection):
                        positionSolution.Augmentation = new CoreData.Augmentation(
                            CoreData.Augmentation.SolutionType.CodeCorrected, CoreData.Augmentation.EngineType.None,
                            CoreData.Augmentation.SourceType.Internet, CoreData.Augmentation.OccupationType.Static,
                            CoreData.Augmentation.FrequencyType.L1, CoreData.Augmentation.NetworkType.None, CoreData.Augmentation.RTXType.None);
                        break;
                    default:
                        positionSolution.Augmentation = new CoreData.Augmentation(
                            CoreData.Augmentation.SolutionType.Uncorrected, CoreData.Augmentation.EngineType.None,
                            CoreData.Augmentation.SourceType.None, CoreData.Augmentation.OccupationType.Static,
                            CoreData.Augmentation.FrequencyType.L1, CoreData.Augmentation.NetworkType.None, CoreData.Augmentation.RTXType.None);
                        break;
                }
            }
            else
            {
                positionSolution.Augmentation = new CoreData.Augmentation(
                    CoreData.Augmentation.SolutionType.Uncorrected, CoreData.Augmentation.EngineType.None,
                    CoreData.Augmentation.SourceType.None, CoreData.Augmentation.OccupationType.Static,
                    CoreData.Augmentation.FrequencyType.L1, CoreData.Augmentation.NetworkType.None, CoreData.Augmentation.RTXType.None);
            }
        }

        /// <summary>
        /// Publishes the mean correction age in whole seconds, with -1 meaning no age.
        /// PublishRTCStatus drops the status if it has not changed.
        /// </summary>
        private void ProcessRTCStatus()
        {
            IRTCStatus newStatus = null;
            // Without NAV_DGPS, the status is cleared to age -1 and station -1.
            if (Data_NAV_DGPS == null)
            {
                newStatus = new RTCStatus();
                newStatus.RTCAge = -1;
                newStatus.StationID = -1;
                PublishRTCStatus(newStatus); // Clear the RTC status on NAV_DGPS Timeout.
                return;
            }

            double age = 0.0;
            foreach (Protocols.UBX.ReceivedData.ReceivedData_UBX_NAV_DGPS.DGPSData.ChannelDataEntry channelData in Data_NAV_DGPS.Data.ChannelData)
            {
                // Only channels with a valid PRN and flag bit 0x10 add their age.
                if ((CoreSVID.GetFromUBXPRN(channelData.PRN)).IsValid == false || ((channelData.Flags & 0x10) != 0x10))
                    continue;

                age += channelData.RTCAge;
            }

            if (age >= 0.0)
            {
                // The sum is divided by the total channel count, not just the channels counted.
                // Three channels with two counted ages of 4000 and 6000 ms give 10000 / 3 =
                // 3333.3, then 3.33 s.
                age /= Data_NAV_DGPS.Data.ChannelData.Count;
                age /= 1000.0;
                // Truncation toward zero turns a mean below one second into 0, which the next
                // check turns into -1. The 3.33 s example becomes 3.
                age = (int)age;
                if (age <= 0)
                    age = -1;
            }

            // This path always reports station ID -1.
            newStatus = new RTCStatus();
            newStatus.RTCAge = (int)age;
            newStatus.StationID = -1;
            PublishRTCStatus(newStatus);
        }

        /// <summary>
        /// Publishes the SBAS correction satellite first, followed by the other SBAS satellites. A
        /// null list means no SBAS status.
        /// </summary>
        private void ProcessSBASStatus()
        {
            // Needs NAV_DGPS as well as NAV_SBAS, so a receiver without NAV_DGPS always publishes
            // an empty SBAS status.
            if (Data_NAV_DGPS == null || Data_NAV_SBAS == null)
            {
                PublishSBASStatus(new RTCStatusSBAS(null));
                return;
            }

            // A geo PRN of 0 means no correction satellite is in use.
            if (Data_NAV_SBAS.Data.PRNGeo == 0)
            {
                PublishSBASStatus(new RTCStatusSBAS(null));
                return;
            }

            // Built directly as an SBAS ID from the geo PRN and matched by equality against
            // tracking-state IDs. The fallbacks below map the same PRN through GetFromUBXPRN
            // instead.
            CoreSVID correctionSVID = new CoreSVID(Data_NAV_SBAS.Data.PRNGeo, CoreData.GNSSType.SBAS);
            CoreEpoch.ITrackingState trackingState = StateData.TrackingState;
            RTCStatusSBAS newSBASStatus = null;

            // With no SBAS satellite entries, the list is built from the tracking state alone.
            if (Data_NAV_SBAS.Data.SVInfoEntries.Count == 0)
            {
                // Publish the one satellite we get from the PRN Geo
                if (trackingState != null)
                {
                    // The correction satellite leads the list only if the tracking state holds it.
                    List<CoreData.SatelliteDetails> svInfo = new List<CoreData.SatelliteDetails>(
                        ( from svDetails in trackingState
                          where(CoreSVID.IsSBASID(svDetails.ID) && svDetails.ID == correctionSVID)
                          select svDetails).Take(1)
                    );
                    // The rest are ordered by L1CA SNR. ProcessTrackingState adds that band only
                    // when SNR is nonzero, so a satellite without bands sorts as SNR 0.
                    svInfo.AddRange((from svDetails in trackingState
                                     where (CoreSVID.IsSBASID(svDetails.ID) && svDetails.ID != correctionSVID)
                                     orderby (svDetails.Bands == null ? 0 : svDetails.Bands[CoreData.SVBandType.L1].SNR) descending
                                     select svDetails).ToList());
                    newSBASStatus = new RTCStatusSBAS(svInfo.ToArray());
                }
                else
                {
                    // Generate something fake
                    CoreData.SatelliteDetails details = new CoreData.SatelliteDetails(CoreSVID.GetFromUBXPRN(Data_NAV_SBAS.Data.PRNGeo));
                    // Without a tracking state, a single detail for the geo PRN is published with
                    // an empty L1 band, so it carries no SNR.
                    details.SetBand(CoreData.SVBandType.L1, new CoreData.SVBandDetails()); // Don't report an SNR
                    newSBASStatus = new RTCStatusSBAS(new[] { details });
                }
            }
            else
            {
                // Build the list of SVs and publish that
                if (trackingState != null)
                {
                    CoreSVID svid = null;
                    IEnumerable<CoreData.SatelliteDetails> matchingSVInfo = null;
                    List<CoreData.SatelliteDetails> targetSVInfo = new List<CoreData.SatelliteDetails>();
                    // Keeps each valid SBAS entry that appears in the tracking state and is not
                    // the correction satellite.
                    foreach (Protocols.UBX.ReceivedData.ReceivedData_UBX_NAV_SBAS.SBASData.SVInfoEntry svEntry in Data_NAV_SBAS.Data.SVInfoEntries)
                    {
                        svid = CoreSVID.GetFromUBXPRN(svEntry.PRN);
                        if (!svid.IsValid || !CoreSVID.IsSBASID(svid) || svid == correctionSVID)
                            continue;

                        matchingSVInfo = from svDetails in trackingState
                                         where svDetails.ID == svid
                                         select svDetails;
                        if (matchingSVInfo.Any())
                        {
                            // These satellites will only have L1 CA data available, so it will have no frequency associated
                            // In order for SBG, etc. to display it, I'm going to add the band manually for devices that need it
                            CoreData.SatelliteDetails sv = matchingSVInfo.First();
                            // A matched satellite with no bands gets an empty L1 band, so it is
                            // listed with a band.
                            if (sv.Bands == null)
                                sv.SetBand(CoreData.SVBandType.L1, new CoreData.SVBandDetails());

                            // Queries the tracking state again for the same ID, so this adds the
                            // satellite matched above.
                            targetSVInfo.Add((from svDetails in trackingState where svDetails.ID == svid select svDetails).First());
                        }
                    }

                    // Add the one satellite we get from the PRN Geo if we have it in the tracking list
                    List<CoreData.SatelliteDetails> svInfo = new List<CoreData.SatelliteDetails>();
                    // The correction satellite leads the list, and only when the tracking state
                    // holds it.
                    if (trackingState.Count > 0)
                        svInfo.AddRange(( from svDetails in trackingState where(CoreSVID.IsSBASID(svDetails.ID) && svDetails.ID == correctionSVID) select svDetails).Take(1));

                    // Two or more other satellites are ordered by the SNR of their first band,
                    // highest first. Each one was given a band above if it had none.
                    if (targetSVInfo.Count == 1)
                        svInfo.Add(targetSVInfo.First());
                    else
                    {
                        svInfo.AddRange((from svDetails in targetSVInfo
                                         orderby svDetails.Bands.FirstOrDefault().Value.SNR descending
                                         select svDetails).ToList());
                    }

                    // Both non-empty cases publish the list as built; an empty list publishes a
                    // null list.
                    if (svInfo.Count == 1)
                        newSBASStatus = new RTCStatusSBAS(svInfo.ToArray());
                    else if (svInfo.Count > 1)
                        newSBASStatus = new RTCStatusSBAS(svInfo.ToArray());
                    else
                        newSBASStatus = new RTCStatusSBAS(null);
                }
                else
                {
                    // Generate something fake
                    CoreData.SatelliteDetails details = new CoreData.SatelliteDetails(CoreSVID.GetFromUBXPRN(Data_NAV_SBAS.Data.PRNGeo));
                    details.SetBand(CoreData.SVBandType.L1, new CoreData.SVBandDetails()); // Don't report an SNR
                    newSBASStatus = new RTCStatusSBAS(new[] { details });
                }
            }

            PublishSBASStatus(newSBASStatus);
        }

        /// <summary>
        /// Returns the UTC offset in seconds from NAV_TIMEGPS when bit 0x4 of its valid flags is
        /// set, and a fixed 18 otherwise.
        /// </summary>
        private byte GetUTCOffset()
        {
            if (Data_NAV_TIMEGPS != null && (Data_NAV_TIMEGPS.Data.ValidFlags & 0x4) == 0x4)
                return Data_NAV_TIMEGPS.Data.UTCOffsetSecs;

            return 18;
        }

        /// <summary>
        /// Clears every slot, RXM and AID_HUI included, which returns the order checks to a state
        /// that expects NAV_SOL first.
        /// </summary>
        private void ResetEpochData()
        {
            Data_NAV_POSLLH = null;
            Data_NAV_STATUS = null;
            Data_NAV_DOP = null;
            Data_NAV_SOL = null;
            Data_NAV_VELNED = null;
            Data_NAV_TIMEGPS = null;
            Data_NAV_CLOCK = null;
            Data_NAV_SVINFO = null;
            Data_NAV_DGPS = null;
            Data_NAV_SBAS = null;
            Data_RXM_RAW = null;
            Data_RXM_RAWX = null;
            Data_AID_HUI = null;
        }

        /// <summary>
        /// Discards the current slots and publishes an empty tracking state and an empty position
        /// solution. Week time, RTC and SBAS status keep their last published values.
        /// </summary>
        private void PublishEmptyEpoch()
        {
            ResetEpochData();

            // The slots are cleared even before boot completes; only the publishing needs
            // capabilities.
            if (ReceiverCapabilities == null)
                return;

            Log.Instance(this).Debug("[PublishEmptyEpoch]");

            PublishTrackingState(new CoreEpoch.TrackingState());
            PublishPositionSolution(new CoreEpoch.PositionSolution());
        }

        /// <summary>
        /// Unlike the other Publish helpers, this returns before storing anything when no handler
        /// is attached. It also skips a status equal to the stored one.
        /// </summary>
        private void PublishHardwareStatus(IHardwareStatus hardwareStatus)
        {
            if (HardwareStatusReceived == null)
                return;

            if (StateData.HardwareStatus != null && StateData.HardwareStatus.Equals(hardwareStatus))
                return; // No change, no publish

            // Stored before the capability check, so a publish before boot still updates the value
            // later statuses are compared with.
            StateData.HardwareStatus = hardwareStatus;

            if (ReceiverCapabilities == null)
                return; // Not on.

            Log.Instance(this).DebugFormat(
                "[PublishHardwareStatus] External Antenna: {0}, Battery/Power Level: {1:P}, Battery Low Level: {2:P}, Battery Dead Level: {3:P}, " +
                "Charging: {4}, HighAccuracyEnabled: {5}",
                hardwareStatus.ExternalAntenna ? "Yes" : "No", hardwareStatus.PowerPercent, hardwareStatus.BatteryLowPercent, hardwareStatus.BatteryDeadPercent,
                hardwareStatus.IsCharging ? "Yes" : "No", hardwareStatus.HighAccuracyEnabled ? "Yes" : "No");

            HardwareStatusReceived.Publish(hardwareStatus);
        }

        private void PublishWeekTime(IWeekTime weekTime)
        {
            // Always stored, so ProcessPositionWeekTime can read it in the same epoch. The event
            // is raised only after boot.
            StateData.WeekTime = weekTime;

            if (ReceiverCapabilities == null)
                return; // Not on.

            WeekTimeReceived.Publish(weekTime);
        }

        private void PublishTrackingState(CoreEpoch.ITrackingState trackingState)
        {
            // Stored first so that later steps in the same epoch read it from StateData. The
            // stored value is then raised once boot is complete.
            StateData.TrackingState = trackingState;

            if (ReceiverCapabilities == null)
                return; // Not on.

            TrackingStateReceived.Publish(StateData.TrackingState);
        }

        private void PublishPositionSolution(CoreEpoch.IPositionSolution positionSolution)
        {
            StateData.PositionSolution = positionSolution;

            if (ReceiverCapabilities == null)
                return; // Not on.

            // Empty epochs carry no week time and log "No Position". Otherwise the week, time of
            // week and time are logged.
            if (positionSolution.WeekTime == null)
                Log.Instance(this).Debug("[PublishPositionSolution] No Position");
            else
                Log.Instance(this).DebugFormat("[PublishPositionSolution] Week: {0}, TOW: {1}, TimeMS: {2}", positionSolution.WeekTime.Week, positionSolution.WeekTime.TimeOfWeekMS, positionSolution.WeekTime.TimeMS);

            PositionSolutionReceived.Publish(StateData.PositionSolution);
        }

        private void PublishRTCStatus(IRTCStatus rtcStatus)
        {
            // object.Equals returns true for the same reference or for two nulls, and otherwise
            // defers to the status type's Equals. An equal status is neither timestamped nor
            // stored.
            if (Equals(rtcStatus, StateData.RTCStatus))
                return;// No change, no send

            // Only a changed status gets a new timestamp and replaces the stored one.
            rtcStatus.Timestamp = new Timestamp();

            StateData.RTCStatus = rtcStatus;

            if (ReceiverCapabilities == null)
                return; // Not on.

            RTCStatusReceived.Publish(StateData.RTCStatus);
        }

        private void PublishSBASStatus(IRTCStatusSBAS sbasStatus)
        {
            // Applies the same change filter as PublishRTCStatus to the SBAS status, so an
            // unchanged satellite list is not raised again.
            if (Equals(sbasStatus, StateData.SBASStatus))
                return;// No change, no send

            sbasStatus.Timestamp = new Timestamp();

            StateData.SBASStatus = sbasStatus;

            if (ReceiverCapabilities == null)
                return; // Not on.

            SBASStatusReceived.Publish(StateData.SBASStatus);
        }

        #endregion

    }
}
