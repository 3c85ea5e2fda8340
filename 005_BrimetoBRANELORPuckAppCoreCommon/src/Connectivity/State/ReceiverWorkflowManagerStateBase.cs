/*
 * Base for workflow states. Every hook defaults to logging and ignoring its event, so a state
 * overrides only the events it reacts to. Context is assigned from outside and is how states wait,
 * complete operations and change state.
 */
using Brimeto.GNSSDirect;
using Brimeto.Logging;
using Brimeto.PacificBay.Connections.Core;

namespace Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity.State
{
    public abstract class ReceiverWorkflowManagerStateBase
    {
        /// <summary>
        /// False means the request was not acted on; InitializedManagerState returns true when it
        /// starts a switch.
        /// </summary>
        internal virtual bool OnEstablishControl(ConnectionInfo connectionInfo)
        {
            Log.Instance(this).InfoFormat("Ignoring establish control for: {0}", connectionInfo);
            return false;
        }

        internal virtual void OperationComplete(bool success)
        {
            Log.Instance(this).Info("Ignoring Operation Complete");
        }

        internal virtual void OnRelinquishControl()
        {
            Log.Instance(this).Info("Ignoring relinquish control request");
        }

        internal virtual void OnGNSSEngineDisconnected(ReceiverDisconnect receiverDisconnect)
        {
            Log.Instance(this).InfoFormat("Ignoring OnGNSSEngineDisconnected for reason: {0}", receiverDisconnect.Reason);
        }

        internal virtual void OnGNSSEngineConnectFailed(ReceiverConnectFailed connectFailed)
        {
            Log.Instance(this).WarnFormat("Ignoring OnGNSSEngineConnectFailed for reason: {0}", connectFailed.Reason);
        }

        internal virtual void OnGNSSEngineConnected(ReceiverDetails receiverDetails)
        {
            Log.Instance(this).InfoFormat("Ignoring OnGNSSEngineConnected: {0}", receiverDetails.Info.DeviceID);
        }

        internal virtual void OnGNSSEngineOperationOccurred(ReceiverOperationOccurred operationOccurred)
        {
            Log.Instance(this).InfoFormat("Ignoring OnGNSSEngineOperationOccured for operationType: {0} and originator: {1}",
                operationOccurred.Operation.Type, operationOccurred.IsOriginator);
        }

        /// <summary>
        /// The shown states dereference it without a null check, so it must be set before any hook
        /// or Entered runs.
        /// </summary>
        public IReceiverWorkflowManagerContext Context { get; set; }
    }
}
