/*
 * Connects a client to a GNSS receiver over an IConnection, reports its status and can record the
 * raw connection data to a replay file. Connect subscribes to the connection's data and starts a
 * DeviceDetector that has one recogniser per installed protocol. When detection completes, a
 * thread-pool thread runs DoConnection, which builds a receiver for the matching protocol, wires
 * its events, opens it and applies any stored install option and configuration. Disconnects and
 * connect failures are queued on the WorkQueue, and the queued handlers close the receiver, clear
 * the shared fields and publish the outcome. OnDataBufferReceived opens the replay file lazily,
 * and closing the file renames it from the placeholder device ID to the device ID known at that
 * point.
 */
using System;
using System.Threading;
using System.Linq;
using System.IO;
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.Device.Framework.Frame;
using Brimeto.Logging;
using Brimeto.PacificBay.GNSS.System.Protocols;
using Brimeto.PacificBay.GNSS.System.GNSS;
using Brimeto.PacificBay.GNSS.System.GNSS.Device;
using Brimeto.PacificBay.GNSS.System.GNSS.Data;
using Brimeto.PacificBay.GNSS.System.GNSS.ReceivedData.Status;
using Brimeto.PacificBay.GNSS.System.GNSS.ReceivedData.Epoch;
using Brimeto.PacificBay.GNSS.Core.Data.Epoch;
using Brimeto.PacificBay.GNSS.System.GNSS.RTC.ReceivedData;
using Brimeto.PacificBay.GNSS.System.GNSS.RTC.SendData;
using Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types;
using Brimeto.PacificBay.Authorization.v2;
using Brimeto.PacificBay.Authorization.Core;
using Brimeto.PacificBay.GNSS.System.DeviceDetection;
using Brimeto.PacificBay.GNSS.Corrections;
using Brimeto.PacificBay.GNSS.Core.CorrectionEngine;
using Brimeto.PacificBay.Connections.Core;
using Brimeto.PacificBay.Connections.Network;
using Brimeto.PacificBay.GNSS.System.GNSS.SendData;
using Brimeto.PacificBay.GNSS.System.Core;

namespace Brimeto.PacificBay.GNSS.Engine
{
    /// <summary>
    /// The GNSSEngine implements the interface that a client application uses to interface to Pacific Bay
    /// </summary>
    public sealed class GNSSEngine : GNSSEngineCoreBase, IGNSSEngine, IGNSSEngineConnection, IGNSSEngineReplayLogging
    {
        /// <summary>
        /// Installed protocols, used both to build recognisers for detection and to create the
        /// receiver once a device is detected.
        /// </summary>
        private GNSSProtocolCollection _gnssProtocols = null;
        private IConnection _connection = null;
        private DeviceDetector _deviceDetector = null;
        private IGNSSReceiver _receiver = null;
        private InternetCorrectionEngine _internetCorrectionEngine = null;
        private const int _operationDisconnectTime = 2000;

        private IInstallOption _installOption = null;

        /// <summary>
        /// Reason that OnReceiverClosed reports when a connected receiver closes; ResetStatus
        /// restores it to TimeoutOccurred and OnFinalDisconnect overwrites it.
        /// </summary>
        private DisconnectedReason _receiverCloseCause = DisconnectedReason.TimeoutOccurred;

        private GNSSReplayFileWriter _gnssReplayFileWriter = null;
        /// <summary>
        /// Device ID placed into the replay file name; Connect resets it to "Replay" and
        /// OnReceiverInitialised replaces it with the receiver's own ID.
        /// </summary>
        private string _gnssReplayDeviceID = "Replay";
        /// <summary>
        /// Replay file path with a {0} placeholder left for the device ID, kept so
        /// CloseGNSSReplayFile can rebuild the old and new names.
        /// </summary>
        private string _gnssReplayFilenameFormat = null;

        #region Public events

        /// <summary>
        /// Raised from the work queue by OnFinalConnectFailed after the receiver has been closed.
        /// </summary>
        public event ProtectedEventHandler<ConnectFailedReason> ConnectFailed;

        /// <summary>
        /// Carries the full path of the replay file that has just been created.
        /// </summary>
        public event ProtectedEventHandler<String> LoggingStarted;
        /// <summary>
        /// Carries the replay file's name before and after the rename done on close.
        /// </summary>
        public event ProtectedEventHandler<String, String> LoggingStopped;

        #endregion

        #region IReceiverConfiguration implementation

        /// <summary>
        /// Stores the configuration for the next receiver and also pushes it to a live one.
        /// </summary>
        public override IReceiverConfiguration ReceiverConfiguration
        {
            get
            {
                return base.ReceiverConfiguration;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("ReceiverConfiguration cannot be null");
                }

                // Setting an equal value returns early, so the receiver is not reconfigured for an
                // unchanged configuration.
                if (object.Equals(value, _receiverConfiguration))
                {
                    return;
                }

                _receiverConfiguration = value;

                // With no receiver yet, the value is only stored, and DoConnection applies it
                // after the receiver opens; once Dispose has run, nothing more is sent.
                if (_receiver != null && !this.Disposed)
                {
                    _receiver.Configure((IGNSSSendData)_receiverConfiguration);
                }
            }
        }

        #endregion

        #region IReceiverSettings implementation

        /// <summary>
        /// Replaces only the settings part of the shared configuration that ReceiverConfiguration
        /// also exposes.
        /// </summary>
        public override IReceiverSettings ReceiverSettings
        {
            get
            {
                return base.ReceiverSettings;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("ReceiverSettings cannot be null");
                }

                // The check is skipped when no configuration exists yet, because there is nothing
                // to compare against.
                if (_receiverConfiguration != null && object.Equals(value, _receiverConfiguration.ReceiverSettings))
                {
                    return;
                }

                // A default configuration is created so settings given before any configuration is
                // supplied still reach the receiver in DoConnection.
                if (_receiverConfiguration == null)
                {
                    _receiverConfiguration = new ReceiverConfiguration();
                }

                _receiverConfiguration.ReceiverSettings = value;

                if (_receiver != null && !this.Disposed)
                {
                    _receiver.Configure((IGNSSSendData)_receiverConfiguration);
                }
            }
        }

        #endregion

        #region IRealtimeSettings implementation

        /// <summary>
        /// Follows the same pattern as ReceiverSettings, but for the realtime settings part of the
        /// shared configuration.
        /// </summary>
        public override IRealtimeSettings RealtimeSettings
        {
            get
            {
                return base.RealtimeSettings;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("RealtimeSettings cannot be null");
                }

                if (_receiverConfiguration != null && object.Equals(value, _receiverConfiguration.RealtimeSettings))
                {
                    return;
                }

                if (_receiverConfiguration == null)
                {
                    _receiverConfiguration = new ReceiverConfiguration();
                }

                _receiverConfiguration.RealtimeSettings = value;

                if (_receiver != null && !this.Disposed)
                {
                    _receiver.Configure((IGNSSSendData)_receiverConfiguration);
                }
            }
        }

        #endregion

        #region Management

        /// <summary>
        /// Folder for replay files; null or empty puts them in the current directory, and a missing
        /// folder is created when the file is opened.
        /// </summary>
        public string LoggingFolder
        {
            get;
            set;
        }

        /// <summary>
        /// Read on every received buffer, so turning it off closes the open replay file at the next
        /// buffer.
        /// </summary>
        public bool EnableReplayLogging
        {
            get;
            set;
        }

        /// <summary>
        /// Set by Dispose before any cleanup, so the configuration setters stop sending to the
        /// receiver.
        /// </summary>
        public bool Disposed
        {
            get;
            private set;
        }

        /// <summary>
        /// Runs queued disconnect and connect-failed handlers in turn, so session teardown and
        /// publishing happen in queue order.
        /// </summary>
        private WorkQueue WorkQueue
        {
            get;
            set;
        }

        #endregion

        #region IGNSSEngine implementation

        /// <summary>
        /// Authorization is checked before any argument, so an unauthorized caller gets
        /// AuthorizationException even with valid protocols.
        /// </summary>
        public GNSSEngine(GNSSProtocolCollection gnssProtocols)
        {

            if (!AuthorizationManager.IsAuthorized)
            {
                throw new AuthorizationException();
            }

            if (gnssProtocols == null)
            {
                throw new ArgumentNullException("Collection of IGNSSProtocol objects cannot be null.");
            }

            if (gnssProtocols.Count == 0)
            {
                throw new ArgumentException("Collection of IGNSSProtocol objects cannot be empty.");
            }

            // The collection object itself is kept, so DoConnection sees it as it stands at
            // detection time.
            this.WorkQueue = new WorkQueue();

            // Populate the list of available protocols
            _gnssProtocols = gnssProtocols;

            this.Disposed = false;
        }        
        
        public void Connect(IConnection connection)
        {
            // Replay files opened before the receiver reports its device ID are named with
            // "Replay".
            _gnssReplayDeviceID = "Replay";
            _gnssReplayFilenameFormat = null;

            // Check is there already connected
            if (_connection != null)
            {
                throw new ArgumentException("GNSSEngine is already connected.");
            }

            // _connection stays set from here until CloseReceiver or ResetState clears it, so a
            // second Connect during detection or a live session throws.
            if (connection == null)
            {
                throw new ArgumentNullException("The 'connection' parameter is null.");
            }

            DeviceDetector deviceDetector = null;
            // Waiting for the queue lets a pending disconnect from an earlier session finish
            // before ResetState and ResetStatus clear the shared fields.
            try
            {
                // Make sure all other work has completed
                this.WorkQueue.WaitUntilEmpty();

                // Make sure the status is reset
                this.ResetState();
                this.ResetStatus();

                // Connect to the public data events
                connection.DataBufferReceived += OnDataBufferReceived;

                // Create the device detector
                deviceDetector = new DeviceDetector();

                // Each protocol adds one recogniser, so a device is detected only if some
                // installed protocol recognises its data.
                foreach (IGNSSProtocol protocol in _gnssProtocols)
                {
                    deviceDetector.InstallRecogniser(protocol.CreateRecogniser());
                }

                // Detection timeout shares the receiver timeout handler; IsConnected is still
                // false, so it is reported as a ConnectFailed with TimeoutOccurred.
                deviceDetector.TimeoutOccurred += OnReceiverTimeoutOccurred;
                deviceDetector.DetectionCompleted += OnDeviceDetectionCompleted;

                // Indicate that another connect is in progress
                _deviceDetector = deviceDetector;

                // Record the connection
                _connection = connection;

                // Run the device detector
                _deviceDetector.Start(connection);
            }
            catch (Exception exception)
            {
                // Undoes the subscriptions made here, then ResetState disposes the detector and
                // clears _connection so Connect can be tried again before rethrowing.
                Log.Instance<GNSSEngine>(this).Error(exception.Message, exception);

                if (deviceDetector != null)
                {
                    deviceDetector.DetectionCompleted -= OnDeviceDetectionCompleted;
                    deviceDetector.TimeoutOccurred -= OnReceiverTimeoutOccurred;
                }
                connection.DataBufferReceived -= OnDataBufferReceived;

                this.ResetState();

                throw;
            }
        }

        // Passes an option key to the receiver
        public void InstallOption(string optionKey)
        {
            // IsConnected is set only in OnReceiverInitialised, so until then the key waits in
            // _installOption, which DoConnection applies after opening the receiver and
            // ResetStatus clears.
            if (!IsConnected)
            {
                // Store the option key for installation on the next receiver connect
                _installOption = new InstallOption(optionKey);
                return;
            }

            // Clear any previously saved install options.
            _installOption = null;

            // Send install option now
            _receiver.Configure(new InstallOption(optionKey));
            return;
        }

        // Send a reset command to the receiver
        public void Reset()
        {
            this.Reset(true);
        }

        // Send a reset command to the receiver
        public void Reset(bool withDisconnect)
        {
            // Reset blocks the caller until the receiver signals the wait event, with no timeout,
            // and then optionally ends the session.
            if (!this.IsConnected)
            {
                // Receiver is not launched or detected
                return;
            }

            EventWaitHandle waitEvent = new ManualResetEvent(false);
            _receiver.Request(new GNSSRequest(GNSSRequestID.ResetReceiver, waitEvent));
            waitEvent.WaitOne();
            waitEvent.Close();
            waitEvent = null;

            // With withDisconnect false the session is left open after the reset completes.
            if (withDisconnect)
            {
                this.WorkQueue.Enqueue<DisconnectedReason>(this.OnFinalDisconnect, DisconnectedReason.ReceiverReset);
            }
        }

        // Send a power down command to the receiver
        public void PowerDown()
        {
            if (!IsConnected)
            {
                // Receiver is not launched or detected
                return;
            }

            // Like Reset, this blocks until the receiver signals, but it always queues a
            // disconnect with ReceiverPowerDown.
            EventWaitHandle waitEvent = new ManualResetEvent(false);
            _receiver.Request(new GNSSRequest(GNSSRequestID.PowerDown, waitEvent));
            waitEvent.WaitOne();
            waitEvent.Close();
            waitEvent = null;

            // Now finish of work so client can see closed event
            this.WorkQueue.Enqueue<DisconnectedReason>(this.OnFinalDisconnect, DisconnectedReason.ReceiverPowerDown);
        }

        // Update the NMEA output settings
        public void ApplyNMEAOutputSettings(INMEAOutputSettings settings)
        {
            // Runs on a thread-pool thread because applying to the primary GNSS port waits for the
            // receiver, and the caller is not blocked.
            ThreadPool.QueueUserWorkItem(delegate (object o) { this.OnApplyNMEAOutputSettings(settings); });
        }

        // disconnect
        public void Disconnect()
        {
            // Queued so any earlier queued work runs first; OnDisconnected then closes the
            // receiver before the base class publishes.
            this.WorkQueue.Enqueue<DisconnectedReason>(this.OnFinalDisconnect, DisconnectedReason.Normal);
        }

        #endregion

        #region IDisposable implementation

        public void Dispose()
        {
            // Dispose(true) waits for the work queue, closes the replay file and releases the
            // detector, receiver and correction engine.
            this.Disposed = true;

            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Status reset

        protected override void ResetStatus()
        {
            // Restores the default close cause and discards a pending install option, so state
            // from an earlier session is not reused.
            _receiverCloseCause = DisconnectedReason.TimeoutOccurred;

            _installOption = null;

            base.ResetStatus();
        }

        #endregion

        #region Connection state overrides

        protected override void OnDisconnected(DisconnectedReason reason)
        {
            // The receiver is closed before the base class handles the disconnect, so _receiver
            // and _connection are already cleared by then.
            CloseReceiver();

            base.OnDisconnected(reason);
        }

        #endregion

        #region Connection event handlers

        private void OnDataBufferReceived(byte[] data)
        {
            // Called for every buffer from the connection, including detection traffic, because
            // Connect subscribes before starting the detector.
            if (!this.EnableReplayLogging)
            {
                // Close any open file
                if (_gnssReplayFileWriter != null)
                {
                    this.CloseGNSSReplayFile();
                }
                return;
            }

            // Open the replay log file if required
            this.OpenGNSSReplayFile();

            // Write the data from the of the connection into the replay log file
            var gnssReplayFileWriter = _gnssReplayFileWriter;
            // A local copy is used so a close on another thread that nulls the field between the
            // check and the write cannot cause a null dereference.
            if (gnssReplayFileWriter != null)
            {
                gnssReplayFileWriter.Write(data);
            }
        }

        #endregion
        
        #region General event handlers

        /// <summary>
        /// Ignores ports without NMEA support, and applies nothing unless an open receiver and a
        /// connection both exist.
        /// </summary>
        private void OnApplyNMEAOutputSettings(INMEAOutputSettings settings)
        {
            // Make sure the settings being updated apply to this port
            if ((settings.Port.PortCapabilities & PortCapabilities.SupportsNMEA) != PortCapabilities.SupportsNMEA)
            {
                return;
            }

            // Only perform apply if the receiver is valid and open
            var receiver = _receiver;
            if (receiver == null || !receiver.IsOpen)
            {
                return;
            }

            // Check that receiver is connected before performing the apply
            if (_connection == null)
            {
                return;
            }

            // A fresh wait event lets the receiver signal when this apply has finished.
            settings.WaitEvent = new ManualResetEvent(false);

            receiver.Configure(settings);

            // Check is this is the required port
            if ((settings.Port.PortCapabilities & PortCapabilities.PrimaryGNSS) == PortCapabilities.PrimaryGNSS)
            {
                // Only the primary GNSS port waits, and applying there ends the session with
                // NMEAOutputApplied; other ports return at once and stay connected.
                settings.WaitEvent.WaitOne();

                this.WorkQueue.Enqueue<DisconnectedReason>(this.OnFinalDisconnect, DisconnectedReason.NMEAOutputApplied);
            }
        }

        private void OnFinalDisconnect(DisconnectedReason disconnectReason)
        {
            // Stores the reason as the close cause that OnReceiverClosed reports before the
            // disconnect proceeds.
            _receiverCloseCause = disconnectReason;

            OnDisconnected(disconnectReason);
        }

        private void OnFinalConnectFailed(ConnectFailedReason reason)
        {
            // CloseReceiver also runs ResetState, so the failure is published with no connection,
            // detector or receiver left.
            CloseReceiver();

            Log.Instance<GNSSEngine>(this).Error("Connection failed.");

            this.PublishConnectFailed(reason);
        }

        private void OnDeviceDetectionCompleted(DeviceDetectionResult result, IDeviceInfo deviceInfo)
        {
            // Verify we have not been disconnected
            var connection = _connection;
            // A null connection means a disconnect or failure has already torn the session down,
            // so a late detection result is dropped.
            if (connection == null)
            {
                // Just stop
                return;
            }

            // Both outcomes continue on a thread-pool thread, not on the thread that raised this
            // event, and each begins by closing the detector that raised it.
            if (result == DeviceDetectionResult.Detected)
            {
                ThreadPool.QueueUserWorkItem(delegate (object o) { this.OnDetected(deviceInfo); });
            }
            else
            {
                ThreadPool.QueueUserWorkItem(delegate (object o) { this.OnNotDetected(); });
            }
        }

        private void OnDetected(IDeviceInfo deviceInfo)
        {
            this.DoConnection(deviceInfo);
        }

        private void OnNotDetected()
        {
            // OK stop the detection
            CloseDetector();

            // Normally this implies that the connection has failed
            ConnectionFailed();
        }

        // Triggered when Closed event raised
        private void OnReceiverClosed()
        {
            Log.Instance<GNSSEngine>(this).Debug("GNSSEngine closed.");

            // A close after initialisation is a disconnect with the stored cause; a close before
            // it, such as a failed Open in DoConnection, counts as a failed connect.
            if (this.IsConnected)
            {
                this.WorkQueue.Enqueue<DisconnectedReason>(this.OnFinalDisconnect, _receiverCloseCause);
            }
            else
            {
                ConnectionFailed();
            }
        }

        // Triggered when TimeoutOccurred event raised
        private void OnReceiverTimeoutOccurred()
        {
            Log.Instance<GNSSEngine>(this).Debug("GNSSEngine Timeout occurred.");

            // Serves both the detector and the receiver; before initialisation any timeout is a
            // connect failure with reason TimeoutOccurred.
            if (this.IsConnected)
            {
                this.WorkQueue.Enqueue<DisconnectedReason>(this.OnFinalDisconnect, DisconnectedReason.TimeoutOccurred);
            }
            else
            {
                this.OnConnectFailed(ConnectFailedReason.TimeoutOccurred);
            }
        }

        private void OnReceiverInitialised(IReceiverInfo receiverInfo, IReceiverCapabilities capabilities)
        {
            // This is the only place that sets IsConnected to true, so Reset, PowerDown and
            // InstallOption act on the receiver only after this point.
            this.IsConnected = true;

            this.ReceiverInfo = receiverInfo;
            this.ReceiverCapabilities = capabilities ;

            // From here on, replay files opened or closed use the receiver's own device ID in
            // place of "Replay".
            _gnssReplayDeviceID = receiverInfo.DeviceID;

            // Call on the connected event
            this.PublishConnected(this.ReceiverInfo, this.ReceiverCapabilities);
        }

        #endregion

        #region Connect

        private void CloseDetector()
        {
            // The handlers are removed before Close so events raised while closing are not
            // handled, and the field is cleared before Dispose.
            var deviceDetector = _deviceDetector;
            if (deviceDetector == null)
            {
                return;
            }

            deviceDetector.DetectionCompleted -= OnDeviceDetectionCompleted;
            deviceDetector.TimeoutOccurred -= OnReceiverTimeoutOccurred;
            deviceDetector.Close();
            _deviceDetector = null;

            deviceDetector.Dispose();
            deviceDetector = null;
        }

        #endregion

        #region Internal

        private void CloseReceiver()
        {
            // The connection field is cleared first, so OnDeviceDetectionCompleted and
            // OnApplyNMEAOutputSettings see no connection from here on.
            IConnection connection = _connection;

            _connection = null;

            if (connection != null)
            {
                connection.DataBufferReceived -= OnDataBufferReceived;
            }

            // Closing the replay file here renames it using the device ID known at this point.
            if (_gnssReplayFileWriter != null)
            {
                CloseGNSSReplayFile();
            }

            IGNSSReceiver receiver = _receiver;

            _receiver = null;

            if (receiver != null)
            {
                // Every handler is removed before Close, so a Closed or timeout event raised while
                // closing does not queue another disconnect or failure.
                receiver.RTXSubscriptionStatusReceived -= OnRTXSubscriptionStatusReceived;
                receiver.ITRFEpochStatusReceived -= OnITRFEpochStatusReceived;
                receiver.SBASStatusReceived -= OnSBASStatusReceived;
                receiver.OmniSTARStatusReceived -= OnOmniSTARStatusReceived;
                receiver.InternetStatusReceived -= OnInternetStatusReceived;
                receiver.RTCStatusReceived -= OnRTCStatusReceived;
                receiver.PositionSolutionReceived -= OnPositionSolutionReceived;
                receiver.TrackingStateReceived -= OnTrackingStateReceived;
                receiver.WeekTimeReceived -= OnWeekTimeReceived;
                receiver.HardwareStatusReceived -= OnHardwareStatusReceived;

                receiver.Initialised -= OnReceiverInitialised;
                receiver.InitialiseFailed -= ConnectionFailed;
                receiver.Closed -= this.OnReceiverClosed;
                receiver.TimeoutOccurred -= this.OnReceiverTimeoutOccurred;

                receiver.Close();
                receiver.Dispose();

                receiver = null;
            }

            // ResetState disposes the correction engine and any leftover detector, empties the
            // work queue and sets IsConnected to false.
            this.ResetState();
        }

        private void ResetState()
        {
            // Each field is copied to a local and nulled before disposal, so other paths reading
            // the field see null rather than a disposed object; the work queue is then emptied of
            // pending work.
            DeviceDetector deviceDetector = _deviceDetector;

            _deviceDetector = null;

            if (deviceDetector != null)
            {
                deviceDetector.Dispose();
                deviceDetector = null;
            }

            IGNSSReceiver receiver = _receiver;

            _receiver = null;

            if (receiver != null)
            {
                receiver.Dispose();
                receiver = null;
            }

            InternetCorrectionEngine internetCorrectionEngine = _internetCorrectionEngine;
            _internetCorrectionEngine = null;
            if (internetCorrectionEngine != null)
            {
                internetCorrectionEngine.Dispose();
                internetCorrectionEngine = null;
            }

            // Stop any timer event operation, as we will either disconnect or start again.
            this.WorkQueue.Empty();

            // Get rid of the connection
            _connection = null;
            // From here, InstallOption stores keys rather than sending them, and Reset and
            // PowerDown return without doing anything.
            this.IsConnected = false;
        }

        private void DoConnection(IDeviceInfo deviceInfo)
        {
            // Closes the detector and builds a receiver for the detected device's protocol;
            // opening it starts initialisation, which is reported later through Initialised or
            // InitialiseFailed.
            IGNSSReceiver receiver = null;
            try
            {
                // Stop the device detector
                CloseDetector();

                var factories = _gnssProtocols;
                // Reaching the throw lands in the catch below, where a null receiver leads to a
                // FailedToConnect report.
                if ((factories == null) || (factories.Count == 0))
                {
                    throw new InvalidOperationException("GNSS protocol factories have not been installed.");
                }

                // Protocol IDs are compared with the device's protocol while ignoring case, so
                // "abc" matches "ABC".
                foreach (IGNSSProtocol protocol in factories)
                {
                    // Find the protocol that matches the device and create a receiver with that protocol and with external
                    // networked corrections support.
                    if (string.Compare(protocol.ID, deviceInfo.Protocol, true) == 0)
                    {
                        // The receiver gets its own correction engine with a network connection
                        // factory, and the engine is kept so ResetState can dispose it.
                        InternetCorrectionEngine internetCorrectionEngine = null;

                        internetCorrectionEngine = new InternetCorrectionEngine(new NetworkConnectionFactory());

                        receiver = protocol.CreateReceiver(internetCorrectionEngine);

                        _internetCorrectionEngine = internetCorrectionEngine;
                    }
                }
                
                // Handlers are attached and _receiver is set before Open, so events raised while
                // opening are handled and CloseReceiver can find the receiver.
                if (receiver != null)
                {
                    receiver.TimeoutOccurred += OnReceiverTimeoutOccurred;
                    receiver.Closed += OnReceiverClosed;
                    receiver.Initialised += OnReceiverInitialised;
                    receiver.InitialiseFailed += ConnectionFailed;
                    receiver.HardwareStatusReceived += OnHardwareStatusReceived;
                    receiver.WeekTimeReceived += OnWeekTimeReceived;
                    receiver.TrackingStateReceived += OnTrackingStateReceived;
                    receiver.PositionSolutionReceived += OnPositionSolutionReceived;
                    receiver.RTCStatusReceived += OnRTCStatusReceived;
                    receiver.InternetStatusReceived += OnInternetStatusReceived;
                    receiver.OmniSTARStatusReceived += OnOmniSTARStatusReceived;
                    receiver.SBASStatusReceived += OnSBASStatusReceived;
                    receiver.ITRFEpochStatusReceived += OnITRFEpochStatusReceived;
                    receiver.RTXSubscriptionStatusReceived += OnRTXSubscriptionStatusReceived;

                    // The install option is applied before the configuration, and only after Open
                    // has been called on the connection.
                    _receiver = receiver;
                    _receiver.Open(_connection);

                    // Check to see if an install option has been stored due to receiver not being connected earlier.
                    if (_installOption != null)
                    {
                        _receiver.Configure(_installOption);
                        _installOption = null;
                    }

                    // Check to if the receiver configuration to apply
                    if (_receiverConfiguration != null)
                    {
                        _receiver.Configure((IGNSSSendData)_receiverConfiguration);
                    }
                }
            }
            catch (Exception exception)
            {
                // Failures here are logged and reported through ConnectFailed; the detector is
                // already closed. A receiver whose Open failed has closed itself and reported it
                // through OnReceiverClosed.
                Log.Instance<GNSSEngine>(this).Error(exception.Message, exception);

                // A null receiver means the failure came before a receiver was built; an open
                // receiver means a later step failed.
                if (receiver == null || receiver.IsOpen)
                {
                    ConnectionFailed();
                }
            }
        }

        private void ConnectionFailed()
        {
            // Generic failure path, also used as the receiver's InitialiseFailed handler; it is
            // queued so it runs in order with disconnects.
            this.WorkQueue.Enqueue<ConnectFailedReason>(this.OnFinalConnectFailed, ConnectFailedReason.FailedToConnect);
        }

        /// <summary>
        /// Queues the same final handler as ConnectionFailed but keeps the caller's reason, such as
        /// TimeoutOccurred.
        /// </summary>
        private void OnConnectFailed(ConnectFailedReason reason)
        {
            this.WorkQueue.Enqueue<ConnectFailedReason>(this.OnFinalConnectFailed, reason);
        }
        #endregion

        #region Event Publishers

        /// <summary>
        /// Invoked only from the work queue, after the receiver and state have been reset.
        /// </summary>
        private void PublishConnectFailed(ConnectFailedReason reason)
        {
            this.ConnectFailed.Publish(reason);
        }


        #endregion

        #region GNSS Replay Log Helpers

        private void OpenGNSSReplayFile()
        {
            // Opens the file once per session; later buffers reuse it until CloseGNSSReplayFile
            // clears the field.
            if (_gnssReplayFileWriter != null)
            {
                return;
            }

            try
            {
                // A null folder becomes empty, so Path.Combine returns just the file name and the
                // file is created in the current directory.
                string loggingFolder = LoggingFolder ?? String.Empty;
                if (!String.IsNullOrEmpty(loggingFolder) && !global::System.IO.Directory.Exists(loggingFolder))
                {
                    global::System.IO.Directory.CreateDirectory(loggingFolder);
                }

                // With folder "logs", the format becomes logs\{0}.<14-digit local time>.gnss, and
                // with ID "Replay" the file is logs\Replay.<same digits>.gnss.
                string filenameFormat = "{0}." + DateTime.Now.ToString("yyyyMMddHHmmss") + ".gnss";
                filenameFormat = Path.Combine(loggingFolder, filenameFormat.Replace(':', '-'));
                _gnssReplayFilenameFormat = filenameFormat;

                string filename = String.Format(filenameFormat, _gnssReplayDeviceID);
                GNSSReplayFileWriter gnssReplayFileWriter = new GNSSReplayFileWriter(filename);
                _gnssReplayFileWriter = gnssReplayFileWriter;
                // Any failure is logged and leaves the field null, so the next buffer tries to
                // open the file again.
                this.LoggingStarted.Publish(filename);
            }
            catch (Exception exception)
            {
                Log.Instance<GNSSEngine>(this).Error(exception.Message, exception);
            }
        }

        /// <summary>
        /// Closes and disposes the writer, then moves the file from the name built with "Replay" to
        /// the name built with the device ID captured here.
        /// </summary>
        private void CloseGNSSReplayFile()
        {
            try
            {
                // All three fields are cleared before use, so a buffer arriving meanwhile starts a
                // new file rather than writing to this one.
                var gnssReplayFileWriter = _gnssReplayFileWriter;
                _gnssReplayFileWriter = null;

                var gnssReplayFilenameFormat = _gnssReplayFilenameFormat;
                _gnssReplayFilenameFormat = null;

                var gnssReplayDeviceID = _gnssReplayDeviceID;
                _gnssReplayDeviceID = null;

                if (gnssReplayFileWriter != null)
                {
                    gnssReplayFileWriter.Close();
                    gnssReplayFileWriter.Dispose();
                    gnssReplayFileWriter = null;

                    // The rename is skipped when no format was stored or the device ID is null or
                    // empty.
                    if (!String.IsNullOrEmpty(gnssReplayFilenameFormat) && !String.IsNullOrEmpty(gnssReplayDeviceID))
                    {
                        // A failed move is only logged, and LoggingStopped still reports both
                        // names.
                        String currentFilename = String.Format(gnssReplayFilenameFormat, "Replay");
                        String newFilename = String.Format(gnssReplayFilenameFormat, gnssReplayDeviceID);
                        try
                        {
                            File.Move(currentFilename, newFilename);
                        }
                        catch (Exception exception)
                        {
                            Log.Instance<GNSSEngine>(this).Error(exception.Message, exception);
                        }

                        this.LoggingStopped.Publish(currentFilename, newFilename);
                    }
                }
            }
            catch (Exception exception)
            {
                Log.Instance<GNSSEngine>(this).Error(exception.Message, exception);
            }
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Only Dispose calls this, and it always passes true.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            // Ensure all work is done
            this.WorkQueue.WaitUntilEmpty();

            // The work queue has been drained before the replay file is closed and the receiver,
            // detector and correction engine are disposed.
            this.CloseGNSSReplayFile();

            this.ResetState();
        }

        #endregion
    }
}
