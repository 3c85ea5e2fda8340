using System;

namespace Brimeto.GNSSDirect
{
    /// <summary>
    /// The object to send a request of an operation to the Receiver.
    /// </summary>
    [CLSCompliantEx(true)]
    public sealed class ReceiverOperation
    {
        /// <summary>
        /// The operation request type.
        /// </summary>
        public ReceiverOperationType Type { get; internal set; }

        /// <summary>
        /// The constructor
        /// </summary>
        /// <param name="operation">The Receiver operation to apply.</param>
        public ReceiverOperation(ReceiverOperationType operation)
        {
            // No validation; any ReceiverOperationType value, including an undefined cast, is
            // stored as given.
            this.Type = operation;
        }
    }
}
