/*
 * Starts a disconnect from the GNSS engine with no follow-up connection.
 */
namespace Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity.State
{
    using System;
    using Brimeto.PacificBay.Connections.Core;

    public class StandardDisconnectingManagerState : DisconnectingStateBase, IStateEnterable
    {
        public StandardDisconnectingManagerState(Action<ConnectionInfo> raiseDisconnecting)
            : base(raiseDisconnecting)
        {
        }

        public void Entered()
        {
            // Passing null means DisconnectedManagerState gets no target after a completed
            // disconnect and falls back to location services only when fallback is enabled.
            DisconnectGNSSEngine(null);
        }
    }
}
