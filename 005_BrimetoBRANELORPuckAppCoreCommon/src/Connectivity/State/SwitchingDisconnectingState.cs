/*
 * Disconnecting state entered with the connection to switch to. The constructor passes the
 * disconnecting callback to the base class and keeps the disconnected callback here, and entry
 * hands the target to the base's DisconnectGNSSEngine.
 */
using Brimeto.Logging;
using Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity.Events;
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.Connections.Core;

namespace Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity.State
{
    public class SwitchingDisconnectingState : DisconnectingStateBase, IStateEnterable<ConnectionInfo>
    {
        private readonly System.Action<ConnectionInfo, bool> _raiseReceiverDisconnected;

        public SwitchingDisconnectingState(System.Action<ConnectionInfo> raiseDisconnecting,
            System.Action<ConnectionInfo, bool> raiseDisconnected) : base(raiseDisconnecting)
        {
            _raiseReceiverDisconnected = raiseDisconnected;
        }

        /// <summary>
        /// positionSource is the target connection, e.g. location services when
        /// InitializingManagerState times out.
        /// </summary>
        public void Entered(ConnectionInfo positionSource)
        {
            DisconnectGNSSEngine(positionSource);
        }
    }
}
