/*
 * Translates between the GNSS server's message objects and the byte payloads exchanged with
 * clients. The decoding methods read a byte array through a shared ref offset. Each nested reader
 * advances that offset, so a composite message is parsed by calling the part readers in the same
 * order the encoder wrote the parts. The encoding overloads write fields into a MemoryStream,
 * turning each internal enum into a wire code from the protected enums at the end. The top-level
 * overloads then frame the bytes with a GNSSPacketID. Optional parts are announced by a flag word
 * written ahead of them, and every method logs any exception and rethrows it unchanged.
 */
using System;
using System.Collections.Generic;
using Brimeto.GNSSDirect.Server;
using Brimeto.GNSSDirect.Server.Properties;
using Brimeto.PacificBay.Core;
using v1 = Brimeto.GNSSDirect.Server.v1;

/// <summary>
/// Builds on PacketConverterBase, which supplies CheckArgument, CheckArguments, Assert, AssertFail,
/// the framing ToPacket and the _apiVersion field used here. This class adds the message-specific
/// byte layouts and declares no fields of its own, so each conversion depends only on its
/// arguments.
/// </summary>
internal class GnssPacketCodec : PacketConverterBase
{
    #region Private Static Properties

    /// <summary>
    /// The protocol version this codec speaks, fixed at 1. It is handed to the base constructor,
    /// and the header-only ToPacket stamps _apiVersion into packets that carry no data.
    /// </summary>
    private static byte SupportedAPIVersion
    {
        get { return 1; }
    }

    #endregion

    #region Constructors

    /// <summary>
    /// The only setup is passing SupportedAPIVersion to the base class; no settings are taken and
    /// no state is kept between calls.
    /// </summary>
    public GnssPacketCodec()
        : base(SupportedAPIVersion)
    {
    }

    #endregion

    #region ToByteAccessor

    /// <summary>
    /// Reads one string with a two-byte length prefix, starting at offset 0, and builds the request
    /// from it. Any bytes after the string are ignored.
    /// </summary>
    public virtual v1.ConnectRequest ToConnectRequest(byte[] stream)
    {
        CheckArgument(stream);
        try
        {
            var off = 0;

            var uriString = ByteAccessor.GetStringTwoByteCount(stream, ref off);
            // new Uri(string) requires an absolute URI, so a relative or malformed string raises
            // UriFormatException, which the catch block logs and rethrows like any other failure.
            Uri serviceUri = new Uri(uriString);
            return new v1.ConnectRequest(serviceUri);
        }
        catch (Exception ex)
        {
            // A bare throw rethrows the same exception object with its stack trace intact. Nested
            // converters log as well, so one bad field can be logged once by each enclosing
            // converter on its way out.
            Brimeto.Logging.Log.Instance(typeof(GnssPacketCodec)).Error(ex.Message, ex);
            throw;
        }
    }

    /// <summary>
    /// Parses the layout written by ToPacket(Stream, IReceiverConfiguration): a length byte, the
    /// receiver settings, a second length byte, then the realtime settings. With a one-byte
    /// receiver block the buffer starts 01 then the frequency code, so rsLength is 2. The frequency
    /// byte is read at offset 1 and the realtime length byte sits at offset 2.
    /// </summary>
    public virtual Brimeto.PacificBay.GNSS.System.GNSS.SendData.IReceiverConfiguration ToIReceiverConfiguration(byte[] stream)
    {
        CheckArgument(stream);
        try
        {
            var off = 0;

            // Adding 1 turns the block length into the offset just past the block, because the
            // block begins right after its own length byte.
            var rsLength = ByteAccessor.GetByte(stream, ref off) + 1;
            byte pft = ByteAccessor.GetByte(stream, ref off);
            // Jumping to rsLength skips any receiver-settings bytes beyond the first. A longer
            // receiver block is therefore stepped over and only its first byte is used.
            off = rsLength;

            // Reading this byte moves off to the first realtime-settings byte, offset 3 in the
            // example above. The realtime reader then finds its own end from the flags it reads.
            var realtimeSettingsByteCount = ByteAccessor.GetByte(stream, ref off);

            // The frequency byte is cast straight to PositionFrequencyType with no range check
            // here, while the encoder maps undefined values to OneHz. RealtimeSettings is parsed
            // inside the initializer, so it starts from off as left by the length byte.
            Brimeto.PacificBay.GNSS.System.GNSS.SendData.IReceiverConfiguration ret = new Brimeto.PacificBay.GNSS.System.GNSS.SendData.ReceiverConfiguration()
            {
                ReceiverSettings = new Brimeto.PacificBay.GNSS.System.GNSS.SendData.ReceiverSettings()
                {
                    PositionFrequency = (Brimeto.PacificBay.GNSS.System.GNSS.SendData.Types.PositionFrequencyType)pft
                },
                RealtimeSettings = ToIRealtimeSettings(stream, ref off)
            };
            return ret;
        }
        catch (Exception ex)
        {
            Brimeto.Logging.Log.Instance(typeof(GnssPacketCodec)).Error(ex.Message, ex);
            throw;
        }
    }

    /// <summary>
    /// Entry point for a buffer that holds only realtime settings, with no receiver-configuration
    /// wrapper, so parsing starts at offset 0. The cursor is local, so the caller does not learn
    /// where the settings ended.
    /// </summary>
    public virtual Brimeto.PacificBay.GNSS.System.GNSS.RTC.SendData.IRealtimeSettings ToIRealtimeSettings(byte[] stream)
    {
        CheckArgument(stream);
        try
        {
            var off = 0;
            return ToIRealtimeSettings(stream, ref off);
        }
        catch (Exception ex)
        {
            Brimeto.Logging.Log.Instance(typeof(GnssPacketCodec)).Error(ex.Message, ex);
            throw;
        }
    }

    /// <summary>
    /// Reads a 16-bit flag word, then the mandatory source and backup-source bytes, then one
    /// optional block per set flag in the order Internet, OmniSTAR, SBAS, ITRFEpoch. This order
    /// must match ToPacket(Stream, IRealtimeSettings). off is left just past the last block read,
    /// so an enclosing reader can continue from there.
    /// </summary>
    public virtual Brimeto.PacificBay.GNSS.System.GNSS.RTC.SendData.IRealtimeSettings ToIRealtimeSettings(byte[] stream, ref int off)
    {
        CheckArgument(stream);
        try
        {
            // The flag word must come first because every later read depends on which blocks it
            // announces.
            RealtimeSettingsFlags rtcFlags = (RealtimeSettingsFlags)ByteAccessor.GetUInt16(stream, ref off);

            // ToIRTCSettings consumes exactly two bytes and throws for any source or backup code
            // it cannot map, which aborts the whole realtime parse.
            Brimeto.PacificBay.GNSS.System.GNSS.RTC.Settings.RTCSettings tmpBackup =
                ToIRTCSettings(stream, ref off);
            // Source, BackupSource and RTCAgeLimit are copied one by one into the RTCSettings
            // object reached through the new RealtimeSettings, instead of assigning the parsed
            // object itself.
            Brimeto.PacificBay.GNSS.System.GNSS.RTC.SendData.RealtimeSettings ret = new Brimeto.PacificBay.GNSS.System.GNSS.RTC.SendData.RealtimeSettings();
            ret.RTCSettings.Source = tmpBackup.Source;
            ret.RTCSettings.BackupSource = tmpBackup.BackupSource;
            ret.RTCSettings.RTCAgeLimit = tmpBackup.RTCAgeLimit;

            if ((rtcFlags & RealtimeSettingsFlags.Internet) == RealtimeSettingsFlags.Internet)
            {
                // Each handled flag is cleared after its block is read, so once all four checks
                // have run only bits this reader does not know remain.
                ret.InternetSettings = (Brimeto.PacificBay.GNSS.System.GNSS.RTC.Settings.IRTCSettingsInternet)ToIRTCSettings_Internet(stream, ref off);
                rtcFlags &= ~RealtimeSettingsFlags.Internet;
            }

            if ((rtcFlags & RealtimeSettingsFlags.OmniSTAR) == RealtimeSettingsFlags.OmniSTAR)
            {
                ret.OmniSTARSettings = (Brimeto.PacificBay.GNSS.System.GNSS.RTC.Settings.IRTCSettingsOmniSTAR)ToIRTCSettings_OmniSTAR(stream, ref off);
                rtcFlags &= ~RealtimeSettingsFlags.OmniSTAR;
            }

            if ((rtcFlags & RealtimeSettingsFlags.SBAS) == RealtimeSettingsFlags.SBAS)
            {
                ret.SBASSettings = (Brimeto.PacificBay.GNSS.System.GNSS.RTC.Settings.IRTCSettingsSBAS)ToIRTCSettings_SBAS(stream, ref off);
                rtcFlags &= ~RealtimeSettingsFlags.SBAS;
            }

            if ((rtcFlags & RealtimeSettingsFlags.ITRFEpoch) == RealtimeSettingsFlags.ITRFEpoch)
            {
                ret.ITRFEpochSettings = (Brimeto.PacificBay.GNSS.System.GNSS.RTC.Settings.IRTCSettingsITRFEpoch)ToIRTCSettings_ITRFEpoch(stream, ref off);
                rtcFlags &= ~RealtimeSettingsFlags.ITRFEpoch;
            }
            // Example: flags 0x000A (Internet and SBAS) read two blocks and leave 0. Flags 0x0001
            // name no known block, so nothing is read and 1 is handed to Assert. Any block
            // announced by such a bit was not consumed, so off would still point at its bytes.
            Assert(rtcFlags == RealtimeSettingsFlags.None, Resources.DataPacket_ParseOptionWithEmbeddedFlagFailedButValueStillHadFlagSet, Resources.DataPacket_ParseOptionWithEmbeddedFlagFailedButValueStillHadFlagSet_Format, rtcFlags);
            return ret;
        }
        catch (Exception ex)
        {
            Brimeto.Logging.Log.Instance(typeof(GnssPacketCodec)).Error(ex.Message, ex);
            throw;
        }
    }

    /// <summary>
    /// Converts an array of bytes to <see cref="Brimeto.PacificBay.GNSS.System.GNSS.RTC.Settings.RTCSettings"/>.
    /// </summary>
    /// <param name="stream">Byte array to convert.</param>
    /// <returns><see cref="Brimeto.PacificBay.GNSS.System.GNSS.RTC.Settings.RTCSettings"/>.</returns>
    public virtual Brimeto.PacificBay.GNSS.System.GNSS.RTC.Settings.RTCSettings ToIRTCSettings(byte[] stream, ref int off)
    {
        CheckArgument(stream);
        try
        {
            // Both code bytes are read before either is checked, so off has advanced by two even
            // when the method then throws.
            Brimeto.PacificBay.GNSS.System.GNSS.RTC.Settings.RTCSettings ret = new Brimeto.PacificBay.GNSS.System.GNSS.RTC.Settings.RTCSettings();
            var sourceCode = ByteAccessor.GetByte(stream, ref off);
            var backupSourceCode = ByteAccessor.GetByte(stream, ref off);

            // Source codes map one to one onto RTCSourceType, except All (1), which is rejected.
            // Codes above 5 also throw. For example, a byte of 3 becomes OmniSTAR.
            switch ((AntennaRTCSourceType)sourceCode)
            {
                case AntennaRTCSourceType.None:
                    ret.Source = Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types.RTCSourceType.None;
                    break;
                case AntennaRTCSourceType.All:
                    throw new ArgumentOutOfRangeException(Resources.DataPacket_ToIRTCSettings_RTCSettings_Source_ByteValueAllIsntSupported);
                case AntennaRTCSourceType.Internet:
                    ret.Source = Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types.RTCSourceType.Internet;
                    break;
                case AntennaRTCSourceType.OmniSTAR:
                    ret.Source = Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types.RTCSourceType.OmniSTAR;
                    break;
                case AntennaRTCSourceType.SBAS:
                    ret.Source = Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types.RTCSourceType.SBAS;
                    break;
                case AntennaRTCSourceType.OmniSTAR_and_Internet:
                    ret.Source = Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types.RTCSourceType.OmniSTAR_and_Internet;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(string.Format(Resources.Interpreter_UnexpectedAntennaRTCSourceType, sourceCode));
            }

            // Only backup codes 0 (None) and 2 (SBAS) are accepted. The Reserved code 1 falls into
            // the default branch and throws like any unknown value.
            switch ((AntennaRTCBackupSourceType)backupSourceCode)
            {
                case AntennaRTCBackupSourceType.None:
                    ret.BackupSource = Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types.RTCBackupSourceType.None;
                    break;
                case AntennaRTCBackupSourceType.SBAS:
                    ret.BackupSource = Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types.RTCBackupSourceType.SBAS;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(string.Format(Resources.Interpreter_UnexpectedAntennaRTCBackupSourceType, backupSourceCode));
            }
            return ret;
        }
        catch (Exception ex)
        {
            Brimeto.Logging.Log.Instance(typeof(GnssPacketCodec)).Error(ex.Message, ex);
            throw;
        }
    }

    /// <summary>
    /// Converts an array of bytes to <see cref="Brimeto.PacificBay.GNSS.System.GNSS.RTC.Settings.RTCSettingsInternet"/>.
    /// </summary>
    /// <param name="stream">Byte array to convert.</param>
    /// <returns><see cref="Brimeto.PacificBay.GNSS.System.GNSS.RTC.Settings.RTCSettingsInternet"/>.</returns>
    public virtual Brimeto.PacificBay.GNSS.System.GNSS.RTC.Settings.RTCSettingsInternet ToIRTCSettings_Internet(byte[] stream, ref int off)
    {
        CheckArgument(stream);
        try
        {
            // Layout: a server-type byte, a source-base byte, then a URI string for Direct, or a
            // URI string plus the NTRIP block for NTRIP.
            Brimeto.PacificBay.GNSS.System.GNSS.RTC.Settings.RTCSettingsInternet ret = new Brimeto.PacificBay.GNSS.System.GNSS.RTC.Settings.RTCSettingsInternet();

            // Both type bytes are checked before any string is read, so an unknown code throws
            // with off at most two bytes further on.
            var serverT = ByteAccessor.GetByte(stream, ref off);

            Brimeto.PacificBay.GNSS.Corrections.InternetServerType server;

            // Server codes are None 0, Direct 1, NTRIP 2 and RTX 3; any other byte throws.
            switch ((NTRIPServerType)serverT)
            {
                case NTRIPServerType.Direct:
                    server = Brimeto.PacificBay.GNSS.Corrections.InternetServerType.Direct;
                    break;
                case NTRIPServerType.NTRIP:
                    server = Brimeto.PacificBay.GNSS.Corrections.InternetServerType.NTRIP;
                    break;
                case NTRIPServerType.None:
                    server = Brimeto.PacificBay.GNSS.Corrections.InternetServerType.None;
                    break;
                case NTRIPServerType.RTX:
                    server = Brimeto.PacificBay.GNSS.Corrections.InternetServerType.RTX;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(string.Format(Resources.DataPacket_UnexpectedNTRIPServerType, serverT));
            }

            var sourceBase = ByteAccessor.GetByte(stream, ref off);

            Brimeto.PacificBay.GNSS.Corrections.SourceBaseType sb;

            // Source-base codes are Auto 0, SingleBase 1 and VRS 2. Other values throw even for
            // server types such as None that carry nothing after this byte.
            switch ((NTRIPSourceBase)sourceBase)
            {
                case NTRIPSourceBase.Auto:
                    sb = Brimeto.PacificBay.GNSS.Corrections.SourceBaseType.Auto;
                    break;
                case NTRIPSourceBase.SingleBase:
                    sb = Brimeto.PacificBay.GNSS.Corrections.SourceBaseType.SingleBase;
                    break;
                case NTRIPSourceBase.VRS:
                    sb = Brimeto.PacificBay.GNSS.Corrections.SourceBaseType.VRS;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(string.Format(Resources.DataPacket_UnexpectedNTRIPMountType, sourceBase));
            }
            Uri uri = null;
            Brimeto.PacificBay.GNSS.Corrections.ISettingsNTRIP ntripSettings = null;

            // Only Direct and NTRIP servers carry a URI on the wire, and only NTRIP also carries
            // source-table and credential strings. For None and RTX nothing follows the two type
            // bytes, and Uri and NTRIPSettings stay null.
            switch (server)
            {
                case Brimeto.PacificBay.GNSS.Corrections.InternetServerType.Direct:
                    uri = new Uri(ByteAccessor.GetStringTwoByteCount(stream, ref off));
                    break;
                case Brimeto.PacificBay.GNSS.Corrections.InternetServerType.NTRIP:
                    // The URI comes before the NTRIP block because ToPacket(Stream,
                    // IRTCSettingsInternet) writes it first.
                    uri = new Uri(ByteAccessor.GetStringTwoByteCount(stream, ref off));
                    ntripSettings = ToIRTCSettingsInternet_Ntrip(stream, ref off);
                    break;
                default:
                    break;
            }
            ret.Server = server;
            ret.SourceBase = sb;
            ret.Uri = uri;
            ret.NTRIPSettings = ntripSettings;

            return ret;
        }
        catch (Exception ex)
        {
            Brimeto.Logging.Log.Instance(typeof(GnssPacketCodec)).Error(ex.Message, ex);
            throw;
        }
    }

    /// <summary>
    /// Converts an array of bytes to <see cref="Brimeto.PacificBay.GNSS.Corrections.ISettingsNTRIP"/>.
    /// </summary>
    /// <param name="stream">Byte array to convert.</param>
    /// <returns><see cref="Brimeto.PacificBay.GNSS.Corrections.SettingsNTRIP"/>.</returns>
    public virtual Brimeto.PacificBay.GNSS.Corrections.ISettingsNTRIP ToIRTCSettingsInternet_Ntrip(byte[] stream, ref int off)
    {
        CheckArgument(stream);
        try
        {
            // Reads three length-prefixed strings in fixed order. The source-table entry is
            // rebuilt by NTRIPSourceTableEntry.FromString, then the user name and password are
            // read as raw strings. This mirrors ToPacket(Stream, ISettingsNTRIP), which formats
            // the entry with NTRIPSourceTableEntry.ToString.
            Brimeto.PacificBay.GNSS.Corrections.ISettingsNTRIP ret = new Brimeto.PacificBay.GNSS.Corrections.SettingsNTRIP();
            ret.SourceDetails = Brimeto.PacificBay.GNSS.Corrections.NTRIPSourceTableEntry.FromString(ByteAccessor.GetStringTwoByteCount(stream, ref off));
            ret.Username = ByteAccessor.GetStringTwoByteCount(stream, ref off);
            ret.Password = ByteAccessor.GetStringTwoByteCount(stream, ref off);
            return ret;
        }
        catch (Exception ex)
        {
            Brimeto.Logging.Log.Instance(typeof(GnssPacketCodec)).Error(ex.Message, ex);
            throw;
        }
    }

    /// <summary>
    /// Converts an array of bytes to <see cref="Brimeto.PacificBay.GNSS.System.GNSS.RTC.Settings.RTCSettingsOmniSTAR"/>.
    /// </summary>
    /// <param name="stream">Byte array to convert.</param>
    /// <returns><see cref="Brimeto.PacificBay.GNSS.System.GNSS.RTC.Settings.RTCSettingsOmniSTAR"/>.</returns>
    public virtual Brimeto.PacificBay.GNSS.System.GNSS.RTC.Settings.RTCSettingsOmniSTAR ToIRTCSettings_OmniSTAR(byte[] stream, ref int off)
    {
        CheckArgument(stream);
        try
        {
            // Fixed block of a service byte, a satellite byte, a four-byte frequency and a
            // two-byte data rate. The two code bytes are checked only after all reads, so a bad
            // code throws after off has passed the whole block.
            Brimeto.PacificBay.GNSS.System.GNSS.RTC.Settings.RTCSettingsOmniSTAR ret = new Brimeto.PacificBay.GNSS.System.GNSS.RTC.Settings.RTCSettingsOmniSTAR();
            var serviceT = ByteAccessor.GetByte(stream, ref off);
            var satellite = ByteAccessor.GetByte(stream, ref off);
            ret.FrequencyHz = ByteAccessor.GetUInt32(stream, ref off);
            ret.DataRate = (ushort)ByteAccessor.GetUInt16(stream, ref off);

            Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types.OmniSTARServiceType st;

            // Only service codes 0 (HP) and 8 (XP) are accepted here. The encoder's service writer
            // passes any code defined in OmniSTARService, 0 to 8, so only those two survive a
            // round trip.
            switch ((OmniSTARService)serviceT)
            {
                case OmniSTARService.HPService:
                    st = Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types.OmniSTARServiceType.HP;
                    break;
                case OmniSTARService.XPService:
                    st = Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types.OmniSTARServiceType.XP;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(string.Format(Resources.DataPacket_OmniSTARService, serviceT));
            }

            Brimeto.PacificBay.GNSS.Core.Constants.OmniSTARSatelliteType sat;

            // Satellite code 0 maps to E4F4184 and 1 to E4B5646; anything else throws.
            switch ((SatelliteType)satellite)
            {
                case SatelliteType.E4F4184:
                    sat = Brimeto.PacificBay.GNSS.Core.Constants.OmniSTARSatelliteType.E4F4184;
                    break;
                case SatelliteType.E4B5646:
                    sat = Brimeto.PacificBay.GNSS.Core.Constants.OmniSTARSatelliteType.E4B5646;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(string.Format(Resources.DataPacket_OmniSTARServiceSatellite, satellite));
            }

            ret.Service = st;
            ret.Satellite = sat;

            return ret;
        }
        catch (Exception ex)
        {
            Brimeto.Logging.Log.Instance(typeof(GnssPacketCodec)).Error(ex.Message, ex);
            throw;
        }
    }

    /// <summary>
    /// Converts an array of bytes to <see cref="Brimeto.PacificBay.GNSS.System.GNSS.RTC.Settings.RTCSettingsSBAS"/>.
    /// </summary>
    /// <param name="stream">Byte array to convert.</param>
    /// <returns><see cref="Brimeto.PacificBay.GNSS.System.GNSS.RTC.Settings.RTCSettingsSBAS"/>.</returns>
    public virtual Brimeto.PacificBay.GNSS.System.GNSS.RTC.Settings.RTCSettingsSBAS ToIRTCSettings_SBAS(byte[] stream, ref int off)
    {
        CheckArgument(stream);
        try
        {
            Brimeto.PacificBay.GNSS.System.GNSS.RTC.Settings.RTCSettingsSBAS ret = new Brimeto.PacificBay.GNSS.System.GNSS.RTC.Settings.RTCSettingsSBAS();
            // The block is the AllowTestMode value alone, read with ByteAccessor.GetBool to mirror
            // the single StreamAccessor.Write in the SBAS settings writer.
            ret.AllowTestMode = ByteAccessor.GetBool(stream, ref off);
            return ret;
        }
        catch (Exception ex)
        {
            Brimeto.Logging.Log.Instance(typeof(GnssPacketCodec)).Error(ex.Message, ex);
            throw;
        }
    }

    /// <summary>
    /// Converts an array of bytes to <see cref="Brimeto.PacificBay.GNSS.System.GNSS.RTC.Settings.RTCSettingsITRFEpoch"/>.
    /// </summary>
    /// <param name="stream">Byte array to convert.</param>
    /// <returns><see cref="Brimeto.PacificBay.GNSS.System.GNSS.RTC.Settings.RTCSettingsITRFEpoch"/>.</returns>
    public virtual Brimeto.PacificBay.GNSS.System.GNSS.RTC.Settings.RTCSettingsITRFEpoch ToIRTCSettings_ITRFEpoch(byte[] stream, ref int off)
    {
        CheckArgument(stream);
        try
        {
            // Reads a frame-flag byte, a signed 16-bit epoch, a tectonic-plate byte and 16-bit
            // apply flags. Each enum is a plain cast, so undefined codes pass through without
            // error, unlike the switch-checked readers above.
            Brimeto.PacificBay.GNSS.System.GNSS.RTC.Settings.RTCSettingsITRFEpoch ret = new Brimeto.PacificBay.GNSS.System.GNSS.RTC.Settings.RTCSettingsITRFEpoch();
            ret.FrameFlag = (Brimeto.PacificBay.GNSS.System.GNSS.RTC.Settings.FrameFlagType)ByteAccessor.GetByte(stream, ref off);
            ret.Epoch = ByteAccessor.GetInt16(stream, ref off);
            ret.TectonicPlate = (Brimeto.PacificBay.GNSS.System.GNSS.RTC.Settings.TectonicPlateType)ByteAccessor.GetByte(stream, ref off);
            ret.ApplyFlag = (Brimeto.PacificBay.GNSS.System.GNSS.RTC.Settings.ApplyFlagType)ByteAccessor.GetUInt16(stream, ref off);
            return ret;
        }
        catch (Exception ex)
        {
            Brimeto.Logging.Log.Instance(typeof(GnssPacketCodec)).Error(ex.Message, ex);
            throw;
        }
    }

    public virtual v1.InstallOptionRequest ToInstallRequest(byte[] stream)
    {
        CheckArgument(stream);
        try
        {
            // The whole payload is one length-prefixed string starting at offset 0, handed
            // unchanged to InstallOptionRequest.
            var off = 0;
            return new v1.InstallOptionRequest(
                    ByteAccessor.GetStringTwoByteCount(stream, ref off));
        }
        catch (Exception ex)
        {
            Brimeto.Logging.Log.Instance(typeof(GnssPacketCodec)).Error(ex.Message, ex);
            throw;
        }
    }

    #endregion

    #region ToPacket

    /// <summary>
    /// Creates a packet from a message id with no data.
    /// </summary>
    /// <param name="id">Message id to create the packet with.</param>
    /// <returns>Packet that was created.</returns>
    public virtual byte[] ToPacket(v1.GNSSPacketID id)
    {
        try
        {
            // Builds a header-only packet directly through PacketFramer with the base class's
            // _apiVersion, instead of the base ToPacket used for packets with data.
            return PacketFramer.CreatePacket((ushort)id, _apiVersion);
        }
        catch (Exception ex)
        {
            Brimeto.Logging.Log.Instance(typeof(GnssPacketCodec)).Error(ex.Message, ex);
            throw;
        }
    }

    /// <summary>
    /// Creates a packet from a message id and optional data.
    /// </summary>
    /// <param name="id">Message id to create the packet with.</param>
    /// <param name="data">(Optional) Data for the packet.</param>
    /// <returns>Packet that was created.</returns>
    public virtual byte[] ToPacket(v1.GNSSPacketID id, byte[] data)
    {
        // Every payload-building overload below ends here. The enum ID is cast to the ushort the
        // base framer takes. There is no try block, so a failure propagates to the calling
        // overload, which logs it.
        return base.ToPacket((ushort)id, data);
    }

    /// <summary>
    /// Creates a packet from <see cref="v1.UserPermissionRequest"/>.
    /// </summary>
    /// <param name="userPermissionRequest">The user permission request.</param>
    /// <returns>Packet that was created.</returns>
    public virtual byte[] ToPacket(v1.UserPermissionRequest userPermissionRequest)
    {
        CheckArgument(userPermissionRequest);
        try
        {
            using (var stream = new System.IO.MemoryStream())
            {
                // The payload is the request's Identifier alone, in whatever form the
                // StreamAccessor.Write overload for its type produces.
                StreamAccessor.Write(stream, userPermissionRequest.Identifier);
                return ToPacket(v1.GNSSPacketID.UserPermissionRequest, stream.ToArray());
            }
        }
        catch (Exception ex)
        {
            Brimeto.Logging.Log.Instance(typeof(GnssPacketCodec)).Error(ex.Message, ex);
            throw;
        }
    }

    /// <summary>
    /// Creates a packet from a <see cref="ConfigurationResult"/>.
    /// </summary>
    /// <param name="dataObject">The configuration result.</param>
    /// <returns>Packet that was created.</returns>
    public virtual byte[] ToPacket(ConfigurationResult dataObject)
    {
        CheckArgument(dataObject);
        try
        {
            using (var stream = new System.IO.MemoryStream())
            {
                // The field layout lives in the protected ToPacket(MemoryStream,
                // ConfigurationResult) writer; this overload only wraps the finished bytes in a
                // packet.
                ToPacket(stream, dataObject);
                // The configuration result is sent under the Connected packet ID; clients
                // pick the decoder by this ID, so it must stay paired with this layout.
                return ToPacket(v1.GNSSPacketID.Connected, stream.ToArray());
            }
        }
        catch (Exception ex)
        {
            Brimeto.Logging.Log.Instance(typeof(GnssPacketCodec)).Error(ex.Message, ex);
            throw;
        }
    }

    /// <summary>
    /// Writes the device information and hardware capabilities of a <see cref="ConfigurationResult"/>.
    /// </summary>
    /// <param name="stream">Memory stream to write to.</param>
    /// <param name="dataObject">Object to convert.</param>
    protected void ToPacket(System.IO.MemoryStream stream, ConfigurationResult dataObject)
    {
        CheckArguments(stream, dataObject);
        try
        {
            // Writes the device ID and serial ID as length-prefixed strings, then two version
            // strings, then six capability values in fixed order. A client reads all of them by
            // position, with no count or flags.
            StreamAccessor.WriteTwoByteCount(stream, dataObject.Info.DeviceID);
            StreamAccessor.WriteTwoByteCount(stream, dataObject.Info.SerialID);
            // Two version strings are always written, so the field count stays fixed. With a
            // reference version the order is reference then product. Without one, the product
            // version comes first and an empty string follows, so a reader can tell the cases
            // apart only by the empty second string.
            if (dataObject.Info.ReferenceVersion != null)
            {
                StreamAccessor.WriteTwoByteCount(stream, dataObject.Info.ReferenceVersion.ToString());
                StreamAccessor.WriteTwoByteCount(stream, dataObject.Info.ProductVersion.ToString());
            }
            else
            {
                StreamAccessor.WriteTwoByteCount(stream, dataObject.Info.ProductVersion.ToString());
                StreamAccessor.WriteTwoByteCount(stream, string.Empty);
            }
            // The capability values carry no count or flag word, so adding one changes the layout
            // for every reader at once.
            StreamAccessor.Write(stream, dataObject.HardwareCaps.PowerLevelCapable);
            StreamAccessor.Write(stream, dataObject.HardwareCaps.HasInternalAntenna);
            StreamAccessor.Write(stream, dataObject.HardwareCaps.HasExternalAntenna);
            StreamAccessor.Write(stream, dataObject.HardwareCaps.MultiHzPositionsCapable);
            StreamAccessor.Write(stream, dataObject.HardwareCaps.RTXCapable);
            StreamAccessor.Write(stream, dataObject.HardwareCaps.RTXLBandCapable);
        }
        catch (Exception ex)
        {
            Brimeto.Logging.Log.Instance(typeof(GnssPacketCodec)).Error(ex.Message, ex);
            throw;
        }
    }

    /// <summary>
    /// Creates a packet from a <see cref="Brimeto.PacificBay.GNSS.Engine.DisconnectedReason"/>.
    /// </summary>
    /// <param name="reason">A disconnected reason.</param>
    /// <returns>Packet that was created.</returns>
    public virtual byte[] ToPacket(Brimeto.PacificBay.GNSS.Engine.DisconnectedReason reason)
    {
        try
        {
            using (var stream = new System.IO.MemoryStream())
            {
                byte b;

                // Reasons map to 1 Normal, 2 timeout, 3 receiver reset, 4 power-down and 0
                // Unknown. An unmapped reason also writes 0 and calls AssertFail, so unless
                // AssertFail throws, a one-byte payload is still produced.
                switch (reason)
                {
                    case Brimeto.PacificBay.GNSS.Engine.DisconnectedReason.Normal:
                        b = 1;
                        break;
                    case Brimeto.PacificBay.GNSS.Engine.DisconnectedReason.TimeoutOccurred:
                        b = 2;
                        break;
                    case Brimeto.PacificBay.GNSS.Engine.DisconnectedReason.ReceiverReset:
                        b = 3;
                        break;
                    case Brimeto.PacificBay.GNSS.Engine.DisconnectedReason.ReceiverPowerDown:
                        b = 4;
                        break;
                    case Brimeto.PacificBay.GNSS.Engine.DisconnectedReason.Unknown:
                        b = 0;
                        break;
                    default:
                        b = 0;
                        AssertFail(Resources.DataPacket_DisconnectedReasonAssertHit, Resources.DataPacket_DisconnectedReasonAssertHit_Format, reason);
                        break;
                }

                StreamAccessor.Write(stream, b);

                return ToPacket(v1.GNSSPacketID.Disconnected, stream.ToArray());
            }
        }
        catch (Exception ex)
        {
            Brimeto.Logging.Log.Instance(typeof(GnssPacketCodec)).Error(ex.Message, ex);
            throw;
        }
    }

    /// <summary>
    /// Creates a packet from a <see cref="UriConnectFailedReason"/>.
    /// </summary>
    /// <param name="reason">A connect failed reason.</param>
    /// <returns>Packet that was created.</returns>
    public virtual byte[] ToPacket(UriConnectFailedReason reason)
    {
        try
        {
            using (var stream = new System.IO.MemoryStream())
            {
                // Codes 0 to 4 follow the order Unknown, FailedToOpen, FailedToConnect,
                // TimeoutOccurred and BadUri. Reasons not listed are written as 0, the same as
                // Unknown.
                switch (reason)
                {
                    case UriConnectFailedReason.Unknown:
                        StreamAccessor.Write(stream, (byte)0);
                        break;
                    case UriConnectFailedReason.FailedToOpen:
                        StreamAccessor.Write(stream, (byte)1);
                        break;
                    case UriConnectFailedReason.FailedToConnect:
                        StreamAccessor.Write(stream, (byte)2);
                        break;
                    case UriConnectFailedReason.TimeoutOccurred:
                        StreamAccessor.Write(stream, (byte)3);
                        break;
                    case UriConnectFailedReason.BadUri:
                        StreamAccessor.Write(stream, (byte)4);
                        break;
                    // This branch writes no reason byte, so the ConnectFailed packet is framed
                    // with a zero-length payload.
                    case UriConnectFailedReason.NotAuthorized:
                        break;
                    default:
                        StreamAccessor.Write(stream, (byte)0);
                        break;
                }

                return ToPacket(v1.GNSSPacketID.ConnectFailed, stream.ToArray());
            }
        }
        catch (Exception ex)
        {
            Brimeto.Logging.Log.Instance(typeof(GnssPacketCodec)).Error(ex.Message, ex);
            throw;
        }
    }

    /// <summary>
    /// Creates a packet from a <see cref="ReceiverOperationReply"/>.
    /// </summary>
    /// <param name="dataObject">A receiver operation reply.</param>
    /// <returns>Packet that was created.</returns>
    public virtual byte[] ToPacket(ReceiverOperationReply dataObject)
    {
        CheckArgument(dataObject);
        try
        {
            using (var stream = new System.IO.MemoryStream())
            {
                // The payload is the operation code byte from the IReceiverOperation writer
                // followed by IsActive. It is framed as OperationOccurring.
                ToPacket(stream, dataObject.Operation);
                StreamAccessor.Write(stream, dataObject.IsActive);

                return ToPacket(v1.GNSSPacketID.OperationOccurring, stream.ToArray());
            }
        }
        catch (Exception ex)
        {
            Brimeto.Logging.Log.Instance(typeof(GnssPacketCodec)).Error(ex.Message, ex);
            throw;
        }
    }

    /// <summary>
    /// Creates a packet from a <see cref="ReceiverOperationRequest"/>.
    /// </summary>
    /// <param name="dataObject">A receiver operation request.</param>
    /// <returns>Packet that was created.</returns>
    public virtual byte[] ToPacket(ReceiverOperationRequest dataObject)
    {
        CheckArgument(dataObject);
        try
        {
            using (var stream = new System.IO.MemoryStream())
            {
                // Same two-field layout as the reply overload, but framed as OperationOccurred, so
                // the packet ID alone tells a client which of the two objects it holds.
                ToPacket(stream, dataObject.Operation);
                StreamAccessor.Write(stream, dataObject.IsActive);

                return ToPacket(v1.GNSSPacketID.OperationOccurred, stream.ToArray());
            }
        }
        catch (Exception ex)
        {
            Brimeto.Logging.Log.Instance(typeof(GnssPacketCodec)).Error(ex.Message, ex);
            throw;
        }
    }

    /// <summary>
    /// Creates a packet from a <see cref="RtxStatus"/>.
    /// </summary>
    /// <param name="dataObject">The status to convert.</param>
    /// <returns>Packet that was created.</returns>
    public virtual byte[] ToPacket(RtxStatus dataObject)
    {
        CheckArgument(dataObject);
        try
        {
            using (var stream = new System.IO.MemoryStream())
            {
                // Only Status is encoded, through the overload that matches its type, and the
                // bytes are sent under ConfigurationChanging.
                ToPacket(stream, dataObject.Status);

                return ToPacket(v1.GNSSPacketID.ConfigurationChanging, stream.ToArray());
            }
        }
        catch (Exception ex)
        {
            Brimeto.Logging.Log.Instance(typeof(GnssPacketCodec)).Error(ex.Message, ex);
            throw;
        }
    }

    /// <summary>
    /// Writes a <see cref="Brimeto.PacificBay.GNSS.System.GNSS.SendData.IReceiverConfiguration"/> as length-prefixed receiver and realtime settings.
    /// </summary>
    /// <param name="stream">Stream to write the data to.</param>
    /// <param name="dataObject">Receiver configuration.</param>
    public virtual void ToPacket(System.IO.Stream stream, Brimeto.PacificBay.GNSS.System.GNSS.SendData.IReceiverConfiguration dataObject)
    {
        CheckArgument(dataObject);
        try
        {
            // An undefined frequency falls back to OneHz (code 0) instead of failing. For example,
            // a value of 7, outside 0 to 4, is sent as 0. The check compares the int against
            // PositionFrequencyCode, so the two enums must keep the same numbering.
            var positionFrequency = (int)dataObject.ReceiverSettings.PositionFrequency;
            PositionFrequencyCode frequency = Enum.IsDefined(typeof(PositionFrequencyCode), positionFrequency)
                ? (PositionFrequencyCode)positionFrequency
                : PositionFrequencyCode.OneHz;

            // Each part is built in its own MemoryStream first because its length must be written
            // before its bytes, and that length is only known once the part is complete.
            using (var receiverSettings = new System.IO.MemoryStream())
            {
                StreamAccessor.Write(receiverSettings, (byte)frequency);
                using (var realtimeSettings = new System.IO.MemoryStream())
                {
                    ToPacket(realtimeSettings, dataObject.RealtimeSettings);
                    // Lengths are cast to byte, which keeps only the low eight bits, so a 300-byte
                    // realtime block would be announced as 44. ToIReceiverConfiguration uses the
                    // receiver length to find the realtime block.
                    StreamAccessor.Write(stream, (byte)receiverSettings.Length);
                    StreamAccessor.Write(stream, receiverSettings.ToArray());
                    StreamAccessor.Write(stream, (byte)realtimeSettings.Length);
                    StreamAccessor.Write(stream, realtimeSettings.ToArray());
                }
            }
        }
        catch (Exception ex)
        {
            Brimeto.Logging.Log.Instance(typeof(GnssPacketCodec)).Error(ex.Message, ex);
            throw;
        }
    }

    /// <summary>
    /// Writes a <see cref="Brimeto.PacificBay.GNSS.System.GNSS.RTC.SendData.IRealtimeSettings"/> with flags for the optional settings.
    /// </summary>
    /// <param name="stream">Stream to write the data to.</param>
    /// <param name="dataObject">Realtime settings.</param>
    public virtual void ToPacket(System.IO.Stream stream, Brimeto.PacificBay.GNSS.System.GNSS.RTC.SendData.IRealtimeSettings dataObject)
    {
        try
        {
            // A section's flag is set exactly when its settings object is non-null, and the same
            // flags then decide what is written, so the flag word and the blocks after it always
            // agree.
            RealtimeSettingsFlags flags = RealtimeSettingsFlags.None;
            if (dataObject.InternetSettings != null)
                flags |= RealtimeSettingsFlags.Internet;
            if (dataObject.OmniSTARSettings != null)
                flags |= RealtimeSettingsFlags.OmniSTAR;
            if (dataObject.SBASSettings != null)
                flags |= RealtimeSettingsFlags.SBAS;
            if (dataObject.ITRFEpochSettings != null)
                flags |= RealtimeSettingsFlags.ITRFEpoch;

            // BitConverter.GetBytes emits the ushort in the machine's byte order, given by
            // BitConverter.IsLittleEndian. ToIRealtimeSettings reads it back through
            // ByteAccessor.GetUInt16, so both sides must use the same order.
            StreamAccessor.Write(stream, BitConverter.GetBytes((ushort)flags));
            // The source and backup-source bytes follow the flags unconditionally, matching the
            // reader's unconditional ToIRTCSettings call.
            ToPacket(stream, dataObject.RTCSettings);

            // Optional blocks follow in the order Internet, OmniSTAR, SBAS, ITRFEpoch, the same
            // order the reader uses. A new block placed anywhere but last would shift where the
            // existing ones start.
            if ((flags & RealtimeSettingsFlags.Internet) == RealtimeSettingsFlags.Internet)
                ToPacket(stream, dataObject.InternetSettings);
            if ((flags & RealtimeSettingsFlags.OmniSTAR) == RealtimeSettingsFlags.OmniSTAR)
                ToPacket(stream, dataObject.OmniSTARSettings);
            if ((flags & RealtimeSettingsFlags.SBAS) == RealtimeSettingsFlags.SBAS)
                ToPacket(stream, dataObject.SBASSettings);
            if ((flags & RealtimeSettingsFlags.ITRFEpoch) == RealtimeSettingsFlags.ITRFEpoch)
                ToPacket(stream, dataObject.ITRFEpochSettings);
        }
        catch (Exception ex)
        {
            Brimeto.Logging.Log.Instance(typeof(GnssPacketCodec)).Error(ex.Message, ex);
            throw;
        }
    }

    /// <summary>
    /// Writes the correction source and backup source of a <see cref="Brimeto.PacificBay.GNSS.System.GNSS.RTC.Settings.IRTCSettings"/>.
    /// </summary>
    /// <param name="stream">Stream to write the data to.</param>
    /// <param name="dataObject">RTC settings.</param>
    public virtual void ToPacket(System.IO.Stream stream, Brimeto.PacificBay.GNSS.System.GNSS.RTC.Settings.IRTCSettings dataObject)
    {
        CheckArguments(stream, dataObject);
        try
        {
            // Each RTCSourceType is written as the AntennaRTCSourceType of the same name. The All
            // code is never produced, and a value not listed is written as None without any
            // assertion.
            switch (dataObject.Source)
            {
                case Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types.RTCSourceType.None:
                    StreamAccessor.Write(stream, (byte)AntennaRTCSourceType.None);
                    break;
                case Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types.RTCSourceType.Internet:
                    StreamAccessor.Write(stream, (byte)AntennaRTCSourceType.Internet);
                    break;
                case Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types.RTCSourceType.OmniSTAR:
                    StreamAccessor.Write(stream, (byte)AntennaRTCSourceType.OmniSTAR);
                    break;
                case Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types.RTCSourceType.SBAS:
                    StreamAccessor.Write(stream, (byte)AntennaRTCSourceType.SBAS);
                    break;
                case Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types.RTCSourceType.OmniSTAR_and_Internet:
                    StreamAccessor.Write(stream, (byte)AntennaRTCSourceType.OmniSTAR_and_Internet);
                    break;
                default:
                    StreamAccessor.Write(stream, (byte)AntennaRTCSourceType.None);
                    break;
            }

            // The backup source uses only codes 0 and 2. Reserved (1) is never written, and values
            // not listed become None.
            switch (dataObject.BackupSource)
            {
                case Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types.RTCBackupSourceType.None:
                    StreamAccessor.Write(stream, (byte)AntennaRTCBackupSourceType.None);
                    break;
                case Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types.RTCBackupSourceType.SBAS:
                    StreamAccessor.Write(stream, (byte)AntennaRTCBackupSourceType.SBAS);
                    break;
                default:
                    StreamAccessor.Write(stream, (byte)AntennaRTCBackupSourceType.None);
                    break;
            }
        }
        catch (Exception ex)
        {
            Brimeto.Logging.Log.Instance(typeof(GnssPacketCodec)).Error(ex.Message, ex);
            throw;
        }
    }

    /// <summary>
    /// Writes a <see cref="Brimeto.PacificBay.GNSS.System.GNSS.RTC.Settings.IRTCSettingsInternet"/>.
    /// </summary>
    /// <param name="stream">Stream to write the data to.</param>
    /// <param name="dataObject">Internet correction settings.</param>
    public virtual void ToPacket(System.IO.Stream stream, Brimeto.PacificBay.GNSS.System.GNSS.RTC.Settings.IRTCSettingsInternet dataObject)
    {
        try
        {
            // The server byte comes from the InternetServerType writer, which writes 0 for values
            // it does not know. The switch below still decides from dataObject.Server whether a
            // URI follows.
            ToPacket(stream, dataObject.Server);

            // Source base maps by name to the wire codes. An unknown value is sent as Auto (0) and
            // reported through AssertFail.
            switch (dataObject.SourceBase)
            {
                case Brimeto.PacificBay.GNSS.Corrections.SourceBaseType.Auto:
                    StreamAccessor.Write(stream, (byte)NTRIPSourceBase.Auto);
                    break;
                case Brimeto.PacificBay.GNSS.Corrections.SourceBaseType.SingleBase:
                    StreamAccessor.Write(stream, (byte)NTRIPSourceBase.SingleBase);
                    break;
                case Brimeto.PacificBay.GNSS.Corrections.SourceBaseType.VRS:
                    StreamAccessor.Write(stream, (byte)NTRIPSourceBase.VRS);
                    break;
                default:
                    StreamAccessor.Write(stream, (byte)NTRIPSourceBase.Auto);
                    AssertFail(Resources.Interpreter_UnexpectedSourceBaseType, Resources.Interpreter_UnexpectedSourceBaseType_Format, dataObject.SourceBase);
                    break;
            }

            // Direct and NTRIP carry a URI written with Uri.ToString, and NTRIP also adds the
            // NTRIP block. For these two server types Uri must be non-null, or the resulting
            // NullReferenceException is logged and rethrown.
            switch (dataObject.Server)
            {
                case Brimeto.PacificBay.GNSS.Corrections.InternetServerType.Direct:
                    StreamAccessor.WriteTwoByteCount(stream, dataObject.Uri.ToString());
                    break;
                case Brimeto.PacificBay.GNSS.Corrections.InternetServerType.NTRIP:
                    StreamAccessor.WriteTwoByteCount(stream, dataObject.Uri.ToString());
                    ToPacket(stream, dataObject.NTRIPSettings);
                    break;
                default:
                    break;
            }
        }
        catch (Exception ex)
        {
            Brimeto.Logging.Log.Instance(typeof(GnssPacketCodec)).Error(ex.Message, ex);
            throw;
        }
    }

    /// <summary>
    /// Writes a <see cref="Brimeto.PacificBay.GNSS.Corrections.ISettingsNTRIP"/>.
    /// </summary>
    /// <param name="stream">Stream to write the data to.</param>
    /// <param name="dataObject">NTRIP settings.</param>
    public virtual void ToPacket(System.IO.Stream stream, Brimeto.PacificBay.GNSS.Corrections.ISettingsNTRIP dataObject)
    {
        try
        {
            // Writes three length-prefixed strings in the order ToIRTCSettingsInternet_Ntrip reads
            // them: the formatted source-table entry, the user name and the password.
            StreamAccessor.WriteTwoByteCount(stream, Brimeto.PacificBay.GNSS.Corrections.NTRIPSourceTableEntry.ToString(dataObject.SourceDetails));
            StreamAccessor.WriteTwoByteCount(stream, dataObject.Username);
            StreamAccessor.WriteTwoByteCount(stream, dataObject.Password);
        }
        catch (Exception ex)
        {
            Brimeto.Logging.Log.Instance(typeof(GnssPacketCodec)).Error(ex.Message, ex);
            throw;
        }
    }

    /// <summary>
    /// Writes a <see cref="Brimeto.PacificBay.GNSS.System.GNSS.RTC.Settings.IRTCSettingsOmniSTAR"/>.
    /// </summary>
    /// <param name="stream">Stream to write the data to.</param>
    /// <param name="dataObject">OmniSTAR settings.</param>
    public virtual void ToPacket(System.IO.Stream stream, Brimeto.PacificBay.GNSS.System.GNSS.RTC.Settings.IRTCSettingsOmniSTAR dataObject)
    {
        try
        {
            // The stream is cast to MemoryStream because the service writer takes one. Any other
            // Stream type fails here with InvalidCastException before a byte is written.
            ToPacket((System.IO.MemoryStream)stream, dataObject.Service);

            // An unknown satellite is sent as E4F4184 (0) and reported through AssertFail.
            switch (dataObject.Satellite)
            {
                case Brimeto.PacificBay.GNSS.Core.Constants.OmniSTARSatelliteType.E4F4184:
                    StreamAccessor.Write(stream, (byte)SatelliteType.E4F4184);
                    break;
                case Brimeto.PacificBay.GNSS.Core.Constants.OmniSTARSatelliteType.E4B5646:
                    StreamAccessor.Write(stream, (byte)SatelliteType.E4B5646);
                    break;
                default:
                    StreamAccessor.Write(stream, (byte)SatelliteType.E4F4184);
                    AssertFail(Resources.Interpreter_UnexpectedOmniSTARSatelliteType, Resources.Interpreter_UnexpectedOmniSTARSatelliteType_Format, dataObject.Satellite);
                    break;
            }

            // BitConverter gives these values the width of their property types and the machine's
            // byte order. ToIRTCSettings_OmniSTAR reads four and then two bytes through
            // ByteAccessor.
            StreamAccessor.Write(stream, BitConverter.GetBytes(dataObject.FrequencyHz));
            StreamAccessor.Write(stream, BitConverter.GetBytes(dataObject.DataRate));
        }
        catch (Exception ex)
        {
            Brimeto.Logging.Log.Instance(typeof(GnssPacketCodec)).Error(ex.Message, ex);
            throw;
        }
    }

    /// <summary>
    /// Writes a <see cref="Brimeto.PacificBay.GNSS.System.GNSS.RTC.Settings.IRTCSettingsSBAS"/>.
    /// </summary>
    /// <param name="stream">Stream to write the data to.</param>
    /// <param name="dataObject">SBAS settings.</param>
    public virtual void ToPacket(System.IO.Stream stream, Brimeto.PacificBay.GNSS.System.GNSS.RTC.Settings.IRTCSettingsSBAS dataObject)
    {
        try
        {
            StreamAccessor.Write(stream, dataObject.AllowTestMode);
        }
        catch (Exception ex)
        {
            Brimeto.Logging.Log.Instance(typeof(GnssPacketCodec)).Error(ex.Message, ex);
            throw;
        }
    }

    /// <summary>
    /// Writes a <see cref="Brimeto.PacificBay.GNSS.System.GNSS.RTC.Settings.IRTCSettingsITRFEpoch"/>.
    /// </summary>
    /// <param name="stream">Stream to write the data to.</param>
    /// <param name="dataObject">ITRF epoch settings.</param>
    public virtual void ToPacket(System.IO.Stream stream, Brimeto.PacificBay.GNSS.System.GNSS.RTC.Settings.IRTCSettingsITRFEpoch dataObject)
    {
        try
        {
            // The frame flag and tectonic plate are narrowed to bytes and ApplyFlag to a ushort,
            // matching the reader. Epoch is written in its own type, which the reader takes as a
            // signed 16-bit value.
            StreamAccessor.Write(stream, (byte)dataObject.FrameFlag);
            StreamAccessor.Write(stream, dataObject.Epoch);
            StreamAccessor.Write(stream, (byte)dataObject.TectonicPlate);
            StreamAccessor.Write(stream, (ushort)dataObject.ApplyFlag);
        }
        catch (Exception ex)
        {
            Brimeto.Logging.Log.Instance(typeof(GnssPacketCodec)).Error(ex.Message, ex);
            throw;
        }
    }

    /// <summary>
    /// Creates a receiver status packet from <see cref="Brimeto.PacificBay.GNSS.System.GNSS.ReceivedData.Status.IHardwareStatus"/>.
    /// </summary>
    /// <param name="dataObject">Hardware status object.</param>
    /// <returns>Packet that was created.</returns>
    public virtual byte[] ToPacket(Brimeto.PacificBay.GNSS.System.GNSS.ReceivedData.Status.IHardwareStatus dataObject)
    {
        CheckArgument(dataObject);
        try
        {
            using (var stream = new System.IO.MemoryStream())
            {
                // Six values in fixed order with no count or flags. Each one's byte width follows
                // its property type through the matching StreamAccessor.Write overload.
                StreamAccessor.Write(stream, dataObject.IsCharging);
                StreamAccessor.Write(stream, dataObject.PowerPercent);
                StreamAccessor.Write(stream, dataObject.BatteryLowPercent);
                StreamAccessor.Write(stream, dataObject.BatteryDeadPercent);
                StreamAccessor.Write(stream, dataObject.AntennaConnected);
                StreamAccessor.Write(stream, dataObject.ExternalAntenna);

                return ToPacket(v1.GNSSPacketID.HardwareStatusReceived, stream.ToArray());
            }
        }
        catch (Exception ex)
        {
            Brimeto.Logging.Log.Instance(typeof(GnssPacketCodec)).Error(ex.Message, ex);
            throw;
        }
    }

    /// <summary>
    /// Creates a week time status packet from <see cref="Brimeto.PacificBay.GNSS.Core.Data.Epoch.IWeekTime"/>.
    /// </summary>
    /// <param name="dataObject">WeekTime Object</param>
    /// <returns>Packet that was created.</returns>
    public virtual byte[] ToPacket(Brimeto.PacificBay.GNSS.Core.Data.Epoch.IWeekTime dataObject)
    {
        CheckArgument(dataObject);
        try
        {
            using (var stream = new System.IO.MemoryStream())
            {
                // The payload is the DateTime property alone, written through the overload that
                // matches its type.
                ToPacket(stream, dataObject.DateTime);

                return ToPacket(v1.GNSSPacketID.WeekTimeReceived, stream.ToArray());
            }
        }
        catch (Exception ex)
        {
            Brimeto.Logging.Log.Instance(typeof(GnssPacketCodec)).Error(ex.Message, ex);
            throw;
        }
    }

    /// <summary>
    /// Creates a week tracking status packet from <see cref="Brimeto.PacificBay.GNSS.Core.Data.Epoch.ITrackingState"/>.
    /// </summary>
    /// <param name="dataObject">TrackingState Object</param>
    /// <returns>Packet that was created.</returns>
    public virtual byte[] ToPacket(Brimeto.PacificBay.GNSS.Core.Data.Epoch.ITrackingState dataObject)
    {
        CheckArgument(dataObject);
        try
        {
            using (var stream = new System.IO.MemoryStream())
            {
                // The satellite count is one byte, so a state holding 300 satellites would be
                // announced as 44, while all 300 entries are still written.
                StreamAccessor.Write(stream, (byte)dataObject.Count);
                foreach (Brimeto.PacificBay.GNSS.Core.Data.SatelliteDetails data in dataObject)
                    ToPacket(stream, data);

                return ToPacket(v1.GNSSPacketID.TrackingStateReceived, stream.ToArray());
            }
        }
        catch (Exception ex)
        {
            Brimeto.Logging.Log.Instance(typeof(GnssPacketCodec)).Error(ex.Message, ex);
            throw;
        }
    }

    /// <summary>
    /// Creates a week position status packet from <see cref="Brimeto.PacificBay.GNSS.Core.Data.Epoch.IPositionSolution"/>.
    /// </summary>
    /// <param name="dataObject">PositionSolution Object</param>
    /// <returns>Packet that was created.</returns>
    public virtual byte[] ToPacket(Brimeto.PacificBay.GNSS.Core.Data.Epoch.IPositionSolution dataObject)
    {
        CheckArgument(dataObject);
        try
        {
            using (var stream = new System.IO.MemoryStream())
            {
                // The week time and solution-mode byte come first and are always present. The flag
                // word from GetFlags follows and announces which optional parts come after it.
                ToPacket(stream, dataObject.WeekTime);
                StreamAccessor.Write(stream, (byte)dataObject.SolutionMode);
                var flags = GetFlags(dataObject);
                StreamAccessor.Write(stream, (ushort)flags);

                // Parts are written in the order position, 2-D velocity, 3-D velocity, heading,
                // DOP, CEA, augmentation, satellites. DOP (bit value 32) comes before CEA (16), so
                // a reader must follow this order, not ascending bit values.
                if ((flags & DataFlags.IPositionAvailable) == DataFlags.IPositionAvailable)
                    ToPacket(stream, dataObject.Position);
                if ((flags & DataFlags.IVelocity2DAvailable) == DataFlags.IVelocity2DAvailable)
                    ToPacket(stream, dataObject.Velocity2D);
                if ((flags & DataFlags.IVelocity3DAvailable) == DataFlags.IVelocity3DAvailable)
                    ToPacket(stream, dataObject.Velocity3D);
                if ((flags & DataFlags.IHeadingAvailable) == DataFlags.IHeadingAvailable)
                    ToPacket(stream, dataObject.Heading);
                if ((flags & DataFlags.IDOPInfoAvailable) == DataFlags.IDOPInfoAvailable)
                    ToPacket(stream, dataObject.DOPInfo);
                if ((flags & DataFlags.ICEAAvailable) == DataFlags.ICEAAvailable)
                    ToPacket(stream, dataObject.CEA);
                if ((flags & DataFlags.IAugmentationAvailable) == DataFlags.IAugmentationAvailable)
                    ToPacket(stream, dataObject.Augmentation);
                if ((flags & DataFlags.ISatellitesArrayAvailable) == DataFlags.ISatellitesArrayAvailable)
                    ToPacket(stream, dataObject.Satellites);

                return ToPacket(v1.GNSSPacketID.PositionSolutionReceived, stream.ToArray());
            }
        }
        catch (Exception ex)
        {
            Brimeto.Logging.Log.Instance(typeof(GnssPacketCodec)).Error(ex.Message, ex);
            throw;
        }
    }

    /// <summary>
    /// Creates an RTC status packet from <see cref="Brimeto.PacificBay.GNSS.System.GNSS.RTC.ReceivedData.IRTCStatus"/>.
    /// </summary>
    /// <param name="dataObject">RTCStatus Object</param>
    /// <returns>Packet that was created.</returns>
    public virtual byte[] ToPacket(Brimeto.PacificBay.GNSS.System.GNSS.RTC.ReceivedData.IRTCStatus dataObject)
    {
        CheckArgument(dataObject);
        try
        {
            using (var stream = new System.IO.MemoryStream())
            {
                // The payload is RTCAge alone, at the width of its property type.
                StreamAccessor.Write(stream, dataObject.RTCAge);

                return ToPacket(v1.GNSSPacketID.RTCStatusReceived, stream.ToArray());
            }
        }
        catch (Exception ex)
        {
            Brimeto.Logging.Log.Instance(typeof(GnssPacketCodec)).Error(ex.Message, ex);
            throw;
        }
    }

    /// <summary>
    /// Creates an internet RTC status packet from <see cref="Brimeto.PacificBay.GNSS.System.GNSS.RTC.ReceivedData.IRTCStatusInternet"/>.
    /// </summary>
    /// <param name="dataObject">RTCStatusInternet Object</param>
    /// <returns>Packet that was created.</returns>
    public virtual byte[] ToPacket(Brimeto.PacificBay.GNSS.System.GNSS.RTC.ReceivedData.IRTCStatusInternet dataObject)
    {
        CheckArgument(dataObject);
        try
        {
            using (var stream = new System.IO.MemoryStream())
            {
                // Layout: server-type byte, IsConnected, connection-error byte, bytes received,
                // then time connected.
                ToPacket(stream, dataObject.ServerType);
                StreamAccessor.Write(stream, dataObject.IsConnected);
                // With a MemoryStream and an IRTCStatusInternet, overload resolution picks the
                // protected two-argument writer, which emits only the connection-error byte. It
                // does not pick the public overload that builds a whole packet.
                ToPacket(stream, dataObject);
                StreamAccessor.Write(stream, dataObject.BytesReceived);
                StreamAccessor.Write(stream, dataObject.TimeConnected);

                return ToPacket(v1.GNSSPacketID.InternetStatusReceived, stream.ToArray());
            }
        }
        catch (Exception ex)
        {
            Brimeto.Logging.Log.Instance(typeof(GnssPacketCodec)).Error(ex.Message, ex);
            throw;
        }
    }

    /// <summary>
    /// Creates an SBAS RTC status packet from <see cref="Brimeto.PacificBay.GNSS.System.GNSS.RTC.ReceivedData.IRTCStatusSBAS"/>.
    /// </summary>
    /// <param name="dataObject">RTCStatusSBAS Object</param>
    /// <returns>Packet that was created.</returns>
    public virtual byte[] ToPacket(Brimeto.PacificBay.GNSS.System.GNSS.RTC.ReceivedData.IRTCStatusSBAS dataObject)
    {
        CheckArgument(dataObject);
        try
        {
            using (var stream = new System.IO.MemoryStream())
            {
                // A null satellite list is sent as count 0, the same bytes as an empty list, so a
                // client cannot tell the two cases apart.
                if (dataObject.Satellites == null)
                {
                    StreamAccessor.Write(stream, (byte)0);
                }
                else
                {
                    // The count is a single byte, with the same 255 limit as the other satellite
                    // lists in this codec.
                    StreamAccessor.Write(stream, (byte)dataObject.Satellites.Count);

                    foreach (var sat in dataObject.Satellites)
                        ToPacket(stream, sat);
                }

                return ToPacket(v1.GNSSPacketID.SBASStatusReceived, stream.ToArray());
            }
        }
        catch (Exception ex)
        {
            Brimeto.Logging.Log.Instance(typeof(GnssPacketCodec)).Error(ex.Message, ex);
            throw;
        }
    }

    /// <summary>
    /// Creates an OmniSTAR RTC status packet from <see cref="Brimeto.PacificBay.GNSS.System.GNSS.RTC.ReceivedData.IRTCStatusOmniSTAR"/>.
    /// </summary>
    /// <param name="dataObject">RTCStatusOmniSTAR Object</param>
    /// <returns>Packet that was created.</returns>
    public virtual byte[] ToPacket(Brimeto.PacificBay.GNSS.System.GNSS.RTC.ReceivedData.IRTCStatusOmniSTAR dataObject)
    {
        CheckArgument(dataObject);
        try
        {
            using (var stream = new System.IO.MemoryStream())
            {
                // The service byte comes from the MemoryStream service writer, then the status
                // code: None 0, Off 1, Searching 2, Acquired 3. Unknown statuses are sent as 0 and
                // reported.
                ToPacket(stream, dataObject.Service);
                switch (dataObject.Status)
                {
                    case Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types.OmniSTARStatusType.None:
                        StreamAccessor.Write(stream, (byte)0);
                        break;
                    case Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types.OmniSTARStatusType.Off:
                        StreamAccessor.Write(stream, (byte)1);
                        break;
                    case Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types.OmniSTARStatusType.Searching:
                        StreamAccessor.Write(stream, (byte)2);
                        break;
                    case Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types.OmniSTARStatusType.Acquired:
                        StreamAccessor.Write(stream, (byte)3);
                        break;
                    default:
                        StreamAccessor.Write(stream, (byte)0);
                        AssertFail(Resources.Interpreter_UnexpectedOmniSTARStatusType, Resources.Interpreter_UnexpectedOmniSTARStatusType_Format, dataObject.Status);
                        break;
                }
                // SVID is narrowed to one byte, while FrequencyHz, DataRate and SNR keep the
                // widths of their property types.
                StreamAccessor.Write(stream, (byte)dataObject.SVID);
                StreamAccessor.Write(stream, dataObject.FrequencyHz);
                StreamAccessor.Write(stream, dataObject.DataRate);
                StreamAccessor.Write(stream, dataObject.SNR);

                return ToPacket(v1.GNSSPacketID.OmniSTARStatusReceived, stream.ToArray());
            }
        }
        catch (Exception ex)
        {
            Brimeto.Logging.Log.Instance(typeof(GnssPacketCodec)).Error(ex.Message, ex);
            throw;
        }
    }

    /// <summary>
    /// Creates an ITRF epoch RTC status packet from <see cref="Brimeto.PacificBay.GNSS.System.GNSS.RTC.ReceivedData.IRTCStatusITRFEpoch"/>.
    /// </summary>
    /// <param name="dataObject">RTCStatusITRFEpoch Object</param>
    /// <returns>Packet that was created.</returns>
    public virtual byte[] ToPacket(Brimeto.PacificBay.GNSS.System.GNSS.RTC.ReceivedData.IRTCStatusITRFEpoch dataObject)
    {
        CheckArgument(dataObject);
        try
        {
            using (var stream = new System.IO.MemoryStream())
            {
                // Unlike the ITRF settings writer, FrameFlag and TectonicPlate go through the
                // Write overloads for their own types, without byte casts, so their width follows
                // whatever types these properties have.
                StreamAccessor.Write(stream, dataObject.FrameFlag);
                StreamAccessor.Write(stream, dataObject.Epoch);
                StreamAccessor.Write(stream, dataObject.TectonicPlate);
                StreamAccessor.Write(stream, dataObject.VelocityX);
                StreamAccessor.Write(stream, dataObject.VelocityY);
                StreamAccessor.Write(stream, dataObject.VelocityZ);

                return ToPacket(v1.GNSSPacketID.ITRFEpochStatusReceived, stream.ToArray());
            }
        }
        catch (Exception ex)
        {
            Brimeto.Logging.Log.Instance(typeof(GnssPacketCodec)).Error(ex.Message, ex);
            throw;
        }
    }

    /// <summary>
    /// Creates a week RTX subscription status packet from the RTX subscriptions.
    /// </summary>
    /// <param name="dataObject">RTXSubscription Object</param>
    /// <returns>Packet that was created.</returns>
    public virtual byte[] ToPacket(System.Collections.ObjectModel.ReadOnlyDictionary<Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types.RTXSubscriptionType, Brimeto.PacificBay.GNSS.System.GNSS.RTC.ReceivedData.IRTCStatusRTXSubscription> dataObject)
    {
        CheckArgument(dataObject);
        try
        {
            using (var stream = new System.IO.MemoryStream())
            {
                {
                    // One count byte, then each subscription's value in dictionary enumeration
                    // order. The keys are not written; each value writes its own Type.
                    StreamAccessor.Write(stream, (byte)dataObject.Count);
                    foreach (var subscription in dataObject)
                        ToPacket(stream, subscription.Value);
                }
                return ToPacket(v1.GNSSPacketID.RTXSubscriptionStatusReceived, stream.ToArray());
            }
        }
        catch (Exception ex)
        {
            Brimeto.Logging.Log.Instance(typeof(GnssPacketCodec)).Error(ex.Message, ex);
            throw;
        }
    }

    /// <summary>
    /// Writes a <see cref="Brimeto.PacificBay.GNSS.Core.Data.GPSDateTime"/> Object.
    /// </summary>
    /// <param name="stream">Stream to write the data to.</param>
    /// <param name="dataObject">GPSDateTime Object</param>
    public virtual void ToPacket(System.IO.Stream stream, Brimeto.PacificBay.GNSS.Core.Data.GPSDateTime dataObject)
    {
        CheckArguments(stream, dataObject);
        try
        {
            // Week, TimeOfWeekMS and UTCOffsetSecs are written in that order with no prefix, each
            // at the width of its property type.
            StreamAccessor.Write(stream, dataObject.Week);
            StreamAccessor.Write(stream, dataObject.TimeOfWeekMS);
            StreamAccessor.Write(stream, dataObject.UTCOffsetSecs);
        }
        catch (Exception ex)
        {
            Brimeto.Logging.Log.Instance(typeof(GnssPacketCodec)).Error(ex.Message, ex);
            throw;
        }
    }

    /// <summary>
    /// Writes a <see cref="Brimeto.PacificBay.GNSS.Core.Data.SVID"/> Object.
    /// </summary>
    /// <param name="stream">Stream to write the data to.</param>
    /// <param name="dataObject">SVID Object</param>
    public virtual void ToPacket(System.IO.Stream stream, Brimeto.PacificBay.GNSS.Core.Data.SVID dataObject)
    {
        CheckArguments(stream, dataObject);
        try
        {
            // PRN first, then a system byte. Systems map by name, except Invalid, which is sent as
            // Unknown (0), and IRNSS, which is sent as NavIC (7).
            StreamAccessor.Write(stream, dataObject.PRN);
            switch (dataObject.System)
            {
                case Brimeto.PacificBay.GNSS.Core.Data.GNSSType.Invalid:
                    StreamAccessor.Write(stream, (byte)GNSSType.Unknown);
                    break;
                case Brimeto.PacificBay.GNSS.Core.Data.GNSSType.GPS:
                    StreamAccessor.Write(stream, (byte)GNSSType.GPS);
                    break;
                case Brimeto.PacificBay.GNSS.Core.Data.GNSSType.Galileo:
                    StreamAccessor.Write(stream, (byte)GNSSType.Galileo);
                    break;
                case Brimeto.PacificBay.GNSS.Core.Data.GNSSType.GLONASS:
                    StreamAccessor.Write(stream, (byte)GNSSType.GLONASS);
                    break;
                case Brimeto.PacificBay.GNSS.Core.Data.GNSSType.SBAS:
                    StreamAccessor.Write(stream, (byte)GNSSType.SBAS);
                    break;
                case Brimeto.PacificBay.GNSS.Core.Data.GNSSType.BeiDou:
                    StreamAccessor.Write(stream, (byte)GNSSType.Beidou);
                    break;
                case Brimeto.PacificBay.GNSS.Core.Data.GNSSType.QZSS:
                    StreamAccessor.Write(stream, (byte)GNSSType.QZSS);
                    break;
                case Brimeto.PacificBay.GNSS.Core.Data.GNSSType.IRNSS:
                    StreamAccessor.Write(stream, (byte)GNSSType.NavIC);
                    break;
                default:
                    // An unlisted system is written as its own numeric value narrowed to a byte
                    // and then reported. Most other writers here fall back to a fixed code
                    // instead.
                    StreamAccessor.Write(stream, (byte)dataObject.System);
                    AssertFail(Resources.DataPacket_unhandledGNSSType, Resources.DataPacket_unhandledGNSSType_Format, dataObject.System);
                    break;
            }
        }
        catch (Exception ex)
        {
            Brimeto.Logging.Log.Instance(typeof(GnssPacketCodec)).Error(ex.Message, ex);
            throw;
        }
    }

    /// <summary>
    /// Writes a satellite band and its details.
    /// </summary>
    /// <param name="stream">Stream to write the data to.</param>
    /// <param name="dataObject">KeyValuePair Object</param>
    public virtual void ToPacket(System.IO.Stream stream, KeyValuePair<Brimeto.PacificBay.GNSS.Core.Data.SVBandType, Brimeto.PacificBay.GNSS.Core.Data.SVBandDetails> dataObject)
    {
        // The pair is a struct, so the boxed value passed to CheckArguments is never null; only
        // the stream can fail that check.
        CheckArguments(stream, dataObject);
        try
        {
            // Wire codes run 1 to 14 in the order the cases are listed, so G1 is sent as 4 and B3
            // as 14. A band's code must be looked up in this switch rather than matched by name
            // against SVBandType.
            switch (dataObject.Key)
            {
                case Brimeto.PacificBay.GNSS.Core.Data.SVBandType.None:
                    StreamAccessor.Write(stream, (byte)SVBandType.Unknown);
                    break;
                case Brimeto.PacificBay.GNSS.Core.Data.SVBandType.L1:
                    StreamAccessor.Write(stream, (byte)SVBandType.GPS_L1);
                    break;
                case Brimeto.PacificBay.GNSS.Core.Data.SVBandType.L2:
                    StreamAccessor.Write(stream, (byte)SVBandType.GPS_L2E);
                    break;
                case Brimeto.PacificBay.GNSS.Core.Data.SVBandType.L5:
                    StreamAccessor.Write(stream, (byte)SVBandType.GPS_L5);
                    break;
                case Brimeto.PacificBay.GNSS.Core.Data.SVBandType.G1:
                    StreamAccessor.Write(stream, (byte)SVBandType.GPS_L2C);
                    break;
                case Brimeto.PacificBay.GNSS.Core.Data.SVBandType.G2:
                    StreamAccessor.Write(stream, (byte)SVBandType.SBAS);
                    break;
                case Brimeto.PacificBay.GNSS.Core.Data.SVBandType.G3:
                    StreamAccessor.Write(stream, (byte)SVBandType.GLONASS_L1);
                    break;
                case Brimeto.PacificBay.GNSS.Core.Data.SVBandType.E1:
                    StreamAccessor.Write(stream, (byte)SVBandType.BDS_B1);
                    break;
                case Brimeto.PacificBay.GNSS.Core.Data.SVBandType.E5A:
                    StreamAccessor.Write(stream, (byte)SVBandType.BDS_B2);
                    break;
                case Brimeto.PacificBay.GNSS.Core.Data.SVBandType.E5B:
                    StreamAccessor.Write(stream, (byte)SVBandType.BDS_B3);
                    break;
                case Brimeto.PacificBay.GNSS.Core.Data.SVBandType.E5AB:
                    StreamAccessor.Write(stream, (byte)SVBandType.GLONASS_L2);
                    break;
                case Brimeto.PacificBay.GNSS.Core.Data.SVBandType.E6:
                    StreamAccessor.Write(stream, (byte)SVBandType.QZSS_L1);
                    break;
                case Brimeto.PacificBay.GNSS.Core.Data.SVBandType.B1:
                    StreamAccessor.Write(stream, (byte)SVBandType.QZSS_SAIF);
                    break;
                case Brimeto.PacificBay.GNSS.Core.Data.SVBandType.B2:
                    StreamAccessor.Write(stream, (byte)SVBandType.QZSS_L5);
                    break;
                case Brimeto.PacificBay.GNSS.Core.Data.SVBandType.B3:
                    StreamAccessor.Write(stream, (byte)SVBandType.QZSS_L2C);
                    break;
                default:
                    // An unknown band writes 0, the Unknown code, and is reported through
                    // AssertFail.
                    StreamAccessor.Write(stream, (byte)0);
                    AssertFail(Resources.Interpreter_UnexpectedSVBandType, Resources.Interpreter_UnexpectedSVBandType_Format, dataObject.Key);
                    break;
            }
            // Each band code is followed by three values: SNR, IsTracking and IsTrackingAtBase.
            StreamAccessor.Write(stream, dataObject.Value.SNR);
            StreamAccessor.Write(stream, dataObject.Value.IsTracking);
            StreamAccessor.Write(stream, dataObject.Value.IsTrackingAtBase);
        }
        catch (Exception ex)
        {
            Brimeto.Logging.Log.Instance(typeof(GnssPacketCodec)).Error(ex.Message, ex);
            throw;
        }
    }

    /// <summary>
    /// Writes a <see cref="Brimeto.PacificBay.GNSS.Core.Data.SatelliteDetails"/> Object.
    /// </summary>
    /// <param name="stream">Stream to write the data to.</param>
    /// <param name="dataObject">SatelliteDetails Object</param>
    public virtual void ToPacket(System.IO.Stream stream, Brimeto.PacificBay.GNSS.Core.Data.SatelliteDetails dataObject)
    {
        CheckArguments(stream, dataObject);
        try
        {
            // Layout: the ID through the SVID writer, the band count and bands, then elevation,
            // azimuth and four state flags.
            ToPacket(stream, dataObject.ID);
            if (dataObject.Bands != null)
            {
                // Unlike the other counts in this codec, the band count is not cast to byte, so
                // its width is that of Count. The else branch writes the int literal 0, which
                // keeps both branches the same width when Count is an int.
                StreamAccessor.Write(stream, dataObject.Bands.Count);
                foreach (var item in dataObject.Bands)
                    ToPacket(stream, item);
            }
            else
            {
                StreamAccessor.Write(stream, 0);
            }
            StreamAccessor.Write(stream, dataObject.Elevation);
            StreamAccessor.Write(stream, dataObject.Azimuth);
            StreamAccessor.Write(stream, dataObject.IsTracked);
            StreamAccessor.Write(stream, dataObject.IsDisabled);
            StreamAccessor.Write(stream, dataObject.IsUnhealthy);
            StreamAccessor.Write(stream, dataObject.IsUsed);
        }
        catch (Exception ex)
        {
            Brimeto.Logging.Log.Instance(typeof(GnssPacketCodec)).Error(ex.Message, ex);
            throw;
        }
    }

    /// <summary>
    /// Writes an array of <see cref="Brimeto.PacificBay.GNSS.Core.Data.SVID"/> Objects.
    /// </summary>
    /// <param name="stream">Stream to write the data to.</param>
    /// <param name="dataObject">SVID array</param>
    public virtual void ToPacket(System.IO.Stream stream, Brimeto.PacificBay.GNSS.Core.Data.SVID[] dataObject)
    {
        CheckArguments(stream, dataObject);
        try
        {
            // The length is narrowed to one byte, and each entry follows as PRN plus system byte.
            StreamAccessor.Write(stream, (byte)dataObject.Length);
            foreach (var sid in dataObject)
                ToPacket(stream, sid);
        }
        catch (Exception ex)
        {
            Brimeto.Logging.Log.Instance(typeof(GnssPacketCodec)).Error(ex.Message, ex);
            throw;
        }
    }

    /// <summary>
    /// Writes a <see cref="Brimeto.PacificBay.GNSS.Core.Data.Position3D"/> Object.
    /// </summary>
    /// <param name="stream">Stream to write the data to.</param>
    /// <param name="dataObject">Position3D Object</param>
    public virtual void ToPacket(System.IO.Stream stream, Brimeto.PacificBay.GNSS.Core.Data.Position3D dataObject)
    {
        try
        {
            // Latitude, longitude, altitude and the AltitudeIsHAE flag, each at its property's
            // width. This writer and the small ones after it make no argument check, so a null
            // object surfaces as a NullReferenceException that is logged and rethrown.
            StreamAccessor.Write(stream, dataObject.Latitude);
            StreamAccessor.Write(stream, dataObject.Longitude);
            StreamAccessor.Write(stream, dataObject.Altitude);
            StreamAccessor.Write(stream, dataObject.AltitudeIsHAE);
        }
        catch (Exception ex)
        {
            Brimeto.Logging.Log.Instance(typeof(GnssPacketCodec)).Error(ex.Message, ex);
            throw;
        }
    }

    /// <summary>
    /// Writes a <see cref="Brimeto.PacificBay.GNSS.Core.Data.Axis2D"/> Object.
    /// </summary>
    /// <param name="stream">Stream to write the data to.</param>
    /// <param name="dataObject">Axis2D Object</param>
    public virtual void ToPacket(System.IO.Stream stream, Brimeto.PacificBay.GNSS.Core.Data.Axis2D dataObject)
    {
        try
        {
            StreamAccessor.Write(stream, dataObject.Horizontal);
            StreamAccessor.Write(stream, dataObject.Vertical);
        }
        catch (Exception ex)
        {
            Brimeto.Logging.Log.Instance(typeof(GnssPacketCodec)).Error(ex.Message, ex);
            throw;
        }
    }

    /// <summary>
    /// Writes a <see cref="Brimeto.PacificBay.GNSS.Core.Data.Axis3D"/> Object.
    /// </summary>
    /// <param name="stream">Stream to write the data to.</param>
    /// <param name="dataObject">Axis3D Object</param>
    public virtual void ToPacket(System.IO.Stream stream, Brimeto.PacificBay.GNSS.Core.Data.Axis3D dataObject)
    {
        try
        {
            StreamAccessor.Write(stream, dataObject.North);
            StreamAccessor.Write(stream, dataObject.East);
            StreamAccessor.Write(stream, dataObject.Up);
        }
        catch (Exception ex)
        {
            Brimeto.Logging.Log.Instance(typeof(GnssPacketCodec)).Error(ex.Message, ex);
            throw;
        }
    }

    /// <summary>
    /// Writes a <see cref="Brimeto.PacificBay.GNSS.Core.Data.Heading"/> Object.
    /// </summary>
    /// <param name="stream">Stream to write the data to.</param>
    /// <param name="dataObject">Heading Object</param>
    public virtual void ToPacket(System.IO.Stream stream, Brimeto.PacificBay.GNSS.Core.Data.Heading dataObject)
    {
        try
        {
            StreamAccessor.Write(stream, dataObject.Locked);
            StreamAccessor.Write(stream, dataObject.Unlocked);
        }
        catch (Exception ex)
        {
            Brimeto.Logging.Log.Instance(typeof(GnssPacketCodec)).Error(ex.Message, ex);
            throw;
        }
    }

    /// <summary>
    /// Writes a <see cref="Brimeto.PacificBay.GNSS.Core.Data.DOPInfo"/> Object.
    /// </summary>
    /// <param name="stream">Stream to write the data to.</param>
    /// <param name="dataObject">DOPInfo Object</param>
    public virtual void ToPacket(System.IO.Stream stream, Brimeto.PacificBay.GNSS.Core.Data.DOPInfo dataObject)
    {
        try
        {
            StreamAccessor.Write(stream, dataObject.PDOP);
            StreamAccessor.Write(stream, dataObject.HDOP);
            StreamAccessor.Write(stream, dataObject.VDOP);
            StreamAccessor.Write(stream, dataObject.TDOP);
        }
        catch (Exception ex)
        {
            Brimeto.Logging.Log.Instance(typeof(GnssPacketCodec)).Error(ex.Message, ex);
            throw;
        }
    }

    /// <summary>
    /// Writes a <see cref="Brimeto.PacificBay.GNSS.Core.Data.Augmentation"/> Object.
    /// </summary>
    /// <param name="stream">Stream to write the data to.</param>
    /// <param name="dataObject">Augmentation Object</param>
    public virtual void ToPacket(System.IO.Stream stream, Brimeto.PacificBay.GNSS.Core.Data.Augmentation dataObject)
    {
        try
        {
            {
                // The first five fields are written as bytes with literal codes, and the RTX type
                // follows. Unknown solution, engine and occupation values are sent as 1 with
                // AssertFail, while an unknown source is sent as 1 with no report.
                var sol = dataObject.Solution;
                switch (sol)
                {
                    // Solution codes: Uncorrected 0, Unknown 1, CodeCorrected 2, CarrierFloat 3,
                    // CarrierFixed 4.
                    case Brimeto.PacificBay.GNSS.Core.Data.Augmentation.SolutionType.Uncorrected:
                        StreamAccessor.Write(stream, (byte)0);
                        break;
                    case Brimeto.PacificBay.GNSS.Core.Data.Augmentation.SolutionType.Unknown:
                        StreamAccessor.Write(stream, (byte)1);
                        break;
                    case Brimeto.PacificBay.GNSS.Core.Data.Augmentation.SolutionType.CodeCorrected:
                        StreamAccessor.Write(stream, (byte)2);
                        break;
                    case Brimeto.PacificBay.GNSS.Core.Data.Augmentation.SolutionType.CarrierFloat:
                        StreamAccessor.Write(stream, (byte)3);
                        break;
                    case Brimeto.PacificBay.GNSS.Core.Data.Augmentation.SolutionType.CarrierFixed:
                        StreamAccessor.Write(stream, (byte)4);
                        break;
                    default:
                        StreamAccessor.Write(stream, (byte)1);
                        AssertFail(Resources.DataPacket_Augmentation_SolutionUnhandled, Resources.DataPacket_Augmentation_SolutionUnhandled_Format, dataObject.Solution);
                        break;
                }
            }

            {
                var eng = dataObject.Engine;
                switch (eng)
                {
                    // Engine codes: None 0, Unknown 1, RTX 2, SBAS 3, RTK 4.
                    case Brimeto.PacificBay.GNSS.Core.Data.Augmentation.EngineType.None:
                        StreamAccessor.Write(stream, (byte)0);
                        break;
                    case Brimeto.PacificBay.GNSS.Core.Data.Augmentation.EngineType.Unknown:
                        StreamAccessor.Write(stream, (byte)1);
                        break;
                    case Brimeto.PacificBay.GNSS.Core.Data.Augmentation.EngineType.RTX:
                        StreamAccessor.Write(stream, (byte)2);
                        break;
                    case Brimeto.PacificBay.GNSS.Core.Data.Augmentation.EngineType.SBAS:
                        StreamAccessor.Write(stream, (byte)3);
                        break;
                    case Brimeto.PacificBay.GNSS.Core.Data.Augmentation.EngineType.RTK:
                        StreamAccessor.Write(stream, (byte)4);
                        break;
                    // OmniSTAR and WARTK engines have no wire code. They are sent as Unknown (1)
                    // with a logged warning instead of an assertion, so encoding continues
                    // normally.
                    case Brimeto.PacificBay.GNSS.Core.Data.Augmentation.EngineType.OmniSTAR:
                    case Brimeto.PacificBay.GNSS.Core.Data.Augmentation.EngineType.WARTK:
                        StreamAccessor.Write(stream, (byte)1);
                        Brimeto.Logging.Log.Instance<GnssPacketCodec>(this).WarnFormat(Resources.Interpreter_ObsoleteDevice, dataObject.Engine);
                        break;
                    default:
                        StreamAccessor.Write(stream, (byte)1);
                        AssertFail(Resources.DataPacket_Augmentation_SolutionEngine, Resources.DataPacket_Augmentation_SolutionEngine_Format, dataObject.Engine);
                        break;
                }
            }

            {
                var src = dataObject.Source;
                switch (src)
                {
                    case Brimeto.PacificBay.GNSS.Core.Data.Augmentation.SourceType.None:
                        StreamAccessor.Write(stream, (byte)0);
                        break;
                    case Brimeto.PacificBay.GNSS.Core.Data.Augmentation.SourceType.Unknown:
                        StreamAccessor.Write(stream, (byte)1);
                        break;
                    case Brimeto.PacificBay.GNSS.Core.Data.Augmentation.SourceType.SBAS:
                        StreamAccessor.Write(stream, (byte)2);
                        break;
                    case Brimeto.PacificBay.GNSS.Core.Data.Augmentation.SourceType.Internet:
                        StreamAccessor.Write(stream, (byte)3);
                        break;
                    // Unknown sources fall back to 1 without AssertFail, unlike the other fields
                    // in this writer.
                    default:
                        StreamAccessor.Write(stream, (byte)1);
                        break;
                }
            }

            {
                var occ = dataObject.Occupation;
                switch (occ)
                {
                    case Brimeto.PacificBay.GNSS.Core.Data.Augmentation.OccupationType.None:
                        StreamAccessor.Write(stream, (byte)0);
                        break;
                    case Brimeto.PacificBay.GNSS.Core.Data.Augmentation.OccupationType.Unknown:
                        StreamAccessor.Write(stream, (byte)1);
                        break;
                    case Brimeto.PacificBay.GNSS.Core.Data.Augmentation.OccupationType.Static:
                        StreamAccessor.Write(stream, (byte)2);
                        break;
                    case Brimeto.PacificBay.GNSS.Core.Data.Augmentation.OccupationType.Kinematic:
                        StreamAccessor.Write(stream, (byte)3);
                        break;
                    default:
                        StreamAccessor.Write(stream, (byte)1);
                        AssertFail(Resources.DataPacket_Augmentation_SolutionOccupation, Resources.DataPacket_Augmentation_SolutionOccupation_Format, dataObject.Occupation);
                        break;
                }
            }

            {
                var frq = dataObject.Frequency;
                // Frequency flags become a bit mask: L1 adds 1 and L2 adds 2, so L1 plus L2 gives
                // 3. When the Unknown test passes, the byte is replaced by 128 rather than added
                // to, so L1 plus Unknown goes out as 128, not 129.
                byte freq = 0;
                if ((frq & Brimeto.PacificBay.GNSS.Core.Data.Augmentation.FrequencyType.L1) == Brimeto.PacificBay.GNSS.Core.Data.Augmentation.FrequencyType.L1)
                    freq |= 1;
                if ((frq & Brimeto.PacificBay.GNSS.Core.Data.Augmentation.FrequencyType.L2) == Brimeto.PacificBay.GNSS.Core.Data.Augmentation.FrequencyType.L2)
                    freq |= 2;
                if ((frq & Brimeto.PacificBay.GNSS.Core.Data.Augmentation.FrequencyType.Unknown) == Brimeto.PacificBay.GNSS.Core.Data.Augmentation.FrequencyType.Unknown)
                    freq = 128;

                StreamAccessor.Write(stream, freq);
            }

            // The RTX type byte is written last, through the protected RTXType writer.
            ToPacket(stream, dataObject.RTX);
        }
        catch (Exception ex)
        {
            Brimeto.Logging.Log.Instance(typeof(GnssPacketCodec)).Error(ex.Message, ex);
            throw;
        }
    }

    /// <summary>
    /// Writes a <see cref="Brimeto.PacificBay.GNSS.System.GNSS.RTC.ReceivedData.IRTCStatusRTXSubscription"/> Object.
    /// </summary>
    /// <param name="stream">Stream to write the data to.</param>
    /// <param name="dataObject">RTCStatusRTXSubscription Object</param>
    public virtual void ToPacket(System.IO.Stream stream, Brimeto.PacificBay.GNSS.System.GNSS.RTC.ReceivedData.IRTCStatusRTXSubscription dataObject)
    {
        CheckArguments(stream, dataObject);
        try
        {
            // The type byte comes first, then StartDate and EndDate as tick counts. For xFill the
            // type writer adds no byte, so the tick values start one byte earlier than for other
            // subscription types.
            ToPacket(stream, dataObject.Type);
            StreamAccessor.Write(stream, dataObject.StartDate.Ticks);
            StreamAccessor.Write(stream, dataObject.EndDate.Ticks);
        }
        catch (Exception ex)
        {
            Brimeto.Logging.Log.Instance(typeof(GnssPacketCodec)).Error(ex.Message, ex);
            throw;
        }
    }

    /// <summary>
    /// Gets the DataFlags from <see cref="Brimeto.PacificBay.GNSS.Core.Data.Epoch.IPositionSolution"/>.
    /// </summary>
    /// <param name="ips">Position solution to inspect.</param>
    /// <returns>DataFlags associated with <see cref="Brimeto.PacificBay.GNSS.Core.Data.Epoch.IPositionSolution"/></returns>
    protected virtual DataFlags GetFlags(Brimeto.PacificBay.GNSS.Core.Data.Epoch.IPositionSolution ips)
    {
        CheckArgument(ips);
        // Each non-null part sets its bit, starting from 0. A solution with no optional parts
        // yields 0 and only the fixed header is written, while one with Position and Heading
        // yields 1 + 8 = 9.
        DataFlags ret = 0;
        if (ips.Position != null)
            ret |= DataFlags.IPositionAvailable;
        if (ips.Velocity2D != null)
            ret |= DataFlags.IVelocity2DAvailable;
        if (ips.Velocity3D != null)
            ret |= DataFlags.IVelocity3DAvailable;
        if (ips.Heading != null)
            ret |= DataFlags.IHeadingAvailable;
        if (ips.CEA != null)
            ret |= DataFlags.ICEAAvailable;
        if (ips.DOPInfo != null)
            ret |= DataFlags.IDOPInfoAvailable;
        if (ips.Augmentation != null)
            ret |= DataFlags.IAugmentationAvailable;
        if (ips.Satellites != null)
            ret |= DataFlags.ISatellitesArrayAvailable;
        return ret;
    }

    /// <summary>
    /// Writes an <see cref="Brimeto.PacificBay.GNSS.Core.Data.Augmentation.RTXType"/> as a <see cref="RTXType"/>.
    /// </summary>
    /// <param name="stream">Stream to write the data to.</param>
    /// <param name="dataObject">The data.</param>
    protected virtual void ToPacket(System.IO.Stream stream, Brimeto.PacificBay.GNSS.Core.Data.Augmentation.RTXType dataObject)
    {
        try
        {
            // None is 0, and the other six types map in the listed order to codes 2 to 7, so xFill
            // is 2 and CenterPoint is 7. Code 1 (Unknown) is never produced; values not listed go
            // out as None and are reported.
            switch (dataObject)
            {
                case Brimeto.PacificBay.GNSS.Core.Data.Augmentation.RTXType.None:
                    StreamAccessor.Write(stream, (byte)0);
                    break;
                case Brimeto.PacificBay.GNSS.Core.Data.Augmentation.RTXType.xFill:
                    StreamAccessor.Write(stream, (byte)RTXType.StandardAccuracy);
                    break;
                case Brimeto.PacificBay.GNSS.Core.Data.Augmentation.RTXType.RangePoint:
                    StreamAccessor.Write(stream, (byte)RTXType.HighAccuracy);
                    break;
                case Brimeto.PacificBay.GNSS.Core.Data.Augmentation.RTXType.FieldPoint:
                    StreamAccessor.Write(stream, (byte)RTXType.VBS);
                    break;
                case Brimeto.PacificBay.GNSS.Core.Data.Augmentation.RTXType.ViewPoint:
                    StreamAccessor.Write(stream, (byte)RTXType.VBSFromCentipede);
                    break;
                case Brimeto.PacificBay.GNSS.Core.Data.Augmentation.RTXType.GVBS:
                    StreamAccessor.Write(stream, (byte)RTXType.ITRF2014Epoch);
                    break;
                case Brimeto.PacificBay.GNSS.Core.Data.Augmentation.RTXType.CenterPoint:
                    StreamAccessor.Write(stream, (byte)RTXType.ITRF2008Epoch);
                    break;
                default:
                    StreamAccessor.Write(stream, (byte)RTXType.None);
                    AssertFail(Resources.Interpreter_UnexpectedRTXType, Resources.Interpreter_UnexpectedRTXType_Format, dataObject);
                    break;
            }
        }
        catch (Exception ex)
        {
            Brimeto.Logging.Log.Instance(typeof(GnssPacketCodec)).Error(ex.Message, ex);
            throw;
        }
    }

    /// <summary>
    /// Writes a <see cref="Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types.RTXSubscriptionType"/> as a <see cref="RTXSubscriptionType"/>.
    /// </summary>
    /// <param name="stream">Stream to write the data to.</param>
    /// <param name="dataObject">The data.</param>
    protected virtual void ToPacket(System.IO.Stream stream, Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types.RTXSubscriptionType dataObject)
    {
        try
        {
            // None becomes Unknown (0), and the next five types map in order to codes 1 to 5.
            switch (dataObject)
            {
                case Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types.RTXSubscriptionType.None:
                    StreamAccessor.Write(stream, (byte)RTXSubscriptionType.Unknown);
                    break;
                case Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types.RTXSubscriptionType.CenterPoint:
                    StreamAccessor.Write(stream, (byte)RTXSubscriptionType.NonGlobalSingleRegion);
                    break;
                case Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types.RTXSubscriptionType.RangePoint:
                    StreamAccessor.Write(stream, (byte)RTXSubscriptionType.NonGlobalTwoRegions);
                    break;
                case Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types.RTXSubscriptionType.FieldPoint:
                    StreamAccessor.Write(stream, (byte)RTXSubscriptionType.Global);
                    break;
                case Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types.RTXSubscriptionType.ViewPoint:
                    StreamAccessor.Write(stream, (byte)RTXSubscriptionType.NonGlobalHighPerformance);
                    break;
                case Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types.RTXSubscriptionType.CenterPointFastInit:
                    StreamAccessor.Write(stream, (byte)RTXSubscriptionType.GlobalHighPerformance);
                    break;
                // xFill writes no byte and raises no assertion, so the subscription entry that
                // follows is one byte shorter.
                case Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types.RTXSubscriptionType.xFill:
                    break;
                default:
                    StreamAccessor.Write(stream, (byte)RTXSubscriptionType.Unknown);
                    AssertFail(Resources.Interpreter_UnexpectedRTXSubscriptionType, Resources.Interpreter_UnexpectedRTXSubscriptionType_Format, dataObject);
                    break;
            }
        }
        catch (Exception ex)
        {
            Brimeto.Logging.Log.Instance(typeof(GnssPacketCodec)).Error(ex.Message, ex);
            throw;
        }
    }

    /// <summary>
    /// Writes the operation type of an <see cref="IReceiverOperation"/>.
    /// </summary>
    /// <param name="stream">Memory stream to write to.</param>
    /// <param name="dataObject">The receiver operation.</param>
    protected virtual void ToPacket(System.IO.MemoryStream stream, IReceiverOperation dataObject)
    {
        try
        {
            // Operations map by name to codes 0 to 3. Unknown operations are sent as None without
            // an assertion.
            switch (dataObject.Operation)
            {
                case ReceiverOperationType.None:
                    StreamAccessor.Write(stream, (byte)ReceiverOperationCode.None);
                    break;
                case ReceiverOperationType.InstallOption:
                    StreamAccessor.Write(stream, (byte)ReceiverOperationCode.InstallOption);
                    break;
                case ReceiverOperationType.Reset:
                    StreamAccessor.Write(stream, (byte)ReceiverOperationCode.Reset);
                    break;
                case ReceiverOperationType.PowerDown:
                    StreamAccessor.Write(stream, (byte)ReceiverOperationCode.PowerDown);
                    break;
                default:
                    StreamAccessor.Write(stream, (byte)ReceiverOperationCode.None);
                    break;
            }
        }
        catch (Exception ex)
        {
            Brimeto.Logging.Log.Instance(typeof(GnssPacketCodec)).Error(ex.Message, ex);
            throw;
        }
    }

    /// <summary>
    /// Writes a <see cref="Brimeto.PacificBay.GNSS.Corrections.InternetServerType"/> as a <see cref="NTRIPServerType"/>.
    /// </summary>
    /// <param name="stream">Stream to write the data to.</param>
    /// <param name="dataObject">The data.</param>
    protected virtual void ToPacket(System.IO.Stream stream, Brimeto.PacificBay.GNSS.Corrections.InternetServerType dataObject)
    {
        try
        {
            // Server types map by name. Unknown values write 0, the None code, and are reported
            // through AssertFail.
            switch (dataObject)
            {
                case Brimeto.PacificBay.GNSS.Corrections.InternetServerType.None:
                    StreamAccessor.Write(stream, (byte)NTRIPServerType.None);
                    break;
                case Brimeto.PacificBay.GNSS.Corrections.InternetServerType.Direct:
                    StreamAccessor.Write(stream, (byte)NTRIPServerType.Direct);
                    break;
                case Brimeto.PacificBay.GNSS.Corrections.InternetServerType.NTRIP:
                    StreamAccessor.Write(stream, (byte)NTRIPServerType.NTRIP);
                    break;
                case Brimeto.PacificBay.GNSS.Corrections.InternetServerType.RTX:
                    StreamAccessor.Write(stream, (byte)NTRIPServerType.RTX);
                    break;
                default:
                    StreamAccessor.Write(stream, (byte)0);
                    AssertFail(Resources.Interpreter_UnexpectedInternetServerType, Resources.Interpreter_UnexpectedInternetServerType_Format, dataObject);
                    break;
            }
        }
        catch (Exception ex)
        {
            Brimeto.Logging.Log.Instance(typeof(GnssPacketCodec)).Error(ex.Message, ex);
            throw;
        }
    }

    /// <summary>
    /// Writes the connection error of a <see cref="Brimeto.PacificBay.GNSS.System.GNSS.RTC.ReceivedData.IRTCStatusInternet"/>.
    /// </summary>
    /// <param name="stream">Memory stream to write to.</param>
    /// <param name="dataObject">Internet RTC status.</param>
    protected virtual void ToPacket(System.IO.MemoryStream stream, Brimeto.PacificBay.GNSS.System.GNSS.RTC.ReceivedData.IRTCStatusInternet dataObject)
    {
        try
        {
            // The check runs Enum.IsDefined on the wire enum, so any internal error whose number
            // is 0 to 7 is sent as that number unchanged, and the two enums must keep the same
            // numbering. A value of 9 is sent as None (0) and reported.
            var connectionError = (int)dataObject.ConnectionError;
            if (Enum.IsDefined(typeof(InternetConnectionErrorType), connectionError))
            {
                StreamAccessor.Write(stream, (byte)connectionError);
            }
            else
            {
                StreamAccessor.Write(stream, (byte)InternetConnectionErrorType.None);
                AssertFail(Resources.Interpreter_UnexpectedInternetConnectionError, Resources.Interpreter_UnexpectedInternetConnectionError_Format, dataObject.ConnectionError);
            }
        }
        catch (Exception ex)
        {
            Brimeto.Logging.Log.Instance(typeof(GnssPacketCodec)).Error(ex.Message, ex);
            throw;
        }
    }

    /// <summary>
    /// Writes a <see cref="Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types.OmniSTARServiceType"/> as an <see cref="OmniSTARService"/>.
    /// </summary>
    /// <param name="stream">Memory stream to write to.</param>
    /// <param name="dataObject">The data.</param>
    protected virtual void ToPacket(System.IO.MemoryStream stream, Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types.OmniSTARServiceType dataObject)
    {
        try
        {
            // Same numeric pass-through as the connection-error writer: values 0 to 8 are written
            // as they are, and anything else goes out as HPService (0) and is reported.
            var service = (int)dataObject;
            if (Enum.IsDefined(typeof(OmniSTARService), service))
            {
                StreamAccessor.Write(stream, (byte)service);
            }
            else
            {
                StreamAccessor.Write(stream, (byte)OmniSTARService.HPService);
                AssertFail(Resources.Interpreter_UnexpectedOmniSTARServiceType, Resources.Interpreter_UnexpectedOmniSTARServiceType_Format, dataObject);
            }
        }
        catch (Exception ex)
        {
            Brimeto.Logging.Log.Instance(typeof(GnssPacketCodec)).Error(ex.Message, ex);
            throw;
        }
    }
    #endregion

    #region Wire Types

    /// <summary>
    /// Bits of the position-solution flag word built by GetFlags. These values are part of the wire
    /// format, so existing bits must keep their numbers.
    /// </summary>
    [Flags]
    protected enum DataFlags : ushort
    {
        IPositionAvailable = 1,
        IVelocity2DAvailable = 2,
        IVelocity3DAvailable = 4,
        IHeadingAvailable = 8,
        ICEAAvailable = 16,
        IDOPInfoAvailable = 32,
        IAugmentationAvailable = 64,
        ISatellitesArrayAvailable = 128,
    }

    /// <summary>
    /// Bits of the realtime-settings flag word. Value 1 is not assigned, so a received word with
    /// that bit set is left over after parsing and reaches the Assert in ToIRealtimeSettings.
    /// </summary>
    [Flags]
    protected enum RealtimeSettingsFlags : ushort
    {
        None = 0,
        Internet = 2,
        OmniSTAR = 4,
        SBAS = 8,
        ITRFEpoch = 16,
    }

    /// <summary>
    /// Wire codes for the primary correction source. All is defined, but ToIRTCSettings rejects it
    /// and the writer never produces it.
    /// </summary>
    protected enum AntennaRTCSourceType
    {
        None = 0,
        All = 1,
        Internet = 2,
        OmniSTAR = 3,
        SBAS = 4,
        OmniSTAR_and_Internet = 5,
    }

    /// <summary>
    /// Backup-source codes. Reserved is neither accepted by the reader nor written by the writer.
    /// </summary>
    protected enum AntennaRTCBackupSourceType
    {
        None = 0,
        Reserved = 1,
        SBAS = 2,
    }

    protected enum DisconnectedReasonType
    {
        None = 0,
        ConnectionClosed = 1,
        NotAuthorized = 2,
        UnableToConnect = 3,
        UnknownError = 4,
    }

    protected enum UriConnectFailedReasonType
    {
        Unknown = 0,
        FailedToOpen = 1,
        FailedToConnect = 2,
        TimeoutOccurred = 3,
        BadUri = 4,
    }

    /// <summary>
    /// Server-type codes shared by the settings reader, the settings writer and the internet status
    /// packet.
    /// </summary>
    protected enum NTRIPServerType
    {
        None = 0,
        Direct = 1,
        NTRIP = 2,
        RTX = 3,
    }

    /// <summary>
    /// Source-base codes, written right after the server-type byte.
    /// </summary>
    protected enum NTRIPSourceBase
    {
        Auto = 0,
        SingleBase = 1,
        VRS = 2,
    }

    /// <summary>
    /// Satellite codes used in the OmniSTAR settings block by both reader and writer.
    /// </summary>
    protected enum SatelliteType
    {
        E4F4184 = 0,
        E4B5646 = 1,
    }

    protected enum OmniSTARStatus
    {
        Acquiring = 0,
        Converging = 1,
        Tracking = 2,
        Waiting = 3,
    }

    /// <summary>
    /// System codes written after each PRN by the SVID writer.
    /// </summary>
    protected enum GNSSType
    {
        Unknown = 0,
        GPS = 1,
        Galileo = 2,
        GLONASS = 3,
        SBAS = 4,
        Beidou = 5,
        QZSS = 6,
        NavIC = 7,
    }

    /// <summary>
    /// Band codes written by the satellite band writer, which pairs them with internal bands only
    /// through its switch.
    /// </summary>
    protected enum SVBandType
    {
        Unknown = 0,
        GPS_L1 = 1,
        GPS_L2E = 2,
        GPS_L5 = 3,
        GPS_L2C = 4,
        SBAS = 5,
        GLONASS_L1 = 6,
        BDS_B1 = 7,
        BDS_B2 = 8,
        BDS_B3 = 9,
        GLONASS_L2 = 10,
        QZSS_L1 = 11,
        QZSS_SAIF = 12,
        QZSS_L5 = 13,
        QZSS_L2C = 14,
    }

    protected enum SolutionType
    {
        Single = 0,
        CodeDifferential = 1,
        CoarseLeastSquares = 2,
        Phase = 3,
        IonoFree = 4,
    }

    protected enum EngineType
    {
        Navigation = 0,
        StaticAverage = 1,
        Kinematic = 2,
        RealTimeKinematic = 3,
        PrecisePointPositioning = 4,
        RTCMDGPS = 5,
        Converging = 6,
    }

    protected enum SourceType
    {
        None = 0,
        RTCM2_3 = 1,
        CMR = 2,
        CMRPlus = 3,
        Unknown = 4,
    }

    protected enum OccupationType
    {
        Unknown = 0,
        Base = 1,
        Rover = 2,
        Mixed = 3,
    }

    [Flags]
    protected enum FrequencyFlags
    {
        None = 0,
        L1 = 1,
        L2 = 2,
        Wide = 128,
    }

    /// <summary>
    /// Connection-error codes. Internal values pass through unchanged when their number falls in 0
    /// to 7.
    /// </summary>
    protected enum InternetConnectionErrorType
    {
        None = 0,
        HostNotFound = 1,
        ConnectionRefused = 2,
        Timeout = 3,
        NotAuthorized = 4,
        MountpointNotFound = 5,
        ConnectionLost = 6,
        Unknown = 7,
    }

    /// <summary>
    /// RTX subscription codes. No code is written for the internal xFill type.
    /// </summary>
    protected enum RTXSubscriptionType
    {
        Unknown = 0,
        NonGlobalSingleRegion = 1,
        NonGlobalTwoRegions = 2,
        Global = 3,
        NonGlobalHighPerformance = 4,
        GlobalHighPerformance = 5,
    }

    /// <summary>
    /// Operation codes for the OperationOccurring and OperationOccurred payloads.
    /// </summary>
    protected enum ReceiverOperationCode
    {
        None = 0,
        InstallOption = 1,
        Reset = 2,
        PowerDown = 3,
    }

    /// <summary>
    /// RTX type codes. Unknown (1) is defined but not produced by the RTXType writer.
    /// </summary>
    protected enum RTXType
    {
        None = 0,
        Unknown = 1,
        StandardAccuracy = 2,
        HighAccuracy = 3,
        VBS = 4,
        VBSFromCentipede = 5,
        ITRF2014Epoch = 6,
        ITRF2008Epoch = 7,
    }

    /// <summary>
    /// OmniSTAR service codes. The encoder accepts all nine, but the settings reader accepts only
    /// HPService and XPService.
    /// </summary>
    protected enum OmniSTARService
    {
        HPService = 0,
        VBSService = 1,
        G2Service = 2,
        HPG2Service = 3,
        HPPlusService = 4,
        G2PlusService = 5,
        HPXPService = 6,
        L1OnlyService = 7,
        XPService = 8,
    }

    /// <summary>
    /// Position-rate codes, compared numerically with PositionFrequencyType by the
    /// receiver-configuration writer, with OneHz as the fallback.
    /// </summary>
    protected enum PositionFrequencyCode
    {
        OneHz = 0,
        TwoHz = 1,
        FiveHz = 2,
        TenHz = 3,
        TwentyHz = 4,
    }

    #endregion
}
