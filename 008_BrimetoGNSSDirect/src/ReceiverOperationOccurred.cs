/*
 * Read-only notice to callers carrying a ReceiverOperation and an IsOriginator flag, passed to
 * GNSSEngine.OperationOccurred subscribers.
 */
using System;

namespace Brimeto.GNSSDirect
{
    [CLSCompliantEx(true)]
    public sealed class ReceiverOperationOccurred
    {
        public ReceiverOperation Operation { get; internal set; }
        public bool IsOriginator { get; internal set; }

        /// <summary>
        /// Constructor
        /// </summary>
        internal ReceiverOperationOccurred(ReceiverOperation operation, bool isOriginator)
        {
            // Null is rejected, so Operation is non-null for every instance this constructor
            // builds.
            if (operation == null)
                throw new ArgumentNullException("operation");

            Operation = operation;
            IsOriginator = isOriginator;
        }
    }
}
