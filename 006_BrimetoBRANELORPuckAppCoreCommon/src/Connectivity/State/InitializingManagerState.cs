/*
 * Connects the GNSS engine to the selected connection and waits for the result. Entered raises the
 * initializing callback, resets the outcome fields, calls Connect and then blocks in
 * Context.WaitForOperationCompletion. The receiver message handlers record the outcome in
 * connected or failureReason and call Context.CompleteOperation to release that wait. The code
 * then moves to InitializedManagerState on success or FailedManagerState with the recorded reason
 * on failure. An abort, a timeout, a missing engine or an exception leads to a disconnecting or
 * disconnected state.
 */
using Brimeto.BRANELOR.PuckApp.Core.Common.Settings;
using Brimeto.PacificBay.Connections.Core;
using System;
using Brimeto.Logging;
using Brimeto.GNSSDirect;
namespace Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity.State
{
    /// <summary>
    /// GNSS initialization state.
    /// </summary>
    public class InitializingManagerState : ReceiverWorkflowManagerStateBase, IStateEnterable
    {
        readonly AppGNSSEngine gnssEngine;
        /// <summary>
        /// Set true only by OnReceiverDetailsReceived; read after the wait ends to choose success.
        /// </summary>
        private bool connected;
        /// <summary>
        /// Reason recorded by the last failure handler; reset to Unknown at the start of each
        /// attempt.
        /// </summary>
        private FailureReason failureReason;
        private readonly Action<ConnectionInfo> raiseInitializing;
        private readonly IApplicationPaths applicationPaths;

        public InitializingManagerState(Action<ConnectionInfo> raiseInitializing, IApplicationPaths paths, AppGNSSEngine gnssEngine)
        {
            this.raiseInitializing = raiseInitializing;
            this.applicationPaths = paths;
            this.gnssEngine = gnssEngine;
        }

        public void Entered()
        {
            InitializeGNSSEngine();
        }
        #region messages

        /// <summary>
        /// Maps the connect-failure reason to a FailureReason and wakes the waiting initializer;
        /// any unlisted reason becomes Unknown.
        /// </summary>
        internal override void OnReceiverConnectFailed(ReceiverConnectFailed connectFailed)
        {
            FailureReason reason;

            // BadUri and Unknown both map to General, FailedToConnect maps to GNSSFailedToConnect,
            // and TimeoutOccurred maps to GNSSTimeout.
            switch (connectFailed.Reason)
            {
                case ConnectFailedReason.FailedToConnect:
                    reason = FailureReason.GNSSFailedToConnect;
                    break;
                case ConnectFailedReason.BadUri:
                case ConnectFailedReason.Unknown:
                    reason = FailureReason.General;
                    break;
                case ConnectFailedReason.TimeoutOccurred:
                    reason = FailureReason.GNSSTimeout;
                    break;
                default:
                    reason = FailureReason.Unknown;
                    break;
            }

            Log.Instance<InitializingManagerState>(this).InfoFormat("Connection failed with reason {0}", reason);
            failureReason = reason;
            // Records the reason before releasing the wait, so InitializeGNSSEngine sees it when
            // it routes to FailedManagerState.
            Context.CompleteOperation();
        }

        /// <summary>
        /// A Normal disconnect returns without completing the operation, so the waiter
        /// ends only by abort or timeout. A TimeoutOccurred disconnect maps to GNSSTimeout.
        /// </summary>
        internal override void HandleReceiverDisconnect(ReceiverDisconnect disconnect)
        {
            FailureReason reason;
            switch (disconnect.Reason)
            {
                case DisconnectedReason.Unknown:
                    reason = FailureReason.Unknown;
                    break;
                case DisconnectedReason.TimeoutOccurred:
                    reason = FailureReason.GNSSTimeout;
                    break;
                case DisconnectedReason.Normal:
                    Log.Instance<InitializingManagerState>(this).InfoFormat("Connection closed wiith reason {0}", disconnect.Reason);
                    return;
                default:
                    // Any disconnect reason other than Unknown, TimeoutOccurred and Normal counts
                    // as ReceiverDisconnectedBeforeConnectionCompleted.
                    reason = FailureReason.ReceiverDisconnectedBeforeConnectionCompleted;
                    break;
            }

            Log.Instance<InitializingManagerState>(this).InfoFormat("Connection was disconnected due to reason {0}", reason);
            failureReason = reason;
            Context.CompleteOperation();
        }

        internal override void OnReceiverDetailsReceived(ReceiverDetails details)
        {
            Log.Instance<InitializingManagerState>(this).InfoFormat("Successfully connected to receiver with id {0}", details.Info.DeviceID);
            // Setting connected before completing the operation makes the waiter pick
            // InitializedManagerState.
            connected = true;
            Context.CompleteOperation();
        }

        internal override void OnDisconnectRequested()
        {
            // we never completed the connection, there will be no disconnect message.
            // Make sure GNSS Direct is forced into a disconnected state so it's connection timer is also disabled prior to shutdown
            Context.ChangeTo<StandardDisconnectingManagerState>();
        }
        #endregion messages

        #region Private methods
        void InitializeGNSSEngine()
        {
            var logger = Log.Instance<InitializingManagerState>(this);
            logger.Info("Entering initializingState");

            // A throwing initializing callback is only logged; the connection attempt goes ahead.
            try
            {
                raiseInitializing(Context.SelectedConnection);
            }
            catch(Exception e)
            {
                Log.Instance<InitializingManagerState>(this).Error(e.Message, e);
            }

            // Both outcome fields are reset before Connect, so values from an earlier entry into
            // this state cannot decide this attempt.
            connected = false;

            failureReason = FailureReason.Unknown;

            try
            {
                if (Context.GNSSEngine != null)
                {
                    Context.GNSSEngine.Connect(Context.SelectedConnection.ConnectionUri);
                    bool aborting, timedout;
                    // Blocks until a handler calls CompleteOperation or the wait reports abort or
                    // timeout; connected is checked before failureReason.
                    Context.WaitForOperationCompletion(out aborting, out timedout);
                    if (aborting || timedout)
                    {
                        // An aborted or timed-out wait disconnects and switches to
                        // ConnectionInfo.LocationServices instead of reporting a failure.
                        Context.ChangeTo<SwitchingDisconnectingState, ConnectionInfo>(ConnectionInfo.LocationServices);
                    }
                    else if (connected)
                    {
                        Context.ChangeTo<InitializedManagerState>();
                    }
                    else
                    {
                        Context.ChangeTo<FailedManagerState, FailureReason>(failureReason);
                    }
                }
                else
                {
                    // With no engine on the context there is nothing to connect, so the state goes
                    // straight to disconnected with no connection.
                    Context.ChangeTo<DisconnectedManagerState, ConnectionInfo>(null);
                }
            }
            catch (Exception e)
            {
                Log.Instance<InitializingManagerState>(this).Error(e.Message, e);
                // Any exception from Connect, the wait or a transition is logged and leads to
                // disconnected with LocationServices.
                Context.ChangeTo<DisconnectedManagerState, ConnectionInfo>(ConnectionInfo.LocationServices);
                return;
            }
        }
        #endregion Private methods
    }
}
