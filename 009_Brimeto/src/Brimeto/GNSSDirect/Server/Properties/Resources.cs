namespace Brimeto.GNSSDirect.Server.Properties
{
    /// <summary>
    /// The exception and log texts GnssEngineServer and the version 1 packet codec use, under their keys (written from the key names).
    /// </summary>
    internal static class Resources
    {
        internal const string CLIENT_CONNECTION_NOT_IN_LIST = "The client connection is not in the list.";
        internal const string DataPacket_Augmentation_SolutionEngine = "Unhandled augmentation engine";
        internal const string DataPacket_Augmentation_SolutionEngine_Format = "Unhandled augmentation engine {0}";
        internal const string DataPacket_Augmentation_SolutionOccupation = "Unhandled augmentation occupation";
        internal const string DataPacket_Augmentation_SolutionOccupation_Format = "Unhandled augmentation occupation {0}";
        internal const string DataPacket_Augmentation_SolutionUnhandled = "Unhandled augmentation solution";
        internal const string DataPacket_Augmentation_SolutionUnhandled_Format = "Unhandled augmentation solution {0}";
        internal const string DataPacket_DisconnectedReasonAssertHit = "Unexpected disconnected reason";
        internal const string DataPacket_DisconnectedReasonAssertHit_Format = "Unexpected disconnected reason {0}";
        internal const string DataPacket_OmniSTARService = "Unexpected OmniSTAR service {0}";
        internal const string DataPacket_OmniSTARServiceSatellite = "Unexpected OmniSTAR satellite {0}";
        internal const string DataPacket_ParseOptionWithEmbeddedFlagFailedButValueStillHadFlagSet = "Parsing the options left flags set";
        internal const string DataPacket_ParseOptionWithEmbeddedFlagFailedButValueStillHadFlagSet_Format = "Flags still set: {0}";
        internal const string DataPacket_ToIRTCSettings_RTCSettings_Source_ByteValueAllIsntSupported = "The RTC source value is not supported.";
        internal const string DataPacket_UnexpectedNTRIPMountType = "Unexpected NTRIP mount type {0}";
        internal const string DataPacket_UnexpectedNTRIPServerType = "Unexpected NTRIP server type {0}";
        internal const string DataPacket_unhandledGNSSType = "Unhandled GNSS type";
        internal const string DataPacket_unhandledGNSSType_Format = "Unhandled GNSS type {0}";
        internal const string Interpreter_ObsoleteDevice = "Obsolete device engine {0}";
        internal const string Interpreter_UnexpectedAntennaRTCBackupSourceType = "Unexpected RTC backup source type {0}";
        internal const string Interpreter_UnexpectedAntennaRTCSourceType = "Unexpected RTC source type {0}";
        internal const string Interpreter_UnexpectedInternetConnectionError = "Unexpected internet connection error";
        internal const string Interpreter_UnexpectedInternetConnectionError_Format = "Unexpected internet connection error {0}";
        internal const string Interpreter_UnexpectedInternetServerType = "Unexpected internet server type";
        internal const string Interpreter_UnexpectedInternetServerType_Format = "Unexpected internet server type {0}";
        internal const string Interpreter_UnexpectedOmniSTARSatelliteType = "Unexpected OmniSTAR satellite type";
        internal const string Interpreter_UnexpectedOmniSTARSatelliteType_Format = "Unexpected OmniSTAR satellite type {0}";
        internal const string Interpreter_UnexpectedOmniSTARServiceType = "Unexpected OmniSTAR service type";
        internal const string Interpreter_UnexpectedOmniSTARServiceType_Format = "Unexpected OmniSTAR service type {0}";
        internal const string Interpreter_UnexpectedOmniSTARStatusType = "Unexpected OmniSTAR status type";
        internal const string Interpreter_UnexpectedOmniSTARStatusType_Format = "Unexpected OmniSTAR status type {0}";
        internal const string Interpreter_UnexpectedRTXSubscriptionType = "Unexpected RTX subscription type";
        internal const string Interpreter_UnexpectedRTXSubscriptionType_Format = "Unexpected RTX subscription type {0}";
        internal const string Interpreter_UnexpectedRTXType = "Unexpected RTX type";
        internal const string Interpreter_UnexpectedRTXType_Format = "Unexpected RTX type {0}";
        internal const string Interpreter_UnexpectedSVBandType = "Unexpected SV band type";
        internal const string Interpreter_UnexpectedSVBandType_Format = "Unexpected SV band type {0}";
        internal const string Interpreter_UnexpectedSourceBaseType = "Unexpected source base type";
        internal const string Interpreter_UnexpectedSourceBaseType_Format = "Unexpected source base type {0}";
        internal const string RTC_SETTINGS_NULL = "The realtime settings are null.";
        internal const string WRAPPER_INVALID_OPERATION = "The operation is not supported.";
    }
}
