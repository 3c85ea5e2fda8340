using System;

namespace Brimeto.GNSSDirect
{
    /// <summary>
    /// Acknowledgement event when an a Receiver Operation has started within the Receiver.
    /// </summary>
    [CLSCompliantEx(true)]
    public sealed class ReceiverOperationOccurring
    {
        /// <summary>
        /// Gets a ReceiverOperation indicating a requested operaiton in
        /// Receiver has started.
        /// </summary>
        public ReceiverOperation Operation { get; internal set; }

        /// <summary>
        /// Determines if the requestor of the operation triggers this event.
        /// </summary>
        public bool IsOriginator { get; internal set; }

        /// <summary>
        /// Operation is never null; IsOriginator tells whether this client made the request.
        /// </summary>
        internal ReceiverOperationOccurring(ReceiverOperation operation, bool isOriginator)
        {
            if (operation == null)
                throw new ArgumentNullException("operation");

            this.Operation = operation;
            this.IsOriginator = isOriginator;
        }
    }
}
