using System;
using Brimeto.PacificBay.Connections.GNSS.Core;

namespace Brimeto.PacificBay.Connections.GNSS.Internal
{
    /// <summary>
    /// Monitors the receivers built into the host device; callers dispose it when they are done.
    /// </summary>
    public interface IInternalGNSSReceiverMonitor : IGNSSReceiverMonitor, IDisposable
    {
    }
}
