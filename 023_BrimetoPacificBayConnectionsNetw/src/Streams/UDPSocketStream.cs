/*
 * Lets Stream callers exchange UDP datagrams with one remote end point. Read never waits for the
 * network: when nothing is buffered it starts a receive and returns 0, so callers poll. Each
 * completed receive re-arms the next one before appending its datagram. Write hands each call to
 * BeginSend and returns without waiting. Three locks split the shared state: buffer and read
 * position, receive arming and completion, and sending. Socket errors, failed sends and empty or
 * failed receives run CloseClient; after that, Write returns silently and a Read with nothing
 * buffered throws EndOfStreamException.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.IO;
using Brimeto.Logging;
using Brimeto.PacificBay.Core;

namespace Brimeto.PacificBay.Connections.Network.Streams
{
    /// <summary>
    /// Stream over a UdpClient bound to a local end point and sending to one remote end point;
    /// receives run through BeginReceive and buffer into a MemoryStream that Read drains.
    /// </summary>
    public class UDPSocketStream : Stream
    {
        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override bool CanWrite
        {
            get { return true; }
        }

        /// <summary>
        /// Counts bytes waiting in the socket, not bytes already buffered for Read. Returns -1 once
        /// the client is closed.
        /// </summary>
        public override long Length
        {
            get { return Socket != null ? Socket.Available : -1; }
        }

        public override long Position
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Set by Connect and nulled by CloseClient; only Length reads it.
        /// </summary>
        private Socket Socket
        {
            get;
            set;
        }

        public UDPSocketStream(IPAddress address, int port)
        {
            Connect(address, port);
        }

        public UDPSocketStream(Uri uri)
        {
            Connect(uri);
        }

        /// <summary>
        /// Stream.Close also calls Dispose(true), which runs CloseClient a second time. That second
        /// call returns early because _udpClient is already null.
        /// </summary>
        public override void Close()
        {
            CloseClient();
            base.Close();
        }

        public override void Flush()
        {
        }

        /// <summary>
        /// Serves buffered bytes first, advancing _dataStreamPosition, and empties the buffer once
        /// it is fully read. With 10 bytes buffered and count 4, successive calls return 4, 4 and
        /// then 2, after which the buffer is reset to length 0. Returns 0 when the buffer is empty,
        /// arming a receive only if none is pending.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            if (count == 0)
            {
                return 0;
            }

            lock (_dataStreamLock)
            {
                int receivedDataCount = 0;
                int dataStreamRemaining = (int)_dataStream.Length;
                if (dataStreamRemaining > 0)
                {
                    int availableDataCount = (int)((long)dataStreamRemaining - _dataStreamPosition);
                    if (availableDataCount > 0)
                    {
                        int copyDataCount = availableDataCount < count ? availableDataCount : count;
                        _dataStream.Seek(_dataStreamPosition, SeekOrigin.Begin);
                        receivedDataCount = _dataStream.Read(buffer, offset, copyDataCount);
                        _dataStreamPosition += receivedDataCount;
                        availableDataCount -= receivedDataCount;
                    }

                    if (availableDataCount <= 0)
                    {
                        _dataStream.SetLength(0);
                        _dataStreamPosition = 0;
                    }
                    return receivedDataCount;
                }
            }

            if (_dataStream.Length == 0 && _asyncReadResult == null)
            {
                lock (_receiveLock)
                {
                    _dataStreamPosition = 0;

                    try
                    {
                        // After CloseClient, _udpClient is null, so Receive throws
                        // ArgumentNullException, which is reported here as end of stream.
                        _asyncReadResult = Receive(_udpClient, OnReceiveCompleted, null);
                    }
                    catch (SocketException)
                    {
                        // A socket failure closes the client before rethrowing, so later Writes do
                        // nothing.
                        CloseClient();
                        throw;
                    }
                    catch (ArgumentNullException)
                    {
                        throw new EndOfStreamException();
                    }
                }
            }

            return 0;
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotImplementedException();
        }

        public override void SetLength(long value)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Each call is one datagram of the count bytes from buffer[offset]. Does nothing after the
        /// client is closed.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
        {
            lock (_sendLock)
            {
                UdpClient udpClient = _udpClient;
                if (udpClient == null)
                {
                    return;
                }

                IPEndPoint remoteEndPoint = _remoteEndPoint;
                if (remoteEndPoint == null)
                {
                    return;
                }

                try
                {
                    // Only the latest send is kept in _asyncWriteResult. The call returns without
                    // waiting, and OnSendCompleted finishes the send.
                    _asyncWriteResult = Send(udpClient, remoteEndPoint, buffer, offset, count, OnSendCompleted, null);
                }
                catch (SocketException)
                {
                    CloseClient();
                    throw;
                }
                catch (Exception exception)
                {
                    // Errors other than SocketException, such as buffer bounds that make the copy
                    // in Send throw, are logged and not rethrown.
                    this.Instance().Error(exception.Message, exception);
                }
            }
        }

        /// <summary>
        /// Closes the client first, so a pending receive completion finds _udpClient null and
        /// returns before touching the buffer. The buffer is then detached under _receiveLock and
        /// disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            CloseClient();

            MemoryStream memoryStream = null;
            lock (_receiveLock)
            {
                memoryStream = _dataStream;
                _dataStream = null;
            }

            if (memoryStream != null)
            {
                memoryStream.Dispose();
                memoryStream = null;
            }
        }

        protected virtual void Connect(Uri uri)
        {
            IPAddress address = IPAddressHelper.FromUri(uri);

            Connect(address, uri.Port);
        }

        /// <summary>
        /// The socket is bound to any local address and a free port, so receiving can start before
        /// the first send; it is not connected, and sends go to the remote end point.
        /// </summary>
        protected virtual void Connect(IPAddress address, int port)
        {
            IPEndPoint localEndPoint = new IPEndPoint(IPAddress.Any, 0);
            IPEndPoint remoteEndPoint = new IPEndPoint(address, port);

            UdpClient client = new UdpClient();
            client.Client.Bind(localEndPoint);
            Socket = client.Client;

            _udpClient = client;
            _localEndPoint = localEndPoint;
            _remoteEndPoint = remoteEndPoint;
        }

        /// <summary>
        /// Throws ArgumentNullException for a null client, which Read turns into
        /// EndOfStreamException. BeginReceive errors are logged and rethrown.
        /// </summary>
        protected virtual IAsyncResult Receive(UdpClient udpClient, AsyncCallback asyncCallback, object state)
        {
            if (udpClient == null)
            {
                throw new ArgumentNullException();
            }

            try
            {
                return udpClient.BeginReceive(asyncCallback, state);
            }
            catch (Exception exception)
            {
                this.Instance().Error(exception.Message, exception);
                throw;
            }
        }

        /// <summary>
        /// The BeginSend overload used takes no offset, so a nonzero offset first copies the count
        /// bytes into a new array. With offset 0, the first count bytes of the original array are
        /// sent.
        /// </summary>
        protected virtual IAsyncResult Send(UdpClient udpClient, IPEndPoint endPoint, byte[] buffer, int offset, int count, AsyncCallback asyncCallback, object state)
        {
            if (udpClient == null)
            {
                throw new ArgumentNullException();
            }

            if (offset != 0)
            {
                byte[] slice = new byte[count];
                Buffer.BlockCopy(buffer, offset, slice, 0, count);
                buffer = slice;
            }

            try
            {
                return udpClient.BeginSend(buffer, count, endPoint, asyncCallback, state);
            }
            catch (Exception exception)
            {
                this.Instance().Error(exception.Message, exception);
                throw;
            }
        }

        /// <summary>
        /// Runs when each BeginReceive completes, entirely under _receiveLock. It ends the receive
        /// and re-arms the next one before buffering, closing the client if re-arming fails. An
        /// empty or unreadable datagram also closes the client and stops here. Any received bytes
        /// are appended to the end of the buffer and passed to OnReceivedData.
        /// </summary>
        protected virtual void OnReceiveCompleted(IAsyncResult result)
        {
            lock (_receiveLock)
            {
                _asyncReadResult = null;

                UdpClient udpClient = _udpClient;
                if (udpClient == null)
                {
                    return;
                }

                IPEndPoint remoteEndPoint = _remoteEndPoint;
                if (remoteEndPoint == null)
                {
                    return;
                }

                int receivedDataCount = -1;
                byte[] receiveData = null;
                try
                {
                    // EndReceive overwrites only this local copy with the sender's end point.
                    // Sends still go to _remoteEndPoint, and datagrams from any sender are
                    // accepted.
                    receiveData = udpClient.EndReceive(result, ref remoteEndPoint);

                    if (receiveData != null)
                    {
                        receivedDataCount = receiveData.Length;
                    }
                }
                catch (Exception exception)
                {
                    this.Instance().Error(exception.Message, exception);
                }

                try
                {
                    _asyncReadResult = Receive(udpClient, OnReceiveCompleted, null);
                }
                catch (Exception)
                {
                    CloseClient();
                }

                if (receivedDataCount <= 0)
                {
                    CloseClient();
                    return;
                }

                lock (_dataStreamLock)
                {
                    // Appends at the end so bytes Read has not yet taken stay in place; Read seeks
                    // to its own saved position.
                    _dataStream.Seek(0, SeekOrigin.End);
                    _dataStream.Write(receiveData, 0, receivedDataCount);
                }

                OnReceivedData(receiveData);
            }
        }

        /// <summary>
        /// Hook for derived classes, called with each non-empty datagram after it is buffered,
        /// while _receiveLock is still held.
        /// </summary>
        protected virtual void OnReceivedData(byte[] receivedData)
        {
        }

        /// <summary>
        /// A send that throws or reports zero bytes closes the client, so later Writes return
        /// without sending.
        /// </summary>
        protected virtual void OnSendCompleted(IAsyncResult result)
        {
            lock (_sendLock)
            {
                UdpClient udpClient = _udpClient;
                if (udpClient == null)
                {
                    return;
                }

                int sentDataCount = -1;
                try
                {
                    sentDataCount = udpClient.EndSend(result);
                }
                catch (Exception)
                {
                    CloseClient();
                }

                if (sentDataCount <= 0)
                {
                    CloseClient();
                }
            }
        }

        /// <summary>
        /// Detaches the client and clears the end points and pending results, so Write, Read and
        /// the completions see a closed stream. A repeated call returns early because _udpClient is
        /// already null. Failures while closing are logged, not thrown.
        /// </summary>
        private void CloseClient()
        {
            UdpClient udpClient = _udpClient;
            _udpClient = null;

            Socket = null;

            if (udpClient == null)
            {
                return;
            }

            try
            {
                udpClient.Close();
                udpClient = Helpers.Dispose(udpClient);
            }
            catch (Exception ex)
            {
                this.Instance().Error(ex.Message, ex);
            }

            udpClient = null;

            _localEndPoint = null;
            _remoteEndPoint = null;

            _asyncReadResult = null;
            _asyncWriteResult = null;
        }

        private enum SocketError
        {
            TimedOut = 10060
        }

        private const int _connectTimeout = 30000;

        /// <summary>
        /// Holds bytes received but not yet read. _dataStreamPosition is the read offset into it
        /// and is reset to 0 when the buffer is emptied.
        /// </summary>
        private MemoryStream _dataStream = new MemoryStream();
        private long _dataStreamPosition;
        private object _dataStreamLock = new object();

        /// <summary>
        /// The pending receive. Null means none is armed, which lets Read start one.
        /// </summary>
        private IAsyncResult _asyncReadResult;
        private IAsyncResult _asyncWriteResult;

        private object _receiveLock = new object();
        private object _sendLock = new object();

        private UdpClient _udpClient;
        private IPEndPoint _remoteEndPoint;
        private IPEndPoint _localEndPoint;
    }
}
