/*
 * Keeps the latest list of internal GNSS receivers and raises GNSSReceiversChanged whenever its
 * InternalGNSSDiscovery reports an update. Start and Stop are passed straight through to the
 * discovery.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Android.Content;
using Brimeto.PacificBay.Connections.Core;
using Brimeto.PacificBay.Connections.GNSS.Core;
using Brimeto.PacificBay.Core;

namespace Brimeto.PacificBay.Connections.GNSS.Internal
{
    public class InternalGNSSReceiverMonitor : IInternalGNSSReceiverMonitor
    {
        #region Delegates and Events

        public event ProtectedEventHandler<IReadOnlyCollection<ConnectionInfo>> GNSSReceiversChanged;

        #endregion // Delegates and Events

        #region Properties

        /// <summary>
        /// Null until the first discovery update, and set back to null whenever an update finds no
        /// receivers.
        /// </summary>
        public IReadOnlyCollection<ConnectionInfo> GNSSReceivers { get; private set; } = null;

        #endregion // Properties

        #region Fields

        private InternalGNSSDiscovery _discovery;

        #endregion // Fields

        #region Constructors

        public InternalGNSSReceiverMonitor(Context context, int timeoutMS)
        {
            _discovery = new InternalGNSSDiscovery(context, timeoutMS);
            _discovery.DiscoveryUpdated += OnDiscoveryUpdated;
        }

        #endregion // Constructors


        #region Methods

        public void Start()
        {
            _discovery?.Start();
        }

        public void Stop()
        {
            _discovery?.Stop();
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Only the ConnectionInfo keys are kept and the location URIs are dropped. The property is
        /// assigned before the event fires, so handlers reading GNSSReceivers see the same
        /// collection they are given.
        /// </summary>
        private void OnDiscoveryUpdated(IReadOnlyDictionary<ConnectionInfo, Uri> connectionEntries)
        {
            IReadOnlyCollection<ConnectionInfo> connectionInfos = null;

            if (connectionEntries != null)
                 connectionInfos = new ReadOnlyCollection<ConnectionInfo>(System.Linq.Enumerable.ToList(connectionEntries.Keys));

            GNSSReceivers = connectionInfos;

            GNSSReceiversChanged?.Invoke(connectionInfos);
        }

        #endregion // Methods
    }
}
