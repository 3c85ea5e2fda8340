using System.Threading;
using Brimeto.PacificBay.Core;

namespace Brimeto.PacificBay.Connections.Core
{
	public interface IConnection
	{
		#region Events
		/// <summary>
		/// Published when the connection is opened
		/// </summary>
		event ProtectedEventHandler Opened;
		/// <summary>
		/// Published when the connection is closed
		/// </summary>
		event ProtectedEventHandler Closed;
		/// <summary>
		/// Published when a byte is read from the connection
		/// </summary>
		event ProtectedEventHandler<byte> DataReceived;
		/// <summary>
		/// Published when a buffer of bytes is read from the connection
		/// </summary>
		event ProtectedEventHandler<byte[]> DataBufferReceived;

		/// <summary>
		/// Published when the connection issues a <see cref="ConnectionStatus"/>
		/// </summary>
		event ProtectedEventHandler<ConnectionStatus> StatusChanged;

		/// <summary>
		/// Published when a requested <see cref="Transaction"/> completes successful
		/// </summary>
		event ProtectedEventHandler<int> TransactionCompleted;
		/// <summary>
		/// Published when a requested <see cref="Transaction"/> fails
		/// </summary>
		event ProtectedEventHandler<int> TransactionFailed;
		#endregion Events
		/// <summary>
		/// Indicates whether the connection is currently open
		/// </summary>
		bool IsOpen { get; }
		/// <summary>
		/// Indicates whether the parses has been suspended
		/// </summary>
		bool IsSuspended { get; }
		/// <summary>
		/// Event published when the end of the connection has been read
		/// </summary>
		event ProtectedEventHandler<bool> EndOfConnection;

		/// <summary>
		/// Indicates whether the connection has reached the end
		/// </summary>
		bool IsEndOfConnection { get; }

		/// <summary>
		/// Indicates whether the connection supports sending of data
		/// </summary>
		bool CanSendData { get; }

		/// <summary>
		/// Get the name of the connection
		/// </summary>
		string Name { get; }

		/// <summary>
		/// Get/Set the settings for a connection
		/// </summary>
		ConnectionSettings Settings { get; set; }

		/// <summary>
		/// Opens the connection
		/// </summary>
		/// <returns><c>true</c> if the connection opened successfully</returns>
		bool Open();
		/// <summary>
		/// Closes the connection
		/// </summary>
		void Close();
		/// <summary>
		/// Reset the current data processing. This has no impact on connection sources
		/// that do not allow repositioning.
		///
		/// <para/>An Example:
		/// <para/>Buffers start on <see cref="Message"/> boundaries so if an application is
		/// processing buffers, then you can call <see cref="Rewind"/> from within
		/// the <see cref="DataBufferReceived"/> event to restart reading the current
		/// buffer from the start.
		///
		/// <para/>Buffers may contain partial messages
		/// </summary>
		void Rewind();
		/// <summary>
		/// Sends data through the connection
		/// </summary>
		/// <returns><c>true</c> if data was successfully sent</returns>
		bool SendData(byte[] data);

		/// <summary>
		/// Sends the <see cref="Transaction"/> through the connection
		/// </summary>
		/// <returns><c>true</c> if data was successfully sent</returns>
		bool SendData(Transaction transaction);

		/// <summary>
		/// Sends data through the connection with a <see cref="EventWaitHandle"/> that
		/// is signaled after the data has been sent
		/// </summary>
		/// <param name="waitEvent"><see cref="EventWaitHandle"/> used to synchronize data send</param>
		/// <returns><c>true</c> if data was successfully sent</returns>
		bool SendData(EventWaitHandle waitEvent, byte[] data);

		/// <summary>
		/// Sends the <see cref="Transaction"/> through the connection with a <see cref="EventWaitHandle"/> that
		/// is signaled after the <see cref="Transaction"/> has been processed
		/// </summary>
		/// <param name="waitEvent"><see cref="EventWaitHandle"/> used to synchronize data send</param>
		/// <returns><c>true</c> if data was successfully sent</returns>
		bool SendData(EventWaitHandle waitEvent, Transaction transaction);

		/// <summary>
		/// Suspends parsing. Data may continue to buffer if the connection supports it.
		/// </summary>
		void Suspend();
		/// <summary>
		/// Resume parsing after a call to <see cref="Suspend"/>
		/// </summary>
		void Resume();
	}
}
