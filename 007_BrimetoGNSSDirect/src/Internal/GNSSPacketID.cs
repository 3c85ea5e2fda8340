/*
 * Message ids for the two-byte ID field of PacketFramer frames, so the ushort base matches that
 * field; CreatePacket writes them and ReadPacket hands them back, both through BitConverter in
 * machine byte order. Ids are grouped by thousands per topic, and None equals PacketFramer's
 * PacketID before any frame is parsed.
 */
namespace Brimeto.GNSSDirect.Internal
{
    internal enum GNSSPacketID : ushort
    {
        None = 0,
        ConnectRequest = 1000,
        DisconnectRequest = 1001,
        UserPermissionRequest = 2001,

        ConfigurationChangeRequest = 4004,
        ConfigurationChanging = 4005,
        ConfigurationChanged = 4006,
        ConfigurationChangeDenied = 4007,
        ConfigurationChangingReceivedAck = 4008,

        ResetRequest = 5000,
        PowerDownRequest = 5001,
        InstallOptionRequest = 5002,

        Connected = 6001,
        Disconnected = 6002,
        OperationOccurring = 6003,
        OperationOccurred = 6004,
        OperationRequestDenied = 6005,
        OperationOccurringAck = 6006,
        ConnectFailed = 6007,

        /// <summary>
        /// Ids 7000 to 7009 run without gaps, one for each IGNSSEngine event whose name ends in
        /// Received.
        /// </summary>
        HardwareStatusReceived = 7000,
        WeekTimeReceived = 7001,
        TrackingStateReceived = 7002,
        PositionSolutionReceived = 7003,
        RTCStatusReceived = 7004,
        InternetStatusReceived = 7005,
        SBASStatusReceived = 7006,
        OmniSTARStatusReceived = 7007,
        ITRFEpochStatusReceived = 7008,
        RTXSubscriptionStatusReceived = 7009,


        ApplyNMEAOutputSettingsRequest = 8000,
    }
}
