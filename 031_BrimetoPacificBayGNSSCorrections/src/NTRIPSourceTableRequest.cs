/*
 * Fetches an NTRIP caster's source table over a network connection supplied by the caller, doing
 * the work on a thread-pool thread. Start marks a request as running with a manual reset event and
 * queues OnStartThread. That method subscribes to the connection's events, connects and opens it
 * if needed, and sends an HTTP/1.0 GET for the root path. Incoming bytes collect in a memory
 * stream until the connection ends or its idle status becomes Closed. The buffer is then rewound
 * and parsed, and the result goes out through the events: a table sorted by distance plus Success,
 * or an HTTP, unknown or no-response outcome. The running flag is then cleared so Start can be
 * called again.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

using Brimeto.PacificBay.Connections.Core;
using Brimeto.PacificBay.Connections.Network;
using Brimeto.PacificBay.Core;
using Brimeto.Logging;

namespace Brimeto.PacificBay.GNSS.Corrections
{
    //  =============================================================================
    //                   N   N  TTTTT  RRRR   IIIII  PPPP
    //                   NN  N    T    R   R    I    P   P
    //                   N N N    T    RRRR     I    PPPP
    //                   N  NN    T    R  R     I    P
    //                   N   N    T    R   R  IIIII  P
    //  =============================================================================

    public enum NTRIPRequestResponse
    {
        /// <summary>
        /// Outcomes published through RequestCompleted: NoConnection when connecting or opening
        /// fails or the buffer cannot be read, NoResponse for an empty reply or a connect
        /// exception, HTTPResponse for an HTTP status line, UnknownResponse for any other first
        /// line, and Success once a table is parsed.
        /// </summary>
        NoConnection,
        NoResponse,
        HTTPResponse,
        UnknownResponse,
        Success
    }

    //  =============================================================================

    public class NTRIPSourceTableRequest : IDisposable
    {
        /// <summary>
        /// The string is an exception message, the raw first response line, an empty string, or the
        /// fixed text "SOURCETABLE 200 OK" on success.
        /// </summary>
        public event ProtectedEventHandler<NTRIPRequestResponse, string> RequestCompleted;
        /// <summary>
        /// Raised just before RequestCompleted with HTTPResponse, carrying the status parsed from
        /// the reply line, or 500 when it cannot be parsed.
        /// </summary>
        public event ProtectedEventHandler<HttpStatusCode> HTTPStatusReceived;
        /// <summary>
        /// Carries only the STR records, ordered by ascending DistanceKM.
        /// </summary>
        public event ProtectedEventHandler<NTRIPSourceTable> SourceTableReceived;

        /// <summary>
        /// The connection whose events this object is currently subscribed to, or null when none is
        /// held.
        /// </summary>
        private INetworkConnection _connection;
        /// <summary>
        /// Set only when this object called Connect itself, so CloseConnection disconnects only a
        /// connection it brought up.
        /// </summary>
        private bool _weConnected;
        /// <summary>
        /// Set only when this object called Open itself, so only a connection it opened is closed.
        /// </summary>
        private bool _weOpened;
        /// <summary>
        /// Set while a request is in flight, so a second Start returns false until a failure or
        /// OnEndOfConnection resets it. Dispose closes it and sets it to null.
        /// </summary>
        private EventWaitHandle _isStarted = new ManualResetEvent(false);
        /// <summary>
        /// Raw reply bytes. Created before the connection is opened and taken and cleared by
        /// OnEndOfConnection, which parses them.
        /// </summary>
        private MemoryStream _memoryStream;
        /// <summary>
        /// The position is stored only by the three-argument Start, and _positionValid selects the
        /// FromString overload that is given these coordinates.
        /// </summary>
        private double _latitudeRadians;
        private double _longitudeRadians;
        private bool _positionValid;

        //  =============================================================================

        public NTRIPSourceTableRequest()
        {
        }

        //  =============================================================================

        public bool Start(INetworkConnection connection)
        {
            // A null connection throws before any state is touched.
            if (connection == null)
                throw new ArgumentNullException();
            // WaitOne(0) tests the flag without blocking, so Start returns false at once while a
            // request is running.
            if (_isStarted.WaitOne(0))
                return false;

            bool started = false;

            try
            {
                // The flag is set before the work is queued, so a later Start is refused even
                // before the worker has begun.
                _isStarted.Set();

                // Start returns straight away, and the outcome arrives only through the events
                // raised on the pool thread.
                ThreadPool.QueueUserWorkItem((o) =>
                {
                    OnStartThread(connection);
                }
                 );
                started = true;
            }
            catch (Exception e)
            {
                // Clearing the flag after a queueing failure lets the caller retry Start.
                _isStarted.Reset();
                Log.Instance<NTRIPSourceTableRequest>(this).Error(e.Message, e);
            }

            // True means only that the work was queued, not that the source table was fetched.
            return started;
        }

        //  =============================================================================

        public bool Start(INetworkConnection connection, double latitudeRadians, double longitudeRadians)
        {
            if (connection == null)
                throw new ArgumentNullException();
            if (_isStarted.WaitOne(0))
                return false;

            bool started = false;

            try
            {
                _isStarted.Set();
                // The coordinates are stored before queuing, so the worker has them when it builds
                // entries with distances.
                _latitudeRadians = latitudeRadians;
                _longitudeRadians = longitudeRadians;
                _positionValid = true;

                ThreadPool.QueueUserWorkItem((o) =>
                {
                    OnStartThread(connection);
                }
                 );
                started = true;
            }
            catch (Exception e)
            {
                _isStarted.Reset();
                Log.Instance<NTRIPSourceTableRequest>(this).Error(e.Message, e);
            }

            return started;
        }

        //  =============================================================================

        public void Dispose()
        {
            Log.Instance<NTRIPSourceTableRequest>(this).Trace("[NTRIPRequest] Dispose entered.");

            // The teardown happens in Dispose(true): it closes the connection, the buffer and the
            // wait handle.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        //  =============================================================================

        private bool Connect(INetworkConnection connection)
        {
            Log.Instance<NTRIPSourceTableRequest>(this).Trace("[NTRIPRequest] Connect entered.");

            Stream memoryStream = null;

            try
            {
                // Detaches every handler from any earlier connection, so its events no longer feed
                // this request.
                var existingConnection = _connection;
                _connection = null;

                if (existingConnection != null)
                {
                    existingConnection.EndOfConnection -= OnEndOfConnection;
                    existingConnection.StatusChanged -= OnStatusChanged;
                    existingConnection.DataBufferReceived -= OnDataBufferReceived;
                }

                // The earlier connection is closed only if this object opened it, and _weOpened is
                // cleared before the new connection is set up.
                if ((existingConnection != null) && (_weOpened))
                {
                    existingConnection.Close();
                    existingConnection = null;
                    _weOpened = false;
                }

                Log.Instance<NTRIPSourceTableRequest>(this).Debug("[NTRIPRequest] Started.");

                // The buffer exists before OpenConnection subscribes the data handler, so bytes
                // arriving while connecting are kept.
                memoryStream = new MemoryStream();
                _memoryStream = (MemoryStream)memoryStream;

                // OpenConnection has already published NoConnection, so here only the unused
                // buffer is dropped.
                if (!OpenConnection(connection))
                {
                    _memoryStream = null;
                    CloseMemoryStream((MemoryStream)memoryStream);
                    return false;
                }

                return true;
            }
            catch (Exception exception)
            {
                Log.Instance<NTRIPSourceTableRequest>(this).Debug("[NTRIPRequest] Source Table Request Exception.");

                /* ignore response - we try to close anyway */
                Log.Instance<NTRIPSourceTableRequest>(this).Error(exception.Message, exception);

                // An exception is reported as NoResponse with its message. The false result makes
                // OnStartThread reset the running flag.
                RequestCompleted.Publish(NTRIPRequestResponse.NoResponse, exception.Message);
                _memoryStream = null;
                CloseMemoryStream((MemoryStream)memoryStream);
            }

            return false;
        }

        //  =============================================================================

        private void OnStartThread(INetworkConnection connection)
        {
            Log.Instance<NTRIPSourceTableRequest>(this).TraceFormat("[NTRIPRequest] OnStartThread entered.", new object[] { });

            try
            {
                /* Connect, if not already done */
                if (Connect(connection))
                {
                    // After the request is sent, completion depends on connection events, and
                    // _isStarted stays set until OnEndOfConnection clears it.
                    SendRequest();
                }
                else
                {
                    // A failed connect clears the flag so a new Start is accepted.
                    _isStarted.Reset();
                }
            }
            catch (Exception exception)
            {
                _isStarted.Reset();
                Log.Instance<NTRIPSourceTableRequest>(this).Error(exception.Message, exception);
            }
        }

        //  =============================================================================

        private bool OpenConnection(INetworkConnection connection)
        {
            try
            {
                // Detaches and releases any connection still held before the new one is taken
                // over.
                CloseConnection();

                /* SetSession */
                connection.Settings.IdleTimeout = 5000;

                // Handlers are attached before Connect and Open, so data or status changes raised
                // while connecting reach this object.
                connection.DataBufferReceived += OnDataBufferReceived;
                connection.StatusChanged += OnStatusChanged;
                connection.EndOfConnection += OnEndOfConnection;

                // Stored before connecting so that CloseConnection can detach the handlers if a
                // later step fails.
                _connection = connection;

                // A connection that is already connected is used as is, and _weConnected stays
                // false so it is not disconnected later.
                if (!connection.IsConnected)
                {
                    if (!connection.Connect())
                    {
                        CloseConnection();
                        RequestCompleted.Publish(NTRIPRequestResponse.NoConnection, "");
                        return false;
                    }

                    _weConnected = true;
                }

                // Likewise, a connection that is already open is not closed by this object
                // afterwards.
                if (!connection.IsOpen)
                {
                    if (!connection.Open())
                    {
                        CloseConnection();
                        RequestCompleted.Publish(NTRIPRequestResponse.NoConnection, "");
                        return false;
                    }

                    _weOpened = true;
                }


                return true;
            }
            catch (Exception exception)
            {
                Log.Instance<NTRIPSourceTableRequest>(this).Error(exception.Message, exception);
            }

            // Reached only after an exception, which is reported as NoConnection with an empty
            // message.
            RequestCompleted.Publish(NTRIPRequestResponse.NoConnection, "");
            return false;
        }

        //  =============================================================================

        private void CloseConnection()
        {
            // The field is taken and cleared first, so a second call, such as from
            // OnEndOfConnection after a failed open, finds nothing to do.
            var existingConnection = _connection;
            _connection = null;

            if (existingConnection != null)
            {
                // Handlers are removed before Disconnect and Close, so events those calls raise do
                // not re-enter OnEndOfConnection.
                existingConnection.EndOfConnection -= OnEndOfConnection;
                existingConnection.StatusChanged -= OnStatusChanged;
                existingConnection.DataBufferReceived -= OnDataBufferReceived;

                try
                {
                    // Disconnects and closes only what this object started, according to the two
                    // ownership flags.
                    if (_weConnected)
                    {
                        existingConnection.Disconnect();
                    }

                    if (_weOpened)
                    {
                        existingConnection.Close();
                    }
                }
                catch (Exception exception)
                {
                    /* ignore response - we try to close anyway */
                    Log.Instance<NTRIPSourceTableRequest>(this).Error(exception.Message, exception);
                }

                existingConnection = null;
                // The ownership flags are cleared only when a connection was held, ready for the
                // next OpenConnection.
                _weOpened = false;
                _weConnected = false;
            }
        }

        //  =============================================================================

        private void CloseMemoryStream(MemoryStream memoryStream)
        {
            // Accepts null so callers can pass a field snapshot that may already have been taken.
            if (memoryStream == null)
                return;

            try
            {
                memoryStream.Close();
                memoryStream.Dispose();
                memoryStream = null;
            }
            catch (Exception exception)
            {
                Log.Instance<NTRIPSourceTableRequest>(this).Error(exception.Message, exception);
            }
        }

        //  =============================================================================

        private void ParseErrorResponse(String response)
        {
            Log.Instance<NTRIPSourceTableRequest>(this).TraceFormat("[NTRIPRequest] ParseErrorResponse entered. Response: {0}", response);

            /* Null or empty response */
            if (string.IsNullOrEmpty(response.Trim().ToLower(CultureInfo.InvariantCulture)))
            {
                // A blank or whitespace-only reply is reported as NoResponse with an empty
                // message.
                RequestCompleted.Publish(NTRIPRequestResponse.NoResponse, "");
                return;
            }

            /* Check HTTP response */
            var split = response.Split(' ');
            // The first space-separated token must start with "http/" in any case. For example,
            // "HTTP/1.1 401 Unauthorized" gives the tokens "HTTP/1.1", "401" and "Unauthorized".
            if (!split[0].Trim().StartsWith("http/", StringComparison.OrdinalIgnoreCase))
            {
                RequestCompleted.Publish(NTRIPRequestResponse.UnknownResponse, response);
                return;
            }

            // 500 is used when the second token is not an integer or is missing. For "HTTP/1.0"
            // alone, split[1] throws, the exception is logged and the status stays 500.
            var statusCode = 500;

            try
            {
                statusCode = int.Parse(split[1].Trim(), CultureInfo.InvariantCulture);
            }
            catch (Exception exception)
            {
                Log.Instance<NTRIPSourceTableRequest>(this).Error(exception.Message, exception);
            }

            // The integer is cast to HttpStatusCode unchecked, and the status event always comes
            // before the completion event.
            HTTPStatusReceived.Publish((HttpStatusCode)statusCode);
            RequestCompleted.Publish(NTRIPRequestResponse.HTTPResponse, response);
        }

        //  =============================================================================

        private void SendRequest()
        {
            Log.Instance<NTRIPSourceTableRequest>(this).Trace("[NTRIPRequest] SendRequest entered.");

            // A snapshot of the field; if the connection was dropped in the meantime, nothing is
            // sent.
            var connection = _connection;
            if (connection == null)
                return;

            /* Construct request */
            var sb = "";
            // Requests the root path, which NTRIP casters answer with their source table. The
            // empty line ends the headers.
            sb += "GET / HTTP/1.0\r\n";
            sb += "User-Agent: Brimeto NTRIP\r\n";
            sb += "Connection: Keep-Alive\r\n";
            sb += "\r\n";

            // The request is encoded as ASCII bytes and sent in a single SendData call.
            var requestData = global::System.Text.Encoding.ASCII.GetBytes(sb);
            connection.SendData(requestData);
        }

        //  =============================================================================

        private void ParseSourceTable(StreamReader reader)
        {
            Log.Instance<NTRIPSourceTableRequest>(this).Trace("[NTRIPRequest] ParseSourceTable entered.");

            var entries = new List<NTRIPSourceTableEntry>();

            String line = null;
            String[] split = null;
            var parseSucceeded = true;

            // Reads to the end of the buffer. Only records whose first ';'-separated field is
            // "str" in any case become entries, and other record types are skipped.
            do
            {
                try
                {
                    line = reader.ReadLine();
                }
                catch (Exception exception)
                {
                    // A read error ends the loop, publishes NoConnection and stops the table from
                    // being published.
                    Log.Instance<NTRIPSourceTableRequest>(this).DebugFormat("[NTRIPRequest] ParseSourceTable - Exception reading data.", new object[] { });
                    RequestCompleted.Publish(NTRIPRequestResponse.NoConnection, exception.Message);

                    line = null;
                    parseSucceeded = false;
                    Log.Instance<NTRIPSourceTableRequest>(this).Error(exception.Message, exception);
                }

                if (line != null)
                {
                    split = line.Split(';');
                    var pre = split[0].Trim().ToLower(CultureInfo.InvariantCulture);

                    if (pre == "str")
                    {
                        // The overload given coordinates is used only when a position was
                        // supplied, and a null entry from either overload is skipped.
                        var entry = _positionValid ? NTRIPSourceTableEntry.FromString(split, _latitudeRadians, _longitudeRadians)
                            : NTRIPSourceTableEntry.FromString(split);

                        if (entry != null)
                            entries.Add(entry);
                    }
                }
            }
            while (line != null);

            if (parseSucceeded)
            {

                // OrderBy is stable, so entries with equal DistanceKM keep their order in the
                // table. The success text is fixed even when the header was LINKTABLE.
                SourceTableReceived.Publish(new NTRIPSourceTable(entries.OrderBy(entry => entry.DistanceKM).ToList()));
                RequestCompleted.Publish(NTRIPRequestResponse.Success, "SOURCETABLE 200 OK");
            }
        }

        //  =============================================================================

        private void ParseStreamData(StreamReader reader)
        {
            Log.Instance<NTRIPSourceTableRequest>(this).Trace("[NTRIPRequest] ParseStreamData entered");

            string response = null;

            try
            {
                // The first line of the buffer is the caster's status line, and the same reader
                // continues after it for the table body.
                response = reader.ReadLine();
            }
            catch (Exception exception)
            {
                Log.Instance<NTRIPSourceTableRequest>(this).DebugFormat("[NTRIPRequest] ParseStreamData - Exception reading data.", new object[] { });
                RequestCompleted.Publish(NTRIPRequestResponse.NoResponse, exception.Message);
                Log.Instance<NTRIPSourceTableRequest>(this).Error(exception.Message, exception);
                return;
            }

            // An empty buffer, where no bytes arrived, is reported as UnknownResponse.
            if (response == null)
            {
                Log.Instance<NTRIPSourceTableRequest>(this).DebugFormat("[NTRIPRequest] ParseStreamData - StreamReader returned null at reader.ReadLine()", new object[] { });
                RequestCompleted.Publish(NTRIPRequestResponse.UnknownResponse, "No data returned in stream");
                return;
            }

            var trimResponse = response.Trim().ToLower(CultureInfo.InvariantCulture);

            // The line is compared after trimming and lowercasing, so "SOURCETABLE 200 OK" or
            // "LINKTABLE 200 OK" match in any case.
            if ((trimResponse == "sourcetable 200 ok") || (trimResponse == "linktable 200 ok"))
            {
                ParseSourceTable(reader);
            }
            else
            {
                // The original line, untrimmed, is passed on so it can be reported unchanged.
                ParseErrorResponse(response);
            }
        }

        //  =============================================================================

        private void OnDataBufferReceived(byte[] data)
        {
            // The bytes are decoded as UTF-8 only for the trace log; the buffer keeps the raw
            // bytes.
            Log.Instance<NTRIPSourceTableRequest>(this).TraceFormat("[NTRIPRequest] Data: {0}", Encoding.UTF8.GetString(data));

            // A snapshot, so bytes arriving after OnEndOfConnection has taken the buffer are
            // dropped rather than written to a stream being parsed.
            var memoryStream = _memoryStream;
            if (memoryStream != null)
                memoryStream.Write(data, 0, data.Length);
        }

        //  =============================================================================

        private void OnStatusChanged(ConnectionStatus status)
        {
            Log.Instance<NTRIPSourceTableRequest>(this).TraceFormat("[NTRIPRequest] OnStatusChanged entered. status: {0}", status.ToString());

            // Only an idle status of Closed counts as the end of the reply, and it is handled as
            // an expected end.
            if (status.IdleStatus != IdleStatus.Closed)
                return;
            OnEndOfConnection(false);
        }

        //  =============================================================================

        private void OnEndOfConnection(bool unexpected)
        {
            Log.Instance<NTRIPSourceTableRequest>(this).TraceFormat("[NTRIPRequest] OnEndOfConnection entered. unexpected: {0}", unexpected);

            if (unexpected)
            {
                Log.Instance<NTRIPSourceTableRequest>(this).DebugFormat("[NTRIPRequest] Unexpected End Of Connection reached", new object[] { });
            }
            else
            {
                Log.Instance<NTRIPSourceTableRequest>(this).DebugFormat("[NTRIPRequest] End Of Connection reached", new object[] { });
            }

            Log.Instance<NTRIPSourceTableRequest>(this).DebugFormat("[NTRIPRequest] Disconnected.", new object[] { });

            // The connection is closed first so no further data is written into the buffer while
            // it is parsed.
            CloseConnection();

            // Taking and clearing the buffer means that if both StatusChanged and EndOfConnection
            // fire, the reply is parsed only once.
            var memoryStream = _memoryStream;
            _memoryStream = null;

            if (memoryStream != null)
            {
                Log.Instance<NTRIPSourceTableRequest>(this).DebugFormat("[NTRIPRequest] Parsing stream data...", new object[] { });
                // Writes left the position at the end, so the stream is rewound before reading.
                memoryStream.Seek(0, SeekOrigin.Begin);
                ParseStreamData(new StreamReader(memoryStream));
                CloseMemoryStream(memoryStream);
                Log.Instance<NTRIPSourceTableRequest>(this).DebugFormat("[NTRIPRequest] Parsing stream data...Completed", new object[] { });
            }


            // _isStarted is null after Dispose. Otherwise it is reset so another Start can run.
            if (_isStarted != null)
                _isStarted.Reset();
        }

        //  =============================================================================

        private void Dispose(bool disposing)
        {
            Log.Instance<NTRIPSourceTableRequest>(this).TraceFormat("[NTRIPRequest] Dispose entered. disposing: {0}", disposing);

            // A false argument does nothing, so only the managed teardown path releases anything.
            if (!disposing)
                return;

            CloseConnection();

            var memoryStream = _memoryStream;
            _memoryStream = null;

            CloseMemoryStream(memoryStream);

            // Swapping the field to null first makes OnEndOfConnection skip its reset once the
            // handle is closed.
            var isStarted = _isStarted;
            _isStarted = null;
            if (isStarted != null)
            {
                isStarted.Close();
                isStarted = null;
            }
        }
    }

    //  =============================================================================
}
