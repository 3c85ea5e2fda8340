/*
 * Handles the disconnect step of a connection switch. Entered passes the connection to move to,
 * such as the new target from InitializedManagerState or LocationServices from
 * InitializingManagerState, to the inherited DisconnectGNSSEngine. The disconnecting callback goes
 * to the base class.
 */
using Brimeto.PacificBay.Connections.Core;
using System;

namespace Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity.State
{
    public class SwitchingDisconnectingState : DisconnectingStateBase, IStateEnterable<ConnectionInfo>
    {
        private readonly Action<ConnectionInfo, bool> raiseDisconnected;

        public SwitchingDisconnectingState(Action<ConnectionInfo> raiseDisconnecting, Action<ConnectionInfo, bool> raiseDisconnected)
            : base(raiseDisconnecting)
        {
            this.raiseDisconnected = raiseDisconnected;
        }
        public void Entered(ConnectionInfo positionSource)
        {
            DisconnectGNSSEngine(positionSource);
        }
    }
}
