/*
 * Decodes the payload of a UBX NAV-SBAS frame into an immutable SBASData snapshot. The snapshot
 * holds the header fields and one SVInfoEntry per listed satellite. The constructor reads each
 * field from the frame through FrameAccessor in strict payload order, so every read depends on the
 * earlier ones having consumed the right width. Only after the whole payload parses is Data set
 * and MarkValid called with the frame's timestamp. Any exception is logged instead, which leaves
 * Data null and the object unmarked. The Service flags enum gives names to the raw service bytes
 * that SBASData keeps as plain Byte values.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.Core.Framing;
using Brimeto.PacificBay.GNSS.System.Protocols.UBX.ReceivedData;
using Brimeto.Logging;

namespace Brimeto.PacificBay.GNSS.System.Protocols.UBX.ReceivedData
{
    internal sealed class ReceivedData_UBX_NAV_SBAS : UBXReceivedDataBase
    {
        public SBASData Data { get; private set; }

        /// <summary>
        /// The base constructor runs outside the try, so only the payload reads below are guarded
        /// against exceptions.
        /// </summary>
        public ReceivedData_UBX_NAV_SBAS(IUBXReceivedFrame frame)
            :base(frame, UBXReceivedDataID.NAV_SBAS)
        {
            try
            {
                UInt32 timeOfWeek = FrameAccessor.GetUInt32Value(frame); // time of week
                Byte prnGeo = FrameAccessor.GetValue(frame); // PRN of the GEO used
                Byte mode = FrameAccessor.GetValue(frame);
                Byte system = FrameAccessor.GetValue(frame);
                Byte service = FrameAccessor.GetValue(frame);
                // count sets how many 12-byte satellite blocks follow the 12-byte header; a count
                // of 3 means 12 + 3 × 12 = 48 payload bytes are read in total.
                Byte count = FrameAccessor.GetValue(frame);
                // Skip reserved bytes
                FrameAccessor.GetValue(frame, 3);

                // Capacity is preset from count; a count of 0 yields an empty list, and the
                // message is still marked valid.
                List<SBASData.SVInfoEntry> entries = new List<SBASData.SVInfoEntry>(count);
                Byte prn = 0;
                Byte flags = 0;
                Byte udre = 0;
                // These locals are declared once and overwritten on each pass; every entry gets
                // its own copies because they are value types passed by value. sys and serv are
                // per-satellite values, unlike the header-level system and service.
                Byte serv = 0;
                Byte sys = 0;
                Int16 prCorrection = 0;
                Int16 ionoCorrection = 0;
                // A Byte counter is enough because count is itself a Byte, so the loop runs at
                // most 255 times without wrapping.
                for (Byte i = 0; i < count; i++)
                {
                    prn = FrameAccessor.GetValue(frame);
                    flags = FrameAccessor.GetValue(frame);
                    udre = FrameAccessor.GetValue(frame);
                    // sys is read before serv, matching the parameter order of SVInfoEntry's
                    // constructor.
                    sys = FrameAccessor.GetValue(frame);
                    serv = FrameAccessor.GetValue(frame);
                    FrameAccessor.GetValue(frame); // Reserved
                    prCorrection = FrameAccessor.GetInt16Value(frame);
                    FrameAccessor.GetUInt16Value(frame); // Reserved
                    ionoCorrection = FrameAccessor.GetInt16Value(frame);
                    entries.Add(new SBASData.SVInfoEntry(prn, flags, udre, sys, serv, prCorrection, ionoCorrection));
                }

                // The local list is wrapped read-only and kept nowhere else, so the entries cannot
                // change after construction.
                SBASData solData = new SBASData(timeOfWeek, prnGeo, mode, system, service, new ReadOnlyCollection<SBASData.SVInfoEntry>(entries));

                Data = solData;
                MarkValid(frame.Timestamp);
            }
            catch (Exception ex)
            {
                Log.Instance<ReceivedData_UBX_NAV_SBAS>(this).Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// The bit values combine: a raw service byte 0x03 casts to Ranging | Corrections, and 0x00
        /// maps to None.
        /// </summary>
        [Flags]
        public enum Service : Byte
        {
            None = 0,
            Ranging = 1,
            Corrections = 2,
            Integrity = 4,
            TestMode = 8,
        }

        public class SBASData
        {
            public UInt32 TimeOfWeekMS { get; private set; }
            public Byte PRNGeo { get; private set; }
            public Byte Mode { get; private set; }
            public Byte System { get; private set; }
            public Byte Service { get; private set; }
            public ReadOnlyCollection<SVInfoEntry> SVInfoEntries { get; private set; }

            public SBASData(UInt32 timeOfWeekMS, Byte prnGeo, Byte mode, Byte system, Byte service, ReadOnlyCollection<SVInfoEntry> svInfoEntries)
            {
                this.TimeOfWeekMS = timeOfWeekMS;
                this.PRNGeo = prnGeo;
                this.Mode = mode;
                this.System = system;
                this.Service = service;
                this.SVInfoEntries = svInfoEntries;
            }

            public class SVInfoEntry
            {
                public Byte PRN { get; private set; }
                public Byte Flags { get; private set; }
                public Byte UDRE { get; private set; }
                public Byte System { get; private set; }
                public Byte Service { get; private set; }
                public Int16 PRCorrection { get; private set; }
                public Int16 IonoCorrection { get; private set; }

                public SVInfoEntry(Byte prn, Byte flags, Byte udre, Byte system, Byte service, Int16 prCorrection, Int16 ionoCorrection)
                {
                    PRN = prn;
                    Flags = flags;
                    UDRE = udre;
                    System = system;
                    Service = service;
                    PRCorrection = prCorrection;
                    IonoCorrection = ionoCorrection;
                }
            }
        }
    }
}
