/*
 * Reports that the selected receiver is unsupported, then starts a standard disconnect from the
 * engine.
 */
namespace Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity.State
{
    using System;
    using Brimeto.GNSSDirect;
    using Brimeto.PacificBay.Connections.Core;


    public class FailedNotSupportedManagerState : ReceiverWorkflowManagerStateBase, IStateEnterable
    {
        readonly Action<ConnectionInfo, FailureReason> _raiseFailed;

        public FailedNotSupportedManagerState(Action<ConnectionInfo, FailureReason> raiseFailed)
        {
            _raiseFailed = raiseFailed;
        }

        public void Entered()
        {
            _raiseFailed(Context.SelectedConnection, FailureReason.UnsupportedReceiver);

            // The failure is raised before the change because the disconnect path ends in
            // DisconnectedManagerState, which clears SelectedConnection.
            Context.ChangeTo<StandardDisconnectingManagerState>();
        }
    }
}
