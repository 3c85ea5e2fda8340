/*
 * Defines 16-bit packet identifiers in two sets. A small system set covers ping, authorization and
 * client close. A GNSS set is grouped by thousands into connect requests, user permission,
 * configuration changes, receiver operations, connection and operation notices, and received
 * status data.
 */
using System;

namespace Brimeto.GNSSDirect.Server.v1
{
	// System packet IDs
	public enum SystemPacketID : UInt16
	{
		None    = 0,
		Ping = 1,
		PingResponse = 2,
		RequestAuthorization = 3,
		AuthorizationResponse = 4,
		UnauthorizedAccessResponse = 5,
		RequestClientClose = 6
	}

	// GNSS Manager packet IDs
	public enum GNSSPacketID : UInt16
	{
		/// <summary>
		/// Zero means no packet ID and is the default value of an unset field of this enum type.
		/// </summary>
		None    = 0,

		ConnectRequest	= 1000,
		DisconnectRequest = 1001,
		UserPermissionRequest = 2001,

		ConfigurationChangeRequest = 4004,
		ConfigurationChanging = 4005,
		ConfigurationChanged = 4006,
		ConfigurationChangeDenied = 4007,
		ConfigurationChangingReceivedAck = 4008,

		ResetRequest		= 5000,
		PowerDownRequest	= 5001,
		InstallOptionRequest = 5002,

		Connected = 6001,
		Disconnected = 6002,

		OperationOccurring = 6003,
		OperationOccurred = 6004,
		OperationRequestDenied = 6005,

		OperationOccurringAck	= 6006,

		ConnectFailed = 6007,

		HardwareStatusReceived	= 7000,
		WeekTimeReceived		= 7001,
		TrackingStateReceived	= 7002,

		PositionSolutionReceived = 7003,

		RTCStatusReceived = 7004,
		InternetStatusReceived	= 7005,

		SBASStatusReceived		= 7006,
		OmniSTARStatusReceived	= 7007,
		ITRFEpochStatusReceived	= 7008,
		RTXSubscriptionStatusReceived	= 7009
	}
}
