using System;
using System.Threading;

using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.Connections.Core;


namespace Brimeto.PacificBay.Device.Framework.Basic
{
	/// <summary>
	/// Base class for a object to convert and send objects from derived
	/// from <see cref="IBasicSendData"/> via a <see cref="IConnection"/>.
	/// </summary>
	public abstract class BasicOutputBuilderBase
	{
		#region Properties

		/// <summary>
		/// Gets/sets the <see cref="IWorkQueue"/> used internally.
		/// </summary>
		protected IWorkQueue WorkQueue { get; set; }

		/// <summary>
		/// Gets/sets the connection used for outputting data.
		/// </summary>
		protected IConnection Connection { get; set; }

		#endregion

		#region Construction

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="connection"></param>
		public BasicOutputBuilderBase(IConnection connection)
		{
			Connection = connection;
			// The queue is named after the concrete type, so each derived builder gets its own
			// named queue.
			WorkQueue = new WorkQueue(String.Format("{0} WorkQueue", GetType().Name));
		}

		#endregion

		#region Protected Operations

		/// <summary>
		/// Sends the provied data.
		/// </summary>
		/// <param name="data"></param>
		public void SendData(IBasicSendData data)
		{
			// The connection is read into a local once, so it cannot be swapped between the checks
			// and the send. When the connection is not usable, the send is skipped without any
			// error.
			IConnection connection = Connection;

			// Do we have a connection, is it open, and can it send data.
			if (connection == null || !connection.IsOpen || !connection.CanSendData)
				return;

			// Now construct a framed IBasicSendData object.
			Frame.IFrameSendData frame = data.ConstructFrame();

			// ConstructFrame runs only after the connection checks pass. The data is dereferenced
			// without a check, so null data throws here.
			if (frame == null || !frame.IsValid)
				return;

			// Send off the data.
			connection.SendData(frame.Store);
		}

		/// <summary>
		/// Sends the provied data.
		/// </summary>
		/// <param name="waitEvent">Blocks until data actually sent.</param>
		/// <param name="data"></param>
		public void SendData(EventWaitHandle waitEvent, IBasicSendData data)
		{
			IConnection connection = Connection;

			// Do we have a connection, is it open, and can it send data.
			if (connection == null || !connection.IsOpen || !connection.CanSendData)
			{
				if (waitEvent != null)
					waitEvent.Set();
				return;
			}

			// Now construct a framed IBasicSendData object.
			Frame.IFrameSendData frame = data.ConstructFrame();

			// If the send is skipped, the wait handle is never passed to the connection, so a
			// caller waiting on it must not wait forever.
			if (frame == null || !frame.IsValid)
			{
				if (waitEvent != null)
					waitEvent.Set();
				return;
			}

			// Send off the data.
			connection.SendData(waitEvent, frame.Store);
		}

		/// <summary>
		/// Sends the provied data.
		/// </summary>
		/// <param name="transaction"></param>
		public void SendData(Transaction transaction)
		{
			// The transaction is passed to the connection as it is, and nothing checks it for
			// null.
			IConnection connection = Connection;

			// Do we have a connection, is it open, and can it send data.
			if (connection == null || !connection.IsOpen || !connection.CanSendData)
				return;

			// Send off the transaction.
			connection.SendData(transaction);
		}

		/// <summary>
		/// Sends the provied data.
		/// </summary>
		/// <param name="waitEvent">Blocks until data actually sent.</param>
		/// <param name="transaction"></param>
		public void SendData(EventWaitHandle waitEvent, Transaction transaction)
		{
			IConnection connection = Connection;

			// Do we have a connection, is it open, and can it send data.
			if (connection == null || !connection.IsOpen || !connection.CanSendData)
			{
				if (waitEvent != null)
					waitEvent.Set();
				return;
			}

			// Send off the frame store as a transaction.
			connection.SendData(waitEvent, transaction);
		}

		#endregion
	}
}
