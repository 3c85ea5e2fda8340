using System;
using System.Threading;

using Brimeto.PacificBay.Connections.Core;
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.Device.Framework.Frame;


namespace Brimeto.PacificBay.Device.Framework.Basic
{
	/// <summary>
	/// Base class for a connected Basic device.
	/// </summary>
	/// <remarks>
	/// Provides a base using provided objects for the basic:
	/// Sender, Receiver, Supervisor and Input converters.
	/// </remarks>
	/// <seealso cref="IBasicConverter"/>
	/// <seealso cref="IBasicInputConverter"/>
	/// <seealso cref="IBasicReceivedData"/>
	/// <seealso cref="IBasicReceivedDataFactory"/>
	/// <seealso cref="IBasicSendData"/>
	/// <seealso cref="IBasicDevice"/>
	public abstract class BasicDeviceBase : FrameDeviceBase, IBasicDevice
	{
		#region Events

		/// <summary>
		/// See <see cref="IBasicDevice"/>.
		/// </summary>
		public virtual event ProtectedEventHandler<IBasicReceivedData> BasicDataReceived;

		/// <summary>
		/// See <see cref="IBasicDevice"/>.
		/// </summary>
		public virtual event ProtectedEventHandler<IBasicSendData> BasicDataSent;

		#endregion

		#region Properties

		/// <summary>
		/// Gets the idle timer, or null when none is running.
		/// </summary>
		protected Timer IdleTimer { get; private set; }

		#endregion

		#region Public Operations

		/// <summary>
		/// See <see cref="FrameDeviceBase.Open"/>.
		/// </summary>
		/// <param name="connection"></param>
		/// <remarks>
		/// Overrdes base <see cref="Open"/> in order to set up and start the sender and receiver.
		/// </remarks>
		public override void Open(IConnection connection)
		{
			// Any previous timer is disposed before reopening, so a repeated Open never leaves two
			// timers firing.
			Timer idleTimer = IdleTimer;
			IdleTimer = null;

			if (idleTimer != null)
			{
				idleTimer.Dispose();
				idleTimer = null;
			}

			base.Open(connection);

			// A due time of 0 fires the handler at once, then once every IdleTimeout. The timer is
			// created only after base.Open, because it reads Connection.Settings.
			IdleTimer = new Timer(IdleTimeoutHandler, null, 0, Connection.Settings.IdleTimeout);
		}

		/// <summary>
		/// Closes the connection called whenever the device is disconnected.
		/// </summary>
		public override void Close()
		{
			// The timer is stopped and the connection suspended before the base closes.
			CloseInternal();
			base.Close();
		}

		/// <summary>
		/// See <see cref="IBasicDevice"/>.
		/// </summary>
		/// <param name="inputConverter">
		/// <see cref="IFrameInputConverter"/> to install.
		/// </param>
		public virtual void InstallInputConverter(IBasicInputConverter inputConverter)
		{
			if (inputConverter == null)
				return;

			// The handler is subscribed before the converter is installed, so no data it produces
			// is missed. Null converters are ignored.
			inputConverter.BasicDataReceived += OnBasicDataReceived;
			base.InstallInputConverter(inputConverter);
		}

		#endregion

		#region Private Operations

		/// <summary>
		/// Callback for the base's idle timer.
		/// </summary>
		/// <param name="state"></param>
		/// <seealso cref="OnIdleTimeout"/>
		protected void IdleTimeoutHandler(Object state)
		{
			// This runs on a thread-pool thread, so overrides of OnIdleTimeout must allow for
			// calls running at the same time as receive callbacks.
			OnIdleTimeout();
		}

		/// <summary>
		/// Called when the device's idle timer fires.
		/// </summary>
		/// <remarks>
		/// Overriders usage might be to call Poll() on its received and
		/// sendtransaction collections.
		/// </remarks>
		protected virtual void OnIdleTimeout()
		{
		}

		/// <summary>
		/// Handler for any parsed data received.
		/// </summary>
		/// <param name="data"></param>
		/// <remarks>
		/// Note this is the handler for a <see cref="IFrameReceivedData"/> object (not a
		/// raw <see cref="Byte"/>).
		/// </remarks>
		protected void OnBasicDataReceived(IBasicReceivedData data)
		{
			if (Filter(data))
				return;

			PublishBasicReceivedData(data);
		}

		/// <summary>
		/// Called after ascii data has been sent.
		/// </summary>
		/// <param name="data"></param>
		protected void OnBasicDataSent(IBasicSendData data)
		{
			PublishBasicSendData(data);
		}

		#endregion

		#region Protected Construction

		/// <summary>
		/// Constructor.
		/// </summary>
		protected BasicDeviceBase()
		{
		}

		#endregion

		#region Protected Operations

		/// <summary>
		/// Filters the provided basic data.
		/// </summary>
		/// <param name="data">Received data.</param>
		/// <returns>
		/// True to filter/ignore, false to pass-on/publish.
		/// </returns>
		/// <remarks>
		/// Default implementation filters out invalid frame data whilst
		/// the port is open. Note this data is still published ready for
		/// the two-way port change event.
		/// </remarks>
		protected virtual Boolean Filter(IBasicReceivedData data)
		{
			// Data is passed on only while the device is open and the data reports valid. Anything
			// else is filtered out.
			if (IsOpen && data.IsValid == true)
				return false;

			return true;
		}

		/// <summary>
		/// Publishes the provided data.
		/// </summary>
		/// <param name="data"></param>
		protected void PublishBasicReceivedData(IBasicReceivedData data)
		{
			BasicDataReceived.Publish(data);
		}


		/// <summary>
		/// Publishes the provided data.
		/// </summary>
		/// <param name="data"></param>
		protected void PublishBasicSendData(IBasicSendData data)
		{
			BasicDataSent.Publish(data);
		}

		/// <summary>
		/// Function which performs the actual disposing.
		/// </summary>
		/// <param name="disposing">
		/// Flag to indicate managed resources are being disposed.
		/// </param>
		protected override void Dispose(Boolean disposing)
		{
			// CloseInternal runs only when disposing is true. When disposing is false, only the
			// base disposal runs.
			if (disposing)
				CloseInternal();

			base.Dispose(disposing);
		}

		/// <summary>
		/// Internal close operations.
		/// </summary>
		private void CloseInternal()
		{
			// The timer is detached before disposal, so a second close or a late Open never
			// disposes the same timer twice.
			Timer idleTimer = IdleTimer;
			IdleTimer = null;

			if (idleTimer != null)
			{
				idleTimer.Dispose();
				idleTimer = null;
			}

			IConnection connection = Connection;

			if (connection != null)
			{
				// The connection is suspended, not closed or disposed.
				connection.Suspend();
			}
		}

		#endregion
	}
}
