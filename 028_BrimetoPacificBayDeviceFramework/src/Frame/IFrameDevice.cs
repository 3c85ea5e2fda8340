using System;

using Brimeto.PacificBay.Connections.Core;
using Brimeto.PacificBay.Core;

namespace Brimeto.PacificBay.Device.Framework.Frame
{
    /// <summary>
    /// This is the Frame Device
    /// </summary>
    public interface IFrameDevice : IDisposable
    {
        /// <summary>
        /// Event fired on device open
        /// </summary>
        event ProtectedEventHandler Opened;

        /// <summary>
        /// Event fired on device close
        /// </summary>
        event ProtectedEventHandler Closed;

        /// <summary>
        /// Event fired when timeout happened
        /// </summary>
        event ProtectedEventHandler TimeoutOccurred;

        /// <summary>
        /// Event fired when frame data received
        /// </summary>
        event ProtectedEventHandler<IFrameReceivedData> FrameDataReceived;

        /// <summary>
        /// Event fired when frame data is sent
        /// </summary>
        event ProtectedEventHandler<IFrameSendData> FrameDataSent;

        /// <summary>
        /// Event fired when  data is unknown
        /// </summary>
        event ProtectedEventHandler<int> UnknownDataReceived;

        /// <summary>
        /// Event fired when a transaction is successful
        /// </summary>
        event ProtectedEventHandler<int> TransactionCompleted;

        /// <summary>
        /// Event fired when a transaction is failed
        /// </summary>
        event ProtectedEventHandler<int> TransactionFailed;

        /// <summary>
        /// The connection the device uses
        /// </summary>
        IConnection Connection { get; }

        /// <summary>
        /// The Workqueue the connection uses
        /// </summary>
        IWorkQueue WorkQueue { get; }

        /// <summary>
        /// If the device is open
        /// </summary>
        bool IsOpen { get; }

        /// <summary>
        /// Start the Connection
        /// </summary>
        void Open(IConnection connection);

        /// <summary>
        /// End the Connection
        /// </summary>
        void Close();

        /// <summary>
        /// To install a framebuilder
        /// </summary>
        void InstallInputConverter(IFrameInputConverter converter);
    }
}
