/*
 * Failure event data whose status is always Failed and which carries the FailureReason. Its
 * constructor is public, unlike the base's.
 */
using Brimeto.Logging;
using Brimeto.PacificBay.Connections.Core;

namespace Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity.Events
{
    public class FailedWorkflowEventArgs : BasicWorkflowEventArgs
    {
        public FailedWorkflowEventArgs(ConnectionInfo connectionInfo, FailureReason reason) :
            base(WorkflowStatus.Failed, connectionInfo)
        {
            Reason = reason;
        }

        public FailureReason Reason { get; private set; }

        public override string ToString()
        {
            // Appends the reason to the base text, e.g. "Workflow Event: Failed, for device: X,
            // reason: GNSSTimeout".
            return (base.ToString() + string.Format(", reason: {0}", Reason));
        }
    }
}
