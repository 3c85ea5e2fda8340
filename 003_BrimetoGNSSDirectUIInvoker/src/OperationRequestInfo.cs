/*
 * Adds the receiver operation type to the shared request data. The permission form reads it to
 * pick the action wording it shows.
 */
namespace Brimeto.GNSSDirectUIInvoker
{
    public class OperationRequestInfo : RequestInfo
    {
        private ReceiverOperationType receiverOperation;

        public ReceiverOperationType ReceiverOperation
        {
            get { return receiverOperation; }
            set { receiverOperation = value; }
        }
        public OperationRequestInfo()
        {
        }
    }
}
