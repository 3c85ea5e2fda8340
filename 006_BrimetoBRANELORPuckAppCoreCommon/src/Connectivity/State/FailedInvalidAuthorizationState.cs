/*
 * Final failure state: on entry it logs an error and reports an invalid-authorization failure for
 * the current selection, then takes no further action.
 */
namespace Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity.State
{
    using System;
    using Logging;
    using PacificBay.Connections.Core;

    public class FailedInvalidAuthorizationState : ReceiverWorkflowManagerStateBase, IStateEnterable
    {
        private readonly Action<ConnectionInfo, FailureReason> _raiseFailed;

        public FailedInvalidAuthorizationState(Action<ConnectionInfo, FailureReason> raiseFailed)
        {
            _raiseFailed = raiseFailed;
        }

        public void Entered()
        {
            Log.Instance<FailedInvalidAuthorizationState>(this).Error("Entered Failed due to Invalid Authorization");

            // Context.SelectedConnection may already be null, depending on which state changed to
            // this one.
            _raiseFailed(Context.SelectedConnection, FailureReason.InvalidAuthorizationToShareableAPI);
        }
    }
}
