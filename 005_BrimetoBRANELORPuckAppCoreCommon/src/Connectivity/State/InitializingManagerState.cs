/*
 * State that connects the GNSS engine to the selected connection and blocks until the engine's
 * callbacks decide the outcome. The handler methods record success or a failure reason and then
 * call CompleteOperation, which releases the wait in StartGNSSEngine. The state then moves to
 * Initialized or Failed; on timeout or abort it moves to SwitchingDisconnecting toward location
 * services. A missing engine leads to Disconnected, and an exception while connecting leads to
 * Disconnected with location services.
 */
using Brimeto.GNSSDirect;
using Brimeto.Logging;
using Brimeto.BRANELOR.PuckApp.Core.Common.Settings;
using Brimeto.PacificBay.Connections.Core;

namespace Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity.State
{
    public class InitializingManagerState : ReceiverWorkflowManagerStateBase, IStateEnterable
    {
        private readonly AppGNSSEngine _gnssEngine;
        /// <summary>
        /// Written by the engine handlers before they call CompleteOperation, and read by
        /// StartGNSSEngine only after the wait returns.
        /// </summary>
        private bool _connectionSuccessful;
        private FailureReason _failureReason;
        private readonly System.Action<ConnectionInfo> _raiseInitializing;
        private readonly IApplicationPaths _paths;

        public InitializingManagerState(System.Action<ConnectionInfo> raiseInitializing, IApplicationPaths paths, AppGNSSEngine gnssEngine)
        {
            _raiseInitializing = raiseInitializing;
            _paths = paths;
            _gnssEngine = gnssEngine;
        }

        public void Entered()
        {
            StartGNSSEngine();
        }

        internal override void OnRelinquishControl()
        {
            Context.ChangeTo<StandardDisconnectingManagerState>();
        }

        /// <summary>
        /// Runs synchronously inside Entered, so the state change it makes happens before Entered
        /// returns.
        /// </summary>
        private void StartGNSSEngine()
        {
            Log.Instance(this).Info("Connecting the GNSS Engine...");
            // If the initializing callback throws, the error is logged and the connect attempt
            // still goes ahead.
            try
            {
                _raiseInitializing(Context.SelectedConnection);
            }
            catch (System.Exception ex)
            {
                Log.Instance(this).Error(ex.Message, ex);
            }

            // Reset before each connect so an earlier attempt's outcome cannot carry over.
            _connectionSuccessful = false;
            _failureReason = FailureReason.Unknown;

            try
            {
                if (Context.GNSSEngine != null)
                {
                    Context.GNSSEngine.Connect(Context.SelectedConnection.ConnectionUri);
                    // Wait for the engine to update us proper status
                    Context.WaitForOperationCompletion(out var operationTimeout, out var abortOperation);

                    // Timeout or abort takes precedence over any recorded result and redirects the
                    // workflow toward location services.
                    if (operationTimeout || abortOperation)
                    {
                        Context.ChangeTo<SwitchingDisconnectingState, Brimeto.PacificBay.Connections.Core.ConnectionInfo>(Brimeto.PacificBay.Connections.Core.ConnectionInfo.LocationServices);
                    }
                    else
                    {
                        if (_connectionSuccessful)
                        {
                            Context.ChangeTo<InitializedManagerState>();
                        }
                        else
                        {
                            // _failureReason stays Unknown unless a handler recorded something
                            // more specific.
                            Context.ChangeTo<FailedManagerState, FailureReason>(_failureReason);
                        }
                    }
                }
                else
                {
                    // With no engine there is nothing to connect, so the workflow goes to
                    // Disconnected without a connection.
                    Context.ChangeTo<DisconnectedManagerState, Brimeto.PacificBay.Connections.Core.ConnectionInfo>(null);
                }
            }
            catch (System.Exception e)
            {
                Log.Instance(this).Error(e.Message, e);
                // Any exception from connecting or from the state changes lands here and falls
                // back to location services.
                Context.ChangeTo<DisconnectedManagerState, ConnectionInfo>(ConnectionInfo.LocationServices);
            }
        }

        /// <summary>
        /// Both stream-open cases collapse to StreamOpenFailed, and unmapped reasons become
        /// Unknown; the reason is stored before CompleteOperation because the waiting method reads
        /// it as soon as the wait ends.
        /// </summary>
        internal override void OnGNSSEngineConnectFailed(ReceiverConnectFailed connectFailed)
        {
            FailureReason failureReason;
            switch (connectFailed.Reason)
            {
                case ConnectFailedReason.GNSSFailedToConnect:
                    failureReason = FailureReason.GNSSFailedToConnect;
                    break;
                case ConnectFailedReason.CannotOpenStream:
                case ConnectFailedReason.CanOpenStreamTimeout:
                    failureReason = FailureReason.StreamOpenFailed;
                    break;
                case ConnectFailedReason.GNSSTimeout:
                    failureReason = FailureReason.GNSSTimeout;
                    break;
                case ConnectFailedReason.Unknown:
                default:
                    failureReason = FailureReason.Unknown;
                    break;

            }

            Log.Instance(this).InfoFormat("GNSS Engine ConnectFailed, due to: {0}", failureReason);
            _failureReason = failureReason;
            Context.CompleteOperation();
        }

        /// <summary>
        /// A requested disconnect only logs and returns without completing the operation, so the
        /// wait continues; Unknown and GNSSTimeout map directly, and every other reason becomes
        /// ReceiverDisconnectedBeforeConnectionCompleted.
        /// </summary>
        internal override void OnGNSSEngineDisconnected(ReceiverDisconnect receiverDisconnect)
        {
            var failureReason = FailureReason.Unknown;
            switch (receiverDisconnect.Reason)
            {
                case DisconnectedReason.Unknown:
                    failureReason = FailureReason.Unknown;
                    break;
                case DisconnectedReason.GNSSTimeout:
                    failureReason = FailureReason.GNSSTimeout;
                    break;
                case DisconnectedReason.Requested:
                    Log.Instance(this).InfoFormat("GNSS Engine Disconnected, reason: {0}", receiverDisconnect.Reason);
                    return;
                default:
                    failureReason = FailureReason.ReceiverDisconnectedBeforeConnectionCompleted;
                    break;
            }

            Log.Instance(this).InfoFormat("GNSS Engine Disconnected, failure reason: {0}", failureReason);
            _failureReason = failureReason;
            Context.CompleteOperation();
        }

        /// <summary>
        /// The success flag is set before the wait is released, so StartGNSSEngine moves to
        /// Initialized.
        /// </summary>
        internal override void OnGNSSEngineConnected(ReceiverDetails receiverDetails)
        {
            Log.Instance(this).InfoFormat("Handling OnGNSSEngineConnected: {0}", receiverDetails.Info.DeviceID);
            _connectionSuccessful = true;
            Context.CompleteOperation();
        }
    }
}
