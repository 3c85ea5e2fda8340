using System;
using System.Threading;
using Brimeto.PacificBay.Core;
using Brimeto.Logging;

namespace Brimeto.PacificBay.Connections.Core
{
	/// <summary>
	/// Base IConnection implementation
	/// Derived classes can obviously implement their own IConnections
	/// But existing code can make use of reusable interfaces like <see cref="StreamConnection"/>
	/// </summary>
	public abstract class Connection : IConnection
	{
		#region Events
		public virtual event ProtectedEventHandler Opened;
		public virtual event ProtectedEventHandler Closed;

		public virtual event ProtectedEventHandler<byte> DataReceived;
		public virtual event ProtectedEventHandler<byte[]> DataBufferReceived;
		public virtual event ProtectedEventHandler<ConnectionStatus> StatusChanged;

		public virtual event ProtectedEventHandler<int> TransactionCompleted;
		public virtual event ProtectedEventHandler<int> TransactionFailed;
		#endregion Events
		/// <summary>
		/// Indicates whether the connection is currently open
		/// </summary>
		public bool IsOpen { get; protected set; }
		/// <summary>
		/// Indicates whether the parses has been suspended
		/// </summary>
		public bool IsSuspended { get; protected set; }
		public virtual event ProtectedEventHandler<bool> EndOfConnection;

		/// <summary>
		/// Indicates whether the connection has reached the end
		/// </summary>
		public bool IsEndOfConnection { get; protected set; }

		/// <summary>
		/// Indicates whether the connection supports sending of data
		/// </summary>
		public bool CanSendData { get; protected set; }

		/// <summary>
		/// Get the name of the connection
		/// </summary>
		public string Name { get; protected set; }

		/// <summary>
		/// Gets/Sets the connection settings
		/// Call SetSettings after altering members
		/// </summary>
		public ConnectionSettings Settings
		{
			get => _settings;
			set => SetSettings(value);
		}

		protected ConnectionSettings _settings;

		public ulong TotalBytesRead { get; protected set; }
		public ulong TotalBytesWritten { get; protected set; }

		/// <summary>
		/// Number of seconds to wait for the device to power up when opening
		/// </summary>
		protected virtual int PowerUpTimeSecs { get; }

		/// <summary>
		/// Indicates data processing focus should shift to start of current data buffer
		/// This is temporary, and used mostly in error handling for timing combinations
		/// that can impact processing
		/// </summary>
		protected bool ShouldRewind { get; set; }

		/// <summary>
		/// Gets/Sets the WorkQueue instance used to queue all Connection tasks
		/// </summary>
		protected IWorkQueue WorkQueue { get; set; }

		/// <summary>
		/// Gets or sets a value that indicates whether the connection sends data
		/// </summary>
		protected bool PauseSending
		{
			get => !WorkQueue.Enabled;
			set => WorkQueue.Enabled = !value;
		}

		public Connection()
			: this("Connection WorkQueue", 0)
		{ }

		public Connection(int powerUpTimeSecs)
			: this("Connection WorkQueue", powerUpTimeSecs)
		{ }

		public Connection(string name)
			: this(name, 0)
		{ }

		public Connection(string name, int powerUpTimeSecs)
		{
			IsOpen = false;
			CanSendData = false;
			Name = name;
			PowerUpTimeSecs = powerUpTimeSecs;
			ShouldRewind = false;
			// Created disabled so nothing queued is sent until Open enables it.
			WorkQueue = new WorkQueue(Name) { Enabled = false };
		}

		/// <summary>
		/// The finalizer runs CloseConnection, which returns at once when the connection is not
		/// open.
		/// </summary>
		~Connection()
		{
			CloseConnection();
		}

		public void Rewind()
		{
			ShouldRewind = true;
		}

		public virtual bool Open()
		{
			TotalBytesRead = 0;
			TotalBytesWritten = 0;

			// Blocks the calling thread for the power-up delay, e.g. 3 seconds waits 3000 ms
			// before reporting open.
			if (PowerUpTimeSecs > 0)
			{
				using (var waitEvent = new ManualResetEventSlim(false))
				{
					waitEvent.Wait(PowerUpTimeSecs * 1000);
				}
			}
			// Opened is published before the queue is enabled, so handlers run before any queued
			// send goes out.
			IsOpen = true;
			Opened.Publish();

			WorkQueue.Enabled = true;
			return true;
		}

		public virtual void Close()
		{
			CloseConnection();
		}

		public virtual void Suspend()
		{
			IsSuspended = true;
		}

		public virtual void Resume()
		{
			IsSuspended = false;
		}

		public virtual bool SendData(byte[] data)
		{
			if (!IsOpen)
				return false;
			if (!CanSendData)
				return false;
			// An empty array is rejected the same way as null.
			if ((data == null) || (data.Length == 0))
				throw new ArgumentNullException();

			if (WorkQueue is not WorkQueue wq)
				return false;

			wq.Enqueue(SendDataAccounted, data);
			return true;
		}

		public virtual bool SendData(Transaction transaction)
		{
			if (!IsOpen)
				return false;
			if (!CanSendData)
				return false;
			if (transaction == null)
				throw new ArgumentNullException();

			if (WorkQueue is not WorkQueue wq)
				return false;

			wq.Enqueue(OnSendData, transaction);
			return true;
		}

		/// <summary>
		/// The wait handle is set on every early return so a caller blocked on it is released; the
		/// null check comes only after these paths.
		/// </summary>
		public virtual bool SendData(EventWaitHandle waitEvent, byte[] data)
		{
			if (!IsOpen)
			{
				waitEvent.Set();
				return false;
			}
			if (!CanSendData)
			{
				waitEvent.Set();
				return false;
			}
			if ((data == null) || (data.Length == 0))
			{
				waitEvent.Set();
				throw new ArgumentNullException();
			}

			if (WorkQueue is not WorkQueue wq)
			{
				waitEvent.Set();
				return false;
			}
			// Reset before queueing so a waiter blocks until the queued send sets it.
			waitEvent?.Reset();
			wq.Enqueue<EventWaitHandle, byte[]>(OnSendData, waitEvent, data);
			return true;
		}

		public virtual bool SendData(EventWaitHandle waitEvent, Transaction transaction)
		{
			if (!IsOpen)
			{
				waitEvent.Set();
				return false;
			}
			if (!CanSendData)
			{
				waitEvent.Set();
				return false;
			}
			if (transaction == null)
			{
				waitEvent.Set();
				throw new ArgumentNullException();
			}

			if (WorkQueue is not WorkQueue wq)
			{
				waitEvent.Set();
				return false;
			}
			waitEvent?.Reset();
			wq.Enqueue(OnSendData, waitEvent,transaction);
			return true;
		}

		protected virtual void SetSettings(ConnectionSettings settings)
		{
			_settings = settings;
		}

		protected bool ReadData(ref byte[] data)
		{
			return ReadDataAccounted(ref data);
		}

		/// <summary>
		/// Runs on the queue thread; each step sends its bytes, then waits its delay in
		/// milliseconds before the next step.
		/// </summary>
		protected virtual void OnSendData(Transaction transaction)
		{
			if (!IsOpen)
				return;
			//Synchronous timing here is an intentional design
			//and we do it to avoid flooding for transactions
			//transactions are supposed to be exclusive actions
			EventWaitHandle waitEvent = new ManualResetEvent(false);
				try
				{
					foreach (var pair in transaction.Enumerator)
					{
						// Stops mid-transaction if the connection closes, without publishing
						// completed or failed.
						if (!IsOpen)
						{
							waitEvent = Helpers.Dispose(waitEvent);
							return;
						}
						// Sent directly so a failing step reaches the catch below and the
						// transaction is published as failed.
						int sentByteCount;
						OnSendData(pair.First, out sentByteCount);
						TotalBytesWritten += (ulong)sentByteCount;
						if ((pair.Second > 0) && (waitEvent != null))
							waitEvent.WaitOne(pair.Second);
					}
				}
				catch (Exception ex)
				{
					Log.Instance(this).Error(ex.Message, ex);
					waitEvent = Helpers.Dispose(waitEvent);
					// Failure is published and the exception rethrown, so overrides still see it.
					PublishTransactionFailed(transaction.ID);
					throw;
				}
				waitEvent = Helpers.Dispose(waitEvent);
				PublishTransactionComplete(transaction.ID);
		}

		protected virtual void OnSendData(EventWaitHandle waitEvent, byte[] data)
		{
			try
			{
				// SendDataAccounted logs and swallows its own errors, so the handle is normally
				// set without an exception.
				SendDataAccounted(data);
			}
			catch (Exception ex)
			{
				Log.Instance(this).Error(ex.Message, ex);
				throw;
			}
			finally
			{ waitEvent?.Set(); }
		}

		protected virtual void OnSendData(EventWaitHandle waitEvent, Transaction transaction)
		{
			try
			{
				OnSendData(transaction);
			}
			catch (Exception ex)
			{
				Log.Instance(this).Error(ex.Message, ex);
				throw;
			}
			finally
			{ waitEvent?.Set(); }
		}

		/// <summary>
		/// Disabling the queue before clearing IsOpen stops new sends from starting on a connection
		/// that is closing.
		/// </summary>
		protected void CloseConnection()
		{
			if (!IsOpen)
				return;
			//Order intended here
			WorkQueue.Enabled = false;
			IsOpen = false;
			Closed.Publish();
		}

		protected void PublishOpened()
		{
			Opened.Publish();
		}

		protected void PublishClosed()
		{
			Closed.Publish();
		}

		protected void PublishData(byte data)
		{
			DataReceived.Publish(data);
		}

		protected void PublishDataBuffer(byte[] data)
		{
			DataBufferReceived.Publish(data);
		}

		protected void PublishStatus(ConnectionStatus status)
		{ StatusChanged.Publish(status); }

		protected void PublishTransactionComplete(int id)
		{ TransactionCompleted.Publish(id); }

		protected void PublishTransactionFailed(int id)
		{ TransactionFailed.Publish(id); }

		protected void PublishEndOfConnection(bool unexpected)
		{
			// Expected ends are not logged; subscribers still receive the flag.
			if (unexpected)
				Log.Instance(this).Error("Unexpected End of Connection detected.");
			IsEndOfConnection = true;
			EndOfConnection.Publish(unexpected);
		}

		/// <summary>
		/// This helper method handles logging/statistics along with the data reading
		/// </summary>
		private bool ReadDataAccounted(ref byte[] data)
		{
			try
			{
				var success = OnReadData(ref data);
				// Only successful reads count toward TotalBytesRead; exceptions are logged and
				// reported as a failed read.
				if (success && (data != null))
					TotalBytesRead += (ulong)data.Length;
				return success;
			}
			catch (Exception ex)
			{
				Log.Instance(this).Error(ex.Message, ex);
			}
			return false;
		}

		/// <summary>
		/// This helper method handles logging/statistics along with the data sending
		/// </summary>
		private void SendDataAccounted(byte[] data)
		{
			try
			{
				int sentByteCount;

				OnSendData(data, out sentByteCount);
				// Counts what the derived class reports, which may be zero if the write was
				// skipped or failed.
				TotalBytesWritten += (ulong)sentByteCount;
			}
			catch (Exception ex)
			{
				Log.Instance(this).Error(ex.Message, ex);
			}
		}

		/// <summary>
		/// Derived classes return false when no data is available, and may set data to null.
		/// </summary>
		protected abstract bool OnReadData(ref byte[] data);
		protected abstract void OnSendData(byte[] data, out int sentByteCount);
	}
}
