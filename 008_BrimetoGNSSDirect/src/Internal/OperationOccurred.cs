/*
 * Carries a concluded receiver operation with an originator flag, as a small value holder.
 */
namespace Brimeto.GNSSDirect.Internal
{
    /// <summary>
    /// An operation has concluded
    /// </summary>
    internal class OperationOccurred
    {
        public ReceiverOperation Operation { get; private set; }

        public bool Originator { get; private set; }

        /// <summary>
        /// Both values are set only here, since the private setters allow no later change.
        /// </summary>
        public OperationOccurred(ReceiverOperation operation, bool originator)
        {
            Operation = operation;
            Originator = originator;
        }
        
    }
}
