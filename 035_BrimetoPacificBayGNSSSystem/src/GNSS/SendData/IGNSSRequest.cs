/*
 * Pairs a request kind with an EventWaitHandle that can be waited on, as a transactionable item.
 */
using System.Threading;
using Brimeto.PacificBay.Core;

namespace Brimeto.PacificBay.GNSS.System.GNSS.SendData
{
    public interface IGNSSRequest : ITransactionable
    {
        GNSSRequestID RequestID { get; }
        EventWaitHandle WaitEvent { get; }
    }
}
