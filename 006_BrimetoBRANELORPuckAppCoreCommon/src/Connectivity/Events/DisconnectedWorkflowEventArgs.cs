/*
 * Event data for a disconnected workflow. It adds whether the disconnect is part of switching to
 * another connection.
 */
using Brimeto.PacificBay.Connections.Core;

namespace Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity.Events
{
    public class DisconnectedWorkflowEventArgs : BasicWorkflowEventArgs
    {
        internal DisconnectedWorkflowEventArgs(WorkflowStatus status, ConnectionInfo connectionInfo, bool isSwitchingToNewConnection)
            : base(status, connectionInfo)
        {
            IsSwitchingToNewConnection = isSwitchingToNewConnection;
        }

        /// <summary>
        /// Unlike the inherited properties, this one has a public setter.
        /// </summary>
        public bool IsSwitchingToNewConnection { get; set; }
    }
}
