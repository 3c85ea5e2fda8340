/*
 * Runs the shared disconnect sequence with no follow-up target, so a successful disconnect ends in
 * DisconnectedManagerState with null, where only fallback can pick location services.
 */
namespace Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity.State
{
    using PacificBay.Connections.Core;
    using System;

    public class StandardDisconnectingManagerState : DisconnectingStateBase, IStateEnterable
    { 
        public StandardDisconnectingManagerState(Action<ConnectionInfo> raiseDisconnecting)
            : base(raiseDisconnecting)
        {
        }

        public void Entered()
        {
            DisconnectGNSSEngine(null);
        }
    }
}
