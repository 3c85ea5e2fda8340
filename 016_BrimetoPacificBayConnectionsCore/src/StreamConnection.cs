using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Brimeto.PacificBay.Core;
using Brimeto.Logging;

namespace Brimeto.PacificBay.Connections.Core
{
	/// <summary>
	/// Reads a Stream on a thread-pool thread and publishes each buffer, then each byte.
	/// </summary>
	public class StreamConnection : Connection
	{
		private bool _ownsStream;
		private CancellationTokenSource _cancelTokenSource;
		private CancellationToken _cancelToken;
		private bool _clientClosed;
		private Stream _closedStream;

		public Stream Stream { get; private set; }

		protected virtual bool IsInterrupted { get; set; }

		/// <summary>
		/// Gets/Sets the current <see cref="ConnectionStatus"/>
		/// </summary>
		protected ConnectionStatus ConnectionStatus { get; set; }

		/// <summary>
		/// Creates a new connection with an existing <see cref="Stream"/>
		/// </summary>
		public StreamConnection(Stream stream)
			: this(stream, false)
		{ }

		/// <summary>
		/// Creates a new connection with an existing <see cref="Stream"/>
		/// </summary>
		public StreamConnection(Stream stream, int powerUpTimeSecs)
			: this(stream, false, powerUpTimeSecs)
		{ }

		/// <summary>
		/// Creates a new connection with an existing <see cref="Stream"/>
		/// </summary>
		public StreamConnection(Stream stream, string name)
			: this(stream, false, name, 0)
		{ }

		/// <summary>
		/// Creates a new connection with an existing <see cref="Stream"/>
		/// </summary>
		public StreamConnection(Stream stream, string name, int powerUpTimeSecs)
			: this(stream, false, name, powerUpTimeSecs)
		{ }

		/// <summary>
		/// Creates a new connection with an existing <see cref="Stream"/>
		/// </summary>
		public StreamConnection(Stream stream, bool transferStreamOwnership)
			: this(stream, transferStreamOwnership, "StreamConnection", 0)
		{ }

		/// <summary>
		/// Creates a new connection with an existing <see cref="Stream"/>
		/// </summary>
		public StreamConnection(Stream stream, bool transferStreamOwnership, int powerUpTimeSecs)
			: this(stream, transferStreamOwnership, "StreamConnection", powerUpTimeSecs)
		{ }

		/// <summary>
		/// Creates a new connection with an existing <see cref="Stream"/>
		/// </summary>
		public StreamConnection(Stream stream, bool transferStreamOwnership, string name)
			: this(stream, transferStreamOwnership, name, 0)
		{ }

		/// <summary>
		/// Creates a new connection with an existing <see cref="Stream"/>
		/// </summary>
		public StreamConnection(Stream stream, bool transferStreamOwnership, string name, int powerUpTimeSecs)
			: base(name, powerUpTimeSecs)
		{
			if (stream == null)
				throw new ArgumentNullException(nameof(stream));

			var ctk = new CancellationTokenSource();
			_cancelToken = ctk.Token;
			// Cancelling the token closes the stream connection, so Close and the finalizer both
			// end up in CloseStreamConnection.
			_cancelToken.Register(CloseStreamConnection);
			_cancelTokenSource = ctk;

			SetStream(stream, transferStreamOwnership);
			// Provisional value; Open checks the stream again.
			CanSendData = stream.CanWrite;

			_settings = new ConnectionSettings();
			ConnectionStatus = new ConnectionStatus();
		}

		~StreamConnection()
		{
			//Do not wait
			CancelStreamConnection(true);
		}

		public override bool Open()
		{
			_clientClosed = false;

			// A closed connection gets its stream and cancellation source back when reopened.
			if ((Stream == null) && (_closedStream != null))
			{
				Stream = _closedStream;
				_closedStream = null;
				if (_cancelTokenSource == null)
				{
					var ctk = new CancellationTokenSource();
					_cancelToken = ctk.Token;
					_cancelToken.Register(CloseStreamConnection);
					_cancelTokenSource = ctk;
				}
			}

			if (!base.Open())
				return false;

			// Base Open has already marked the connection open and published Opened, so that is
			// undone before throwing.
			if (!Stream.CanRead)
			{
				IsInterrupted = true;
				CloseConnection();
				throw new InvalidOperationException("Stream cannot be read.");
			}
			CanSendData = Stream.CanWrite;
			IsInterrupted = false;
			// The return value reports only whether the read loop was queued, not whether any data
			// arrived.
			return ThreadPool.QueueUserWorkItem((state) => { OnThreadEntry(); });
		}

		public override void Close()
		{
			//No blocking here, because it would be on the UI thread
			//And locking the UI thread is not desired for close operations
			CancelStreamConnection(true);
		}

		/// <summary>
		/// Constructor for derived classes that are not stream based
		/// </summary>
		protected StreamConnection()
			: base("StreamConnection")
		{
			Stream = null;
			_settings = new ConnectionSettings();
			ConnectionStatus = new ConnectionStatus();
		}

		/// <summary>
		/// Change the underlying stream used in communication
		/// The old stream will be closed
		/// </summary>
		/// <param name="stream">A new <see cref="Stream"/> object</param>
		/// <param name="transferStreamOwnership">Whether you want the connection to close the stream when closing</param>
		protected void SetStream(Stream stream, bool transferStreamOwnership)
		{
			Stream oldStream = Stream;
			// Clearing Stream first keeps the read loop from using a stream that is being closed.
			Stream = null;
			if (oldStream != null)
			{
				if (_ownsStream)
				{
					oldStream.Close();
					oldStream.Dispose();
				}
				oldStream = null;
			}
			try
			{
				// Sets 5 second timeouts only where supported, so a blocking read returns and the
				// loop can check IsInterrupted.
				if (stream.CanTimeout)
				{
					stream.ReadTimeout = 5000;
					stream.WriteTimeout = 5000;
				}
			}
			catch (Exception ex)
			{
				Log.Instance(this).Error(ex.Message, ex);
			}
			Stream = stream;
			_ownsStream = transferStreamOwnership;
		}

		protected void CancelStreamConnection(bool clientClosed)
		{
			// Sticky: once a client closes, later internal closes cannot clear it, which keeps
			// HandleReadException from flagging a read error.
			if (!_clientClosed && clientClosed)
				_clientClosed = true; 

			var cancelToken = _cancelTokenSource;
			_cancelTokenSource = null;


			// A null source means the token already fired, so closing is done directly; repeated
			// calls are harmless because CloseConnection checks IsOpen.
			if (cancelToken == null)
			{
				//Already cancelled
				CloseStreamConnection();
				return;
			}
			cancelToken.Cancel();
			cancelToken = Helpers.Dispose(cancelToken);
		}

		protected void CloseStreamConnection()
		{
			IsInterrupted = true;
			//Detach the stream so the read loop stops using it;
			//it is closed only when this connection owns it
			Stream stream = Stream;
			Stream = null;
			if (stream != null)
				_closedStream = stream;
			if ((stream != null) && _ownsStream)
			{
				stream.Close();
				stream = Helpers.Dispose(stream);
			}
			//Now that the loop is broken, close the connection
			//Allowing the connection thread to close
			//This avoids abrupt interruption
			CloseConnection();
		}

		protected virtual void CheckIdle(ConnectionStatus status, Stopwatch timer)
		{
			// Publishes Idle once per idle period; a read of data clears it back to NotIdle.
			if ((Settings.IdleTimeout != 0) && (timer.ElapsedMilliseconds >= Settings.IdleTimeout))
			{
				if(status.IdleStatus != IdleStatus.Idle)
				{
					status.IdleStatus = IdleStatus.Idle;
					PublishStatus(status);
				}
			}
		}
		protected override bool OnReadData(ref byte[] connectionData)
		{
			var numRead = 0;
			var stream = Stream;
			if (stream == null)
				return false;

			// Reads at most 2048 bytes, trimming the array to what arrived, e.g. 300 bytes gives a
			// 300-byte array.
			connectionData = new byte[2048];
			if (!ReadStream(stream, connectionData, 0, 2048, out numRead))
				return false;
			// Zero bytes on a writable stream is treated as no data yet rather than end of stream.
			if (numRead == 0)
			{
				connectionData = null;
				return false;
			}
			if (numRead != connectionData.Length)
				Array.Resize(ref connectionData, numRead);
			return true;
		}

		protected override void OnSendData(byte[] data, out int sentByteCount)
		{
			sentByteCount = 0;
			if (!IsOpen)
				return;

			var stream = Stream;
			if ((stream == null) || (data == null) || (data.Length == 0))
				return;

			try
			{
				stream.Write(data, 0, data.Length);
				sentByteCount = data.Length;
			}
			catch (Exception)
			{
				ConnectionStatus.ErrorStatus = ErrorStatus.WriteError;
				PublishStatus(ConnectionStatus);
			}
		}

		protected override void OnSendData(Transaction transaction)
		{
			try
			{
				base.OnSendData(transaction);
			}
			catch (Exception)
			{
				ConnectionStatus.ErrorStatus = ErrorStatus.WriteError;
				PublishStatus(ConnectionStatus);
			}
		}

		/// <summary>
		/// Every connection has a read thread
		/// This is the entry point
		/// </summary>
		protected virtual void OnThreadEntry()
		{
			byte[] data = null;
			var success = false;
			var timer = new Stopwatch();
			timer.Start();

			var waitEvent = new ManualResetEvent(false);
			while (!IsInterrupted)
			{
				try
				{
					if (IsSuspended)
					{
						// Polls every 500 ms while suspended instead of reading.
						waitEvent.WaitOne(500);
						continue;
					}
					if (IsInterrupted)
						continue;

					ConnectionStatus.ErrorStatus = ErrorStatus.None;
					data = null;
					success = ReadData(ref data);

					if (IsInterrupted)
						continue;

					if ((data == null) || (data.Length == 0))
					{
						// After end of stream the loop does not sleep or check idle, and exits
						// once IsInterrupted is set.
						if (!IsEndOfConnection)
						{
							CheckIdle(ConnectionStatus, timer);
							waitEvent.WaitOne(250);
						}

						if (!timer.IsRunning)
							timer.Start();

						continue;
					}
					timer.Reset();

					if (IsInterrupted)
						continue;

					if (success)
					{
						// Republishes the same buffer for as long as a handler calls Rewind during
						// publishing.
						do
						{
							ShouldRewind = false;
							PublishDataBuffer(data);
							PublishDataBytes(data);
						} while (ShouldRewind);
					}
					if (ConnectionStatus.IdleStatus != IdleStatus.NotIdle)
					{
						ConnectionStatus.IdleStatus = IdleStatus.NotIdle;
						PublishStatus(ConnectionStatus);
					}
				}
				catch (Exception ex)
				{
					Log.Instance(this).Error(ex.Message, ex);
				}
			}
			waitEvent = Helpers.Dispose(waitEvent);
			// Passing false marks this as an internal close, so an error already recorded is kept.
			CancelStreamConnection(false);
		}

		protected virtual bool ReadStream(Stream stream, byte[] connectionData, int offset, int count, out int numRead)
		{
			return ReadStreamSync(stream, connectionData, offset, count, out numRead);
		}

		/// <summary>
		/// Only ReadStreamSync is used unless ReadStream is overridden.
		/// </summary>
		protected virtual bool ReadStreamAsyncTask(Stream stream, byte[] connectionData, int offset, int count, out int numRead)
		{
			//This is no too usable on Mono because there is no cancel
			//But on .NET we really want the cancel to get a quick exit
			numRead = 0;
			var task = stream.ReadAsync(connectionData, offset, count, _cancelToken);
			task.ConfigureAwait(false);
			try
			{
				task.Wait(_cancelToken);
			}
			catch (OperationCanceledException ex)
			{
				return HandleReadException(ex);
			}
			catch (ObjectDisposedException ex)
			{
				return HandleReadException(ex);
			}
			catch (AggregateException ex)
			{
				if (!(ex.InnerException is TaskCanceledException))
					Log.Instance(this).Error(ex.Message, ex);
				return HandleReadException(ex);
			}
			catch (Exception ex)
			{
				Log.Instance(this).Error(ex.Message, ex);
				return HandleReadException(ex);
			}
			numRead = task.Result;
			// Zero bytes means end of stream only for read-only streams; writable streams keep
			// polling.
			if ((numRead == 0) && !CanSendData)
				return HandleZeroBytesRead();
			return true;
		}

		protected virtual bool ReadStreamAsync(Stream stream, byte[] connectionData, int offset, int count, out int numRead)
		{
			numRead = 0;
			try
			{
				var result = stream.BeginRead(connectionData, offset, count, null, null);
				if (!result.IsCompleted)
					result.AsyncWaitHandle.WaitOne();
				try
				{
					numRead = stream.EndRead(result);
				}
				catch (IOException ex)
				{
					//connection closed on this end
					return HandleReadException(ex);
				}
				catch (Exception ex)
				{
					Log.Instance(this).Error(ex.Message, ex);
					return HandleReadException(ex);
				}
				if ((numRead == 0) && !CanSendData)
					return HandleZeroBytesRead();
			}
			catch (Exception ex)
			{
				Log.Instance(this).Error(ex.Message, ex);
				return HandleReadException(ex);
			}
			return true;
		}

		protected virtual bool ReadStreamSync(Stream stream, byte[] connectionData, int offset, int count, out int numRead)
		{
				numRead = 0;
				try
				{
					numRead = stream.Read(connectionData, offset, count);
					if ((numRead == 0) && !CanSendData)
						return HandleZeroBytesRead();
				}
				catch (Exception ex)
				{
					Log.Instance(this).Error(ex.Message, ex);
					return HandleReadException(ex);
				}
				return true;
		}
		protected virtual bool HandleZeroBytesRead()
		{ 
			Log.Instance(this).Trace("End of stream occurred.");
			IsEndOfConnection = true;
			IsInterrupted = true;
			// The end is reported as unexpected only when an error status is already set.
			PublishEndOfConnection(ConnectionStatus.ErrorStatus != ErrorStatus.None);
			return false;
		}

		protected virtual bool HandleReadException(Exception ex)
		{
			// A read failing after the client closed counts as an expected end, not a read error.
			if (!_clientClosed && (ConnectionStatus.ErrorStatus == ErrorStatus.None))
				ConnectionStatus.ErrorStatus = ErrorStatus.ReadError;
			IsEndOfConnection = true;
			IsInterrupted = true;
			PublishEndOfConnection(ConnectionStatus.ErrorStatus != ErrorStatus.None);
			return false;
		}

		protected void PublishDataBytes(byte[] data)
		{
			EventWaitHandle timer = null;
			timer = new ManualResetEvent(false);

			foreach (var datum in data)
			{
				if (IsInterrupted)
					break;
				// Suspending mid-buffer pauses per-byte delivery at the current byte.
				while(IsSuspended)
					timer.WaitOne(500);
				PublishData(datum);
			}
			timer = Helpers.Dispose(timer);
		}
	}
}
