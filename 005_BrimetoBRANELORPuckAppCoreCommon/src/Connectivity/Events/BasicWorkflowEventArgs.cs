/*
 * Event data pairing a workflow status with the connection it concerns. Its constructor is
 * internal, so only this assembly creates instances; subclasses add disconnect and failure
 * details.
 */
using System;
using Brimeto.Logging;
using Brimeto.PacificBay.Connections.Core;

namespace Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity.Events
{
    public class BasicWorkflowEventArgs : EventArgs
    {
        #region ---------- Constructors ----------

        internal BasicWorkflowEventArgs(WorkflowStatus status, ConnectionInfo connectionInfo)
        {
            Status = status;
            ConnectionInfo = connectionInfo;
        }

        #endregion

        /// <summary>
        /// Set once in the constructor; the private setter keeps it read-only for handlers.
        /// </summary>
        public WorkflowStatus Status { get; private set; }

        public ConnectionInfo ConnectionInfo { get; private set; }

        /// <summary>
        /// Formats as "Workflow Event: &lt;status&gt;, for device: &lt;uri&gt;".
        /// </summary>
        public override string ToString()
        {
            // The device is left empty when ConnectionInfo is null.
            return string.Format("Workflow Event: {0}, for device: {1}", Status, ConnectionInfo != null ? ConnectionInfo.ConnectionUri : null);
        }
    }
}
