using System.Collections.Generic;
using Brimeto.PacificBay.Connections.Core;
using Brimeto.PacificBay.Core;

namespace Brimeto.PacificBay.Connections.GNSS.Core
{
    /**
    * <summary>
    *    Tag interface grouping all GNSS Receiver connection manager interfaces. Allows gathering them
    *    all in a collection and to filter them out by their type inheritance.
    * </summary>
    */
    public interface IGNSSReceiverMonitor
    {
        /// <summary>
        /// Notification of changes to the set of attached GNSS receivers.
        /// </summary>
        event ProtectedEventHandler<IReadOnlyCollection<ConnectionInfo>> GNSSReceiversChanged;

        /// <summary>
        /// The collection of GNSS receivers currently installed in the host device.
        /// </summary>
        IReadOnlyCollection<ConnectionInfo> GNSSReceivers { get; }

        /// <summary>
        /// Starts the service that monitors GNSS receivers.
        /// </summary>
        void Start();

        /// <summary>
        /// Stops the service that monitors GNSS receivers.
        /// </summary>
        void Stop();
    }
}
