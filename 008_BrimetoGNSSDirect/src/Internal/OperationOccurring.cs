/*
 * Carries an in-progress receiver operation with an originator flag, the counterpart of
 * OperationOccurred.
 */
namespace Brimeto.GNSSDirect.Internal
{
    /// <summary>
    /// An operation is occurring
    /// </summary>
    internal class OperationOccurring
    {
        public bool IsOriginator { get; private set; }

        public ReceiverOperation Operation { get; private set; }

        /// <summary>
        /// Takes the operation first and the flag second, the same order as OperationOccurred's
        /// constructor.
        /// </summary>
        public OperationOccurring(ReceiverOperation operation, bool isOriginator)
        {
            Operation = operation;
            IsOriginator = isOriginator;
        }
    }
}
