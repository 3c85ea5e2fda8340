using System;

namespace Brimeto.GNSSDirect.Server
{
	using System.Threading;
	using Brimeto.Logging;
	using Brimeto.PacificBay.Connections.Core;
	using Brimeto.PacificBay.Core;

	/// <summary>
	/// This class encapsulates the task of listening, receiving, and sending messages on the server.
	/// </summary>
	public class ClientConnection : IClientConnection, IDisposable
	{
		private const long DEFAULT_TIMEOUT = 1000 * 10;    // 10 sec
		private const long DEFAULT_INTERVAL = 1000 * 10;   // 10 sec

		#region Connection state fields

		/// <summary>
		/// GNSS engine manager handed to the packet data handler.
		/// </summary>
		private GNSSEngineManager gnssEngineManager;

		/// <summary>
		/// This timer is used to send a heart beat when the connection has become idle.
		/// </summary>
		private Timer heartBeatTimer;

		/// <summary>
		/// This timer is used to monitor the current connection on this client. The client is terminated if the timer
		/// elapses before it is stopped.
		/// </summary>
		private Timer idleTimer;

		/// <summary>
		/// Framer used to translate the raw data into packets.
		/// </summary>
		private PacketFramer packetFramer;

		/// <summary>
		/// Handler that processes the packets received on this connection.
		/// </summary>
		private PacketDataHandler packetDataHandler;

		/// <summary>
		/// The event wait handle signalled when a transaction has completed or failed.
		/// </summary>
		private EventWaitHandle transactionEvent;

		#endregion

		#region Private fields

		/// <summary>
		/// Connection ID
		/// </summary>
		private int connectionID;

		/// <summary>
		/// Internal connection object instance
		/// </summary>
		private IConnection connection;

		/// <summary>
		/// The object used to lock the heart beat and idle timers logic.
		/// </summary>
		private readonly object timerLock = new object();

		/// <summary>
		/// The object used to lock the connection and event logic.
		/// </summary>
		private readonly object connectionLock = new object();

		/// <summary>
		/// The current transaction identifier
		/// </summary>
		private int transactionId = -1;
		#endregion

		/// <summary>
		/// Event handler list for user platform permission request.
		/// </summary>
		public event ProtectedEventHandler<IRequestPlatformPermissionsListener, Uri> RequestPlatformPermissions;

		/// <summary>
		/// Event handler list for user permission required.
		/// </summary>
		public event ProtectedEventHandler<Guid> UserPermissionRequired;

		/// <summary>
		/// Event handler list for connection closed.
		/// </summary>
		public event ProtectedEventHandler<IClientConnection> ConnectionClosed;

		/// <summary>
		/// Initializes a new instance of the <see cref="ClientConnection" /> class.
		/// </summary>
		/// <param name="gnssEngineManager">System.GNSSEngineManager object used to provide GNSS RTK data.</param>
		/// <param name="connectionID">The TCP client unique connection identifier.</param>
		public ClientConnection(GNSSEngineManager gnssEngineManager, int connectionID)
		{
			this.gnssEngineManager = gnssEngineManager;
			ConnectionID = connectionID;
		}

		/// <summary>
		/// Gets the connection identifier.
		/// </summary>
		/// <value>The connection identifier.</value>
		public int ConnectionID
		{
			get
			{
				return connectionID;
			}

			private set
			{
				connectionID = value;
			}
		}

		/// <summary>
		/// Gets or sets the connection.
		/// </summary>
		/// <value>The connection.</value>
		protected IConnection Connection
		{
			get
			{
				return connection;
			}

			set
			{
				connection = value;
			}
		}

		/// <summary>
		/// Starts the specified connection.
		/// </summary>
		/// <param name="connection">The connection.</param>
		public void Start(IConnection connection)
		{
			try
			{
				ILogger instance = Log.Instance<ClientConnection>(this);
				string message = Messages.ayb(24217);
				instance.Trace(message);

				transactionEvent = new ManualResetEvent(false);

				// Create a framer instance to validate packets as we receive them.
				packetFramer = new PacketFramer();

				connection.Settings = new ConnectionSettings((int)DEFAULT_TIMEOUT);

				// Hook up events from the connection
				connection.DataReceived += OnDataReceived;
				connection.TransactionCompleted += OnTransactionCompleted;
				connection.TransactionFailed += OnTransactionFailed;
				connection.StatusChanged += OnStatusChanged;
				connection.Closed += OnConnectionClosed;
				connection.EndOfConnection += OnEndOfConnection;

				Connection = connection;

				connection.Open();
			}
			catch (Exception exception)
			{
				Log.Instance<ClientConnection>(this).ErrorFormat(Messages.ayb(24214) + exception.Message, ConnectionID, exception);
			}
		}

		/// <summary>
		/// Stops the connection.
		/// </summary>
		public void Stop()
		{
			CloseClient();
		}

		/// <summary>
		/// Send the packet.
		/// </summary>
		/// <param name="packetData">Packet data to send.</param>
		public void Send(byte[] packetData)
		{
			Send(packetData, false);
		}

		/// <summary>
		/// Send the packet.
		/// </summary>
		/// <param name="packetData">Packet data to send.</param>
		/// <param name="waitUntilSent">if set to <c>true</c> [wait until sent].</param>
		public void Send(byte[] packetData, bool waitUntilSent)
		{
			try
			{
				IConnection connection = this.Connection;
				if (connection != null)
				{
					if (packetData != null)
					{
						// Each send takes the next id, so the first transaction after construction
						// is 0. The increment is not synchronized, so concurrent senders may see
						// ids out of order.
						var transaction = new Transaction(++transactionId);
						transaction.Enqueue(packetData);

						Log.Instance<ClientConnection>(this).TraceFormat(Messages.ayb(24313), this.ConnectionID, transaction.ID);

						EventWaitHandle sentEvent = transactionEvent;
						if (sentEvent != null)
						{
							// The shared event is reset before the data is handed over. A
							// completion or failure raised during SendData then still counts, and
							// the wait below returns at once.
							sentEvent.Reset();
						}

						Log.Instance<ClientConnection>(this).TraceFormat(Messages.ayb(24264), this.ConnectionID, transaction.ID);

						connection.SendData(transaction);

						if (waitUntilSent)
						{
							Log.Instance<ClientConnection>(this).TraceFormat(Messages.ayb(24089), this.ConnectionID, transaction.ID);

							if (sentEvent != null)
							{
								// This waits with no timeout. It is released by the completion
								// handler, the failure handler, or CloseClient, which sets the
								// event before disposing it. Any completion or failure releases
								// it, whichever transaction it belongs to.
								sentEvent.WaitOne();
							}

							Log.Instance<ClientConnection>(this).TraceFormat(Messages.ayb(24152), this.ConnectionID, transaction.ID);
						}
					}
				}
			}
			catch (Exception exception)
			{
				Log.Instance<ClientConnection>(this).ErrorFormat(Messages.ayb(24214) + exception.Message, this.ConnectionID, exception);
			}
		}

		/// <summary>
		/// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
		/// </summary>
		public void Dispose()
		{
			Log.Instance<ClientConnection>(this).TraceFormat(Messages.ayb(23952), ConnectionID);
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Closes the client.
		/// </summary>
		protected virtual void CloseClient()
		{
			try
			{
				Log.Instance<ClientConnection>(this).TraceFormat(Messages.ayb(24049), ConnectionID);
				lock (connectionLock)
				{
					IConnection connection = Connection;
					// The field is cleared first. Timer callbacks and senders that read it
					// afterwards see null and stop, and a second close finds nothing left to
					// close.
					Connection = null;

					try
					{
						// stop the heart beat timer.
						StopHeartBeatTimer();

						// stop the idle timer.
						StopIdleTimer();

						var connectionData = packetDataHandler;
						packetDataHandler = null;
						if (connectionData != null)
						{
							connectionData.ConnectionClose -= OnConnectionClosed;
							connectionData.UserPermissionRequired -= OnUserPermissionRequired;
							connectionData.RequestPlatformPermissions -= OnRequestPlatformPermissions;
							connectionData.WritePacket -= OnWritePacket;
							Helpers.Dispose(connectionData);
						}

						if (connection != null)
						{
							connection.EndOfConnection -= OnEndOfConnection;
							connection.Closed -= OnConnectionClosed;
							connection.StatusChanged -= OnStatusChanged;
							connection.TransactionFailed -= OnTransactionFailed;
							connection.TransactionCompleted -= OnTransactionCompleted;
							connection.DataReceived -= OnDataReceived;
						}

						// The event is set before it is disposed, so a thread blocked in Send(...,
						// true) is released instead of waiting forever.
						var closeEvent = transactionEvent;
						transactionEvent = null;
						if (closeEvent != null)
						{
							// A sender that copied the handle just before it was cleared may still
							// call WaitOne on a disposed handle. That call throws, and the
							// sender's catch logs it.
							closeEvent.Set();
							Helpers.Dispose(closeEvent);
						}
					}
					catch (Exception ex)
					{
						Log.Instance<ClientConnection>(this).ErrorFormat(Messages.ayb(24214) + ex.Message, this.ConnectionID, ex);
					}

					// dispose the packet framer
					var packetFramer = this.packetFramer;
					this.packetFramer = null;
					Helpers.Dispose(packetFramer);

					// close the connection.
					try
					{
						if (connection != null)
						{
							connection.Close();
							connection = null;

							// Publish the closed event.
							ConnectionClosed.Publish(this);
						}
					}
					catch (Exception ex)
					{
						Log.Instance<ClientConnection>(this).ErrorFormat(Messages.ayb(24214) + ex.Message, this.ConnectionID, ex);
					}
				}
			}
			catch (Exception exception)
			{
				Log.Instance<ClientConnection>(this).ErrorFormat(Messages.ayb(24214) + exception.Message, this.ConnectionID, exception);
			}
		}

		/// <summary>
		/// Releases unmanaged and - optionally - managed resources.
		/// </summary>
		/// <param name="disposing">
		/// <c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.
		/// </param>
		protected virtual void Dispose(bool disposing)
		{
			try
			{
				ILogger logInstance = Log.Instance<ClientConnection>(this);
				string infoMessage = Messages.ayb(23144);
				int connectionId = ConnectionID;
				logInstance.TraceFormat(infoMessage, connectionId);

				if (disposing)
				{
					CloseClient();
				}
			}
			catch (Exception exception)
			{
				Log.Instance<ClientConnection>(this).ErrorFormat(Messages.ayb(24214) + exception.Message, this.ConnectionID, exception);
			}
		}

		/// <summary>
		/// Packet written operation.
		/// </summary>
		private void OnWritePacket()
		{
			this.StopIdleTimer();
		}

		/// <summary>
		/// Requests the user permissions operation.
		/// </summary>
		/// <param name="permissionId">Requested permission id.</param>
		private void OnUserPermissionRequired(Guid permissionId)
		{
			this.UserPermissionRequired.Publish(permissionId);
		}

		/// <summary>
		/// Requests platform permissions operation.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">Listener with authorization token.</param>
		private void OnRequestPlatformPermissions(IRequestPlatformPermissionsListener sender, Uri e)
		{
			this.RequestPlatformPermissions.Publish(sender, e);
		}

		/// <summary>
		/// Idle timer expired operation.
		/// </summary>
		/// <param name="param">The param.</param>
		private void OnIdleTimerElapsed(object param)
		{
			try
			{
				Log.Instance<ClientConnection>(this).TraceFormat(Messages.ayb(24022), ConnectionID);

				bool closeClient = false;
				lock (timerLock)
				{
					// A null timer means the idle timer was stopped after this callback was
					// queued. The expiry is then stale, and nothing is closed.
					if (idleTimer == null)
					{
						Log.Instance<ClientConnection>(this).DebugFormat(Messages.ayb(23854), ConnectionID);
						return;
					}

					// Dispose of the idle connection monitoring timer
					StopIdleTimer();

					// The connection is already gone, so closing again would only repeat the work.
					if (Connection == null)
					{
						return;
					}

					Log.Instance<ClientConnection>(this).ErrorFormat(Messages.ayb(23913), ConnectionID);
					// The client stayed silent for the whole idle period after a heart beat, so it
					// is closed.
					closeClient = true;
				}

				if (closeClient)
				{
					CloseClient();
				}
			}
			catch (Exception ex)
			{
				Log.Instance<ClientConnection>(this).ErrorFormat(Messages.ayb(24214) + ex.Message, ConnectionID, ex);
			}
		}

		/// <summary>
		/// Heart beat timer event handler.
		/// </summary>
		/// <param name="param">The param.</param>
		private void OnHeartBeatTimerElapsed(object param)
		{
			try
			{
				Log.Instance<ClientConnection>(this).TraceFormat(Messages.ayb(23725), ConnectionID);

				lock (timerLock)
				{
					// While the idle timer runs, a heart beat is already waiting for an answer, so
					// another heart beat is not sent.
					if (idleTimer != null)
					{
						// The idle timer is already running, so no heart beat is sent.
						StopHeartBeatTimer();
						return;
					}

					// A null timer means it was stopped after this callback was queued, for
					// example because data arrived.
					if (heartBeatTimer == null)
					{
						Log.Instance<ClientConnection>(this).DebugFormat(Messages.ayb(23682), ConnectionID);
						return;
					}

					if (Connection == null)
					{
						// The connection has already been closed.
						StopHeartBeatTimer();
						return;
					}

					Log.Instance<ClientConnection>(this).DebugFormat(Messages.ayb(23754), ConnectionID);

					// Send the heart beat, start monitoring for an idle client and stop the heart beat timer.
					SendHeartBeat();
					StartIdleTimer();
					StopHeartBeatTimer();
				}
			}
			catch (Exception ex)
			{
				Log.Instance<ClientConnection>(this).ErrorFormat(Messages.ayb(24214) + ex.Message, ConnectionID, ex);
			}
		}

		/// <summary>
		/// Statuses changed operation.
		/// </summary>
		/// <param name="status">The status.</param>
		private void OnStatusChanged(ConnectionStatus status)
		{
			try
			{
				Log.Instance<ClientConnection>(this).TraceFormat(Messages.ayb(23590), ConnectionID);

				// If the port was not idle do no thing
				if (status.IdleStatus != IdleStatus.Idle)
				{
					return;
				}

				// Start the heart beat timer
				StartHeartBeatTimer();
			}
			catch (Exception ex)
			{
				Log.Instance<ClientConnection>(this).ErrorFormat(Messages.ayb(24214) + ex.Message, ConnectionID, ex);
			}
		}

		/// <summary>
		/// Connections closed operation.
		/// </summary>
		private void OnConnectionClosed()
		{
			try
			{
				Log.Instance<ClientConnection>(this).TraceFormat(Messages.ayb(23679), ConnectionID);
				CloseClient();
			}
			catch (Exception ex)
			{
				Log.Instance<ClientConnection>(this).ErrorFormat(Messages.ayb(24214) + ex.Message, ConnectionID, ex);
			}
		}

		/// <summary>
		/// End of connection operation.
		/// </summary>
		/// <param name="endOfConnection">Reason for connection end.</param>
		private void OnEndOfConnection(bool endOfConnection)
		{
			this.CloseClient();
		}

		/// <summary>
		/// Data received operation.
		/// </summary>
		/// <param name="data">The data.</param>
		private void OnDataReceived(byte data)
		{
			try
			{
				// Any inbound byte shows the client is alive, so the pending heart beat is
				// dropped. The idle timer is left running here; it is stopped only when the
				// handler raises WritePacket.
				this.StopHeartBeatTimer();

				byte[] inboundPacket = null;
				ushort packetLength = 0;
				byte packetID = 0;

				// The field is read into a local because CloseClient may null it concurrently.
				PacketFramer framer = packetFramer;
				if (framer == null)
				{
					return;
				}

				// Bytes arrive one at a time. The framer returns true only when a whole packet has
				// been assembled, filling in the length, id and data.
				if (!framer.ReadPacket(data, ref packetLength, ref packetID, ref inboundPacket))
				{
					return;
				}

				this.ProcessPacket(packetLength, packetID, inboundPacket);
			}
			catch (Exception exception)
			{
				Log.Instance<ClientConnection>(this).ErrorFormat(Messages.ayb(24214) + exception.Message, this.ConnectionID, exception);
			}
		}

		/// <summary>
		/// Transactions completed operation.
		/// </summary>
		/// <param name="transactionID">The transaction identifier.</param>
		private void OnTransactionCompleted(int transactionID)
		{
			try
			{
				ILogger logInstance = Log.Instance<ClientConnection>(this);
				string infoMessage = Messages.ayb(23639);
				int connectionId = ConnectionID;
				logInstance.TraceFormat(infoMessage, connectionId);

				logInstance = Log.Instance<ClientConnection>(this);
				infoMessage = Messages.ayb(23463);
				connectionId = ConnectionID;
				var id = transactionID;
				logInstance.TraceFormat(infoMessage, connectionId, id);

				EventWaitHandle h = transactionEvent;
				if (h != null)
				{
					// This releases a sender blocked in Send(..., true).
					h.Set();
				}
			}
			catch (Exception ex)
			{
				Log.Instance<ClientConnection>(this).ErrorFormat(Messages.ayb(24214) + ex.Message, this.ConnectionID, ex);
			}
		}

		/// <summary>
		/// Transaction failed operation.
		/// </summary>
		/// <param name="transactionID">The transaction identifier.</param>
		private void OnTransactionFailed(int transactionID)
		{
			try
			{
				ILogger logInstance = Log.Instance<ClientConnection>(this);
				string infoMessage = Messages.ayb(23532);
				int connectionId = ConnectionID;
				logInstance.TraceFormat(infoMessage, connectionId);

				logInstance = Log.Instance<ClientConnection>(this);
				infoMessage = Messages.ayb(23353);
				connectionId = ConnectionID;
				var id = transactionID;
				logInstance.TraceFormat(infoMessage, connectionId, id);

				EventWaitHandle h = transactionEvent;
				if (h != null)
				{
					// A failure also releases the waiting sender. The sender cannot tell failure
					// from success.
					h.Set();
				}
			}
			catch (Exception ex)
			{
				Log.Instance<ClientConnection>(this).ErrorFormat(Messages.ayb(24214) + ex.Message, this.ConnectionID, ex);
			}
		}

		/// <summary>
		/// Processes the received packet.
		/// </summary>
		/// <param name="packetLength">Length of the packet.</param>
		/// <param name="packetID">The packet identifier.</param>
		/// <param name="packetData">The packet data.</param>
		private void ProcessPacket(ushort packetLength, byte packetID, byte[] packetData)
		{
			try
			{
				var dataHandler = this.packetDataHandler;
				// The first complete packet chooses the handler by its packet id. Later packets go
				// to that same handler, whatever their id.
				if (dataHandler == null)
				{
					this.packetDataHandler = PacketDataHandlerFactory.CreateHandler(packetID, this, gnssEngineManager);
					// The factory may return null for an unrecognized id. The packet is then
					// dropped, and the next packet tries again.
					if (this.packetDataHandler != null)
					{
						this.packetDataHandler.WritePacket += OnWritePacket;
						this.packetDataHandler.RequestPlatformPermissions += OnRequestPlatformPermissions;
						this.packetDataHandler.UserPermissionRequired += OnUserPermissionRequired;
						// The handler's ConnectionClose is routed into CloseClient, which detaches
						// these same four events.
						this.packetDataHandler.ConnectionClose += OnConnectionClosed;
					}
				}

				this.packetDataHandler?.ProcessPacket(packetLength, packetID, packetData);
			}
			catch (Exception exception)
			{
				Log.Instance<ClientConnection>(this).ErrorFormat(Messages.ayb(24214) + exception.Message, this.ConnectionID, exception);
			}
		}

		/// <summary>
		/// Sends a heart beat through the packet data handler.
		/// </summary>
		private void SendHeartBeat()
		{
			try
			{
				PacketDataHandler handler = packetDataHandler;
				if (handler == null)
				{
					Log.Instance<ClientConnection>(this).TraceFormat(Messages.ayb(23414), ConnectionID);
					return;
				}

				Log.Instance<ClientConnection>(this).TraceFormat(Messages.ayb(23319), ConnectionID);
				// This reads the field again rather than the local. A close that runs between the
				// check and this call leaves it null, and the catch logs the resulting error.
				packetDataHandler.SendHeartBeat();
			}
			catch (Exception exception)
			{
				Log.Instance<ClientConnection>(this).ErrorFormat(Messages.ayb(24214) + exception.Message, this.ConnectionID, exception);
			}
		}

		/// <summary>
		/// Starts the heart beat timer.
		/// </summary>
		private void StartHeartBeatTimer()
		{
			try
			{
				// An already pending countdown is not restarted, so repeated idle notifications do
				// not push the heart beat further back.
				if (heartBeatTimer != null)
				{
					return;
				}

				Log.Instance<ClientConnection>(this).TraceFormat(Messages.ayb(23194), ConnectionID);
				// The period of -1 makes the timer fire once. After firing it is stopped or
				// replaced, never rearmed.
				heartBeatTimer = new Timer(OnHeartBeatTimerElapsed, null, DEFAULT_TIMEOUT, -1);
			}
			catch (Exception ex)
			{
				Log.Instance<ClientConnection>(this).ErrorFormat(Messages.ayb(24214) + ex.Message, this.ConnectionID, ex);
			}
		}

		/// <summary>
		/// Stops the heart beat timer.
		/// </summary>
		private void StopHeartBeatTimer()
		{
			try
			{
				Timer timer = heartBeatTimer;
				// The field is cleared before disposal, so a callback already queued sees null and
				// returns.
				heartBeatTimer = null;

				if (timer != null)
				{
					Log.Instance<ClientConnection>(this).TraceFormat(Messages.ayb(23282), ConnectionID);
					Helpers.Dispose(timer);
				}
			}
			catch (Exception exception)
			{
				Log.Instance<ClientConnection>(this).ErrorFormat(Messages.ayb(24214) + exception.Message, this.ConnectionID, exception);
			}
		}

		/// <summary>
		/// Starts the idle timer.
		/// </summary>
		private void StartIdleTimer()
		{
			try
			{
				Log.Instance<ClientConnection>(this).TraceFormat(Messages.ayb(23241), ConnectionID);

				if (idleTimer != null)
				{
					return;
				}

				// This is one-shot after 10 s. It is started inside timerLock from the heart beat
				// callback.
				idleTimer = new Timer(OnIdleTimerElapsed, null, DEFAULT_TIMEOUT, -1);
			}
			catch (Exception exception)
			{
				Log.Instance<ClientConnection>(this).ErrorFormat(Messages.ayb(24214) + exception.Message, this.ConnectionID, exception);
			}
		}

		/// <summary>
		/// Stops the idle timer.
		/// </summary>
		private void StopIdleTimer()
		{
			try
			{
				// This takes timerLock, which it may already hold when called from a timer
				// callback. Monitor locks are reentrant, so that call does not deadlock.
				lock (timerLock)
				{
					Timer timer = idleTimer;
					// Clearing the field first makes a queued OnIdleTimerElapsed see null and skip
					// the close.
					idleTimer = null;

					if (timer != null)
					{
						Log.Instance<ClientConnection>(this).TraceFormat(Messages.ayb(23065), ConnectionID);
						Helpers.Dispose(timer);
					}
				}
			}
			catch (Exception exception)
			{
				Log.Instance<ClientConnection>(this).ErrorFormat(Messages.ayb(24214) + exception.Message, this.ConnectionID, exception);
			}
		}
	}
}
