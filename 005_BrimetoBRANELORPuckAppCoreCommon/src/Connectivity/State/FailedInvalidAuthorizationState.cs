/*
 * Logs an error when the app's credentials are rejected by the GNSS API server and reports an
 * authorization failure for the selected connection.
 */
namespace Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity.State
{
    using System;
    using Brimeto.Logging;
    using Brimeto.PacificBay.Connections.Core;

    public class FailedInvalidAuthorizationState : ReceiverWorkflowManagerStateBase, IStateEnterable
    {
        readonly Action<ConnectionInfo, FailureReason> _raiseFailed;

        public FailedInvalidAuthorizationState(Action<ConnectionInfo, FailureReason> raiseFailed)
        {
            _raiseFailed = raiseFailed;
        }

        public void Entered()
        {
            Log.Instance(this).Error("Can't connect to the GNSS API Server as the authorization credentials for this application are incorrect");

            // No ChangeTo follows, so unlike FailedManagerState this state remains current after
            // the failure is raised.
            _raiseFailed(Context.SelectedConnection, FailureReason.InvalidAuthorizationToShareableAPI);
        }
    }
}
