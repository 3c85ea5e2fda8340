/*
 * Reports a failure with the given reason for the selected connection, then moves to
 * DisconnectedManagerState with no new connection.
 */
namespace Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity.State
{
    using System;
    using Brimeto.GNSSDirect;
    using Brimeto.PacificBay.Connections.Core;

    public class FailedManagerState : ReceiverWorkflowManagerStateBase, IStateEnterable<FailureReason>
    {
        readonly Action<ConnectionInfo, FailureReason> _raiseFailed;

        public FailedManagerState(Action<ConnectionInfo, FailureReason> raiseFailed)
        {
            _raiseFailed = raiseFailed;
        }

        public void Entered(FailureReason reason)
        {
            _raiseFailed(Context.SelectedConnection, reason);

            // The failure is raised first, while SelectedConnection is still set, because
            // DisconnectedManagerState.Entered clears it.
            Context.ChangeTo<DisconnectedManagerState, ConnectionInfo>(null);
        }
    }
}
