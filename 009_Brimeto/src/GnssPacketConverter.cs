/*
 * Converts between in-memory GNSS objects and the version 2 byte packets exchanged with a device.
 * The parse methods walk one byte array with a shared ref offset. Each one reads its own fields
 * and leaves the offset on the next field, so nested parsers must run in exactly the order the
 * writer emitted those fields. The ToPacket overloads serialize objects into a MemoryStream
 * through StreamAccessor and then frame the payload with a packet id, while the Stream overloads
 * write sub-blocks that several packets reuse. Most enum values are mapped to fixed wire codes,
 * and most methods log an exception before rethrowing it. One instance also remembers the last
 * week time and the last two centre-point RTX subscriptions, and later subscription packets depend
 * on these.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using Brimeto.GNSSDirect.Server;
using Brimeto.GNSSDirect.Server.Localization;
using Brimeto.GNSSDirect.Server.v2;
using Brimeto.Logging;
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.GNSS.Core;
using Brimeto.PacificBay.GNSS.Core.Constants;
using Brimeto.PacificBay.GNSS.Core.Data;
using Brimeto.PacificBay.GNSS.Core.Data.Epoch;
using Brimeto.PacificBay.GNSS.Corrections;
using Brimeto.PacificBay.GNSS.Engine;
using Brimeto.PacificBay.GNSS.System.Core;
using Brimeto.PacificBay.GNSS.System.GNSS;
using Brimeto.PacificBay.GNSS.System.GNSS.Data;
using Brimeto.PacificBay.GNSS.System.GNSS.RTC;
using Brimeto.PacificBay.GNSS.System.GNSS.RTC.ReceivedData;
using Brimeto.PacificBay.GNSS.System.GNSS.RTC.SendData;
using Brimeto.PacificBay.GNSS.System.GNSS.RTC.Settings;
using Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types;
using Brimeto.PacificBay.GNSS.System.GNSS.ReceivedData.Status;
using Brimeto.PacificBay.GNSS.System.GNSS.SendData;
using Brimeto.PacificBay.GNSS.System.GNSS.SendData.Types;
using Augmentation = Brimeto.PacificBay.GNSS.Core.Data.Augmentation;
using DisconnectedReason = Brimeto.PacificBay.GNSS.Engine.DisconnectedReason;
using Heading = Brimeto.PacificBay.GNSS.Core.Data.Heading;
using SatelliteDetails = Brimeto.PacificBay.GNSS.Core.Data.SatelliteDetails;

/// <summary>
/// Derives from PacketConverterBase and passes it protocol version 2. The converter is not
/// stateless: its three fields carry data from one packet call to the next. What a subscription
/// packet contains can therefore depend on which week-time and subscription packets this same
/// instance wrote before it.
/// </summary>
internal class GnssPacketConverter : PacketConverterBase
{
    /// <summary>
    /// The GPS time most recently sent through ToPacket(IWeekTime). The RTX subscription merge
    /// compares subscription dates against it. While it is still null the merge uses
    /// DateTime.UtcNow instead, so the result can change once the first week-time packet has gone
    /// out.
    /// </summary>
    private GPSDateTime datetime;
    /// <summary>
    /// The last CenterPointFastInit subscription found in a subscription dictionary. It is kept so
    /// that a later dictionary which lacks that key can still take part in the merge.
    /// </summary>
    private IRTCStatusRTXSubscription rtxDGPSsubcriptionType;
    /// <summary>
    /// The last CenterPoint subscription found in a subscription dictionary. It is cached for the
    /// same reason as the fast-init entry, and both must be non-null before the merge runs.
    /// </summary>
    private IRTCStatusRTXSubscription rtxSubcriptionType;

    /// <summary>
    /// The protocol version handed to the base constructor. It is always 2 for this converter.
    /// </summary>
    private static byte Version
    {
        get
        {
            return 2;
        }
    }

    #region Constructor

    public GnssPacketConverter() : base(Version)
    {
    }

    #endregion

    #region Version 2 From Device

    #region Connect Phase

    /// <summary>
    /// Converts the specified bytes to a ConnectRequest
    /// </summary>
    /// <param name="dataBytes">The array of bytes to convert</param>
    /// <returns>A ConnectRequest instance</returns>
    public virtual ConnectRequest ToConnectRequest(byte[] dataBytes)
    {
        // CheckArgument runs before the try block, so an argument failure it raises does not pass
        // through this method's logging catch.
        CheckArgument(dataBytes);

        try
        {
            int offset = 0;

            // The payload is a single string with a two-byte length prefix. If the text is not a
            // valid absolute URI, new Uri throws; the catch logs that exception and rethrows it
            // unchanged.
            return new ConnectRequest(new Uri(ByteAccessor.GetStringTwoByteCount(dataBytes, ref offset)));
        }
        catch (Exception ex)
        {
            Log.Instance(typeof(GnssPacketConverter)).Error(ex.Message, ex);

            throw;
        }
    }

    /// <summary>
    /// Converts the specified bytes to an IReceiverConfiguration instance
    /// </summary>
    /// <param name="dataBytes">The array of bytes to convert</param>
    /// <returns>An IReceiverConfiguration instance</returns>
    public virtual IReceiverConfiguration ParseReceiverConfiguration(byte[] dataBytes)
    {
        CheckArgument(dataBytes);

        try
        {
            int offset = 0;
            // The first byte is the length of the receiver settings block written by
            // ToPacket(Stream, IReceiverConfiguration). Adding one to it gives the offset of the
            // realtime block's own length byte. With the one-byte block the writer produces, the
            // first byte is 1 and realtimeIndex is 2.
            int realtimeIndex = ByteAccessor.GetByte(dataBytes, ref offset) + 1;
            byte rate = ByteAccessor.GetByte(dataBytes, ref offset);
            // Moving to realtimeIndex skips any receiver settings bytes beyond the rate. A longer
            // receiver block from some other writer would still leave the offset on the realtime
            // block's length byte.
            offset = realtimeIndex;
            // Reads past the realtime block's length byte without using its value, since
            // ParseRealtimeSettings knows the block's layout. In the example above the realtime
            // data begins at offset 3.
            ByteAccessor.GetByte(dataBytes, ref offset);

            return new ReceiverConfiguration
            {
                ReceiverSettings = new ReceiverSettings { PositionFrequency = (PositionFrequencyType)rate },
                RealtimeSettings = ParseRealtimeSettings(dataBytes, ref offset)
            };
        }
        catch (Exception ex)
        {
            Log.Instance(typeof(GnssPacketConverter)).Error(ex.Message, ex);

            throw;
        }
    }

    /// <summary>
    /// Converts the specified bytes to an IRealtimeSettings object
    /// </summary>
    /// <param name="dataBytes">The array of bytes to convert</param>
    /// <returns>An IRealtimeSettings object</returns>
    public virtual IRealtimeSettings ParseRealtimeSettings(byte[] dataBytes)
    {
        // Entry point for a buffer that holds nothing but realtime settings. It starts at offset 0
        // and delegates to the ref overload, which ParseReceiverConfiguration also calls partway
        // through its buffer.
        CheckArgument(dataBytes);

        try
        {
            int offset = 0;
            return this.ParseRealtimeSettings(dataBytes, ref offset);
        }
        catch (Exception ex)
        {
            Log.Instance(typeof(GnssPacketConverter)).Error(ex.Message, ex);

            throw;
        }
    }

    /// <summary>
    /// Converts the specified bytes to an IRealtimeSettings object
    /// </summary>
    /// <param name="dataBytes">The array of bytes to convert</param>
    /// <returns>An IRealtimeSettings object</returns>
    public virtual IRealtimeSettings ParseRealtimeSettings(byte[] dataBytes, ref int offset)
    {
        CheckArgument(dataBytes);

        try
        {
            // The two-byte mask says which optional blocks follow the fixed RTC settings. They
            // appear in the order internet, OmniSTAR, SBAS, ITRF epoch, the same order
            // ToPacket(Stream, IRealtimeSettings) writes them. Changing the order on one side
            // alone shifts every later field.
            RealtimeFlags mask = (RealtimeFlags)ByteAccessor.GetUInt16(dataBytes, ref offset);
            // A working copy of the mask. Each block that is parsed clears its bit here, so any
            // bit still set at the end belongs to a block this parser does not understand.
            RealtimeFlags maskBeingUsed = mask;
            // The RTC settings (source, backup and antenna type) always come straight after the
            // mask, whatever flags are set. They are parsed even when the mask is zero.
            RTCSettings settings = this.ParseRtcSettings(dataBytes, ref offset);
            RTCSettingsInternet internetSettings = null;
            RTCSettingsOmniSTAR omnistarSettings = null;
            RTCSettingsSBAS sbasSettings = null;
            RTCSettingsITRFEpoch itrfEpochSettings = null;

            if ((RealtimeFlags.HasInternetSettings == (RealtimeFlags.HasInternetSettings & mask)))
            {
                internetSettings = this.ParseInternetSettings(dataBytes, ref offset);
                maskBeingUsed &= ~RealtimeFlags.HasInternetSettings;
            }

            if ((RealtimeFlags.HasOmniStarSettings == (RealtimeFlags.HasOmniStarSettings & mask)))
            {
                omnistarSettings = this.ParseOmniStarSettings(dataBytes, ref offset);
                maskBeingUsed &= ~RealtimeFlags.HasOmniStarSettings;
            }

            if ((RealtimeFlags.HasSbasSettings == (RealtimeFlags.HasSbasSettings & mask)))
            {
                sbasSettings = this.ToRTCSettingsSBAS(dataBytes, ref offset);
                maskBeingUsed &= ~RealtimeFlags.HasSbasSettings;
            }

            if ((RealtimeFlags.HasItrfEpochSettings == (RealtimeFlags.HasItrfEpochSettings & mask)))
            {
                itrfEpochSettings = this.ParseItrfEpochSettings(dataBytes, ref offset);
                maskBeingUsed &= ~RealtimeFlags.HasItrfEpochSettings;
            }

            // For example, a mask of 10 (internet 2 plus SBAS 8) parses those two blocks and
            // leaves 0. A mask with bit 1 set leaves 1, which is passed to Assert and formatted
            // into its message.
            Assert(maskBeingUsed == RealtimeFlags.NoSettings, Strings.GNSS_UnableToParseRealtimeSettings, Strings.GNSS_SettingsMaskFormat, new object[] { maskBeingUsed });

            // Reading and assigning are separate steps. Every flagged block has already been read
            // so that the offset stays correct, but only the blocks that fit the declared source
            // and backup are placed on the result.
            RealtimeSettings realtimeSettings = new RealtimeSettings();

            // A block that is present in the bytes but does not fit the source is read and then
            // dropped. For instance, an SBAS source with internet settings also in the mask keeps
            // only the SBAS block.
            switch (settings.Source)
            {
                case RTCSourceType.Internet:
                    if ((RealtimeFlags.HasInternetSettings == (RealtimeFlags.HasInternetSettings & mask)))
                    {
                        realtimeSettings.InternetSettings = internetSettings;
                    }
                    break;

                case RTCSourceType.OmniSTAR:
                    if ((RealtimeFlags.HasOmniStarSettings == (RealtimeFlags.HasOmniStarSettings & mask)))
                    {
                        realtimeSettings.OmniSTARSettings = omnistarSettings;
                    }
                    break;

                case RTCSourceType.OmniSTAR_and_Internet:
                    if ((RealtimeFlags.HasInternetSettings == (RealtimeFlags.HasInternetSettings & mask)))
                    {
                        realtimeSettings.InternetSettings = internetSettings;
                        realtimeSettings.OmniSTARSettings = omnistarSettings;
                    }
                    break;

                case RTCSourceType.SBAS:
                    if ((RealtimeFlags.HasSbasSettings == (RealtimeFlags.HasSbasSettings & mask)))
                    {
                        realtimeSettings.SBASSettings = sbasSettings;
                    }
                    break;

                case RTCSourceType.None:
                default:
                    break;
            }

            // The backup switch runs after the source switch. SBAS settings are therefore kept
            // when either the source or the backup is SBAS, and both cases assign the same parsed
            // object.
            switch (settings.BackupSource)
            {
                case RTCBackupSourceType.None:
                    break;

                case RTCBackupSourceType.SBAS:
                    // Only SBAS supported
                    if ((RealtimeFlags.HasSbasSettings == (RealtimeFlags.HasSbasSettings & mask)))
                    {
                        realtimeSettings.SBASSettings = sbasSettings;
                    }
                    break;
            }

            // The ITRF epoch block is attached whenever it was parsed, whatever the source is. It
            // stays null when its flag was not in the mask.
            realtimeSettings.ITRFEpochSettings = itrfEpochSettings;

            // Only the source, backup and antenna type are copied onto the result's own
            // RTCSettings. The RTCSettings object returned by ParseRtcSettings is not kept.
            realtimeSettings.RTCSettings.Source = settings.Source;
            realtimeSettings.RTCSettings.BackupSource = settings.BackupSource;
            realtimeSettings.RTCSettings.AntennaType = settings.AntennaType;

            return realtimeSettings;
        }
        catch (Exception ex)
        {
            // Each level of nested parsing logs an error as it passes through and then rethrows
            // it. One bad field found in ParseRtcSettings therefore produces log entries there,
            // here and in ParseReceiverConfiguration before it reaches the caller.
            Log.Instance(typeof(GnssPacketConverter)).Error(ex.Message, ex);

            throw;
        }
    }

    /// <summary>
    /// Converts the specified bytes to an RTCSettings object
    /// </summary>
    /// <param name="dataBytes">The array of bytes to convert</param>
    /// <returns>An RTCSettings object</returns>
    public virtual RTCSettings ParseRtcSettings(byte[] dataBytes, ref int offset)
    {
        CheckArgument(dataBytes);

        try
        {
            RTCSettings settings = new RTCSettings();
            // Reads the fixed header in wire order: the source byte, the backup byte, then a
            // 16-bit antenna type that is stored unchanged. ToPacket(Stream, IRTCSettings) writes
            // the same three fields in the same order.
            byte sourceByte = ByteAccessor.GetByte(dataBytes, ref offset);
            byte backupByte = ByteAccessor.GetByte(dataBytes, ref offset);
            ushort antennaType = ByteAccessor.GetUInt16(dataBytes, ref offset);

            // Source codes are 0 for none, 2 for internet, 3 for OmniSTAR, 4 for SBAS and 5 for
            // OmniSTAR plus internet. The writer uses the same RtcSourceWire table.
            switch ((RtcSourceWire)sourceByte)
            {
                case RtcSourceWire.NoSource:
                    settings.Source = RTCSourceType.None;
                    break;

                case RtcSourceWire.InternetSource:
                    settings.Source = RTCSourceType.Internet;
                    break;

                case RtcSourceWire.OmniStarSource:
                    settings.Source = RTCSourceType.OmniSTAR;
                    break;

                case RtcSourceWire.SbasSource:
                    settings.Source = RTCSourceType.SBAS;
                    break;

                case RtcSourceWire.InternetAndOmniStarSource:
                    settings.Source = RTCSourceType.OmniSTAR_and_Internet;
                    break;

                // Code 1 is reserved. It is rejected with its own message instead of the generic
                // invalid-parameter text, and the writer never produces it.
                case RtcSourceWire.ReservedSource:
                    throw new ArgumentOutOfRangeException(Strings.GNSS_OmniSTAROverSBASNotSupported);

                // Any code above 5 throws, which ends the whole realtime settings parse along with
                // any receiver configuration parse that contains it.
                default:
                    throw new ArgumentOutOfRangeException(string.Format(Strings.GNSS_InvalidParameter__0, sourceByte));
            }

            // Backup codes are 0 for no backup and 2 for SBAS. The reserved code 1, and anything
            // else, reach the default case and throw.
            switch ((BackupSourceWire)backupByte)
            {
                case BackupSourceWire.NoBackup:
                    settings.BackupSource = RTCBackupSourceType.None;
                    break;

                case BackupSourceWire.SbasBackup:
                    settings.BackupSource = RTCBackupSourceType.SBAS;
                    break;

                default:
                    throw new ArgumentOutOfRangeException(string.Format(Strings.GNSS_UnsupportedBackupType__0, backupByte));
            }

            settings.AntennaType = antennaType;

            return settings;
        }
        catch (Exception ex)
        {
            Log.Instance(typeof(GnssPacketConverter)).Error(ex.Message, ex);

            throw;
        }
    }

    /// <summary>
    /// Static, so the server type table can be used without an instance. Codes map 0 to None, 1 to
    /// Direct, 2 to NTRIP and 3 to RTX, and WriteInternetServerType writes the reverse mapping. An
    /// unknown byte throws after that byte has already been read.
    /// </summary>
    public static InternetServerType ReadInternetServerType(byte[] dataBytes, ref int offset)
    {
        try
        {
            byte serverByte = ByteAccessor.GetByte(dataBytes, ref offset);

            switch ((InternetServerWire)serverByte)
            {
                case InternetServerWire.NoServer:
                    return InternetServerType.None;

                case InternetServerWire.UriServer:
                    return InternetServerType.Direct;

                case InternetServerWire.UriWithNtripServer:
                    return InternetServerType.NTRIP;

                case InternetServerWire.NtripServer:
                    return InternetServerType.RTX;

                default:
                    throw new ArgumentOutOfRangeException(string.Format(Strings.GNSS_InternetServerTypeUnsupported__0, serverByte));
            }
        }
        catch (Exception ex)
        {
            Log.Instance(typeof(GnssPacketConverter)).Error(ex.Message, ex);

            throw;
        }
    }

    /// <summary>
    /// Converts the specified bytes to an RTCSettingsInternet object
    /// </summary>
    /// <param name="dataBytes">The array of bytes to convert</param>
    /// <returns>An RTCSettingsInternet object</returns>
    public virtual RTCSettingsInternet ParseInternetSettings(byte[] dataBytes, ref int offset)
    {
        CheckArgument(dataBytes);

        try
        {
            // Every server type starts with the same two header bytes: the server type code, then
            // the source base code. Both are read before the type decides what follows.
            InternetServerType serverType = ReadInternetServerType(dataBytes, ref offset);
            SourceBaseType sourceBaseType = SourceBaseType.VRS;
            byte sourceBaseByte = ByteAccessor.GetByte(dataBytes, ref offset);

            // Source base bytes are 0 = Auto, 1 = SingleBase and 2 = VRS. The writer uses the same
            // table, and anything else throws.
            switch (sourceBaseByte)
            {
                case 0:
                    sourceBaseType = SourceBaseType.Auto;
                    break;

                case 1:
                    sourceBaseType = SourceBaseType.SingleBase;
                    break;

                case 2:
                    sourceBaseType = SourceBaseType.VRS;
                    break;

                default:
                    throw new ArgumentOutOfRangeException(string.Format(Strings.GNSS_InternetServerTypeUnsupported__0, sourceBaseByte));
            }

            Uri uri = null;
            string mount = string.Empty;

            switch (serverType)
            {
                // A None server returns null after consuming only the two header bytes. No
                // string follows, matching the writer, which adds nothing for this type.
                case InternetServerType.None:
                    return null;

                // A direct server carries only its URI after the header, and it keeps the source
                // base read above.
                case InternetServerType.Direct:
                    try
                    {
                        uri = new Uri(ByteAccessor.GetStringTwoByteCount(dataBytes, ref offset));
                    }
                    catch (Exception ex)
                    {
                        // This inner catch logs a URI failure and rethrows it. The outer catch
                        // then logs the same exception a second time before it leaves the method.
                        Log.Instance(typeof(GnssPacketConverter)).Error(ex.Message, ex);

                        throw;
                    }

                    return new RTCSettingsInternet(serverType, sourceBaseType, uri);

                case InternetServerType.RTX:
                    try
                    {
                        mount = ByteAccessor.GetStringTwoByteCount(dataBytes, ref offset);
                    }
                    catch (Exception ex)
                    {
                        Log.Instance(typeof(GnssPacketConverter)).Error(ex.Message, ex);

                        throw;
                    }

                    // An RTX server is described only by its mount point string. The source base
                    // byte read above is not passed on in this case.
                    return new RTCSettingsInternet(mount);

                case InternetServerType.NTRIP:
                    try
                    {
                        uri = new Uri(ByteAccessor.GetStringTwoByteCount(dataBytes, ref offset));
                    }
                    catch (Exception ex)
                    {
                        Log.Instance(typeof(GnssPacketConverter)).Error(ex.Message, ex);

                        throw;
                    }

                    // ParseNtripSettings continues from the offset left just after the URI and
                    // moves it past its three strings. On return the offset points at whatever
                    // follows the internet block, such as an OmniSTAR block.
                    return new RTCSettingsInternet(sourceBaseType, uri, this.ParseNtripSettings(dataBytes, ref offset));

                default:
                    throw new ArgumentOutOfRangeException(string.Format(Strings.GNSS_InternetServerTypeUnsupported__0, serverType));
            }
        }
        catch (Exception ex)
        {
            Log.Instance(typeof(GnssPacketConverter)).Error(ex.Message, ex);

            throw;
        }
    }

    /// <summary>
    /// Converts the specified bytes to an ISettingsNTRIP interface
    /// </summary>
    /// <param name="dataBytes">The array of bytes to convert</param>
    /// <returns>An isettingsntrip interface</returns>
    public virtual ISettingsNTRIP ParseNtripSettings(byte[] dataBytes, ref int offset)
    {
        CheckArgument(dataBytes);

        try
        {
            // Reads three length-prefixed strings in a fixed order. The first is the source table
            // entry text, turned into an object by NTRIPSourceTableEntry.FromString; then come the
            // user name and the password. The writer produces the same order using
            // NTRIPSourceTableEntry.ToString.
            ISettingsNTRIP settings = new SettingsNTRIP();

            settings.SourceDetails = NTRIPSourceTableEntry.FromString(ByteAccessor.GetStringTwoByteCount(dataBytes, ref offset));
            settings.Username = ByteAccessor.GetStringTwoByteCount(dataBytes, ref offset);
            settings.Password = ByteAccessor.GetStringTwoByteCount(dataBytes, ref offset);

            return settings;
        }
        catch (Exception ex)
        {
            Log.Instance(typeof(GnssPacketConverter)).Error(ex.Message, ex);

            throw;
        }
    }

    /// <summary>
    /// Static helper used by ParseOmniStarSettings. It reads exactly one byte, and a code above 8
    /// throws.
    /// </summary>
    public static OmniSTARServiceType ReadOmniStarServiceType(byte[] dataBytes, ref int offset)
    {
        try
        {
            byte serviceByte = ByteAccessor.GetByte(dataBytes, ref offset);

            // Wire codes are the service types' own values.
            // WriteOmniStarServiceType uses the same table.
            switch ((OmniStarServiceWire)serviceByte)
            {
                case OmniStarServiceWire.ServiceCode0:
                    return OmniSTARServiceType.Off;

                case OmniStarServiceWire.ServiceCode1:
                    return OmniSTARServiceType.AutoTrack;

                case OmniStarServiceWire.ServiceCode2:
                    return OmniSTARServiceType.VBS;

                case OmniStarServiceWire.ServiceCode3:
                    return OmniSTARServiceType.XP;

                case OmniStarServiceWire.ServiceCode4:
                    return OmniSTARServiceType.HP;

                case OmniStarServiceWire.ServiceCode5:
                    return OmniSTARServiceType.HPXP;

                case OmniStarServiceWire.ServiceCode6:
                    return OmniSTARServiceType.G2;

                case OmniStarServiceWire.ServiceCode7:
                    return OmniSTARServiceType.HPG2;

                case OmniStarServiceWire.ServiceCode8:
                    return OmniSTARServiceType.RTX;

                default:
                    throw new ArgumentOutOfRangeException(string.Format(Strings.GNSS_InvalidParameter__0, serviceByte));
            }
        }
        catch (Exception ex)
        {
            Log.Instance(typeof(GnssPacketConverter)).Error(ex.Message, ex);

            throw;
        }
    }

    /// <summary>
    /// Converts the specified bytes to an RTCSettingsOmniSTAR object
    /// </summary>
    /// <param name="dataBytes">The array of bytes to convert</param>
    /// <returns>An RTCSettingsOmniSTAR object</returns>
    public virtual RTCSettingsOmniSTAR ParseOmniStarSettings(byte[] dataBytes, ref int offset)
    {
        CheckArgument(dataBytes);

        try
        {
            // Field order is the service byte, the satellite byte, a 32-bit frequency and a 16-bit
            // data rate. This matches ToPacket(Stream, IRTCSettingsOmniSTAR).
            RTCSettingsOmniSTAR settings = new RTCSettingsOmniSTAR { Service = ReadOmniStarServiceType(dataBytes, ref offset) };
            byte satelliteByte = ByteAccessor.GetByte(dataBytes, ref offset);

            // Only codes 0, 1, 3, 4, 5, 7 to 12, 15, 17 and 19 to 21 are accepted. Codes 2, 6, 13,
            // 14, 16 and 18 exist in OmniStarSatelliteWire but have no satellite type here, so
            // they throw.
            switch ((OmniStarSatelliteWire)satelliteByte)
            {
                case OmniStarSatelliteWire.SatelliteCode0:
                    settings.Satellite = OmniSTARSatelliteType.AutoSelect;
                    break;

                case OmniStarSatelliteWire.SatelliteCode1:
                    settings.Satellite = OmniSTARSatelliteType.Custom;
                    break;

                case OmniStarSatelliteWire.SatelliteCode3:
                    settings.Satellite = OmniSTARSatelliteType.IOR;
                    break;

                case OmniStarSatelliteWire.SatelliteCode4:
                    settings.Satellite = OmniSTARSatelliteType.POR;
                    break;

                case OmniStarSatelliteWire.SatelliteCode5:
                    settings.Satellite = OmniSTARSatelliteType.ESAT;
                    break;

                case OmniStarSatelliteWire.SatelliteCode7:
                    settings.Satellite = OmniSTARSatelliteType.AORW;
                    break;

                case OmniStarSatelliteWire.SatelliteCode8:
                    settings.Satellite = OmniSTARSatelliteType.ASAT;
                    break;

                case OmniStarSatelliteWire.SatelliteCode9:
                    settings.Satellite = OmniSTARSatelliteType.AUSAT;
                    break;

                case OmniStarSatelliteWire.SatelliteCode10:
                    settings.Satellite = OmniSTARSatelliteType.MSVW;
                    break;

                case OmniStarSatelliteWire.SatelliteCode11:
                    settings.Satellite = OmniSTARSatelliteType.MSVC;
                    break;

                case OmniStarSatelliteWire.SatelliteCode12:
                    settings.Satellite = OmniSTARSatelliteType.MSVE;
                    break;

                // The RTX satellites do not use codes in name order: RTXIO is 19, RTXNA 20, RTXAP
                // 15, RTXEA 21 and RTXSA 17. The writer uses the identical pairs.
                case OmniStarSatelliteWire.SatelliteCode19:
                    settings.Satellite = OmniSTARSatelliteType.RTXIO;
                    break;

                case OmniStarSatelliteWire.SatelliteCode20:
                    settings.Satellite = OmniSTARSatelliteType.RTXNA;
                    break;

                case OmniStarSatelliteWire.SatelliteCode15:
                    settings.Satellite = OmniSTARSatelliteType.RTXAP;
                    break;

                case OmniStarSatelliteWire.SatelliteCode21:
                    settings.Satellite = OmniSTARSatelliteType.RTXEA;
                    break;

                case OmniStarSatelliteWire.SatelliteCode17:
                    settings.Satellite = OmniSTARSatelliteType.RTXSA;
                    break;

                default:
                    throw new ArgumentOutOfRangeException(string.Format(Strings.GNSS_InvalidParameter__0, satelliteByte));
            }

            settings.FrequencyHz = ByteAccessor.GetUInt32(dataBytes, ref offset);
            settings.DataRate = ByteAccessor.GetUInt16(dataBytes, ref offset);

            return settings;
        }
        catch (Exception ex)
        {
            Log.Instance(typeof(GnssPacketConverter)).Error(ex.Message, ex);

            throw;
        }
    }

    /// <summary>
    /// Converts the specified bytes to an RTCSettingsSBAS object
    /// </summary>
    /// <param name="dataBytes">The array of bytes to convert</param>
    /// <returns>An RTCSettingsSBAS object</returns>
    public virtual RTCSettingsSBAS ToRTCSettingsSBAS(byte[] dataBytes, ref int offset)
    {
        CheckArgument(dataBytes);

        try
        {
            // The SBAS block is a single boolean. It is the only SBAS setting sent in either
            // direction.
            return new RTCSettingsSBAS { AllowTestMode = ByteAccessor.GetBool(dataBytes, ref offset) };
        }
        catch (Exception ex)
        {
            Log.Instance(typeof(GnssPacketConverter)).Error(ex.Message, ex);

            throw;
        }
    }

    public virtual RTCSettingsITRFEpoch ParseItrfEpochSettings(byte[] dataBytes, ref int offset)
    {
        CheckArgument(dataBytes);

        try
        {
            // Four fields in wire order: a frame flag byte, a signed 16-bit epoch, a tectonic
            // plate byte and a 16-bit apply flag. ToPacket(Stream, IRTCSettingsITRFEpoch) writes
            // them in the same order.
            return new RTCSettingsITRFEpoch
            {
                FrameFlag = (FrameFlagType)ByteAccessor.GetByte(dataBytes, ref offset),
                Epoch = ByteAccessor.GetInt16(dataBytes, ref offset),
                TectonicPlate = (TectonicPlateType)ByteAccessor.GetByte(dataBytes, ref offset),
                ApplyFlag = (ApplyFlagType)ByteAccessor.GetUInt16(dataBytes, ref offset),
            };
        }
        catch (Exception ex)
        {
            Log.Instance(typeof(GnssPacketConverter)).Error(ex.Message, ex);

            throw;
        }
    }

    /// <summary>
    /// Converts the specified bytes to an InstallOptionRequest object
    /// </summary>
    /// <param name="dataBytes">The array of bytes to convert</param>
    /// <returns>An InstallOptionRequest object</returns>
    public virtual InstallOptionRequest ParseInstallOptionRequest(byte[] dataBytes)
    {
        CheckArgument(dataBytes);

        try
        {
            int offset = 0;

            // The install option payload is one length-prefixed string, passed unchanged to
            // InstallOptionRequest.
            return new InstallOptionRequest(ByteAccessor.GetStringTwoByteCount(dataBytes, ref offset));
        }
        catch (Exception ex)
        {
            Log.Instance(typeof(GnssPacketConverter)).Error(ex.Message, ex);

            throw;
        }
    }

    #endregion

    #region Get

    /// <summary>
    /// Creates a packet without data for the specified packet id
    /// </summary>
    /// <param name="id">The packetID</param>
    /// <returns>A packet</returns>
    public virtual byte[] ToPacket(GNSSPacketID id)
    {
        try
        {
            // Frames a packet with no payload. The enum id is cast to its 16-bit value and
            // combined with _apiVersion from the base class.
            return PacketFramer.CreatePacket((UInt16)id, _apiVersion);
        }
        catch (Exception ex)
        {
            Log.Instance(typeof(GnssPacketConverter)).Error(ex.Message, ex);

            throw;
        }
    }

    /// <summary>
    /// Creates a packet with the specified data for the specified packet id
    /// </summary>
    /// <param name="id">The packetID</param>
    /// <param name="data">The packet data</param>
    /// <returns>A packet</returns>
    public virtual byte[] ToPacket(GNSSPacketID id, byte[] data)
    {
        // Forwards the numeric id to the base overload. Each typed ToPacket below builds its
        // payload in a MemoryStream and ends up here.
        return ToPacket((UInt16)id, data);
    }

    #endregion

    #endregion

    #region Version 2 To Device

    /// <summary>
    /// Converts the specified userPermissionRequest to it's corresponding packet byte[]
    /// </summary>
    /// <param name="userPermissionRequest">The userPermissionRequest</param>
    /// <returns>A packet</returns>
    public virtual byte[] ToPacket(UserPermissionRequest userPermissionRequest)
    {
        CheckArgument(userPermissionRequest);

        try
        {
            // The payload is the identifier, written with the StreamAccessor.Write overload that
            // matches its type, followed by a request type byte: 0 for None, 1 for Configuration
            // or 2 for Operation.
            using (var resultStream = new MemoryStream())
            {
                // Write the identifier
                StreamAccessor.Write(resultStream, userPermissionRequest.Identifier);

                // Write the request type
                switch (userPermissionRequest.Request)
                {
                    case UserPermissionRequest.RequestType.None:
                        StreamAccessor.Write(resultStream, (byte)0);
                        break;

                    case UserPermissionRequest.RequestType.Configuration:
                        StreamAccessor.Write(resultStream, (byte)1);
                        break;

                    case UserPermissionRequest.RequestType.Operation:
                        StreamAccessor.Write(resultStream, (byte)2);
                        break;
                }

                return this.ToPacket(GNSSPacketID.UserPermissionRequest, resultStream.ToArray());
            }
        }
        catch (Exception ex)
        {
            Log.Instance(typeof(GnssPacketConverter)).Error(ex.Message, ex);

            throw;
        }
    }

    /// <summary>
    /// Converts the specified ReceiverProfile to it's corresponding packet byte[]
    /// </summary>
    /// <param name="dataObject">The ReceiverProfile object to convert</param>
    /// <returns>A packet</returns>
    public virtual byte[] ToPacket(ReceiverProfile dataObject)
    {
        CheckArgument(dataObject);

        try
        {
            using (var resultStream = new MemoryStream())
            {
                // The receiver's identity and capabilities make up the whole payload of the
                // Connected packet.
                this.WriteReceiverInfo(resultStream, dataObject);
                return this.ToPacket(GNSSPacketID.Connected, resultStream.ToArray());
            }
        }
        catch (Exception ex)
        {
            Log.Instance(typeof(GnssPacketConverter)).Error(ex.Message, ex);

            throw;
        }
    }

    /// <summary>
    /// Writes the receiver details and capabilities to the specified MemoryStream
    /// </summary>
    /// <param name="stream">The stream to write the data to</param>
    /// <param name="receiver">The ReceiverProfile to write</param>
    protected void WriteReceiverInfo(MemoryStream stream, ReceiverProfile receiver)
    {
        CheckArguments(stream, receiver);

        try
        {
            // The identity strings use two-byte length prefixes: the device id, then the receiver
            // id written by its own overload, then the serial id.
            StreamAccessor.WriteTwoByteCount(stream, ((IDeviceInfo)receiver.Info).DeviceID);
            StreamAccessor.Write(stream, receiver.Info.ReceiverID);
            StreamAccessor.WriteTwoByteCount(stream, ((IDeviceInfo)receiver.Info).SerialID);

            // Both version slots are always written. With a reference version, slot one holds it
            // and slot two holds the product version. Without one, slot one holds the product
            // version and slot two an empty string, so a reader cannot assume slot one is always
            // the reference version.
            if (((IDeviceInfo)receiver.Info).ReferenceVersion != null)
            {
                StreamAccessor.WriteTwoByteCount(stream, ((IDeviceInfo)receiver.Info).ReferenceVersion.ToString());
                StreamAccessor.WriteTwoByteCount(stream, ((IDeviceInfo)receiver.Info).ProductVersion.ToString());
            }
            else
            {
                StreamAccessor.WriteTwoByteCount(stream, ((IDeviceInfo)receiver.Info).ProductVersion.ToString());
                StreamAccessor.WriteTwoByteCount(stream, string.Empty);
            }

            // Fourteen capability flags follow in this fixed order. A reader decodes them by
            // position, so inserting or reordering one changes the meaning of every byte after it.
            StreamAccessor.Write(stream, receiver.Capabilities.PowerLevelCapable);
            StreamAccessor.Write(stream, receiver.Capabilities.HasInternalAntenna);
            StreamAccessor.Write(stream, receiver.Capabilities.HasExternalAntenna);
            StreamAccessor.Write(stream, receiver.Capabilities.MultiHzPositionsCapable);
            StreamAccessor.Write(stream, receiver.Capabilities.RTXCapable);
            StreamAccessor.Write(stream, receiver.Capabilities.RTXLBandCapable);
            StreamAccessor.Write(stream, receiver.Capabilities.InternetRealtimeCapable);
            StreamAccessor.Write(stream, receiver.Capabilities.RTXInternetCapable);
            StreamAccessor.Write(stream, receiver.Capabilities.NTRIPInternetCapable);
            StreamAccessor.Write(stream, receiver.Capabilities.DirectInternetCapable);
            StreamAccessor.Write(stream, receiver.Capabilities.LBandSettingsCapable);
            StreamAccessor.Write(stream, receiver.Capabilities.DualRTXCapable);
            StreamAccessor.Write(stream, receiver.Capabilities.ConfigurationCapable);
            StreamAccessor.Write(stream, receiver.Capabilities.InstallOptionCapable);

            // The port table follows: a count, then each port's wire code and capability mask.
            // The last two flags come after it.
            int portCount = (receiver.Capabilities.ReceiverPorts == null) ? 0 : receiver.Capabilities.ReceiverPorts.Count;
            // A null port list writes a count of 0 and no entries, so the two trailing flags then
            // come right after the count byte.
            StreamAccessor.Write(stream, (byte)portCount);
            for (int i = 0; i < portCount; i++)
            {
                ReceiverPort port = receiver.Capabilities.ReceiverPorts[i];
                // Each entry is the wire code from ToWireReceiverPort followed by the capability
                // mask as a 32-bit unsigned value. A null entry writes code 0 and the None mask,
                // so the entry keeps its size.
                StreamAccessor.Write(stream, ToWireReceiverPort(port));
                StreamAccessor.Write(stream, (uint)((port == null) ? ReceiverPort.PortCapabilitiesType.None : port.PortCapabilities));
            }
            // These two flags come after the port table, so a reader must read the whole table
            // before it reaches them.
            StreamAccessor.Write(stream, receiver.Capabilities.NMEAPortConfigCapable);
            StreamAccessor.Write(stream, receiver.Capabilities.SystemConfigCapable);
        }
        catch (Exception ex)
        {
            Log.Instance(typeof(GnssPacketConverter)).Error(ex.Message, ex);

            throw;
        }
    }

    /// <summary>
    /// The wire code of a port: 1-4 serial, 20 USB, 30-39 network socket, 40-43 Bluetooth, 50-52
    /// iAP2 (NMEA, GNSS, corrections); 0 for any other port.
    /// </summary>
    protected static byte ToWireReceiverPort(ReceiverPort port)
    {
        // A null port gets index -1. That fails every range test below, so a null port falls
        // through to code 0.
        int index = (port == null) ? -1 : port.PortIndex;
        // Serial ports 0 to 3 become codes 1 to 4. For example, serial index 2 is written as 3.
        if (port is SerialReceiverPort && index >= 0 && index <= 3)
        {
            return (byte)(1 + index);
        }
        if (port is USBReceiverPort && index == 0)
        {
            return 20;
        }
        // Network socket ports 0 to 9 become codes 30 to 39, so index 5 is written as 35.
        if (port is NetworkSocketReceiverPort && index >= 0 && index <= 9)
        {
            return (byte)(30 + index);
        }
        if (port is BluetoothReceiverPort && index >= 0 && index <= 3)
        {
            return (byte)(40 + index);
        }
        if (port is IAP2ReceiverPort && index >= 0 && index <= 2)
        {
            // The iAP2 table is not in index order: index 0 gives 51, index 1 gives 50 and index 2
            // gives 52.
            return new byte[] { 51, 50, 52 }[index];
        }
        // Unknown port classes and out-of-range indexes all become 0. Examples are serial index 4,
        // USB index 1 or Bluetooth index 7.
        return 0;
    }

    /// <summary>
    /// Converts the specified IHardwareStatus to it's corresponding packet byte[]
    /// </summary>
    /// <param name="dataObject">The IHardwareStatus object to convert</param>
    /// <returns>A packet</returns>
    public virtual byte[] ToPacket(IHardwareStatus dataObject)
    {
        CheckArgument(dataObject);

        try
        {
            using (var resultStream = new MemoryStream())
            {
                // Write the flag.
                StreamAccessor.Write(resultStream, dataObject.IsCharging);

                // Write the percentage.
                StreamAccessor.Write(resultStream, dataObject.PowerPercent);

                // Write the battery low percentage
                StreamAccessor.Write(resultStream, dataObject.BatteryLowPercent);

                // Write the battery dead percentage
                StreamAccessor.Write(resultStream, dataObject.BatteryDeadPercent);

                // Write the internal antenna connected flag
                StreamAccessor.Write(resultStream, dataObject.AntennaConnected);

                // Write the external antenna connected flag
                StreamAccessor.Write(resultStream, dataObject.ExternalAntenna);
                // Write the high accuracy enabled flag
                StreamAccessor.Write(resultStream, dataObject.HighAccuracyEnabled);

                // The seven fields are written in a fixed order and make up the entire hardware
                // status payload. A reader consumes them by position.
                return this.ToPacket(GNSSPacketID.HardwareStatusReceived, resultStream.ToArray());
            }
        }
        catch (Exception ex)
        {
            Log.Instance(typeof(GnssPacketConverter)).Error(ex.Message, ex);

            throw;
        }
    }

    /// <summary>
    /// Converts the specified IWeekTime to it's corresponding packet byte[]
    /// </summary>
    /// <param name="dataObject">The IWeekTime object to convert</param>
    /// <returns>A packet</returns>
    public virtual byte[] ToPacket(IWeekTime dataObject)
    {
        CheckArgument(dataObject);

        try
        {
            this.datetime = dataObject.DateTime; // Store so we can use it for the RTC Subscriptions

            using (var resultStream = new MemoryStream())
            {
                // The payload is only the week, time of week and UTC offset written by
                // ToPacket(Stream, GPSDateTime). Sending a week time before a subscription packet
                // lets the subscription merge use receiver time rather than the host clock.
                this.ToPacket(resultStream, dataObject.DateTime);

                return this.ToPacket(GNSSPacketID.WeekTimeReceived, resultStream.ToArray());
            }
        }
        catch (Exception ex)
        {
            Log.Instance(typeof(GnssPacketConverter)).Error(ex.Message, ex);

            throw;
        }
    }

    /// <summary>
    /// Converts the specified ITrackingState to it's corresponding packet byte[]
    /// </summary>
    /// <param name="dataObject">The ITrackingState object to convert</param>
    /// <returns>A packet</returns>
    public virtual byte[] ToPacket(ITrackingState dataObject)
    {
        CheckArgument(dataObject);

        try
        {
            using (var resultStream = new MemoryStream())
            {
                // The count byte is followed by one record per satellite, each built by
                // ToPacket(Stream, SatelliteDetails).
                StreamAccessor.Write(resultStream, (byte)dataObject.Count);
                foreach (SatelliteDetails satDetail in dataObject)
                {
                    this.ToPacket(resultStream, satDetail);
                }

                return this.ToPacket(GNSSPacketID.TrackingStateReceived, resultStream.ToArray());
            }
        }
        catch (Exception ex)
        {
            Log.Instance(typeof(GnssPacketConverter)).Error(ex.Message, ex);

            throw;
        }
    }

    /// <summary>
    /// Converts the specified IPositionSolution to it's corresponding packet byte[]
    /// </summary>
    /// <param name="dataObject">The IPositionSolution object to convert</param>
    /// <returns>A packet</returns>
    public virtual byte[] ToPacket(IPositionSolution dataObject)
    {
        CheckArgument(dataObject);

        try
        {
            // Payload layout: the week time, a solution mode byte, a 16-bit presence mask, then
            // only the blocks whose bits are set. The mask is computed before anything is written
            // so that the reader knows which blocks follow. A null WeekTime is still written as a
            // default GPSDateTime, so the header always has the same fields.
            using (var resultStream = new MemoryStream())
            {
                // Create the solution mask
                PositionFlags positionSolutionMask = GenerateSolutionMask(dataObject);

                // Write the GPS time of week
                this.ToPacket(resultStream, dataObject.WeekTime);

                // Write the position solution mode
                StreamAccessor.Write(resultStream, (byte)dataObject.SolutionMode);

                // Write the mask
                StreamAccessor.Write(resultStream, (ushort)positionSolutionMask);

                // Write position
                if ((positionSolutionMask & PositionFlags.HasPosition) == PositionFlags.HasPosition)
                {
                    this.ToPacket(resultStream, dataObject.Position);
                }

                // Write 2D velocity
                if ((positionSolutionMask & PositionFlags.HasVelocity2D) == PositionFlags.HasVelocity2D)
                {
                    this.ToPacket(resultStream, dataObject.Velocity2D);
                }

                // Write 3D velocity
                if ((positionSolutionMask & PositionFlags.HasVelocity3D) == PositionFlags.HasVelocity3D)
                {
                    this.ToPacket(resultStream, dataObject.Velocity3D);
                }

                // Write heading
                if ((positionSolutionMask & PositionFlags.HasHeading) == PositionFlags.HasHeading)
                {
                    this.ToPacket(resultStream, dataObject.Heading);
                }

                // Write DOP Info
                if ((positionSolutionMask & PositionFlags.HasDopInfo) == PositionFlags.HasDopInfo)
                {
                    // DOP info is written before CEA even though CEA has the lower bit (32 against
                    // 64). Block order follows the order of the statements here, not bit order,
                    // and the reader must match it.
                    this.ToPacket(resultStream, dataObject.DOPInfo);
                }

                // Write CEA
                if ((positionSolutionMask & PositionFlags.HasCea) == PositionFlags.HasCea)
                {
                    this.ToPacket(resultStream, dataObject.CEA);
                }

                // Write Augmentation
                if ((positionSolutionMask & PositionFlags.HasAugmentation) == PositionFlags.HasAugmentation)
                {
                    this.ToPacket(resultStream, dataObject.Augmentation);
                }

                // Write Satellite IDs
                if ((positionSolutionMask & PositionFlags.HasSatellites) == PositionFlags.HasSatellites)
                {
                    // Satellites go out as a count byte followed by SVID records, through
                    // ToPacket(Stream, SVID[]).
                    this.ToPacket(resultStream, dataObject.Satellites);
                }

                return this.ToPacket(GNSSPacketID.PositionSolutionReceived, resultStream.ToArray());
            }
        }
        catch (Exception ex)
        {
            Log.Instance(typeof(GnssPacketConverter)).Error(ex.Message, ex);

            throw;
        }
    }

    /// <summary>
    /// The status payload is the correction age, the antenna type as 16 bits and the RTX error as
    /// one byte.
    /// </summary>
    public virtual byte[] ToPacket(IRTCStatus dataObject)
    {
        CheckArgument(dataObject);

        try
        {
            using (var resultStream = new MemoryStream())
            {
                // Write the age in seconds.
                StreamAccessor.Write(resultStream, dataObject.RTCAge);

                // The antenna type uses the same 16-bit width as the antenna field in the RTC
                // settings block.
                StreamAccessor.Write(resultStream, (ushort)dataObject.AntennaType);
                StreamAccessor.Write(resultStream, (byte)dataObject.RTXError);

                return this.ToPacket(GNSSPacketID.RTCStatusReceived, resultStream.ToArray());
            }
        }
        catch (Exception ex)
        {
            Log.Instance(typeof(GnssPacketConverter)).Error(ex.Message, ex);

            throw;
        }
    }

    /// <summary>
    /// Internet status payload, in order: a server type code shared with the settings block, the
    /// connected flag, an error byte limited to 0 to 7, the number of bytes received, and the time
    /// connected.
    /// </summary>
    public virtual byte[] ToPacket(IRTCStatusInternet dataObject)
    {
        CheckArgument(dataObject);

        try
        {
            using (var resultStream = new MemoryStream())
            {
                // Write Provider
                this.WriteInternetServerType(resultStream, dataObject.ServerType);

                // Write connected status
                StreamAccessor.Write(resultStream, dataObject.IsConnected);

                // Write the connection error enum
                WriteInternetConnectionError(dataObject, resultStream);

                // Write the number of bytes received
                StreamAccessor.Write(resultStream, dataObject.BytesReceived);

                // Write the time since connected
                StreamAccessor.Write(resultStream, dataObject.TimeConnected);

                return this.ToPacket(GNSSPacketID.InternetStatusReceived, resultStream.ToArray());
            }
        }
        catch (Exception ex)
        {
            Log.Instance(typeof(GnssPacketConverter)).Error(ex.Message, ex);

            throw;
        }
    }

    public virtual byte[] ToPacket(IRTCStatusSBAS dataObject)
    {
        CheckArgument(dataObject);

        try
        {
            using (var resultStream = new MemoryStream())
            {
                // A null satellite list is sent as an empty list with count 0, so the packet
                // always starts with a count byte.
                if (dataObject.Satellites == null)
                {
                    // Write number of satellite Ids.
                    StreamAccessor.Write(resultStream, (byte)0);
                }
                else
                {
                    // Write number of satellite Ids.
                    StreamAccessor.Write(resultStream, (byte)dataObject.Satellites.Count);
                    foreach (SatelliteDetails detail in dataObject.Satellites)
                    {
                        this.ToPacket(resultStream, detail);
                    }
                }

                return this.ToPacket(GNSSPacketID.SBASStatusReceived, resultStream.ToArray());
            }
        }
        catch (Exception ex)
        {
            Log.Instance(typeof(GnssPacketConverter)).Error(ex.Message, ex);

            throw;
        }
    }

    /// <summary>
    /// OmniSTAR status uses the same service codes as the settings block. After the service come a
    /// status byte of 0 to 3, the satellite id narrowed to one byte, the frequency, the data rate
    /// and the SNR.
    /// </summary>
    public virtual byte[] ToPacket(IRTCStatusOmniSTAR dataObject)
    {
        CheckArgument(dataObject);

        try
        {
            using (var resultStream = new MemoryStream())
            {
                // Write Service
                this.WriteOmniStarServiceType(dataObject.Service, resultStream);

                // Write OmniSTAR status
                switch (dataObject.Status)
                {
                    case OmniSTARStatusType.None:
                        StreamAccessor.Write(resultStream, (byte)0);
                        break;

                    case OmniSTARStatusType.Off:
                        StreamAccessor.Write(resultStream, (byte)1);
                        break;

                    case OmniSTARStatusType.Searching:
                        StreamAccessor.Write(resultStream, (byte)2);
                        break;

                    case OmniSTARStatusType.Acquired:
                        StreamAccessor.Write(resultStream, (byte)3);
                        break;

                    default:
                        StreamAccessor.Write(resultStream, (byte)0);
                        // An unknown status is sent as 0, the same as None, before the
                        // assert reports it.
                        AssertFail(Strings.GNSS_Assert_InvalidParameterTitle, Strings.GNSS_Assert_InvalidParameterFormat, new object[] { dataObject.Status });
                        break;
                }

                // Write the satellite ID
                StreamAccessor.Write(resultStream, (byte)dataObject.SVID);

                // Write the frequency
                StreamAccessor.Write(resultStream, dataObject.FrequencyHz);

                // Write the data rate
                StreamAccessor.Write(resultStream, dataObject.DataRate);

                // Write the SNR
                StreamAccessor.Write(resultStream, dataObject.SNR);

                return this.ToPacket(GNSSPacketID.OmniSTARStatusReceived, resultStream.ToArray());
            }
        }
        catch (Exception ex)
        {
            Log.Instance(typeof(GnssPacketConverter)).Error(ex.Message, ex);

            throw;
        }
    }

    /// <summary>
    /// Six fields in fixed order. Unlike the settings writer, no enum is narrowed here: each value
    /// goes out through the StreamAccessor overload for its own type.
    /// </summary>
    public virtual byte[] ToPacket(IRTCStatusITRFEpoch dataObject)
    {
        CheckArgument(dataObject);

        try
        {
            using (var resultStream = new MemoryStream())
            {
                StreamAccessor.Write(resultStream, dataObject.FrameFlag);
                StreamAccessor.Write(resultStream, dataObject.Epoch);
                StreamAccessor.Write(resultStream, dataObject.TectonicPlate);
                StreamAccessor.Write(resultStream, dataObject.VelocityX);
                StreamAccessor.Write(resultStream, dataObject.VelocityY);
                StreamAccessor.Write(resultStream, dataObject.VelocityZ);

                return this.ToPacket(GNSSPacketID.ITRFEpochStatusReceived, resultStream.ToArray());
            }
        }
        catch (Exception ex)
        {
            Log.Instance(typeof(GnssPacketConverter)).Error(ex.Message, ex);

            throw;
        }
    }

    /// <summary>
    /// Builds the RTX subscription packet. CenterPointFastInit and CenterPoint share one wire code,
    /// so when both are known they are collapsed into a single CenterPointFastInit entry. Its dates
    /// and exemption come from whichever of the two the rules below select.
    /// </summary>
    public virtual byte[] ToPacket(ReadOnlyDictionary<RTXSubscriptionType, IRTCStatusRTXSubscription> dataObject)
    {
        CheckArgument(dataObject);

        try
        {
            var dictionaryToSend = dataObject;

            // Found RTX DGPS
            IRTCStatusRTXSubscription rtxDGPS;
            IRTCStatusRTXSubscription rtx;
            // A dictionary that contains the entry refreshes the cache. One that lacks it reuses
            // the last cached entry, which stays null until some dictionary has supplied that key.
            if (dictionaryToSend.TryGetValue(RTXSubscriptionType.CenterPointFastInit, out rtxDGPS))
            {
                this.rtxDGPSsubcriptionType = rtxDGPS;
            }
            else
            {
                rtxDGPS = this.rtxDGPSsubcriptionType;
            }

            // Found RTX
            if (dictionaryToSend.TryGetValue(RTXSubscriptionType.CenterPoint, out rtx))
            {
                this.rtxSubcriptionType = rtx;
            }
            else
            {
                rtx = this.rtxSubcriptionType;
            }

            // The merge runs only when both entries are available, either from this dictionary or
            // from the cache. Otherwise the dictionary is written unchanged, possibly with both
            // centre-point keys.
            if (rtxDGPS != null && rtx != null)
            {
                // Adjust to get the subscription correct!
                DateTime currentTime = DateTime.UtcNow;
                // Receiver time from the last week-time packet is preferred. The host clock in UTC
                // is used only until one has been sent.
                if (this.datetime != null)
                {
                    currentTime = this.datetime.ToDateTime();
                }

                // Reference time for spotting an unset subscription: one whose start and end both
                // equal this value counts as unset in the checks below.
                DateTime zeroTime = new GPSDateTime((ushort)0).ToDateTime();

                // Subscription dictionary
                Dictionary<RTXSubscriptionType, IRTCStatusRTXSubscription> subscriptions = new Dictionary<RTXSubscriptionType, IRTCStatusRTXSubscription>();

                // Create a new RTX_DGPS subscription based on the RTX subscription!
                RTCStatusRTXSubscription newSubscription = new RTCStatusRTXSubscription
                {
                    Type = RTXSubscriptionType.CenterPointFastInit
                };

                // True only when both dates of the fast-init entry equal zeroTime; the negated OR
                // is an AND of two equalities. The next line applies the same test to CenterPoint.
                bool GPSTimeZero = !(rtxDGPS.StartDate != zeroTime || rtxDGPS.EndDate != zeroTime);
                bool GPSTimeZero2 = !(rtx.StartDate != zeroTime || rtx.EndDate != zeroTime);

                bool rtxDGPSInRange = (currentTime >= rtxDGPS.StartDate && currentTime <= rtxDGPS.EndDate);
                bool rtxInRange = (currentTime >= rtx.StartDate && currentTime <= rtx.EndDate);
                bool dgpsStarts = rtxDGPS.StartDate < rtx.StartDate;

                // settingsOK chooses the CenterPoint dates; false chooses the fast-init dates. It
                // turns false when CenterPoint is unset, or, with fast-init set, when fast-init
                // covers now and CenterPoint does not; when now is before fast-init starts,
                // CenterPoint misses now and fast-init starts first; or when now is after
                // fast-init ends, CenterPoint misses now and fast-init does not start first.
                bool settingsOK = true;
                if (GPSTimeZero2)
                {
                    settingsOK = false;
                }
                else if (!GPSTimeZero)
                {
                    // Example in day numbers: now is day 10, fast-init runs days 0 to 30 and
                    // CenterPoint days 40 to 70. Fast-init covers now and CenterPoint does not, so
                    // settingsOK is false and the merged entry carries days 0 to 30 with the
                    // fast-init exemption.
                    if (rtxDGPSInRange && !rtxInRange)
                    {
                        settingsOK = false;
                    }
                    else if (currentTime < rtxDGPS.StartDate && !rtxInRange && dgpsStarts)
                    {
                        // Example: now is day 5, fast-init runs days 10 to 20 and CenterPoint days
                        // 30 to 60. Neither covers now and fast-init starts first, so the
                        // fast-init dates are sent.
                        settingsOK = false;
                    }
                    else if (currentTime > rtxDGPS.EndDate && !rtxInRange && !dgpsStarts)
                    {
                        // Example: now is day 100, fast-init ran days 50 to 60 and CenterPoint
                        // days 10 to 40. Both have ended and fast-init did not start first, so the
                        // fast-init dates are sent.
                        settingsOK = false;
                    }
                }

                // When CenterPoint covers now, none of the rules fires and its dates are used. For
                // example, with now at day 45 and CenterPoint at days 40 to 70, the merged entry
                // gets days 40 to 70.
                if (settingsOK)
                {
                    newSubscription.StartDate = rtx.StartDate;
                    newSubscription.EndDate = rtx.EndDate;
                    newSubscription.Exemption = rtx.Exemption;
                }
                else
                {
                    newSubscription.StartDate = rtxDGPS.StartDate;
                    newSubscription.EndDate = rtxDGPS.EndDate;
                    newSubscription.Exemption = rtxDGPS.Exemption;
                }

                // Add it to the dictionary
                subscriptions.Add(newSubscription.Type, newSubscription);

                // Add the rest of the subscriptions to the dictionary
                foreach (KeyValuePair<RTXSubscriptionType, IRTCStatusRTXSubscription> keyAndValue in dictionaryToSend)
                {
                    // Entries whose Type is neither centre-point kind are copied under their
                    // original keys. The rebuilt dictionary therefore holds one merged
                    // centre-point entry plus everything else.
                    if (keyAndValue.Value.Type != RTXSubscriptionType.CenterPointFastInit && keyAndValue.Value.Type != RTXSubscriptionType.CenterPoint)
                    {
                        subscriptions.Add(keyAndValue.Key, keyAndValue.Value);
                    }
                }

                // Re-write the readonly dictionary
                dictionaryToSend = new ReadOnlyDictionary<RTXSubscriptionType, IRTCStatusRTXSubscription>(subscriptions);
            }

            // A count byte, then each entry's type code, start and end ticks, and exemption,
            // written by ToPacket(Stream, IRTCStatusRTXSubscription). Entries follow the
            // dictionary's enumeration order.
            using (var resultStream = new MemoryStream())
            {
                // Write number of subscriptions.
                StreamAccessor.Write(resultStream, (byte)dictionaryToSend.Count);

                foreach (KeyValuePair<RTXSubscriptionType, IRTCStatusRTXSubscription> keyAndValue in dictionaryToSend)
                {
                    this.ToPacket(resultStream, keyAndValue.Value);
                }

                return this.ToPacket(GNSSPacketID.RTXSubscriptionStatusReceived, resultStream.ToArray());
            }
        }
        catch (Exception ex)
        {
            Log.Instance(typeof(GnssPacketConverter)).Error(ex.Message, ex);

            throw;
        }
    }
    #endregion

    #region Version 2 To/From Device

    public virtual void ToPacket(Stream stream, GPSDateTime dataObject)
    {
        try
        {
            // A null time is replaced by a default GPSDateTime, so the three fields are always
            // present.
            GPSDateTime time = dataObject ?? new GPSDateTime();
            StreamAccessor.Write(stream, time.Week);
            StreamAccessor.Write(stream, time.TimeOfWeekMS);
            StreamAccessor.Write(stream, time.UTCOffsetSecs);
        }
        catch (Exception ex)
        {
            Log.Instance(typeof(GnssPacketConverter)).Error(ex.Message, ex);

            throw;
        }
    }

    /// <summary>
    /// Writes the PRN first, then a one-byte system code running from 0 for Invalid to 7 for
    /// OmniSTAR.
    /// </summary>
    public virtual void ToPacket(Stream stream, SVID dataObject)
    {
        CheckArguments(stream, dataObject);

        try
        {
            // Write the PRN
            StreamAccessor.Write(stream, dataObject.PRN);

            // Write the system type
            switch (dataObject.System)
            {
                case GNSSType.Invalid:
                    StreamAccessor.Write(stream, (byte)0);
                    break;

                case GNSSType.GPS:
                    StreamAccessor.Write(stream, (byte)1);
                    break;

                case GNSSType.SBAS:
                    StreamAccessor.Write(stream, (byte)2);
                    break;

                case GNSSType.GLONASS:
                    StreamAccessor.Write(stream, (byte)3);
                    break;

                case GNSSType.Galileo:
                    StreamAccessor.Write(stream, (byte)4);
                    break;

                case GNSSType.QZSS:
                    StreamAccessor.Write(stream, (byte)5);
                    break;

                case GNSSType.BeiDou:
                    StreamAccessor.Write(stream, (byte)6);
                    break;

                case GNSSType.OmniSTAR:
                    StreamAccessor.Write(stream, (byte)7);
                    break;

                default:
                    // An unlisted system is written as its raw numeric value narrowed to a byte,
                    // and then the assert reports it.
                    StreamAccessor.Write(stream, (byte)dataObject.System);
                    AssertFail(Strings.GNSS_Assert_InvalidParameterTitle, Strings.GNSS_Assert_InvalidParameterFormat, new object[] { dataObject.System });
                    break;
            }
        }
        catch (Exception ex)
        {
            Log.Instance(typeof(GnssPacketConverter)).Error(ex.Message, ex);

            throw;
        }
    }

    public virtual void ToPacket(Stream stream, KeyValuePair<SVBandType, SVBandDetails> dataObject)
    {
        CheckArguments(stream, dataObject);

        try
        {
            // Band codes run from 0 to 14 in the order of the cases; for example, E5A is 8 and B3
            // is 14. An unknown band is sent as 0, the None code, before the assert reports it.
            switch (dataObject.Key)
            {
                case SVBandType.None:
                    StreamAccessor.Write(stream, (byte)0);
                    break;

                case SVBandType.L1:
                    StreamAccessor.Write(stream, (byte)1);
                    break;

                case SVBandType.L2:
                    StreamAccessor.Write(stream, (byte)2);
                    break;

                case SVBandType.L5:
                    StreamAccessor.Write(stream, (byte)3);
                    break;

                case SVBandType.G1:
                    StreamAccessor.Write(stream, (byte)4);
                    break;

                case SVBandType.G2:
                    StreamAccessor.Write(stream, (byte)5);
                    break;

                case SVBandType.G3:
                    StreamAccessor.Write(stream, (byte)6);
                    break;

                case SVBandType.E1:
                    StreamAccessor.Write(stream, (byte)7);
                    break;

                case SVBandType.E5A:
                    StreamAccessor.Write(stream, (byte)8);
                    break;

                case SVBandType.E5B:
                    StreamAccessor.Write(stream, (byte)9);
                    break;

                case SVBandType.E5AB:
                    StreamAccessor.Write(stream, (byte)10);
                    break;

                case SVBandType.E6:
                    StreamAccessor.Write(stream, (byte)11);
                    break;

                case SVBandType.B1:
                    StreamAccessor.Write(stream, (byte)12);
                    break;

                case SVBandType.B2:
                    StreamAccessor.Write(stream, (byte)13);
                    break;

                case SVBandType.B3:
                    StreamAccessor.Write(stream, (byte)14);
                    break;

                default:
                    StreamAccessor.Write(stream, (byte)0);
                    AssertFail(Strings.GNSS_Assert_InvalidParameterTitle, Strings.GNSS_Assert_InvalidParameterFormat, new object[] { dataObject.Key });
                    break;
            }

            // Write the SNR
            StreamAccessor.Write(stream, dataObject.Value.SNR);

            // Write IsTracking
            StreamAccessor.Write(stream, dataObject.Value.IsTracking);

            // Write IsTrackingAtBase
            StreamAccessor.Write(stream, dataObject.Value.IsTrackingAtBase);
        }
        catch (Exception ex)
        {
            Log.Instance(typeof(GnssPacketConverter)).Error(ex.Message, ex);

            throw;
        }
    }

    public virtual void ToPacket(Stream stream, SatelliteDetails dataObject)
    {
        CheckArguments(stream, dataObject);

        try
        {
            // Write the ID
            ToPacket(stream, dataObject.ID);

            // A null band table writes a count of 0 through the same int overload that the
            // non-null case uses, so the record layout is the same either way.
            if (dataObject.Bands != null)
            {
                // Write the number of bands
                StreamAccessor.Write(stream, dataObject.Bands.Count);

                // Write band info
                foreach (KeyValuePair<SVBandType, SVBandDetails> keyAndValue in dataObject.Bands)
                {
                    this.ToPacket(stream, keyAndValue);
                }
            }
            else
            {
                // Write the number of bands (0)
                StreamAccessor.Write(stream, 0);
            }

            // Write elevation
            StreamAccessor.Write(stream, dataObject.Elevation);

            // Write azimuth
            StreamAccessor.Write(stream, dataObject.Azimuth);

            // Write IsTracked
            StreamAccessor.Write(stream, dataObject.IsTracked);

            // Write IsDisabled
            StreamAccessor.Write(stream, dataObject.IsDisabled);

            // Write IsUnhealthy
            StreamAccessor.Write(stream, dataObject.IsUnhealthy);

            // Write IsUsed
            StreamAccessor.Write(stream, dataObject.IsUsed);
        }
        catch (Exception ex)
        {
            Log.Instance(typeof(GnssPacketConverter)).Error(ex.Message, ex);

            throw;
        }
    }

    public virtual void ToPacket(Stream stream, SVID[] dataObject)
    {
        CheckArguments(stream, dataObject);

        try
        {
            // Write the count
            StreamAccessor.Write(stream, (byte)dataObject.Length);

            // Each ID is written as its PRN and system code. The count byte before them tells the
            // reader how many records to read.
            foreach (SVID svid in dataObject)
            {
                this.ToPacket(stream, svid);
            }
        }
        catch (Exception ex)
        {
            Log.Instance(typeof(GnssPacketConverter)).Error(ex.Message, ex);

            throw;
        }
    }

    public virtual void ToPacket(Stream stream, Position3D dataObject)
    {
        // Latitude, longitude and altitude come first, then the AltitudeIsHAE flag, in the order
        // the reader expects for the HasPosition block.
        try
        {
            // Write the latitude.
            StreamAccessor.Write(stream, dataObject.Latitude);

            // Write the longitude.
            StreamAccessor.Write(stream, dataObject.Longitude);

            // Write the altitude.
            StreamAccessor.Write(stream, dataObject.Altitude);

            // Write the IsHAE flag.
            StreamAccessor.Write(stream, dataObject.AltitudeIsHAE);
        }
        catch (Exception ex)
        {
            Log.Instance(typeof(GnssPacketConverter)).Error(ex.Message, ex);

            throw;
        }
    }

    /// <summary>
    /// Horizontal then vertical; this is the Velocity2D block of a position solution.
    /// </summary>
    public virtual void ToPacket(Stream stream, Axis2D dataObject)
    {
        try
        {
            // Write the horiztonal axis
            StreamAccessor.Write(stream, dataObject.Horizontal);

            // Write the vertical axis
            StreamAccessor.Write(stream, dataObject.Vertical);
        }
        catch (Exception ex)
        {
            Log.Instance(typeof(GnssPacketConverter)).Error(ex.Message, ex);

            throw;
        }
    }

    /// <summary>
    /// North, east, up order; this is the Velocity3D block of a position solution.
    /// </summary>
    public virtual void ToPacket(Stream stream, Axis3D dataObject)
    {
        try
        {
            // Write the north axis
            StreamAccessor.Write(stream, dataObject.North);

            // Write the east axis
            StreamAccessor.Write(stream, dataObject.East);

            // Write the up axis
            StreamAccessor.Write(stream, dataObject.Up);
        }
        catch (Exception ex)
        {
            Log.Instance(typeof(GnssPacketConverter)).Error(ex.Message, ex);

            throw;
        }
    }

    /// <summary>
    /// The locked value comes before the unlocked value in the HasHeading block.
    /// </summary>
    public virtual void ToPacket(Stream stream, Heading dataObject)
    {
        try
        {
            // Write the locked heading.
            StreamAccessor.Write(stream, dataObject.Locked);

            // Write the unlocked heading.
            StreamAccessor.Write(stream, dataObject.Unlocked);
        }
        catch (Exception ex)
        {
            Log.Instance(typeof(GnssPacketConverter)).Error(ex.Message, ex);

            throw;
        }
    }

    /// <summary>
    /// Four values in PDOP, HDOP, VDOP, TDOP order, forming the HasDopInfo block.
    /// </summary>
    public virtual void ToPacket(Stream stream, DOPInfo dataObject)
    {
        try
        {
            // Write the position DOP
            StreamAccessor.Write(stream, dataObject.PDOP);

            // Write the horizontal DOP
            StreamAccessor.Write(stream, dataObject.HDOP);

            // Write the vertical DOP
            StreamAccessor.Write(stream, dataObject.VDOP);

            // Write the time DOP
            StreamAccessor.Write(stream, dataObject.TDOP);
        }
        catch (Exception ex)
        {
            Log.Instance(typeof(GnssPacketConverter)).Error(ex.Message, ex);

            throw;
        }
    }

    /// <summary>
    /// Writes seven one-byte fields in order: solution, engine, source, occupation, frequency mask,
    /// network and RTX type. In the first four switches, an unknown value becomes 1, the Unknown
    /// code.
    /// </summary>
    public virtual void ToPacket(Stream stream, Augmentation dataObject)
    {
        try
        {
            switch (dataObject.Solution)
            {
                case Augmentation.SolutionType.Uncorrected:
                    StreamAccessor.Write(stream, (byte)0);
                    break;

                case Augmentation.SolutionType.Unknown:
                    StreamAccessor.Write(stream, (byte)1);
                    break;

                case Augmentation.SolutionType.CodeCorrected:
                    StreamAccessor.Write(stream, (byte)2);
                    break;

                case Augmentation.SolutionType.CarrierFloat:
                    StreamAccessor.Write(stream, (byte)3);
                    break;

                case Augmentation.SolutionType.CarrierFixed:
                    StreamAccessor.Write(stream, (byte)4);
                    break;

                default:
                    StreamAccessor.Write(stream, (byte)1);
                    AssertFail(Strings.GNSS_Assert_InvalidParameterTitle, Strings.GNSS_Assert_InvalidParameterFormat, new object[] { dataObject.Solution });
                    break;
            }

            switch (dataObject.Engine)
            {
                case Augmentation.EngineType.None:
                    StreamAccessor.Write(stream, (byte)0);
                    break;

                case Augmentation.EngineType.Unknown:
                    StreamAccessor.Write(stream, (byte)1);
                    break;

                case Augmentation.EngineType.RTX:
                    StreamAccessor.Write(stream, (byte)2);
                    break;

                case Augmentation.EngineType.SBAS:
                    StreamAccessor.Write(stream, (byte)3);
                    break;

                case Augmentation.EngineType.RTK:
                    StreamAccessor.Write(stream, (byte)4);
                    break;

                // OmniSTAR and WARTK engines have no wire code. They are sent as Unknown and
                // logged as a warning instead of going to AssertFail.
                case Augmentation.EngineType.OmniSTAR:
                case Augmentation.EngineType.WARTK:
                    StreamAccessor.Write(stream, (byte)1);
                    Log.Instance<GnssPacketConverter>(this).WarnFormat("AugmentationEngineByte,does not recognize engine type '{0}'", dataObject.Engine);
                    break;

                default:
                    StreamAccessor.Write(stream, (byte)1);
                    AssertFail(Strings.GNSS_Assert_InvalidParameterTitle, Strings.GNSS_Assert_InvalidParameterFormat, new object[] { dataObject.Engine });
                    break;
            }

            switch (dataObject.Source)
            {
                case Augmentation.SourceType.None:
                    StreamAccessor.Write(stream, (byte)0);
                    break;

                case Augmentation.SourceType.Unknown:
                    StreamAccessor.Write(stream, (byte)1);
                    break;

                case Augmentation.SourceType.SBAS:
                    StreamAccessor.Write(stream, (byte)2);
                    break;

                case Augmentation.SourceType.Internet:
                    StreamAccessor.Write(stream, (byte)3);
                    break;

                // An unknown source also becomes 1 but, unlike the switches around it, is not
                // reported.
                default:
                    StreamAccessor.Write(stream, (byte)1);
                    break;
            }

            switch (dataObject.Occupation)
            {
                case Augmentation.OccupationType.None:
                    StreamAccessor.Write(stream, (byte)0);
                    break;

                case Augmentation.OccupationType.Unknown:
                    StreamAccessor.Write(stream, (byte)1);
                    break;

                case Augmentation.OccupationType.Static:
                    StreamAccessor.Write(stream, (byte)2);
                    break;

                case Augmentation.OccupationType.Kinematic:
                    StreamAccessor.Write(stream, (byte)3);
                    break;

                default:
                    StreamAccessor.Write(stream, (byte)1);
                    AssertFail(Strings.GNSS_Assert_InvalidParameterTitle, Strings.GNSS_Assert_InvalidParameterFormat, new object[] { dataObject.Occupation });
                    break;
            }

            // The frequency byte keeps only bits 1 and 2 of the value. If bit 128 is set, the byte
            // is 128 on its own. For example, a frequency value of 3 writes 3, and 131 writes 128.
            Augmentation.FrequencyType type = dataObject.Frequency;
            byte mask = 0x00;
            if (((int)type & (int)OptionFlags.Option1) == (int)OptionFlags.Option1)
            {
                mask |= (byte)OptionFlags.Option1;
            }

            if (((int)type & (int)OptionFlags.Option2) == (int)OptionFlags.Option2)
            {
                mask |= (byte)OptionFlags.Option2;
            }

            if (((int)type & (int)OptionFlags.Option128) == (int)OptionFlags.Option128)
            {
                mask = (byte)OptionFlags.Option128;
            }

            StreamAccessor.Write(stream, mask);

            this.WriteNetworkType(stream, dataObject.Network);

            this.WriteRtxType(stream, dataObject.RTX);
        }
        catch (Exception ex)
        {
            Log.Instance(typeof(GnssPacketConverter)).Error(ex.Message, ex);

            throw;
        }
    }

    /// <summary>
    /// Each subscription record is the type code, then the start and end as DateTime.Ticks values,
    /// then the exemption narrowed to one byte.
    /// </summary>
    public virtual void ToPacket(Stream stream, IRTCStatusRTXSubscription dataObject)
    {
        CheckArguments(stream, dataObject);

        try
        {
            this.WriteRtxSubscriptionType(stream, dataObject.Type);

            StreamAccessor.Write(stream, dataObject.StartDate.Ticks);
            StreamAccessor.Write(stream, dataObject.EndDate.Ticks);
            StreamAccessor.Write(stream, (byte)dataObject.Exemption);
        }
        catch (Exception ex)
        {
            Log.Instance(typeof(GnssPacketConverter)).Error(ex.Message, ex);

            throw;
        }
    }

    /// <summary>
    /// Sets one bit for each part of the solution that is not null. ToPacket(IPositionSolution)
    /// writes this mask and then exactly the flagged blocks. A solution with only a position and
    /// DOP info gives 1 + 64 = 65.
    /// </summary>
    protected virtual PositionFlags GenerateSolutionMask(IPositionSolution dataObject)
    {
        CheckArgument(dataObject);

        // Create the solution mask
        PositionFlags positionSolutionMask = 0;
        if (dataObject.Position != null)
        {
            positionSolutionMask |= PositionFlags.HasPosition;
        }

        if (dataObject.Velocity2D != null)
        {
            positionSolutionMask |= PositionFlags.HasVelocity2D;
        }

        if (dataObject.Velocity3D != null)
        {
            positionSolutionMask |= PositionFlags.HasVelocity3D;
        }

        if (dataObject.Heading != null)
        {
            positionSolutionMask |= PositionFlags.HasHeading;
        }

        if (dataObject.CEA != null)
        {
            positionSolutionMask |= PositionFlags.HasCea;
        }

        if (dataObject.DOPInfo != null)
        {
            positionSolutionMask |= PositionFlags.HasDopInfo;
        }

        if (dataObject.CEA != null)
        {
            positionSolutionMask |= PositionFlags.HasCea;
        }

        if (dataObject.Augmentation != null)
        {
            positionSolutionMask |= PositionFlags.HasAugmentation;
        }

        if (dataObject.Satellites != null)
        {
            positionSolutionMask |= PositionFlags.HasSatellites;
        }

        return positionSolutionMask;
    }

    /// <summary>
    /// Writes the type of Augmentation NetworkType to the specified MemoryStream
    /// </summary>
    /// <param name="stream">The stream to write the data to</param>
    /// <param name="network">The NetworkType to write</param>
    protected virtual void WriteNetworkType(Stream stream, Augmentation.NetworkType network)
    {
        try
        {
            // Network codes are 0 none, 1 local, 2 regional and 3 global. An unknown value goes
            // out as 0 and is reported.
            switch (network)
            {
                case Augmentation.NetworkType.None:
                    StreamAccessor.Write(stream, (byte)0);
                    break;

                case Augmentation.NetworkType.Local:
                    StreamAccessor.Write(stream, (byte)1);
                    break;

                case Augmentation.NetworkType.Regional:
                    StreamAccessor.Write(stream, (byte)2);
                    break;

                case Augmentation.NetworkType.Global:
                    StreamAccessor.Write(stream, (byte)3);
                    break;

                default:
                    StreamAccessor.Write(stream, (byte)0);
                    AssertFail(Strings.GNSS_Assert_InvalidParameterTitle, Strings.GNSS_Assert_InvalidParameterFormat, new object[] { network });
                    break;
            }
        }
        catch (Exception ex)
        {
            Log.Instance(typeof(GnssPacketConverter)).Error(ex.Message, ex);

            throw;
        }
    }

    protected virtual void WriteRtxType(Stream stream, Augmentation.RTXType mode)
    {
        try
        {
            // RTX type codes 0 to 5 follow the named cases in order. An unknown value is written
            // as 0 and reported.
            switch (mode)
            {
                case Augmentation.RTXType.None:
                    StreamAccessor.Write(stream, (byte)0);
                    break;

                case Augmentation.RTXType.CenterPoint:
                    StreamAccessor.Write(stream, (byte)1);
                    break;

                case Augmentation.RTXType.xFill:
                    StreamAccessor.Write(stream, (byte)2);
                    break;

                case Augmentation.RTXType.RangePoint:
                    StreamAccessor.Write(stream, (byte)3);
                    break;

                case Augmentation.RTXType.FieldPoint:
                    StreamAccessor.Write(stream, (byte)4);
                    break;

                case Augmentation.RTXType.ViewPoint:
                    StreamAccessor.Write(stream, (byte)5);
                    break;

                case (Augmentation.RTXType)6:
                    StreamAccessor.Write(stream, (byte)6);
                    break;

                default:
                    StreamAccessor.Write(stream, (byte)0);
                    AssertFail(Strings.GNSS_Assert_InvalidParameterTitle, Strings.GNSS_Assert_InvalidParameterFormat, new object[] { mode });
                    break;
            }
        }
        catch (Exception ex)
        {
            Log.Instance(typeof(GnssPacketConverter)).Error(ex.Message, ex);

            throw;
        }
    }

    /// <summary>
    /// Writes the type of RTXSubscriptionType to the specified MemoryStream
    /// </summary>
    /// <param name="stream">The stream to write the data to</param>
    /// <param name="dataObject">The RTXSubscriptionType to write</param>
    protected virtual void WriteRtxSubscriptionType(Stream stream, RTXSubscriptionType dataObject)
    {
        try
        {
            // The remaining codes are 0 for None, 2 for RangePoint, 3 for FieldPoint and 4 for
            // ViewPoint. An unknown value is written as 0 and reported.
            switch (dataObject)
            {
                case RTXSubscriptionType.None:
                    StreamAccessor.Write(stream, (byte)0);
                    break;

                // CenterPointFastInit and CenterPoint share wire code 1, so a client cannot tell them apart. This is
                // why the subscription packet sends only the merged CenterPointFastInit entry.
                case RTXSubscriptionType.CenterPointFastInit:
                case RTXSubscriptionType.CenterPoint:
                    StreamAccessor.Write(stream, (byte)1);
                    break;

                case RTXSubscriptionType.RangePoint:
                    StreamAccessor.Write(stream, (byte)2);
                    break;

                case RTXSubscriptionType.FieldPoint:
                    StreamAccessor.Write(stream, (byte)3);
                    break;

                case RTXSubscriptionType.ViewPoint:
                    StreamAccessor.Write(stream, (byte)4);
                    break;

                case (RTXSubscriptionType)3:
                    break;

                default:
                    StreamAccessor.Write(stream, (byte)0);
                    AssertFail(Strings.GNSS_Assert_InvalidParameterTitle, Strings.GNSS_Assert_InvalidParameterFormat, new object[] { dataObject });
                    break;
            }
        }
        catch (Exception ex)
        {
            Log.Instance(typeof(GnssPacketConverter)).Error(ex.Message, ex);

            throw;
        }
    }

    /// <summary>
    /// Writes the operation of the specified IReceiverOperation to the specified MemoryStream
    /// </summary>
    /// <param name="operation">The IReceiverOperation to write</param>
    /// <param name="stream">The stream to write the data to</param>
    protected virtual void WriteReceiverOperation(IReceiverOperation operation, MemoryStream stream)
    {
        try
        {
            // Operation codes are 0 to 4 for None, InstallOption, Reset, PowerDown and
            // NMEAOutputApplied. An unknown operation becomes 0 without an assert.
            switch (operation.Operation)
            {
                case ReceiverOperationType.None:
                    StreamAccessor.Write(stream, (byte)0);
                    break;

                case ReceiverOperationType.InstallOption:
                    StreamAccessor.Write(stream, (byte)1);
                    break;

                case ReceiverOperationType.Reset:
                    StreamAccessor.Write(stream, (byte)2);
                    break;

                case ReceiverOperationType.PowerDown:
                    StreamAccessor.Write(stream, (byte)3);
                    break;

                case ReceiverOperationType.NMEAOutputApplied:
                    StreamAccessor.Write(stream, (byte)4);
                    break;

                default:
                    StreamAccessor.Write(stream, (byte)0);
                    break;
            }
        }
        catch (Exception ex)
        {
            Log.Instance(typeof(GnssPacketConverter)).Error(ex.Message, ex);

            throw;
        }
    }

    /// <summary>
    /// Writes the specified InternetServerType to the specified stream
    /// </summary>
    /// <param name="stream">The stream to write the data to</param>
    /// <param name="serverType">The InternetServerType to write</param>
    protected virtual void WriteInternetServerType(Stream stream, InternetServerType serverType)
    {
        try
        {
            // The reverse of ReadInternetServerType: Direct is 1, NTRIP 2 and RTX 3. An unknown
            // type is written as the None code and then reported.
            switch (serverType)
            {
                case InternetServerType.None:
                    StreamAccessor.Write(stream, (byte)InternetServerWire.NoServer);
                    break;

                case InternetServerType.Direct:
                    StreamAccessor.Write(stream, (byte)InternetServerWire.UriServer);
                    break;

                case InternetServerType.NTRIP:
                    StreamAccessor.Write(stream, (byte)InternetServerWire.UriWithNtripServer);
                    break;

                case InternetServerType.RTX:
                    StreamAccessor.Write(stream, (byte)InternetServerWire.NtripServer);
                    break;

                default:
                    StreamAccessor.Write(stream, (byte)InternetServerWire.NoServer);
                    AssertFail(Strings.GNSS_Assert_InvalidParameterTitle, Strings.GNSS_Assert_InvalidParameterFormat, new object[] { serverType });
                    break;
            }
        }
        catch (Exception ex)
        {
            Log.Instance(typeof(GnssPacketConverter)).Error(ex.Message, ex);

            throw;
        }
    }

    /// <summary>
    /// Writes the connection error of the specified IRTCStatusInternet to the specified MemoryStream
    /// </summary>
    /// <param name="dataObject">The IRTCStatusInternet to write</param>
    /// <param name="stream">The stream to write the data to</param>
    protected virtual void WriteInternetConnectionError(IRTCStatusInternet dataObject, MemoryStream stream)
    {
        try
        {
            // Error values 0 to 7 pass through as their own numbers. Anything outside that range,
            // such as 9 or -1, is written as 0 and reported.
            int connectionError = (int)dataObject.ConnectionError;
            if (connectionError >= 0 && connectionError <= 7)
            {
                StreamAccessor.Write(stream, (byte)connectionError);
            }
            else
            {
                StreamAccessor.Write(stream, (byte)0);
                AssertFail(Strings.GNSS_Assert_InvalidParameterTitle, Strings.GNSS_Assert_InvalidParameterFormat, new object[] { dataObject.ConnectionError });
            }
        }
        catch (Exception ex)
        {
            Log.Instance(typeof(GnssPacketConverter)).Error(ex.Message, ex);

            throw;
        }
    }

    /// <summary>
    /// Writes the specified OmniSTARServiceType to the specified MemoryStream
    /// </summary>
    /// <param name="service">The OmniSTARServiceType to write</param>
    /// <param name="stream">The stream to write the data to</param>
    protected virtual void WriteOmniStarServiceType(OmniSTARServiceType service, MemoryStream stream)
    {
        try
        {
            // Uses the same OmniStarServiceWire table as ReadOmniStarServiceType, so each of the
            // nine named services comes back unchanged after a write and read.
            switch (service)
            {
                case OmniSTARServiceType.Off:
                    StreamAccessor.Write(stream, (byte)OmniStarServiceWire.ServiceCode0);
                    break;

                case OmniSTARServiceType.AutoTrack:
                    StreamAccessor.Write(stream, (byte)OmniStarServiceWire.ServiceCode1);
                    break;

                case OmniSTARServiceType.VBS:
                    StreamAccessor.Write(stream, (byte)OmniStarServiceWire.ServiceCode2);
                    break;

                case OmniSTARServiceType.XP:
                    StreamAccessor.Write(stream, (byte)OmniStarServiceWire.ServiceCode3);
                    break;

                case OmniSTARServiceType.HP:
                    StreamAccessor.Write(stream, (byte)OmniStarServiceWire.ServiceCode4);
                    break;

                case OmniSTARServiceType.HPXP:
                    StreamAccessor.Write(stream, (byte)OmniStarServiceWire.ServiceCode5);
                    break;

                case OmniSTARServiceType.G2:
                    StreamAccessor.Write(stream, (byte)OmniStarServiceWire.ServiceCode6);
                    break;

                case OmniSTARServiceType.HPG2:
                    StreamAccessor.Write(stream, (byte)OmniStarServiceWire.ServiceCode7);
                    break;

                case OmniSTARServiceType.RTX:
                    StreamAccessor.Write(stream, (byte)OmniStarServiceWire.ServiceCode8);
                    break;

                default:
                    // An unknown service is sent as code 0, which reads back as Off.
                    StreamAccessor.Write(stream, (byte)OmniStarServiceWire.ServiceCode0);
                    AssertFail(Strings.GNSS_Assert_InvalidParameterTitle, Strings.GNSS_Assert_InvalidParameterFormat, new object[] { service });
                    break;
            }
        }
        catch (Exception ex)
        {
            Log.Instance(typeof(GnssPacketConverter)).Error(ex.Message, ex);

            throw;
        }
    }

    /// <summary>
    /// Converts the specified DisconnectedReason to it's corresponding packet byte[]
    /// </summary>
    /// <param name="reason">The DisconnectedReason to convert</param>
    /// <returns>A byte array</returns>
    public virtual byte[] ToPacket(DisconnectedReason reason)
    {
        try
        {
            using (var resultStream = new MemoryStream())
            {
                switch (reason)
                {
                    case DisconnectedReason.Normal:
                        // Disconnect codes: 0 unknown, 1 normal, 2 timeout, 3 receiver reset, 4
                        // receiver power down, 5 NMEA output applied. Other reasons are reported
                        // and sent as 0.
                        StreamAccessor.Write(resultStream, (byte)1);
                        break;

                    case DisconnectedReason.TimeoutOccurred:
                        StreamAccessor.Write(resultStream, (byte)2);
                        break;

                    case DisconnectedReason.ReceiverReset:
                        StreamAccessor.Write(resultStream, (byte)3);
                        break;

                    case DisconnectedReason.ReceiverPowerDown:
                        StreamAccessor.Write(resultStream, (byte)4);
                        break;

                    case DisconnectedReason.NMEAOutputApplied:
                        StreamAccessor.Write(resultStream, (byte)5);
                        break;

                    case DisconnectedReason.Unknown:
                        StreamAccessor.Write(resultStream, (byte)0);
                        break;

                    default:
                        AssertFail(Strings.GNSS_Assert_InvalidParameterTitle, Strings.GNSS_Assert_InvalidParameterFormat, new object[] { reason });
                        StreamAccessor.Write(resultStream, (byte)0);
                        break;
                }

                return this.ToPacket(GNSSPacketID.Disconnected, resultStream.ToArray());
            }
        }
        catch (Exception ex)
        {
            Log.Instance(typeof(GnssPacketConverter)).Error(ex.Message, ex);

            throw;
        }
    }

    /// <summary>
    /// Converts the UriConnectFailedReason to it's corresponding packet byte[]
    /// </summary>
    /// <param name="reason">The UriConnectFailedReason to convert</param>
    /// <returns>A packet</returns>
    public virtual byte[] ToPacket(UriConnectFailedReason reason)
    {
        try
        {
            using (var resultStream = new MemoryStream())
            {
                // Connect-failure codes are 0 unknown, 1 failed to open, 2 failed to connect, 3
                // timeout and 4 bad URI. Every remaining reason is sent as 0 without an assert.
                switch (reason)
                {
                    case UriConnectFailedReason.Unknown:
                        StreamAccessor.Write(resultStream, (byte)0);
                        break;

                    case UriConnectFailedReason.FailedToOpen:
                        StreamAccessor.Write(resultStream, (byte)1);
                        break;

                    case UriConnectFailedReason.FailedToConnect:
                        StreamAccessor.Write(resultStream, (byte)2);
                        break;

                    case UriConnectFailedReason.TimeoutOccurred:
                        StreamAccessor.Write(resultStream, (byte)3);
                        break;

                    case UriConnectFailedReason.BadUri:
                        StreamAccessor.Write(resultStream, (byte)4);
                        break;

                    case UriConnectFailedReason.NotAuthorized:
                        StreamAccessor.Write(resultStream, (byte)0);
                        break;

                    default:
                        StreamAccessor.Write(resultStream, (byte)0);
                        break;
                }

                return this.ToPacket(GNSSPacketID.ConnectFailed, resultStream.ToArray());
            }
        }
        catch (Exception ex)
        {
            Log.Instance(typeof(GnssPacketConverter)).Error(ex.Message, ex);

            throw;
        }
    }

    public virtual byte[] ToPacket(ReceiverOperationStatus dataObject)
    {
        CheckArgument(dataObject);

        try
        {
            using (var resultStream = new MemoryStream())
            {
                // The operation code byte is followed by the active flag. The OperationOccurred
                // packet below uses the same layout with the enabled flag in place of the active
                // flag.
                this.WriteReceiverOperation(dataObject.ReceiverOperation, resultStream);
                StreamAccessor.Write(resultStream, dataObject.IsActive);
                return this.ToPacket(GNSSPacketID.OperationOccurring, resultStream.ToArray());
            }
        }
        catch (Exception ex)
        {
            Log.Instance(typeof(GnssPacketConverter)).Error(ex.Message, ex);

            throw;
        }
    }

    public virtual byte[] ToPacket(ReceiverOperationBinding dataObject)
    {
        CheckArgument(dataObject);

        try
        {
            using (var resultStream = new MemoryStream())
            {
                this.WriteReceiverOperation(dataObject.ReceiverOperation, resultStream);
                StreamAccessor.Write(resultStream, dataObject.IsEnabled);
                return this.ToPacket(GNSSPacketID.OperationOccurred, resultStream.ToArray());
            }
        }
        catch (Exception ex)
        {
            Log.Instance(typeof(GnssPacketConverter)).Error(ex.Message, ex);

            throw;
        }
    }

    public virtual byte[] ToPacket(ReceiverConfigurationHolder dataObject)
    {
        CheckArgument(dataObject);

        try
        {
            using (var resultStream = new MemoryStream())
            {
                // The holder's configuration is written in the length-prefixed layout that
                // ParseReceiverConfiguration reads.
                this.ToPacket(resultStream, dataObject.Configuration);
                return this.ToPacket(GNSSPacketID.ConfigurationChanging, resultStream.ToArray());
            }
        }
        catch (Exception ex)
        {
            Log.Instance(typeof(GnssPacketConverter)).Error(ex.Message, ex);

            throw;
        }
    }

    /// <summary>
    /// Writes the specified IReceiverConfiguration to the specified stream
    /// </summary>
    /// <param name="stream">The MemoryStream to write to</param>
    /// <param name="dataObject">The IReceiverConfiguration object to convert</param>
    public virtual void ToPacket(Stream stream, IReceiverConfiguration dataObject)
    {
        CheckArgument(dataObject);

        try
        {
            // A frequency not listed below falls back to code 0, the code of None.
            PositionFrequencyWire frequency = PositionFrequencyWire.FrequencyCode0;
            switch (dataObject.ReceiverSettings.PositionFrequency)
            {
                case PositionFrequencyType.None:
                    frequency = PositionFrequencyWire.FrequencyCode0;
                    break;

                case PositionFrequencyType.OneHz:
                    frequency = PositionFrequencyWire.FrequencyCode1;
                    break;

                case PositionFrequencyType.TwoHz:
                    frequency = PositionFrequencyWire.FrequencyCode2;
                    break;

                case PositionFrequencyType.FiveHz:
                    frequency = PositionFrequencyWire.FrequencyCode3;
                    break;

                case PositionFrequencyType.TenHz:
                    frequency = PositionFrequencyWire.FrequencyCode4;
                    break;
            }

            // Both blocks are built in their own streams first, so their lengths are known before
            // anything reaches the outer stream. The layout is the receiver length byte, the
            // receiver block, the realtime length byte and the realtime block. With the one-byte
            // receiver block, the output starts with 1 followed by the frequency code.
            using (var receiverSettingsStream = new MemoryStream())
            {
                StreamAccessor.Write(receiverSettingsStream, (byte)frequency);

                using (var realtimeSettingsStream = new MemoryStream())
                {
                    this.ToPacket(realtimeSettingsStream, dataObject.RealtimeSettings);

                    // Both lengths are cast to a byte. ParseReceiverConfiguration uses the first
                    // to find the realtime block and reads past the second without using it.
                    StreamAccessor.Write(stream, (byte)receiverSettingsStream.Length);
                    StreamAccessor.Write(stream, receiverSettingsStream.ToArray());

                    StreamAccessor.Write(stream, (byte)realtimeSettingsStream.Length);
                    StreamAccessor.Write(stream, realtimeSettingsStream.ToArray());
                }
            }
        }
        catch (Exception ex)
        {
            Log.Instance(typeof(GnssPacketConverter)).Error(ex.Message, ex);

            throw;
        }
    }

    /// <summary>
    /// Writes the specified IRealtimeSettings to the specified stream
    /// </summary>
    /// <param name="stream">The stream to write to</param>
    /// <param name="dataObject">The IRealtimeSettings object to convert</param>
    public virtual void ToPacket(Stream stream, IRealtimeSettings dataObject)
    {
        try
        {
            // The mask is built from the source and backup, and each block they require is checked
            // for null first. A settings object with a missing block therefore throws before any
            // byte reaches the stream.
            RealtimeFlags mask = RealtimeFlags.NoSettings;

            switch (dataObject.RTCSettings.Source)
            {
                case RTCSourceType.Internet:
                    if (dataObject.InternetSettings == null)
                    {
                        throw new ArgumentNullException(Strings.GNSS_InternetSettingsNull);
                    }

                    mask |= RealtimeFlags.HasInternetSettings;
                    break;

                case RTCSourceType.OmniSTAR:
                    if (dataObject.OmniSTARSettings == null)
                    {
                        throw new ArgumentNullException(Strings.GNSS_OmniSTARSettingsNull);
                    }

                    mask |= RealtimeFlags.HasOmniStarSettings;
                    break;

                case RTCSourceType.OmniSTAR_and_Internet:
                    if (dataObject.InternetSettings == null)
                    {
                        throw new ArgumentNullException(Strings.GNSS_InternetSettingsNull);
                    }

                    if (dataObject.OmniSTARSettings == null)
                    {
                        throw new ArgumentNullException(Strings.GNSS_OmniSTARSettingsNull);
                    }

                    mask |= RealtimeFlags.HasInternetSettings | RealtimeFlags.HasOmniStarSettings;
                    break;

                case RTCSourceType.SBAS:
                    if (dataObject.SBASSettings == null)
                    {
                        throw new ArgumentNullException(Strings.GNSS_SBASSettingsNull);
                    }

                    mask |= RealtimeFlags.HasSbasSettings;
                    break;

                case RTCSourceType.None:
                    break;

                default:
                    throw new ArgumentException(Strings.GNSS_InvalidRTCSource);
            }

            switch (dataObject.RTCSettings.BackupSource)
            {
                case RTCBackupSourceType.None:
                    break;

                case RTCBackupSourceType.SBAS:
                    if (dataObject.SBASSettings == null)
                    {
                        throw new ArgumentNullException(Strings.GNSS_SBASSettingsNull);
                    }

                    // SBAS as both source and backup sets the same bit once, so a single SBAS
                    // block is written and serves both.
                    mask |= RealtimeFlags.HasSbasSettings;
                    break;

                default:
                    throw new ArgumentException(Strings.GNSS_InvalidBackupRTCSource);
            }

            // ITRF epoch settings are optional; they only need to be non-null to be included.
            if (dataObject.ITRFEpochSettings != null)
            {
                mask |= RealtimeFlags.HasItrfEpochSettings;
            }

            // Write the real time flags
            StreamAccessor.Write(stream, (ushort)mask);

            // The mask and RTC settings come before the optional blocks, which follow in the order
            // ParseRealtimeSettings reads them.
            this.ToPacket(stream, dataObject.RTCSettings);

            if ((mask & RealtimeFlags.HasInternetSettings) == RealtimeFlags.HasInternetSettings)
            {
                this.ToPacket(stream, dataObject.InternetSettings);
            }

            if ((mask & RealtimeFlags.HasOmniStarSettings) == RealtimeFlags.HasOmniStarSettings)
            {
                this.ToPacket(stream, dataObject.OmniSTARSettings);
            }

            if ((mask & RealtimeFlags.HasSbasSettings) == RealtimeFlags.HasSbasSettings)
            {
                this.ToPacket(stream, dataObject.SBASSettings);
            }

            if ((mask & RealtimeFlags.HasItrfEpochSettings) == RealtimeFlags.HasItrfEpochSettings)
            {
                this.ToPacket(stream, dataObject.ITRFEpochSettings);
            }
        }
        catch (Exception ex)
        {
            Log.Instance(typeof(GnssPacketConverter)).Error(ex.Message, ex);

            throw;
        }
    }

    /// <summary>
    /// Writes the specified IRTCSettings to the specified stream
    /// </summary>
    /// <param name="stream">The stream to write to</param>
    /// <param name="dataObject">The IRTCSettings object to convert</param>
    public virtual void ToPacket(Stream stream, IRTCSettings dataObject)
    {
        CheckArguments(stream, dataObject);

        try
        {
            // The reverse of ParseRtcSettings. The reserved code 1 is never written, and an
            // unknown source becomes 0 without an assert.
            switch (dataObject.Source)
            {
                case RTCSourceType.None:
                    StreamAccessor.Write(stream, (byte)RtcSourceWire.NoSource);
                    break;
                case RTCSourceType.Internet:
                    StreamAccessor.Write(stream, (byte)RtcSourceWire.InternetSource);
                    break;
                case RTCSourceType.OmniSTAR:
                    StreamAccessor.Write(stream, (byte)RtcSourceWire.OmniStarSource);
                    break;
                case RTCSourceType.SBAS:
                    StreamAccessor.Write(stream, (byte)RtcSourceWire.SbasSource);
                    break;
                case RTCSourceType.OmniSTAR_and_Internet:
                    StreamAccessor.Write(stream, (byte)RtcSourceWire.InternetAndOmniStarSource);
                    break;
                default:
                    StreamAccessor.Write(stream, (byte)RtcSourceWire.NoSource);
                    break;
            }

            switch (dataObject.BackupSource)
            {
                case RTCBackupSourceType.None:
                    StreamAccessor.Write(stream, (byte)BackupSourceWire.NoBackup);
                    break;
                case RTCBackupSourceType.SBAS:
                    StreamAccessor.Write(stream, (byte)BackupSourceWire.SbasBackup);
                    break;
                default:
                    // An unknown backup is written as code 0, no backup.
                    StreamAccessor.Write(stream, (byte)BackupSourceWire.NoBackup);
                    break;
            }

            // The antenna type is narrowed to 16 bits to match the reader's GetUInt16.
            StreamAccessor.Write(stream, (ushort)dataObject.AntennaType);
        }
        catch (Exception ex)
        {
            Log.Instance(typeof(GnssPacketConverter)).Error(ex.Message, ex);

            throw;
        }
    }


    /// <summary>
    /// Writes the specified IRTCSettingsInternet to the specified stream
    /// </summary>
    /// <param name="stream">The stream to write to</param>
    /// <param name="dataObject">The IRTCSettingsInternet object to convert</param>
    public virtual void ToPacket(Stream stream, IRTCSettingsInternet dataObject)
    {
        try
        {
            // Write the server type.
            this.WriteInternetServerType(stream, dataObject.Server);

            // Source base codes are 0 Auto, 1 SingleBase and 2 VRS, the same table
            // ParseInternetSettings checks. Together with the server type byte they form the two
            // header bytes of every internet block.
            switch (dataObject.SourceBase)
            {
                case SourceBaseType.Auto:
                    StreamAccessor.Write(stream, (byte)0);
                    break;

                case SourceBaseType.SingleBase:
                    StreamAccessor.Write(stream, (byte)1);
                    break;

                case SourceBaseType.VRS:
                    StreamAccessor.Write(stream, (byte)2);
                    break;

                default:
                    // An unknown source base is sent as 0, which reads back as Auto.
                    StreamAccessor.Write(stream, (byte)0);
                    AssertFail(Strings.GNSS_Assert_InvalidParameterTitle, Strings.GNSS_Assert_InvalidParameterFormat, new object[] { dataObject.SourceBase });
                    break;
            }

            switch (dataObject.Server)
            {
                case InternetServerType.Direct:
                    StreamAccessor.WriteTwoByteCount(stream, dataObject.Uri.ToString());
                    break;

                // NTRIP writes the URI and then the full NTRIP block, which is the order
                // ParseInternetSettings reads them back in.
                case InternetServerType.NTRIP:
                    StreamAccessor.WriteTwoByteCount(stream, dataObject.Uri.ToString());
                    this.ToPacket(stream, dataObject.NTRIPSettings);
                    break;

                case InternetServerType.RTX:
                    // RTX carries only the mount point. When no source details exist, an
                    // empty string keeps the length-prefixed field present so the reader stays
                    // aligned.
                    if (dataObject.NTRIPSettings == null || dataObject.NTRIPSettings.SourceDetails == null)
                    {
                        StreamAccessor.WriteTwoByteCount(stream, string.Empty);
                    }
                    else
                    {
                        StreamAccessor.WriteTwoByteCount(stream, dataObject.NTRIPSettings.SourceDetails.MountPoint);
                    }
                    break;

                // Server type None, and any unknown type, ends the block after the two header
                // bytes.
                default:
                    break;
            }
        }
        catch (Exception ex)
        {
            Log.Instance(typeof(GnssPacketConverter)).Error(ex.Message, ex);

            throw;
        }
    }

    public virtual void ToPacket(Stream stream, ISettingsNTRIP dataObject)
    {
        try
        {
            // Source entry, user name, then password, the same order ParseNtripSettings reads. The
            // source entry is turned into text by NTRIPSourceTableEntry.ToString.
            StreamAccessor.WriteTwoByteCount(stream, NTRIPSourceTableEntry.ToString(dataObject.SourceDetails));
            StreamAccessor.WriteTwoByteCount(stream, dataObject.Username);
            StreamAccessor.WriteTwoByteCount(stream, dataObject.Password);
        }
        catch (Exception ex)
        {
            Log.Instance(typeof(GnssPacketConverter)).Error(ex.Message, ex);

            throw;
        }
    }

    /// <summary>
    /// Writes the specified IRTCSettingsOmniSTAR to the specified stream
    /// </summary>
    /// <param name="stream">The stream to write to</param>
    /// <param name="dataObject">The IRTCSettingsOmniSTAR object to convert</param>
    public virtual void ToPacket(Stream stream, IRTCSettingsOmniSTAR dataObject)
    {
        try
        {
            // The cast means the caller must pass a MemoryStream. Any other Stream raises
            // InvalidCastException, which the catch logs and rethrows.
            this.WriteOmniStarServiceType(dataObject.Service, (MemoryStream)stream);

            // Satellite codes follow the same table as ParseOmniStarSettings, so each named
            // satellite comes back unchanged. An unknown satellite goes out as 0, which reads back
            // as AutoSelect.
            switch (dataObject.Satellite)
            {
                case OmniSTARSatelliteType.AutoSelect:
                    StreamAccessor.Write(stream, (byte)OmniStarSatelliteWire.SatelliteCode0);
                    break;

                case OmniSTARSatelliteType.Custom:
                    StreamAccessor.Write(stream, (byte)OmniStarSatelliteWire.SatelliteCode1);
                    break;

                case OmniSTARSatelliteType.IOR:
                    StreamAccessor.Write(stream, (byte)OmniStarSatelliteWire.SatelliteCode3);
                    break;

                case OmniSTARSatelliteType.POR:
                    StreamAccessor.Write(stream, (byte)OmniStarSatelliteWire.SatelliteCode4);
                    break;

                case OmniSTARSatelliteType.ESAT:
                    StreamAccessor.Write(stream, (byte)OmniStarSatelliteWire.SatelliteCode5);
                    break;

                case OmniSTARSatelliteType.AORW:
                    StreamAccessor.Write(stream, (byte)OmniStarSatelliteWire.SatelliteCode7);
                    break;

                case OmniSTARSatelliteType.ASAT:
                    StreamAccessor.Write(stream, (byte)OmniStarSatelliteWire.SatelliteCode8);
                    break;

                case OmniSTARSatelliteType.AUSAT:
                    StreamAccessor.Write(stream, (byte)OmniStarSatelliteWire.SatelliteCode9);
                    break;

                case OmniSTARSatelliteType.MSVW:
                    StreamAccessor.Write(stream, (byte)OmniStarSatelliteWire.SatelliteCode10);
                    break;

                case OmniSTARSatelliteType.MSVC:
                    StreamAccessor.Write(stream, (byte)OmniStarSatelliteWire.SatelliteCode11);
                    break;

                case OmniSTARSatelliteType.MSVE:
                    StreamAccessor.Write(stream, (byte)OmniStarSatelliteWire.SatelliteCode12);
                    break;

                case OmniSTARSatelliteType.RTXIO:
                    StreamAccessor.Write(stream, (byte)OmniStarSatelliteWire.SatelliteCode19);
                    break;

                case OmniSTARSatelliteType.RTXNA:
                    StreamAccessor.Write(stream, (byte)OmniStarSatelliteWire.SatelliteCode20);
                    break;

                case OmniSTARSatelliteType.RTXAP:
                    StreamAccessor.Write(stream, (byte)OmniStarSatelliteWire.SatelliteCode15);
                    break;

                case OmniSTARSatelliteType.RTXEA:
                    StreamAccessor.Write(stream, (byte)OmniStarSatelliteWire.SatelliteCode21);
                    break;

                case OmniSTARSatelliteType.RTXSA:
                    StreamAccessor.Write(stream, (byte)OmniStarSatelliteWire.SatelliteCode17);
                    break;

                default:
                    StreamAccessor.Write(stream, (byte)OmniStarSatelliteWire.SatelliteCode0);
                    AssertFail(Strings.GNSS_Assert_InvalidParameterTitle, Strings.GNSS_Assert_InvalidParameterFormat, new object[] { dataObject.Satellite });
                    break;
            }

            StreamAccessor.Write(stream, dataObject.FrequencyHz);
            StreamAccessor.Write(stream, dataObject.DataRate);
        }
        catch (Exception ex)
        {
            Log.Instance(typeof(GnssPacketConverter)).Error(ex.Message, ex);

            throw;
        }
    }

    /// <summary>
    /// Writes the specified IRTCSettingsSBAS to the specified stream
    /// </summary>
    /// <param name="stream">The stream to write to</param>
    /// <param name="dataObject">The IRTCSettingsSBAS object to convert</param>
    public virtual void ToPacket(Stream stream, IRTCSettingsSBAS dataObject)
    {
        try
        {
            // One boolean, read back by ToRTCSettingsSBAS.
            StreamAccessor.Write(stream, dataObject.AllowTestMode);
        }
        catch (Exception ex)
        {
            Log.Instance(typeof(GnssPacketConverter)).Error(ex.Message, ex);

            throw;
        }
    }

    /// <summary>
    /// Enum fields are narrowed to the widths ParseItrfEpochSettings reads: the frame flag and
    /// tectonic plate as bytes, the apply flag as 16 bits.
    /// </summary>
    public virtual void ToPacket(Stream stream, IRTCSettingsITRFEpoch dataObject)
    {
        try
        {
            StreamAccessor.Write(stream, (byte)dataObject.FrameFlag);
            StreamAccessor.Write(stream, dataObject.Epoch);
            StreamAccessor.Write(stream, (byte)dataObject.TectonicPlate);
            StreamAccessor.Write(stream, (ushort)dataObject.ApplyFlag);
        }
        catch (Exception ex)
        {
            Log.Instance(typeof(GnssPacketConverter)).Error(ex.Message, ex);

            throw;
        }
    }

    #endregion

    /// <summary>
    /// Presence bits for the optional blocks of a position solution, sent as a 16-bit mask right
    /// after the solution mode byte.
    /// </summary>
    [Flags]
    protected enum PositionFlags : ushort
    {
        HasPosition = 1,
        HasVelocity2D = 2,
        HasVelocity3D = 4,
        HasHeading = 8,
        HasCea = 32,
        HasDopInfo = 64,
        HasAugmentation = 128,
        HasSatellites = 256,
    }

    /// <summary>
    /// Presence bits for the optional realtime blocks. NoSettings, 0, means only the fixed RTC
    /// settings follow the mask.
    /// </summary>
    [Flags]
    protected enum RealtimeFlags : ushort
    {
        NoSettings = 0,
        HasInternetSettings = 2,
        HasOmniStarSettings = 4,
        HasSbasSettings = 8,
        HasItrfEpochSettings = 16,
    }

    /// <summary>
    /// Source codes shared by ParseRtcSettings and ToPacket(Stream, IRTCSettings).
    /// </summary>
    protected enum RtcSourceWire
    {
        NoSource = 0,
        ReservedSource = 1,
        InternetSource = 2,
        OmniStarSource = 3,
        SbasSource = 4,
        InternetAndOmniStarSource = 5,
    }

    /// <summary>
    /// Backup codes. ReservedBackup, 1, is rejected on read and never written.
    /// </summary>
    protected enum BackupSourceWire
    {
        NoBackup = 0,
        ReservedBackup = 1,
        SbasBackup = 2,
    }

    protected enum ReceiverStatusCode
    {
        ReceiverStatus0 = 0,
        ReceiverStatus1 = 1,
        ReceiverStatus2 = 2,
        ReceiverStatus3 = 3,
        ReceiverStatus4 = 4,
    }

    protected enum AntennaStatusCode
    {
        AntennaStatus0 = 0,
        AntennaStatus1 = 1,
        AntennaStatus2 = 2,
        AntennaStatus3 = 3,
        AntennaStatus4 = 4,
    }

    /// <summary>
    /// Server codes. Their mapping to InternetServerType is defined only by ReadInternetServerType
    /// and WriteInternetServerType.
    /// </summary>
    protected enum InternetServerWire
    {
        NoServer = 0,
        UriServer = 1,
        UriWithNtripServer = 2,
        NtripServer = 3,
    }

    protected enum ClockStatusCode
    {
        ClockStatus0 = 0,
        ClockStatus1 = 1,
        ClockStatus2 = 2,
    }

    /// <summary>
    /// Satellite codes for OmniSTAR settings. Only the codes that have a case in both satellite
    /// switches are accepted.
    /// </summary>
    protected enum OmniStarSatelliteWire
    {
        SatelliteCode0 = 0,
        SatelliteCode1 = 1,
        SatelliteCode2 = 2,
        SatelliteCode3 = 3,
        SatelliteCode4 = 4,
        SatelliteCode5 = 5,
        SatelliteCode6 = 6,
        SatelliteCode7 = 7,
        SatelliteCode8 = 8,
        SatelliteCode9 = 9,
        SatelliteCode10 = 10,
        SatelliteCode11 = 11,
        SatelliteCode12 = 12,
        SatelliteCode13 = 13,
        SatelliteCode14 = 14,
        SatelliteCode15 = 15,
        SatelliteCode16 = 16,
        SatelliteCode17 = 17,
        SatelliteCode18 = 18,
        SatelliteCode19 = 19,
        SatelliteCode20 = 20,
        SatelliteCode21 = 21,
    }

    protected enum TrackingModeCode
    {
        TrackingMode0 = 0,
        TrackingMode1 = 1,
        TrackingMode2 = 2,
        TrackingMode3 = 3,
    }

    protected enum SignalQualityCode
    {
        SignalQuality0 = 0,
        SignalQuality1 = 1,
        SignalQuality2 = 2,
        SignalQuality3 = 3,
        SignalQuality4 = 4,
        SignalQuality5 = 5,
        SignalQuality6 = 6,
        SignalQuality7 = 7,
    }

    protected enum SatelliteSystemCode
    {
        SatelliteSystem0 = 0,
        SatelliteSystem1 = 1,
        SatelliteSystem2 = 2,
        SatelliteSystem3 = 3,
        SatelliteSystem4 = 4,
        SatelliteSystem5 = 5,
        SatelliteSystem6 = 6,
        SatelliteSystem7 = 7,
        SatelliteSystem8 = 8,
        SatelliteSystem9 = 9,
        SatelliteSystem10 = 10,
        SatelliteSystem11 = 11,
        SatelliteSystem12 = 12,
        SatelliteSystem13 = 13,
        SatelliteSystem14 = 14,
    }

    protected enum FixTypeCode
    {
        FixType0 = 0,
        FixType1 = 1,
        FixType2 = 2,
        FixType3 = 3,
        FixType4 = 4,
    }

    protected enum CorrectionAgeCode
    {
        CorrectionAge0 = 0,
        CorrectionAge1 = 1,
        CorrectionAge2 = 2,
        CorrectionAge3 = 3,
        CorrectionAge4 = 4,
        CorrectionAge5 = 5,
        CorrectionAge6 = 6,
    }

    protected enum DataLinkCode
    {
        DataLink0 = 0,
        DataLink1 = 1,
        DataLink2 = 2,
        DataLink3 = 3,
        DataLink4 = 4,
    }

    protected enum PowerModeCode
    {
        PowerMode0 = 0,
        PowerMode1 = 1,
        PowerMode2 = 2,
        PowerMode3 = 3,
    }

    /// <summary>
    /// The bits tested in Augmentation.Frequency to build the frequency byte.
    /// </summary>
    [Flags]
    protected enum OptionFlags
    {
        NoOptions = 0,
        Option1 = 1,
        Option2 = 2,
        Option128 = 128,
    }

    protected enum ConnectionStateCode
    {
        ConnectionState0 = 0,
        ConnectionState1 = 1,
        ConnectionState2 = 2,
        ConnectionState3 = 3,
        ConnectionState4 = 4,
        ConnectionState5 = 5,
        ConnectionState6 = 6,
    }

    protected enum ErrorLevelCode
    {
        ErrorLevel0 = 0,
        ErrorLevel1 = 1,
        ErrorLevel2 = 2,
        ErrorLevel3 = 3,
    }

    protected enum LogLevelCode
    {
        LogLevel0 = 0,
        LogLevel1 = 1,
        LogLevel2 = 2,
        LogLevel3 = 3,
        LogLevel4 = 4,
    }

    protected enum MessageRateCode
    {
        MessageRate0 = 0,
        MessageRate1 = 1,
        MessageRate2 = 2,
        MessageRate3 = 3,
    }

    protected enum DiagnosticCode
    {
        Diagnostic0 = 0,
        Diagnostic1 = 1,
        Diagnostic2 = 2,
        Diagnostic3 = 3,
        Diagnostic4 = 4,
        Diagnostic5 = 5,
        Diagnostic6 = 6,
        Diagnostic7 = 7,
    }

    /// <summary>
    /// Service codes equal to their position in the service switches, from 0 for Off to 8 for RTX.
    /// </summary>
    protected enum OmniStarServiceWire
    {
        ServiceCode0 = 0,
        ServiceCode1 = 1,
        ServiceCode2 = 2,
        ServiceCode3 = 3,
        ServiceCode4 = 4,
        ServiceCode5 = 5,
        ServiceCode6 = 6,
        ServiceCode7 = 7,
        ServiceCode8 = 8,
    }

    /// <summary>
    /// These are wire codes for the position rate byte, from 0 for none up to 4 for 10 Hz.
    /// </summary>
    protected enum PositionFrequencyWire
    {
        FrequencyCode0 = 0,
        FrequencyCode1 = 1,
        FrequencyCode2 = 2,
        FrequencyCode3 = 3,
        FrequencyCode4 = 4,
    }

    private enum ChannelCode
    {
        Channel0 = 0,
        Channel1 = 1,
        Channel2 = 2,
    }
}
