using System;
using System.Collections.Generic;
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.GNSS.Core.Data.Epoch;
using Brimeto.PacificBay.GNSS.System.GNSS.Data;
using Brimeto.PacificBay.GNSS.System.GNSS.SendData;
using Brimeto.PacificBay.GNSS.System.GNSS.ReceivedData.Status;
using Brimeto.PacificBay.GNSS.System.GNSS.ReceivedData.Epoch;
using Brimeto.PacificBay.GNSS.System.GNSS.RTC.ReceivedData;
using Brimeto.PacificBay.GNSS.System.GNSS.RTC.SendData;
using  System.Collections.ObjectModel;
using Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types;

namespace Brimeto.PacificBay.GNSS.Engine
{
    /// <summary>
    /// Read-only view of an engine: connection events, receiver identity and status, and the last
    /// received message of each kind.
    /// </summary>
    public interface IGNSSEngineCore : IReceiverStatusEvents, IEpochDataEvents, IRealtimeStatusEvents, IBrimetoRealtimeStatusEvents
    {
        /// <summary>
        /// Receiver info and capabilities arrive with the event, so handlers need not read the
        /// properties.
        /// </summary>
        event ProtectedEventHandler<IReceiverInfo, IReceiverCapabilities> Connected;

        event ProtectedEventHandler<DisconnectedReason> Disconnected;

        /// <summary>
        /// Read-only here; IGNSSEngine adds setters with the new keyword.
        /// </summary>
        IReceiverConfiguration ReceiverConfiguration { get; }
        IReceiverSettings ReceiverSettings {get;}
        IRealtimeSettings RealtimeSettings { get; }

        bool IsConnected { get; }

        IReceiverInfo ReceiverInfo { get; }
        IReceiverCapabilities ReceiverCapabilities { get; }
        IHardwareStatus HardwareStatus { get; }

        /// <summary>
        /// Data from the last received WeekTime message
        /// </summary>
        IWeekTime WeekTime { get; }

        /// <summary>
        /// Data from the last received TrackingState message
        /// </summary>
        ITrackingState TrackingState { get; }

        /// <summary>
        /// Data from the last received PositionSolution message
        /// </summary>
        IPositionSolution PositionSolution { get; }

        /// <summary>
        /// Data from the last received RTC Status Message
        /// </summary>
        IRTCStatus RTCStatus { get; }

        /// <summary>
        /// Data on the last received RTC Status Internet Message
        /// </summary>
        IRTCStatusInternet InternetStatus { get; }

        /// <summary>
        /// Data on the last received RTC Status OmniSTAR Message
        /// </summary>
        IRTCStatusOmniSTAR OmniSTARStatus { get; }

        /// <summary>
        /// Data on the last received RTC Status SBAS Message
        /// </summary>
        IRTCStatusSBAS SBASStatus { get; }

        /// <summary>
        /// Data on the last received RTC Status ITRFEpoch Message
        /// </summary>
        IRTCStatusITRFEpoch ITRFEpochStatus { get; }

        /// <summary>
        /// Data on the last received RTC Status RTXSubscription Messages
        /// </summary>
        ReadOnlyDictionary<RTXSubscriptionType, IRTCStatusRTXSubscription> RTXSubscriptionStatus { get; }
    }

    /// <summary>
    /// Full engine contract; as IDisposable, the owner must dispose it.
    /// </summary>
    public interface IGNSSEngine: IGNSSEngineCore, IDisposable
    {
        /// <summary>
        /// Hides the base getter to add a setter; a reference typed as IGNSSEngineCore still has
        /// only the getter.
        /// </summary>
        new IReceiverConfiguration ReceiverConfiguration { get; set; }

        new IReceiverSettings ReceiverSettings { get; set; }

        new IRealtimeSettings RealtimeSettings { get; set; }

        void InstallOption(string optionKey);

        /// <summary>
        /// Used to reset the receiver, via a message to the receiver rather than to a lower layer of communication
        /// </summary>
        void Reset();
        /// <summary>
        /// Reset, power-down and applying NMEA output each have a matching DisconnectedReason, so
        /// callers should expect a Disconnected event afterwards.
        /// </summary>
        void PowerDown();
        void ApplyNMEAOutputSettings(INMEAOutputSettings settings);
    }

    public interface IGNSSEngineConnection
    {
        /// <summary>
        /// Connection failures are reported through this event, each with a ConnectFailedReason.
        /// </summary>
        event ProtectedEventHandler<ConnectFailedReason> ConnectFailed;
        void Connect(Connections.Core.IConnection connection);
        void Disconnect();
    }

        /// <summary>
        /// Unknown is 0, so a default or unset value reads as Unknown.
        /// </summary>
        public enum DisconnectedReason
    {
        /// <summary>
        /// Unexpected reason, most likely a bug
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// The connection was stopped/closed  via the Disconnect call
        /// </summary>
        Normal,

        /// <summary>
        /// The connection was disconnected due to communication timeout
        /// </summary>
        TimeoutOccurred,

        /// <summary>
        /// The connection was disconnected due to receiver being reset
        /// </summary>
        ReceiverReset,

        /// <summary>
        /// The connection was disconnected due to receiver being powered down
        /// </summary>
        ReceiverPowerDown,

        /// <summary>
        /// The connection was disconnected due to NMEA Output
        /// </summary>
        NMEAOutputApplied
    }

    /// <summary>
    /// Unknown is 0, so a default or unset value reads as Unknown.
    /// </summary>
    public enum ConnectFailedReason
    {
        /// <summary>
        /// Unexpected reason, most likely a bug
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// The connection could not be opened
        /// </summary>
        FailedToOpen,

        /// <summary>
        /// The Hardware could not be accessed, most likely a communication issue
        /// </summary>
        FailedToConnect,

        /// <summary>
        /// The hardware did not respond in a timely manner
        /// </summary>
        TimeoutOccurred,

        /// <summary>
        /// The user was not authorized to use the product
        /// </summary>
        NotAuthorized
    }
        /// <summary>
        /// Engines can be created from a URI or from parameters already parsed; the mapper uses the
        /// parameter overload.
        /// </summary>
        public interface IGNSSEngineFactory
    {
        IGNSSEngine Create(Uri connectionUri);
        IGNSSEngine Create(IDictionary<string, string> uriParameters);
        /// <summary>
        /// Applies new URI parameters to an existing engine instead of creating a new one.
        /// </summary>
        void UpdateParameters(IGNSSEngine gnssEngine, IDictionary<string, string> uriParameters);
    }

    public interface IGNSSEngineReplayLogging
    {
        /// <summary>
        /// The string arguments are not named in this contract; check the implementation before
        /// relying on their meaning.
        /// </summary>
        event ProtectedEventHandler<string> LoggingStarted;
        event ProtectedEventHandler<string, string> LoggingStopped;
        string LoggingFolder { get; set; }
        bool EnableReplayLogging { get; set; }
    }
}
