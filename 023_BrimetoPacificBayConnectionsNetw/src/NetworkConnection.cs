using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using Brimeto.Logging;
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.Connections.Core;
using Brimeto.PacificBay.Connections.Network.Streams;

namespace Brimeto.PacificBay.Connections.Network
{
	/// <summary>
	/// A network connection for establishing and maintaining a connection through a <see cref="NetworkConnection"/>.
	/// </summary>
	public class NetworkConnection : INetworkConnection
	{
		#region Enums

		/// <summary>
		/// Data transmission protocol for a <see cref="NetworkConnection"/>.
		/// </summary>
		public enum DataSocketType
		{
			/// <summary>
			/// No data transmission protocol used (invalid).
			/// </summary>
			None,

			/// <summary>
			/// Data transmission protocol is User Datagram Protocol.
			/// </summary>
			UDP,

			/// <summary>
			/// Data transmission protocol is Transmission Control Protocol.
			/// </summary>
			TCP,
		}

		#endregion Enums

		#region Classes

		/// <summary>
		/// A class holding basic network connection related data.
		/// </summary>
		protected class ConnectionInfo
		{
			/// <summary>
			/// Data transmission protocol.
			/// </summary>
			public DataSocketType DataSocket { get; set; }

			/// <summary>
			/// IP address.
			/// </summary>
			public IPAddress Address { get; set; }

			/// <summary>
			/// Remote port.
			/// </summary>
			public int Port { get; set; }

			/// <summary>
			/// Constructs a <see cref="ConnectionInfo"/> instance with specified parameters.
			/// </summary>
			public ConnectionInfo(IPAddress address) : this(address, 80, DataSocketType.TCP) { }

			/// <summary>
			/// Constructs a <see cref="ConnectionInfo"/> instance with specified parameters.
			/// </summary>
			public ConnectionInfo(IPAddress address, int port) : this(address, port, DataSocketType.TCP) { }

			/// <summary>
			/// Constructs a <see cref="ConnectionInfo"/> instance with specified parameters.
			/// </summary>
			public ConnectionInfo(IPAddress address, int port, DataSocketType dataSocket)
			{
				// The shorter overloads default to port 80 and TCP. Neither address nor port is
				// checked here, so a null address from a failed lookup is stored as is.
				Address = address;
				Port = port;
				DataSocket = dataSocket;
			}
		}

		#endregion Classes

		#region Events

		/// <summary>
		/// An event handler for when a connection has been opened.
		/// </summary>
		public event ProtectedEventHandler Opened;

		/// <summary>
		/// An event handler for when a connection has been closed.
		/// </summary>
		public event ProtectedEventHandler Closed;

		/// <summary>
		/// An event handler for when a user has pending data for retrieval.
		/// </summary>
		public event ProtectedEventHandler<byte> DataReceived;

		/// <summary>
		/// An event handler for when a user has a data buffer pending for retrieval.
		/// </summary>
		public event ProtectedEventHandler<byte[]> DataBufferReceived;

		/// <summary>
		/// An event handler for when a connection's status has changed.
		/// </summary>
		public event ProtectedEventHandler<ConnectionStatus> StatusChanged;

		/// <summary>
		/// An event handler for when a <see cref="Transaction"/> has been completed.
		/// </summary>
		public event ProtectedEventHandler<int> TransactionCompleted;

		/// <summary>
		/// An event handler for when a <see cref="Transaction"/> has failed.
		/// </summary>
		public event ProtectedEventHandler<int> TransactionFailed;

		/// <summary>
		/// An event handler for when the connection (or underlying stream) has closed. This is the last event received from a connection.
		/// </summary>
		public event ProtectedEventHandler<bool> EndOfConnection;
        
		#endregion Events

		#region Fields

		/// <summary>
		/// Holds settings while no communication connection exists. OpenConnection copies this
		/// value onto each new StreamConnection, so a setting survives reopening.
		/// </summary>
		private ConnectionSettings _settings = new ConnectionSettings();

		/// <summary>
		/// Set only by OpenTcpStream after a successful wrap. While it is set, OpenConnection
		/// reopens from this client instead of dialling ResolvedUri.
		/// </summary>
		private TcpClient _tcpClient = null;
		private Stream _stream = null;
		private StreamConnection _connection = null;

		/// <summary>
		/// While true, CloseConnection clears it and closes the stream rather than the
		/// StreamConnection.
		/// </summary>
		private bool _immediateConnect = false;

		#endregion Fields

		#region Properties

		/// <summary>
		/// A time (in seconds) that the network connection should wait after connection is validated prior to accepting user data. This is needed when a 
		///		connection must time out before user data should be accepted.
		///		
		///	<para>This value defaults to 0.</para>
		/// </summary>
		protected virtual int PowerUpTimeSecs { get; }

		/// <summary>
		/// Network parameters resolved from a connection request.
		/// </summary>
		protected ConnectionInfo ResolvedUri { get; set; }

		/// <summary>
		/// Determine if a connection is established.
		/// </summary>
		public bool IsConnected
		{
			// True as soon as a stream exists, even before Open. It says nothing about whether a
			// StreamConnection is open.
			get => _stream != null;
		}

		/// <summary>
		/// Determine if a communication connection is open or closed.
		/// </summary>
		public bool IsOpen
		{
			get => _connection != null ? _connection.IsOpen : false;
		}

		/// <summary>
		/// Determine if a communication connection is suspended or active.
		/// </summary>
		public bool IsSuspended
		{
			get => _connection != null ? _connection.IsSuspended : false;
		}

		/// <summary>
		/// Determine if a communication connection has ended.
		/// </summary>
		public bool IsEndOfConnection
		{
			// With no communication connection this reports true, so a never-opened or closed
			// instance counts as ended.
			get => _connection != null ? _connection.IsEndOfConnection : true;
		}

		/// <summary>
		/// Determine if a connection is allowed to send data.
		/// </summary>
		public bool CanSendData
		{
			get => _connection != null ? _connection.CanSendData : false;
		}

		/// <summary>
		/// The name associated with a connection. This should be something user friendly.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Settings applied to the communication connection.
		/// </summary>
		public ConnectionSettings Settings
		{
			// The setter writes both copies, so a value set while connected is still applied after
			// a reconnect.
			get => _connection != null ? _connection.Settings : _settings;
			set { if (_connection != null) { _connection.Settings = _settings = value; } else _settings = value; }
		}
		#endregion Properties

		#region Constructors

		/// <summary>
		/// Constructs a instance of a <see cref="NetworkConnection"/> with a default name.
		/// </summary>
		public NetworkConnection() : this("NetworkConnection") { }

		/// <summary>
		/// Constructs a instance of a <see cref="NetworkConnection"/> with a specified name.
		/// </summary>
		/// <param name="name">Name of the connection associated with a <see cref="NetworkConnection"/>.</param>
		public NetworkConnection(string name)
		{
			Name = name;
		}

		/// <summary>
		/// Constructs a instance of a <see cref="NetworkConnection"/> specified parameters.
		/// </summary>
		/// <param name="client">A <see cref="TcpClient"/> previously connected.</param>
		public NetworkConnection(TcpClient client) : this(client, "NetworkConnection") { }

		/// <summary>
		/// Constructs a instance of a <see cref="NetworkConnection"/> specified parameters.
		/// </summary>
		/// <param name="uri"><see cref="System.Uri"/> with all relevant connection information.</param>
		public NetworkConnection(Uri uri) : this(uri, false, "NetworkConnection", 0) { }

		/// <summary>
		/// Constructs a instance of a <see cref="NetworkConnection"/> specified parameters.
		/// </summary>
		/// <param name="uri"><see cref="System.Uri"/> with all relevant connection information.</param>
		/// <param name="immediateConnect">Whether or not the connection should be opened immediately.</param>
		public NetworkConnection(Uri uri, bool immediateConnect) : this(uri, immediateConnect, "NetworkConnection", 0) { }

		/// <summary>
		/// Constructs a instance of a <see cref="NetworkConnection"/> specified parameters.
		/// </summary>
		/// <param name="address">IP address.</param>
		/// <param name="port">Remote port.</param>
		/// <param name="name">Name of the connection associated with a <see cref="NetworkConnection"/>.</param>
		public NetworkConnection(IPAddress address, int port, string name) : this(address, port, false, name, 0) { }

		/// <summary>
		/// Constructs a instance of a <see cref="NetworkConnection"/> specified parameters.
		/// </summary>
		/// <param name="address">IP address.</param>
		/// <param name="port">Remote port.</param>
		/// <param name="immediateConnect">Whether or not the connection should be opened immediately.</param>
		public NetworkConnection(IPAddress address, int port, bool immediateConnect) : this(address, port, immediateConnect, "NetworkConnection", 0) { }

		/// <summary>
		/// Constructs a instance of a <see cref="NetworkConnection"/> specified parameters.
		/// </summary>
		/// <param name="address">IP address.</param>
		/// <param name="port">Remote port.</param>
		/// <param name="immediateConnect">Whether or not the connection should be opened immediately.</param>
		/// <param name="name">Name of the connection associated with a <see cref="NetworkConnection"/>.</param>
		public NetworkConnection(IPAddress address, int port, bool immediateConnect, string name) : this(address, port, immediateConnect, name, 0) { }

		/// <summary>
		/// Constructs a instance of a <see cref="NetworkConnection"/> specified parameters.
		/// </summary>
		/// <param name="uri"><see cref="System.Uri"/> with all relevant connection information.</param>
		/// <param name="immediateConnect">Whether or not the connection should be opened immediately.</param>
		/// <param name="name">Name of the connection associated with a <see cref="NetworkConnection"/>.</param>
		public NetworkConnection(Uri uri, bool immediateConnect, string name) : this(uri, immediateConnect, name, 0) { }

		/// <summary>
		/// Constructs a instance of a <see cref="NetworkConnection"/> specified parameters.
		/// </summary>
		/// <param name="uri"><see cref="System.Uri"/> with all relevant connection information.</param>
		/// <param name="immediateConnect">Whether or not the connection should be opened immediately.</param>
		/// <param name="name">Name of the connection associated with a <see cref="NetworkConnection"/>.</param>
		/// <param name="powerUpTimeSecs">A time (in seconds) that the network connection should wait after connection is validated prior to accepting 
		///		user data.</param>
		public NetworkConnection(Uri uri, bool immediateConnect, string name, int powerUpTimeSecs)
		{
			// ResolvedUri must be set before Connect, because OpenStream reads it. An unsupported
			// scheme throws here, and a null uri fails on its Scheme, before any socket work.
			ResolvedUri = ResolveUri(uri);
			_immediateConnect = immediateConnect;
			Name = name;
			// PowerUpTimeSecs is get-only, so it can be assigned only in a constructor;
			// OpenConnection reads it for every StreamConnection it creates.
			PowerUpTimeSecs = powerUpTimeSecs;

			// Immediate connect
			if (immediateConnect)
				Connect();
		}

		/// <summary>
		/// Constructs a instance of a <see cref="NetworkConnection"/> specified parameters.
		/// </summary>
		/// <param name="address">IP address.</param>
		/// <param name="port">Remote port.</param>
		/// <param name="immediateConnect">Whether or not the connection should be opened immediately.</param>
		/// <param name="name">Name of the connection associated with a <see cref="NetworkConnection"/>.</param>
		/// <param name="powerUpTimeSecs">A time (in seconds) that the network connection should wait after connection is validated prior to accepting 
		///		user data.</param>
		public NetworkConnection(IPAddress address, int port, bool immediateConnect, string name, int powerUpTimeSecs)
		{
			// This overload always targets TCP; UDP is only reached through a udp URI.
			ResolvedUri = new ConnectionInfo(address, port);
			_immediateConnect = immediateConnect;
			Name = name;
			PowerUpTimeSecs = powerUpTimeSecs;

			// Immediate connect
			if (immediateConnect)
				Connect();
		}

		/// <summary>
		/// Constructs a instance of a <see cref="NetworkConnection"/> specified parameters.
		/// </summary>
		/// <param name="client">A <see cref="TcpClient"/> previously connected.</param>
		/// <param name="name">Name of the connection associated with a <see cref="NetworkConnection"/>.</param>
		public NetworkConnection(TcpClient client, string name)
		{
			Name = name;
			// A failed wrap is logged and leaves the instance without a stream. A null client
			// throws ArgumentNullException.
			Accept(client);
		}

		/// <summary>
		/// Deconstructor.
		/// </summary>
		~NetworkConnection()
		{
			Close();
		}
		#endregion Constructors

		#region Methods

		/// <summary>
		/// Accepts an incoming connection.
		/// </summary>
		/// <param name="client"><see cref="TcpClient"/> connection.</param>
		/// <returns>True if connection was successful.</returns>
		public bool Accept(TcpClient client)
		{
			// OpenTcpStream closes any current stream and connection first. It returns null on
			// failure rather than throwing.
			_stream = OpenTcpStream(client);
			if (_stream == null)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Establishes a network connection.
		/// </summary>
		/// <returns>True if connection was successful.</returns>
		public bool Connect()
		{
			// OpenStream either returns a stream or rethrows, so this returns true or propagates
			// the exception.
			_stream = OpenStream();
			if (_stream == null)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Establishes a network connection.
		/// </summary>
		/// <param name="address">IP address.</param>
		/// <param name="port">Remote port.</param>
		/// <returns>True if connection was successful.</returns>
		public bool Connect(IPAddress address, int port)
		{
			// Replaces the target for later reconnects too, and always as TCP.
			ResolvedUri = new ConnectionInfo(address, port);
			_stream = OpenStream();
			if (_stream == null)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Establishes a network connection.
		/// </summary>
		/// <param name="uri"><see cref="System.Uri"/> with all relevant connection information.</param>
		/// <returns>True if connection was successful.</returns>
		public bool Connect(Uri uri)
		{
			ResolvedUri = ResolveUri(uri);
			_stream = OpenStream();
			if (_stream == null)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Disconnect from an active network connection.
		/// </summary>
		public void Disconnect()
		{
			// CloseConnection runs first so the StreamConnection is closed and unsubscribed before
			// its stream is disposed. CloseStream's own call then finds nothing left.
			CloseConnection();
			CloseStream();
		}

		/// <summary>
		/// Open an established communication connection.
		/// </summary>
		/// <returns>True if connection was opened successfully.</returns>
		public bool Open()
		{
			// If no stream exists, OpenConnection first reconnects from the accepted client or
			// from ResolvedUri.
			return OpenConnection();
		}

		/// <summary>
		/// Close an established communication connection and disconnect from the network device.
		/// </summary>
		public void Close()
		{
			CloseConnection();
			CloseStream();
		}

		/// <summary>
		/// Rewind an active communication connection.
		/// </summary>
		public void Rewind()
		{
			if (_connection != null)
				_connection.Rewind();
		}

		/// <summary>
		/// Send data to an active communication connection.
		/// </summary>
		/// <param name="data">Data to send.</param>
		/// <returns>Returns true, if all data was sent without issues.</returns>
		public bool SendData(byte[] data)
		{
			// Returns false rather than throwing when Open has not succeeded.
			return _connection != null ? _connection.SendData(data) : false;
		}

		/// <summary>
		/// Send data to an active communication connection.
		/// </summary>
		/// <param name="transaction">A <see cref="Transaction"/> of data to send.</param>
		/// <returns>Returns true, if all data was sent without issues.</returns>
		public bool SendData(Transaction transaction)
		{
			return _connection != null ? _connection.SendData(transaction) : false;
		}

		/// <summary>
		/// Send data to an active communication connection.
		/// </summary>
		/// <param name="waitEvent"><see cref="EventWaitHandle"/> to be set once <paramref name="data"/> has been sent.</param>
		/// <param name="data">Data to send.</param>
		/// <returns>Returns true, if all data was sent without issues.</returns>
		public bool SendData(EventWaitHandle waitEvent, byte[] data)
		{
			return _connection != null ? _connection.SendData(waitEvent, data) : false;
		}

		/// <summary>
		/// Send data to an active communication connection.
		/// </summary>
		/// <param name="waitEvent"><see cref="EventWaitHandle"/> to be set once <paramref name="transaction"/> has been sent.</param>
		/// <param name="transaction">A <see cref="Transaction"/> of data to send.</param>
		/// <returns>Returns true, if all data was sent without issues.</returns>
		public bool SendData(EventWaitHandle waitEvent, Transaction transaction)
		{
			return _connection != null ? _connection.SendData(waitEvent, transaction) : false;
		}

		/// <summary>
		/// Suspend communication of an active connection without closing it.
		/// </summary>
		public void Suspend()
		{
			_connection?.Suspend();
		}

		/// <summary>
		/// Resume communication of a suspended connection.
		/// </summary>
		public void Resume()
		{
			if (_connection != null)
				_connection.Resume();
		}

		#region Methods (Override)

		/// <summary>
		/// Resolves a connection <see cref="Uri"/> request into connection data.
		/// </summary>
		/// <param name="uri">Uri.</param>
		/// <returns>A <see cref="ConnectionInfo"/> instance.</returns>
		protected virtual ConnectionInfo ResolveUri(Uri uri)
		{
			ConnectionInfo connectionInfo = null;
			// The scheme is matched case-insensitively. "http" gets a plain TCP socket and no HTTP
			// is spoken. With no port in the URI, System.Uri gives 80 for http and -1 for tcp or
			// udp, and that value is stored unchecked.
			switch (uri.Scheme.ToLowerInvariant())
			{
				case "udp":
					connectionInfo = new ConnectionInfo(IPAddressHelper.FromUri(uri), uri.Port, DataSocketType.UDP);
					break;

				case "tcp":
				case "http":
					connectionInfo = new ConnectionInfo(IPAddressHelper.FromUri(uri), uri.Port, DataSocketType.TCP);
					break;

				default:
					throw new NotSupportedException();
			}
			return connectionInfo;
		}

		/// <summary>
		/// Opens a network connection.
		/// </summary>
		/// <returns>A network stream.</returns>
		protected virtual Stream OpenStream()
		{
			// Any existing stream and communication connection are closed first, so a
			// StreamConnection is never left reading a replaced stream.
			CloseStream();
			Stream stream = null;
			try
			{
				var connectionInfo = ResolvedUri;
				if (connectionInfo == null)
				{
					// Reached when an instance was built without a target, as by the name-only
					// constructors.
					throw new NullReferenceException("uri");
				}
				switch (connectionInfo.DataSocket)
				{
					case DataSocketType.None:
						throw new NotSupportedException();
					case DataSocketType.UDP:
						stream = new UDPSocketStream(connectionInfo.Address, connectionInfo.Port);
                        break;
					case DataSocketType.TCP:
						stream = new TCPSocketStream(connectionInfo.Address, connectionInfo.Port);
						break;
					default:
						throw new NotSupportedException();

				}
				return stream;
			}
			catch (Exception ex)
			{
				// Failures are logged and rethrown, so this method never returns null.
				Log.Instance<NetworkConnection>(this).Error(ex.Message, ex);
				throw;
			}
		}

		/// <summary>
		/// Opens a network connection for an accepted TCP connection.
		/// </summary>
		/// <param name="tcpClient">TCP/IP connection.</param>
		/// <returns>A network stream.</returns>
		protected virtual Stream OpenTcpStream(TcpClient tcpClient)
		{
			if (tcpClient == null)
			{
				throw new ArgumentNullException("TcpClient");
			}
			// CloseStream does not clear _tcpClient, so OpenConnection can wrap the same accepted
			// client again.
			CloseStream();

			try
			{
				var stream = new TCPSocketStream(tcpClient.Client);
				_tcpClient = tcpClient;
				return stream;
			}
			catch (Exception e)
			{
				Log.Instance<NetworkConnection>(this).Error(e.Message, e);
			}
			return null;
		}

		/// <summary>
		/// Closes an active network connection.
		/// </summary>
		protected virtual void CloseStream()
		{
			try
			{
				CloseConnection();
				_stream = Helpers.Dispose(_stream);
			}
			catch (Exception ex)
			{
				Log.Instance<NetworkConnection>(this).Error(ex.Message, ex);
			}
		}

		/// <summary>
		/// Opens a communication connection.
		/// </summary>
		/// <returns>True if communication connection opened successfully.</returns>
		protected virtual bool OpenConnection()
		{
			// The existing stream is kept and reused; only the communication connection is
			// replaced.
			CloseConnection();
			var stream = _stream;
			if (_stream == null)
			{
				if (_tcpClient != null)
				{
					stream = OpenTcpStream(_tcpClient);
					if (stream == null)
					{
						return false;
					}
				}
				else
				{
					stream = OpenStream();
					if (stream == null)
					{
						return false;
					}
				}
				_stream = stream;
			}
			try
			{
				// Settings are copied and events subscribed before Open, so status events raised
				// while opening are already forwarded.
				var connection = new StreamConnection(stream, Name, PowerUpTimeSecs);
				connection.Settings = _settings;
				Subscribe(connection);
				if (!connection.Open())
					return false;
				// Assigned only after a successful Open, so IsOpen, CanSendData and SendData stay
				// false after a failed one.
				_connection = connection;
				return true;
			}
			catch (Exception ex)
			{
				Log.Instance<NetworkConnection>(this).Error(ex.Message, ex);
				throw;
			}
		}

		/// <summary>
		/// Closes an active communication connection.
		/// </summary>
		protected virtual void CloseConnection()
		{
			try
			{
				if (_immediateConnect)
				{
					// We are attached to an immediately open connection; a close will simply close the stream
					_immediateConnect = false;
					CloseStream();
				}
				else
				{
					// Cleared before the old one is closed, so IsOpen and SendData report no
					// connection while closing proceeds.
					var oldConn = _connection;
					_connection = null;
					if (oldConn != null)
					{
						// Unsubscribe
						Unsubscribe(oldConn);
						oldConn.Close();
						oldConn = null;
					}
				}

			}
			catch (Exception ex)
			{
				Log.Instance<NetworkConnection>(this).Error(ex.Message, ex);
			}
		}
		#endregion Methods (Virtual)

		#endregion Methods

		#region Event Handlers

		/// <summary>
		/// Subscribe to events..
		/// </summary>
		/// <param name="connection"><see cref="IConnection"/> instance.</param>
		private void Subscribe(IConnection connection)
		{
			// Called once per new StreamConnection. Subscribing the same instance twice would
			// forward every event twice.
			connection.Opened += OnOpened;
			connection.Closed += OnClosed;
			connection.DataReceived += OnDataReceived;
			connection.DataBufferReceived += OnDataBufferReceived;
			connection.StatusChanged += OnStatusChanged;
			connection.TransactionCompleted += OnTransactionCompleted;
			connection.TransactionFailed += OnTransactionFailed;
			connection.EndOfConnection += OnEndOfConnection;
		}

		/// <summary>
		/// Unsubscribe from events.
		/// </summary>
		/// <param name="connection"><see cref="IConnection"/> instance.</param>
		private void Unsubscribe(IConnection connection)
		{
			// Removes exactly the handlers Subscribe added, in reverse order.
			connection.EndOfConnection -= OnEndOfConnection;
			connection.TransactionFailed -= OnTransactionFailed;
			connection.TransactionCompleted -= OnTransactionCompleted;
			connection.StatusChanged -= OnStatusChanged;
			connection.DataBufferReceived -= OnDataBufferReceived;
			connection.DataReceived -= OnDataReceived;
			connection.Closed -= OnClosed;
			connection.Opened -= OnOpened;
		}

		/// <summary>
		/// Event handler for connection opened events.
		/// </summary>
		private void OnOpened()
		{
			Opened.Publish();
		}

		/// <summary>
		/// Event handler for connection closed events.
		/// </summary>
		private void OnClosed()
		{
			Closed.Publish();
		}

		/// <summary>
		/// Event handler for connection data received events.
		/// </summary>
		/// <param name="data">Received data.</param>
		private void OnDataReceived(byte data)
		{
			DataReceived.Publish(data);
		}

		/// <summary>
		/// Event handler for connection data buffer received events.
		/// </summary>
		/// <param name="dataBuffer">Received data buffer.</param>
		private void OnDataBufferReceived(byte[] dataBuffer)
		{
			DataBufferReceived.Publish(dataBuffer);
		}

		/// <summary>
		/// Event handler for connection status changed events.
		/// </summary>
		/// <param name="status"><see cref="ConnectionStatus"/> instance.</param>
		private void OnStatusChanged(ConnectionStatus status)
		{
			StatusChanged.Publish(status);
		}

		/// <summary>
		/// Event handler for connection transaction completed events.
		/// </summary>
		/// <param name="transactionID">Transaction ID.</param>
		private void OnTransactionCompleted(int transactionID)
		{
			TransactionCompleted.Publish(transactionID);
		}

		/// <summary>
		/// Event handler for connection transaction failed events.
		/// </summary>
		/// <param name="transactionID">Transaction ID.</param>
		private void OnTransactionFailed(int transactionID)
		{
			TransactionFailed.Publish(transactionID);
		}

		/// <summary>
		/// Event handler for connection ended events.
		/// </summary>
		/// <param name="unexpected">Indicates if this event was expected or not.</param>
		private void OnEndOfConnection(bool unexpected)
		{
			EndOfConnection.Publish(unexpected);
		}
		#endregion Event Handlers
	}
}
