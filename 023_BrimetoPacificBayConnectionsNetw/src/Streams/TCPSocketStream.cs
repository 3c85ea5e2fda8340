using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

using Brimeto.Logging;

namespace Brimeto.PacificBay.Connections.Network.Streams
{
	/// <summary>
	/// A simple <see cref="System.IO.Stream"/> using TCP sockets for communication.
	/// </summary>
	public class TCPSocketStream : System.IO.Stream
	{
		#region Constants

		/// <summary>
		/// Milliseconds to wait for a TCP connect before giving up.
		/// </summary>
		private const int _connectTimeout = 30000; // 30 seconds
		private const int _defaultBufferSize = 2048;

		#endregion Constants

		#region Enumerations

		/// <summary>
		/// Shadows System.Net.Sockets.SocketError inside this class. Timeouts, refused connects and
		/// failed socket creation are all reported with this one code.
		/// </summary>
		private enum SocketError { TimedOut = 10060 }

		#endregion Enumerations

		#region Fields

		/// <summary>
		/// Read cursor into _dataStream. Both are guarded by _dataStreamLock, because the receive
		/// callback appends while Read consumes.
		/// </summary>
		private long _dataStreamPosition;
		private IAsyncResult _asyncReadResult;
		private IAsyncResult _asyncWriteResult;
		private byte[] _readBuffer;
		private System.IO.MemoryStream _dataStream = new System.IO.MemoryStream();
		private object _dataStreamLock = new object();

		#endregion Fields

		#region Properties 

		/// <summary>
		/// Overridden method for determining if the stream supports reading.
		/// </summary>
		public override bool CanRead
		{
			get { return true; }
		}

		/// <summary>
		/// Overridden method for determining if the stream supports seeking.
		/// </summary>
		public override bool CanSeek
		{
			get { return false; }
		}

		/// <summary>
		/// Overridden method for determining if the stream supports writing.
		/// </summary>
		public override bool CanWrite
		{
			get { return true; }
		}

		/// <summary>
		/// Gets the legnth of the stream.
		/// </summary>
		public override long Length
		{
			// Reports bytes waiting in the socket, not bytes already buffered for Read. It is -1
			// once closed.
			get { return Socket != null ? Socket.Available : -1; }
		}

		/// <summary>
		/// Gets the stream position.
		/// </summary>
		public override long Position
		{
			get { throw new NotImplementedException(); }
			set { throw new NotImplementedException(); }
		}

		/// <summary>
		/// Gets the current socket.
		/// </summary>
		private Socket Socket { get; set; }

		#endregion Properties 

		#region Constructors

		/// <summary>
		/// Constructs a <see cref="TCPSocketStream"/> with specified parameters.
		/// </summary>
		/// <param name="socket">A <see cref="Socket"/> previously properly connected.</param>
		public TCPSocketStream(Socket socket)
		{
			if (socket == null)
			{
				throw new ArgumentNullException();
			}
			Socket = socket;
		}

		/// <summary>
		/// Constructs a <see cref="TCPSocketStream"/> with specified parameters.
		/// </summary>
		/// <param name="address"><see cref="IPAddress"/> to connect to.</param>
		/// <param name="port">Port on remote device to connect to.</param>
		public TCPSocketStream(IPAddress address, int port)
		{
			Connect(address, port);
		}

		/// <summary>
		/// Constructs a <see cref="TCPSocketStream"/> with specified parameters.
		/// </summary>
		/// <param name="uri"><see cref="Uri"/> of remote device to connecto to.</param>
		public TCPSocketStream(Uri uri)
		{
			Connect(uri);
		}
		#endregion Constructors

		#region Methods

		/// <summary>
		/// Overridden method for closing a stream.
		/// </summary>
		public override void Close()
		{
			CloseSocket();
			base.Close();
		}

		/// <summary>
		/// Overridden method for flushing a stream.
		/// </summary>
		public override void Flush()
		{
			return;
		}

		/// <summary>
		/// Overridden method for reading from a stream.
		/// </summary>
		/// <param name="buffer">Buffer.</param>
		/// <param name="offset">Buffer offset for data copying.</param>
		/// <param name="count">Maximum number of bytes to read.</param>
		/// <returns>Number of actual bytes read.</returns>
		public override int Read(byte[] buffer, int offset, int count)
		{
			if (count == 0)
			{
				return 0;
			}
			var dataStream = _dataStream;
			if (dataStream == null)
			{
				// -1 after Dispose, distinct from the 0 returned when no data has arrived yet.
				return -1;
			}

			lock (_dataStreamLock)
			{
				// Read available data
				int length = 0;
				// Buffered data is served first. Example: with 100 bytes buffered and count 40,
				// successive reads return 40, 40 and 20. After the last, the buffer is truncated
				// and the cursor reset so it does not keep growing.
				int dataStreamLength = (int)dataStream.Length;
				if (dataStreamLength > 0)
				{
					int remainingData = (int)(dataStreamLength - _dataStreamPosition);
					if (remainingData > 0)
					{
						int requestedData = remainingData < count ? remainingData : count;
						dataStream.Seek(_dataStreamPosition, System.IO.SeekOrigin.Begin);
						length = dataStream.Read(buffer, offset, requestedData);
						_dataStreamPosition += length;
						remainingData -= length;

					}
					if (remainingData <= 0)
					{
						dataStream.SetLength(0);
						_dataStreamPosition = 0;
					}
					return length;
				}
			}

			// Only the first Read with an empty buffer starts receiving. OnReceiveCompleted then
			// re-arms itself, so _asyncReadResult stays set and later Reads only drain the buffer.
			// Read never blocks; 0 here means nothing has arrived yet, not end of stream. A closed
			// socket ends the stream even if a re-armed receive that completed at once (the peer
			// sent and closed together) left _asyncReadResult set after CloseSocket cleared it.
			if (dataStream.Length == 0 && (_asyncReadResult == null || Socket == null))
			{
				// Reset position if all data was read
				_dataStreamPosition = 0;
				// Read some data
				var readBuffer = _readBuffer = new byte[count];
				
				try
				{   // Get some more data
					var socket = Socket;
					if (socket != null)
					{
						// The first receive uses a buffer of the caller's count;
						// OnReceiveCompleted grows it to 2048 bytes when smaller.
						_asyncReadResult = socket.BeginReceive(readBuffer, 0, count, SocketFlags.None, new AsyncCallback(OnReceiveCompleted), null);
					}
					else
                    {
						// A closed socket ends reading with EndOfStreamException, which the
						// SocketException handler below does not catch.
						throw new System.IO.EndOfStreamException();
                    }
				}
				catch (System.Net.Sockets.SocketException)
				{
					CloseSocket();
					throw;
				}
			}
			return 0;
		}

		/// <summary>
		/// Overridden method for seeking a position on a stream but is not implemented.
		/// </summary>
		/// <param name="offset">Offset.</param>
		/// <param name="origin">Byte offset.</param>
		/// <returns>Never returns; seeking is not implemented.</returns>
		public override long Seek(long offset, System.IO.SeekOrigin origin)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Overridden method for setting a stream length but is not implemented.
		/// </summary>
		/// <param name="value">Length value to set.</param>
		public override void SetLength(long value)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Overridden method for writing to a stream.
		/// </summary>
		/// <param name="buffer">Buffer.</param>
		/// <param name="offset">Buffer offset for data copying.</param>
		/// <param name="count">Maximum number of bytes to read.</param>
		public override void Write(byte[] buffer, int offset, int count)
		{
			var socket = Socket;
			if (socket == null)
			{
				// Writes after close are dropped without error.
				return;
			}
			try
			{
				// Returns before the data is sent. The buffer is used until the send completes and
				// must not be changed before then.
				_asyncWriteResult = socket.BeginSend(buffer, offset, count, SocketFlags.None, new AsyncCallback(OnSendCompleted), null);
			}
			catch (System.Net.Sockets.SocketException)
			{
				CloseSocket();
				throw;
			}
			catch (Exception ex)
			{
				Log.Instance<TCPSocketStream>(this).Error(ex.Message, ex);
			}
		}

		/// <summary>
		/// Overridden method for disposing of stream resources.
		/// </summary>
		/// <param name="disposing">Whether managed resources should be released.</param>
		protected override void Dispose(bool disposing)
		{
			if (!disposing)
			{
				// Finalizer path: nothing is released.
				return;
			}
			// The socket goes first, so a receive callback sees a null Socket and returns before
			// it would touch the buffer being disposed.
			CloseSocket();

			System.IO.MemoryStream dataStream = null;
			lock (_dataStreamLock)
			{
				dataStream = _dataStream;
				_dataStream = null;
			}
			if (dataStream != null)
			{
				dataStream.Dispose();
				dataStream = null;
			}
		}

		/// <summary>
		/// Creates a <see cref="Socket"/> given a specified <see cref="AddressFamily"/>.
		/// </summary>
		/// <param name="addressFamily"><see cref="AddressFamily"/> to use for socket communication.</param>
		/// <returns>A <see cref="Socket"/>.</returns>
		protected virtual Socket CreateSocket(AddressFamily addressFamily)
		{
			var socket = new Socket(addressFamily, SocketType.Stream, ProtocolType.Tcp);
			if (socket == null)
			{
				return null;
			}

			// Close waits up to one second to send pending data, then drops the connection.
			// Keep-alive is off, so TCP does not detect an idle dead peer.
			var linger = new LingerOption(true,1);
			socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, linger);
			socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, false);

			return socket;
		}

		/// <summary>
		/// Connect to a device using a <see cref="Uri"/>.
		/// </summary>
		/// <param name="uri"><see cref="Uri"/> to connect to</param>
		protected virtual void Connect(Uri uri)
		{
			// The proxy is resolved first, so the address and port below are the proxy's whenever
			// one applies.
			var proxiedUri = IPAddressHelper.GetProxy(uri);
			var address = IPAddressHelper.FromUri(proxiedUri);

			Socket socket = CreateSocket(address.AddressFamily);
			if (socket == null)
			{
				throw new SocketException((int)SocketError.TimedOut);
			}
			// Ensure we attempt connection for X number of seconds before timing out
			var endPoint = new IPEndPoint(address, proxiedUri.Port);
			// The connect is not ended explicitly. socket.Connected after the wait is the only
			// test, so a refusal and a 30-second timeout both end as TimedOut.
			var waitHandle = socket.BeginConnect(endPoint, null, null).AsyncWaitHandle;
			waitHandle.WaitOne(_connectTimeout, false);

			// Connection successful
			if (socket.Connected)
			{
				// Handle the case where we are connected to a "Http Connect" proxy
				if (!proxiedUri.Equals(uri))
					ProxyConnect(socket, uri, proxiedUri);
				else
					Socket = socket;
			}
			else // Connection timed out
			{
				socket.Close();
				socket = null;
				throw new SocketException((int)SocketError.TimedOut);
			}
		}

		/// <summary>
		/// Connect to a device using an address and port.
		/// </summary>
		/// <param name="address">IPAddress</param>
		/// <param name="port">Port</param>
		protected virtual void Connect(IPAddress address, int port)
		{
            // The address is turned back into a URI so direct-address connects get the same proxy
            // handling.
            Connect((new UriBuilder("tcp", address.ToString(), port)).Uri);
		}

		/// <summary>
		/// Closes an existing socket for this stream.
		/// </summary>
		protected virtual void CloseSocket()
		{
			var socket = Socket;
			// Cleared before shutting down, so callbacks and repeated calls find no socket and
			// return at once.
			Socket = null;
			if (socket == null)
			{
				return;
			}
			try
            {
				// Shutdown and Close are tried separately so a failed shutdown still closes the
				// socket.
				socket.Shutdown(SocketShutdown.Both);
			}
			catch (Exception ex)
			{
				Log.Instance<TCPSocketStream>(this).Error(ex.Message, ex);
			}

			try
			{
				socket.Close();
			}
			catch (Exception ex)
			{
				Log.Instance<TCPSocketStream>(this).Error(ex.Message, ex);
			}

			socket = null;
			// Clearing the read state means a later Read no longer treats a receive as pending.
			_asyncReadResult = null;
			_asyncWriteResult = null;
			_readBuffer = null;
		}

		/// <summary>
		/// Connect to a device through a proxy using an HTTP CONNECT.
		/// </summary>
		/// <param name="socket">A connected socket to a proxy.</param>
		/// <param name="uri"><see cref="Uri"/> to proxy connect ot.</param>
		/// <param name="proxiedUri"><see cref="Uri"/> of proxy being used.</param>
		protected virtual void ProxyConnect(Socket socket, Uri uri, Uri proxiedUri)
		{
			const int bufferSize = 64;

			if (socket == null)
				return;
			var command = string.Format("CONNECT {0} HTTP/1.1\r\nUser-Agent: Brimeto Product\r\nHost: \r\n\r\n", uri.Authority);
			socket.Send(Encoding.UTF8.GetBytes(command));
			var readBuffer = new byte[bufferSize];
			int bytesReceived = 0;
			string response = "";
			bool finished = false;
			while (!finished)
			{
				try
				{
					// The reply is read in 64-byte pieces and accumulated until the blank line
					// ending the headers appears.
					bytesReceived = socket.Receive(readBuffer, bufferSize, SocketFlags.None);
				}
				catch (Exception e)
				{
					socket.Close();
					socket = null;
					finished = true;
					Log.Instance<TCPSocketStream>(this).Error(e.Message, e);
					throw;
				}

				if (bytesReceived > 0)
				{
					response += Encoding.UTF8.GetString(readBuffer, 0, bytesReceived);

					// Response is complete
					if (response.Contains("\r\n\r\n"))
					{
						finished = true;
						// The status is the second space-separated token, so "HTTP/1.1 200
						// Connection established" gives 200. Only on 200 does this socket become
						// the stream's.
						HttpStatusCode status = (HttpStatusCode)int.Parse(response.Split(' ')[1]);

						// Success!
						if (status == HttpStatusCode.OK)
						{
							Socket = socket;
						}
						// Failed
						else
						{
							socket.Close();
							socket = null;
							throw new HttpException(string.Format("Failed to connect to: {0} through proxy: {1}", uri, proxiedUri), status);
						}
					}
				}
				else if (socket != null)
				{
					// Proxy closed the connection without a response
					socket.Close();
					socket = null;
					finished = true;
					throw new SocketException((int)System.Net.Sockets.SocketError.ConnectionReset);
				}
			}
		}

		/// <summary>
		/// Event handler for when bytes have been received from a stream.
		/// </summary>
		/// <param name="result">Results of a read action.</param>
		protected virtual void OnReceiveCompleted(IAsyncResult result)
		{
			var socket = Socket;
			if (socket == null)
			{
				return;
			}
			var length = -1;
			try
			{
				// 0 means the peer closed, and an exception leaves -1. Either one ends the loop by
				// closing the socket.
				length = socket.EndReceive(result);
			}
			catch (Exception ex)
			{
				Log.Instance<TCPSocketStream>(this).Error(ex.Message, ex);
			}
			if (length < 0)
			{
				CloseSocket();
				return;
			}
			if (length == 0)
			{
				CloseSocket();
				return;
			}
			var readBuffer = _readBuffer;
			if (length > 0)
			{
				lock (_dataStreamLock)
				{
					if (_dataStream == null || readBuffer == null)
					{
						return;
					}
					// New data is appended at the end while Read may be part way through earlier
					// data, and its cursor is left alone.
					_dataStream.Seek(0, System.IO.SeekOrigin.End);
					_dataStream.Write(readBuffer, 0, length);
					// Copy buffer before releasing the lock, otherwise the content may already be clobbered before being copied onwards
					OnReceivedData(readBuffer);
				}
				// The first receive may have used a small caller-sized buffer; later receives use
				// at least 2048 bytes.
				if (readBuffer.Length < _defaultBufferSize)
				{
					readBuffer = _readBuffer = new byte[_defaultBufferSize];
				}
			}
			try
			{
				if (readBuffer != null)
				{
					// Re-arming from the callback keeps exactly one receive outstanding.
					_asyncReadResult = socket.BeginReceive(readBuffer, 0, readBuffer.Length, SocketFlags.None, new AsyncCallback(OnReceiveCompleted), null);
				}
			}
			catch (Exception ex)
			{
				Log.Instance<TCPSocketStream>(this).Error(ex.Message, ex);
			}

		}

		/// <summary>
		/// Event handler for when bytes have been received from a stream.
		/// </summary>
		/// <param name="receivedData">Data which was received.</param>
		protected virtual void OnReceivedData(byte[] receivedData)
		{
			// Runs while _dataStreamLock is held and receives the whole read buffer. The count of
			// valid bytes is not passed.
			return;
		}

		/// <summary>
		/// Event handler for when bytes have been sent to a stream.
		/// </summary>
		/// <param name="result">Results of a send action.</param>
		protected virtual void OnSendCompleted(IAsyncResult result)
		{
			var socket = Socket;
			if (socket == null)
			{
				return;
			}
			var length = -1;
			try
			{
				length = socket.EndSend(result);
			}
			catch (System.ObjectDisposedException ex)
			{
                Log.Instance<TCPSocketStream>(this).Error(ex.Message, ex);
            }
			catch (Exception ex)
			{
                Log.Instance<TCPSocketStream>(this).Error(ex.Message, ex);
			}
			// A failed or zero-byte send closes the socket.
			if (length <= 0)
			{
				CloseSocket();
			}
		}
		#endregion Methods
	}
}
