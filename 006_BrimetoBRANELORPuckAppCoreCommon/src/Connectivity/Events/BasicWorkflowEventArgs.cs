using Brimeto.PacificBay.Connections.Core;
using System;

namespace Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity.Events
{
    /// <summary>
    /// Event data for a workflow status change, tied to the connection it concerns.
    /// </summary>
    public class BasicWorkflowEventArgs : EventArgs
    {
        internal BasicWorkflowEventArgs(WorkflowStatus status, ConnectionInfo connectionInfo)
        {
            Status = status;
            ConnectionInfo = connectionInfo;
        }

        public WorkflowStatus Status { get; private set; }

        public ConnectionInfo ConnectionInfo { get; private set; }

        /// <summary>
        /// Reads ConnectionInfo.ConnectionUri, and leaves it empty when the event was raised with a null
        /// connection.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Status: {0}, ConnectionInfo: {1}", Status, ConnectionInfo != null ? ConnectionInfo.ConnectionUri : null);
        }
    }
}
