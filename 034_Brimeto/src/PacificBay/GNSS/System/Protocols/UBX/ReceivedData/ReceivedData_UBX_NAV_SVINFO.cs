/*
 * Decodes a UBX NAV-SVINFO frame payload into an immutable SVInfoData record. The record holds a
 * time of week, a global flag byte and one ChannelDataEntry per receiver channel. The constructor
 * reads an 8-byte header and then channelCount 12-byte channel blocks through FrameAccessor, in
 * payload order, before setting Data and calling MarkValid with the frame timestamp. Any exception
 * is logged instead, leaving Data null and the object unmarked. The Flags and Quality enums name
 * the bits and states of the raw per-channel bytes that ChannelDataEntry keeps as Byte.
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
    internal sealed class ReceivedData_UBX_NAV_SVINFO : UBXReceivedDataBase
    {
        public SVInfoData Data { get; private set; }

        public ReceivedData_UBX_NAV_SVINFO(IUBXReceivedFrame frame)
            :base(frame, UBXReceivedDataID.NAV_SVINFO)
        {
            try
            {
                UInt32 timeOfWeek = FrameAccessor.GetUInt32Value(frame); // time of week
                // This sets how many channel blocks follow; 5 channels means 8 + 5 × 12 = 68
                // payload bytes are read.
                Byte channelCount = FrameAccessor.GetValue(frame); // Number of channels
                Byte globalFlags = FrameAccessor.GetValue(frame); // Chip HW generation
                // Reserved
                FrameAccessor.GetValue(frame);
                FrameAccessor.GetValue(frame);

                List<SVInfoData.ChannelDataEntry> entries = new List<SVInfoData.ChannelDataEntry>(channelCount);
                Byte channel = 0;
                Byte prn = 0;
                Byte flags = 0x00;
                Byte quality = 0x00;
                Byte cno = 0;
                Byte elevation = 0;
                Int16 azimuth = 0;
                Int32 residual = 0;
                // A Byte counter suffices because channelCount is a Byte; at 0 the loop is skipped
                // and an empty but still valid collection results.
                for (Byte i = 0; i < channelCount; i++)
                {
                    channel = FrameAccessor.GetValue(frame);
                    prn = FrameAccessor.GetValue(frame); 
                    flags = FrameAccessor.GetValue(frame);
                    quality = FrameAccessor.GetValue(frame); 
                    // The cno value read here is stored in the entry's SNR property.
                    cno = FrameAccessor.GetValue(frame); 
                    elevation = FrameAccessor.GetValue(frame); 
                    // Azimuth is read as a signed 16-bit value, while elevation comes from a
                    // single unsigned byte.
                    azimuth = FrameAccessor.GetInt16Value(frame); 
                    residual = FrameAccessor.GetInt32Value(frame); 
                    entries.Add(new SVInfoData.ChannelDataEntry(channel, prn, flags, quality, cno, elevation, azimuth, residual));
                }

                // The local list is wrapped read-only and not shared, so the channel entries are
                // fixed once built.
                SVInfoData satData = new SVInfoData(timeOfWeek, globalFlags, new ReadOnlyCollection<SVInfoData.ChannelDataEntry>(entries));

                Data = satData;
                MarkValid(frame.Timestamp);
            }
            catch (Exception ex)
            {
                Log.Instance<ReceivedData_UBX_NAV_SVINFO>(this).Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// The bits combine: a flags byte 0x0D reads as SVUsed | OrbitAvailable | OrbitEphemeris.
        /// </summary>
        [Flags]
        public enum Flags : byte
        {
            None = 0,
            SVUsed = 0x01,
            DGPSAvailable = 0x02,
            OrbitAvailable = 0x04,
            OrbitEphemeris = 0x08,
            Unhealthy = 0x10,
            OrbitAlmanac = 0x20,
            OrbitAOP = 0x40,
            CarrierSmoothedPR = 0x80,
        }

        /// <summary>
        /// This is not a flags enum: values 0 to 7 are distinct states. None and ChannelIdle both
        /// mean 0, and 5, 6 and 7 all denote code and carrier lock.
        /// </summary>
        public enum Quality : byte
        {
            None = 0x00,
            ChannelIdle = 0x00,
            ChannelSearching = 0x01,
            SignalAcquired = 0x02,
            UnusableSignalDetected = 0x03,
            CodeLockOnSignal = 0x04,
            CodeAndCarrierLocked1 = 0x05,
            CodeAndCarrierLocked2 = 0x06,
            CodeAndCarrierLocked3 = 0x07,
        }

        public class SVInfoData
        {
            public UInt32 TimeOfWeekMS { get; private set; }
            public Byte GlobalFlags { get; private set; }
            public ReadOnlyCollection<ChannelDataEntry> ChannelDataEntries { get; private set; }

            public SVInfoData(UInt32 timeofWeekMS, Byte globalFlags, ReadOnlyCollection<ChannelDataEntry> channelData)
            {
                TimeOfWeekMS = timeofWeekMS;
                GlobalFlags = globalFlags;
                ChannelDataEntries = channelData;
            }

            public class ChannelDataEntry
            {
                public Byte Channel { get; private set; }
                public Byte PRN { get; private set; }
                public Byte Flags { get; private set; }
                public Byte Quality { get; private set; }
                public Byte SNR { get; private set; }
                public Byte Elevation { get; private set; }
                public Int16 Azimuth { get; private set; }
                public Int32 PseudoRangeResidual { get; private set; }

                public ChannelDataEntry(Byte channel, Byte prn, Byte flags, Byte quality, Byte snr, Byte elevation, Int16 azimuth, Int32 pseudoRangeResidual)
                {
                    Channel = channel;
                    PRN = prn;
                    Flags = flags;
                    Quality = quality;
                    SNR = snr;
                    Elevation = elevation;
                    Azimuth = azimuth;
                    PseudoRangeResidual = pseudoRangeResidual;
                }
            }
        }
    }
}
