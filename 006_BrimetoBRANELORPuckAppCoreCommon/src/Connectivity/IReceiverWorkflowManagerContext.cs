/*
 * Declares the context that receiver workflow states use to reach the shared work queue, GNSS
 * engine, selected connection and fallback flag, and to move the workflow to another state. State
 * changes are typed so that the target is a ReceiverWorkflowManagerStateBase with the matching
 * Entered signature.
 */
using System;
using Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity.State;
using Brimeto.PacificBay.Connections.Core;
using Brimeto.PacificBay.Core;

namespace Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity
{
    public interface IReceiverWorkflowManagerContext
    {
        IWorkQueue WorkQueue { get; }

        AppGNSSEngine GNSSEngine { get; }

        ConnectionInfo SelectedConnection { get; set; }

        bool FallbackConnectionEnabled { get; set; }

        void ChangeTo<TState>()
            where TState : ReceiverWorkflowManagerStateBase, IStateEnterable;

        /// <summary>
        /// TParam must be the type that the target state's IStateEnterable&lt;TParam&gt; accepts.
        /// </summary>
        void ChangeTo<TState, TParam>(TParam parameter)
            where TState : ReceiverWorkflowManagerStateBase, IStateEnterable<TParam>;

        void EstablishControl(ConnectionInfo connectionInfo);

        void CompleteOperation();

        void AbortOperation();

        void WaitForOperationCompletion();

        /// <summary>
        /// Both outcomes come back as out flags instead of a return value.
        /// </summary>
        void WaitForOperationCompletion(out bool operationTimeout, out bool abortOperation);

        void RunLater(Action method, string name);

        void OperationComplete(bool success);

        void RelinquishControl();
    }
}
