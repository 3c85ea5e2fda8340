/*
 * Runs once a receiver connection has completed. On entry it records the selected connection in
 * transient settings, raises the initialized callback and rewrites the saved recent-connections
 * list. A factory reset or a GNSS Direct service error marks the device as gone, so the following
 * disconnect leads to the disconnected state instead of a failure. A request for a different
 * connection moves to SwitchingDisconnectingState with the new target, and a shutdown request
 * moves to StandardDisconnectingManagerState.
 */
using Brimeto.BRANELOR.PuckApp.Core.Common.Settings;
using Brimeto.PacificBay.Connections.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Logging;
using Brimeto.GNSSDirect;
using TinyIoC;
using Brimeto.PacificBay.Connections.GNSS.Empower;

namespace Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity.State
{
    public class InitializedManagerState : ReceiverWorkflowManagerStateBase, IStateEnterable
    {
        IAppSettingsManager settingsManager;
        private readonly Action<ConnectionInfo> raiseInitialized;
        /// <summary>
        /// Set by a ServiceError disconnect or a Reset operation and cleared on each entry; decides
        /// whether the next disconnect is treated as expected.
        /// </summary>
        private bool deviceHasGone = false;

        public InitializedManagerState(Action<ConnectionInfo> raiseInitialized, IAppSettingsManager settingsManager)
        {
            this.raiseInitialized = raiseInitialized;
            this.settingsManager = settingsManager;
        }

        public void Entered()
        {
            // Clears a flag left over from an earlier stay in this state, so an old reset cannot
            // turn a new unexpected disconnect into a normal one.
            deviceHasGone = false;

            // The settings write and the callback share one try: if the write throws, the callback
            // is skipped, but the error is only logged and persisting still runs.
            try
            {
                settingsManager.TransientSettings.ConnectionInfo = Context.SelectedConnection;
                raiseInitialized(Context.SelectedConnection);
            }
            catch(Exception e)
            {
                Log.Instance<InitializedManagerState>(this).Error(e.Message, e);
            }

            PersistConnectionSettings();
        }

        /// <summary>
        /// After a lost GNSS Direct service or an earlier factory reset, the disconnect counts as
        /// expected and leads to disconnected; any other reason counts as an UnexpectedReceiverDisconnect
        /// failure.
        /// </summary>
        internal override void HandleReceiverDisconnect(ReceiverDisconnect disconnect)
        {
            switch (disconnect.Reason)
            {
                // the GNSS Direct service became unavailable
                case DisconnectedReason.ServiceError:
                    this.deviceHasGone = true;
                    break;
            }

            if (this.deviceHasGone)
            {
                Context.ChangeTo<DisconnectedManagerState, ConnectionInfo>(null);
            }
            else
            {
                Context.ChangeTo<FailedManagerState, FailureReason>(FailureReason.UnexpectedReceiverDisconnect);
            }
        }

        internal override void OnReceiverOperationOccurred(ReceiverOperationOccurred operationOccurred)
        {
            switch (operationOccurred.Operation.Type)
            {
                case ReceiverOperationType.Reset:
                    Log.Instance<InitializedManagerState>(this)
                        .InfoFormat("Factory reset of receiver {0}", operationOccurred.IsOriginator ? "originated from this process" : "originated from another process");

                    // Only flags the reset; the state change waits for the receiver's disconnect,
                    // which HandleReceiverDisconnect then routes to disconnected.
                    this.deviceHasGone = true;
                    break;
            }
        }

        internal override bool TrySwitchConnection(ConnectionInfo connectionInfo)
        {
            // Compared with Equals; asking for the connection already in use returns false and
            // leaves the state unchanged.
            if (Context.SelectedConnection.Equals(connectionInfo))
            {
                return false;
            }
            else
            {
                Log.Instance<InitializedManagerState>(this).InfoFormat("Switching receiver from {0} to {1}", Context.SelectedConnection, connectionInfo);
                // Now that we are not in the disconnected state, we need to disconnect from the currect receiver before connecting to the new one
                Context.ChangeTo<SwitchingDisconnectingState, ConnectionInfo>(connectionInfo);
                return true;
            }
        }

        internal override void OnDisconnectRequested()
        {
          Log.Instance<InitializedManagerState>(this).Info("Disconnecting GNSS Receiver because of ShutDown");
            Context.ChangeTo<StandardDisconnectingManagerState>();
        }

        /// <summary>
        /// Rebuilds the recent-connections list with the current connection first, then the earlier
        /// ones, and saves it only when it differs from what was stored.
        /// </summary>
        void PersistConnectionSettings()
        {
            var transientSettings = settingsManager.TransientSettings;
            var appSettings = settingsManager.AppSettings;
            var userPreferences = settingsManager.UserPreferences;

            List<ConnectionInfo> allConnectionInfos;
            // The current connection is inserted at the front before Distinct, which keeps first
            // occurrences, so an existing entry for it moves to the top: stored [A, B] with
            // current B gives [B, A].
            if (appSettings.RecentConnections != null && appSettings.RecentConnections.Count > 0)
            {
                allConnectionInfos = new List<ConnectionInfo>(appSettings.RecentConnections);
                allConnectionInfos.Insert(0, transientSettings.ConnectionInfo);
                allConnectionInfos = allConnectionInfos.Distinct().ToList();
            }
            else
            {
                allConnectionInfos = new List<ConnectionInfo>(1) { transientSettings.ConnectionInfo };
            }

            var recentConnectionInfo = new List<ConnectionInfo>();
            if (allConnectionInfos != null)
            {
                uint numberOfModules = 0;
                // With no registered or resolvable monitor the module count stays 0, so every
                // Module connection is dropped from the list.
                if (TinyIoCContainer.Current.CanResolve<IModuleBayGNSSReceiverMonitor>())
                {
                    IModuleBayGNSSReceiverMonitor modulebaygnss = TinyIoCContainer.Current.Resolve<IModuleBayGNSSReceiverMonitor>();

                    if (modulebaygnss != null)
                    {
                        numberOfModules = modulebaygnss.ModuleBays;
                    }
                }
                // Ignoring EmpMIM/EmpX connections if they are not attached, and not adding them to the recent list
                // Checking to see the number of empwarecontroller connections does not exceep number of module connections
                // IModuleBayGNSSReceiverMonitor has a method that returns the number of connected modules
                uint numberOfEmpXEmpMIMConn = 0;
                bool addtorecconns = false;
                // EmpController connections are never kept. Module connections are kept only up to
                // the module count, in list order: with 1 module, [M1, M2, X] keeps M1 and X.
                // Everything else is kept.
                foreach (var conn in allConnectionInfos)
                {
                    // ignoring empx connections
                    if (conn.ConnectionType != ConnectionType.EmpController)
                    {
                        addtorecconns = false;
                        // Check if the connection type is of EmpMIm, and if it is should be added.
                        if (conn.ConnectionType == ConnectionType.Module)
                        {
                            numberOfEmpXEmpMIMConn = (numberOfEmpXEmpMIMConn + 1);

                            if (numberOfEmpXEmpMIMConn > numberOfModules)
                            {
                                addtorecconns = false;
                            }
                            else
                            {
                                addtorecconns = true;
                            }
                        }
                        // It is not EmpMix In lets add it to the list.
                        else
                        {
                            addtorecconns = true;
                        }

                        if (addtorecconns) { recentConnectionInfo.Add(conn); }

                        // Caps the list at 8 entries; anything after the eighth kept entry is
                        // dropped.
                        if (recentConnectionInfo.Count == 8)
                        {
                            break;
                        }
                    }
                }
            }

            var previousConnections = appSettings.RecentConnections ?? new List<ConnectionInfo>();
            // differences holds entries filtered out or cut by the cap; unusedConnections holds
            // kept entries that were not in the stored list.
            List<ConnectionInfo> differences = allConnectionInfos.Except(recentConnectionInfo).ToList();
            List<ConnectionInfo> unusedConnections = recentConnectionInfo.Except(previousConnections).ToList();
            // Saves when something was dropped, something new appeared, or the size is unchanged
            // but the first entry differs. For example, stored [A, B] with current B gives [B, A]:
            // equal counts, different head, so it is saved.
            if (differences.Any() || unusedConnections.Any() || 
                (recentConnectionInfo.Count == previousConnections.Count && 
                 recentConnectionInfo.FirstOrDefault() != previousConnections.FirstOrDefault()))
            {
                appSettings.RecentConnections = recentConnectionInfo;
            }
        }
    }
}
