/*
 * Supplies the default behaviour shared by the receiver workflow states. Each virtual handler only
 * logs that its message arrived in a state that does not handle it, and changes nothing.
 * Subclasses override just the messages they act on. Context must be assigned before a state's
 * Entered or any handler runs, since they all reach the workflow through it.
 */
using Brimeto.GNSSDirect;
using Brimeto.Logging;
using Brimeto.PacificBay.Connections.Core;

namespace Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity.State
{
    public abstract class ReceiverWorkflowManagerStateBase
    {
        IReceiverWorkflowManagerContext context;

        public IReceiverWorkflowManagerContext Context
        {
            get
            {
                return context;
            }
            set
            {
                context = value;
            }
        }

        #region Event Handlers

        /// <summary>
        /// Returning false reports the switch as rejected; InitializedManagerState overrides this
        /// to accept a different connection.
        /// </summary>
        internal virtual bool TrySwitchConnection(ConnectionInfo connectionInfo)
        {
            Log.Instance<ReceiverWorkflowManagerStateBase>(this).InfoFormat("Received switch request in invalid state for ConnectionInfo {0}", connectionInfo);
            return false;
        }

        internal virtual void OnDisconnectRequested()
        {
            Log.Instance<ReceiverWorkflowManagerStateBase>(this).Info("Received app shut down request in invalid state");
        }


        internal virtual void OperationComplete(bool success)
        {
            Log.Instance<ReceiverWorkflowManagerStateBase>(this).InfoFormat("Received operation complete in invalid state with result {0}", success);
        }

        /// <summary>
        /// The default ignores the request whether or not force is set.
        /// </summary>
        internal virtual void HandleAbortOperation(bool force)
        {
            Log.Instance<ReceiverWorkflowManagerStateBase>(this).Info("Received abort gnss operation in invalid state");
        }

        /// <summary>
        /// By default a disconnect leaves the state as it is; only overriding states turn it into a
        /// transition.
        /// </summary>
        internal virtual void HandleReceiverDisconnect(ReceiverDisconnect disconnect)
        {
            Log.Instance<ReceiverWorkflowManagerStateBase>(this).InfoFormat("Received ReceiverDisconnect in invalid state with reason {0}", disconnect.Reason);
        }

        internal virtual void OnReceiverConnectFailed(ReceiverConnectFailed connectFailed)
        {
            Log.Instance<ReceiverWorkflowManagerStateBase>(this).WarnFormat("Received ReceiverConnectFailed in invalid state with reason {0}", connectFailed.Reason);
        }

        internal virtual void OnReceiverDetailsReceived(ReceiverDetails details)
        {
            // Reads details.Info.DeviceID for the log, so details and its Info must be non-null
            // even here.
            Log.Instance<ReceiverWorkflowManagerStateBase>(this).InfoFormat("Received ReceiverDetails in invalid state with device id {0}", details.Info.DeviceID);
        }

        internal virtual void OnReceiverOperationOccurred(ReceiverOperationOccurred operationOccurred)
        {
            Log.Instance<ReceiverWorkflowManagerStateBase>(this).InfoFormat("Received ReceiverOperationType in invalid state Type {0} Originator {1}", operationOccurred.Operation.Type, operationOccurred.IsOriginator);
        }

        #endregion
    }
}
