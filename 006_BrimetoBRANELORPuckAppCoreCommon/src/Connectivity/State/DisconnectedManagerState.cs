/*
 * Tracks the idle, disconnected state of the receiver workflow and decides what follows a
 * disconnect. On entry it clears the current selection, optionally replaces a missing target with
 * location services, and reports the disconnect. When there is a target, it starts connecting to
 * it. A location-services target goes to a permissions check, and any other target goes to the
 * GNSSDirect service check.
 */
namespace Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity.State
{
    using System;
    using Logging;
    using Settings;
    using Brimeto.PacificBay.Connections.Core;

    public class DisconnectedManagerState : ReceiverWorkflowManagerStateBase, IStateEnterable<ConnectionInfo>
    {
        private readonly Action<ConnectionInfo, bool> _raiseReceiverDisconnected;
        private IAppSettingsManager _settingsManager;

        public DisconnectedManagerState(Action<ConnectionInfo, bool> raiseReceiverDisconnected, IAppSettingsManager settingsManager)
        {
            _raiseReceiverDisconnected = raiseReceiverDisconnected;
            _settingsManager = settingsManager;
        }
         
        public void Entered(ConnectionInfo newConnectionInfo)
        {
            ConnectionInfo oldConnectionInfo = Context.SelectedConnection;

            Context.SelectedConnection = null;
            
            // Passing null means "no next connection"; with fallback on, that becomes location
            // services. RelinquishControl turns fallback off so that a requested disconnect really
            // ends here.
            if (newConnectionInfo == null && Context.FallbackConnectionEnabled)
            {
                newConnectionInfo = ConnectionInfo.LocationServices;
            }

            // object.Equals copes with nulls: when both are null this returns true, and nothing is
            // raised. Example: the old connection is location services, the new one is null and
            // fallback is on, so the new one becomes location services, matches, and the method
            // returns with SelectedConnection still cleared.
            if (Equals(newConnectionInfo, oldConnectionInfo))
            {
                // No need to change anything
                return;
            }

            // The connection that connectivity is trying to establish is a different connection than the previous one so disconnect from the current one
            if (newConnectionInfo != null) 
            {
                // The flag is true when another connection follows and false when the workflow
                // comes to rest.
                _raiseReceiverDisconnected(oldConnectionInfo, true);
                SelectConnection(newConnectionInfo);
            }
            else
            {
                _raiseReceiverDisconnected(oldConnectionInfo, false);
            }
        }

        /// <summary>
        /// Nothing to disconnect: the shutdown is reported at once, as a finished disconnect is.
        /// </summary>
        internal override void OnDisconnectRequested()
        {
            _raiseReceiverDisconnected(Context.SelectedConnection, false);
        }

        /// <summary>
        /// The switch always succeeds from here, because nothing needs to be torn down first.
        /// </summary>
        internal override bool TrySwitchConnection(ConnectionInfo connectionInfo)
        {
            return SelectConnection(connectionInfo);
        }

        /// <summary>
        /// Stores the target before changing state so that the next state's Entered sees it. A null
        /// target is not location services and so goes to the GNSSDirect check. The method always
        /// returns true.
        /// </summary>
        internal bool SelectConnection(ConnectionInfo connectionInfo)
        {
            Context.SelectedConnection = connectionInfo;
            
            Log.Instance<DisconnectedManagerState>(this).InfoFormat("Transitioning state to connecting to {0}", connectionInfo);
             
            if (Equals(Context.SelectedConnection, ConnectionInfo.LocationServices))
            {
                // Location services is also written to the transient settings, which are the only
                // use of the settings manager in this class.
                _settingsManager.TransientSettings.ConnectionInfo = ConnectionInfo.LocationServices;
                Context.ChangeTo<LocationServicesPermissionsCheckState>();
            }
            else
            {
                Context.ChangeTo<GNSSDirectServiceCheckState>();
            }

            return true;
        }
    }
}
