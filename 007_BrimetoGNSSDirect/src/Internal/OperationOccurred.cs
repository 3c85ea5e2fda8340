namespace Brimeto.GNSSDirect.Internal
{
    /// <summary>
    /// A base class for working with event classes that represent an operation that has occurred.
    /// </summary>
    internal class OperationOccurred
    {
        /// <summary>
        /// The receiver operation that completed.
        /// </summary>
        public ReceiverOperation Operation { get; private set; }

        /// <summary>
        /// True when this client started the operation, not another party.
        /// </summary>
        public bool Originator { get; private set; }

        public OperationOccurred(ReceiverOperation operation, bool originator)
        {
            Operation = operation;
            Originator = originator;
        }
    }
}
