/*
 * State for an established receiver connection. On entry it stores the selected connection in
 * transient settings, raises the initialized callback and rebuilds the recent-connections list.
 * That list is capped at five entries, and its Bluetooth Empower entries are limited by the module
 * bay count. While the state is active it tracks whether a disconnect is expected, after a raw
 * data or reset operation or a boot into an alternate mode. An expected disconnect leads to
 * Disconnected instead of Failed. Relinquishing control, or switching to a different connection,
 * hands off to a disconnecting state.
 */
using System.Collections.Generic;
using System.Linq;
using Brimeto.GNSSDirect;
using Brimeto.BRANELOR.PuckApp.Core.Common.Settings;
using Brimeto.Logging;
using Brimeto.PacificBay.Connections.Bluetooth;
using Brimeto.PacificBay.Connections.Core;
using Brimeto.PacificBay.Connections.GNSS.Empower;
using TinyIoC;

namespace Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity.State
{
    public class InitializedManagerState : ReceiverWorkflowManagerStateBase, IStateEnterable
    {
        private IAppSettingsManager _settingsManager;
        private readonly System.Action<ConnectionInfo> _raiseInitialized;
        /// <summary>
        /// Cleared on each entry; once set, it stays set until the next entry, so every later
        /// disconnect in this state counts as expected.
        /// </summary>
        private bool _expectingDisconnect;

        public InitializedManagerState(System.Action<ConnectionInfo> raiseInitialized, IAppSettingsManager settingsManager)
        {
            _raiseInitialized = raiseInitialized;
            _settingsManager = settingsManager;
        }

        /// <summary>
        /// The connection is written to transient settings before the callback is raised, so
        /// handlers reading those settings already see it; UpdateConnectionInfo later reads it from
        /// there.
        /// </summary>
        public void Entered()
        {
            _expectingDisconnect = false;
            _settingsManager.TransientSettings.ConnectionInfo = Context.SelectedConnection;
            _raiseInitialized(Context.SelectedConnection);
            UpdateConnectionInfo();
        }

        /// <summary>
        /// Builds the list with the current connection first, keeps at most five entries, drops
        /// HardwareButtona entries and any Bluetooth Empower entries beyond the module bay count,
        /// and stores the result only when it differs from the stored list.
        /// </summary>
        private void UpdateConnectionInfo()
        {
            var settingsManager = _settingsManager;
            var transientSettings = settingsManager.TransientSettings;
            var appSettings = settingsManager.AppSettings;
            var userPreferences = settingsManager.UserPreferences;

            // grabbing the recent devices from the app settings into a list
            List<ConnectionInfo> recentDevices = null;
            List<ConnectionInfo> tmpRecentDevices = new List<ConnectionInfo>();

            if (appSettings.RecentConnections != null && appSettings.RecentConnections.Count > 0)
            {
                // Putting the current connection at index 0 before Distinct leaves it first and
                // drops its older copy, e.g. stored [B, A, C] with current A gives [A, B, C];
                // duplicates are detected through ConnectionInfo's equality.
                recentDevices = new List<ConnectionInfo>(appSettings.RecentConnections);
                recentDevices.Insert(0, transientSettings.ConnectionInfo);
                recentDevices = recentDevices.Distinct().ToList();
            }
            else
            {
                // With no stored history, the candidate list holds only the current connection.
                recentDevices = new List<ConnectionInfo>(1) { transientSettings.ConnectionInfo };
            }

            if (recentDevices != null) // in case nothing above was able to set it.
            {
                // Stays zero when no monitor is registered, and then the first Bluetooth Empower
                // entry already exceeds the limit and is dropped.
                uint moduleBays = 0;

                if (TinyIoCContainer.Current.CanResolve<IModuleBayGNSSReceiverMonitor>())
                {
                    IModuleBayGNSSReceiverMonitor moduleBayReceiverMonitor = TinyIoCContainer.Current.Resolve<IModuleBayGNSSReceiverMonitor>();
                    if (moduleBayReceiverMonitor != null)
                    {
                        moduleBays = moduleBayReceiverMonitor.ModuleBays;
                    }
                }

                // Counts only Bluetooth Empower entries; other types do not use up the module bay
                // allowance.
                uint numberOfDevices = 0;  // number of devices, based on type
                bool keepDevice = true;

                foreach (var ci in recentDevices)
                {
                    // HardwareButtona entries are never kept and do not count toward the cap of
                    // five.
                    if (ci.ConnectionType != ConnectionType.HardwareButtona)
                    {
                        keepDevice = true;

                        if (ci.ConnectionType == ConnectionType.BluetoothEmpower)
                        {
                            numberOfDevices++;

                            // With two module bays, the first two Empower entries are kept and the
                            // third and later ones are dropped.
                            if (numberOfDevices > moduleBays)
                            {
                                keepDevice = false;
                            }
                        }

                        if (keepDevice)
                        {
                            tmpRecentDevices.Add(ci);
                        }

                        // Stops once five entries are kept; candidates not yet visited end up in
                        // recentDevicesToRemove below.
                        if (tmpRecentDevices.Count >= 5)
                        {
                            break;
                        }
                    }
                }
            }

            // A missing stored list is treated as empty so the comparisons below can run.
            var previousConnections = appSettings.RecentConnections ?? new List<ConnectionInfo>();

            // removing 'recent devices' list
            // devices that were thrown out above because we have too many
            var recentDevicesToRemove = recentDevices.Except(tmpRecentDevices).ToList();

            // Current devices that were not in the app settings previously
            var badDevices = tmpRecentDevices.Except(previousConnections).ToList();

            // The list is reassigned only when an entry was dropped, a new entry appeared, the
            // count changed or the first entry changed; e.g. connecting a device not seen before
            // puts it in badDevices and triggers the write.
            if (recentDevicesToRemove.Any()
                || badDevices.Any()
                || tmpRecentDevices.Count != previousConnections.Count
                || tmpRecentDevices.FirstOrDefault() != previousConnections.FirstOrDefault())
            {
                appSettings.RecentConnections = tmpRecentDevices;
            }
        }


        /// <summary>
        /// An expected disconnect goes to Disconnected with no connection; any other disconnect
        /// goes to Failed with UnexpectedReceiverDisconnect.
        /// </summary>
        internal override void OnGNSSEngineDisconnected(ReceiverDisconnect receiverDisconnect)
        {
            Log.Instance(this).Info("GNSS Engine Disconnected");

            if (receiverDisconnect.Reason == DisconnectedReason.ReceiverIsBootingToAlternateMode)
            {
                // Booting to an alternate mode arms the flag even if no operation armed it
                // earlier.
                _expectingDisconnect = true;
            }

            if (_expectingDisconnect)
            {
                Context.ChangeTo<DisconnectedManagerState, ConnectionInfo>(null);
            }
            else
            {
                Context.ChangeTo<FailedManagerState, FailureReason>(FailureReason.UnexpectedReceiverDisconnect);
            }
        }

        internal override void OnRelinquishControl()
        {
            Log.Instance(this).Info("Relinquishing control...");
            Context.ChangeTo<StandardDisconnectingManagerState>();
        }

        /// <summary>
        /// Only raw data access and receiver reset operations arm the expected-disconnect flag,
        /// whichever side originated them; every other operation type is ignored.
        /// </summary>
        internal override void OnGNSSEngineOperationOccurred(ReceiverOperationOccurred operationOccurred)
        {
            if (operationOccurred.Operation.Type != ReceiverOperationType.EnableRawDataAccess 
                && operationOccurred.Operation.Type != ReceiverOperationType.ResetReceiver)
            {
                return;
            }

            Log.Instance(this).InfoFormat("Preparing for receiver disconnect, originator {0} GNSS Status", operationOccurred.IsOriginator ? "is" : "is not");
            _expectingDisconnect = true;
        }

        /// <summary>
        /// Returns false and stays in this state when the target equals the current connection;
        /// otherwise it starts a switch through SwitchingDisconnectingState with the target and
        /// returns true.
        /// </summary>
        internal override bool OnEstablishControl(ConnectionInfo connectionInfo)
        {
            // If we are ever asked to transition to the same mode that we are currently in, it is 
            // a no-op as the GNSSEngine would not disconnect and notification events to UI would 
            // occur, leaving the system in a weird condition.
            if (Context.SelectedConnection.Equals(connectionInfo))
            {
                return false;
            }
            
            Log.Instance(this).InfoFormat("Switching from receiver: {0} to receiver: {1}", Context.SelectedConnection, connectionInfo);
            Context.ChangeTo<SwitchingDisconnectingState, ConnectionInfo>(connectionInfo);
            return true;
        }
    }
}
