/*
 * Decodes a received UBX frame that lists tracking-channel limits for each system into a
 * GNSSConfigData object. The constructor reads a four-byte header whose last byte is an entry
 * count. It then reads that many eight-byte blocks in order, building one GNSSConfigDataEntry from
 * each and wrapping the list in a ReadOnlyCollection. On success Data is set and MarkValid records
 * the frame's timestamp. On any exception the error is logged and Data stays null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Brimeto.Logging;
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.Core.Framing;

namespace Brimeto.PacificBay.GNSS.System.Protocols.UBX.ReceivedData
{
    internal sealed class ReceivedData_UBX_CFG_GNSS : UBXReceivedDataBase
    {
        /// <summary>
        /// These are flag values for the per-entry signal word, but each entry stores that word as
        /// a raw uint Flags, so callers must cast or mask it themselves.
        /// </summary>
        [Flags]
        public enum Signals : int
        {
            None = 0x0000,
            GPS_L1CA = 0x00010000,
            SBAS_L1CA = 0x00010000,
            BeiDou_B1 = 0x00010000,
            QZSS_L1CA = 0x00010000,
            QZSS_L1SAIF = 0x01000000,
            GLONASS_L1 = 0x00010000
        }

        /// <summary>
        /// These are names for the system byte, which GNSSConfigDataEntry.System keeps raw. Cast
        /// that byte to this type to interpret it.
        /// </summary>
        public enum SystemType : byte
        {
            None = 0x00,
            GPS = 0x00,
            SBAS = 0x01,
            Galileo = 0x02,
            BeiDou = 0x03,
            IMES = 0x04,
            QZSS = 0x05,
            GLONASS = 0x06
        }

        public ReceivedData_UBX_CFG_GNSS(IUBXReceivedFrame frame)
            : base(frame, (UBXReceivedDataID)0x063E)
        {
            try
            {
                byte messageVersion = FrameAccessor.GetValue(frame);
                byte trackingChannelsAvailable = FrameAccessor.GetValue(frame);
                byte trackingChannelsToUse = FrameAccessor.GetValue(frame);
                // The count drives the loop below. A count of zero gives an empty collection, but
                // the object is still marked valid.
                byte numberOfEntries = FrameAccessor.GetValue(frame);

                List<GNSSConfigData.GNSSConfigDataEntry> dataEntries = new List<GNSSConfigData.GNSSConfigDataEntry>(numberOfEntries);

                byte systemID = 0;
                byte minTrackedChannels = 0;
                byte maxTrackedChannels = 0;
                uint signal = 0;

                // Both the counter and the count are bytes, so even a count of 255 ends the loop
                // when i reaches 255 without wrapping. For a count of 3 the loop reads 3 × 8 = 24
                // bytes after the 4 header bytes.
                for (byte i = 0; i < numberOfEntries; i++)
                {
                    systemID = FrameAccessor.GetValue(frame);
                    minTrackedChannels = FrameAccessor.GetValue(frame);
                    maxTrackedChannels = FrameAccessor.GetValue(frame);
                    // This byte must still be read so that the following uint lines up with the
                    // payload layout, and its value is dropped.
                    byte reserved = FrameAccessor.GetValue(frame);
                    signal = FrameAccessor.GetUInt32Value(frame);

                    dataEntries.Add(new GNSSConfigData.GNSSConfigDataEntry(systemID, minTrackedChannels, maxTrackedChannels, signal));
                }

                // ReadOnlyCollection wraps dataEntries without copying it. The list is local and
                // is not kept anywhere else, so the entries cannot be added to or removed
                // afterwards.
                GNSSConfigData data = new GNSSConfigData(messageVersion, trackingChannelsAvailable, trackingChannelsToUse, new ReadOnlyCollection<GNSSConfigData.GNSSConfigDataEntry>(dataEntries));
                Data = data;
                
                MarkValid(frame.Timestamp);
            }
            catch (Exception ex)
            {
                Log.Instance<ReceivedData_UBX_CFG_GNSS>(this).Error(ex.Message, ex);
            }
        }

        public GNSSConfigData Data { get; private set; }

        public class GNSSConfigData
        {
            public GNSSConfigData(byte messageVersion, byte trackingChannelsAvailable, byte trackingChannelsToUse, ReadOnlyCollection<GNSSConfigDataEntry> gnssConfigDataEntries)
            {
                MessageVersion = messageVersion;
                TrackingChannelsAvailable = trackingChannelsAvailable;
                TrackingChannelsToUse = trackingChannelsToUse;
                GNSSConfigDataEntries = gnssConfigDataEntries;
            }

            public byte MessageVersion { get; private set; }
            public byte TrackingChannelsAvailable { get; private set; }
            public byte TrackingChannelsToUse { get; private set; }
            public ReadOnlyCollection<GNSSConfigDataEntry> GNSSConfigDataEntries { get; private set; }

            /// <summary>
            /// Holds one block per system. System and Flags keep the raw values from the frame.
            /// </summary>
            public class GNSSConfigDataEntry
            {
                public GNSSConfigDataEntry(byte system, byte minTrackedChannels, byte maxTrackedChannels, uint flags)
                {
                    this.System = system;
                    MinTrackedChannels = minTrackedChannels;
                    MaxTrackedChannels = maxTrackedChannels;
                    Flags = flags;
                }

                public byte System { get; private set; }
                public byte MinTrackedChannels { get; private set; }
                public byte MaxTrackedChannels { get; private set; }
                public uint Flags { get; private set; }
            }
        }
    }
}
