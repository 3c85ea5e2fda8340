using System;
using Brimeto.PacificBay.Core;
using Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity.State;
using Brimeto.PacificBay.Connections.Core;

namespace Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity
{
    /// <summary>
    /// The state machine's context. Interacted with by the currently running state.
    /// </summary>
    public interface IReceiverWorkflowManagerContext
    {
        /// <inheritdoc AssemblyId="Brimeto.PacificBay.Core.Droid" path="Brimeto.PacificBay.Core.Droid_Method_Summary.tnd" />
        IWorkQueue WorkQueue { get; }

        /// <summary>
        /// Can be null. InitializingManagerState then goes to Disconnected without trying to
        /// connect.
        /// </summary>
        AppGNSSEngine GNSSEngine { get; }

        /// <summary> <inheritdoc AssemblyId="Brimeto.PacificBay.Connections.Core" path="Brimeto.PacificBay.Connections.Core_Property_Summary.tnd" /></summary>
        ConnectionInfo SelectedConnection { get; set; }

        /// <summary> <inheritdoc AssemblyId="Brimeto.PacificBay.Core.Droid" path="Brimeto.PacificBay.Core.Droid_Property_Summary.tnd" /></summary>
        bool FallbackConnectionEnabled { get; set; }

        /// <summary> <inheritdoc AssemblyId="Brimeto.PacificBay.Core.Droid" path="Brimeto.PacificBay.Core.Droid_Method_Summary.tnd" /></summary>
        void EstablishControl(ConnectionInfo connectionInfo);

        /// <summary> <inheritdoc AssemblyId="Brimeto.PacificBay.Core.Droid" path="Brimeto.PacificBay.Core.Droid_Method_Summary.tnd" /></summary>
        void CompleteOperation();

        /// <summary> <inheritdoc AssemblyId="Brimeto.PacificBay.Core.Droid" path="Brimeto.PacificBay.Core.Droid_Method_Summary.tnd" /></summary>
        void AbortOperation();

        /// <summary>
        /// Waits until the CompleteOperation method is called.
        /// </summary>
        void WaitForOperationCompletion();

        /// <summary>
        /// Waits until the CompleteOperation method is called.
        /// </summary>
        /// <param name="operationTimeout"> 
        /// <c>true</c> is returned if the operation is aborted due to a timeout, otherwise <c>false</c> is returned
        /// </param>
        /// <param name="abortOperation"> 
        /// <c>true</c> is returned if the operation is aborted via external request, otherwise <c>false</c> is returned
        /// </param>
        void WaitForOperationCompletion(out bool operationTimeout, out bool abortOperation);

        /// <summary> <inheritdoc AssemblyId="Brimeto.PacificBay.Core.Droid" path="Brimeto.PacificBay.Core.Droid_Method_Summary.tnd" /></summary>
        void RunLater(Action method, string name);

        /// <summary>
        /// Not the same as CompleteOperation: the states shown here never call this method.
        /// </summary>
        void OperationComplete(bool success);

        /// <summary> <inheritdoc AssemblyId="Brimeto.PacificBay.Core.Droid" path="Brimeto.PacificBay.Core.Droid_Method_Summary.tnd" /></summary>
        void RelinquishControl();

        /// <summary> <inheritdoc AssemblyId="Brimeto.PacificBay.Core.Droid" path="Brimeto.PacificBay.Core.Droid_Method_Summary.tnd" /></summary>
        void ChangeTo<TState>() where TState : ReceiverWorkflowManagerStateBase, IStateEnterable;

        /// <summary> <inheritdoc AssemblyId="Brimeto.PacificBay.Core.Droid" path="Brimeto.PacificBay.Core.Droid_Method_Summary.tnd" /></summary>
        void ChangeTo<TState, TParam>(TParam parameter)
            where TState : ReceiverWorkflowManagerStateBase, IStateEnterable<TParam>;
    }
}
