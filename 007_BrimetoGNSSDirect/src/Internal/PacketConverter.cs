/*
 * Translates between the GNSS library's request, settings and status objects and the byte payloads
 * exchanged with the receiver. Outbound, each public ToPacket overload writes fields with
 * PacketFramer.Write into a MemoryStream, sometimes nesting streams to build length-prefixed or
 * bit-masked sub-blocks. It then hands the bytes and a packet ID to the private ToPacket(UInt16,
 * Byte[]), which frames them through PacketFramer.CreatePacket. Inbound, each To* parser walks a
 * payload with one Int32 index passed by ref through nested helpers, so every helper's read order
 * must match the sender's field order exactly. Wire codes are decoded through private Wire* enums
 * and explicit switches, and an unrecognised code becomes a fallback value and a warning logged by
 * AssertFail rather than an exception. Conversion failures are logged and rethrown unchanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using Brimeto.Logging;

namespace Brimeto.GNSSDirect.Internal
{
    /// <summary>
    /// Conversion functions to convert object to correction hardware wire
    /// </summary>
    internal class PacketConverter
    {
        #region ToPacket methods

        /// <summary>
        /// Packet IDs from both ID enums are widened to UInt16 and funnel into the private
        /// ToPacket(UInt16, Byte[]). This overload passes null data, for a system request that
        /// carries only its ID.
        /// </summary>
        public static Byte[] ToPacket(Brimeto.GNSSDirect.Internal.SystemPacketID id)
        {
            return ToPacket((UInt16)id, null);
        }

        /// <summary>
        /// Same path as the ID-only overload, but with a payload the caller has already serialised,
        /// as ToPacket(AuthorizationRequest) does.
        /// </summary>
        public static Byte[] ToPacket(Brimeto.GNSSDirect.Internal.SystemPacketID id, Byte[] data)
        {
            return ToPacket((UInt16)id, data);
        }

        /// <summary>
        /// GNSS-side counterpart of the system overloads. Every GNSS request built in this class
        /// ends up here with its serialised payload.
        /// </summary>
        public static Byte[] ToPacket(Brimeto.GNSSDirect.Internal.GNSSPacketID id, Byte[] data)
        {
            return ToPacket((UInt16)id, data);
        }

        /// <summary>
        /// ID-only GNSS request, sent with a null payload.
        /// </summary>
        public static Byte[] ToPacket(Brimeto.GNSSDirect.Internal.GNSSPacketID id)
        {
            return ToPacket((UInt16)id, null);
        }

        /// <summary>
        /// Serialises the authorization block and sends it under
        /// SystemPacketID.RequestAuthorization. CheckArgument rejects a null request before
        /// anything is written. A null AuthorizationInfo instead surfaces as a
        /// NullReferenceException, which the catch below logs and rethrows.
        /// </summary>
        public static Byte[] ToPacket(AuthorizationRequest dataObject)
        {
            CheckArgument(dataObject);
            try
            {
                // The stream only collects the payload; framing happens later in the private
                // ToPacket(UInt16, Byte[]). MemoryStream.ToArray copies the bytes out, so
                // disposing the stream at the end of the using block does not affect the returned
                // packet.
                using (MemoryStream stream = new MemoryStream())
                {
                    // Field order is fixed: application ID as the bytes from AppID.ToByteArray(),
                    // then AppName, then AuthorizationKey. Reordering these changes the wire
                    // layout.
                    PacketFramer.Write(stream, dataObject.AuthorizationInfo.AppID.ToByteArray());
                    PacketFramer.Write(stream, dataObject.AuthorizationInfo.AppName);
                    PacketFramer.Write(stream, dataObject.AuthorizationInfo.AuthorizationKey);

                    return ToPacket(Brimeto.GNSSDirect.Internal.SystemPacketID.RequestAuthorization, stream.ToArray());
                }
            }
            catch (Exception ex)
            {
                // The exception is logged here and rethrown with a bare throw, so callers still
                // see the original exception and stack trace. Every catch in this class follows
                // the same pattern.
                Brimeto.Logging.Log.Instance(typeof(PacketConverter)).Error(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// The connect payload is a single string, the ToString() text of the connection URI, sent
        /// as GNSSPacketID.ConnectRequest. A null request is rejected by CheckArgument first.
        /// </summary>
        public static byte[] ToPacket(ConnectRequest dataObject)
        {
            CheckArgument(dataObject);

            try
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    PacketFramer.Write(stream, dataObject.ConnectionUri.ToString());

                    return ToPacket(GNSSPacketID.ConnectRequest, stream.ToArray());
                }
            }
            catch (Exception ex)
            {
                Brimeto.Logging.Log.Instance(typeof(PacketConverter)).Error(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Builds a ConfigurationChangeRequest payload of two blocks, each preceded by its own
        /// one-byte length: receiver settings first, then realtime settings. Each length is cast to
        /// a single Byte, so each block must stay under 256 bytes. ToReceiverConfiguration skips
        /// from the first block to the second using exactly that length byte.
        /// </summary>
        public static byte[] ToPacket(ReceiverConfiguration dataObject)
        {
            try
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    // Starts at None, so a PositionFrequencyType value with no case below is sent
                    // as wire code 0.
                    PacketConverter.WirePositionFrequencyType wirePositionFrequency = PacketConverter.WirePositionFrequencyType.None;
                    PositionFrequencyType positionFrequency = dataObject.ReceiverSettings.PositionFrequency;
                    // Translates the public frequency enum to wire codes 0 to 4 by name rather
                    // than by numeric value. The reader in ToReceiverConfiguration casts the byte
                    // straight back instead of switching.
                    switch (positionFrequency)
                    {
                        case PositionFrequencyType.None:
                            wirePositionFrequency = PacketConverter.WirePositionFrequencyType.None;
                            break;
                        case PositionFrequencyType.OneHz:
                            wirePositionFrequency = PacketConverter.WirePositionFrequencyType.OneHz;
                            break;
                        case PositionFrequencyType.TwoHz:
                            wirePositionFrequency = PacketConverter.WirePositionFrequencyType.TwoHz;
                            break;
                        case PositionFrequencyType.FiveHz:
                            wirePositionFrequency = PacketConverter.WirePositionFrequencyType.FiveHz;
                            break;
                        case PositionFrequencyType.TenHz:
                            wirePositionFrequency = PacketConverter.WirePositionFrequencyType.TenHz;
                            break;

                    }

                    // Receiver settings block layout: one byte of wire frequency, the elevation
                    // mask, then one BitConverter byte for each constellation flag.
                    // ToReceiverConfiguration reads the mask back as a single byte.
                    using (MemoryStream streamReceiverSettings = new MemoryStream())
                    {
                        PacketFramer.Write(streamReceiverSettings, (Byte)wirePositionFrequency);
                        PacketFramer.Write(streamReceiverSettings, dataObject.ReceiverSettings.ElevationMask);
                        // BitConverter.GetBytes(bool) yields exactly one byte, 1 or 0. The flags
                        // go in the order GLONASS, Galileo, BeiDou, QZSS, which
                        // ToReceiverConfiguration reads with GetBool in the same order.
                        PacketFramer.Write(streamReceiverSettings, BitConverter.GetBytes(dataObject.ReceiverSettings.EnableGLONASS));
			            PacketFramer.Write(streamReceiverSettings, BitConverter.GetBytes(dataObject.ReceiverSettings.EnableGalileo));
			            PacketFramer.Write(streamReceiverSettings, BitConverter.GetBytes(dataObject.ReceiverSettings.EnableBeiDou));
			            PacketFramer.Write(streamReceiverSettings, BitConverter.GetBytes(dataObject.ReceiverSettings.EnableQZSS));

                        // The realtime block is built in its own stream first, so its length is
                        // known before anything is written to the outer payload.
                        using (MemoryStream streamRealtimeSettings = new MemoryStream())
                        {
                            // Fills streamRealtimeSettings through the Stream overload, which
                            // validates the realtime settings and can throw ArgumentNullException.
                            // In that case nothing has reached the outer stream yet.
                            ToPacket(streamRealtimeSettings, dataObject.RealtimeSettings);

                            // Outer payload layout is [settings length][settings][realtime
                            // length][realtime]. Example: a 6-byte settings block gives 0x06, then
                            // six bytes, then the realtime length byte at offset 7.
                            PacketFramer.Write(stream, (Byte) streamReceiverSettings.Length);
                            PacketFramer.Write(stream, streamReceiverSettings.ToArray());
                            PacketFramer.Write(stream, (Byte)streamRealtimeSettings.Length);
                            PacketFramer.Write(stream, streamRealtimeSettings.ToArray());

                            return ToPacket(GNSSPacketID.ConfigurationChangeRequest, stream.ToArray());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Brimeto.Logging.Log.Instance(typeof(PacketConverter)).Error(ex.Message, ex);
                throw;
            }
        }

        #region Receiver Settings

        #region Hardware Status

        /// <summary>
        /// The install-option payload is only OptionKey, sent as GNSSPacketID.InstallOptionRequest.
        /// </summary>
        public static byte[] ToPacket(InstallOptionRequest dataObject)
        {
            CheckArgument(dataObject);

            try
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    PacketFramer.Write(stream, dataObject.OptionKey);

                    return ToPacket(GNSSPacketID.InstallOptionRequest, stream.ToArray());
                }
            }
            catch (Exception ex)
            {
                Brimeto.Logging.Log.Instance(typeof(PacketConverter)).Error(ex.Message, ex);
                throw;
            }
        }

        #endregion

        #region NMEA Settings

        /// <summary>
        /// Serialises NMEA output settings as port, version and item-count bytes, followed by one
        /// type-and-interval pair per item.
        /// </summary>
        public static byte[] ToPacket(ApplyNMEAOutputSettingsRequest dataObject)
        {
            CheckArgument(dataObject);

            try
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    // The port goes through ToWireReceiverPort. A port whose class and index have
                    // no wire code, or a null port, is therefore sent as WireReceiverPort.None,
                    // byte 0.
                    PacketFramer.Write(stream, (Byte)ToWireReceiverPort(dataObject.Settings.Port));
                    // Version is written as its raw enum value cast to a byte.
                    PacketFramer.Write(stream, (Byte)dataObject.Settings.Version);
                    // The count is a single byte, so the list must hold at most 255 items for the
                    // count to match the number of pairs that follow.
                    PacketFramer.Write(stream, (Byte)dataObject.Settings.Items.Count);
                    
                    foreach (NMEAOutputSettingsItem item in dataObject.Settings.Items)
                    {
                        // Each item is a type byte (the raw enum value) followed by Interval in
                        // whatever width its PacketFramer.Write overload uses.
                        PacketFramer.Write(stream, (Byte) item.Type);
                        PacketFramer.Write(stream, item.Interval);
                    }

                    return ToPacket(GNSSPacketID.ApplyNMEAOutputSettingsRequest, stream.ToArray());
                }
            }
            catch (Exception ex)
            {
                Brimeto.Logging.Log.Instance(typeof(PacketConverter)).Error(ex.Message, ex);
                throw;
            }
        }

        #endregion

        #region Realtime Settings

        /// <summary>
        /// Writes the realtime block: a two-byte mask of which optional sub-blocks follow, the
        /// RTCSettings fields, then each flagged sub-block in the fixed order Internet, OmniSTAR,
        /// SBAS, ITRF epoch. ToRealtimeSettings reads the block back in that same order. The mask
        /// is derived from the chosen primary and backup sources and from whether ITRF epoch
        /// settings exist. A source whose settings object is missing throws ArgumentNullException
        /// before any byte is written to the stream.
        /// </summary>
        public static void ToPacket(Stream stream, RealtimeSettings dataObject)
        {
            try
            {
                // Worked example: Source OmniSTAR_and_Internet, BackupSource SBAS and non-null
                // ITRFEpochSettings give 0x0002 | 0x0004 | 0x0008 | 0x0010 = 0x001E.
                RealtimeSettingsMask realtimeSettingsMask = RealtimeSettingsMask.RealtimeSettingsMask_None;

                // Each source case first checks that the settings it will need exist, then sets
                // that source's bit. None adds nothing, and any other value throws
                // ArgumentException.
                switch (dataObject.RTCSettings.Source)
                {
                    case RTCSourceType.Internet:
                        if (dataObject.InternetSettings == null)
                        {
                            throw new ArgumentNullException("RTCSettings.Source == RTCSourceType.Internet but InternetSettings is null.");
                        }

                        realtimeSettingsMask |= RealtimeSettingsMask.RealtimeSettingsMask_Internet;

                        break;
                    case RTCSourceType.OmniSTAR:
                        if (dataObject.OmniSTARSettings == null)
                        {
                            throw new ArgumentNullException("RTCSettings.Source == RTCSourceType.OmniSTAR but OmniSTARSettings is null.");
                        }

                        realtimeSettingsMask |= RealtimeSettingsMask.RealtimeSettingsMask_OmniSTAR;

                        break;
                    // The combined source needs both the Internet and OmniSTAR settings and sets
                    // both bits, so both blocks follow the RTC fields.
                    case RTCSourceType.OmniSTAR_and_Internet:
                        if (dataObject.InternetSettings == null)
                        {
                            throw new ArgumentNullException("RTCSettings.Source == RTCSourceType.OmniSTAR_and_Internet but InternetSettings is null.");
                        }

                        if (dataObject.OmniSTARSettings == null)
                        {
                            throw new ArgumentNullException("RTCSettings.Source == RTCSourceType.OmniSTAR_and_Internet but OmniSTARSettings is null.");
                        }
                        
                        realtimeSettingsMask |= (RealtimeSettingsMask.RealtimeSettingsMask_Internet | RealtimeSettingsMask.RealtimeSettingsMask_OmniSTAR);

                        break;
                    case RTCSourceType.SBAS:
                        if (dataObject.SBASSettings == null)
                        {
                            throw new ArgumentNullException("RTCSettings.Source == RTCSourceType.SBAS but SBASSettings is null.");
                        }

                        realtimeSettingsMask |= RealtimeSettingsMask.RealtimeSettingsMask_SBAS;

                        break;
                    case RTCSourceType.None:
                        break;
                    default:
                        throw new ArgumentException("Invalid RTCSettings.Source selected.");
                }

                // The backup source is ORed into the same mask. SBAS chosen as both primary and
                // backup still sets only one bit, so the SBAS block is written once.
                switch (dataObject.RTCSettings.BackupSource)
                {
                    case RTCBackupSourceType.SBAS:
                        {
                            if (dataObject.SBASSettings == null)
                            {
                                throw new ArgumentNullException("RTCSettings.Source == RTCSourceType.SBAS but SBASSettings is null.");
                            }

                            realtimeSettingsMask |= RealtimeSettingsMask.RealtimeSettingsMask_SBAS;

                            break;
                        }
                    case RTCBackupSourceType.None:
                        {
                            break;
                        }
                    // Only SBAS and None are accepted as backup sources; any other value throws
                    // before the mask is written.
                    default:
                        {
                            throw new ArgumentException("Invalid RTCSettings.BackupSource selected.");
                        }
                }

                // ITRF epoch data does not depend on either source: it is flagged and written
                // whenever the object is present.
                if (dataObject.ITRFEpochSettings != null)
                {
                    realtimeSettingsMask |= RealtimeSettingsMask.RealtimeSettingsMask_ITRFEpoch;
                }

                // The mask goes out as two BitConverter bytes, in the machine's byte order, and is
                // read back with GetUInt16 in ToRealtimeSettings.
                PacketFramer.Write(stream, BitConverter.GetBytes((UInt16)realtimeSettingsMask));

                // The RTC fields are written right after the mask and always present, because the
                // reader decodes them before it looks at any flagged block.
                ToPacket(stream, dataObject.RTCSettings);

                // Each sub-block is gated by the mask rather than by its own null check, so the
                // bytes written always agree with the mask sent ahead of them.
                if ((realtimeSettingsMask & RealtimeSettingsMask.RealtimeSettingsMask_Internet) == RealtimeSettingsMask.RealtimeSettingsMask_Internet)
                {
                    ToPacket(stream, dataObject.InternetSettings);
                }

                if ((realtimeSettingsMask & RealtimeSettingsMask.RealtimeSettingsMask_OmniSTAR) == RealtimeSettingsMask.RealtimeSettingsMask_OmniSTAR)
                {
                    ToPacket(stream, dataObject.OmniSTARSettings);
                }

                if ((realtimeSettingsMask & RealtimeSettingsMask.RealtimeSettingsMask_SBAS) == RealtimeSettingsMask.RealtimeSettingsMask_SBAS)
                {
                    ToPacket(stream, dataObject.SBASSettings);
                }

                if ((realtimeSettingsMask & RealtimeSettingsMask.RealtimeSettingsMask_ITRFEpoch) == RealtimeSettingsMask.RealtimeSettingsMask_ITRFEpoch)
                {
                    ToPacket(stream, dataObject.ITRFEpochSettings);
                }
            }
            catch (Exception ex)
            {
                Brimeto.Logging.Log.Instance(typeof(PacketConverter)).Error(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Bit values for the realtime block header. ToPacket(Stream, RealtimeSettings) combines
        /// them with OR, and ToRealtimeSettings tests them with AND.
        /// </summary>
        [Flags]
        private enum RealtimeSettingsMask : ushort
        {
            RealtimeSettingsMask_None =                                                         0x0000,
            RealtimeSettingsMask_Internet =                                                     0x0002,
            RealtimeSettingsMask_OmniSTAR =                                                     0x0004,
            RealtimeSettingsMask_SBAS =                                                         0x0008,
            RealtimeSettingsMask_ITRFEpoch =                                                    0x0010,
        };

        /// <summary>
        /// Writes four bytes: Source and BackupSource as raw enum bytes, then AntennaType as a
        /// two-byte UInt16. ToRTCSettings decodes the source bytes with fixed codes (source 0 to 5,
        /// backup 0 to 2), so the public enums' numeric values are what travel here. CheckArguments
        /// throws for a null stream or settings object before the try block is entered.
        /// </summary>
        public static void ToPacket(Stream stream, RTCSettings dataObject)
        {
            CheckArguments(stream, dataObject);

            try
            {
                if (dataObject == null)
                {
                    throw new ArgumentNullException("RTCSettings cannot be null.");
                }

                PacketFramer.Write(stream, (Byte)dataObject.Source);
                PacketFramer.Write(stream, (Byte)dataObject.BackupSource);
                PacketFramer.Write(stream, BitConverter.GetBytes((UInt16)dataObject.AntennaType));
            }
            catch (Exception ex)
            {
                Brimeto.Logging.Log.Instance(typeof(PacketConverter)).Error(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Writes the server type and source base as raw enum bytes, then a tail that depends on
        /// the server type. ToInternetSettings reads that tail with the same switch on server type,
        /// so the two switches must stay in step.
        /// </summary>
        public static void ToPacket(Stream stream, RTCSettingsInternet dataObject)
        {
            try
            {
                if (dataObject == null)
                {
                    throw new ArgumentNullException("RTCSettingsInternet cannot be null.");
                }

                PacketFramer.Write(stream, (Byte)dataObject.Server);
                PacketFramer.Write(stream, (Byte)dataObject.SourceBase);

                // Tail per server type: NTRIP writes the Uri string followed by the NTRIP
                // credential block; Direct writes only the Uri string; RTX writes one string; None
                // writes nothing more. Any other value throws ArgumentException after the two
                // header bytes are already in the stream.
                switch (dataObject.Server)
                {
                    case InternetServerType.NTRIP:
                        {
                            if (dataObject.Uri == null)
                            {
                                throw new ArgumentNullException("RTCSettingsInternet.Uri cannot be null.");
                            }

                            if (dataObject.NTRIPSettings == null)
                            {
                                throw new ArgumentNullException("RTCSettingsInternet.NTRIPSettings cannot be null.");
                            }

                            // The Uri travels as text, and the reader parses it back with new
                            // Uri(...).
                            PacketFramer.Write(stream, dataObject.Uri.ToString());

                            ToPacket(stream, dataObject.NTRIPSettings);

                            break;
                        }
                    case InternetServerType.Direct:
                        {
                            if (dataObject.Uri == null)
                            {
                                throw new ArgumentNullException("RTCSettingsInternet.Uri cannot be null.");
                            }

                            PacketFramer.Write(stream, dataObject.Uri.ToString());

                            break;
                        }
                    case InternetServerType.RTX:
                        {
                            // RTX carries no Uri. Its single string is NTRIPSettings.SourceDetails
                            // when present, otherwise an empty string, so the reader's GetString
                            // always has a field to consume.
                            if (dataObject.NTRIPSettings != null)
                            { 
                                PacketFramer.Write(stream, dataObject.NTRIPSettings.SourceDetails);
                            }
                            else
                            {
                                PacketFramer.Write(stream, "");
                            }

                            break;
                        }
                    case InternetServerType.None:
                        {
                            break;
                        }
                    default:
                        {
                            throw new ArgumentException("Invalid RTCSettingsInternet.Server selected.");
                        }
                }
            }
            catch (Exception ex)
            {
                Brimeto.Logging.Log.Instance(typeof(PacketConverter)).Error(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Writes three strings in the order SourceDetails, Username, Password, which is the order
        /// ToNTRIPSettings reads them. Only SourceDetails is required to be non-null; Username and
        /// Password go to PacketFramer.Write as they are.
        /// </summary>
        public static void ToPacket(Stream stream, SettingsNTRIP dataObject)
        {
            try
            {
                if (dataObject == null)
                {
                    throw new ArgumentNullException("RTCSettingsInternet.NTRIPSettings cannot be null.");
                }

                if (dataObject.SourceDetails == null)
                {
                    throw new ArgumentNullException("RTCSettingsInternet.SourceDetails cannot be null.");
                }

                PacketFramer.Write(stream, dataObject.SourceDetails.ToString());
                PacketFramer.Write(stream, dataObject.Username);
                PacketFramer.Write(stream, dataObject.Password);
            }
            catch (Exception ex)
            {
                Brimeto.Logging.Log.Instance(typeof(PacketConverter)).Error(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Eight bytes in order: service byte, satellite byte, FrequencyHz as four bytes and
        /// DataRate as two bytes. This matches the read order in ToOmniSTARSettings.
        /// </summary>
        public static void ToPacket(Stream stream, RTCSettingsOmniSTAR dataObject)
        {
            try
            {
                if (dataObject == null)
                {
                    throw new ArgumentNullException("RTCSettingsOmniSTAR cannot be null.");
                }

                // Service and satellite go out as raw enum values. ToOmniSTARSettings maps them
                // back through WireOmniSTARServiceType and WireOmniSTARSatelliteType, so those
                // enums must share the numeric codes.
                PacketFramer.Write(stream, (Byte)dataObject.Service);
                PacketFramer.Write(stream, (Byte)dataObject.Satellite);
                PacketFramer.Write(stream, BitConverter.GetBytes((UInt32)dataObject.FrequencyHz));
                PacketFramer.Write(stream, BitConverter.GetBytes((UInt16)dataObject.DataRate));
            }
            catch (Exception ex)
            {
                Brimeto.Logging.Log.Instance(typeof(PacketConverter)).Error(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// The SBAS block is one BitConverter byte for AllowTestMode, read back with GetBool by
        /// ToSBASSettings.
        /// </summary>
        public static void ToPacket(Stream stream, RTCSettingsSBAS dataObject)
        {
            try
            {
                if (dataObject == null)
                {
                    throw new ArgumentNullException("RTCSettingsSBAS cannot be null.");
                }

                PacketFramer.Write(stream, BitConverter.GetBytes(dataObject.AllowTestMode));
            }
            catch (Exception ex)
            {
                Brimeto.Logging.Log.Instance(typeof(PacketConverter)).Error(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Six bytes in order: FrameFlag byte, Epoch as a signed two-byte Int16, TectonicPlate
        /// byte, ApplyFlag as a two-byte UInt16. ToRTCSettingsITRFEpoch reads them in the same
        /// order.
        /// </summary>
        public static void ToPacket(Stream stream, RTCSettingsITRFEpoch dataObject)
        {
            try
            {
                if (dataObject == null)
                {
                    throw new ArgumentNullException("RTCSettingsITRFEpoch cannot be null.");
                }

                PacketFramer.Write(stream, (Byte)dataObject.FrameFlag);
                PacketFramer.Write(stream, BitConverter.GetBytes((Int16)dataObject.Epoch));
                PacketFramer.Write(stream, (Byte)dataObject.TectonicPlate);
                PacketFramer.Write(stream, BitConverter.GetBytes((UInt16)dataObject.ApplyFlag));
            }
            catch (Exception ex)
            {
                Brimeto.Logging.Log.Instance(typeof(PacketConverter)).Error(ex.Message, ex);
                throw;
            }
        }

        #endregion

        #endregion ReceiverSettings

        #region ToPacket helpers

        /// <summary>
        /// Reads one byte at frameIndex and maps it through WireReceiverOperationType. An
        /// unrecognised code becomes ReceiverOperationType.None and is logged as a warning rather
        /// than thrown. ToOperationOccurring and ToOperationOccurred both call this first and keep
        /// reading from the advanced index.
        /// </summary>
        public static ReceiverOperationType ToOperationType(Byte[] data, ref int frameIndex)
        {
            try
            {
                ReceiverOperationType operationType;
                Byte tempOperationType = PacketFramer.GetByte(data, ref frameIndex);

                switch ((PacketConverter.WireReceiverOperationType)tempOperationType)
                {
                    case WireReceiverOperationType.None:
                        operationType = ReceiverOperationType.None;
                        break;
                    case WireReceiverOperationType.InstallOption:
                        operationType = ReceiverOperationType.InstallOption;
                        break;
                    case WireReceiverOperationType.Reset:
                        operationType = ReceiverOperationType.Reset;
                        break;
                    case WireReceiverOperationType.PowerDown:
                        operationType = ReceiverOperationType.PowerDown;
                        break;
                    case WireReceiverOperationType.NMEAOutputApplied:
                        operationType = ReceiverOperationType.NMEAOutputApplied;
                        break;
                    default:
                        operationType = ReceiverOperationType.None;
                        AssertFail("Unknown Operation Type", "Received Operation Type: {0}", tempOperationType);
                        break;
                }
                return operationType;
            }
            catch (Exception ex)
            {
                // This catch logs a fixed message instead of ex.Message, but still rethrows the
                // original exception.
                Brimeto.Logging.Log.Instance<PacketConverter>().Error("Failed to parse operation type", ex);
                throw;
            }
        }

        #endregion ToPacket helpers

        #endregion ToPacket methods

        #region ToResponse methods

        /// <summary>
        /// The response payload's first byte is the result code: 0 not authorised, 1 authorised, 2
        /// client too old. Any other value is treated as NotAuthorised and logged, so an unknown
        /// code never yields Authorised. Bytes after the first are not read.
        /// </summary>
        public static AuthorizationResponse ToAuthorizationResponse(byte[] data)
        {
            CheckArgument(data);
            try
            {
                int index = 0;

                Byte tempType = PacketFramer.GetByte(data, ref index);
                AuthorizationResponse.ResponseType type;
                switch (tempType)
                {
                    case 0:
                        type = AuthorizationResponse.ResponseType.NotAuthorised;
                        break;
                    case 1:
                        type = AuthorizationResponse.ResponseType.Authorised;
                        break;
                    case 2:
                        type = AuthorizationResponse.ResponseType.ClientTooOld;
                        break;
                    default:
                        type = AuthorizationResponse.ResponseType.NotAuthorised;
                        AssertFail("Unknown AuthorizationResponseType", "Received {0} as the authorization response", tempType);
                        break;
                }

                return new AuthorizationResponse(type);
            }
            catch (Exception ex)
            {
                Brimeto.Logging.Log.Instance(typeof(PacketConverter)).Error(ex.Message, ex);
                throw;
            }
        }

        #region Receiver Configuration

        /// <summary>
        /// Decodes the connected payload strictly in order: identity fields, an optional alpha/beta
        /// firmware version, fourteen capability flags, a counted port list, then two more
        /// capability flags. Every field is read from the same index, so adding, removing or
        /// reordering any read here shifts all the fields after it.
        /// </summary>
        public static ConnectedResponse ToConnected(Byte[] data)
        {
            CheckArgument(data);
            try
            {
                int index = 0;

                ReceiverInfo receiverInfo = new ReceiverInfo();
                ReceiverCapabilities receiverCapabilities = new ReceiverCapabilities();

                // Identity comes first: DeviceID string, ReceiverID as UInt16, SerialID string,
                // then the product version string, which VersionInfo parses.
                receiverInfo.DeviceID = PacketFramer.GetString(data, ref index);
                receiverInfo.ReceiverID = PacketFramer.GetUInt16(data, ref index);
                receiverInfo.SerialID = PacketFramer.GetString(data, ref index);
                receiverInfo.ProductVersion = new VersionInfo(PacketFramer.GetString(data, ref index));

                // An empty or null version string means AlphaBetaFirmware is false and
                // AlphaBetaVersion is left unset. Any non-empty text is parsed into a VersionInfo.
                String tempVersion = PacketFramer.GetString(data, ref index);
                receiverInfo.AlphaBetaFirmware = !String.IsNullOrEmpty(tempVersion);
                if (receiverInfo.AlphaBetaFirmware)
                {
                    receiverInfo.AlphaBetaVersion = new VersionInfo(tempVersion);                  
                }

                // Each capability is a single GetBool read, and the fourteen are read in this
                // exact order.
                receiverCapabilities.PowerLevelCapable = PacketFramer.GetBool(data, ref index);
                receiverCapabilities.HasInternalAntenna = PacketFramer.GetBool(data, ref index);
                receiverCapabilities.HasExternalAntenna = PacketFramer.GetBool(data, ref index);
                receiverCapabilities.MultiHzPositionsCapable = PacketFramer.GetBool(data, ref index);
                receiverCapabilities.RTXCapable = PacketFramer.GetBool(data, ref index);
                receiverCapabilities.RTXSatelliteCapable = PacketFramer.GetBool(data, ref index);
                receiverCapabilities.InternetRealtimeCapable = PacketFramer.GetBool(data, ref index);
                receiverCapabilities.RTXInternetCapable = PacketFramer.GetBool(data, ref index);
                receiverCapabilities.NTRIPInternetCapable = PacketFramer.GetBool(data, ref index);
                receiverCapabilities.DirectInternetCapable = PacketFramer.GetBool(data, ref index);
                receiverCapabilities.RTXSatelliteSettingsCapable = PacketFramer.GetBool(data, ref index);
                receiverCapabilities.DualRTXCapable = PacketFramer.GetBool(data, ref index);
                receiverCapabilities.ConfigurationCapable = PacketFramer.GetBool(data, ref index);
                receiverCapabilities.InstallOptionCapable = PacketFramer.GetBool(data, ref index);

                // Port list: one count byte, then for each port a wire ID byte and a four-byte
                // capability mask. Example: count 2 followed by (1, 0x00000003) and (20,
                // 0x00000001) yields serial port 0 with Connected and NMEAOutput, and USB port 0
                // with Connected.
                Byte tempReceiverPorts = PacketFramer.GetByte(data, ref index);
                List<ReceiverPort> receiverPorts = new List<ReceiverPort>((int)tempReceiverPorts);

                ReceiverPort receiverPort = null;
                for (int id = 0; id < tempReceiverPorts; id++)
                {
                    Byte wireReceiverPort = PacketFramer.GetByte(data, ref index);
                    UInt32 wireReceiverPortCapabilities = PacketFramer.GetUInt32(data, ref index);

                    // FromWireReceiverPort returns null for an ID it has no case for, and that
                    // null still goes into the list. The loop reads exactly the counted entries,
                    // which keeps the two trailing flags aligned.
                    receiverPort = FromWireReceiverPort(
                        (PacketConverter.WireReceiverPort) wireReceiverPort,
                        (PacketConverter.WireReceiverPortCapabilities) wireReceiverPortCapabilities);

                    receiverPorts.Add(receiverPort);
                }
                // Wrapped as read-only before it is stored, so callers cannot change the port
                // list.
                receiverCapabilities.ReceiverPorts = new ReadOnlyCollection<ReceiverPort>(receiverPorts);

                // These two flags come after the variable-length port list, so they are located
                // correctly only if the port count was right.
                receiverCapabilities.NMEAPortConfigCapable = PacketFramer.GetBool(data, ref index);
                receiverCapabilities.SystemConfigCapable = PacketFramer.GetBool(data, ref index);

                return new ConnectedResponse(new ReceiverDetails(receiverInfo, receiverCapabilities));
            }
            catch (Exception ex)
            {
                Brimeto.Logging.Log.Instance(typeof(PacketConverter)).Error(ex.Message, ex);
                throw;
            }
        }       

        /// <summary>
        /// Maps the single reason byte through WireDisconnectedReason, codes 0 to 5. An unknown
        /// code yields DisconnectedReason.Unknown and a logged warning.
        /// </summary>
        public static ReceiverDisconnect ToReceiverDisconnect(Byte[] data)
        {
            CheckArgument(data);
            try
            {
                int index = 0;

                DisconnectedReason reason = DisconnectedReason.Unknown;
                Byte tempType = PacketFramer.GetByte(data, ref index);
                switch ((PacketConverter.WireDisconnectedReason)tempType)
                {
                    case PacketConverter.WireDisconnectedReason.Unknown:
                        reason = DisconnectedReason.Unknown;
                        break;
                    case PacketConverter.WireDisconnectedReason.Normal:
                        reason = DisconnectedReason.Normal;
                        break;
                    case PacketConverter.WireDisconnectedReason.TimeoutOccurred:
                        reason = DisconnectedReason.TimeoutOccurred;
                        break;
                    case PacketConverter.WireDisconnectedReason.ReceiverReset:
                        reason = DisconnectedReason.ReceiverReset;
                        break;
                    case PacketConverter.WireDisconnectedReason.ReceiverPowerDown:
                        reason = DisconnectedReason.ReceiverPowerDown;
                        break;
                    case PacketConverter.WireDisconnectedReason.NMEAOutputApplied:
                        reason = DisconnectedReason.NMEAOutputApplied;
                        break;
                    default:
                        reason = DisconnectedReason.Unknown;
                        AssertFail("Unknown DisconnectReason", "Received {0} as the disconnect reason", tempType);
                        break;
                }

                return new ReceiverDisconnect(reason);
            }
            catch (Exception ex)
            {
                Brimeto.Logging.Log.Instance(typeof(PacketConverter)).Error(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Maps the single reason byte through WireConnectFailedReason, codes 0 to 4. An unknown
        /// code yields ConnectFailedReason.Unknown and a logged warning.
        /// </summary>
        public static ReceiverConnectFailed ToReceiverConnectFailed(Byte[] data)
        {
            CheckArgument(data);
            try
            {
                int index = 0;

                ConnectFailedReason reason = ConnectFailedReason.Unknown;
                Byte tempType = PacketFramer.GetByte(data, ref index);
                switch ((PacketConverter.WireConnectFailedReason)tempType)
                {
                    case PacketConverter.WireConnectFailedReason.Unknown:
                        reason = ConnectFailedReason.Unknown;
                        break;
                    case PacketConverter.WireConnectFailedReason.FailedToOpen:
                        reason = ConnectFailedReason.FailedToOpen;
                        break;
                    case PacketConverter.WireConnectFailedReason.FailedToConnect:
                        reason = ConnectFailedReason.FailedToConnect;
                        break;
                    case PacketConverter.WireConnectFailedReason.TimeoutOccurred:
                        reason = ConnectFailedReason.TimeoutOccurred;
                        break;
                    case PacketConverter.WireConnectFailedReason.BadUri:
                        reason = ConnectFailedReason.BadUri;
                        break;
                    default:
                        reason = ConnectFailedReason.Unknown;
                        AssertFail("Unknown ConnectFailedReason", "Received {0} as the connect failed reason", tempType);
                        break;
                }

                return new ReceiverConnectFailed(reason);
            }
            catch (Exception ex)
            {
                Brimeto.Logging.Log.Instance(typeof(PacketConverter)).Error(ex.Message, ex);
                throw;
            }
        }

        #endregion Receiver Configuration

        #region Receiver Settings


        /// <summary>
        /// Reverses ToPacket(ReceiverConfiguration). It reads the receiver settings block, then
        /// jumps to the end of that block using its length byte rather than counting the fields it
        /// read, so any extra trailing bytes in the block are skipped. The realtime length byte is
        /// read and ignored, and ToRealtimeSettings parses the realtime block from the index that
        /// follows it.
        /// </summary>
        public static ReceiverConfiguration ToReceiverConfiguration(Byte[] data)
        {
            CheckArgument(data);
            try
            {
                Int32 index = 0;
                // The block starts at offset 1, after its length byte, so it ends at length + 1,
                // where the realtime length byte sits. Example: a length of 6 covers offsets 1 to
                // 6, and the index becomes 7.
                Int32 configurationSettingsLength = PacketFramer.GetByte(data, ref index) + 1; // Offset by the index
                
                Byte wirePositionFrequency = PacketFramer.GetByte(data, ref index);
                // The elevation mask is read back as a single byte.
                Byte wireElevationMask = PacketFramer.GetByte(data, ref index);
                Boolean enableGLONASS = PacketFramer.GetBool(data, ref index);
                Boolean enableGalileo = PacketFramer.GetBool(data, ref index);
                Boolean enableBeiDou = PacketFramer.GetBool(data, ref index);
                Boolean enableQZSS = PacketFramer.GetBool(data, ref index);

                // Resets the index to the block end computed above, discarding however far the
                // field reads advanced.
                index = configurationSettingsLength;

                Byte wireRealtimeSettingsLength = PacketFramer.GetByte(data, ref index); // Skip real time length, not used
                // PositionFrequency is cast straight from the wire byte, so it relies on
                // PositionFrequencyType sharing the wire codes 0 to 4 that the writer maps by
                // name. RealtimeSettings is evaluated after the settings fields, starting just
                // past the realtime length byte.
                return new ReceiverConfiguration()
                           {
                               ReceiverSettings = new ReceiverSettings()
                                                      {
                                                          PositionFrequency = (PositionFrequencyType)wirePositionFrequency,
                                                          ElevationMask = wireElevationMask,
                                                          EnableGLONASS = enableGLONASS,
                                                          EnableGalileo = enableGalileo,
                                                          EnableBeiDou = enableBeiDou,
                                                          EnableQZSS = enableQZSS
                                                      },
                               RealtimeSettings = ToRealtimeSettings(data, ref index)
                           };
            }
            catch (Exception ex)
            {
                Brimeto.Logging.Log.Instance(typeof(PacketConverter)).Error(ex.Message, ex);
                throw;
            }
        }

        #endregion

        #region Realtime Settings

        /// <summary>
        /// Reads the realtime block: a UInt16 mask, the RTC fields, then every sub-block whose bit
        /// is set, in the order Internet, OmniSTAR, SBAS, ITRF epoch. Every flagged block is read
        /// before deciding whether to keep it, so frameIndex always ends after the whole block.
        /// Only sub-blocks used by the primary or backup source are assigned to the result, while
        /// ITRF epoch settings are always assigned, null when absent.
        /// </summary>
        public static RealtimeSettings ToRealtimeSettings(Byte[] data, ref Int32 frameIndex)
        {
            CheckArgument(data);
            try
            {
                // The mask has to be decoded first because it alone says which optional blocks
                // follow the RTC fields.
                RealtimeSettingsMask realtimeSettingsMask = (RealtimeSettingsMask) PacketFramer.GetUInt16(data, ref frameIndex); 
                RTCSettings rtcSettings = ToRTCSettings(data, ref frameIndex); 
                        
                RTCSettingsInternet internetSettings = null;
                    
                // Reading a flagged block even when the source will not use it is what keeps the
                // index aligned for the blocks after it.
                if (RealtimeSettingsMask.RealtimeSettingsMask_Internet == (RealtimeSettingsMask.RealtimeSettingsMask_Internet & realtimeSettingsMask))
                {
                    internetSettings = ToInternetSettings(data, ref frameIndex);
                }
                        
                RTCSettingsOmniSTAR omniSTARSettings = null;

                if (RealtimeSettingsMask.RealtimeSettingsMask_OmniSTAR == (RealtimeSettingsMask.RealtimeSettingsMask_OmniSTAR & realtimeSettingsMask))
                {
                    omniSTARSettings = ToOmniSTARSettings(data, ref frameIndex);
                }

                RTCSettingsSBAS sbasSettings = null;

                if (RealtimeSettingsMask.RealtimeSettingsMask_SBAS == (RealtimeSettingsMask.RealtimeSettingsMask_SBAS & realtimeSettingsMask))
                {
                    sbasSettings = ToSBASSettings(data, ref frameIndex);
                }
                        
                RTCSettingsITRFEpoch itrfEpochSettings = null;

                if (RealtimeSettingsMask.RealtimeSettingsMask_ITRFEpoch == (RealtimeSettingsMask.RealtimeSettingsMask_ITRFEpoch & realtimeSettingsMask))
                {
                    itrfEpochSettings = ToRTCSettingsITRFEpoch(data, ref frameIndex);
                }


                RealtimeSettings realtimeSettings = new RealtimeSettings();
                // Example: mask 0x000A (Internet and SBAS) with Source SBAS and BackupSource None
                // reads both blocks, but keeps only SBASSettings; InternetSettings stays unset. A
                // source value with no case here assigns nothing.
                switch (rtcSettings.Source)
                {
                    case RTCSourceType.Internet:
                        {
                            if (RealtimeSettingsMask.RealtimeSettingsMask_Internet == (RealtimeSettingsMask.RealtimeSettingsMask_Internet & realtimeSettingsMask))
                            {
                                realtimeSettings.InternetSettings = internetSettings;
                            }
                            break;
                        }
                    case RTCSourceType.OmniSTAR:
                        {
                            if (RealtimeSettingsMask.RealtimeSettingsMask_OmniSTAR == (RealtimeSettingsMask.RealtimeSettingsMask_OmniSTAR & realtimeSettingsMask))
                            {
                                realtimeSettings.OmniSTARSettings = omniSTARSettings; 
                            }

                            break;
                        }
                    case RTCSourceType.OmniSTAR_and_Internet:
                        {
                            if (RealtimeSettingsMask.RealtimeSettingsMask_Internet == (RealtimeSettingsMask.RealtimeSettingsMask_Internet & realtimeSettingsMask))
                            {
                                realtimeSettings.InternetSettings = internetSettings; 
                            }

                            if (RealtimeSettingsMask.RealtimeSettingsMask_OmniSTAR == (RealtimeSettingsMask.RealtimeSettingsMask_OmniSTAR & realtimeSettingsMask))
                            {
                                realtimeSettings.OmniSTARSettings = omniSTARSettings;
                            }
                       
                            break;
                        }
                    case RTCSourceType.SBAS:
                        {
                            if (RealtimeSettingsMask.RealtimeSettingsMask_SBAS == (RealtimeSettingsMask.RealtimeSettingsMask_SBAS & realtimeSettingsMask))
                            {
                                realtimeSettings.SBASSettings = sbasSettings; 
                            }

                            break;
                        }
                    case RTCSourceType.None:
                        {
                            break;
                        }
                    case RTCSourceType.Unknown:
                        {
                            break;
                        }
                }

                // The backup switch may assign SBASSettings again. It is the same object the SBAS
                // primary would get, so the result does not change.
                switch (rtcSettings.BackupSource)
                {
                    case RTCBackupSourceType.SBAS:
                        {
                            if (RealtimeSettingsMask.RealtimeSettingsMask_SBAS == (RealtimeSettingsMask.RealtimeSettingsMask_SBAS & realtimeSettingsMask))
                            {
                                realtimeSettings.SBASSettings = sbasSettings;
                            }

                            break;
                        }
                    case RTCBackupSourceType.None:
                        {
                            break;
                        }
                    case RTCBackupSourceType.Unknown:
                        {
                            break;
                        }
                }

                // ITRF epoch settings do not depend on the sources and are copied as read, null
                // when the bit was clear.
                realtimeSettings.ITRFEpochSettings = itrfEpochSettings;
                // Copies the decoded source fields into the RTCSettings that the new
                // RealtimeSettings exposes, instead of replacing it with rtcSettings. This relies
                // on that property being non-null after construction.
                realtimeSettings.RTCSettings.Source = rtcSettings.Source;
                realtimeSettings.RTCSettings.BackupSource = rtcSettings.BackupSource;
                realtimeSettings.RTCSettings.AntennaType = rtcSettings.AntennaType;

                return realtimeSettings;
            }
            catch (Exception ex)
            {
                Brimeto.Logging.Log.Instance(typeof(PacketConverter)).Error(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Reads the two source bytes and the antenna type. Anything outside the listed source and
        /// backup codes becomes Unknown with a logged warning, and the antenna type is still read,
        /// so the index stays aligned for the caller.
        /// </summary>
        public static RTCSettings ToRTCSettings(Byte[] data, ref Int32 frameIndex)
        {
            CheckArgument(data);
            try
            {
                RTCSettings rtcSettings = new RTCSettings();

                Byte wireSource = PacketFramer.GetByte(data, ref frameIndex);
                // Source codes: 0 None, 1 Unknown, 2 Internet, 3 OmniSTAR, 4 SBAS, 5
                // OmniSTAR_and_Internet. These are the bytes ToPacket(Stream, RTCSettings) writes
                // from the raw enum value.
                switch (wireSource)
                {
                    case 0:
                        {
                            rtcSettings.Source = RTCSourceType.None;
                            break;
                        }
                    case 1:
                        {
                            rtcSettings.Source = RTCSourceType.Unknown;
                            break;
                        }
                    case 2:
                        {
                            rtcSettings.Source = RTCSourceType.Internet;
                            break;
                        }
                    case 3:
                        {
                            rtcSettings.Source = RTCSourceType.OmniSTAR;
                            break;
                        }
                    case 4:
                        {
                            rtcSettings.Source = RTCSourceType.SBAS;
                            break;
                        }
                    case 5:
                        {
                            rtcSettings.Source = RTCSourceType.OmniSTAR_and_Internet;
                            break;
                        }
                    default:
                        {
                            rtcSettings.Source = RTCSourceType.Unknown;
                            AssertFail("Unknown RTCSourceType", "Received unknown source type {0}", wireSource);
                            break;
                        }
                }

                Byte wireBackupSource = PacketFramer.GetByte(data, ref frameIndex);
                // Backup codes: 0 None, 1 Unknown, 2 SBAS.
                switch (wireBackupSource)
                {
                    case 0:
                        {
                            rtcSettings.BackupSource = RTCBackupSourceType.None;
                            break;
                        }
                    case 1:
                        {
                            rtcSettings.BackupSource = RTCBackupSourceType.Unknown;
                            break;
                        }
                    case 2:
                        {
                            rtcSettings.BackupSource = RTCBackupSourceType.SBAS;
                            break;
                        }
                    default:
                        {
                            rtcSettings.BackupSource = RTCBackupSourceType.Unknown;
                            AssertFail("Unknown RTCBackupSourceType", "Received unknown backup source type {0}", wireBackupSource);
                            break;
                        }
                }

                // Antenna type is a two-byte UInt16, matching the BitConverter write on the
                // outbound side.
                rtcSettings.AntennaType = PacketFramer.GetUInt16(data, ref frameIndex);

                return rtcSettings;
            }
            catch (Exception ex)
            {
                Brimeto.Logging.Log.Instance(typeof(PacketConverter)).Error(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Shared by ToInternetSettings and ToInternetStatus. It reads one byte and maps it through
        /// WireInternetServerType: 0 None, 1 Direct, 2 NTRIP, 3 RTX. Unknown codes fall back to
        /// None with a warning.
        /// </summary>
        public static InternetServerType ToInternetServerType(Byte[] data, ref Int32 frameIndex)
        {
            try
            {
                Byte serverType = PacketFramer.GetByte(data, ref frameIndex);
                InternetServerType internetServerType;

                switch ((PacketConverter.WireInternetServerType)serverType)
                {
                    case WireInternetServerType.None:
                        {
                            internetServerType = InternetServerType.None;
                            break;
                        }
                    case WireInternetServerType.Direct:
                        {
                            internetServerType = InternetServerType.Direct;
                            break;
                        }
                    case WireInternetServerType.NTRIP:
                        {
                            internetServerType = InternetServerType.NTRIP;
                            break;
                        }
                    case WireInternetServerType.RTX:
                        {
                            internetServerType = InternetServerType.RTX;
                            break;
                        }
                    default:
                        {
                            internetServerType = InternetServerType.None;
                            AssertFail("Unknown InternetServerType", "Received InternetServerType: {0}", serverType);
                            break;
                        }
                }
                return internetServerType;
            }
            catch (Exception ex)
            {
                Brimeto.Logging.Log.Instance(typeof(PacketConverter)).Error(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Reads the server type and source base byte, then the server-specific tail written by
        /// ToPacket(Stream, RTCSettingsInternet). When the server type is None, including an
        /// unknown code mapped to None, nothing more is read and the method returns null.
        /// </summary>
        public static RTCSettingsInternet ToInternetSettings(Byte[] data, ref Int32 frameIndex)
        {
            CheckArgument(data);
            try
            {
                InternetServerType internetServerType = ToInternetServerType(data, ref frameIndex);
                SourceBaseType sourceBaseType = SourceBaseType.Auto;

                Byte wireSourceBaseType = PacketFramer.GetByte(data, ref frameIndex);
                // Source base 0, 1 and 2 map to Auto, SingleBase and VRS. Any other value silently
                // becomes Auto, with no warning, unlike most decoders in this class.
                switch (wireSourceBaseType)
                {
                    case 0:
                        {
                            sourceBaseType = SourceBaseType.Auto;
                            break;
                        }
                    case 1:
                        {
                            sourceBaseType = SourceBaseType.SingleBase;
                            break;
                        }
                    case 2:
                        {
                            sourceBaseType = SourceBaseType.VRS;
                            break;
                        }
                    default:
                        {
                            sourceBaseType = SourceBaseType.Auto;
                            break;
                        }
                }

                Uri uri = null;

                String rtxURL = String.Empty;

                switch (internetServerType)
                {
                    case InternetServerType.None:
                        {
                            break;
                        }
                    case InternetServerType.Direct:
                        {
                            // A malformed or relative URI makes the Uri constructor throw. The
                            // error is only logged and uri stays null, so one bad URI does not
                            // fail the whole realtime block.
                            try
                            {
                                uri = new Uri(PacketFramer.GetString(data, ref frameIndex));
                            }
                            catch (Exception ex)
                            {
                                Brimeto.Logging.Log.Instance(typeof(PacketConverter)).Error(ex.Message, ex);
                            }
                            return new RTCSettingsInternet(internetServerType, sourceBaseType, uri);
                        }
                    case InternetServerType.NTRIP:
                        {
                            // As with Direct, a bad URI leaves uri null. Because GetString has
                            // already consumed the string, the NTRIP credential block that follows
                            // is still read from the right place.
                            try
                            {
                                uri = new Uri(PacketFramer.GetString(data, ref frameIndex));
                            }
                            catch (Exception ex)
                            {
                                Brimeto.Logging.Log.Instance(typeof(PacketConverter)).Error(ex.Message, ex);
                            }

                            // NTRIP uses the constructor that takes source base, Uri and
                            // credentials. The server type is not passed here.
                            return new RTCSettingsInternet(sourceBaseType, uri, ToNTRIPSettings(data, ref frameIndex));
                        }
                    case InternetServerType.RTX:
                        {
                            // RTX carries only the string written by ToPacket(Stream,
                            // RTCSettingsInternet). A read failure is logged and leaves rtxURL as
                            // String.Empty.
                            try
                            {
                                rtxURL = PacketFramer.GetString(data, ref frameIndex);
                            }
                            catch (Exception ex)
                            {
                                Brimeto.Logging.Log.Instance(typeof(PacketConverter)).Error(ex.Message, ex);
                            }

                            return new RTCSettingsInternet(rtxURL);
                        }
                }
            }
            catch (Exception ex)
            {
                Brimeto.Logging.Log.Instance(typeof(PacketConverter)).Error(ex.Message, ex);
                throw;
            }

            // Reached when the server type is None, which has no tail.
            return null;
        }

        /// <summary>
        /// Reads three strings, SourceDetails then Username then Password. Object initialisers run
        /// in textual order, which fixes the read order.
        /// </summary>
        public static SettingsNTRIP ToNTRIPSettings(Byte[] data, ref Int32 frameIndex)
        {
            CheckArgument(data);
            try
            {
                return new SettingsNTRIP
                           {
                               SourceDetails = PacketFramer.GetString(data, ref frameIndex),
                               Username = PacketFramer.GetString(data, ref frameIndex),
                               Password = PacketFramer.GetString(data, ref frameIndex)
                           };
            }
            catch (Exception ex)
            {
                Brimeto.Logging.Log.Instance(typeof(PacketConverter)).Error(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Reads one byte through WireOmniSTARServiceType, codes 0 to 8. Unknown codes fall back to
        /// Off with a warning. Used by both ToOmniSTARSettings and ToOmniSTARStatus.
        /// </summary>
        public static OmniSTARServiceType ToOmniSTARServiceType(Byte[] data, ref Int32 frameindex)
        {
            try
            {
                Byte serviceType = PacketFramer.GetByte(data, ref frameindex);
                OmniSTARServiceType omniSTARServiceType;

                switch ((PacketConverter.WireOmniSTARServiceType)serviceType)
                {
                    case WireOmniSTARServiceType.Off:
                        {
                            omniSTARServiceType = OmniSTARServiceType.Off;
                            break;
                        }
                    case WireOmniSTARServiceType.AutoTrack:
                        {
                            omniSTARServiceType = OmniSTARServiceType.AutoTrack;
                            break;
                        }
                    case WireOmniSTARServiceType.VBS:
                        {
                            omniSTARServiceType = OmniSTARServiceType.VBS;
                            break;
                        }
                    case WireOmniSTARServiceType.XP:
                        {
                            omniSTARServiceType = OmniSTARServiceType.XP;
                            break;
                        }
                    case WireOmniSTARServiceType.HP:
                        {
                            omniSTARServiceType = OmniSTARServiceType.HP;
                            break;
                        }
                    case WireOmniSTARServiceType.HPXP:
                        {
                            omniSTARServiceType = OmniSTARServiceType.HPXP;
                            break;
                        }
                    case WireOmniSTARServiceType.G2:
                        {
                            omniSTARServiceType = OmniSTARServiceType.G2;
                            break;
                        }
                    case WireOmniSTARServiceType.HPG2:
                        {
                            omniSTARServiceType = OmniSTARServiceType.HPG2;
                            break;
                        }
                        case WireOmniSTARServiceType.RTX:
                        {
                            omniSTARServiceType = OmniSTARServiceType.RTX;
                            break;
                        }
                    default:
                        {
                            omniSTARServiceType = OmniSTARServiceType.Off;
                            AssertFail("Unknown OmniSTAR ServiceType", "Received OmniSTAR ServiceType: {0}", serviceType);
                            break;
                        }
                }

                return omniSTARServiceType;
            }
            catch (Exception ex)
            {
                Brimeto.Logging.Log.Instance(typeof(PacketConverter)).Error(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Reads service, satellite byte, FrequencyHz as UInt32 and DataRate as UInt16, in wire
        /// order. The satellite byte is held and mapped only after the numeric fields are read,
        /// which does not affect the index.
        /// </summary>
        public static RTCSettingsOmniSTAR ToOmniSTARSettings(Byte[] data, ref Int32 frameIndex)
        {
            CheckArgument(data);
            try
            {
                RTCSettingsOmniSTAR settings = new RTCSettingsOmniSTAR();
                settings.Service = ToOmniSTARServiceType(data, ref frameIndex);
                

                Byte wireSatelliteType = PacketFramer.GetByte(data, ref frameIndex);
                settings.FrequencyHz = PacketFramer.GetUInt32(data, ref frameIndex);
                settings.DataRate = PacketFramer.GetUInt16(data, ref frameIndex);

                // Wire satellite codes are not contiguous: 2, 6, 13, 14, 16 and 18 have no member.
                // Those values, like any other unlisted code, become Custom with a logged warning.
                switch ((PacketConverter.WireOmniSTARSatelliteType)wireSatelliteType)
                {
                    case WireOmniSTARSatelliteType.AutoSelect:
                        {
                            settings.Satellite = OmniSTARSatelliteType.AutoSelect;
                            break;
                        }
                    case WireOmniSTARSatelliteType.Custom:
                        {
                            settings.Satellite = OmniSTARSatelliteType.Custom;
                            break;
                        }
                    case WireOmniSTARSatelliteType.IOR:
                        {
                            settings.Satellite = OmniSTARSatelliteType.IOR;
                            break;
                        }
                    case WireOmniSTARSatelliteType.POR:
                        {
                            settings.Satellite = OmniSTARSatelliteType.POR;
                            break;
                        }
                    case WireOmniSTARSatelliteType.ESAT:
                        {
                            settings.Satellite = OmniSTARSatelliteType.ESAT;
                            break;
                        }
                    case WireOmniSTARSatelliteType.AORW:
                        {
                            settings.Satellite = OmniSTARSatelliteType.AORW;
                            break;
                        }
                    case WireOmniSTARSatelliteType.ASAT:
                    {
                            settings.Satellite = OmniSTARSatelliteType.ASAT;
                            break;
                        }
                    case WireOmniSTARSatelliteType.AUSAT:
                        {
                            settings.Satellite = OmniSTARSatelliteType.AUSAT;
                            break;
                        }
                    case WireOmniSTARSatelliteType.MSVW:
                        {
                            settings.Satellite = OmniSTARSatelliteType.MSVW;
                            break;
                        }
                    case WireOmniSTARSatelliteType.MSVC:
                        {
                            settings.Satellite = OmniSTARSatelliteType.MSVC;
                            break;
                        }
                    case WireOmniSTARSatelliteType.MSVE:
                        {
                            settings.Satellite = OmniSTARSatelliteType.MSVE;
                            break;
                        }
                        case WireOmniSTARSatelliteType.RTXIO:
                        {
                            settings.Satellite = OmniSTARSatelliteType.RTXIO;
                            break;
                        }
                        case WireOmniSTARSatelliteType.RTXNA:
                        {
                            settings.Satellite = OmniSTARSatelliteType.RTXNA;
                            break;
                        }
                        case WireOmniSTARSatelliteType.RTXAP:
                        {
                            settings.Satellite = OmniSTARSatelliteType.RTXAP;
                            break;
                        }
                        case WireOmniSTARSatelliteType.RTXEA:
                        {
                            settings.Satellite = OmniSTARSatelliteType.RTXEA;
                            break;
                        }
                        case WireOmniSTARSatelliteType.RTXSA:
                        {
                            settings.Satellite = OmniSTARSatelliteType.RTXSA;
                            break;
                        }
                    default:
                        {
                            settings.Satellite = OmniSTARSatelliteType.Custom;
                            AssertFail("Unknown OmniSTAR SatelliteType", "Recieved OmniSTAR SatelliteType: {0}", wireSatelliteType);
                            break;
                        }
                }

                return settings;
            }
            catch (Exception ex)
            {
                Brimeto.Logging.Log.Instance(typeof(PacketConverter)).Error(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Reads the single AllowTestMode flag.
        /// </summary>
        public static RTCSettingsSBAS ToSBASSettings(Byte[] data, ref Int32 frameIndex)
        {
            CheckArgument(data);
            try
            {
                return new RTCSettingsSBAS
                           {
                               AllowTestMode = PacketFramer.GetBool(data, ref frameIndex)
                           };
            }
            catch (Exception ex)
            {
                Brimeto.Logging.Log.Instance(typeof(PacketConverter)).Error(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Reads FrameFlag byte, Int16 epoch, TectonicPlate byte and UInt16 ApplyFlag. The three
        /// enum fields are cast directly from their wire values, with no switch and no warning.
        /// </summary>
        public static RTCSettingsITRFEpoch ToRTCSettingsITRFEpoch(Byte[] data, ref Int32 frameIndex)
        {
            CheckArgument(data);
            try
            {
                return new RTCSettingsITRFEpoch
                           {
                               FrameFlag = (FrameFlagType) PacketFramer.GetByte(data, ref frameIndex),
                               Epoch = PacketFramer.GetInt16(data, ref frameIndex),
                               TectonicPlate = (TectonicPlateType) PacketFramer.GetByte(data, ref frameIndex),
                               ApplyFlag = (ApplyFlagType) PacketFramer.GetUInt16(data, ref frameIndex)
                           };
            }
            catch (Exception ex)
            {
                Brimeto.Logging.Log.Instance(typeof(PacketConverter)).Error(ex.Message, ex);
                throw;
            }
        }

        #endregion

        #region Current Settings

        /// <summary>
        /// Payload is an operation byte followed by a one-byte flag decoded by GetBool. Arguments
        /// are evaluated left to right, so the operation is read before the flag.
        /// </summary>
        public static OperationOccurring ToOperationOccurring(Byte[] data)
        {
            CheckArgument(data);
            try
            {
                Int32 index = 0; 
                
                return new OperationOccurring(new ReceiverOperation(PacketConverter.ToOperationType(data, ref index)), PacketFramer.GetBool(data, ref index));
            }
            catch (Exception ex)
            {
                Brimeto.Logging.Log.Instance(typeof(PacketConverter)).Error(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Same layout as ToOperationOccurring, but the flag byte is read with GetByte and
        /// converted by Convert.ToBoolean, so any non-zero value is true.
        /// </summary>
        public static OperationOccurred ToOperationOccurred(Byte[] data)
        {
            CheckArgument(data);
            try
            {
                Int32 index = 0;

                return new OperationOccurred(new ReceiverOperation(PacketConverter.ToOperationType(data, ref index)), Convert.ToBoolean(PacketFramer.GetByte(data, ref index)));
            }
            catch (Exception ex)
            {
                Brimeto.Logging.Log.Instance(typeof(PacketConverter)).Error(ex.Message, ex);
                throw;
            } 
        }

        #endregion Current Settings       

        #region Status

        /// <summary>
        /// Fixed layout, read in initialiser order: IsCharging flag; three doubles for power,
        /// battery-low and battery-dead percentages; then the antenna-connected, external-antenna
        /// and high-accuracy flags.
        /// </summary>
        public static HardwareStatus ToHardwareStatus(Byte[] data)
        {
            CheckArgument(data);
            try
            {
                Int32 index = 0;

                return new HardwareStatus
                           {
                               IsCharging = PacketFramer.GetBool(data, ref index),
                               PowerPercent = PacketFramer.GetDouble(data, ref index),
                               BatteryLowPercent = PacketFramer.GetDouble(data, ref index),
                               BatteryDeadPercent = PacketFramer.GetDouble(data, ref index),
                               AntennaConnected = PacketFramer.GetBool(data, ref index),
                               ExternalAntenna = PacketFramer.GetBool(data, ref index),
                               HighAccuracyEnabled = PacketFramer.GetBool(data, ref index)
                           };

            }
            catch (Exception ex)
            {
                Brimeto.Logging.Log.Instance(typeof(PacketConverter)).Error(ex.Message, ex);
                throw;
            } 
        }

        /// <summary>
        /// Public entry point for a payload that holds only a week time. It starts the index at 0,
        /// delegates to the private reader, and wraps the result in a new WeekTime.
        /// </summary>
        public static WeekTime ToWeekTime(Byte[] data)
        {
            CheckArgument(data);
            try
            {
                Int32 index = 0;
                return new WeekTime(ToWeekTime(data, ref index));
            }
            catch (Exception ex)
            {
                Brimeto.Logging.Log.Instance(typeof(PacketConverter)).Error(ex.Message, ex);
                throw;
            } 
        }

        /// <summary>
        /// Reads one count byte, then that many satellite records in ToSatelliteDetails layout,
        /// passing each to TrackingState.SetDetails. A count of 0 yields an empty TrackingState.
        /// </summary>
        public static TrackingState ToTrackingState(Byte[] data)
        {
            CheckArgument(data);
            try
            {
                Int32 index = 0;
                
                Int32 count = PacketFramer.GetByte(data, ref index);
                TrackingState trackingState = new TrackingState();
                
                SatelliteDetails details = null;
                for (int i = 0; i < count; i++)
                {
                    details = ToSatelliteDetails(data, ref index);
                    trackingState.SetDetails(details);
                }
                return trackingState;
            }
            catch (Exception ex)
            {
                Brimeto.Logging.Log.Instance(typeof(PacketConverter)).Error(ex.Message, ex);
                throw;
            } 
        }

        /// <summary>
        /// Reads the week time, a solution mode byte and a UInt16 flags word, then one optional
        /// block for each set flag. Each handled bit is cleared as its block is read. Any bits left
        /// over are only logged, and their bytes are not read.
        /// </summary>
        public static PositionSolution ToPositionSolution(Byte[] data)
        {
            CheckArgument(data);
            try
            {
                Int32 index = 0;

                PositionSolution positionSolution = new PositionSolution();

                positionSolution.WeekTime = ToWeekTime(data, ref index);
                // The solution mode is cast from its byte without validation or warning.
                positionSolution.SolutionMode = (PositionSolutionModeType) PacketFramer.GetByte(data, ref index);

                PositionSolutionFlags positionSolutionFlags = (PositionSolutionFlags) PacketFramer.GetUInt16(data, ref index);

                // Blocks are read in a fixed order that is not bit order: position, 2D velocity,
                // 3D velocity, heading, DOP (0x40), QA/QC (0x10), CEA (0x20), augmentation,
                // satellites.
                if ((positionSolutionFlags & PositionSolutionFlags.PositionValid) == PositionSolutionFlags.PositionValid)
                {
                    positionSolution.Position = ToPosition(data, ref index);

                    // Remove the PositionValid flag
                    positionSolutionFlags &= (PositionSolutionFlags) 0xFFFE;
                }

                if ((positionSolutionFlags & PositionSolutionFlags.Velocity2DValid) == PositionSolutionFlags.Velocity2DValid)
                {
                    positionSolution.Velocity2D = ToAxis2D(data, ref index);
                    
                    // Each mask is the complement of one flag: 0xFFFD clears 0x0002, 0xFFFB clears
                    // 0x0004, and so on down the list.
                    positionSolutionFlags &= (PositionSolutionFlags) 0xFFFD;
                }

                if ((positionSolutionFlags & PositionSolutionFlags.Velocity3DValid) == PositionSolutionFlags.Velocity3DValid)
                {
                    positionSolution.Velocity3D = ToAxis3D(data, ref index);
                    
                    positionSolutionFlags &= (PositionSolutionFlags) 0xFFFB;
                }

                if ((positionSolutionFlags & PositionSolutionFlags.HeadingValid) == PositionSolutionFlags.HeadingValid)
                {
                    positionSolution.Heading = ToHeading(data, ref index);
                    
                    positionSolutionFlags &= (PositionSolutionFlags) 0xFFF7;
                }

                // DOP info (0x0040) is read before QA/QC (0x0010) and CEA (0x0020), so the sender
                // must emit the blocks in this order rather than by bit value.
                if ((positionSolutionFlags & PositionSolutionFlags.DOPInfoValid) == PositionSolutionFlags.DOPInfoValid)
                {
                    positionSolution.DOPInfo = ToDOPInfo(data, ref index);
                    
                    positionSolutionFlags &= (PositionSolutionFlags) 0xFFBF;
                }

                if ((positionSolutionFlags & PositionSolutionFlags.QAQCInfoValid) == PositionSolutionFlags.QAQCInfoValid)
                {
                    // QA/QC info has the same three-double layout as a 3D axis, so it reuses
                    // ToAxis3D.
                    positionSolution.QAQCInfo = ToAxis3D(data, ref index);
                    
                    positionSolutionFlags &= (PositionSolutionFlags) 0xFFEF;
                }

                if ((positionSolutionFlags & PositionSolutionFlags.CEAValid) == PositionSolutionFlags.CEAValid)
                {
                    positionSolution.CEA = ToAxis2D(data, ref index);
                    
                    positionSolutionFlags &= (PositionSolutionFlags) 0xFFDF;
                }

                if ((positionSolutionFlags & PositionSolutionFlags.AugmentationValid) == PositionSolutionFlags.AugmentationValid)
                {
                    positionSolution.Augmentation = ToAugmentation(data, ref index);
                    
                    positionSolutionFlags &= (PositionSolutionFlags) 0xFF7F;
                }

                if ((positionSolutionFlags & PositionSolutionFlags.SatellitesValid) == PositionSolutionFlags.SatellitesValid)
                {
                    // ToSVIDArray returns null for a zero count, so Satellites can be null even
                    // when its flag was set.
                    positionSolution.Satellites = ToSVIDArray(data, ref index);
                    
                    positionSolutionFlags &= (PositionSolutionFlags) 0xFEFF;
                }

                // Example: flags 0x0143 (position, 2D velocity, DOP, satellites) read four blocks
                // and clear to 0, so nothing is logged. Flags 0x0201 read the position and leave
                // 0x0200, which is logged as a warning while the solution is still returned.
                Assert(PositionSolutionFlags.None == positionSolutionFlags, "Unknown PositionSolution Flags", "Remaining flags: {0}", positionSolutionFlags);

                return positionSolution;
            }
            catch (Exception ex)
            {
                Brimeto.Logging.Log.Instance(typeof(PacketConverter)).Error(ex.Message, ex);
                throw;
            } 
        }
        
        /// <summary>
        /// Bit values tested and cleared in ToPositionSolution. The order in which those blocks are
        /// read differs from the bit order listed here.
        /// </summary>
        [Flags]
        protected enum PositionSolutionFlags : ushort
        {
            None                                                = 0x0000,
            PositionValid                                       = 0x0001,
            Velocity2DValid                                     = 0x0002,
            Velocity3DValid                                     = 0x0004,
            HeadingValid                                        = 0x0008,
            QAQCInfoValid                                       = 0x0010,
            CEAValid                                            = 0x0020,
            DOPInfoValid                                        = 0x0040,
            AugmentationValid                                   = 0x0080,
            SatellitesValid                                     = 0x0100,
        }

        /// <summary>
        /// Reads the convergence time as Int32, the position error as UInt16, and one error-type
        /// byte held in longitudeError. Only codes 0 and 1 are recognised; any other code leaves
        /// RTXErrorType.None without a warning.
        /// </summary>
        public static RTCStatus ToRTCStatus(Byte[] data)
        {
            CheckArgument(data);
            try
            {
                Int32 index = 0;

                Int32 timeToConverge = PacketFramer.GetInt32(data, ref index);
                UInt16 positionError = PacketFramer.GetUInt16(data, ref index);
                Byte longitudeError = PacketFramer.GetByte(data, ref index);

                RTXErrorType error = RTXErrorType.None;
                switch ((PacketConverter.WireRTXErrorType)longitudeError)
                {
                    case WireRTXErrorType.None:
                        {
                            break;
                        }
                    case WireRTXErrorType.MarineArea:
                        {
                            error = RTXErrorType.MarineArea;
                            break;
                        }
                    
                }
                return new RTCStatus(timeToConverge, positionError, error);
            }
            catch (Exception ex)
            {
                Brimeto.Logging.Log.Instance(typeof(PacketConverter)).Error(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Reads server type, connected flag and a connection error byte, then BytesReceived and
        /// TimeConnected as Int64 values. Unknown error codes become
        /// InternetConnectionError.Unknown with a warning, and the two counters are still read
        /// afterwards.
        /// </summary>
        public static RTCStatusInternet ToInternetStatus(Byte[] data)
        {
            CheckArgument(data);
            try
            {
                Int32 index = 0;

                RTCStatusInternet status = new RTCStatusInternet();
                status.ServerType = ToInternetServerType(data, ref index);
                status.IsConnected = PacketFramer.GetBool(data, ref index);
                
                Byte wireConnectionError = PacketFramer.GetByte(data, ref index);
                switch ((PacketConverter.WireInternetConnectionErrorType)wireConnectionError)
                {
                    case WireInternetConnectionErrorType.None:
                        {
                            status.ConnectionError = InternetConnectionError.None;
                            break;
                        }
                    case WireInternetConnectionErrorType.NotAuthorised:
                        {
                            status.ConnectionError = InternetConnectionError.NotAuthorised;
                            break;
                        }
                    case WireInternetConnectionErrorType.InvalidSettings:
                        {
                            status.ConnectionError = InternetConnectionError.InvalidSettings;
                            break;
                        }
                    case WireInternetConnectionErrorType.CannotOpenConnection:
                        {
                            status.ConnectionError = InternetConnectionError.CannotOpenConnection;
                            break;
                        }
                    case WireInternetConnectionErrorType.ServerNotResponding:
                        {
                            status.ConnectionError = InternetConnectionError.ServerNotResponding;
                            break;
                        }
                    case WireInternetConnectionErrorType.NoNetworkAvailable:
                        {
                            status.ConnectionError = InternetConnectionError.NoNetworkAvailable;
                            break;
                        }
                    case WireInternetConnectionErrorType.ConnectionDropped:
                        {
                            status.ConnectionError = InternetConnectionError.ConnectionDropped;
                            break;
                        }
                    case WireInternetConnectionErrorType.WaitingForPosition:
                        {
                            status.ConnectionError = InternetConnectionError.WaitingForPosition;
                            break;
                        }
                    default:
                        {
                            status.ConnectionError = InternetConnectionError.Unknown;
                            AssertFail("Unknown Internet Connection Error", "Received Connection Error: {0}", wireConnectionError);
                            break;
                        }
                }

                status.BytesReceived = PacketFramer.GetInt64(data, ref index);
                status.TimeConnected = PacketFramer.GetInt64(data, ref index);
                
                return status;
            }
            catch (Exception ex)
            {
                Brimeto.Logging.Log.Instance(typeof(PacketConverter)).Error(ex.Message, ex);
                throw;
            } 
        }

        /// <summary>
        /// Reads one count byte, then that many satellite records into an array sized exactly to
        /// the count. A zero count gives an empty array.
        /// </summary>
        public static RTCStatusSBAS ToSBASStatus(Byte[] data)
        {
            CheckArgument(data);
            try
            {
                Int32 index = 0;

                Int32 tempCount = PacketFramer.GetByte(data, ref index);
                Int32 inx = 0;

                SatelliteDetails[] details = new SatelliteDetails[tempCount];
                for (; inx < tempCount; inx++)
                {
                    details[inx] = ToSatelliteDetails(data, ref index);
                }

                return new RTCStatusSBAS(details);
            }
            catch (Exception ex)
            {
                Brimeto.Logging.Log.Instance(typeof(PacketConverter)).Error(ex.Message, ex);
                throw;
            } 
        }

        /// <summary>
        /// Reads service, status byte, satellite byte, frequency, data rate and SNR. Unlike
        /// ToOmniSTARSettings, the satellite byte is cast straight to OmniSTARSatelliteType, so an
        /// unlisted code is kept as a raw value without a warning.
        /// </summary>
        public static RTCStatusOmniSTAR ToOmniSTARStatus(Byte[] data)
        {
            CheckArgument(data);
            try
            {
                Int32 index = 0;

                RTCStatusOmniSTAR status = new RTCStatusOmniSTAR();
                status.Service = ToOmniSTARServiceType(data, ref index);

                Byte statusType = PacketFramer.GetByte(data, ref index);
                // Status codes: 0 None, 1 Off, 2 Searching, 3 Acquired. Anything else becomes None
                // with a warning.
                switch ((PacketConverter.WireOmniSTARStatusType)statusType)
                {
                    case WireOmniSTARStatusType.None:
                        {
                            status.Status = OmniSTARStatusType.None;
                            break;
                        }
                    case WireOmniSTARStatusType.Off:
                        {
                            status.Status = OmniSTARStatusType.Off;
                            break;
                        }
                    case WireOmniSTARStatusType.Searching:
                        {
                            status.Status = OmniSTARStatusType.Searching;
                            break;
                        }
                    case WireOmniSTARStatusType.Acquired:
                        {
                            status.Status = OmniSTARStatusType.Acquired;
                            break;
                        }
                    default:
                        {
                            status.Status = OmniSTARStatusType.None;
                            AssertFail("Unknown OmniSTARStatusType", "Received StatusType: {0}", statusType);
                            break;
                        }
                }

                status.SVID = (OmniSTARSatelliteType) PacketFramer.GetByte(data, ref index);
                status.FrequencyHz = PacketFramer.GetUInt32(data, ref index);
                status.DataRate = PacketFramer.GetUInt16(data, ref index);
                status.SNR = PacketFramer.GetDouble(data, ref index);

                return status;
            }
            catch (Exception ex)
            {
                Brimeto.Logging.Log.Instance(typeof(PacketConverter)).Error(ex.Message, ex);
                throw;
            } 
        }

        /// <summary>
        /// Six fixed fields, read in initialiser order: FrameFlag, Epoch and TectonicPlate as Int64
        /// values, then three velocity components as doubles. This status layout differs from the
        /// six-byte ITRF settings block.
        /// </summary>
        public static RTCStatusITRFEpoch ToITRFEpochStatus(Byte[] data)
        {
            CheckArgument(data);
            try
            {
                Int32 index = 0;

                return new RTCStatusITRFEpoch
                           {
                               FrameFlag = PacketFramer.GetInt64(data, ref index),
                               Epoch = PacketFramer.GetInt64(data, ref index),
                               TectonicPlate = PacketFramer.GetInt64(data, ref index),
                               VelocityX = PacketFramer.GetDouble(data, ref index),
                               VelocityY = PacketFramer.GetDouble(data, ref index),
                               VelocityZ = PacketFramer.GetDouble(data, ref index)
                           };
            }
            catch (Exception ex)
            {
                Brimeto.Logging.Log.Instance(typeof(PacketConverter)).Error(ex.Message, ex);
                throw;
            } 
        }

        /// <summary>
        /// Reads one count byte, then that many subscription records, each parsed by the private
        /// overload of the same name, which advances the shared index.
        /// </summary>
        public static RTXSubscriptionStatus ToRTXSubscriptionStatus(Byte[] data)
        {
            CheckArgument(data);
            try
            {
                Int32 index = 0;

                Int32 tempCount = PacketFramer.GetByte(data, ref index);

                Int32 i = 0;
                List<RTCStatusRTXSubscription> statuses = new List<RTCStatusRTXSubscription>(tempCount);
                RTCStatusRTXSubscription status = null;
                for (; i < tempCount; i++)
                {
                    status = ToRTXSubscriptionStatus(data, ref index);
                    statuses.Add(status);
                }
                
                return new RTXSubscriptionStatus(new ReadOnlyCollection<RTCStatusRTXSubscription>(statuses));
            }
            catch (Exception ex)
            {
                Brimeto.Logging.Log.Instance(typeof(PacketConverter)).Error(ex.Message, ex);
                throw;
            } 
        }

        #endregion

        #region Receiver Port

        /// <summary>
        /// Builds the port object for a wire port ID, converting the capability mask first. Each
        /// wire range maps to one port class with a zero-based index: serial 1–4 to 0–3, USB 20 to
        /// 0, network sockets 30–39 to 0–9, Bluetooth 40–43 to 0–3. For IAP2, GNSS 51 is index 0,
        /// NMEA 50 is 1 and Correction 52 is 2. None, or any unlisted ID, returns null.
        /// </summary>
        private static ReceiverPort FromWireReceiverPort(PacketConverter.WireReceiverPort wireReceiverPort, PacketConverter.WireReceiverPortCapabilities wireReceiverPortCapabilities)
        {
            ReceiverPort.PortCapabilitiesType portCapabilities = FromWireReceiverPortCapabilities(wireReceiverPortCapabilities);

            ReceiverPort receiverPort = null;
            switch (wireReceiverPort)
            {
                case PacketConverter.WireReceiverPort.SerialOne:
                    {
                        receiverPort = new SerialReceiverPort(0, portCapabilities);
                        break;
                    }
                case PacketConverter.WireReceiverPort.SerialTwo:
                    {
                        receiverPort = new SerialReceiverPort(1, portCapabilities);
                        break;
                    }
                case PacketConverter.WireReceiverPort.SerialThree:
                    {
                        receiverPort = new SerialReceiverPort(2, portCapabilities);
                        break;
                    }
                case PacketConverter.WireReceiverPort.SerialFour:
                    {
                        receiverPort = new SerialReceiverPort(3, portCapabilities);
                        break;
                    }
                case PacketConverter.WireReceiverPort.USBOne:
                    {
                        receiverPort = new USBReceiverPort(0, portCapabilities);
                        break;
                    }
                case PacketConverter.WireReceiverPort.NetworkSocketOne:
                    {
                        receiverPort = new NetworkSocketReceiverPort(0, portCapabilities);
                        break;
                    }
                case PacketConverter.WireReceiverPort.NetworkSocketTwo:
                    {
                        receiverPort = new NetworkSocketReceiverPort(1, portCapabilities);
                        break;
                    }
                case PacketConverter.WireReceiverPort.NetworkSocketThree:
                    {
                        receiverPort = new NetworkSocketReceiverPort(2, portCapabilities);
                        break;
                    }
                case PacketConverter.WireReceiverPort.NetworkSocketFour:
                    {
                        receiverPort = new NetworkSocketReceiverPort(3, portCapabilities);
                        break;
                    }
                case PacketConverter.WireReceiverPort.NetworkSocketFive:
                    {
                        receiverPort = new NetworkSocketReceiverPort(4, portCapabilities);
                        break;
                    }
                case PacketConverter.WireReceiverPort.NetworkSocketSix:
                    {
                        receiverPort = new NetworkSocketReceiverPort(5, portCapabilities);
                        break;
                    }
                case PacketConverter.WireReceiverPort.NetworkSocketSeven:
                    {
                        receiverPort = new NetworkSocketReceiverPort(6, portCapabilities);
                        break;
                    }
                case PacketConverter.WireReceiverPort.NetworkSocketEight:
                    {
                        receiverPort = new NetworkSocketReceiverPort(7, portCapabilities);
                        break;
                    }
                case PacketConverter.WireReceiverPort.NetworkSocketNine:
                    {
                        receiverPort = new NetworkSocketReceiverPort(8, portCapabilities);
                        break;
                    }
                case PacketConverter.WireReceiverPort.NetworkSocketTen:
                    {
                        receiverPort = new NetworkSocketReceiverPort(9, portCapabilities);
                        break;
                    }
                case PacketConverter.WireReceiverPort.BluetoothGNSS:
                    {
                        receiverPort = new BluetoothReceiverPort(0, portCapabilities);
                        break;
                    }
                case PacketConverter.WireReceiverPort.BluetoothOne:
                    {
                        receiverPort = new BluetoothReceiverPort(1, portCapabilities);
                        break;
                    }
                case PacketConverter.WireReceiverPort.BluetoothTwo:
                    {
                        receiverPort = new BluetoothReceiverPort(2, portCapabilities);
                        break;
                    }
                case PacketConverter.WireReceiverPort.BluetoothThree:
                    {
                        receiverPort = new BluetoothReceiverPort(3, portCapabilities);
                        break;
                    }
                // IAP2 indices do not follow the wire order: NMEA (50) is index 1, while GNSS (51)
                // is index 0. ToWireReceiverPort reverses this exact pairing.
                case PacketConverter.WireReceiverPort.IAP2NMEA:
                    receiverPort = new IAP2ReceiverPort(1, portCapabilities);
                    break;
                case PacketConverter.WireReceiverPort.IAP2GNSS:
                    receiverPort = new IAP2ReceiverPort(0, portCapabilities);
                    break;
                case PacketConverter.WireReceiverPort.IAP2Correction:
                    receiverPort = new IAP2ReceiverPort(2, portCapabilities);
                    break;
            }

            return receiverPort;
        }

        /// <summary>
        /// Inverse of FromWireReceiverPort, chosen first by the port's runtime class and then by
        /// its PortIndex. A class or index with no wire code, or a null port, falls through to
        /// WireReceiverPort.None.
        /// </summary>
        private static PacketConverter.WireReceiverPort ToWireReceiverPort(ReceiverPort receiverPort)
        {
            // The class tests run in a fixed order and the first match wins. Within a matched
            // class, an out-of-range index does not try the later classes and goes straight to
            // None.
            if (receiverPort as SerialReceiverPort != null)
            {
                switch (receiverPort.PortIndex)
                {
                    case 0:
                        {
                            return PacketConverter.WireReceiverPort.SerialOne;
                        }
                    case 1:
                        {
                            return PacketConverter.WireReceiverPort.SerialTwo;
                        }
                    case 2:
                        {
                            return PacketConverter.WireReceiverPort.SerialThree;
                        }
                    case 3:
                        {
                            return PacketConverter.WireReceiverPort.SerialFour;
                        }
                }
            }
            else if (receiverPort as USBReceiverPort != null)
            {
                switch(receiverPort.PortIndex)
                {
                    case 0:
                        {
                            return PacketConverter.WireReceiverPort.USBOne;
                        }
                }
            }
            else if (receiverPort as NetworkSocketReceiverPort != null)
            {
                switch (receiverPort.PortIndex)
                {
                    case 0:
                        {
                            return PacketConverter.WireReceiverPort.NetworkSocketOne;
                        }
                    case 1:
                        {
                            return PacketConverter.WireReceiverPort.NetworkSocketTwo;
                        }
                    case 2:
                        {
                            return PacketConverter.WireReceiverPort.NetworkSocketThree;
                        }
                    case 3:
                        {
                            return PacketConverter.WireReceiverPort.NetworkSocketFour;
                        }
                    case 4:
                        {
                            return PacketConverter.WireReceiverPort.NetworkSocketFive;
                        }
                    case 5:
                        {
                            return PacketConverter.WireReceiverPort.NetworkSocketSix;
                        }
                    case 6:
                        {
                            return PacketConverter.WireReceiverPort.NetworkSocketSeven;
                        }
                    case 7:
                        {
                            return PacketConverter.WireReceiverPort.NetworkSocketEight;
                        }
                    case 8:
                        {
                            return PacketConverter.WireReceiverPort.NetworkSocketNine;
                        }
                    case 9:
                        {
                            return PacketConverter.WireReceiverPort.NetworkSocketTen;
                        }
                }
            }
            else if (receiverPort as BluetoothReceiverPort != null)
            {
                switch (receiverPort.PortIndex)
                {
                    case 0:
                        {
                            return PacketConverter.WireReceiverPort.BluetoothGNSS;
                        }
                    
                    case 1:
                        {
                            return PacketConverter.WireReceiverPort.BluetoothOne;
                        }
                    
                    case 2:
                        {
                            return PacketConverter.WireReceiverPort.BluetoothTwo;
                        }
                    
                    case 3:
                        {
                            return PacketConverter.WireReceiverPort.BluetoothThree;
                        }
                }
            }
            else if(receiverPort as IAP2ReceiverPort != null)
            {
                switch(receiverPort.PortIndex)
                {
                    case 0:
                        return PacketConverter.WireReceiverPort.IAP2GNSS;
                    case 1:
                        return PacketConverter.WireReceiverPort.IAP2NMEA;
                    case 2:
                        return PacketConverter.WireReceiverPort.IAP2Correction;
                }
            }
            return PacketConverter.WireReceiverPort.None;
        }

        /// <summary>
        /// Copies only the Connected (1) and NMEAOutput (2) bits; all other bits are dropped.
        /// Example: 3 gives Connected | NMEAOutput, and 4 gives None.
        /// </summary>
        private static ReceiverPort.PortCapabilitiesType FromWireReceiverPortCapabilities(PacketConverter.WireReceiverPortCapabilities wireReceiverPortCapabilities)
        {
            ReceiverPort.PortCapabilitiesType portCapabilities = ReceiverPort.PortCapabilitiesType.None;

            if ((wireReceiverPortCapabilities & PacketConverter.WireReceiverPortCapabilities.Connected) == PacketConverter.WireReceiverPortCapabilities.Connected)
            {
                portCapabilities |= ReceiverPort.PortCapabilitiesType.Connected;
            }

            if ((wireReceiverPortCapabilities & PacketConverter.WireReceiverPortCapabilities.NMEAOutput) == PacketConverter.WireReceiverPortCapabilities.NMEAOutput)
            {
                portCapabilities |= ReceiverPort.PortCapabilitiesType.NMEAOutput;
            }

            return portCapabilities;
        }

        #endregion

        #region Misc

        /// <summary>
        /// Reads two bytes. The first, held in serialID, is passed to SVID unchanged. The second is
        /// the constellation code 0 to 7 from WireGNSSType; an unknown code gives GNSSType.Invalid
        /// with a warning.
        /// </summary>
        private static SVID ToSVID(Byte[] data, ref Int32 frameIndex)
        {
            CheckArgument(data);
            try
            {
                Byte serialID = PacketFramer.GetByte(data, ref frameIndex);
                Byte systemType = PacketFramer.GetByte(data, ref frameIndex);

                GNSSType gnssType;
                switch ((PacketConverter.WireGNSSType)systemType)
                {
                    case WireGNSSType.Invalid:
                        {
                            gnssType = GNSSType.Invalid;
                            break;
                        }
                    case WireGNSSType.GPS:
                        {
                            gnssType = GNSSType.GPS;
                            break;
                        }
                    case WireGNSSType.SBAS:
                        {
                            gnssType = GNSSType.SBAS;
                            break;
                        }
                    case WireGNSSType.GLONASS:
                        {
                            gnssType = GNSSType.GLONASS;
                            break;
                        }
                    case WireGNSSType.Galileo:
                        {
                            gnssType = GNSSType.Galileo;
                            break;
                        }
                    case WireGNSSType.QZSS:
                        {
                            gnssType = GNSSType.QZSS;
                            break;
                        }
                    case WireGNSSType.BeiDou:
                        {
                            gnssType = GNSSType.BeiDou;
                            break;
                        }
                    case WireGNSSType.OmniSTAR:
                        {
                            gnssType = GNSSType.OmniSTAR;
                            break;
                        }
                    default:
                        {
                            gnssType = GNSSType.Invalid;
                            AssertFail("Unknown SVID System Type", "Received GNSSType: {0}", systemType);
                            break;
                        }
                }

                return new SVID(serialID, gnssType);
            }
            catch (Exception ex)
            {
                Brimeto.Logging.Log.Instance(typeof(PacketConverter)).Error(ex.Message, ex);
                throw;
            } 
        }

        /// <summary>
        /// Reads UInt16, UInt32 and UInt16 in that order. C# evaluates constructor arguments left
        /// to right, which keeps these reads in wire order.
        /// </summary>
        private static WeekTime ToWeekTime(Byte[] data, ref Int32 frameIndex)
        {
            CheckArgument(data);
            try
            {
                return new WeekTime(PacketFramer.GetUInt16(data, ref frameIndex), PacketFramer.GetUInt32(data, ref frameIndex), PacketFramer.GetUInt16(data, ref frameIndex));
            }
            catch (Exception ex)
            {
                Brimeto.Logging.Log.Instance(typeof(PacketConverter)).Error(ex.Message, ex);
                throw;
            } 
        }

        /// <summary>
        /// Reads one band record: a band code, then a double and two flags for SVBandDetails. Every
        /// return path yields a value, so the nullable result is never null when the method
        /// returns; failures throw instead.
        /// </summary>
        private static KeyValuePair<SVBandType, SVBandDetails>? ToBandDetailsEntry(Byte[] data, ref Int32 frameIndex)
        {
            CheckArgument(data);
            try
            {
                Byte tempType = PacketFramer.GetByte(data, ref frameIndex);

                SVBandType type;
                // Band codes 0 to 14 map by name. Unknown codes become None with a warning.
                switch ((PacketConverter.WireSVBandType)tempType)
                {
                    case WireSVBandType.None:
                        {
                            type = SVBandType.None;
                            break;
                        }
                    case WireSVBandType.L1:
                        {
                            type = SVBandType.L1;
                            break;
                        }
                    case WireSVBandType.L2:
                        {
                            type = SVBandType.L2;                       
                            break;
                        }
                    case WireSVBandType.L5:
                        {
                            type = SVBandType.L5;
                            break;
                        }
                    case WireSVBandType.G1:
                        {
                            type = SVBandType.G1;
                            break;
                        }
                    case WireSVBandType.G2:
                        {
                            type = SVBandType.G2;
                            break;
                        }
                    case WireSVBandType.G3:
                        {
                            type = SVBandType.G3;
                            break;
                        }
                    case WireSVBandType.E1:
                        {
                            type = SVBandType.E1;
                            break;
                        }
                    case WireSVBandType.E5A:
                        {
                            type = SVBandType.E5A;
                            break;
                        }
                    case WireSVBandType.E5B:
                        {
                            type = SVBandType.E5B;
                            break;
                        }
                    case WireSVBandType.E5AB:
                        {
                            type = SVBandType.E5AB;
                            break;
                        }
					case WireSVBandType.E6:
						{
							type = SVBandType.E6;
							break;
						}
                    case PacketConverter.WireSVBandType.B1:
                        {
                            type = SVBandType.B1;
                            break;
                        }
                    case PacketConverter.WireSVBandType.B2:
                        {
                            type = SVBandType.B2;
                            break;
                        }
                    case PacketConverter.WireSVBandType.B3:
                        {
                            type = SVBandType.B3;
                            break;
                        }
                    default:
                        {
                            type = SVBandType.None;
                            AssertFail("Unknown SVBandType", "Received SVBandType: {0}", tempType);
                            break;
                        }
                }

                // The three reads run left to right as constructor arguments: a double, then two
                // flags.
                SVBandDetails details = new SVBandDetails(PacketFramer.GetDouble(data, ref frameIndex), PacketFramer.GetBool(data, ref frameIndex), PacketFramer.GetBool(data, ref frameIndex));

                return new KeyValuePair<SVBandType, SVBandDetails>(type, details);
            }
            catch (Exception ex)
            {
                Brimeto.Logging.Log.Instance(typeof(PacketConverter)).Error(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// The band count here is a four-byte Int32, unlike the one-byte counts used elsewhere.
        /// Entries are keyed by band type, so two entries that decode to the same type make
        /// Dictionary.Add throw ArgumentException, which is logged and rethrown. That includes two
        /// unknown codes, since both become None.
        /// </summary>
        private static Dictionary<SVBandType, SVBandDetails> ToBandDetails(Byte[] data, ref Int32 frameIndex)
        {
            CheckArgument(data);
            try
            {
                Dictionary<SVBandType, SVBandDetails> details = new Dictionary<SVBandType, SVBandDetails>();
                
                Int32 tempCount = PacketFramer.GetInt32(data, ref frameIndex);
                // A zero count returns the empty dictionary at once. A negative count also reads
                // nothing, because the loop never runs.
                if (tempCount == 0)
                {
                    return details;
                }
                
                Int32 i = 0;

                KeyValuePair<SVBandType, SVBandDetails>? pair = null;
                for (; i < tempCount; i++)
                {
                    pair = PacketConverter.ToBandDetailsEntry(data, ref frameIndex);
                    details.Add(pair.Value.Key, pair.Value.Value);
                }

                return details;
            }
            catch (Exception ex)
            {
                Brimeto.Logging.Log.Instance(typeof(PacketConverter)).Error(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Satellite record layout: SVID, band details, elevation, azimuth, then the tracked,
        /// disabled, unhealthy and used flags. Constructor arguments are evaluated before the
        /// object initialiser, so the SVID and bands are read first and the initialiser fields
        /// follow in textual order.
        /// </summary>
        private static SatelliteDetails ToSatelliteDetails(Byte[] data, ref Int32 frameIndex)
        {
            CheckArgument(data);
            try
            {
                return new SatelliteDetails(ToSVID(data, ref frameIndex), ToBandDetails(data, ref frameIndex))
                           {
                               Elevation = PacketFramer.GetDouble(data, ref frameIndex),
                               Azimuth = PacketFramer.GetDouble(data, ref frameIndex),
                               IsTracked = PacketFramer.GetBool(data, ref frameIndex),
                               IsDisabled = PacketFramer.GetBool(data, ref frameIndex),
                               IsUnhealthy = PacketFramer.GetBool(data, ref frameIndex),
                               IsUsed = PacketFramer.GetBool(data, ref frameIndex)
                           };
            }
            catch (Exception ex)
            {
                Brimeto.Logging.Log.Instance(typeof(PacketConverter)).Error(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Reads one count byte, then that many two-byte SVID records. A count of 0 returns null
        /// rather than an empty collection.
        /// </summary>
        private static ReadOnlyCollection<SVID> ToSVIDArray(Byte[] data, ref Int32 frameIndex)
        {
            CheckArgument(data);
            try
            {
                int tempCount = PacketFramer.GetByte(data, ref frameIndex);
                if (tempCount == 0)
                {
                    return null;
                }

                List<SVID> list = new List<SVID>(tempCount);
                int index;
                for (index = 0; index < tempCount; index++)
                {
                    list.Add(PacketConverter.ToSVID(data, ref frameIndex));
                }
                // The list is copied to an array before wrapping, so the returned collection
                // cannot be changed through the list.
                return new ReadOnlyCollection<SVID>(list.ToArray());
            }
            catch (Exception ex)
            {
                Brimeto.Logging.Log.Instance(typeof(PacketConverter)).Error(ex.Message, ex);
                throw;
            }
        }

        #region Position Solution

        /// <summary>
        /// Reads three doubles, then a flag, and passes them straight to Position3D in read order.
        /// </summary>
        private static Position3D ToPosition(Byte[] data, ref Int32 frameIndex)
        {
            CheckArgument(data);
            try
            {
                return new Position3D(PacketFramer.GetDouble(data, ref frameIndex), PacketFramer.GetDouble(data, ref frameIndex), PacketFramer.GetDouble(data, ref frameIndex),
                                      PacketFramer.GetBool(data, ref frameIndex));
            }
            catch (Exception ex)
            {
                Brimeto.Logging.Log.Instance(typeof(PacketConverter)).Error(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Reads two doubles. Used for both 2D velocity and CEA.
        /// </summary>
        private static Axis2D ToAxis2D(Byte[] data, ref Int32 frameIndex)
        {
            CheckArgument(data);
            try
            {
                return new Axis2D(PacketFramer.GetDouble(data, ref frameIndex), PacketFramer.GetDouble(data, ref frameIndex));
            }
            catch (Exception ex)
            {
                Brimeto.Logging.Log.Instance(typeof(PacketConverter)).Error(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Reads three doubles. Used for both 3D velocity and QA/QC info.
        /// </summary>
        private static Axis3D ToAxis3D(Byte[] data, ref Int32 frameIndex)
        {
            CheckArgument(data);
            try
            {
                return new Axis3D(PacketFramer.GetDouble(data, ref frameIndex), PacketFramer.GetDouble(data, ref frameIndex), PacketFramer.GetDouble(data, ref frameIndex));
            }
            catch (Exception ex)
            {
                Brimeto.Logging.Log.Instance(typeof(PacketConverter)).Error(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Reads two doubles, passed to Heading in read order.
        /// </summary>
        private static Heading ToHeading(Byte[] data, ref Int32 frameIndex)
        {
            CheckArgument(data);
            try
            {
                return new Heading(PacketFramer.GetDouble(data, ref frameIndex), PacketFramer.GetDouble(data, ref frameIndex));
            }
            catch (Exception ex)
            {
                Brimeto.Logging.Log.Instance(typeof(PacketConverter)).Error(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Reads four doubles, passed to DOPInfo in read order.
        /// </summary>
        private static DOPInfo ToDOPInfo(Byte[] data, ref Int32 frameIndex)
        {
            CheckArgument(data);
            try
            {
                return new DOPInfo(PacketFramer.GetDouble(data, ref frameIndex), PacketFramer.GetDouble(data, ref frameIndex), PacketFramer.GetDouble(data, ref frameIndex),
                                   PacketFramer.GetDouble(data, ref frameIndex));
            }
            catch (Exception ex)
            {
                Brimeto.Logging.Log.Instance(typeof(PacketConverter)).Error(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Reads all seven augmentation bytes before decoding any of them: solution, engine,
        /// source, occupation, frequency, network, RTX. An unknown code in one field therefore
        /// never stops the later fields from being read. Each unknown code falls back to Unknown or
        /// None with a warning.
        /// </summary>
        private static Augmentation ToAugmentation(Byte[] data, ref Int32 frameIndex)
        {
            CheckArgument(data);
            try
            {
                Byte wireAugmentationSolutionType = PacketFramer.GetByte(data, ref frameIndex);
                Byte wireAugmentationEngineType = PacketFramer.GetByte(data, ref frameIndex);
                Byte wireAugmentationSourceType = PacketFramer.GetByte(data, ref frameIndex);
                Byte wireAugmentationOccupationType = PacketFramer.GetByte(data, ref frameIndex);
                Int32 wireAugmentationFrequencyType = PacketFramer.GetByte(data, ref frameIndex);
                Augmentation.NetworkType networkType = ToAugmentationNetworkType(data, ref frameIndex);
                Augmentation.RTXType rtxType = ToAugmentationRTXType(data, ref frameIndex);

                Augmentation.SolutionType augmenationSolutionType;

                // Solution codes: 0 Uncorrected, 1 Unknown, 2 CodeCorrected, 3 CarrierFloat, 4
                // CarrierFixed.
                switch ((PacketConverter.WireAugmentationSolutionType)wireAugmentationSolutionType)
                {
                    case WireAugmentationSolutionType.Uncorrected:
                        {
                            augmenationSolutionType = Augmentation.SolutionType.Uncorrected;
                            break;
                        }
                    case WireAugmentationSolutionType.Unknown:
                        {
                            augmenationSolutionType = Augmentation.SolutionType.Unknown;
                            break;
                        }
                    case WireAugmentationSolutionType.CodeCorrected:
                        {
                            augmenationSolutionType = Augmentation.SolutionType.CodeCorrected;
                            break;
                        }
                    case WireAugmentationSolutionType.CarrierFloat:
                        {
                            augmenationSolutionType = Augmentation.SolutionType.CarrierFloat;
                            break;
                        }
                    case WireAugmentationSolutionType.CarrierFixed:
                        {
                            augmenationSolutionType = Augmentation.SolutionType.CarrierFixed;
                            break;
                        }
                    default:
                        {
                            augmenationSolutionType = Augmentation.SolutionType.Unknown;
                            AssertFail("Unknown Augmentation SolutionType", "Received SolutionType: {0}", wireAugmentationSolutionType);
                            break;
                        }
                }

                Augmentation.EngineType augmentationEngineType;

                // Wire engine codes OmniSTAR (5) and WARTK (6) exist in WireAugmentationEngineType
                // but have no case here, so they become Unknown with a warning.
                switch ((PacketConverter.WireAugmentationEngineType)wireAugmentationEngineType)
                {
                    case WireAugmentationEngineType.None:
                        {
                            augmentationEngineType = Augmentation.EngineType.None;
                            break;
                        }
                    case WireAugmentationEngineType.Unknown:
                        {
                            augmentationEngineType = Augmentation.EngineType.Unknown;
                            break;
                        }
                    case WireAugmentationEngineType.RTX:
                        {
                            augmentationEngineType = Augmentation.EngineType.RTX;
                            break;
                        }
                    case WireAugmentationEngineType.SBAS:
                        {
                            augmentationEngineType = Augmentation.EngineType.SBAS;
                            break;
                        }
                    case WireAugmentationEngineType.RTK:
                        {
                            augmentationEngineType = Augmentation.EngineType.RTK;
                            break;
                        }
                    default:
                        {
                            augmentationEngineType = Augmentation.EngineType.Unknown;
                            AssertFail("Unknown Augmentation EngineType", "Received Augmentation EngineType: {0}", wireAugmentationEngineType);
                            break;
                        }
                }

                Augmentation.SourceType augmentationSourceType;

                // Wire source code OmniSTAR (4) likewise has no case here and becomes Unknown with
                // a warning.
                switch ((PacketConverter.WireAugmentationSourceType)wireAugmentationSourceType)
                {
                    case WireAugmentationSourceType.None:
                        {
                            augmentationSourceType = Augmentation.SourceType.None;
                            break;
                        }
                    case WireAugmentationSourceType.Unknown:
                        {
                            augmentationSourceType = Augmentation.SourceType.Unknown;
                            break;
                        }
                    case WireAugmentationSourceType.SBAS:
                        {
                            augmentationSourceType = Augmentation.SourceType.SBAS;
                            break;
                        }
                    case WireAugmentationSourceType.Internet:
                        {
                            augmentationSourceType = Augmentation.SourceType.Internet;
                            break;
                        }
                    default:
                        {
                            augmentationSourceType = Augmentation.SourceType.Unknown;
                            AssertFail("Unknown Augmentation Source Type", "Received Augmentation Source Type: {0}", wireAugmentationSourceType);
                            break;
                        }
                }

                Augmentation.OccupationType augmentationOccupationType;

                switch ((PacketConverter.WireAugmentationOccupationType)wireAugmentationOccupationType)
                {
                    case WireAugmentationOccupationType.None:
                        {
                            augmentationOccupationType = Augmentation.OccupationType.None;
                            break;
                        }
                    case WireAugmentationOccupationType.Unknown:
                        {
                            augmentationOccupationType = Augmentation.OccupationType.Unknown;
                            break;
                        }
                    case WireAugmentationOccupationType.Static:
                        {
                            augmentationOccupationType = Augmentation.OccupationType.Static;
                            break;
                        }
                    case WireAugmentationOccupationType.Kinematic:
                        {
                            augmentationOccupationType = Augmentation.OccupationType.Kinematic;
                            break;
                        }
                    default:
                        {
                            augmentationOccupationType = Augmentation.OccupationType.Unknown;
                            AssertFail("Unknown Augmentation occupation type", "Received Augmentation Occupation Type: {0}", wireAugmentationOccupationType);
                            break;
                        }
                }

			    // The frequency byte is a bit set: 0x01 adds L1, 0x02 adds L2, and 0x80 replaces
			    // the result with Unknown. Example: 0x03 gives L1 | L2, while 0x83 gives Unknown.
			    // Other bits are ignored without a warning.
			    Augmentation.FrequencyType augmentationFrequencyType = Augmentation.FrequencyType.None;

			    if ((wireAugmentationFrequencyType & 0x01) == 0x01)
			    {
				    augmentationFrequencyType |= Augmentation.FrequencyType.L1;
			    }

			    if ((wireAugmentationFrequencyType & 0x02) == 0x02)
			    {
				    augmentationFrequencyType |= Augmentation.FrequencyType.L2;
			    }

			    if ((wireAugmentationFrequencyType & 0x80) == 0x80)
			    {
				    augmentationFrequencyType = Augmentation.FrequencyType.Unknown;
			    }

                return new Augmentation(augmenationSolutionType, augmentationEngineType, augmentationSourceType, augmentationOccupationType, augmentationFrequencyType, networkType,
                                        rtxType);
            }
            catch (Exception ex)
            {
                Brimeto.Logging.Log.Instance(typeof(PacketConverter)).Error(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Reads one byte through WireAugmentationNetworkType, codes 0 to 3. Unknown codes become
        /// None with a warning.
        /// </summary>
        private static Augmentation.NetworkType ToAugmentationNetworkType(Byte[] data, ref Int32 frameIndex)
        {
            try
            {
                Byte wireAugmentationNetworkType = PacketFramer.GetByte(data, ref frameIndex);
                Augmentation.NetworkType networkType;

                switch ((PacketConverter.WireAugmentationNetworkType)wireAugmentationNetworkType)
                {
                    case WireAugmentationNetworkType.None:
                        {
                            networkType = Augmentation.NetworkType.None;
                            break;
                        }
                    case WireAugmentationNetworkType.Local:
                        {
                            networkType = Augmentation.NetworkType.Local;
                            break;
                        }
                    case WireAugmentationNetworkType.Regional:
                        {
                            networkType = Augmentation.NetworkType.Regional;
                            break;
                        }
                    case WireAugmentationNetworkType.Global:
                        {
                            networkType = Augmentation.NetworkType.Global;
                            break;
                        }
                    default:
                        {
                            networkType = Augmentation.NetworkType.None;
                            AssertFail("Unknown augmentation RTX network type", "Received augmentation Network type: {0}", wireAugmentationNetworkType);
                            break;
                        }
                }

                return networkType;
            }
            catch (Exception ex)
            {
                Brimeto.Logging.Log.Instance(typeof(PacketConverter)).Error(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Reads one byte through WireAugmentationRTXType, codes 0 to 6. Unknown codes become None
        /// with a warning.
        /// </summary>
        private static Augmentation.RTXType ToAugmentationRTXType(Byte[] data, ref Int32 frameIndex)
        {
            try
            {
                Byte wireAugmentationRTXType = PacketFramer.GetByte(data, ref frameIndex);
                Augmentation.RTXType rtxType;

                switch ((PacketConverter.WireAugmentationRTXType)wireAugmentationRTXType)
                {
                    case WireAugmentationRTXType.None:
                        {
                            rtxType = Augmentation.RTXType.None;
                            break;
                        }
                    case WireAugmentationRTXType.CenterPoint:
                        {
                            rtxType = Augmentation.RTXType.CenterPoint;
                            break;
                        }
                    case WireAugmentationRTXType.xFill:
                        {
                            rtxType = Augmentation.RTXType.xFill;
                            break;
                        }
                    case WireAugmentationRTXType.RangePoint:
                        {
                            rtxType = Augmentation.RTXType.RangePoint;
                            break;
                        }
                    case WireAugmentationRTXType.FieldPoint:
                        {
                            rtxType = Augmentation.RTXType.FieldPoint;
                            break;
                        }
                    case WireAugmentationRTXType.ViewPoint:
                        {
                            rtxType = Augmentation.RTXType.ViewPoint;
                            break;
                        }
                        
                     case WireAugmentationRTXType.GVBS:
                        {
                            rtxType = Augmentation.RTXType.GVBS;
                            break;
                        }
                    default:
                        {
                            rtxType = Augmentation.RTXType.None;
                            AssertFail("Unknown augmentation RTX position type", "Received augmentation RTX position type: {0}", wireAugmentationRTXType);
                            break;
                        }
                }

                return rtxType;
            }
            catch (Exception ex)
            {
                Brimeto.Logging.Log.Instance(typeof(PacketConverter)).Error(ex.Message, ex);
                throw;
            }
        }

        #endregion
        
        #endregion

        #region Realtime Status

        /// <summary>
        /// Subscription codes have their own numbering, which differs from WireAugmentationRTXType:
        /// code 2 is RangePoint here but xFill in an augmentation record. Unknown codes become None
        /// with a warning.
        /// </summary>
        private static RTXSubscriptionType ToRTXSubscriptionType(Byte[] data, ref Int32 frameIndex)
        {
            try
            {
                Byte wireSubscriptionType = PacketFramer.GetByte(data, ref frameIndex);
                RTXSubscriptionType subscriptionType;

                switch ((PacketConverter.WireRTXSubscriptionType)wireSubscriptionType)
                {
                    case WireRTXSubscriptionType.None:
                        {
                            subscriptionType = RTXSubscriptionType.None;
                            break;
                        }
                    case WireRTXSubscriptionType.CenterPoint:
                        {
                            subscriptionType = RTXSubscriptionType.CenterPoint;
                            break;
                        }
                    case WireRTXSubscriptionType.RangePoint:
                        {
                            subscriptionType = RTXSubscriptionType.RangePoint;
                            break;
                        }
                    case WireRTXSubscriptionType.FieldPoint:
                        {
                            subscriptionType = RTXSubscriptionType.FieldPoint;
                            break;
                        }
                    case WireRTXSubscriptionType.ViewPoint:
                        {
                            subscriptionType = RTXSubscriptionType.ViewPoint;
                            break;
                        }
                    default:
                        {
                            subscriptionType = RTXSubscriptionType.None;
                            AssertFail("Unknown RTX Type", "Received RTX Type: {0}", wireSubscriptionType);
                            break;
                        }
                }

                return subscriptionType;
            }
            catch (Exception ex)
            {
                Brimeto.Logging.Log.Instance(typeof(PacketConverter)).Error(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Record layout: subscription type byte, update time and expiration time as Int64 tick
        /// counts, then an exemption byte. A tick count outside DateTime's range makes the DateTime
        /// constructor throw ArgumentOutOfRangeException, which is logged and rethrown.
        /// </summary>
        private static RTCStatusRTXSubscription ToRTXSubscriptionStatus(Byte[] data, ref Int32 frameIndex)
        {
            CheckArgument(data);
            try
            {
                RTXSubscriptionType type = ToRTXSubscriptionType(data, ref frameIndex);
                DateTime updateTime = new DateTime(PacketFramer.GetInt64(data, ref frameIndex));
                DateTime expirationTime = new DateTime(PacketFramer.GetInt64(data, ref frameIndex));

                Byte wireExpirationType = PacketFramer.GetByte(data, ref frameIndex);
                RTXExemptionType expirationType = RTXExemptionType.None;
                // Exemption codes 0 to 3 map by name. Any other code leaves None without a
                // warning.
                switch ((PacketConverter.WireRTXExemptionType)wireExpirationType)
                {
                    case WireRTXExemptionType.E1:
                        {
                            expirationType = RTXExemptionType.E1;
                            break;
                        }
                    case WireRTXExemptionType.E2:
                        {
                            expirationType = RTXExemptionType.E2;
                            break;
                        }
                    case WireRTXExemptionType.E3:
                        {
                            expirationType = RTXExemptionType.E3;
                            break;
                        }
                    case WireRTXExemptionType.None:
                        {
                            break;
                        }
                }
                
                return new RTCStatusRTXSubscription(type, updateTime, expirationTime, expirationType);
            }
            catch (Exception ex)
            {
                Brimeto.Logging.Log.Instance(typeof(PacketConverter)).Error(ex.Message, ex);
                throw;
            }
        }

        #endregion Realtime Status


        /// <summary>
        /// Single framing point: every public ToPacket overload ends here with its packet ID and
        /// payload, null for ID-only requests, and PacketFramer.CreatePacket builds the finished
        /// packet.
        /// </summary>
        private static Byte[] ToPacket(UInt16 id, Byte[] data)
        {
            try
            {
                return PacketFramer.CreatePacket(id, data);
            }
            catch (Exception ex)
            {
                Brimeto.Logging.Log.Instance(typeof(PacketConverter)).Error(ex.Message, ex);
                throw;
            }
        }

        #endregion ToResponse methods
        
        #region Wire Receiver Port
        
        /// <summary>
        /// Bits of the four-byte port capability mask in the connected payload, decoded by
        /// FromWireReceiverPortCapabilities.
        /// </summary>
        private enum WireReceiverPortCapabilities
        {
            None = 0,
            Connected = 1,
            NMEAOutput = 2
        }

        /// <summary>
        /// Wire port IDs, grouped in ranges by port class. Both FromWireReceiverPort and
        /// ToWireReceiverPort switch on these values, so changing one value changes both
        /// directions.
        /// </summary>
        private enum WireReceiverPort
        {
            None = 0,
            SerialOne = 1,
            SerialTwo = 2,
            SerialThree = 3,
            SerialFour = 4,
            USBOne = 20,
            NetworkSocketOne = 30,
            NetworkSocketTwo = 31,
            NetworkSocketThree = 32,
            NetworkSocketFour = 33,
            NetworkSocketFive = 34,
            NetworkSocketSix = 35,
            NetworkSocketSeven = 36,
            NetworkSocketEight = 37,
            NetworkSocketNine = 38,
            NetworkSocketTen = 39,
            BluetoothGNSS = 40,
            BluetoothOne = 41,
            BluetoothTwo = 42,
            BluetoothThree = 43,
            IAP2NMEA = 50,
            IAP2GNSS = 51,
            IAP2Correction = 52
        }

        #endregion Wire Receiver Port

        #region Generic wire enumerations used by common data objects

        /// <summary>
        /// Constellation codes decoded in ToSVID.
        /// </summary>
        private enum WireGNSSType
        {
            Invalid = 0,
            GPS = 1,
            SBAS = 2,
            GLONASS = 3,
            Galileo = 4,
            QZSS = 5,
            BeiDou = 6,
            OmniSTAR = 7,
        }

        /// <summary>
        /// Band codes decoded in ToBandDetailsEntry.
        /// </summary>
        private enum WireSVBandType
        {
            None = 0,
            L1 = 1,
            L2 = 2,
            L5 = 3,
            G1 = 4,
            G2 = 5,
            G3 = 6,
            E1 = 7,
            E5A = 8,
            E5B = 9,
            E5AB = 10,
            E6 = 11,
            B1 = 12,
            B2 = 13,
            B3 = 14,
        }

        #endregion Generic wire enumerations used by common data objects

        #region Wire Receiver Operation Types

        private enum WireReceiverOperationType
        {
            None = 0,
            InstallOption = 1,
            Reset = 2,
            PowerDown = 3,
            NMEAOutputApplied = 4
        }

        #endregion Wire Receiver Operation Types

        #region Wire Reason types

        private enum WireConnectFailedReason
        {
            Unknown = 0,
            FailedToOpen = 1,
            FailedToConnect = 2,
            TimeoutOccurred = 3,
            BadUri = 4
        }

        private enum WireDisconnectedReason
        {
            Unknown = 0,
            Normal = 1,
            TimeoutOccurred = 2,
            ReceiverReset = 3,
            ReceiverPowerDown = 4,
            NMEAOutputApplied = 5,
        }

        #endregion

        #region Wire Augmentation types

        private enum WireAugmentationEngineType
        {
            None = 0,
            Unknown = 1,
            RTX = 2,
            SBAS = 3,
            RTK = 4,
            OmniSTAR = 5,
            WARTK = 6
        }

        /// <summary>
        /// Bit values of the augmentation frequency byte. ToAugmentation tests the same values as
        /// the literals 0x01, 0x02 and 0x80.
        /// </summary>
        [Flags]
        private enum WireAugmentationFrequencyType
        {
            None = 0,
            L1 = 0x01,
            L2 = 0x02,
            Unknown = 0x80
        }

        private enum WireAugmentationNetworkType
        {
            None = 0,
            Local = 1,
            Regional = 2,
            Global = 3,
        };

        private enum WireAugmentationOccupationType
        {
            None = 0,
            Unknown = 1,
            Static = 2,
            Kinematic = 3,
        }

        private enum WireAugmentationRTXType
        {
            None = 0,
            CenterPoint = 1,
            xFill = 2,
            RangePoint = 3,
            FieldPoint = 4,
            ViewPoint = 5,
            GVBS = 6
        }

        private enum WireAugmentationSolutionType
        {
            Uncorrected = 0,
            Unknown = 1,
            CodeCorrected = 2,
            CarrierFloat = 3,
            CarrierFixed = 4
        }

        private enum WireAugmentationSourceType
        {
            None = 0,
            Unknown = 1,
            SBAS = 2,
            Internet = 3,
            OmniSTAR = 4
        }

        #endregion Wire Augmentation types

        #region Wire Realtime Status

        private enum WireInternetConnectionErrorType
        {
            None = 0,
            NotAuthorised = 1,
            InvalidSettings = 2,
            CannotOpenConnection = 3,
            ServerNotResponding = 4,
            NoNetworkAvailable = 5,
            ConnectionDropped = 6,
            WaitingForPosition = 7,
        }

        private enum WireInternetServerType
        {
            None = 0,
            Direct = 1,
            NTRIP = 2,
            RTX = 3,
        }

        /// <summary>
        /// The gaps in this numbering are the satellite codes that ToOmniSTARSettings reports as
        /// unknown.
        /// </summary>
        private enum WireOmniSTARSatelliteType
        {
            AutoSelect = 0,
            Custom = 1,
            IOR = 3,
            POR = 4,
            ESAT = 5,
            AORW = 7,
            ASAT = 8,
            AUSAT = 9,
            MSVW = 10,
            MSVC = 11,
            MSVE = 12,
            RTXAP = 15,
            RTXSA = 17,
            RTXIO = 19,
            RTXNA = 20,
            RTXEA = 21,
        }

        private enum WireOmniSTARServiceType
        {
            Off = 0,
            AutoTrack = 1,
            VBS = 2,
            XP = 3,
            HP = 4,
            HPXP = 5,
            G2 = 6,
            HPG2 = 7,
            RTX = 8
        }

        private enum WireOmniSTARStatusType
        {
            None = 0,
            Off = 1,
            Searching = 2,
            Acquired = 3
        }

        /// <summary>
        /// Target codes for the frequency switch in ToPacket(ReceiverConfiguration).
        /// </summary>
        private enum WirePositionFrequencyType
        {
            None = 0,
            OneHz = 1,
            TwoHz = 2,
            FiveHz = 3,
            TenHz = 4
        }

        private enum WireRTXErrorType
        {
            None = 0,
            MarineArea = 1
        }

        private enum WireRTXExemptionType
        {
            None = 0, // This means not exempt
            E1 = 1,
            E2 = 2,
            E3 = 3,
        }

        private enum WireRTXSubscriptionType
        {
            None = 0,
            CenterPoint = 1,
            RangePoint = 2,
            FieldPoint = 3,
            ViewPoint = 4,
        }

        #endregion Wire Realtime Status

        #region Common data conversion methods
        
        /// <summary>
        /// Rejects a null or zero-length payload before parsing. Parsers call it first, so an empty
        /// response fails here with ArgumentException instead of partway through a read.
        /// </summary>
        private static void CheckArgument(Byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data is null");
            }

            if (data.Length == 0)
            {
                throw new ArgumentException("data is zero length");
            }
        }

        /// <summary>
        /// Null check for request objects. Overload resolution picks this version for any argument
        /// that is not a Byte[].
        /// </summary>
        private static void CheckArgument(Object dataObject)
        {
            if (dataObject == null)
            {
                throw new ArgumentNullException("dataObject is null");
            }
        }

        private static void CheckArguments(Stream stream, Byte[] data)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream is null");
            }

            if (data == null)
            {
                throw new ArgumentNullException("data is null");
            }

            if (data.Length == 0)
            {
                throw new ArgumentException("data is zero length");
            }
        }

        /// <summary>
        /// Used by ToPacket(Stream, RTCSettings) to reject a null stream or a null settings object
        /// before writing.
        /// </summary>
        private static void CheckArguments(Stream stream, Object dataObject)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream is null");
            }

            if (dataObject == null)
            {
                throw new ArgumentNullException("dataObject is null");
            }
        }

        /// <summary>
        /// Soft assertion: when the condition is false it formats the message with the invariant
        /// culture and logs "title - message" as a warning. It never throws, so decoding continues
        /// with whatever fallback the caller chose.
        /// </summary>
        private static void Assert(Boolean condition, String title, String messageFormat, params object[] arguments)
        {
            String message = String.Empty;

            if (!condition)
            {
                message = String.Format(CultureInfo.InvariantCulture, messageFormat, arguments);
                Brimeto.Logging.Log.Instance(typeof (PacketConverter)).Warn(title + " - " + message);
            }
        }
        
        /// <summary>
        /// Unconditional form of Assert, called in default switch branches to log a wire value that
        /// has no mapping.
        /// </summary>
        private static void AssertFail(String title, String messageFormat, params object[] arguments)
        {
            Assert(false, title, messageFormat, arguments);
        }
        
        #endregion Data conversion methods
    }
}
