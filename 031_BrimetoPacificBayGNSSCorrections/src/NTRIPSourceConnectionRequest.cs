/*
 * Opens an NTRIP caster stream for one mount point over a caller-supplied network connection and
 * hands that connection back once the caster accepts. Start stores the mount point and credentials
 * and queues OnStartThread on the thread pool, which runs Connect (with OpenConnection underneath)
 * and then SendRequest. Replies arrive in OnDataBufferReceived, which buffers bytes in
 * _memoryStream until a full first line exists and then lets ParseResponse and ParseErrorResponse
 * decide the outcome. Outcomes are reported through RequestCompleted, with HTTPStatusReceived for
 * HTTP errors and SourceConnectionReceived on success. _isStarted blocks a second run and is reset
 * on failure or end of connection.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Brimeto.PacificBay.Connections.Core;
using Brimeto.PacificBay.Connections.Network;
using Brimeto.PacificBay.Core;
using Brimeto.Logging;

namespace Brimeto.PacificBay.GNSS.Corrections
{
    public class NTRIPSourceConnectionRequest : IDisposable
    {
        /// <summary>
        /// Holds the connection only while this request owns it; it is cleared on success, so
        /// Dispose leaves a handed-over connection alone.
        /// </summary>
        private INetworkConnection _connection;
        /// <summary>
        /// These two flags record whether this class itself called Connect or Open, so
        /// CloseConnection undoes only those steps; a connection supplied already open stays open.
        /// </summary>
        private bool _weConnected;
        private bool _weOpened;
        /// <summary>
        /// Manual-reset event used as a started flag. It is set in Start and reset on every failure
        /// path and on end of connection, but not on success, so Start returns false after a
        /// successful handoff.
        /// </summary>
        private EventWaitHandle _isStarted = new ManualResetEvent(false);

        public event ProtectedEventHandler<NTRIPRequestResponse, string> RequestCompleted;
        public event ProtectedEventHandler<HttpStatusCode> HTTPStatusReceived;
        public event ProtectedEventHandler<INetworkConnection> SourceConnectionReceived;

        /// <summary>
        /// Accumulates reply bytes until the first line is complete; while it is null,
        /// OnDataBufferReceived drops incoming data.
        /// </summary>
        private MemoryStream _memoryStream;
        private string _mountPoint;
        private string _username;
        private string _password;

        public NTRIPSourceConnectionRequest()
        {
        }

        /// <summary>
        /// Returns true as soon as the work is queued, not when the caster answers; the real
        /// outcome arrives later through RequestCompleted on a pool thread. Returns false if a run
        /// is already in progress.
        /// </summary>
        public bool Start(INetworkConnection connection, string mountPoint, string username, string password)
        {
            // A zero timeout makes WaitOne only test the event, without blocking.
            if (_isStarted.WaitOne(0, false))
            {
                return false;
            }

            // The flag is set before queuing, so a second Start issued before the worker runs is
            // rejected.
            _isStarted.Set();
            bool result = false;

            try
            {
                _mountPoint = mountPoint;
                _username = username;
                _password = password;

                ThreadPool.QueueUserWorkItem(o =>
                {
                    OnStartThread(connection);
                });
                result = true;
            }
            catch (Exception exception)
            {
                // Cleared so that a later Start can try again.
                _isStarted.Reset();
                Log.Instance(this).Error(exception.Message, exception);
            }

            return result;
        }

        public void Dispose()
        {
            Log.Instance(this).Trace("[NTRIPRequest] Dispose entered.");

            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Prepares a fresh reply buffer and opens the connection. When opening fails, it publishes
        /// NoConnection and returns false, so the caller only has to reset the started flag.
        /// </summary>
        private bool Connect(INetworkConnection connection)
        {
            Log.Instance(this).TraceFormat("[NTRIPRequest] Connect entered.");

            MemoryStream memoryStream = null;
            try
            {
                // Detaches any connection left from an earlier run, so its handlers stop writing
                // into the new buffer; that connection is closed only if this class opened it.
                var request = _connection;
                _connection = null;

                if (request != null)
                {
                    request.EndOfConnection -= OnEndOfConnection;
                    request.DataBufferReceived -= OnDataBufferReceived;
                }

                if (request != null && _weOpened)
                {
                    request.Close();
                    request = null;

                    _weOpened = false;
                }

                Log.Instance(this).Debug("[NTRIPConnectionRequest] Started.");

                // The buffer must exist before OpenConnection subscribes OnDataBufferReceived,
                // because that handler discards data while _memoryStream is null.
                memoryStream = new MemoryStream();
                _memoryStream = memoryStream;

                if (!OpenConnection(connection))
                {
                    _memoryStream = null;
                    CloseMemoryStream(memoryStream);
                    RequestCompleted.Publish(NTRIPRequestResponse.NoConnection, "");
                    return false;
                }

                return true;
            }
            catch (Exception exception)
            {
                Log.Instance(this).Debug("[NTRIPRequest] Source Request Exception.");
                Log.Instance(this).Error(exception.Message, exception);
                RequestCompleted.Publish(NTRIPRequestResponse.NoResponse, exception.Message);
                _memoryStream = null;
                CloseMemoryStream(memoryStream);
            }

            RequestCompleted.Publish(NTRIPRequestResponse.NoConnection, "");
            return false;

        }


        /// <summary>
        /// Runs on the pool thread. SendRequest is reached only after Connect succeeds, and any
        /// failure clears the started flag.
        /// </summary>
        private void OnStartThread(INetworkConnection connection)
        {
            Log.Instance(this).TraceFormat("[NTRIPRequest] OnStartThread entered.");

            try
            {
                if (Connect(connection))
                {
                    SendRequest();
                }
                else
                {
                    _isStarted.Reset();
                }
            }
            catch (Exception exception)
            {
                _isStarted.Reset();
                Log.Instance(this).Error(exception.Message, exception);
            }
        }

        /// <summary>
        /// Subscribes the handlers and stores _connection before connecting, so the CloseConnection
        /// calls on failure can unsubscribe and undo whatever this method already did.
        /// </summary>
        private bool OpenConnection(INetworkConnection connection)
        {
            try
            {
                // Releases any connection this request still holds.
                CloseConnection();

                connection.Settings.IdleTimeout = 15000;

                connection.DataBufferReceived += OnDataBufferReceived;
                connection.EndOfConnection += OnEndOfConnection;

                _connection = connection;

                // Connect and Open are each attempted only when the connection is not already in
                // that state, and each flag is set only after this class's own call succeeded.
                if (!connection.IsConnected)
                {
                    if (!connection.Connect())
                    {
                        CloseConnection();
                        return false;
                    }

                    _weConnected = true;
                }

                if (!connection.IsOpen)
                {
                    if (!connection.Open())
                    {
                        CloseConnection();
                        return false;
                    }

                    _weOpened = true;
                }

                return true;
            }
            catch (Exception exception)
            {
                Log.Instance(this).Error(exception.Message, exception);
            }

            return false;
        }

        /// <summary>
        /// Swaps _connection to null first, so handlers running at the same time see no connection
        /// and return early. Disconnect precedes Close, errors from either are logged, and both
        /// ownership flags are cleared. It does nothing when no connection is held.
        /// </summary>
        private void CloseConnection()
        {
            var request = _connection;
            _connection = null;

            if (request != null)
            {
                request.EndOfConnection -= OnEndOfConnection;
                request.DataBufferReceived -= OnDataBufferReceived;

                try
                {
                    if (_weConnected) { request.Disconnect(); }
                    if (_weOpened) { request.Close(); }
                }
                catch (Exception exception)
                {
                    Log.Instance(this).Error(exception.Message, exception);
                }

                request = null;

                _weOpened = false;
                _weConnected = false;
            }
        }

        /// <summary>
        /// Accepts null and logs close errors instead of throwing them.
        /// </summary>
        private void CloseMemoryStream(MemoryStream memoryStream)
        {
            if (memoryStream == null)
            {
                return;
            }

            try
            {
                memoryStream.Close();
                memoryStream.Dispose();
                memoryStream = null;
            }
            catch (Exception exception)
            {
                Log.Instance(this).Error(exception.Message, exception);
            }
        }

        /// <summary>
        /// Builds the NTRIP GET for the stored mount point. For example, mount point MP1 gives the
        /// request line GET /MP1 HTTP/1.1, followed by fixed headers and a blank line that ends the
        /// header block.
        /// </summary>
        private void SendRequest()
        {
            Log.Instance(this).Trace("[NTRIPRequest] SendRequest entered.");

            var connection = _connection;
            if (null == connection)
            {
                return;
            }

            string serverRequest = "GET /" + _mountPoint + " HTTP/1.1\r\nUser-Agent: NTRIP Brimeto\r\nAccept: */*\r\nConnection: Keep-Alive\r\n";
            // A parallel copy with the credentials masked is what gets logged, so the Base64
            // credentials are not written to the trace log here.
            string loggedRequest = serverRequest;

            // Basic authorization is added only when both username and password are non-empty;
            // otherwise the request goes out without credentials.
            if (!string.IsNullOrEmpty(_username) && !string.IsNullOrEmpty(_password))
            {
                serverRequest += "Authorization: Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes(_username + ":" + _password)) + "\r\n";
                loggedRequest += "Authorization: Basic ***\r\n";
            }

            serverRequest += "\r\n";
            loggedRequest += "\r\n";

            Log.Instance(this).TraceFormat("[NTRIPRequest] Making server request with the following:\n{0}", loggedRequest);

            connection.SendData(Encoding.ASCII.GetBytes(serverRequest));
        }

        /// <summary>
        /// Turns a non-ICY first line into a published outcome. Example: HTTP/1.1 401 Unauthorized
        /// splits into HTTP/1.1 and 401, giving Unauthorized on HTTPStatusReceived and then
        /// HTTPResponse. SOURCETABLE 200 OK fails the http/ prefix test and is published as
        /// UnknownResponse, with no status.
        /// </summary>
        private void ParseErrorResponse(string response)
        {
            Log.Instance(this).TraceFormat("[NTRIPRequest] ParseErrorResponse entered. response: {0}", response);

            // A blank or whitespace-only line counts as no response, and nothing is published on
            // HTTPStatusReceived.
            if (string.IsNullOrEmpty(response.Trim().ToLower(global::System.Globalization.CultureInfo.InvariantCulture)))
            {
                RequestCompleted.Publish(NTRIPRequestResponse.NoResponse, "");
                return;
            }

            HttpStatusCode httpStatusCode = HttpStatusCode.InternalServerError;
            // Reply was a NTRIP error response
            if (!response.Contains("ERROR - Bad Password"))
            {
                // Any line without the Bad Password text must start with an HTTP token, and its
                // second space-separated token is read as the numeric status.
                string[] values = response.Split(' ');
                if (!values[0].Trim().ToLower().StartsWith("http/", StringComparison.Ordinal))
                {
                    // First element was not the protocol
                    RequestCompleted.Publish(NTRIPRequestResponse.UnknownResponse, response);
                    return;
                }

                try
                {
                    // For HTTP/1.1 404 Not Found the cast yields NotFound. A missing or
                    // non-numeric second token throws and falls back to InternalServerError.
                    httpStatusCode = (HttpStatusCode)(int.Parse(values[1].Trim().ToLower(), global::System.Globalization.CultureInfo.InvariantCulture));
                }
                catch (Exception exception)
                {
                    Log.Instance(this).Error(exception.Message, exception);
                    httpStatusCode = HttpStatusCode.InternalServerError;
                }
            }
            else
            {
                // The caster's Bad Password text maps straight to Unauthorized, without further
                // parsing.
                httpStatusCode = HttpStatusCode.Unauthorized;
            }

            HTTPStatusReceived.Publish(httpStatusCode);
            RequestCompleted.Publish(NTRIPRequestResponse.HTTPResponse, response);
        }

        /// <summary>
        /// Only ICY 200 OK, compared after trimming and lower-casing, means the caster is
        /// streaming. Every other line goes to ParseErrorResponse, which publishes the failure.
        /// </summary>
        private bool ParseResponse(string line)
        {
            Log.Instance(this).TraceFormat("[NTRIPRequest] ParseResponse entered. response: {0}", line);

            bool result = false;

            string response = line.Trim().ToLower(global::System.Globalization.CultureInfo.InvariantCulture);
            if (response == "icy 200 ok")
            {
                // Reply was NTRIP data stream
                result = true;
            }
            else
            {
                ParseErrorResponse(line);
            }

            return result;
        }

        /// <summary>
        /// Replies may arrive split across buffers, so bytes are appended and the first line is
        /// read only once a newline byte is present. Example: ICY 200 arrives with no newline and
        /// is kept; then OK plus CRLF arrives, and ReadLine returns ICY 200 OK without the
        /// terminator.
        /// </summary>
        private void OnDataBufferReceived(byte[] data)
        {
            if (Log.Instance(this).IsTraceEnabled)
            {
                Log.Instance(this).TraceFormat("[NTRIPRequest] OnDataBufferReceived entered. data: \n  {0}", data.PrettyPrint());
            }

            var connection = _connection;
            if (connection == null)
            {
                return;
            }
            var memoryStream = _memoryStream;
            if (memoryStream == null)
            {
                return;
            }

            memoryStream.Write(data, 0, data.Length);
            // Reading starts at offset zero; the later seek to the end makes the next chunk append
            // after what is already buffered.
            memoryStream.Seek(0, SeekOrigin.Begin);
            string firstLine = Array.IndexOf(memoryStream.ToArray(), (byte)'\n') >= 0 ? new StreamReader(memoryStream).ReadLine() : null;

            memoryStream.Seek(0, SeekOrigin.End);
            // An empty first line, such as a reply starting with a bare line break, decides
            // nothing, and the request keeps waiting for more data.
            if (!string.IsNullOrEmpty(firstLine))
            {
                // Handlers are removed first, so this request stops reacting to the connection
                // whether it is handed over or closed.
                connection.DataBufferReceived -= OnDataBufferReceived;
                connection.EndOfConnection -= OnEndOfConnection;

                connection.Rewind();

                if(ParseResponse(firstLine))
                {
                    CloseMemoryStream(memoryStream);
                    _memoryStream = null;

                    // On success the connection goes to SourceConnectionReceived subscribers and
                    // _connection is cleared, so neither CloseConnection nor Dispose touches it
                    // afterwards; the started flag stays set.
                    SourceConnectionReceived.Publish(connection);
                    RequestCompleted.Publish(NTRIPRequestResponse.Success, "");
                    _connection = null;
                }
                else
                {
                    // ParseErrorResponse has already published its own outcome, and NoConnection
                    // follows. The connection is then closed as far as this class opened it, and
                    // the flag is cleared for a retry.
                    RequestCompleted.Publish(NTRIPRequestResponse.NoConnection, "Failed to open connection");
                    _memoryStream = null;
                    CloseConnection();
                    CloseMemoryStream(memoryStream);
                    _isStarted.Reset();
                }
            }
        }

        /// <summary>
        /// Raised by the connection while the request is still subscribed. It releases the
        /// connection and buffer and allows Start again.
        /// </summary>
        private void OnEndOfConnection(bool unexpected)
        {
            Log.Instance(this).Trace("[NTRIPRequest] OnEndOfConnection entered.");

            CloseConnection();

            var memoryStream = _memoryStream;
            _memoryStream = null;
            CloseMemoryStream(memoryStream);
            _isStarted.Reset();
        }

        /// <summary>
        /// Releases the held connection (undoing only what this class did), the reply buffer and
        /// the started event. A connection already handed over on success is unaffected, because
        /// _connection is null by then.
        /// </summary>
        private void Dispose(bool disposing)
        {
            Log.Instance(this).TraceFormat("[NTRIPRequest] Dispose entered. disposing: {0}", disposing);

            if (disposing)
            {
                CloseConnection();

                var memoryStream = _memoryStream;
                _memoryStream = null;
                CloseMemoryStream(memoryStream);

                var isStarted = _isStarted;
                _isStarted = null;
                if (isStarted != null)
                {
                    isStarted.Close();
                    isStarted = null;
                }
            }
        }
    }
}
