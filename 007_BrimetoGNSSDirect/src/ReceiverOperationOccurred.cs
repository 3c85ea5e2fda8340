using System;

namespace Brimeto.GNSSDirect
{
    /// <summary>
    /// Accepted event for a requested Receiver operation.  Sent when an
    /// operation has been completed in the Receiver.
    /// </summary>
    /// <remarks>The event can be sent to all registered clients because of 
    /// a previous request by from another client, in which case the Receiver
    /// connection would first would send a ReceiverOperationOccuring.</remarks>
    [CLSCompliantEx(true)]
    public sealed class ReceiverOperationOccurred
    {
        /// <summary>
        /// Gets a ReceiverOperation indicating a requested operaiton in
        /// Receiver has completed.
        /// </summary>
        public ReceiverOperation Operation { get; internal set; }

        /// <summary>
        /// Determines if the requestor of the operation triggers this event.
        /// </summary>
        public bool IsOriginator { get; internal set; }

        /// <summary>
        /// Operation is never null. IsOriginator is false when another client asked for the
        /// operation, in which case an Occurring event is sent first.
        /// </summary>
        internal ReceiverOperationOccurred(ReceiverOperation operation, bool isOriginator)
        {
            if (operation == null)
                throw new ArgumentNullException("operation");

            this.Operation = operation;
            this.IsOriginator = isOriginator;
        }
    }
}
