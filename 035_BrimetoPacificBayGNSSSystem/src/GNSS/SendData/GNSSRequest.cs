using System.Threading;
using Brimeto.PacificBay.Core;

namespace Brimeto.PacificBay.GNSS.System.GNSS.SendData
{
    /// <summary>
    /// A request for the receiver to carry out an operation, signalling WaitEvent once sent.
    /// </summary>
    public class GNSSRequest : IGNSSRequest
    {
        public GNSSRequestID RequestID { get; private set; }

        public EventWaitHandle WaitEvent { get; private set; }

        public int TransactionID { get; set; }

        public GNSSRequest(GNSSRequestID requestID, EventWaitHandle waitEvent)
        {
            RequestID = requestID;
            WaitEvent = waitEvent;
            TransactionID = (int)Transaction.TransactionID.Invalid;
        }
    }
}
