namespace Brimeto.GNSSDirect.Internal
{
    /// <summary>
    /// A base class for working with event classes that represent an operation that is currently occurring.
    /// </summary>
    internal class OperationOccurring
    {
        /// <summary>
        /// True when this client started the operation, not another party.
        /// </summary>
        public bool IsOriginator { get; private set; }

        /// <summary>
        /// The receiver operation still in progress.
        /// </summary>
        public ReceiverOperation Operation { get; private set; }

        public OperationOccurring(ReceiverOperation operation, bool isOriginator)
        {
            Operation = operation;
            IsOriginator = isOriginator;
        }
    }
}
