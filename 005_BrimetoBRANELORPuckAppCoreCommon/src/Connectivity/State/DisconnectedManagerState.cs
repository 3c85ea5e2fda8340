/*
 * Handles the disconnected state of the receiver workflow. On entry it decides whether to move
 * straight on to another connection or to report that the receiver is gone. When asked to
 * establish control, it records the chosen connection and starts either the location-services path
 * or the GNSS Direct check path.
 */
namespace Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity.State
{
    using System;
    using Brimeto.GNSSDirect;
    using Brimeto.Logging;
    using Brimeto.BRANELOR.PuckApp.Core.Common.Settings;
    using Brimeto.PacificBay.Connections.Core;
    using Brimeto.PacificBay.Core;

    public class DisconnectedManagerState : ReceiverWorkflowManagerStateBase, IStateEnterable<ConnectionInfo>
    {
        /// <summary>
        /// Invoked with the connection that was lost and whether another connection is being
        /// established right after.
        /// </summary>
        readonly Action<ConnectionInfo, bool> _raiseReceiverDisconnected;
        IAppSettingsManager _settingsManager;

        public DisconnectedManagerState(Action<ConnectionInfo, bool> raiseReceiverDisconnected, IAppSettingsManager settingsManager)
        {
            _raiseReceiverDisconnected = raiseReceiverDisconnected;
            _settingsManager = settingsManager;
        }

        /// <summary>
        /// A null argument falls back to location services only while FallbackConnectionEnabled is
        /// set. Example: the old connection is LocationServices, the argument is null and fallback
        /// is on. The target becomes LocationServices, which equals the old one, so the method
        /// returns without raising anything and leaves SelectedConnection null.
        /// </summary>
        public void Entered(ConnectionInfo newConnectionInfo)
        {
            // Store the previously selected connection
            ConnectionInfo oldConnectionInfo = Context.SelectedConnection;

            Context.SelectedConnection = null;

            if ((newConnectionInfo == null && Context.FallbackConnectionEnabled)
                || Equals(newConnectionInfo, ConnectionInfo.LocationServices))
            {
                // Skip relinquish and fall back to phone
                newConnectionInfo = ConnectionInfo.LocationServices;

                // NOT. We don't want to default to location services every time we disconnect from a receiver as this will
                // result in an endless loop for situations like the Receiver is being turned off
            }

            // This also catches null for both, so after a disconnect with no target, a repeated
            // entry with null raises nothing.
            if (Equals(newConnectionInfo, oldConnectionInfo))
            {
                return;
            }

            if (newConnectionInfo != null)
            {
                _raiseReceiverDisconnected(oldConnectionInfo, true);
                EstablishControl(newConnectionInfo);
            }
            else
            {
                _raiseReceiverDisconnected(oldConnectionInfo, false);
            }
        }

        internal override bool OnEstablishControl(ConnectionInfo positionSource)
        {
            return EstablishControl(positionSource);
        }

        internal bool EstablishControl(ConnectionInfo positionSource)
        {
            Context.SelectedConnection = positionSource;

            Log.Instance(this).InfoFormat("Changed selected device to: {0}", positionSource);

            // Only location services skips the GNSS Direct service check, and it is also saved in
            // the transient settings.
            if (Equals(Context.SelectedConnection, ConnectionInfo.LocationServices))
            {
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
