/*
 * On entry, reports NotSupportedOnPlatform for the selected connection through the injected
 * callback, then moves to StandardDisconnectingManagerState. Unlike FailedManagerState, it goes
 * through a disconnect instead of straight to disconnected.
 */
using Brimeto.PacificBay.Connections.Core;
using System;

namespace Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity.State
{
    public class FailedNotSupportedManagerState : ReceiverWorkflowManagerStateBase, IStateEnterable
    {
        readonly Action<ConnectionInfo, FailureReason> raiseFailed;

        public FailedNotSupportedManagerState(Action<ConnectionInfo, FailureReason> raiseFailed)
        {
            this.raiseFailed = raiseFailed;
        }

        public void Entered()
        {
            this.raiseFailed(Context.SelectedConnection, FailureReason.NotSupportedOnPlatform);
            Context.ChangeTo<StandardDisconnectingManagerState>();
        }
    }
}
