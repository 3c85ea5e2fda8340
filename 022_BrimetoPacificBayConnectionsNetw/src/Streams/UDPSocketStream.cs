/*
 * Wraps a UdpClient bound to a local port as a Stream aimed at one remote endpoint. Reads come
 * from an in-memory buffer that OnReceiveCompleted fills, and a Read that finds the buffer empty
 * starts an asynchronous receive. Each completed receive starts the next one before it appends its
 * datagram, so receiving keeps going without further Read calls. Write sends its bytes as an
 * asynchronous datagram. CloseClient is the shared teardown for socket failures, zero-length
 * datagrams, failed sends, Close and Dispose, and it clears the client so later writes and
 * callbacks return early.
 */
namespace Brimeto.PacificBay.Connections.Network.Streams
{
	using System;
	using System.IO;
	using System.Net;
	using System.Net.Sockets;

	using Logging;
	using PacificBay.Core;

	public class UDPSocketStream : Stream, IDisposable
	{
		#region Fields
		private enum SocketError		// Error codes not exposed
		{
			TimedOut						= 0x0000274c
		}

		private const	int				_connectTimeout					= 30000;	// milleseconds

		/// <summary>
		/// Received bytes waiting to be read, always appended at the end and guarded by
		/// _dataStreamLock.
		/// </summary>
		private			MemoryStream	_dataStream						= new MemoryStream();
		private			object			_dataStreamLock					= new object();
		/// <summary>
		/// Offset of the next unread byte in _dataStream, set back to zero whenever the buffer has
		/// been fully consumed.
		/// </summary>
		private			long			_dataStreamPosition				= 0;
		private			object			_receiveLock					= new object();
		/// <summary>
		/// Non-null while a BeginReceive is pending, so Read starts no second receive while one is
		/// outstanding.
		/// </summary>
		private			IAsyncResult	_asyncReadResult				= null;
		private			object			_sendLock						= new object();
		private			IAsyncResult	_asyncWriteResult				= null;
		private			UdpClient		_udpClient						= null;
		private			IPEndPoint		_remoteEndPoint					= null;
		private			IPEndPoint		_localEndPoint					= null;
		#endregion

		#region Constructors
		/// <summary>
		/// The constructors bind the socket at once; the remote endpoint is only recorded, because
		/// UDP has no handshake.
		/// </summary>
		public UDPSocketStream(IPAddress address, int port)
		{
			Connect(address, port);
		}

		public UDPSocketStream(Uri uri)
		{
			Connect(uri);
		}
		#endregion

		#region Properties
		override public bool CanRead
		{
			get { return true; }
		}

		override public bool CanSeek
		{
			get { return false; }
		}

		override public bool CanWrite
		{
			get { return true; }
		}
		
		/// <summary>
		/// Reports bytes waiting in the socket, not bytes already buffered; -1 once the client has
		/// been closed.
		/// </summary>
		override public long Length
		{
			get 
			{ 
				if (this.Socket == null)
				{
					return -1;
				}

				return this.Socket.Available; 
			}
		}
		
		override public long Position
		{
			get { throw new NotImplementedException(); }
			set { throw new NotImplementedException(); }
		}
		
		private Socket Socket
		{
			get;
			set;
		}
		#endregion

		#region Methods/Functions -- Public
		override public void Close()
		{
			this.CloseClient();
			base.Close();
		}

		override public void Flush()
		{
			;
		}

		/// <summary>
		/// Serves buffered bytes first. Example: with 10 bytes buffered, Read(count 4) returns 4
		/// and the position becomes 4, then Read(count 8) returns the remaining 6 and the buffer is
		/// emptied and reset.
		/// </summary>
		override public int Read(byte[] buffer, int offset, int count)
		{
			if (count == 0)
			{
				return 0;
			}

			lock (_dataStreamLock)
			{
				int	ret	= 0;
				int	available	= (int)_dataStream.Length;

				if (available > 0)
				{
					int available2	= (int)(available - _dataStreamPosition);
					if (available2 > 0)
					{
						int	numBytes	= available2 < count ? available2 : count;
						_dataStream.Seek(_dataStreamPosition, SeekOrigin.Begin);
						ret		= _dataStream.Read(buffer, offset, numBytes);
						_dataStreamPosition	+= ret;
						available2	-= ret;
					}

					if (available2 <= 0)
					{
						_dataStream.SetLength(0);
						_dataStreamPosition	= 0;
					}

					return ret;
				}
			}

			// Read never waits for data: when nothing is buffered it only starts a receive if none
			// is pending and returns 0, so callers must call again.
			if (_dataStream.Length == 0 && _asyncReadResult == null)
			{
				lock (_receiveLock)
				{
					_dataStreamPosition = 0;
					try
					{
						_asyncReadResult = this.Receive(
							_udpClient,
							new AsyncCallback(this.OnReceiveCompleted),
							null
						);
					}
					catch (System.Net.Sockets.SocketException)
					{
						// A socket failure tears the client down before the exception is rethrown
						// to the caller.
						this.CloseClient();
						throw;
					}
					catch (ArgumentNullException)
					{
						// Receive throws this once the client has been closed, so a closed stream
						// shows up as end of stream.
						throw new EndOfStreamException();
					}
				}
			}

			return 0;
		}

		override public long Seek(long offset, SeekOrigin origin)
		{
			throw new NotImplementedException();
		}
		
		override public void SetLength(long value)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// The datagram starts at buffer[offset] and is count bytes long.
		/// </summary>
		override public void Write(byte[] buffer, int offset, int count)
		{
			// Once the client or remote endpoint has been cleared, writes are silently dropped;
			// the send result is handled later in OnSendCompleted.
			lock (_sendLock)
			{
				UdpClient	udpClient	= _udpClient;
				if (udpClient == null)
				{
					return;
				}

				IPEndPoint	remoteEndPoint	= _remoteEndPoint;
				if (remoteEndPoint == null)
				{
					return;
				}

				try
				{
					_asyncWriteResult = this.Send(
						udpClient,
						remoteEndPoint,
						buffer,
						offset,
						count,
						new AsyncCallback(this.OnSendCompleted),
						null
					);
				}
				catch (System.Net.Sockets.SocketException)
				{
					this.CloseClient();
					throw;
				}
				catch (Exception ex)
				{
					// Non-socket failures are logged and not passed to the caller.
					Log.Instance<UDPSocketStream>(this).Error(ex.Message, ex);
				}
			}
		}

		override protected void Dispose(bool disposing)
		{
			if (!disposing)
			{
				return;
			}

			// Closing first makes any later receive callback return early. Taking _receiveLock
			// then waits for a callback already running before the buffer is detached and
			// disposed.
			this.CloseClient();

			MemoryStream	dataStream	= null;
			lock (_receiveLock)
			{
				dataStream			= _dataStream;
				_dataStream			= null;
			}
			if (dataStream != null)
			{
				dataStream.Dispose();
				dataStream = null;
			}
		}
		#endregion

		#region Methods/Functions -- Protected
		protected virtual void Connect(Uri uri)
		{
			// Port comes from the URI; the address is resolved by IPAddressHelper.
			IPAddress ipAddress = IPAddressHelper.FromUri(uri);

			Connect(
				ipAddress,
				uri.Port
			);
		}

		protected virtual void Connect(IPAddress address, int port)
		{
			// Any address with port 0 lets the system choose a free local port on all interfaces.
			IPEndPoint localEndPoint	= new IPEndPoint(IPAddress.Any, 0);
			IPEndPoint remoteEndPoint	= new IPEndPoint(address, port);
			
			UdpClient udpClient		= new UdpClient(localEndPoint);
			
			// Kept so Length can read the socket's pending byte count.
			this.Socket				= udpClient.Client;
			
			_udpClient				= udpClient;
			_localEndPoint			= localEndPoint;
			_remoteEndPoint			= remoteEndPoint;
		}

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
			catch (Exception ex)
			{
				Log.Instance<UDPSocketStream>(this).Error(ex.Message, ex);
				throw;
			}
		}
		
		protected virtual IAsyncResult Send(UdpClient udpClient, IPEndPoint endPoint, byte[] buffer, int offset, int count, AsyncCallback asyncCallback, object state)
		{
			if (udpClient == null)
			{
				throw new ArgumentNullException();
			}

			// BeginSend always sends from index 0, so a nonzero offset is copied into a new array
			// first; offset 4 and count 6 send buffer[4] to buffer[9].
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
			catch (Exception ex)
			{
				Log.Instance<UDPSocketStream>(this).Error(ex.Message, ex);
				throw;
			}
		}

		/// <summary>
		/// Runs on completion of a receive. The next receive is started before this datagram is
		/// buffered, so data keeps arriving even if no one calls Read.
		/// </summary>
		protected virtual void OnReceiveCompleted(IAsyncResult result)
		{
			lock (_receiveLock)
			{
				_asyncReadResult			= null;
				UdpClient udpClient			= _udpClient;
				if (udpClient == null)
				{
					return;
				}

				IPEndPoint endPoint			= _remoteEndPoint;
				if (endPoint == null)
				{
					return;
				}
					
				int length					= -1;
				byte[] buffer				= null;
				try
				{
					// EndReceive overwrites only the local endPoint with the sender;
					// _remoteEndPoint is left unchanged.
					buffer					= udpClient.EndReceive(result, ref endPoint);
					if (buffer != null)
					{
						length				= buffer.Length;
					}
				}
				catch (Exception ex)
				{
					Log.Instance<UDPSocketStream>(this).Error(ex.Message, ex);
				}

				try
				{
					_asyncReadResult		= this.Receive(
						udpClient,
						new AsyncCallback(this.OnReceiveCompleted),
						null
					);
				}
				catch (Exception)
				{
					// If the next receive cannot start, the client is closed, but the datagram
					// already received is still buffered below.
					this.CloseClient();
				}

				// A zero-length datagram is treated as the peer closing. If EndReceive failed,
				// length stays -1 and nothing is buffered.
				if (length == 0)
				{
					// The connection has been closed.
					this.CloseClient();
					return;
				}
				if (length < 0)
				{
					return;
				}

				// The datagram is appended under _dataStreamLock so Read never sees a half-written
				// buffer. The whole datagram is then passed to the OnReceivedData hook.
				lock (_dataStreamLock)
				{
					_dataStream.Seek(0, SeekOrigin.End);
					_dataStream.Write(buffer, 0, length);
				}
				this.OnReceivedData(buffer);
			}
		}

		/// <summary>
		/// Does nothing here; subclasses override it to see each datagram as it arrives.
		/// </summary>
		protected virtual void OnReceivedData(byte[] receivedData)
		{
			;
		}

		/// <summary>
		/// A send that throws or reports zero or fewer bytes sent closes the client; a successful
		/// send changes no state.
		/// </summary>
		protected virtual void OnSendCompleted(IAsyncResult result)
		{
			lock (_sendLock)
			{
				UdpClient udpClient					= _udpClient;
				if (udpClient == null)
				{
					return;
				}

				int numBytes						= -1;
				try
				{
					numBytes						= udpClient.EndSend(result);
				}
				catch (Exception)
				{
					this.CloseClient();
				}
				
				if (numBytes <= 0)
				{
					this.CloseClient();
				}
			}
		}
		#endregion

		#region Methods/Functions -- Private
		/// <summary>
		/// Fields are cleared before the client is closed, so concurrent writes and callbacks see a
		/// closed stream. A repeated call finds no client and returns early.
		/// </summary>
		private void CloseClient()
		{
			UdpClient udpClient	= _udpClient;

			_udpClient		= null;
			this.Socket		= null;

			if (udpClient == null)
			{
				return;
			}

			try
			{
				udpClient.Close();
				udpClient = Helpers.Dispose(udpClient);
			}
			catch (System.Exception ex)
			{
				Log.Instance<UDPSocketStream>(this).Error(ex.Message, ex);
			}

			udpClient			= null;
			// Clearing the endpoints makes later Write and receive callbacks return without
			// acting.
			_localEndPoint		= null;
			_remoteEndPoint		= null;
			_asyncReadResult	= null;
			_asyncWriteResult	= null;
		}
		#endregion
	}
}
