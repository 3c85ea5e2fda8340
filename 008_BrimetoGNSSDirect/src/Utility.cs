using Brimeto.Logging;
using System;

namespace Brimeto.GNSSDirect
{
    /// <summary>
    /// Represents the error that was posted with the service error.
    /// </summary>
    [CLSCompliantEx(true)]
    public enum ServiceErrorType : int
    {
        /// <summary>
        /// Unknown.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Timeout.
        /// </summary>
        Timeout = 1,

        /// <summary>
        /// Your application isn't authorized to use this service.
        /// </summary>
        NotAuthorized = 2,

        /// <summary>
        /// Your application has used a version of GNSS Direct Client library that is no longer supported.
        /// To resolve the issue, download a fresh copy of the GNSSDirect library.
        /// </summary>
        ClientNotSupported = 3
    }

    /// <summary>
    /// The mode of the position solution.
    /// </summary>
    [CLSCompliantEx(true)]
    public enum PositionSolutionModeType : int
    {
        /// <summary>
        /// No position.
        /// </summary>
        None = 0,

        /// <summary>
        /// Old
        /// </summary>
        Old = 1,

        /// <summary>
        /// Per GGM/GBM 1.0.x.x
        /// - Position mode is Fix3D with ALL satellites tracked.
        /// - Position mode is Fix2D with 3 satellites tracked.
        /// - Position mode is NotAvailable when low number of satellites available or poor quality signal.
        /// </summary>
        ClockOnly = 2,

        /// <summary>
        /// Per GNSS Direct Options Guide
        /// - Position mode is Fix3D with ALL satellites tracked.
        /// - Position mode is Fix2D with 3 satellites tracked.
        /// - Position mode is Fix2DUp when >= 4 satellites tracked.
        /// - Position mode is NotAvailable when low number of satellites available or poor quality signal.
        /// </summary>
        LatLon = 3,

        /// <summary>
        /// Per GNSS Direct Options Guide
        /// - Position mode is Fix3D with ALL satellites tracked.
        /// - Position mode is Fix2D with 3 satellites tracked.
        /// - Position mode is Fix1DUp1D when >= 4 satellites tracked.
        /// - Position mode is NotAvailable when low number of satellites available or poor quality signal.
        /// </summary>
        LatLonAlt = 4
    }

    /// <summary>
    /// The frequency of position output.
    /// </summary>
    [CLSCompliantEx(true)]
    public enum PositionFrequencyType : byte
    {
        /// <summary>
        /// No frequency assigned.
        /// </summary>
        None = 0,

        /// <summary>
        /// One Hz.
        /// </summary>
        OneHz = 1,

        /// <summary>
        /// Two Hz.
        /// </summary>
        TwoHz = 2,

        /// <summary>
        /// Five Hz.
        /// </summary>
        FiveHz = 3,

        /// <summary>
        /// Ten Hz.
        /// </summary>
        TenHz = 4
    }

    /// <summary>
    /// Represents the frame in which latitude and longitude are represented.
    /// The use case dictates which frame is appropriate for producing an easy to consume result.
    /// Application developers must either accommodate the frame or not make use of the feature.
    /// If none of the available frame types match then a local site calibration is required.
    /// </summary>
    /// <seealso cref="PositionSolution.Frame"/>
    [CLSCompliantEx(true)]
    [Flags]
    public enum FrameFlagType : byte
    {
        /// <summary>
        /// The frame is a local site.
        /// </summary>
        LocalSite = 0x00,

        /// <summary>
        /// The frame is an ITRF typically for epoch current.
        /// </summary>
        ITRFCurrentEpoch = 0x01,

        /// <summary>
        /// The frame is an ITRF typically of a fixed epoch often 2000.0.
        /// </summary>
        ITRFFixedEpoch = 0x02,

        /// <summary>
        /// The frame is unknown.
        /// </summary>
        Unknown = 0x04
    }

    /// <summary>
    /// The type of corrector that will be applied to the position.
    /// The source and base type will depend upon use case and operating environment.
    /// </summary>
    [CLSCompliantEx(true)]
    public enum RTCBackupSourceType : int
    {
        /// <summary>
        /// No corrector.
        /// </summary>
        None = 0,
        /// <summary>
        /// Unknown corrector.
        /// </summary>
        Unknown = 1,
        /// <summary>
        /// SBAS corrector.
        /// </summary>
        SBAS = 2
    }

    /// <summary>
    /// The type of <see cref="IGNSSEngine.Disconnected"/> event.
    /// </summary>
    [CLSCompliantEx(true)]
    public enum DisconnectedReason : int
    {
        /// <summary>
        /// Unknown type
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// Normal means the user requested disconnection.
        /// </summary>
        Normal = 1,
        /// <summary>
        /// There was a communications timeout.
        /// </summary>
        TimeoutOccurred = 2,
        /// <summary>
        /// Receiver was reset.
        /// </summary>
        ReceiverReset = 3,
        /// <summary>
        /// Receiver was powered down.
        /// </summary>
        ReceiverPowerDown = 4,
        /// <summary>
        /// Service error occurred.
        /// </summary>
        ServiceError = 5,
        /// <summary>
        /// NMEA position settings were successfully applied and the GNSS Direct service is setting up data forwarding.
        /// </summary>
        NMEAOutputApplied = 6,
    }

    /// <summary>
    /// The type of <see cref="IGNSSEngine.ConnectFailed"/> event.
    /// </summary>
    [CLSCompliantEx(true)]
    public enum ConnectFailedReason : int
    {
        /// <summary>
        /// Unknown reason for failure.
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// Receiver connection failed.
        /// </summary>
        FailedToOpen = 1,
        /// <summary>
        /// GNSS Direct Service connect error
        /// </summary>
        FailedToConnect = 2,
        /// <summary>
        /// Timeout occured in connecting to receiver
        /// </summary>
        TimeoutOccurred = 3,
        /// <summary>
        /// The Uri was null or empty.
        /// </summary>
        BadUri = 4,
        /// <summary>
        /// The service could not be located.
        /// </summary>
        ServiceNotLocated = 5,
        /// <summary>
        /// Service is not in a state to receive connections.
        /// </summary>
        ServiceError = 6
    }

    /// <summary>
    /// Describes the receiver operation.
    /// </summary>
    /// <seealso cref="ReceiverOperationDenied"/>
    /// <seealso cref="ReceiverOperationOccurring"/>
    /// <seealso cref="ReceiverOperationOccurred"/>
    [CLSCompliantEx(true)]
    public enum ReceiverOperationType : int
    {
        /// <summary>
        /// Not operation.
        /// </summary>
        None = 0,
        /// <summary>
        /// Install option key operation.
        /// </summary>
        InstallOption = 2,
        /// <summary>
        /// Reset operation.
        /// </summary>
        Reset = 3,
        /// <summary>
        /// Power Down operation.
        /// </summary>
        PowerDown = 4,
        /// <summary>
        /// GNSS Direct service has completed setup of forwarding data messages.
        /// </summary>
        NMEAOutputApplied = 5
    }

    /// <summary>
    /// Describes the internet connection status.
    /// </summary>
    [CLSCompliantEx(true)]
    public enum InternetConnectionError : int
    {
        /// <summary>
        /// No issues
        /// </summary>
        None = 0,
        /// <summary>
        /// Invalid credentials for the service.
        /// </summary>
        NotAuthorised = 1,
        /// <summary>
        /// Invalid service provided, service is unknown, or service is disabled.
        /// </summary>
        InvalidSettings = 2,
        /// <summary>
        /// Could not connect to server, due to unavailable service, or address lookup failure or timeout, or
        /// the service being temporarily provided.
        /// </summary>
        CannotOpenConnection = 3,
        /// <summary>
        /// Server did not respond towards completion of the connection.
        /// </summary>
        ServerNotResponding = 4,
        /// <summary>
        /// No network connection is available unless explicitly turned off.
        /// </summary>
        NoNetworkAvailable = 5,
        /// <summary>
        /// The connection was dropped after initial connection.
        /// </summary>
        ConnectionDropped = 6,
        /// <summary>
        /// Waiting for the position from the receiver.
        /// </summary>
        WaitingForPosition = 7,
        /// <summary>
        /// Load error
        /// </summary>
        Unknown = 8
    }

    /// <summary>
    /// Internet server type.
    /// </summary>
    [CLSCompliantEx(true)]
    public enum InternetServerType : int
    {
        /// <summary>
        /// No server
        /// </summary>
        None = 0,
        /// <summary>
        /// Direct server
        /// </summary>
        Direct = 1,

        /// <summary>
        /// NTRIP server
        /// </summary>
        NTRIP = 2,

        /// <summary>
        /// RTX Server
        /// </summary>
        RTX = 3
    }

    /// <summary>
    /// A RTXError code result.
    /// </summary>
    public enum RTXErrorType : int
    {
        /// <summary>
        /// No error.
        /// </summary>
        None = 0,
        /// <summary>
        /// The marine area license is exceeded.
        /// </summary>
        MarineArea = 1,
    }
}
