namespace Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity.State
{
    using System;
    using Brimeto.GNSSDirect;
    using Brimeto.Logging;
    using Brimeto.PacificBay.Connections.Core;

    /// <summary>
    /// Reports the disconnect, asks the engine to disconnect, waits for the result, then moves to
    /// Disconnected with the connection chosen by the outcome.
    /// </summary>
    public class DisconnectingStateBase : ReceiverWorkflowManagerStateBase
    {
        readonly Action<ConnectionInfo> _raiseDisconnecting;

        public DisconnectingStateBase(Action<ConnectionInfo> raiseDisconnecting)
        {
            _raiseDisconnecting = raiseDisconnecting;
        }

        protected void DisconnectGNSSEngine(ConnectionInfo connectionInfo)
        {
            var log = Log.Instance(this);

            log.Info("Disconnecting from GNSSEngine");

            // Errors from the disconnect callback are logged only, so the engine disconnect still
            // goes ahead.
            try
            {
                _raiseDisconnecting(Context.SelectedConnection);
            }
            catch (Exception e)
            {
                log.Error(e.Message, e);
            }

            bool success = true;
            try
            {
                // General device disconnection
                var engine = Context.GNSSEngine;
                if (engine != null)
                {
                    engine.Disconnect();
                }
                else
                {
                    // With no engine there is nothing to wait for, so the state moves on at once
                    // with no connection to open next.
                    Context.ChangeTo<DisconnectedManagerState, ConnectionInfo>(null);
                    return;
                }
            }
            catch (Exception e)
            {
                log.Error(e.Message, e);
                success = false;
            }

            if (!success)
            {
                // No connection time out, no device connected event
                Context.ChangeTo<DisconnectedManagerState, ConnectionInfo>(ConnectionInfo.LocationServices);
                return;
            }

            bool operationTimedOut;
            bool operationAborted;
            Context.WaitForOperationCompletion(out operationTimedOut, out operationAborted);

            // A timeout falls back to location services, an abort leaves no connection so the
            // pending request can run, and a clean disconnect goes on to connectionInfo.
            if (operationTimedOut)
            {
                Context.ChangeTo<DisconnectedManagerState, ConnectionInfo>(ConnectionInfo.LocationServices);
            }
            else if (operationAborted)
            {
                Context.ChangeTo<DisconnectedManagerState, ConnectionInfo>(null);
            }
            else
            {
                Context.ChangeTo<DisconnectedManagerState, ConnectionInfo>(connectionInfo);
            }
        }

        /// <summary>
        /// Handle state for Receiver Disconnected
        /// </summary>
        /// <param name="receiverDisconnect"></param>
        internal override void OnGNSSEngineDisconnected(ReceiverDisconnect receiverDisconnect)
        {
            // Disconnect from GNSS, while we are waiting for the disconnect to complete, Connect Failed may be received
            // Notify operation complete
            Context.CompleteOperation();
        }

        /// <summary>
        /// Handle state for Receiver Connect Failed during the disconnect process
        /// </summary>
        /// <param name="connectFailed"></param>
        internal override void OnGNSSEngineConnectFailed(ReceiverConnectFailed connectFailed)
        {
            // We are attempting to disconnect, if we send a disconnect command during a 'force relinquish', both operations
            // get cancelled and the following intermittent scenario may occur...
            // 1) Relinquish is received from the Receiver
            // 2) About to be sent the disconnect command
            // 3) Disconnect command sent
            // 4) Connect Failed is received
            // Notify operation complete
            Context.CompleteOperation();
        }
    }
}
