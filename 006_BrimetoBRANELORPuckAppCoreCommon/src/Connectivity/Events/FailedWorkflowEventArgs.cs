/*
 * Event data for a failed workflow. The status is always Failed, and the failure reason is kept
 * and appended to the base ToString text.
 */
using Brimeto.PacificBay.Connections.Core;

namespace Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity.Events
{
    public class FailedWorkflowEventArgs : BasicWorkflowEventArgs
    {
        /// <summary>
        /// Public, unlike the base constructor, which is internal.
        /// </summary>
        public FailedWorkflowEventArgs(ConnectionInfo connectionInfo, FailureReason reason)
            : base(WorkflowStatus.Failed, connectionInfo)
        {
            Reason = reason;
        }

        public FailureReason Reason { get; private set; }

        public override string ToString()
        {
            return base.ToString() + string.Format(", FailureReason: {0}", Reason);
        }
    }
}
