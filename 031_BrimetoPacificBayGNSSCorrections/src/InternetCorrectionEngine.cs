/*
 * Keeps one internet correction stream for a GNSS receiver and republishes what it receives. A
 * configure call builds a Settings bundle and hands it to a serial work queue, which disposes the
 * previous connection and marks the engine as waiting for a position. The next usable position
 * then queues Connect, which opens a direct stream, an NTRIP mount point, or an RTX source-table
 * lookup followed by a mount request, and blocks up to ten seconds for the asynchronous request
 * callbacks. Once connected, incoming bytes are forwarded through DataBufferReceived together with
 * a Status snapshot, and positions are sent back as NMEA when the source needs them. Dropped or
 * idle connections go through Disconnect and a one-shot 60-second timer, which rearms the wait for
 * a position instead of connecting directly.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;
using Brimeto.PacificBay.Connections.Core;
using Brimeto.PacificBay.Connections.Network;
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.GNSS.Core.CorrectionEngine;
using Brimeto.PacificBay.GNSS.Core.Data;
using Brimeto.PacificBay.GNSS.Core.Data.Epoch;
using Brimeto.Logging;

namespace Brimeto.PacificBay.GNSS.Corrections
{
    /// <summary>
    /// Configure, Reconnect, the end-of-connection handler and the internet-state handler
    /// re-enqueue themselves when called off _workQueue's thread, so those changes run in order on
    /// one thread. OnPositionSolutionReceived, the request callbacks and the data handlers do not
    /// do this. They read and write the same fields from whatever thread raises them.
    /// </summary>
    public class InternetCorrectionEngine : ICorrectionEngine, IDisposable
    {
        /// <summary>
        /// Immutable snapshot raised through StatusReceived. PublishStatus fills BytesReceived and
        /// TimeConnected, in whole seconds, only while connected with a running stopwatch, and
        /// leaves both at zero otherwise.
        /// </summary>
        public class Status
        {
            public InternetServerType Server { get; private set; }
            public bool IsConnected { get; private set; }
            public InternetConnectionError ConnectionError { get; private set; }
            public long BytesReceived { get; private set; }
            public long TimeConnected { get; private set; }

            public Status(InternetServerType server, bool isConnected, InternetConnectionError connectionError, long bytesReceived, long timeConnected)
            {
                Server = server;
                IsConnected = isConnected;
                ConnectionError = connectionError;
                BytesReceived = bytesReceived;
                TimeConnected = timeConnected;
            }
        }

        /// <summary>
        /// Bundles everything one configuration needs and owns its connection: disposing it closes
        /// and disconnects that connection. Configure replaces the whole object rather than editing
        /// it, while Connect and Disconnect reuse the same connection object across reconnects.
        /// </summary>
        private class Settings : IDisposable
        {
            public InternetServerType Server { get; set; }
            public INetworkConnection Connection { get; set; }
            public SourceBaseType SourceBase { get; set; }
            public NTRIPSourceTableEntry NTRIPSourceEntry { get; set; }
            public string Username { get; set; }
            public string Password { get; set; }

            /// <summary>
            /// Used by ConfigureNone. There is no connection, and OnPositionSolutionReceived
            /// returns early for a None server, so no connect is ever queued for these settings.
            /// </summary>
            public Settings(InternetServerType server)
                : this(null, server, SourceBaseType.Auto, null, null, null)
            {
            }

            /// <summary>
            /// The RTX form always creates a source entry, so OnRTXSourceTableReceived has a mount
            /// point to search for. A null or empty mount point becomes the default RTX one, and no
            /// credentials are stored.
            /// </summary>
            public Settings(INetworkConnection connection, string mountPoint)
            {
                Server = InternetServerType.RTX;
                Connection = connection;
                SourceBase = SourceBaseType.Auto;
                NTRIPSourceEntry = new NTRIPSourceTableEntry();
                // Example: ConfigureRTX("") stores the default mount point, and
                // ConfigureRTX("ABC") stores "ABC".
                NTRIPSourceEntry.MountPoint = (string.IsNullOrEmpty(mountPoint)) ? DEFAULT_RTX_SERVER_MOUNTPOINT : mountPoint;
                Username = null;
                Password = null;
            }

            public Settings(INetworkConnection connection, InternetServerType server)
                : this(connection, server, SourceBaseType.Auto, null, null, null)
            {
            }

            public Settings(INetworkConnection connection, InternetServerType server, SourceBaseType sourceBase)
                : this(connection, server, sourceBase, null, null, null)
            {
            }

            /// <summary>
            /// The source entry may be null here. NTRIPConnect then reports InvalidSettings and
            /// blocks reconnecting until the engine is configured again.
            /// </summary>
            public Settings(INetworkConnection connection, InternetServerType server, SourceBaseType sourceBase,
                NTRIPSourceTableEntry ntripSourceEntry, string userName, string password)
            {
                Server = server;
                Connection = connection;
                SourceBase = sourceBase;
                NTRIPSourceEntry = ntripSourceEntry;
                Username = userName;
                Password = password;
            }

            /// <summary>
            /// Clears Connection before closing it, so IsConnected reads false during teardown and
            /// a second Dispose finds nothing left to close.
            /// </summary>
            public void Dispose()
            {
                var connection = Connection;
                Connection = null;
                if (connection != null)
                {
                    connection.Close();
                    connection.Disconnect();
                    connection = null;
                }
            }
        }

        private const string DEFAULT_RTX_SERVER_MOUNTPOINT = "RTXIP";
        /// <summary>
        /// Upper bound on how long NTRIPConnect and RTXConnect hold the work-queue thread while
        /// waiting for _waitingForConnection. For RTX the wait covers both the source-table stage
        /// and the mount stage.
        /// </summary>
        private const int _waitTimeoutIntervalMS = 10 * 1000;
        /// <summary>
        /// StartReconnectTimer uses this as a one-shot delay and logs it divided by 1000, i.e. as
        /// 60 seconds.
        /// </summary>
        private const int _reconnectIntervalMS = 60 * 1000; // 60 second reconnect interval

        /// <summary>
        /// ConfigureNTRIP rejects any URI whose host matches this one, so RTX can only be reached
        /// through ConfigureRTX and its default-mount handling.
        /// </summary>
        private static Uri RTX_SERVER_URI = new Uri("http://rtx-server.example:2101");
        private IWorkQueue _workQueue = null;
        private Settings _settings = null;
        /// <summary>
        /// The mount request currently in flight. It is kept in a field so the completion handler
        /// and Dispose can detach from it.
        /// </summary>
        private NTRIPSourceConnectionRequest _ntripSourceConnectionRequest = null;
        private NTRIPSourceTableRequest _ntripSourceTableRequest = null;
        /// <summary>
        /// Created when a connection is established and stopped and cleared in Disconnect.
        /// PublishStatus reports its elapsed time.
        /// </summary>
        private Stopwatch _timeConnected = null;
        /// <summary>
        /// Summed per received buffer and reset to zero on every Disconnect, so it counts bytes for
        /// the current connection only.
        /// </summary>
        private long _bytesReceived;
        private IInternetState _internetState = null;
        /// <summary>
        /// Last usable position after the HDOP cap. It stands in when later positions have no 2D or
        /// 3D solution.
        /// </summary>
        private IPositionSolution _positionSolution = null;
        /// <summary>
        /// The position captured when a connect starts. The asynchronous source-connection callback
        /// sends it as the first NMEA message, because it has no position argument of its own.
        /// </summary>
        private IPositionSolution _ntripPositionSolution = null;        
        /// <summary>
        /// Set by Configure, Reconnect and a re-established internet state. It is cleared by
        /// Disconnect and when a position queues Connect, so at most one connect is queued per
        /// arming.
        /// </summary>
        bool _waitingForPositionToConnect = false;
        /// <summary>
        /// A manual-reset event, created on first use and reset at the start of each attempt. Every
        /// success or failure path in the callbacks sets it, so the connecting thread can resume
        /// before the ten-second limit.
        /// </summary>
        global::System.Threading.EventWaitHandle _waitingForConnection; // used to wait for connection within connecting threads
        /// <summary>
        /// One-shot timer. At most one exists, because StartReconnectTimer disposes any previous
        /// timer first.
        /// </summary>
        Timer _reconnectTimer;
        /// <summary>
        /// Set when the settings cannot work as given, such as a missing NTRIP source entry.
        /// Reconnect does nothing while it is true, and only Configure clears it.
        /// </summary>
        bool _errorRequiresReconfigure = false;
        /// <summary>
        /// Limits the WaitingForPosition status to one report per configuration. It is reset in
        /// Configure.
        /// </summary>
        bool _publishedWaitForPositions;

        /// <summary>
        /// Throttles uploads. While it is null, every position is sent. The first position whose
        /// augmentation is not Uncorrected starts it, and from then on a position goes out only
        /// after more than 10000 ms, with the stopwatch restarted after each send.
        /// </summary>
        private Stopwatch _sendPositionTimer;

        /// <summary>
        /// Raw correction bytes from the active connection, forwarded unchanged in the order the
        /// connection delivers them.
        /// </summary>
        public event ProtectedEventHandler<byte[]> DataBufferReceived;
        public event ProtectedEventHandler<Status> StatusReceived;

        #region Properties
        /// <summary>
        /// The setter moves the StateChanged subscription from the old state object to the new one,
        /// so only one is observed. While no state object has been set, the connect methods skip
        /// the network-availability check.
        /// </summary>
        public IInternetState InternetState
        {
            get
            {
                return _internetState;
            }
            set
            {
                if (_internetState != null)
                {
                    _internetState.StateChanged -= OnInternetStateChanged;
                }
                if (value == null)
                {
                    return;
                }
                _internetState = value;
                _internetState.StateChanged += OnInternetStateChanged;
            }
        }

        /// <summary>
        /// True only when the engine is not disposed, settings exist, they hold a connection, and
        /// that connection reports IsOpen. The local copy keeps the check consistent if _settings
        /// is replaced on another thread while it runs.
        /// </summary>
        private bool IsConnected
        {
            get
            {
                var settings = _settings;
                if (settings == null) return false;
                var connection = settings.Connection;
                return !(IsDisposed || connection == null || !connection.IsOpen);
            }
        }

        private bool IsDisposed { get; set; }
        /// <summary>
        /// DetermineShouldSendPositions decides this during a connect, and Configure and Disconnect
        /// reset it to false. SendPosition silently does nothing while it is false.
        /// </summary>
        private bool ShouldSendPositions { get; set; }
        private INetworkConnectionFactory ConnectionFactory { get; set; }
        #endregion

        #region Constructor
        public InternetCorrectionEngine(INetworkConnectionFactory connectionFactory)
        {
            // Nothing connects here. A configure call and then a usable position are both needed
            // before the first connection attempt.
            ConnectionFactory = connectionFactory;
            IsDisposed = false;
            ShouldSendPositions = false;
            _settings = null;            
            // The queue name is built from the runtime type, for example "InternetCorrectionEngine
            // WorkQueue".
            _workQueue = new WorkQueue(string.Format("{0} WorkQueue", GetType().Name));
        }
        #endregion

        #region Public Interface
        public void ConfigureNone()
        {
            // Tears down any current connection through Configure. Because the server is None,
            // later positions are ignored and no connect is queued.
            Configure(new Settings(InternetServerType.None));
        }
        public void ConfigureDirect(Uri connectionUri, SourceBaseType sourceBase)
        {
            // The connection object is created here on the caller's thread, while opening it waits
            // for the first usable position.
            if (connectionUri == null) throw new ArgumentNullException();
            Configure(new Settings(ConnectionFactory.CreateSpecific(connectionUri), InternetServerType.Direct, sourceBase));
        }
        public void ConfigureNTRIP(Uri connectionUri, SourceBaseType sourceBase, NTRIPSourceTableEntry ntripSourceEntry, string userName, string password)
        {
            if (connectionUri == null) throw new ArgumentNullException();
            // The host comparison ignores case, scheme and port, so the RTX host given with any
            // other port is still refused.
            if (string.Compare(connectionUri.DnsSafeHost, RTX_SERVER_URI.DnsSafeHost, true) == 0)
            {
                throw new InvalidOperationException(@"Cannot be configured to use RTX server, use ConfigureRTX() instead.");
            }
            Configure(new Settings(ConnectionFactory.CreateSpecific(connectionUri), InternetServerType.NTRIP, sourceBase, ntripSourceEntry, userName, password));
        }
        public void ConfigureRTX()
        {
            // Uses the fixed RTX server and its default mount point. The source entry is looked up
            // in the server's table at connect time.
            Configure(new Settings(ConnectionFactory.CreateSpecific(RTX_SERVER_URI), DEFAULT_RTX_SERVER_MOUNTPOINT));
        }
        public void ConfigureRTX(string mountPoint)
        {
            Configure(new Settings(ConnectionFactory.CreateSpecific(RTX_SERVER_URI), mountPoint));
        }

        /// <summary>
        /// Entry point for receiver positions, running on the caller's thread. It picks the
        /// position to use, queues the first connect after arming, and afterwards throttles uploads
        /// on an open connection.
        /// </summary>
        public void OnPositionSolutionReceived(IPositionSolution positionSolution)
        {
            Log.Instance<InternetCorrectionEngine>(this).TraceFormat("[Corrections Engine] OnPositionSolutionReceived entered. data: {0}", positionSolution);

            // Positions are dropped once disposed or while no server is configured.
            if (IsDisposed) return;
            if (_settings == null || _settings.Server == InternetServerType.None)
            {
                return;
            }

            // Only fixes with a current 3D or 2D position count as a new position. Any other mode
            // falls back to the last good position, if there is one, so the caster keeps getting a
            // position while the fix is degraded.
            bool hasPosition = positionSolution.SolutionMode == PositionSolutionModeType.LatLonAlt ||
                               positionSolution.SolutionMode == PositionSolutionModeType.LatLon;

            if (!hasPosition)
            {
                if (_positionSolution != null)
                {
                    // The stored position is reused with the new time only when the week matches
                    // and the time of week has advanced. Example: stored week 2200 at 100000 ms
                    // and a degraded position at week 2200, 101000 ms give the stored position
                    // stamped 101000 ms.
                    if ((positionSolution.WeekTime != null) &&
                        (positionSolution.WeekTime.Week == _positionSolution.WeekTime.Week) &&
                        (positionSolution.WeekTime.TimeOfWeekMS > _positionSolution.WeekTime.TimeOfWeekMS))
                    {
                        // Receiver position has a valid GPS time and advanced...use new GPS time
                        var gpsTime = positionSolution.WeekTime;
                        // Both variables now refer to the stored object, so writing WeekTime also
                        // changes _positionSolution.
                        positionSolution = _positionSolution;
                        positionSolution.WeekTime = gpsTime;
                        Log.Instance<InternetCorrectionEngine>(this).Debug(@"[Corrections Engine] Last Position using current GPS time");
                    }
                    else
                    {
                        // GPS time not available from receiver, full speed advance.. 
                        positionSolution = _positionSolution;
                        // Reached as well when the week differs or the time did not advance. Each
                        // such position moves the stored time forward by exactly one second
                        // through a UTC round trip, e.g. 100000 ms to 101000 ms, whatever time
                        // really passed.
                        positionSolution.WeekTime = GPSDateTime.FromUTC(_positionSolution.WeekTime.ToUTC().AddSeconds(1.0));
                        Log.Instance<InternetCorrectionEngine>(this).Debug(@"[Corrections Engine] Last Position");
                    }
                    // From here the reused position is treated like a new one: capped, stored, and
                    // possibly sent.
                    hasPosition = true;
                }
            }
            else
            {
                Log.Instance<InternetCorrectionEngine>(this).Debug(@"[Corrections Engine] New Position");
            }

            // Only reports while a connect is pending and nothing usable exists yet. The flag
            // stops this from repeating for every degraded position.
            if (_waitingForPositionToConnect && !hasPosition && !_publishedWaitForPositions)
            {
                PublishStatus(InternetConnectionError.WaitingForPosition);
                _publishedWaitForPositions = true;
            }
            if (!hasPosition)
            {
                Log.Instance<InternetCorrectionEngine>(this).Debug(@"[Corrections Engine] Position discarded, No Position.");
                return;
            }

            Log.Instance<InternetCorrectionEngine>(this).Debug(@"[Corrections Engine] Date/Time: " + positionSolution.WeekTime.ToUTC());

            // Caps HDOP on the incoming object before it is stored or sent, e.g. 23.4 becomes 10
            // while 1.2 is unchanged.
            positionSolution.DOPInfo.HDOP = Math.Min(positionSolution.DOPInfo.HDOP, 10);
            _positionSolution = positionSolution;

            // The flag is cleared before enqueueing, so later positions that arrive while Connect
            // is still running do not queue a second connect.
            if (_waitingForPositionToConnect)
            {
                Log.Instance<InternetCorrectionEngine>(this).Debug(@"[Corrections Engine] Connecting due to first new position received.");
                _waitingForPositionToConnect = false;
                // Connect receives the settings as they are now. If Configure swaps them before
                // the queued item runs, the connect still uses this object.
                _workQueue.Enqueue<Settings, IPositionSolution>(Connect, _settings, positionSolution);
            }
            else
            {
                if (_positionSolution.Augmentation.Solution != positionSolution.Augmentation.Solution)
                {
                    if (_sendPositionTimer != null) _sendPositionTimer.Stop();
                    _sendPositionTimer = null;
                }
                if (positionSolution.Augmentation.Solution != Augmentation.SolutionType.Uncorrected)
                {
                    // The throttle stopwatch starts at zero, so the first corrected position is
                    // not sent at once. The next upload waits until more than ten seconds have
                    // passed.
                    if (_sendPositionTimer == null)
                    {
                        _sendPositionTimer = new Stopwatch();
                        _sendPositionTimer.Start();
                    }
                }
                if (IsConnected)
                {
                    // The ten-second check runs only while the connection is open, so positions
                    // that arrive while disconnected neither send nor restart the stopwatch.
                    if (_sendPositionTimer == null || _sendPositionTimer.ElapsedMilliseconds > 10000)
                    {
                        var settings = _settings;
                        INetworkConnection connection = null;
                        if (settings != null) connection = settings.Connection;
                        if (connection != null)
                        {
                            SendPosition(connection, positionSolution);
                        }
                        // The stopwatch restarts after each attempt, even when SendPosition
                        // skipped sending because positions are not needed.
                        if (_sendPositionTimer != null)
                        {
                            _sendPositionTimer.Stop();
                            _sendPositionTimer.Reset();
                            _sendPositionTimer.Start();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing,
        /// or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Log.Instance<InternetCorrectionEngine>(this).Trace(@"[Corrections Engine] Dispose entered");
            // IsDisposed is set before cleanup, so queued work, timer callbacks and positions that
            // check it stop early. Cleanup itself runs on the caller's thread, not on the work
            // queue.
            IsDisposed = true;
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        #region Connection Functions
        /// <summary>
        /// Re-enqueues itself when called off the queue thread, so settings swaps happen in call
        /// order on one thread. The old settings are unsubscribed and disposed first, and an
        /// exception there is only logged so the new configuration still applies.
        /// </summary>
        private void Configure(Settings settings)
        {
            if (IsDisposed) return;

            IWorkQueue queue = _workQueue;
            if (!queue.IsOnWorkQueueThread)
            {
                queue.Enqueue<Settings>(Configure, settings);
                return;
            }

            try
            {
                var oldSettings = _settings;
                _settings = null;
                if (oldSettings != null)
                {
                    UnsubscribeFromConnection(oldSettings.Connection);
                    oldSettings.Dispose();
                    oldSettings = null;
                }
            }
            catch (Exception ex)
            {
                Log.Instance<InternetCorrectionEngine>(this).Error(ex.Message, ex);
            }

            // A pending reconnect would act on the old settings, so it is cancelled before the new
            // ones are stored.
            StopReconnectTimer();

            Log.Instance<InternetCorrectionEngine>(this).Debug(@"[Corrections Engine] Configure");

            // With _settings already cleared, the Disconnect here publishes nothing, because
            // PublishStatus returns when no settings exist.
            if (settings == null)
            {
                Log.Instance<InternetCorrectionEngine>(this).Debug(@"[Corrections Engine] Configure - settings null");
                Disconnect(InternetConnectionError.None);
                return;
            }

            if (IsConnected && Equals(_settings, settings))
            {
                Log.Instance<InternetCorrectionEngine>(this).Debug(@"[Corrections Engine] Configure - settings same and already connected");
                return;
            }

            // Per-configuration state is reset and the engine is armed. No connection opens until
            // OnPositionSolutionReceived sees a usable position.
            ShouldSendPositions = false;
            _publishedWaitForPositions = false;
            _errorRequiresReconfigure = false;
            _settings = settings;
            _waitingForPositionToConnect = true;

            // RTX is forced to Auto, so the RequiresPosition flag in the server's source table
            // decides whether positions are uploaded.
            if (_settings.Server == InternetServerType.RTX)
            {
                _settings.SourceBase = SourceBaseType.Auto;
            }
        }
        /// <summary>
        /// Auto sends positions only when the source entry says RequiresPosition. SingleBase and
        /// VRS always send, and any other value sends nothing. DirectConnect passes null, so a
        /// Direct stream in Auto mode never uploads positions.
        /// </summary>
        private void DetermineShouldSendPositions(NTRIPSourceTableEntry ntripSourceTableEntry)
        {
            bool shouldSendPositions = false;
            switch (_settings.SourceBase)
            {
                case SourceBaseType.Auto:
                    if (ntripSourceTableEntry != null && ntripSourceTableEntry.RequiresPosition)
                    {
                        shouldSendPositions = true;
                        Log.Instance<InternetCorrectionEngine>(this).Debug(@"[Corrections Engine] Sending positions as they are required.");
                    }
                    else
                    {
                        Log.Instance<InternetCorrectionEngine>(this).Debug(@"[Corrections Engine] Not sending positions as they are not required.");
                    }
                    break;
                case SourceBaseType.SingleBase:
                    shouldSendPositions = true;
                    Log.Instance<InternetCorrectionEngine>(this).Debug(@"[Corrections Engine] Sending positions for single base.");
                    break;
                case SourceBaseType.VRS:
                    shouldSendPositions = true;
                    Log.Instance<InternetCorrectionEngine>(this).Debug(@"[Corrections Engine] Sending positions for VRS.");
                    break;
                default:
                    Log.Instance<InternetCorrectionEngine>(this).Debug(@"[Corrections Engine] Not sending positions as the selected source base is invalid.");
                    break;
            }
            ShouldSendPositions = shouldSendPositions;
        }

        /// <summary>
        /// Runs on the work-queue thread, queued by OnPositionSolutionReceived. It first
        /// disconnects, dropping subscriptions and counters from any earlier attempt, then reopens
        /// the same settings' connection by server type.
        /// </summary>
        private void Connect(Settings settings, IPositionSolution positionSolution)
        {
            Log.Instance<InternetCorrectionEngine>(this).TraceFormat("[Corrections Engine] Connect entered. Settings: {0}", settings);

            Log.Instance<InternetCorrectionEngine>(this).Debug(@"[Corrections Engine] Disconnecting existing connection.");
            Disconnect(InternetConnectionError.None);

            _settings = settings;
            Log.Instance<InternetCorrectionEngine>(this).Debug(@"[Corrections Engine] Connect");

            switch (settings.Server)
            {
                case InternetServerType.NTRIP:
                    NTRIPConnect(settings, positionSolution);
                    break;

                case InternetServerType.RTX:
                    RTXConnect(settings, positionSolution);
                    break;

                case InternetServerType.Direct:
                    DirectConnect(settings, positionSolution);
                    break;

                case InternetServerType.None:
                    // A None server has nothing to open; any pending reconnect is just cancelled.
                    StopReconnectTimer();
                    break;
            }
        }
        /// <summary>
        /// Called from the timer's thread-pool thread and re-enqueued. It does not open a
        /// connection. It disconnects and rearms the wait, so the next position connects with a
        /// fresh location.
        /// </summary>
        private void Reconnect()
        {
            Log.Instance<InternetCorrectionEngine>(this).Trace("[Corrections Engine] Reconnect entered. ");

            if (IsDisposed) return;

            StopReconnectTimer();

            IWorkQueue queue = _workQueue;
            if (!queue.IsOnWorkQueueThread)
            {
                queue.Enqueue(Reconnect);
                return;
            }

            // A settings error will fail the same way every time, so retrying is skipped until
            // Configure supplies new settings.
            if (_errorRequiresReconfigure)
            {
                Log.Instance<InternetCorrectionEngine>(this).DebugFormat(@"[Corrections Engine] Cannot reconnect as last error was requires a configuration.");
                return;
            }

            Log.Instance<InternetCorrectionEngine>(this).DebugFormat(@"[Corrections Engine] Reconnecting ...");

            // Disconnect clears _waitingForPositionToConnect, so the flag must be set after it.
            Disconnect(InternetConnectionError.ConnectionDropped);
            _waitingForPositionToConnect = true;
        }
        /// <summary>
        /// Status is published before the teardown, so the last report still carries the
        /// connection's open state, elapsed seconds and byte count. The Settings object and its
        /// connection stay in place for reuse; only Configure and Dispose dispose them.
        /// </summary>
        private void Disconnect(InternetConnectionError connectionError)
        {
            Log.Instance<InternetCorrectionEngine>(this).TraceFormat("[Corrections Engine] Disconnect entered. ConnectionError: {0}", connectionError);

            _waitingForPositionToConnect = false;
            PublishStatus(connectionError);
            var stopWatch = _timeConnected;
            _timeConnected = null;

            if (stopWatch != null)
            {
                stopWatch.Stop();
                stopWatch.Reset();
                stopWatch = null;
            }

            Settings settings = _settings;
            INetworkConnection connection = null;
            if (settings != null)
            {
                connection = settings.Connection;
            }
            if (connection != null)
            {
                // Handlers are removed before closing, so events raised during Close or Disconnect
                // do not come back into this engine.
                UnsubscribeFromConnection(connection);
                connection.Close();
                connection.Disconnect();
            }

            _bytesReceived = 0;
            ShouldSendPositions = false;
            Log.Instance<InternetCorrectionEngine>(this).Debug(@"[Corrections Engine] Disconnected.");
        }
        /// <summary>
        /// Opens the settings' own connection, subscribes, and sends the current position.
        /// Connection failures publish CannotOpenConnection and start the 60-second reconnect
        /// timer.
        /// </summary>
        private void DirectConnect(Settings settings, IPositionSolution positionSolution)
        {
            Log.Instance<InternetCorrectionEngine>(this).TraceFormat("[Corrections Engine] DirectConnect entered. settings: {0}", settings);

            if (settings == null || positionSolution == null) return;
            if (IsDisposed) return;

            Log.Instance<InternetCorrectionEngine>(this).Debug(@"[Corrections Engine] Direct Connect.");

            if (_internetState != null)
            {
                if (!_internetState.Established)
                {
                    PublishStatus(InternetConnectionError.NoNetworkAvailable);
                    Log.Instance<InternetCorrectionEngine>(this).Debug(@"[Corrections Engine] Direct: Cannot connect, there is no internet connection.");
                    return;
                }
            }

            INetworkConnection connection = settings.Connection;

            try
            {
                if (!connection.Open())
                {
                    PublishStatus(InternetConnectionError.CannotOpenConnection);
                    Log.Instance<InternetCorrectionEngine>(this).Debug(@"[Corrections Engine] Direct: Cannot open connection.");
                    StartReconnectTimer();
                    return;
                }
                // Sets the connection's idle timeout to 15000. An Idle status from the connection
                // is handled as a dropped connection in OnConnectionStatusChanged.
                connection.Settings.IdleTimeout = 15000;
            }
            catch (Exception ex)
            {
                PublishStatus(InternetConnectionError.CannotOpenConnection);
                Log.Instance<InternetCorrectionEngine>(this).Error(ex.Message, ex);
                Log.Instance<InternetCorrectionEngine>(this).Debug(@"[Corrections Engine] Direct: Cannot open connection.");
                StartReconnectTimer();
            }

            try
            {
                // Handlers are attached before the first send so that early data from the server
                // is forwarded. The stopwatch starts here, and the send decision is made without a
                // source entry.
                SubscribeToConnection(connection);
                _timeConnected = new Stopwatch();
                _timeConnected.Start();
                DetermineShouldSendPositions(null);
                SendPosition(connection, positionSolution);
                Log.Instance<InternetCorrectionEngine>(this).Debug(@"[Corrections Engine] Direct: Connection established.");
            }
            catch (Exception ex)
            {
                // Only a connection that is still open is closed here. Subscriptions are left to
                // the next Disconnect.
                PublishStatus(InternetConnectionError.CannotOpenConnection);
                Log.Instance<InternetCorrectionEngine>(this).Error(ex.Message, ex);
                if ((connection != null) && (connection.IsOpen))
                {
                    connection.Close();
                    connection.Disconnect();
                }
            }
        }
        /// <summary>
        /// Holds the work-queue thread while the mount request runs. The request's callbacks report
        /// failures or hand over the opened connection, and then release the wait. Whether the
        /// connection ended up open decides if the reconnect timer starts.
        /// </summary>
        private void NTRIPConnect(Settings settings, IPositionSolution positionSolution)
        {
            Log.Instance<InternetCorrectionEngine>(this).TraceFormat("[Corrections Engine] NTRIPConnect entered. Settings: {0}", settings);

            if (settings == null || positionSolution == null) return;
            if (IsDisposed) return;

            Log.Instance<InternetCorrectionEngine>(this).Debug(@"[Corrections Engine] NTRIP Connect.");

            var connection = settings.Connection;

            // Without a source entry there is no mount point to request. The error blocks
            // reconnects and starts no timer.
            if (settings.NTRIPSourceEntry == null)
            {
                Log.Instance<InternetCorrectionEngine>(this).Debug(@"[Corrections Engine] RTCSettingsInternet.NTRIPSourceEntry is null.");
                _errorRequiresReconfigure = true;
                PublishStatus(InternetConnectionError.InvalidSettings);
                return;
            }

            if (_internetState != null)
            {
                if (!_internetState.Established)
                {
                    PublishStatus(InternetConnectionError.NoNetworkAvailable);
                    Log.Instance<InternetCorrectionEngine>(this).Debug(@"[Corrections Engine] NTRIP: Cannot connect, there is no internet connection.");
                    return;
                }
            }

            try
            {
                // The event is reused across attempts and reset so an earlier Set cannot release
                // this wait early.
                if (_waitingForConnection == null)
                {
                    _waitingForConnection = new ManualResetEvent(false);
                }
                else
                {
                    _waitingForConnection.Reset();
                }
                _ntripSourceConnectionRequest = new NTRIPSourceConnectionRequest();

                _ntripSourceConnectionRequest.SourceConnectionReceived += OnNTRIPSourceConnectionReceived;
                _ntripSourceConnectionRequest.HTTPStatusReceived += OnHTTPStatusReceived;
                _ntripSourceConnectionRequest.RequestCompleted += OnNTRIPSourceConnectionRequestCompleted;

                // Decided before Start, so SendPosition in the connection callback already knows
                // whether to send.
                DetermineShouldSendPositions(settings.NTRIPSourceEntry);
                _ntripPositionSolution = positionSolution;
                // A false return means the request never started. Handlers are detached at once,
                // and the status reports no network because the URI did not resolve.
                if (_ntripSourceConnectionRequest.Start(connection, settings.NTRIPSourceEntry.MountPoint,
                    settings.Username, settings.Password))
                {
                    // The return value is ignored. Whether the wait timed out or was released, the
                    // IsConnected check below decides the next step.
                    _waitingForConnection.WaitOne(_waitTimeoutIntervalMS);
                }
                else
                {
                    _ntripSourceConnectionRequest.RequestCompleted -= OnNTRIPSourceConnectionRequestCompleted;
                    _ntripSourceConnectionRequest.HTTPStatusReceived -= OnHTTPStatusReceived;
                    _ntripSourceConnectionRequest.SourceConnectionReceived -= OnNTRIPSourceConnectionReceived;
                    PublishStatus(InternetConnectionError.NoNetworkAvailable);
                    Log.Instance<InternetCorrectionEngine>(this).Debug(@"[Corrections Engine] Cannot resolve uri to a valid IP address.");
                }

                // Every non-open outcome, including rejection, timeout and failure to start,
                // schedules a retry in 60 seconds.
                if (!IsConnected)
                {
                    Log.Instance<InternetCorrectionEngine>(this).DebugFormat(@"[Corrections Engine] No connection to NTRIP server.");
                    StartReconnectTimer();
                }
            }
            catch (Exception ex)
            {
                Log.Instance<InternetCorrectionEngine>(this).DebugFormat(@"[Corrections Engine] NTRIP Connection exception.");
                Log.Instance<InternetCorrectionEngine>(this).Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Two stages. This method requests the server's source table. OnRTXSourceTableReceived
        /// then starts the mount request, and the mount callbacks release the wait, so the
        /// ten-second limit covers both stages.
        /// </summary>
        private void RTXConnect(Settings settings, IPositionSolution positionSolution)
        {
            Log.Instance<InternetCorrectionEngine>(this).TraceFormat("[Corrections Engine] RTXConnect entered. Settings: {0}", settings);

            if (settings == null || positionSolution == null) return;
            if (IsDisposed) return;

            Log.Instance<InternetCorrectionEngine>(this).Debug(@"[Corrections Engine] RTX Connect.");

            if (_internetState != null)
            {
                if (!_internetState.Established)
                {
                    PublishStatus(InternetConnectionError.NoNetworkAvailable);
                    Log.Instance<InternetCorrectionEngine>(this).Debug(@"[Corrections Engine] RTX: Cannot connect, there is no internet connection.");
                    return;
                }
            }

            try
            {
                if (_waitingForConnection == null)
                {
                    _waitingForConnection = new ManualResetEvent(false);
                }
                else
                {
                    _waitingForConnection.Reset();
                }
                _ntripSourceTableRequest = new NTRIPSourceTableRequest();

                _ntripSourceTableRequest.SourceTableReceived += OnRTXSourceTableReceived;
                _ntripSourceTableRequest.HTTPStatusReceived += OnHTTPStatusReceived;
                _ntripSourceTableRequest.RequestCompleted += OnRTXSourceTableRequestCompleted;

                _ntripPositionSolution = positionSolution;
                var connection = settings.Connection;
                if (_ntripSourceTableRequest.Start(connection))
                {
                    Log.Instance<InternetCorrectionEngine>(this).Debug(@"[Corrections Engine] RTX: Requesting source table.");
                    _waitingForConnection.WaitOne(_waitTimeoutIntervalMS);
                }
                else
                {
                    _ntripSourceTableRequest.RequestCompleted -= OnRTXSourceTableRequestCompleted;
                    _ntripSourceTableRequest.HTTPStatusReceived -= OnHTTPStatusReceived;
                    _ntripSourceTableRequest.SourceTableReceived -= OnRTXSourceTableReceived;
                    PublishStatus(InternetConnectionError.NoNetworkAvailable);
                    Log.Instance<InternetCorrectionEngine>(this).Debug(@"[Corrections Engine] Cannot resolve uri to a valid IP address.");
                }
                if (!IsConnected)
                {
                    StartReconnectTimer();
                }
            }
            catch (Exception ex)
            {
                Log.Instance<InternetCorrectionEngine>(this).Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Detaches from the table request. Each failure response publishes a status, except
        /// HTTPResponse, and releases the waiting connect. Success leaves the wait in place,
        /// because the mount request started by OnRTXSourceTableReceived releases it.
        /// </summary>
        private void OnRTXSourceTableRequestCompleted(NTRIPRequestResponse response, string responseMsg)
        {
            Log.Instance<InternetCorrectionEngine>(this).TraceFormat("[Corrections Engine] OnRTXSourceTableRequestCompleted entered. Response: {0}, responseMsg: {1}", response, responseMsg);

            Log.Instance<InternetCorrectionEngine>(this).Debug(@"[Corrections Engine] RTX Source table request completed.");
            // Without the request there is nothing to detach, but the waiter is still released so
            // the connect thread does not sit out the full timeout.
            if (_ntripSourceTableRequest == null)
            {
                Log.Instance<InternetCorrectionEngine>(this).Error(@"[Corrections Engine] NTRIP: _ntripSourceTableRequest is null.");
                _waitingForConnection.Set();
                return;
            }
            _ntripSourceTableRequest.RequestCompleted -= OnRTXSourceTableRequestCompleted;
            _ntripSourceTableRequest.HTTPStatusReceived -= OnHTTPStatusReceived;
            _ntripSourceTableRequest.SourceTableReceived -= OnRTXSourceTableReceived;
            switch (response)
            {
                case NTRIPRequestResponse.NoConnection:
                    Log.Instance<InternetCorrectionEngine>(this).Debug(@"[Corrections Engine] RTX: Cannot open connection.");
                    PublishStatus(InternetConnectionError.CannotOpenConnection);
                    _waitingForConnection.Set();
                    break;

                case NTRIPRequestResponse.NoResponse:
                    Log.Instance<InternetCorrectionEngine>(this).Debug(@"[Corrections Engine] RTX: Server not responding.");
                    PublishStatus(InternetConnectionError.ServerNotResponding);
                    _waitingForConnection.Set();
                    break;

                case NTRIPRequestResponse.HTTPResponse:
                    Log.Instance<InternetCorrectionEngine>(this).Debug(@"[Corrections Engine] RTX: HTTP response received.");
                    _waitingForConnection.Set();
                    break;

                case NTRIPRequestResponse.UnknownResponse:
                    Log.Instance<InternetCorrectionEngine>(this).Debug(@"[Corrections Engine] RTX: Unknown response received.");
                    PublishStatus(InternetConnectionError.ServerNotResponding);
                    _waitingForConnection.Set();
                    break;

                case NTRIPRequestResponse.Success:
                    Log.Instance<InternetCorrectionEngine>(this).Debug(@"[Corrections Engine] RTX: Successful response received.");
                    break;
            }
        }

        /// <summary>
        /// Looks up the configured mount point, or the default when it is empty, in the received
        /// table, then starts a mount request on the same settings' connection.
        /// </summary>
        private void OnRTXSourceTableReceived(NTRIPSourceTable sourceTable)
        {
            Log.Instance<InternetCorrectionEngine>(this).TraceFormat("[Corrections Engine] OnRTXSourceTableReceived entered. IsDisposed: {0}", sourceTable);

            Log.Instance<InternetCorrectionEngine>(this).Debug(@"[Corrections Engine] RTX Source table received.");
            try
            {
                var settings = _settings;
                string mountPoint = settings.NTRIPSourceEntry.MountPoint;
                if (string.IsNullOrEmpty(mountPoint)) mountPoint = DEFAULT_RTX_SERVER_MOUNTPOINT;
                // Single throws when the table has no entry or more than one entry with this mount
                // point. The catch below then releases the waiting connect.
                var ntripSourceEntry = sourceTable.Entries.Single(s => s.MountPoint == mountPoint);
                if (ntripSourceEntry == null)
                {
                    Log.Instance<InternetCorrectionEngine>(this).DebugFormat(@"[Corrections Engine] RTX NTRIP Source Entry not found.");
                    _waitingForConnection.Set();
                    return;
                }

                INetworkConnection connection = null;
                if (settings != null)
                {
                    connection = settings.Connection;
                }

                // RTX settings are always Auto, so the entry's RequiresPosition flag decides
                // uploads.
                DetermineShouldSendPositions(ntripSourceEntry);
                _ntripSourceConnectionRequest = new NTRIPSourceConnectionRequest();
                _ntripSourceConnectionRequest.SourceConnectionReceived += OnNTRIPSourceConnectionReceived;
                _ntripSourceConnectionRequest.HTTPStatusReceived += OnHTTPStatusReceived;
                _ntripSourceConnectionRequest.RequestCompleted += OnNTRIPSourceConnectionRequestCompleted;

                // RTX mounts are requested without credentials.
                if (_ntripSourceConnectionRequest.Start(connection, ntripSourceEntry.MountPoint, null, null))
                {
                    Log.Instance<InternetCorrectionEngine>(this).Debug(@"[Corrections Engine] RTX: Requesting NTRIP connection.");
                }
                else
                {
                    _ntripSourceConnectionRequest.RequestCompleted -= OnNTRIPSourceConnectionRequestCompleted;
                    _ntripSourceConnectionRequest.HTTPStatusReceived -= OnHTTPStatusReceived;
                    _ntripSourceConnectionRequest.SourceConnectionReceived -= OnNTRIPSourceConnectionReceived;
                    PublishStatus(InternetConnectionError.NoNetworkAvailable);
                    Log.Instance<InternetCorrectionEngine>(this).Debug(@"[Corrections Engine] Cannot resolve uri to a valid IP address.");
                }
            }
            catch (Exception ex)
            {
                _waitingForConnection.Set();
                Log.Instance<InternetCorrectionEngine>(this).DebugFormat(@"[Corrections Engine] RTX NTRIP Exception occurred");
                Log.Instance<InternetCorrectionEngine>(this).Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Detaches from the mount request. Failure responses release the waiting connect, and all
        /// except HTTPResponse also publish a status. Success does not release the wait here,
        /// because OnNTRIPSourceConnectionReceived does that once it has set up the connection.
        /// </summary>
        private void OnNTRIPSourceConnectionRequestCompleted(NTRIPRequestResponse response, string responseMsg)
        {
            Log.Instance<InternetCorrectionEngine>(this).TraceFormat("[Corrections Engine] OnNTRIPSourceConnectionRequestCompleted entered. Response: {0}, ResponseMessage: {1}", response, responseMsg);

            Log.Instance<InternetCorrectionEngine>(this).Debug(@"[Corrections Engine] NTRIP Source connection request completed.");
            if (_ntripSourceConnectionRequest == null)
            {
                Log.Instance<InternetCorrectionEngine>(this).Error(@"[Corrections Engine] NTRIP: _ntripSourceConnectionRequest is null.");
                _waitingForConnection.Set();
                return;
            }
            _ntripSourceConnectionRequest.RequestCompleted -= OnNTRIPSourceConnectionRequestCompleted;
            _ntripSourceConnectionRequest.HTTPStatusReceived -= OnHTTPStatusReceived;
            _ntripSourceConnectionRequest.SourceConnectionReceived -= OnNTRIPSourceConnectionReceived;
            switch (response)
            {
                case NTRIPRequestResponse.NoConnection:
                    Log.Instance<InternetCorrectionEngine>(this).Debug(@"[Corrections Engine] NTRIP: Cannot open connection.");
                    PublishStatus(InternetConnectionError.CannotOpenConnection);
                    _waitingForConnection.Set();
                    break;

                case NTRIPRequestResponse.NoResponse:
                    Log.Instance<InternetCorrectionEngine>(this).Debug(@"[Corrections Engine] NTRIP: Server not responding.");
                    PublishStatus(InternetConnectionError.ServerNotResponding);
                    _waitingForConnection.Set();
                    break;

                case NTRIPRequestResponse.HTTPResponse:
                    Log.Instance<InternetCorrectionEngine>(this).DebugFormat(@"[Corrections Engine] NTRIP: HTTP response received ({0}).", responseMsg);
                    _waitingForConnection.Set();
                    break;

                case NTRIPRequestResponse.UnknownResponse:
                    Log.Instance<InternetCorrectionEngine>(this).Debug(@"[Corrections Engine] NTRIP: Unknown response received.");
                    PublishStatus(InternetConnectionError.ServerNotResponding);
                    _waitingForConnection.Set();
                    break;

                case NTRIPRequestResponse.Success:
                    Log.Instance<InternetCorrectionEngine>(this).Debug(@"[Corrections Engine] NTRIP: Successful response received.");
                    break;
            }
        }

        /// <summary>
        /// Shared by both request types. Unauthorized is reported as NotAuthorised, and every other
        /// code, such as 404, is reported as ServerNotResponding. It does not release the waiting
        /// connect; the completion handler does.
        /// </summary>
        private void OnHTTPStatusReceived(HttpStatusCode statusCode)
        {
            Log.Instance<InternetCorrectionEngine>(this).TraceFormat("[Corrections Engine] OnHTTPStatusReceived entered. statusCode: {0}", statusCode);

            if (statusCode == HttpStatusCode.Unauthorized)
            {
                Log.Instance<InternetCorrectionEngine>(this).Debug(@"[Corrections Engine] HTTP: Not Authorised.");
                PublishStatus(InternetConnectionError.NotAuthorised);
                return;
            }
            Log.Instance<InternetCorrectionEngine>(this).DebugFormat(@"[Corrections Engine] HTTP: {0}.", statusCode);
            PublishStatus(InternetConnectionError.ServerNotResponding);
        }

        /// <summary>
        /// Receives the opened connection from the mount request. It subscribes, starts the
        /// connected stopwatch, sends the position captured at connect time, and releases the
        /// waiting connect.
        /// </summary>
        private void OnNTRIPSourceConnectionReceived(INetworkConnection connection)
        {
            Log.Instance<InternetCorrectionEngine>(this).TraceFormat("[Corrections Engine] OnNTRIPSourceConnectionReceived entered. connection: {0}", connection);

            Log.Instance<InternetCorrectionEngine>(this).Debug(@"[Corrections Engine] NTRIP: Source connection received.");
            // With no connection nothing is released here, so the waiting connect depends on the
            // completion handler or the timeout.
            if (connection == null) return;
            try
            {
                if (!connection.IsOpen)
                {
                    Log.Instance<InternetCorrectionEngine>(this).DebugFormat(@"[Corrections Engine] NTRIP Source Connection not open.");
                    PublishStatus(InternetConnectionError.CannotOpenConnection);
                    _waitingForConnection.Set();
                    return;
                }
            }
            catch (Exception ex)
            {
                Log.Instance<InternetCorrectionEngine>(this).DebugFormat(@"[Corrections Engine] NTRIP Source Exception.");
                _waitingForConnection.Set();
                Log.Instance<InternetCorrectionEngine>(this).Error(ex.Message, ex);
            }

            try
            {
                SubscribeToConnection(connection);
                _timeConnected = new Stopwatch();
                _timeConnected.Start();
                SendPosition(connection, _ntripPositionSolution);
                _waitingForConnection.Set();
                Log.Instance<InternetCorrectionEngine>(this).Debug(@"[Corrections Engine] NTRIP: Connection established.");
            }
            catch (Exception ex)
            {
                Log.Instance<InternetCorrectionEngine>(this).DebugFormat(@"[Corrections Engine] NTRIP Source Exception.");
                // If subscribing or sending throws, the connection is closed here. Its handlers
                // stay attached until the next Disconnect removes them.
                connection.Close();
                connection.Disconnect();
                _waitingForConnection.Set();
                Log.Instance<InternetCorrectionEngine>(this).Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Encodes the position as an NMEA sentence in ASCII and writes it to the connection. A
        /// failed send is only logged. It does not disconnect or retry, so the next throttled send
        /// is the next attempt.
        /// </summary>
        private void SendPosition(INetworkConnection connection, IPositionSolution positionSolution)
        {
            if (connection == null || positionSolution == null) return;

            if (Log.Instance<InternetCorrectionEngine>(this).IsTraceEnabled)
                Log.Instance<InternetCorrectionEngine>(this).Trace(@"[Corrections Engine] SendPosition entered.");

            if (IsDisposed)
            {
                Log.Instance<InternetCorrectionEngine>(this).Debug(@"[Corrections Engine] Disposing so not sending position.");
                return;
            }
            if (connection == null)
            {
                Log.Instance<InternetCorrectionEngine>(this).Debug(@"[Corrections Engine] There is no connection so not sending position.");
                return;
            }
            // Returns without logging when positions are not required, which is the usual case for
            // Auto sources that do not need a location.
            if (!ShouldSendPositions) return;

            //===========================
            // Convert the data to nmea format...
            //===========================
            var nmeaString = PositionSolution.ToNMEA(positionSolution);
            Log.Instance<InternetCorrectionEngine>(this).TraceFormat(@"[Corrections Engine] Sending NMEA Position: '{0}' to server.", nmeaString);

            if (!connection.SendData(Encoding.ASCII.GetBytes(nmeaString)))
            {
                Log.Instance<InternetCorrectionEngine>(this).Warn(@"[Corrections Engine] Failed to send NMEA position to server.");
            }
            if (Log.Instance<InternetCorrectionEngine>(this).IsTraceEnabled)
                Log.Instance<InternetCorrectionEngine>(this).Trace(@"[Corrections Engine] SendPosition exited.");
        }

        /// <summary>
        /// Each subscribe must be matched by UnsubscribeFromConnection before the same connection
        /// is subscribed again. C# events accept duplicate handlers, so each event would otherwise
        /// be handled twice.
        /// </summary>
        private void SubscribeToConnection(INetworkConnection connection)
        {
            Log.Instance<InternetCorrectionEngine>(this).TraceFormat("[Corrections Engine] SubscribeToConnection entered. connection: {0}", connection);

            if (connection == null) return;
            connection.DataBufferReceived += OnConnectionDataBufferReceived;
            connection.StatusChanged += OnConnectionStatusChanged;
            connection.EndOfConnection += OnConnectionEndOfConnection;
        }

        /// <summary>
        /// Disconnect, Configure and Dispose call this. It removes the same three handlers that
        /// SubscribeToConnection adds.
        /// </summary>
        private void UnsubscribeFromConnection(INetworkConnection connection)
        {
            Log.Instance<InternetCorrectionEngine>(this).TraceFormat("[Corrections Engine] UnsubscribeToConnection entered. connection: {0}", connection);

            if (connection == null) return;
            connection.EndOfConnection -= OnConnectionEndOfConnection;
            connection.StatusChanged -= OnConnectionStatusChanged;
            connection.DataBufferReceived -= OnConnectionDataBufferReceived;
        }

        /// <summary>
        /// Runs on the connection's callback thread. The byte count is updated before forwarding,
        /// and a Status follows every buffer, so status reports arrive as often as data does.
        /// </summary>
        private void OnConnectionDataBufferReceived(byte[] data)
        {
            if (Log.Instance<InternetCorrectionEngine>(this).IsTraceEnabled)
            {
                Log.Instance<InternetCorrectionEngine>(this).TraceFormat(@"[Corrections Engine] OnConnectionDataBufferReceived entered. Length: {0}, Data:\n{1}", data.Length, PacificBay.Core.ByteArrayPrinter.PrettyPrint(data));
            }
            _bytesReceived += data.Length;
            DataBufferReceived.Publish<byte[], byte[]>(data);
            PublishStatus(InternetConnectionError.None);
        }

        private void OnConnectionStatusChanged(ConnectionStatus status)
        {
            if (Log.Instance<InternetCorrectionEngine>(this).IsTraceEnabled)
            {
                Log.Instance<InternetCorrectionEngine>(this).Trace(@"[Corrections Engine] OnConnectionStatusChanged entered");
            }

            // Only the Idle state matters. It is treated as an unexpected drop, which leads to a
            // disconnect and a retry in 60 seconds.
            if (status.IdleStatus != IdleStatus.Idle) return;
            if (Log.Instance<InternetCorrectionEngine>(this).IsTraceEnabled)
            {
                Log.Instance<InternetCorrectionEngine>(this).Trace(@"[Corrections Engine] OnConnectionStatusChanged, Status: Idle");
            }
            OnConnectionEndOfConnection(true);  // should never go idle unless the server drops us...
        }

        /// <summary>
        /// Re-enqueued onto the work queue. An unexpected end is reported as ConnectionDropped and
        /// an expected one as None. Both start the reconnect timer.
        /// </summary>
        private void OnConnectionEndOfConnection(bool unexpected)
        {
            if (Log.Instance<InternetCorrectionEngine>(this).IsTraceEnabled)
            {
                Log.Instance<InternetCorrectionEngine>(this).TraceFormat(@"[Corrections Engine] OnConnectionEndOfConnection entered. unexpected: {0}", unexpected);
            }

            IWorkQueue queue = _workQueue;
            if (!queue.IsOnWorkQueueThread)
            {
                queue.Enqueue<bool>(OnConnectionEndOfConnection, unexpected);
                return;
            }

            Log.Instance<InternetCorrectionEngine>(this).Debug(@"[Corrections Engine] End of connection detected.");
            Disconnect(unexpected ? InternetConnectionError.ConnectionDropped : InternetConnectionError.None);
            StartReconnectTimer();
        }

        /// <summary>
        /// When the network comes back, the engine only rearms, and the next position connects.
        /// When it is lost, the engine disconnects with NoNetworkAvailable and starts no timer, so
        /// recovery waits for the next state change.
        /// </summary>
        private void OnInternetStateChanged(bool established)
        {
            Log.Instance<InternetCorrectionEngine>(this).TraceFormat("[Corrections Engine] OnInternetStateChanged entered. established: {0}", established);

            if (IsDisposed) return;

            IWorkQueue queue = _workQueue;
            if (!queue.IsOnWorkQueueThread)
            {
                queue.Enqueue<bool>(OnInternetStateChanged, established);
                return;
            }

            Log.Instance<InternetCorrectionEngine>(this).Debug(@"[Corrections Engine] Internet state change detected.");
            if (established)
            {
                _waitingForPositionToConnect = true;
            }
            else
            {
                Disconnect(InternetConnectionError.NoNetworkAvailable);
            }
        }

        private void PublishStatus(InternetConnectionError connectionError)
        {
            Log.Instance<InternetCorrectionEngine>(this).TraceFormat("[Corrections Engine] PublishStatus entered. ConnectionError: {0}", connectionError);

            // No status is published while unconfigured, including during Configure's swap and
            // after Dispose.
            if (_settings == null) return;
            long timeConnected = 0;
            long bytesReceived = 0;
            if (IsConnected && _timeConnected != null)
            {
                // The cast truncates to whole seconds, e.g. 90.7 seconds connected is reported as
                // 90.
                timeConnected = (long)_timeConnected.Elapsed.TotalSeconds;
                bytesReceived = _bytesReceived;
            }
            var status = new Status(_settings.Server, IsConnected, connectionError, bytesReceived, timeConnected);

            Log.Instance<InternetCorrectionEngine>(this).TraceFormat("[Corrections Engine] Publishing following status: {0}", status);
            StatusReceived.Publish<Status, Status>(status);
        }

        /// <summary>
        /// Replaces any existing timer with a new one. The Infinite period makes it fire once,
        /// after 60000 ms on a thread-pool thread. Reconnect then disposes it and rearms the wait.
        /// </summary>
        private void StartReconnectTimer()
        {
            Log.Instance<InternetCorrectionEngine>(this).Trace(@"[Corrections Engine] StartReconnectionTimer entered.");

            if (IsDisposed) return;
            StopReconnectTimer();
            Log.Instance<InternetCorrectionEngine>(this).DebugFormat(@"[Corrections Engine] Reconnection attempt will be made in {0} seconds.", _reconnectIntervalMS / 1000);
            _reconnectTimer = new Timer(
                state =>
                {
                    Reconnect();
                },
                null,
                _reconnectIntervalMS,
                Timeout.Infinite);
        }
        /// <summary>
        /// Disposing stops further firings and clearing the field lets StartReconnectTimer create a
        /// fresh timer.
        /// </summary>
        private void StopReconnectTimer()
        {
            Log.Instance<InternetCorrectionEngine>(this).Trace(@"[Corrections Engine] StopReconnectTimer entered.");

            if (_reconnectTimer == null) return;
            _reconnectTimer.Dispose();
            _reconnectTimer = null;
        }
        /// <summary>
        /// Only the disposing path does work. Order matters: Disconnect runs while settings still
        /// exist, so a final status goes out. The event is then set so a connect thread blocked in
        /// WaitOne resumes. After that the in-flight requests are detached and disposed, and the
        /// settings with their connection are disposed last.
        /// </summary>
        private void Dispose(bool disposing)
        {
            Log.Instance<InternetCorrectionEngine>(this).TraceFormat("[Corrections Engine] Dispose entered. Disposing: {0}", disposing);

            if (!disposing) return;

            Disconnect(InternetConnectionError.None);
            var resetEvent = _waitingForConnection;
            _waitingForConnection = null;
            if (resetEvent != null)
            {
                // Setting the event before closing it releases a waiting connect thread rather
                // than leaving it blocked on a closed handle.
                resetEvent.Set();
                resetEvent.Close();
                resetEvent = null;
            }
            var request = _ntripSourceConnectionRequest;
            _ntripSourceConnectionRequest = null;
            if (request != null)
            {
                request.SourceConnectionReceived -= OnNTRIPSourceConnectionReceived;
                request.HTTPStatusReceived -= OnHTTPStatusReceived;
                request.RequestCompleted -= OnNTRIPSourceConnectionRequestCompleted;
                request.Dispose();
                request = null;
            }

            var sourceTableRequest = _ntripSourceTableRequest;
            _ntripSourceTableRequest = null;
            if (sourceTableRequest != null)
            {
                sourceTableRequest.SourceTableReceived -= OnRTXSourceTableReceived;
                sourceTableRequest.HTTPStatusReceived -= OnHTTPStatusReceived;
                sourceTableRequest.RequestCompleted -= OnRTXSourceTableRequestCompleted;
                sourceTableRequest.Dispose();
                sourceTableRequest.Dispose();
                sourceTableRequest = null;
            }

            // Clearing _settings first makes IsConnected and PublishStatus see no configuration
            // while the connection closes.
            Settings settings = _settings;
            _settings = null;
            if (settings != null)
            {
                settings.Dispose();
                settings = null;
            }
        }
        #endregion
    }
}
