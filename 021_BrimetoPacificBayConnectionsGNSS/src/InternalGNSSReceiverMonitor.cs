using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Brimeto.PacificBay.Connections.Core;
using Brimeto.PacificBay.Connections.GNSS.Core;
using Brimeto.PacificBay.Connections.Serial;
using Brimeto.PacificBay.Core;
using Brimeto.Logging;

namespace Brimeto.PacificBay.Connections.GNSS.Internal
{
    /// <summary>
    ///     Monitors the internal GNSS receiver.
    /// </summary>
    public class InternalGNSSReceiverMonitor : IInternalGNSSReceiverMonitor
    {
        /// <summary>
        ///     A GNSS receiver is discovered.
        /// </summary>
        public event ProtectedEventHandler<IReadOnlyCollection<ConnectionInfo>> GNSSReceiversChanged;

        /// <summary>
        ///     Gets the list of discovered GNSS receivers.
        /// </summary>
        public IReadOnlyCollection<ConnectionInfo> GNSSReceivers { get; private set; }

        /// <summary>
        ///     Initializes a new instance of <see cref="InternalGNSSReceiverMonitor" />.
        /// </summary>
        public InternalGNSSReceiverMonitor()
        {
        }

        /// <summary>
        ///     Starts monitoring for a GNSS receiver.
        /// </summary>
        public void Start()
        {
            // Any failure during discovery is logged and swallowed, so Start never throws and
            // GNSSReceivers stays at its previous value.
            try
            {
                DiscoverGNSSReceivers();
            }
            catch (Exception ex)
            {
                Log.Instance(this).Error(ex.Message, ex);
            }
        }

        /// <summary>
        ///     Stops the monitoring for a GNSS receiver.
        /// </summary>
        public void Stop()
        {
        }

        /// <summary>
        ///     Dispose of this object.
        /// </summary>
        public void Dispose()
        {
        }

        private void DiscoverGNSSReceivers()
        {
            // Discover returns null when no receiver port matches; ToList on a null dictionary
            // throws, which Start then logs instead of publishing an empty list.
            GNSSReceivers = new ReadOnlyCollection<ConnectionInfo>(InternalGNSSDiscovery.Discover().Keys.ToList());
            // Listeners receive the same collection instance that GNSSReceivers now holds.
            GNSSReceiversChanged.Publish(GNSSReceivers);
        }
    }
}
