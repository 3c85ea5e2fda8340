/*
 * Disconnect event data that also records whether the disconnect is part of switching to another
 * connection.
 */
using Brimeto.PacificBay.Connections.Core;
using Brimeto.Logging;

namespace Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity.Events
{
    public class DisconnectedWorkflowEventArgs : BasicWorkflowEventArgs
    {
        internal DisconnectedWorkflowEventArgs(WorkflowStatus status, ConnectionInfo connectionInfo, bool isSwitching) :
            base(status, connectionInfo)
        {
            IsSwitchingToNewConnection = isSwitching;
        }

        /// <summary>
        /// Unlike the base properties, this one has a public setter, so a handler can change it
        /// after construction.
        /// </summary>
        public bool IsSwitchingToNewConnection { get; set; }
    }
}
