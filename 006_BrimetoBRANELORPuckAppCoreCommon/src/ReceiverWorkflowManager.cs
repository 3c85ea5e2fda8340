/*
 * Drives a state machine over a GNSS engine. Each state object is registered once by its type and
 * moved to with ChangeTo, which then calls that state's Entered. Public requests such as
 * EstablishControl and RelinquishControl run on a single work queue, while engine events run the
 * current state's handlers under a separate lock. A state can block in WaitForOperationCompletion
 * on an auto-reset event, and another thread releases it with CompleteOperation (success) or
 * AbortOperation (aborted), or the wait times out after 60 seconds. Dispose runs on the queue
 * thread, unhooks and disposes the engine, and wakes any waiter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Brimeto.GNSSDirect;
using Brimeto.Logging;
using Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity;
using Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity.State;
using Brimeto.PacificBay.Connections.Core;
using Brimeto.PacificBay.Core;

internal class ReceiverWorkflowManager : IReceiverWorkflowManagerContext, IDisposable
{
    #region Private Fields
    private AppGNSSEngine _appGNSSEngine;

    private ConnectionInfo _selectedConnection;

    private bool _fallbackConnectionEnabled;

    /// <summary>
    /// Holds one instance per state type; ChangeTo looks states up by type, so every target state
    /// must be registered.
    /// </summary>
    private readonly IDictionary<Type, ReceiverWorkflowManagerStateBase> _stateTransitions;

    /// <summary>
    /// Serializes engine event handlers against each other and against Dispose.
    /// </summary>
    private object _engineEventLock = new object();

    /// <summary>
    /// Guards _state and the transition counter during ChangeTo, LogCurrentState and
    /// OperationComplete.
    /// </summary>
    private object _stateModificationLock = new object();

    private bool _disposed;

    private ReceiverWorkflowManagerStateBase _state;

    private IWorkQueue _workQueue;

    private ulong _numberOfTransitions;

    private EventWaitHandle _actionCompleteSempaphore;

    /// <summary>
    /// Held for as long as a thread waits. AbortOperation checks whether it is free to see if
    /// anyone is waiting.
    /// </summary>
    private object _aquireLock = new object();

    /// <summary>
    /// Set just before the event is signalled; the waiter reads it after waking to tell an abort
    /// from a completion.
    /// </summary>
    private bool _operationAborted;
    #endregion

    #region private const
    /// <summary>
    /// Milliseconds, so a timed wait gives up after 60 seconds.
    /// </summary>
    private const int Timeout = 60000;
    #endregion

    #region Public Properties
    public IWorkQueue WorkQueue => _workQueue;
    public AppGNSSEngine GNSSEngine
    {
        get => _appGNSSEngine;

        private set => _appGNSSEngine = value;
    }

    public ConnectionInfo SelectedConnection
    {
        get => _selectedConnection;

        set => _selectedConnection = value;
    }

    public bool FallbackConnectionEnabled
    {
        get => _fallbackConnectionEnabled;

        set => _fallbackConnectionEnabled = value;
    }
    #endregion
     
    public ReceiverWorkflowManager(
        AppGNSSEngine appGNSSEngine,
        ReceiverWorkflowManagerStateBase initialState,
        params ReceiverWorkflowManagerStateBase[] allStates)
    {
        _state = initialState;

        // Null entries are skipped, and a repeated type makes ToDictionary throw. The initializer
        // then replaces any instance of the initial state's type with initialState itself.
        _stateTransitions = new Dictionary<Type, ReceiverWorkflowManagerStateBase>(allStates.Where(s => s != null).ToDictionary(s => s.GetType()))
        {
            [initialState.GetType()] = initialState
        };

        // States reach the manager only through Context, so each one must have it set before its
        // first transition.
        initialState.Context = this;
        foreach (var state in _stateTransitions.Values)
        {
            state.Context = this;
        }
         
        _workQueue = new WorkQueue(string.Format("{0} work queue", GetType().Name));

        // creating an auto-reset event (not signalled)
        _actionCompleteSempaphore = new AutoResetEvent(false);

        // The handlers are attached before the engine is stored; Dispose detaches the same four.
        appGNSSEngine.Connected += AppGNSSEngineConnected;
        appGNSSEngine.Disconnected += AppGNSSEngineDisconnected;
        appGNSSEngine.ConnectFailed += AppGNSSEngineConnectFailed;
        appGNSSEngine.OperationOccurred += AppGNSSEngineOperationOccurred;
        GNSSEngine = appGNSSEngine; 
        _numberOfTransitions = 0;
    }

    public void LogCurrentState()
    {
        string state;
        ulong numberOfTransitions;
         
        lock (_stateModificationLock)
        {
            numberOfTransitions = _numberOfTransitions;
            state = _state.GetType().Name;
        }

        Log.Instance<ReceiverWorkflowManager>(this).InfoFormat(
            "Current State: {0}, # of State Transitions: {1}", state, numberOfTransitions);
    }

    public void EstablishControl(ConnectionInfo connectionInfo)
    {
        Log.Instance<ReceiverWorkflowManager>(this).TraceFormat(
            "Received request to establish connection to {0}", connectionInfo);

        // Wakes any state blocked in a wait first, so it can move on before the queued switch is
        // handled.
        AbortOperation();
        
        RunLater(() => _state?.TrySwitchConnection(connectionInfo), "establish control");
    }

    public void OperationComplete(bool success)
    {
        lock(_stateModificationLock)
        {
            Log.Instance<ReceiverWorkflowManager>(this).TraceFormat("Empower Method returned a {0}", success);
            // Runs inside the state lock, so a ChangeTo on another thread waits until the state
            // has handled the result.
            _state?.OperationComplete(success);
        }
    }

    public void RelinquishControl()
    {
        Log.Instance<ReceiverWorkflowManager>(this).Trace("Relinquishing Control, intentional Bluetooth disconnect.");

        // Turned off before the queued request so that a later null entry into
        // DisconnectedManagerState does not fall back to location services.
        FallbackConnectionEnabled = false;

        RunLater(() => _state?.OnDisconnectRequested(), "relinquish control");
    }

    public void CompleteOperation()
    {
        Log.Instance<ReceiverWorkflowManager>(this).Trace("Completing operation");

        var semaphore = _actionCompleteSempaphore;

        if (semaphore == null)
        {
            throw new InvalidOperationException();
        }

        // Cleared before Set, so the woken waiter reports a completion rather than an abort.
        _operationAborted = false;
        semaphore.Set();

        Log.Instance<ReceiverWorkflowManager>(this).Trace("Operation completed");
    }

    /// <summary>
    /// Only signals when some thread holds _aquireLock, meaning a wait is in progress.
    /// </summary>
    public void AbortOperation()
    {
        // Nobody is waiting for an operation, so there is nothing to abort
        if (Monitor.TryEnter(_aquireLock))
        {
            // TryEnter succeeded, so the lock was free; it is released at once to leave it as it
            // was.
            Monitor.Exit(_aquireLock);
            return;
        }

        Log.Instance<ReceiverWorkflowManager>(this).Trace("Requesting abort of current operation");

        var semaphore = _actionCompleteSempaphore;

        if (semaphore == null)
        {
            throw new InvalidOperationException();
        }

        // Flag first, then Set: the waiter copies _operationAborted only after WaitOne returns.
        _operationAborted = true;
        semaphore.Set();

        Log.Instance<ReceiverWorkflowManager>(this).Trace("Abort complete");
    }

    public void WaitForOperationCompletion()
    {
        lock (_aquireLock)
        {
            var semaphore = _actionCompleteSempaphore;

            if (semaphore == null)
            {
                throw new InvalidOperationException();
            }

            Log.Instance<ReceiverWorkflowManager>(this).Trace("Pausing to wait for operation to complete");

            if (!semaphore.WaitOne())
            {
                semaphore.Reset();

                Log.Instance<ReceiverWorkflowManager>(this).Trace("Waiting canceled due to disposal");

                return;
            }

            Log.Instance<ReceiverWorkflowManager>(this).Trace("Waiting complete");
        }
    }

    public void WaitForOperationCompletion(out bool operationTimeout, out bool operationAborted)
    {
        lock (_aquireLock)
        {
            var semaphore = _actionCompleteSempaphore;

            if (semaphore == null)
            {
                throw new InvalidOperationException();
            }

            operationTimeout = false;
            // Clears the flag left by an earlier abort so that it cannot leak into this wait.
            operationAborted = _operationAborted = false;

            Log.Instance<ReceiverWorkflowManager>(this).Trace("Pausing to wait for operation to complete");

            // The auto-reset event releases one waiter and resets itself.
            var result = semaphore.WaitOne(Timeout);

            if (!result)
            {
                operationTimeout = true;

                // Make sure semaphore is reset
                semaphore.Reset();

                Log.Instance<ReceiverWorkflowManager>(this).Trace("Waiting operation timed out");

                return;
            }

            // A Set from Dispose leaves the flag as it was, so disposal reads as a completion
            // unless an abort came first.
            operationAborted = _operationAborted;

            if (operationAborted)
            {
                Log.Instance<ReceiverWorkflowManager>(this).Trace("Waiting canceled due to disposal");
            }
            else
            {
                Log.Instance<ReceiverWorkflowManager>(this).Trace("Waiting complete");
            }
        }
    }

    public void RunLater(Action invoker, string name)
    {
        var queue = _workQueue;

        // After Dispose the queue is null, so late requests are logged and dropped.
        if (queue == null)
        {
            Log.Instance<ReceiverWorkflowManager>(this).ErrorFormat("Attempted to run {0} after work queue was destroyed", name);

            return;
        }
        Log.Instance<ReceiverWorkflowManager>(this).TraceFormat("Enqueuing {0}", name);

        queue.Enqueue(invoker);
    }


    #region Internal methods for states to initiate state transitions
    /// <summary>
    /// Swaps the state under the lock, then calls Entered outside it, so Entered can itself call
    /// ChangeTo. An unregistered TState throws KeyNotFoundException.
    /// </summary>
    public void ChangeTo<TState>()
        where TState : ReceiverWorkflowManagerStateBase, IStateEnterable
    {
        ReceiverWorkflowManagerStateBase oldState;

        ReceiverWorkflowManagerStateBase newState;

        lock (_stateModificationLock)
        {
            oldState = _state;

            newState = _state = _stateTransitions[typeof(TState)];

            // Wraps instead of overflowing: at ulong.MaxValue the modulo gives 0 and the addition
            // gives 1.
            _numberOfTransitions %= ulong.MaxValue;

            _numberOfTransitions += 1;
        }
         
        string oldStateName = oldState != null ? oldState.GetType().Name : "unknown";
        string newStateName = newState != null ? newState.GetType().Name : "unknown";
         
        Log.Instance<ReceiverWorkflowManager>(this).InfoFormat(
            "State transition from {0} to {1} #{2}",
            oldStateName,
            newStateName,
            _numberOfTransitions);

        (newState as TState)?.Entered();
    }

    /// <summary>
    /// Same as the parameterless ChangeTo, but the parameter is logged and passed to Entered, as
    /// when a disconnect passes the next connection.
    /// </summary>
    public void ChangeTo<TState, TParam>(TParam parameter)
        where TState : ReceiverWorkflowManagerStateBase, IStateEnterable<TParam>
    {
        ReceiverWorkflowManagerStateBase oldState;
        ReceiverWorkflowManagerStateBase newState;

        lock (_stateModificationLock)
        {
            oldState = _state;

            newState = _state = _stateTransitions[typeof(TState)];

            _numberOfTransitions %= ulong.MaxValue;

            _numberOfTransitions += 1;
        }

        string oldStateName = oldState != null ? oldState.GetType().Name : "unknown";
        string newStateName = newState != null ? newState.GetType().Name : "unknown";
       
        Log.Instance<ReceiverWorkflowManager>(this).InfoFormat(
            "State transition from {0} to {1} with parameter: {2} #{3}",
            oldStateName,
            newStateName,
            parameter,
            _numberOfTransitions);
         
        (newState as TState)?.Entered(parameter);
    }
    #endregion

    #region Private Methods
    private void AppGNSSEngineOperationOccurred(ReceiverOperationOccurred obj)
    {
        Log.Instance<ReceiverWorkflowManager>(this).TraceFormat("Received Operation Occurred,  Type: {0} Originator?: {1}", obj.Operation.Type, obj.IsOriginator);
        lock (_engineEventLock)
        {
            // After Dispose _state is null, so late events do nothing.
            _state?.OnReceiverOperationOccurred(obj);
        }
    }

    private void AppGNSSEngineDisconnected(ReceiverDisconnect obj)
    {
        Log.Instance<ReceiverWorkflowManager>(this).Trace("Engine: Disconnected");
        lock (_engineEventLock)
        {
            _state?.HandleReceiverDisconnect(obj);
        }
    }

    private void AppGNSSEngineConnectFailed(ReceiverConnectFailed obj)
    {
        Log.Instance<ReceiverWorkflowManager>(this).Trace("Engine: Connect Failed");
        lock (_engineEventLock)
        {
            _state?.OnReceiverConnectFailed(obj);
        }
    }

    private void AppGNSSEngineConnected(ReceiverDetails obj)
    {
        Log.Instance<ReceiverWorkflowManager>(this).Info("Engine: Connected");
        lock (_engineEventLock)
        {
            _state?.OnReceiverDetailsReceived(obj);
        }
    }
    #endregion

    #region ICloseable
    /// <inheritdoc />
    public void Dispose()
    {
        // The teardown waits its turn on the work queue, so the disconnect that RelinquishControl
        // queued still finds the state and the engine.
        var queue = _workQueue;
        // Called from any other thread, Dispose re-queues itself and returns at once, and the
        // teardown later runs on the queue thread. With no queue left, it runs directly and hits
        // the _disposed check.
        if (queue != null && !queue.IsOnWorkQueueThread)
        {
            queue.Enqueue(Dispose);
            return;
        }

        lock (_engineEventLock)
        {
            // Makes a second Dispose, such as one queued twice, a no-op.
            if (_disposed)
            {
                return;
            }

            var gNSSEngine = GNSSEngine;

            GNSSEngine = null;

            if (gNSSEngine != null)
            {
                gNSSEngine.Connected -= AppGNSSEngineConnected;
                gNSSEngine.Disconnected -= AppGNSSEngineDisconnected;
                gNSSEngine.ConnectFailed -= AppGNSSEngineConnectFailed;
                gNSSEngine.OperationOccurred -= AppGNSSEngineOperationOccurred;
            }

            // Clearing the state and queue makes later events and RunLater calls no-ops.
            _state = null;
            _workQueue = null;

            var semaphore = _actionCompleteSempaphore;
            // Cleared before the Set, so later waits or completions find it null and throw
            // InvalidOperationException instead of using a disposed handle.
            _actionCompleteSempaphore = null;
            if (semaphore != null)
            {
                // Releases any thread blocked in WaitForOperationCompletion before the handle is
                // disposed.
                semaphore.Set();
                semaphore = Helpers.Dispose(semaphore);
            }

            gNSSEngine?.Dispose();
            gNSSEngine = null;

            _disposed = true;
        }

        // Finalization is not needed after an explicit Dispose.
        GC.SuppressFinalize(this);
    }
    #endregion
}
