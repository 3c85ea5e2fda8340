namespace Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity.State
{
    using System;
    using Logging;
    using PacificBay.Connections.Core;
    using Brimeto.GNSSDirect;

    /// <summary>
    /// Shared disconnect logic. The outcome of the wait decides which connection the disconnected
    /// state receives.
    /// </summary>
    public class DisconnectingStateBase : ReceiverWorkflowManagerStateBase
    {
        private readonly Action<ConnectionInfo> _raiseDisconnecting;
         
        public DisconnectingStateBase(Action<ConnectionInfo> raiseDisconnecting)
        {
            _raiseDisconnecting = raiseDisconnecting;
        } 

        /// <summary>
        /// Blocks on the wait, so it must run off the thread that delivers engine events, or the
        /// disconnect callback that completes the wait could not arrive.
        /// </summary>
        protected void DisconnectGNSSEngine(ConnectionInfo connectionInfo)
        {
            Log.Instance<DisconnectingStateBase>(this).Info("Entered Disconnecting Manager State");
             
            try
            {
                // call the Empower Disconnecting event 
                _raiseDisconnecting(Context.SelectedConnection);
            }
            catch (Exception ex)
            {
                Log.Instance<DisconnectingStateBase>(this).Error(ex.Message, ex);
            }

            bool success = true;  
            try
            {
                AppGNSSEngine engine = Context.GNSSEngine;

                if (engine != null)
                {
                    engine.Disconnect();
                }
                else
                {
                    // No engine at all, so consider it disconnected already and move on
                    Context.ChangeTo<DisconnectedManagerState, ConnectionInfo>(null);
                    return; 
                }
            }
            catch (Exception ex)
            {
                Log.Instance<DisconnectingStateBase>(this).Error(ex.Message, ex);
                success = false;
            }

            // If the disconnect could not be started, nothing will complete the wait, so the
            // method moves on without waiting.
            if (!success)
            {
                // We failed to trigger a disconnect, advance to disconnected state with location services
                Context.ChangeTo<DisconnectedManagerState, ConnectionInfo>(ConnectionInfo.LocationServices);
                return;
            }
              
            Context.WaitForOperationCompletion( out bool operationTimeout, out bool operationAborted );

            if (operationTimeout)
            {
                // The disconnect timed out, advance to disconnected state with location services
                Context.ChangeTo<DisconnectedManagerState, ConnectionInfo>(ConnectionInfo.LocationServices);
                return;
            }
            else if (operationAborted)
            {
                // The wait was aborted, advance to disconnected state with no connection at all
                Context.ChangeTo<DisconnectedManagerState, ConnectionInfo>(null);
                return;
            }

            // The disconnect completed, advance to disconnected state with the requested connection
            Context.ChangeTo<DisconnectedManagerState, ConnectionInfo>(connectionInfo);
        }

        /// <summary>
        /// A failed connect also ends the disconnect wait, so either engine event releases it.
        /// </summary>
        internal override void HandleReceiverDisconnect(ReceiverDisconnect engineData)
        {
            Context.CompleteOperation();
        }

        internal override void OnReceiverConnectFailed(ReceiverConnectFailed engineData)
        {
            Context.CompleteOperation();
        }
    }
}
