/*
 * Contract for a connection: open, close, suspend and resume it, and send raw bytes or Transaction
 * objects, optionally paired with a wait handle. Incoming data arrives through events, either one
 * byte at a time or as a buffer. Status changes, completed or failed transactions and end of
 * connection are also reported as events. Settings can be replaced through the property, and
 * IsOpen, IsSuspended, IsEndOfConnection and CanSendData expose the current state.
 */
using System.Threading;
using Brimeto.PacificBay.Core;

namespace Brimeto.PacificBay.Connections.Core
{
    public interface IConnection
    {
        event ProtectedEventHandler Opened;
        event ProtectedEventHandler Closed;

        event ProtectedEventHandler<byte> DataReceived;
        event ProtectedEventHandler<byte[]> DataBufferReceived;
        event ProtectedEventHandler<ConnectionStatus> StatusChanged;
        event ProtectedEventHandler<int> TransactionCompleted;
        event ProtectedEventHandler<int> TransactionFailed;
        event ProtectedEventHandler<bool> EndOfConnection;

        bool IsOpen { get; }
        bool IsSuspended { get; }
        bool IsEndOfConnection { get; }
        bool CanSendData { get; }
        string Name { get; }
        ConnectionSettings Settings { get; set; }

        bool Open();
        void Close();
        void Rewind();
        bool SendData(byte[] data);
        bool SendData(Transaction transaction);
        bool SendData(EventWaitHandle waitEvent, byte[] data);
        bool SendData(EventWaitHandle waitEvent, Transaction transaction);
        void Suspend();
        void Resume();
    }
}
