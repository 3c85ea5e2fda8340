/*
 * Serves as the shared context of a state machine that drives a GNSS receiver connection. It holds
 * every state instance keyed by its concrete type, along with the current state, the selected
 * connection and the engine. Engine events and OperationComplete are forwarded to whichever state
 * is current. EstablishControl and RelinquishControl are queued on a work queue and delivered to
 * the current state when they run. States move the machine with ChangeTo, which swaps the current
 * state under a lock and then calls the new state's Entered on the caller's thread. A single
 * AutoResetEvent lets a state block in WaitForOperationCompletion until CompleteOperation or
 * AbortOperation signals it, or, in the overload with out parameters, until a 60-second timeout
 * expires.
 */
namespace Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using Brimeto.GNSSDirect;
    using Brimeto.Logging;
    using Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity.State;
    using Brimeto.PacificBay.Connections.Core;
    using Brimeto.PacificBay.Core;
    using System.Linq;
    using System.Globalization;

    #region Internal Class ReceiverWorkflowManagerContext
    internal class ReceiverWorkflowManagerContext : IReceiverWorkflowManagerContext, IDisposable
    {
        /// <summary>
        /// Held by each GNSS engine event handler and by Dispose, so engine callbacks never run
        /// concurrently with each other or with teardown.
        /// </summary>
        object _stateExecutionLock = new object();
        /// <summary>
        /// Guards _currentState and _transitionCount, so ChangeTo swaps and counts as one step and
        /// LogDiagnostics reads a matching pair; OperationComplete also holds it while forwarding
        /// to the state.
        /// </summary>
        object _housekeepingLock = new object();
        /// <summary>
        /// Held for the whole of a WaitForOperationCompletion call; AbortOperation probes it with
        /// TryEnter to tell whether any thread is currently waiting.
        /// </summary>
        object _operationCompletionLock = new object();
        /// <summary>
        /// Maps each state's runtime type to its single instance; ChangeTo looks states up here by
        /// its type argument, so each state class can be registered only once.
        /// </summary>
        readonly IDictionary<Type, ReceiverWorkflowManagerStateBase> _states;
        bool _isDisposed;

        ReceiverWorkflowManagerStateBase _currentState;
        IWorkQueue _workQueue = null;
        ulong _transitionCount = 0;

        EventWaitHandle _waitForOperationCompletion = null;
        /// <summary>
        /// 60 × 1000 × 1 = 60000 ms; only the overload of WaitForOperationCompletion with out
        /// parameters applies this limit.
        /// </summary>
        const int _waitForOperationCompletionTimeout = ((60 * 1000) * 1); // 1 Minutes in Milli-seconds
        /// <summary>
        /// Set by AbortOperation and cleared by CompleteOperation just before the event is
        /// signaled, so a released waiter can tell which of the two woke it.
        /// </summary>
        bool _operationAborted = false;

        /// <summary>
        /// Gets the <see cref="IWorkQueue"/> instance used by the manager.
        /// </summary>
        /// <value>The work queue.</value>
        public IWorkQueue WorkQueue
        {
            get
            {
                return _workQueue;
            }
        }

        /// <summary>
        /// Gete the shared <see cref="AppGNSSEngine"/> instance used to manage GNSS data interactions
        /// </summary>
        /// <value>The GNSS engine.</value>
        public AppGNSSEngine GNSSEngine { get; private set; }

        /// <summary>
        /// Gets or sets the selected position source for the manager
        /// </summary>
        /// <value>The position source.</value>
        public ConnectionInfo SelectedConnection { get; set; }

        /// <summary>
        /// Represent whether a fallback connection is allowed after a force relinquish from the GNSS Engine 
        /// </summary>
        public bool FallbackConnectionEnabled { get; set; }

        /// <summary>
        /// Throws ArgumentException if two states, or the initial state and one of the others,
        /// share a runtime type, because both ToDictionary and Add reject duplicate keys. The
        /// initial state is stored with the others, so ChangeTo can return to it later.
        /// </summary>
        public ReceiverWorkflowManagerContext(AppGNSSEngine gnssEngine, ReceiverWorkflowManagerStateBase initial, params ReceiverWorkflowManagerStateBase[] states)
        {
            _currentState = initial;

            _states = states.ToDictionary(state => state.GetType());
            _states.Add(initial.GetType(), initial);

            initial.Context = this;

            foreach (ReceiverWorkflowManagerStateBase state in _states.Values)
            {
                state.Context = this;
            }

            // The queue is named after the runtime type, giving "ReceiverWorkflowManagerContext
            // WorkQueue" for this class.
            _workQueue = new WorkQueue(string.Format("{0} WorkQueue", GetType().Name));

            // Starts unsignaled; each Set releases one waiter and resets itself, or stays signaled
            // until the next wait if nobody is waiting.
            _waitForOperationCompletion = new AutoResetEvent(false);

            gnssEngine.Connected += OnGNSSEngineConnected;
            gnssEngine.Disconnected += OnGNSSEngineDisconnected;
            gnssEngine.ConnectFailed += OnGNSSEngineConnectFailed;
            gnssEngine.OperationOccurred += OnGNSSEngineOperationOccurred;

            GNSSEngine = gnssEngine;
            _transitionCount = 0;
        }

        public void LogDiagnostics()
        {
            ulong thisTransitionCount;
            string stateName;

            // Both values are read under the same lock ChangeTo uses, so the logged state name and
            // count belong to the same transition.
            lock (_housekeepingLock)
            {
                thisTransitionCount = _transitionCount;
                stateName = _currentState.GetType().Name;
            }

            Log.Instance(this).InfoFormat("Current state: {0}, current transition count: {1}", stateName, thisTransitionCount);
        }

        public void EstablishControl(ConnectionInfo connectionInfo)
        {
            Log.Instance(this).TraceFormat("EstablishControl called with: {0}",
                connectionInfo);

            // Releases any state blocked in WaitForOperationCompletion first, so it returns with
            // operationAborted set rather than waiting for its operation or the 60-second timeout.
            AbortOperation();

            // The request runs later on the work queue and goes to whichever state is current at
            // that time, not the state that was current when EstablishControl was called.
            RunLater(() =>
            {
                var state = _currentState;
                if (state != null)
                {
                    state.OnEstablishControl(connectionInfo);
                }
            }, "Establish Control");
        }

        public void OperationComplete(bool success)
        {
            // The state is read and called under _housekeepingLock, so ChangeTo on another thread
            // cannot swap it mid-delivery; GNSSDirectServiceCheckState, for instance, stores the
            // result and calls CompleteOperation.
            lock (_housekeepingLock)
            {
                // Invoke next state
                Log.Instance(this).TraceFormat("Operation Complete called with result: {0}",
                    success);

                var state = _currentState;
                if (state != null)
                {
                    state.OperationComplete(success);
                }
            }
        }

        /// <summary>
        ///  Attempt to cleanly relinquish control to the API.
        /// </summary>
        public void RelinquishControl()
        {
            Log.Instance(this).Trace("RelinquishControl called");

            // With the flag cleared, a later DisconnectedManagerState entry with no new connection
            // reports a plain disconnect instead of falling back to location services.
            FallbackConnectionEnabled = false;

            RunLater(() =>
            {
                var state = _currentState;
                if (state != null)
                {
                    state.OnRelinquishControl();
                }
            }, "Reliquish Control");
        }

        /// <summary>
        /// Called by states from engine callbacks; after Dispose the event field is null and this
        /// throws InvalidOperationException.
        /// </summary>
        public void CompleteOperation()
        {
            Log.Instance(this).Trace("[OPERATION] Completing Operation...]");

            var operationCompletion = _waitForOperationCompletion;
            if (operationCompletion == null)
            {
                throw new InvalidOperationException();
            }

            // Cleared before Set so the released waiter reads operationAborted as false.
            _operationAborted = false;
            operationCompletion.Set();

            Log.Instance(this).Trace("[OPERATION] Operation Completed.]");
        }

        public void AbortOperation()
        {
            // TryEnter succeeds only when no other thread is inside WaitForOperationCompletion,
            // because a waiter holds this lock for its whole wait.
            if (Monitor.TryEnter(_operationCompletionLock))
            {
                // There's no way to abort if there is not an operation completion wait occurring, return 
                Monitor.Exit(_operationCompletionLock);
                return;
            }

            Log.Instance(this).Trace("[OPERATION] Aborting Operation...]");

            var operationCompletion = _waitForOperationCompletion;
            if (operationCompletion == null)
            {
                throw new InvalidOperationException();
            }

            // Set before signaling because the waiter reads this flag right after WaitOne returns
            // to report the wait as aborted.
            _operationAborted = true;
            operationCompletion.Set();

            Log.Instance(this).Trace("[OPERATION] Operation Aborted.]");
        }

        /// <summary>
        /// Blocks with no time limit until CompleteOperation, AbortOperation or Dispose signals the
        /// event, holding _operationCompletionLock throughout.
        /// </summary>
        public void WaitForOperationCompletion()
        {
            lock (_operationCompletionLock)
            {
                var operationCompletion = _waitForOperationCompletion;
                if (operationCompletion == null)
                {
                    throw new InvalidOperationException();
                }

                Log.Instance(this).Trace("[OPERATION] Waiting for Operation Completion...]");

                if (!operationCompletion.WaitOne())
                {
                    operationCompletion.Reset();
                    Log.Instance(this).Trace("[OPERATION] Operation cancelled.]");
                    return;
                }

                Log.Instance(this).Trace("[OPERATION] Operation completed successfully.]");
            }
        }

        /// <summary>
        /// Blocks for at most 60 seconds. operationTimeout is true when no signal came in time;
        /// otherwise operationAborted tells whether AbortOperation, rather than CompleteOperation,
        /// sent the signal.
        /// </summary>
        public void WaitForOperationCompletion(out bool operationTimeout, out bool operationAborted)
        {
            lock (_operationCompletionLock)
            {
                var operationCompletion = _waitForOperationCompletion;
                if (operationCompletion == null)
                {
                    throw new InvalidOperationException();
                }

                operationTimeout = false;
                // The abort flag is cleared at the start so a value left from an earlier operation
                // is not reported for this one.
                operationAborted = (_operationAborted = false);

                Log.Instance(this).Trace("[OPERATION] Waiting for Operation Completion...]");

                if (!operationCompletion.WaitOne(_waitForOperationCompletionTimeout))
                {
                    operationTimeout = true;
                    operationCompletion.Reset();
                    Log.Instance(this).Trace("[OPERATION] Operation timed-out.]");
                    return;
                }

                operationAborted = _operationAborted;
                if (operationAborted)
                {
                    Log.Instance(this).Trace("[OPERATION] Operation was aborted.]");
                    return;
                }

                Log.Instance(this).Trace("[OPERATION] Operation completed successfully.]");
            }
        }

        /// <summary>
        /// Once Dispose has cleared the queue, this logs an error and returns without running the
        /// action.
        /// </summary>
        public void RunLater(Action invoker, string name)
        {
            var queue = _workQueue;
            if (queue == null)
            {
                Log.Instance(this).ErrorFormat("Failed to queue {0} for execution, there is no workqueue instance", name);
                return;
            }

            Log.Instance(this).TraceFormat("Queuing {0} for execution", name);

            string.Format(CultureInfo.InvariantCulture, "{0}#{1} transition: {2}", _currentState.GetType().Name, name, _transitionCount);

            queue.Enqueue(invoker);
        }

        /// <summary>
        /// Throws KeyNotFoundException when TState was not registered in the constructor. Entered
        /// runs on the calling thread after the lock is released, so a state that calls ChangeTo
        /// from its own Entered, as FailedManagerState does, nests the next transition inside the
        /// current call.
        /// </summary>
        public void ChangeTo<TState>()
            where TState : ReceiverWorkflowManagerStateBase, IStateEnterable
        {
            string previousStateName;
            ReceiverWorkflowManagerStateBase previousState;
            string nextStateName;
            ReceiverWorkflowManagerStateBase nextState;

            lock (_housekeepingLock)
            {
                // Keep track of the before and after states
                previousState = _currentState;
                nextState = _currentState = _states[typeof(TState)];

                // Increment the transition count
                _transitionCount %= UInt64.MaxValue; // Check for overflow and reset
                _transitionCount++;
            }

            previousStateName = (previousState != null ? previousState.GetType().Name : "<unknown>");
            nextStateName = (nextState != null ? nextState.GetType().Name : "<unknown>");

            Log.Instance(this).InfoFormat("Changing state from {0} to {1}, transitionCount: {2}",
                previousStateName, nextStateName, _transitionCount);

            if (nextState != null)
            {
                var typedState = (TState)nextState;
                typedState.Entered();
            }
        }

        /// <summary>
        /// Works like the parameterless ChangeTo but passes parameter to Entered;
        /// DisconnectedManagerState, for example, receives the next connection this way, with null
        /// meaning none.
        /// </summary>
        public void ChangeTo<TState, TParam>(TParam parameter)
            where TState : ReceiverWorkflowManagerStateBase, IStateEnterable<TParam>
        {
            string previousStateName;
            ReceiverWorkflowManagerStateBase previousState;
            string nextStateName;
            ReceiverWorkflowManagerStateBase nextState;

            lock (_housekeepingLock)
            {
                // Keep track of the before and after states
                previousState = _currentState;
                nextState = _currentState = _states[typeof(TState)];

                // Increment the transition count
                _transitionCount %= UInt64.MaxValue; // Check for overflow and reset
                _transitionCount++;
            }

            previousStateName = (previousState != null ? previousState.GetType().Name : "<unknown>");
            nextStateName = (nextState != null ? nextState.GetType().Name : "<unknown>");

            Log.Instance(this).InfoFormat("Changing state from {0} to {1} with parameter {2}, transitionCount: {3}",
                previousStateName, nextStateName, parameter, _transitionCount);

            if (nextState != null)
            {
                var typedState = (TState)nextState;
                typedState.Entered(parameter);
            }
        }

        #region Private event handling methods
        void OnGNSSEngineOperationOccurred(ReceiverOperationOccurred operationOccurred)
        {
            Log.Instance(this).TraceFormat("OnGNSSEngineOperationOccurred called with: {0} and originator: {1}",
                        operationOccurred.Operation.Type,
                        operationOccurred.IsOriginator);

            // Each engine handler reads _currentState once into a local and holds
            // _stateExecutionLock while the state handles the event, so Dispose waits for the
            // handler to finish.
            lock (_stateExecutionLock)
            {
                var state = _currentState;
                if (state != null)
                {
                    state.OnGNSSEngineOperationOccurred(operationOccurred);
                }
            }
        }

        void OnGNSSEngineDisconnected(ReceiverDisconnect receiverDisconnect)
        {
            Log.Instance(this).Trace("OnGNSSEngineDisconnected called");

            lock (_stateExecutionLock)
            {
                var state = _currentState;
                if (state != null)
                {
                    state.OnGNSSEngineDisconnected(receiverDisconnect);
                }
            }
        }

        void OnGNSSEngineConnectFailed(ReceiverConnectFailed connectFailed)
        {
            Log.Instance(this).Trace("OnGNSSEngineConnectFailed called");

            lock (_stateExecutionLock)
            {
                var state = _currentState;
                if (state != null)
                {
                    state.OnGNSSEngineConnectFailed(connectFailed);
                }
            }
        }

        void OnGNSSEngineConnected(ReceiverDetails receiverDetails)
        {
            Log.Instance(this).Info("OnGNSSEngineConnected called");

            lock (_stateExecutionLock)
            {
                var state = _currentState;
                if (state != null)
                {
                    state.OnGNSSEngineConnected(receiverDetails);
                }
            }
        }
        #endregion

        /// <summary>
        /// Runs under _stateExecutionLock so that no engine event is being delivered to a state
        /// during teardown; _isDisposed makes repeated calls return immediately.
        /// </summary>
        public void Dispose()
        {
            lock (_stateExecutionLock)
            {
                if (_isDisposed)
                {
                    return;
                }

                // Unsubscribe from GNSS Engine events
                var engine = GNSSEngine;
                GNSSEngine = null;
                if (engine != null)
                {
                    engine.Connected -= OnGNSSEngineConnected;
                    engine.Disconnected -= OnGNSSEngineDisconnected;
                    engine.ConnectFailed -= OnGNSSEngineConnectFailed;
                    engine.OperationOccurred -= OnGNSSEngineOperationOccurred;
                }

                // Clean up
                _currentState = null;
                _workQueue = null;

                // The event is Set before disposal so a thread blocked in
                // WaitForOperationCompletion is released; the field is nulled first, so later
                // waits and completions throw InvalidOperationException.
                var operationCompletion = _waitForOperationCompletion;
                _waitForOperationCompletion = null;
                if (operationCompletion != null)
                {
                    operationCompletion.Set();
                    operationCompletion = Helpers.Dispose(operationCompletion);
                }

                // The context disposes the engine passed to its constructor, so the engine's
                // lifetime ends with the context.
                if (engine != null)
                {
                    engine.Dispose();
                    engine = null;
                }

                _isDisposed = true;
            }

            GC.SuppressFinalize(this);
        }
    }
    #endregion
}
