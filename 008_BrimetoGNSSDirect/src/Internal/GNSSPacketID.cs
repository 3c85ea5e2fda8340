/*
 * Numbers the messages exchanged with the service as ushort values, matching the two-byte ID field
 * that PacketFramer writes and reads. Values are grouped by thousands: connection requests,
 * permission, configuration, receiver operation requests, connection and operation notifications,
 * status reports and NMEA output settings.
 */
namespace Brimeto.GNSSDirect.Internal
{
    /// <summary>
    /// Identifies the packets exchanged with the GNSS Direct service.
    /// </summary>
    internal enum GNSSPacketID : ushort
    {
        /// <summary>
        /// No message uses zero; None marks an unset ID.
        /// </summary>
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
        ApplyNMEAOutputSettingsRequest = 8000
    }
}
