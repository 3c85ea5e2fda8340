/*
 * Outbound receiver data that carries a transaction number and a settable EventWaitHandle.
 */
using System.Threading;
using Brimeto.PacificBay.Core;

namespace Brimeto.PacificBay.GNSS.System.GNSS
{
    public interface IGNSSSendData : ITransactionable
                                   , IPublishable
    {
        EventWaitHandle WaitEvent { get; set; }
    }
}
