/*
 * Runs the GNSS Direct service check. On entry it raises the check request and blocks until the
 * context's operation wait ends. It then moves to initializing on success, to failure with
 * CannotLocateService if the check reported failure, or back to disconnected on timeout or abort.
 */
namespace Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity.State
{
    using System;
    using Brimeto.GNSSDirect;
    using Brimeto.PacificBay.Connections.Core;
    using Brimeto.PacificBay.Core;

    public class GNSSDirectServiceCheckState : ReceiverWorkflowManagerStateBase, IStateEnterable
    {
        readonly Action _raiseCheckVersion;
        /// <summary>
        /// Written by OperationComplete on the thread that delivers the result and read by Entered
        /// after the wait returns.
        /// </summary>
        bool _operationWasSuccessful;

        public GNSSDirectServiceCheckState(Action raiseCheckVersion)
        {
            _raiseCheckVersion = raiseCheckVersion;
        }

        public void Entered()
        {
            // Reset before raising the check so that a result from an earlier visit is not read as
            // this one's.
            _operationWasSuccessful = false;
            _raiseCheckVersion();

            bool operationTimedOut;
            bool operationAborted;
            // Blocks for up to 60 seconds; a new EstablishControl aborts this wait.
            Context.WaitForOperationCompletion(out operationTimedOut, out operationAborted);

            if (operationTimedOut || operationAborted)
            {
                Context.ChangeTo<DisconnectedManagerState, ConnectionInfo>(null);
            }
            else  // GNSS Direct message received
            {
                if (_operationWasSuccessful)
                {
                    Context.ChangeTo<InitializingManagerState>();
                }
                else
                {
                    Context.ChangeTo<FailedManagerState, FailureReason>(FailureReason.CannotLocateService);
                }
            }
        }

        /// <summary>
        /// Stores the result before signaling, so Entered sees it once WaitForOperationCompletion
        /// returns.
        /// </summary>
        internal override void OperationComplete(bool success)
        {
            _operationWasSuccessful = success;
            Context.CompleteOperation();
        }
    }
}
