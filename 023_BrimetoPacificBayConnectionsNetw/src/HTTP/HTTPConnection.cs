/*
 * Fetches one HTTP resource and feeds its body into the Connection publishing pipeline. Open
 * queues OnThreadEntry on the thread pool. OnThreadEntry builds the request and records and
 * publishes the status code. Only for a status in goodResponseCodes does it wrap the response
 * stream in a reader, which ReadThreadData drains through the base ReadData until the body ends or
 * the connection is interrupted. Each non-empty chunk is published as a buffer and byte by byte,
 * idle changes go out through the shared ConnectionStatus, and the loop finishes with Close.
 * Request failures and other statuses end the connection without reading a body.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Diagnostics;
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.Connections.Core;
using Brimeto.Logging;

namespace Brimeto.PacificBay.Connections.Network.HTTP
{
    public class HTTPConnection : Connection
    {
        /// <summary>
        /// Set only by the public constructor. The protected constructor leaves it null, and
        /// CreateRequest(null) then fails inside its catch and returns null.
        /// </summary>
        private Uri _uri;
        /// <summary>
        /// Non-null only while OnThreadEntry runs ReadThreadData on a response body. OnReadData and
        /// ReadThreadData treat null as nothing to read.
        /// </summary>
        private BinaryReader _temporaryReader;

        /// <summary>
        /// Raised with the status code of every response, including 4xx and 5xx replies recovered
        /// from a WebException.
        /// </summary>
        public virtual event ProtectedEventHandler<HttpStatusCode> ResponseReceived;

        /// <summary>
        /// Starts as OK and is overwritten each time a response or error response arrives. A
        /// request that fails without any response leaves the previous value in place.
        /// </summary>
        public HttpStatusCode LastStatusCode
        {
            get;
            private set;
        }

        /// <summary>
        /// Set true by HandleEOS to stop the read loop and cleared by Open. Checked between the
        /// steps of ReadThreadData and before each byte in PublishDataBytes.
        /// </summary>
        protected virtual bool IsInterrupted
        {
            get;
            set;
        }

        /// <summary>
        /// A single mutable instance whose ErrorStatus and IdleStatus are changed in place by
        /// OnReadData, CheckIdle and the read loop, then published as that same instance.
        /// </summary>
        protected ConnectionStatus ConnectionStatus
        {
            get;
            set;
        }

        /// <summary>
        /// Creates a new instance of the HTTPConnection.
        /// </summary>
        public HTTPConnection(Uri uri)
        {
            _uri = uri;

            CanSendData = true;

            _settings = new ConnectionSettings(60000);

            ConnectionStatus = new ConnectionStatus();

            LastStatusCode = HttpStatusCode.OK;
        }

        /// <summary>
        /// Returns true only when the base class opened and the worker was queued. The request runs
        /// later, so its failures surface as end-of-connection events rather than as a false
        /// result.
        /// </summary>
        public override bool Open()
        {
            if (!base.Open())
            {
                return false;
            }

            // Cleared before queuing, so a connection that HandleEOS stopped enters the read loop
            // again when reopened.
            IsInterrupted = false;

            return ThreadPool.QueueUserWorkItem(delegate(Object state)
            {
                OnThreadEntry();
            });
        }

        // exists for derivative classes
        protected HTTPConnection()
        {
        }

        /// <summary>
        /// Returns null instead of throwing. For a URI whose scheme does not yield an
        /// HttpWebRequest, the cast gives null, the next line throws, and the catch logs the error.
        /// </summary>
        protected virtual HttpWebRequest CreateRequest(Uri uri)
        {
            HttpWebRequest request = null;

            try
            {
                request = WebRequest.Create(uri) as HttpWebRequest;
                // Redirects are not followed, so a 3xx reply is handled as its own status rather
                // than as the redirected resource.
                request.AllowAutoRedirect = false;

                SetProxy(request);
            }
            catch (Exception exception)
            {
                this.Instance().Error(exception.Message, exception);
            }

            return request;
        }

        /// <summary>
        /// Sets both the system default proxy and the fixed User-Agent string on the request.
        /// </summary>
        protected void SetProxy(HttpWebRequest request)
        {
            request.Proxy = WebRequest.DefaultWebProxy;
            request.UserAgent = "Brimeto Product";
        }

        /// <summary>
        /// Returns false while sending is allowed, no error is set and the body has not ended,
        /// meaning an empty read is just idle; otherwise marks the end of the connection, stops
        /// the read loop and publishes the end (unexpected only after an error).
        /// </summary>
        protected virtual Boolean HandleEOS()
        {
            if (CanSendData && ConnectionStatus.ErrorStatus == ErrorStatus.None && !IsEndOfConnection)
            {
                return false;
            }

            IsEndOfConnection = true;
            IsInterrupted = true;
            PublishEndOfConnection(ConnectionStatus.ErrorStatus != ErrorStatus.None);

            return true;
        }

        /// <summary>
        /// An IdleTimeout of 0 turns idle detection off. Status is published only on the change to
        /// Idle: with a 60000 ms timeout and the timer at 60000 ms, the status becomes Idle once,
        /// and further empty reads publish nothing until data sets it back to NotIdle.
        /// </summary>
        protected virtual void CheckIdle(ConnectionStatus status, Stopwatch timer)
        {
            if (Settings.IdleTimeout != 0 && timer.ElapsedMilliseconds >= Settings.IdleTimeout && status.IdleStatus != IdleStatus.Idle)
            {
                status.IdleStatus = IdleStatus.Idle;
                PublishStatus(status);
            }
        }

        /// <summary>
        /// Reads at most 2048 bytes per call and trims the array to the count read, so a 700-byte
        /// read returns a 700-element array. Returns false with null data when there is no reader,
        /// at the end of the body, and on a read failure, which also sets and publishes ReadError.
        /// </summary>
        protected override bool OnReadData(ref byte[] connectionData)
        {
            // Works from a local copy, so the field being cleared after this check does not affect
            // this read.
            BinaryReader reader = _temporaryReader;
            if (reader == null)
            {
                return false;
            }

            Int32 actualByteCount = 0;
            Int32 requestedByteCount = 2048;

            connectionData = new byte[requestedByteCount];

            try
            {
                actualByteCount = reader.Read(connectionData, 0, requestedByteCount);
            }
            catch (Exception)
            {
                connectionData = null;

                ConnectionStatus.ErrorStatus = ErrorStatus.ReadError;
                PublishStatus(ConnectionStatus);
                return false;
            }

            if (actualByteCount == 0)
            {
                // The reader blocks until data arrives, so an empty read is the end of the body.
                connectionData = null;
                IsEndOfConnection = true;
                return false;
            }

            if (actualByteCount != connectionData.Length)
            {
                Array.Resize(ref connectionData, actualByteCount);
            }

            return true;
        }

        /// <summary>
        /// Runs on the thread-pool worker. No request ends the connection with false, while a
        /// non-good status or an exception ends it with true. A good status hands the body to
        /// ReadThreadData, which ends through HandleEOS. The response and the reader are disposed
        /// once reading returns.
        /// </summary>
        protected virtual void OnThreadEntry()
        {
            HttpWebRequest request = CreateRequest(_uri);
            if (request == null)
            {
                PublishEndOfConnection(false);
                return;
            }

            try
            {
                using (HttpWebResponse webResponse = request.GetResponse() as HttpWebResponse)
                {
                    LastStatusCode = webResponse.StatusCode;
                    // Subscribers see the status before any body data is published.
                    ResponseReceived.Publish(LastStatusCode);

                    if (goodResponseCodes.Contains(LastStatusCode))
                    {
                        using (BinaryReader reader = new BinaryReader(webResponse.GetResponseStream()))
                        {
                            if (reader != null)
                            {
                                // Stored in the field read by OnReadData and ReadThreadData, and
                                // cleared once ReadThreadData returns, before the using block
                                // disposes the reader.
                                _temporaryReader = reader;

                                ReadThreadData();
                                _temporaryReader = null;
                            }
                            else
                            {
                                PublishEndOfConnection(true);
                            }
                        }
                    }
                    else
                    {
                        PublishEndOfConnection(true);
                    }
                }
            }
            catch (Exception exception)
            {
                this.Instance().Error(exception.Message, exception);

                // A 4xx or 5xx reply makes GetResponse throw; its status is still recorded and
                // published.
                using (HttpWebResponse errorResponse = (exception as WebException)?.Response as HttpWebResponse)
                {
                    if (errorResponse != null)
                    {
                        LastStatusCode = errorResponse.StatusCode;
                        ResponseReceived.Publish(LastStatusCode);
                    }
                }

                PublishEndOfConnection(true);
            }
        }

        /// <summary>
        /// Loops until IsInterrupted. While suspended it waits 500 ms at a time; otherwise it reads
        /// a chunk. On an empty chunk it either idles for 250 ms or stops through HandleEOS; a
        /// non-empty chunk resets the idle timer, is published, and clears an Idle status. An
        /// exception in one pass is logged and the loop continues.
        /// </summary>
        protected void ReadThreadData()
        {
            if (_temporaryReader == null)
            {
                return;
            }

            byte[] receivedData = null;
            bool shouldPublishData = false;

            // Measures time without data for CheckIdle. Reset on data stops and zeroes it, and
            // Start after an empty read resumes it, so counting begins at the first empty read
            // after data.
            Stopwatch timer = new Stopwatch();
            timer.Start();

            // Never signalled, so WaitOne on it acts only as a timed sleep.
            EventWaitHandle waitEvent = new ManualResetEvent(false);
            while (!IsInterrupted)
            {
                try
                {
                    // SUSPENDED STATE

                    if (IsSuspended)
                    {
                        waitEvent.WaitOne(500);
                        continue;
                    }

                    if(IsInterrupted)
                    {
                        continue;
                    }

                    // reading
                    // reset the received data
                    receivedData = null;

                    // perform read operation
                    shouldPublishData = ReadData(ref receivedData);

                    // check interrupted
                    if (IsInterrupted)
                    {
                        continue;
                    }

                    // check data received
                    if (receivedData == null || receivedData.Length == 0)
                    {
                        // True means the connection has ended and IsInterrupted is now set, so the
                        // loop exits at its next check.
                        if (!HandleEOS())
                        {
                            CheckIdle(ConnectionStatus, timer);

                            waitEvent.WaitOne(250, false);
                        }

                        timer.Start();

                        continue;
                    }

                    timer.Reset();

                    if (IsInterrupted)
                    {
                        continue;
                    }

                    // read events

                    if (shouldPublishData)
                    {
                        // Publishes the same chunk again for as long as ShouldRewind is true after
                        // both publishes.
                        do
                        {
                            ShouldRewind = false;
                            PublishDataBuffer(receivedData);
                            PublishDataBytes(receivedData);
                        }
                        while (ShouldRewind);
                    }

                    // MUST SAVE THIS CHECK UNTIL END
                    if (ConnectionStatus.IdleStatus != IdleStatus.NotIdle)
                    {
                        // Published only when the status actually changes, so steady traffic sends
                        // no repeated status events.
                        ConnectionStatus.IdleStatus = IdleStatus.NotIdle;
                        PublishStatus(ConnectionStatus);
                    }
                }
                catch (Exception exception)
                {
                    this.Instance().Error(exception.Message, exception);
                }
            }

            // Runs once the loop has ended, at the end of the body or after an error.
            waitEvent = Helpers.Dispose(waitEvent);

            Close();
        }

        /// <summary>
        /// Publishes the chunk one byte at a time through PublishData, stopping early once
        /// interrupted. While suspended, each pass waits 500 ms.
        /// </summary>
        protected void PublishDataBytes(byte[] data)
        {
            EventWaitHandle waitEvent = new ManualResetEvent(false);
            foreach (byte datum in data)
            {
                if (IsInterrupted)
                {
                    break;
                }

                if (IsSuspended)
                {
                    waitEvent.WaitOne(500);
                    continue;
                }

                PublishData(datum);
            }

            waitEvent = Helpers.Dispose(waitEvent);
        }

        protected override void OnSendData(Byte[] data, out Int32 sentByteCount)
        {
            throw new NotImplementedException();
        }

        protected override void OnSendData(Transaction transaction)
        {
            throw new NotImplementedException();
        }

        protected override void OnSendData(EventWaitHandle waitEvent, Byte[] data)
        {
            throw new NotImplementedException();
        }

        protected override void OnSendData(EventWaitHandle waitEvent, Transaction transaction)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Only these 2xx statuses lead to reading the body. Any other status returned by
        /// GetResponse ends the connection without reading.
        /// </summary>
        protected static List<HttpStatusCode> goodResponseCodes = new List<HttpStatusCode>()
        {
            HttpStatusCode.Created
            , HttpStatusCode.Accepted
            , HttpStatusCode.OK
            , HttpStatusCode.NoContent
            , HttpStatusCode.NonAuthoritativeInformation
            , HttpStatusCode.PartialContent
            , HttpStatusCode.ResetContent
        };
    }
}
