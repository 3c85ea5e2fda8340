/*
 * On entry, reports the failure reason for the selected connection through the injected callback,
 * then moves to DisconnectedManagerState with no connection. The callback runs before the
 * transition is requested.
 */
using Brimeto.PacificBay.Connections.Core;
using System;

namespace Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity.State
{
    public class FailedManagerState : ReceiverWorkflowManagerStateBase, IStateEnterable<FailureReason>
    {
        readonly Action<ConnectionInfo, FailureReason> raiseFailed;

        public FailedManagerState(Action<ConnectionInfo, FailureReason> raiseFailed)
        {
            this.raiseFailed = raiseFailed;
        }

        public void Entered(FailureReason reason)
        {
            this.raiseFailed(Context.SelectedConnection, reason);
            Context.ChangeTo<DisconnectedManagerState, ConnectionInfo>(null);
        }
    }
}
