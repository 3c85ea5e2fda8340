using System;

namespace Brimeto.GNSSDirect
{
    /// <summary>
    /// The operation for the Receiver to perform.     
    /// </summary>
    [CLSCompliantEx(true)]
    public sealed class ReceiverOperation
    {
        /// <summary>
        /// Only code in this assembly can change the kind; outside callers only read it.
        /// </summary>
        public ReceiverOperationType Type { get; internal set; }

        public ReceiverOperation( ReceiverOperationType operation )
        {
            this.Type = operation;
        }

    }
}
