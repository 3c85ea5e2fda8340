using System;
using System.Collections.Generic;
using System.IO;
using Brimeto.Logging;
using Brimeto.PacificBay.Authorization.Core;
using Brimeto.PacificBay.Authorization.v2;
using Brimeto.PacificBay.Connections.Core;
using Brimeto.PacificBay.Core;

namespace Brimeto.PacificBay.Device.Framework.Frame
{
    /// <summary>
    /// Represents the common functionality for frame-based devices.
    /// </summary>
    /// <remarks>
    /// Derived classes must install an input converter to capture the
    /// output from the device.
    /// </remarks>
    /// <see cref="IFrameInputConverter"/>
    public abstract class FrameDeviceBase : IFrameDevice, IDisposable
    {
        private IdleStatus _lastIdleStatus;
        private readonly List<IFrameInputConverter> _converters = new List<IFrameInputConverter>();

        #region Public Interface (IFrameDevice)

        public virtual event ProtectedEventHandler Opened;
        public virtual event ProtectedEventHandler Closed;
        public virtual event ProtectedEventHandler TimeoutOccurred;

        public virtual event ProtectedEventHandler<IFrameReceivedData> FrameDataReceived;
        public virtual event ProtectedEventHandler<IFrameSendData> FrameDataSent;

        public virtual event ProtectedEventHandler<int> UnknownDataReceived;

        public virtual event ProtectedEventHandler<int> TransactionCompleted;
        public virtual event ProtectedEventHandler<int> TransactionFailed;

        public IConnection Connection { get; protected set; }

        public IWorkQueue WorkQueue { get; protected set; }

        public bool IsOpen
        {
            get { return (Connection != null ? Connection.IsOpen : false); }
        }

        #endregion

        /// <summary>
        /// Instantiates a new instance of the <see cref="FrameDeviceBase"/> class.
        /// </summary>
        public FrameDeviceBase()
        {
            // The licence check runs before anything is allocated, so an unauthorized construction
            // leaves no input handler or work queue behind.
            if (!AuthorizationManager.IsAuthorized)
            {
                throw new AuthorizationException();
            }

            InputHandler = new FrameInputHandler();
            // The queue is named after the runtime type; a derived class called Printer gets
            // "Printer WorkQueue".
            WorkQueue = new WorkQueue(string.Format("{0} WorkQueue", GetType().Name));
        }

        public virtual void Open(IConnection connection)
        {
            if (connection == null)
            {
                throw new ArgumentNullException("Connection parameter is null");
            }

            // Hook connection's events
            connection.EndOfConnection += OnEndOfConnection;
            // Connection events are hooked before the connection is opened, so nothing it raises
            // while opening is lost.
            connection.StatusChanged += OnConnectionStatusChanged;
            connection.DataReceived += OnConnectionDataReceived;
            connection.TransactionCompleted += OnTransactionCompleted;
            connection.TransactionFailed += OnTransactionFailed;

            // Start the input process (hooking to its events first)
            if (InputHandler == null)
            {
                InputHandler = new FrameInputHandler();
                foreach (var installed in _converters)
                {
                    InputHandler.InstallConverter(installed);
                }
            }
            InputHandler.UnknownDataReceived += OnUnknownDataReceived;
            // The handler starts before the connection opens, so bytes sent as soon as the link is
            // up already reach the decoder.
            InputHandler.Start();

            // Open the connection?
            if (!connection.IsOpen && !connection.Open())
            {
                // Close device hooks and terminate thread block then
                // since we are in error (i.e. clean-up anything acquired
                // up to this point)...
                Close();

                // Close has already run and published Closed by the time this is thrown.
                throw new IOException("Cannot open connection.");
            }

            // Update the connection handle
            Connection = connection;

            // At this point everything is fully setup...
            Opened.Publish();
        }

        public virtual void Close()
        {
            // Close internals
            CloseInternal();

            // Publish closed
            Closed.Publish();
        }

        /// <summary>
        /// Installs the specified converter into the manager.
        /// </summary>
        /// <remarks>
        /// Derived types must call this method to hookup their converter
        /// to the base input handling (event-protocol agnostic) process.
        /// </remarks>
        /// <param name="converter">An object whom implements the
        /// <see cref="IFrameInputConverter"/> interface.</param>
        public void InstallInputConverter(IFrameInputConverter converter)
        {
            // Subscribe the data-received event...
            converter.FrameDataReceived += OnFrameDataReceived;
            _converters.Add(converter);

            // Install the converter...
            if (InputHandler != null)
            {
                InputHandler.InstallConverter(converter);
            }
        }

        /// <summary>
        /// Releases all resources used by this object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void OnEndOfConnection(bool unexpected)
        {
            // Any end of connection, expected or not, closes the device and publishes Closed.
            Close();
        }

        /// <summary>
        /// Timeout is published only on the transition into Idle; repeated Idle reports are
        /// ignored until the status leaves Idle.
        /// </summary>
        protected virtual void OnConnectionStatusChanged(ConnectionStatus status)
        {
            // Idle means the connection was open and no data was received;
            // the transition makes the idle-timeout.
            if (status.IdleStatus != _lastIdleStatus &&
                status.IdleStatus == IdleStatus.Idle)
            {
                // Notify our observers the timeout condition
                PublishDeviceTimeout();
            }

            // Keep track...
            _lastIdleStatus = status.IdleStatus;
        }

        protected virtual void OnConnectionDataReceived(byte value)
        {
            // Ensure input handler...
            var inputHandler = InputHandler;
            // The handler is read into a local first because Close can set InputHandler to null
            // while bytes are still arriving.
            if (inputHandler != null)
            {
                // Let the handler do the job for us..
                inputHandler.OnConnectionDataReceived(value);
            }
        }

        /// <summary>
        /// Handles the frame data received notification.
        /// </summary>
        /// <param name="data">An instance of the
        /// <see cref="IFrameReceivedData"/> interface; this is a
        /// structure holding frame data received.</param>
        protected void OnFrameDataReceived(IFrameReceivedData data)
        {
            PublishFrameDataReceived(data);
        }

        /// <summary>
        /// Handles the unknown data received notification.
        /// </summary>
        /// <param name="value">The value of the unknown byte.</param>
        protected void OnUnknownDataReceived(int value)
        {
            PublishUnknownDataReceived(value);
        }

        /// <summary>
        /// Handles the connection transaction complete event publication.
        /// </summary>
        /// <param name="transactionID">The job's transaction ID that has
        /// completed.</param>
        protected void OnTransactionCompleted(int transactionID)
        {
            PublishTransactionCompleted(transactionID);
        }

        /// <summary>
        /// Handles the connection transaction failed event publication.
        /// </summary>
        /// <param name="transactionID">The job's transaction ID that has
        /// failed.</param>
        protected void OnTransactionFailed(int transactionID)
        {
            PublishTransactionFailed(transactionID);
        }

        /// <summary>
        /// Returns or sets the current input manager.
        /// </summary>
        protected FrameInputHandler InputHandler { get; private set; }

        /// <summary>
        /// This publishes without touching the connection, unlike Open, which publishes only once
        /// the connection is stored.
        /// </summary>
        protected void PublishOpened()
        {
            Opened.Publish();
        }

        protected void PublishClosed()
        {
            Closed.Publish();
        }

        /// <summary>
        /// Listeners are told before Close runs, so they still see the device with its connection;
        /// Closed follows the timeout.
        /// </summary>
        protected void PublishDeviceTimeout()
        {
            // Publish
            TimeoutOccurred.Publish();

            // Close all connections since this is now a
            // terminal condition for both device and connection...
            Close();
        }

        protected void PublishFrameDataReceived(IFrameReceivedData data)
        {
            FrameDataReceived.Publish(data);
        }

        protected void PublishFrameDataSent(IFrameSendData data)
        {
            FrameDataSent.Publish(data);
        }

        protected void PublishUnknownDataReceived(int value)
        {
            UnknownDataReceived.Publish(value);
        }

        protected void PublishTransactionCompleted(int transactionID)
        {
            // A transaction ID of -1 is never published to listeners.
            if (transactionID == -1)
            {
                return;
            }

            TransactionCompleted.Publish(transactionID);
        }

        protected void PublishTransactionFailed(int transactionID)
        {
            // As with completion, a transaction ID of -1 is dropped.
            if (transactionID == -1)
            {
                return;
            }

            TransactionFailed.Publish(transactionID);
        }

        /// <summary>
        /// Helper to release all resources.
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
            // Dispose goes through CloseInternal, not Close, so disposing never publishes Closed.
            if (disposing)
            {
                // Close
                CloseInternal();
            }
        }
        
        /// <summary>
        /// Shared by Close and Dispose. It may run again while it is already running (for example
        /// from EndOfConnection or a timeout raised during Suspend), so each handle is taken and
        /// cleared before it is used.
        /// </summary>
        private void CloseInternal()
        {
            // Copy for detached close...
            var connectionHandle = Connection;

            // Reset here for re-entrant close...
            Connection = null;

            // The inner call sees null here and skips the teardown already in progress.
            if (connectionHandle != null)
            {
                // The connection is suspended before unhooking, so no new callbacks start while
                // handlers are being removed.
                connectionHandle.Suspend();

                // Unhook...
                connectionHandle.TransactionFailed -= OnTransactionFailed;
                connectionHandle.TransactionCompleted -= OnTransactionCompleted;
                connectionHandle.DataReceived -= OnConnectionDataReceived;
                connectionHandle.StatusChanged -= OnConnectionStatusChanged;
                connectionHandle.EndOfConnection -= OnEndOfConnection;

                // Pending work is discarded only when a connection was held.
                WorkQueue.Empty();

                // Release!
                connectionHandle = null;
            }

            // Close input manager
            var inputHandler = InputHandler;
            // Once cleared here, InputHandler stays null until Open creates a new one.
            InputHandler = null;  // Be reentrant...

            if (inputHandler != null)
            {
                // Stop and dispose of the input manager...
                inputHandler.Stop();
                inputHandler.Dispose();
                inputHandler = null;
            }
        }
    }
}
