using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using Brimeto.Logging;
using Brimeto.PacificBay.Core;

namespace Brimeto.BRANELOR.PuckApp.Core.Common
{
    // Used to carry out the Task following the TPL pattern, but instead of a Thread pool being used, it is a WorkQueue.
    public class SupervisedWorkQueue : IDisposable
    {
        #region .ctor

        public SupervisedWorkQueue()
            : this("SupervisedWorkQueue")
        {

        }

        public SupervisedWorkQueue(string name)
        {
            _workQueue = new WorkQueue(name);
            _queuedWork = new Queue<WorkItem>();
            _failedWork = new List<WorkItem>();
            _lockObject = new object();
            _timer = Stopwatch.StartNew();
            // Created disarmed and only armed by ReScheduleQueueMonitoring, which is always called
            // while holding _lockObject.
            _qmTimer = new System.Threading.Timer(QueueMonitorCallback, null, Timeout.Infinite, Timeout.Infinite);
            _nextId = 0;
        }

        #endregion

        /// <summary>
        /// Runs on a timer thread. It logs items that are past their deadline and every failed
        /// item, and it does so each time it fires because _failedWork is never cleared.
        /// </summary>
        void QueueMonitorCallback(object state)
        {
            lock (_lockObject)
            {
                if (_timer == null)
                    return;
                // For cleanliness
                var logger = Log.Instance<SupervisedWorkQueue>(this);
                var now = _timer.Elapsed;

                // Any time delayed queue items are reported
                var delayedItems = _queuedWork.Where(i => i.StartedAt.HasValue ?
                    i.StartedAt.Value + i.Timeout < now :
                    i.EnqueuedAt + i.TimeToLive < now).ToArray();

                if (delayedItems.Any())
                {
                    var message = string.Join(Environment.NewLine, delayedItems.Select(i => i.FormatStatus(now)).ToArray());
                    logger.ErrorFormat("Delayed queued work items were detected-\r\n{0}", message);
                }

                // If there are any exceptions, report them
                if (_failedWork.Any())
                {
                    logger.Error("Queued work item execution failed, see exception.");

                    foreach (WorkItem workItem in _failedWork)
                        logger.Error(workItem.FormatStatus(now), workItem.Exception);
                }

                // Re-arms for the next deadline. If that deadline has already passed the delay is
                // not positive and the timer is not re-armed.
                ReScheduleQueueMonitoring();
            }
        }

        public void LogStatus()
        {
            lock (_lockObject)
            {
                // For cleanliness
                var logger = Log.Instance<SupervisedWorkQueue>(this);
                var now = _timer.Elapsed;

                // Report on the next ID value
                logger.InfoFormat("NextId={0}.", _nextId);

                // Report things in the queue
                if (_queuedWork.Any())
                {
                    logger.Info("Queued Work Items-");
                    foreach (WorkItem workItem in _queuedWork)
                        logger.Info(workItem.FormatStatus(now));
                }
                else
                {
                    logger.Info("There are no queued work items.");
                }

                // If there are any exceptions, report them
                if (_failedWork.Any())
                {
                    logger.Info("Queued work item execution failed, see exception.");

                    foreach (WorkItem workItem in _failedWork)
                        logger.Info(workItem.FormatStatus(now), workItem.Exception);
                }
                else
                {
                    logger.Info("There no delayed queued work items.");
                }
            }
        }

        /// <summary>
        /// Start, completion and exception times are written by the worker thread and read by the
        /// monitor and LogStatus, hence the per-field locks.
        /// </summary>
        private class WorkItem
        {
            public readonly TimeSpan EnqueuedAt;
            readonly object syncStartedAt = new object();
            public TimeSpan? StartedAt
            {
                get { lock (syncStartedAt) return startedAt; }
                set { lock (syncStartedAt) startedAt = value; }
            }
            TimeSpan? startedAt;
            readonly object syncCompletedAt = new object();
            public TimeSpan? CompletedAt
            {
                get { lock (syncCompletedAt) return completedAt; }
                set { lock (syncCompletedAt) completedAt = value; }
            }
            TimeSpan? completedAt;
            readonly object syncException = new object();
            public Exception Exception
            {
                get { lock (syncException) return exception; }
                set { lock (syncException) exception = value; }
            }
            Exception exception;
            public readonly TimeSpan Timeout;
            public readonly TimeSpan TimeToLive;
            public readonly string Name;
            public readonly Action Method;
            public readonly object LockObject;
            public readonly ulong SequenceId;

            public WorkItem(TimeSpan queuedWhen, TimeSpan processingTimeout, TimeSpan lifeExpectancy, string name, Action method, object lockObject, ulong id)
            {
                EnqueuedAt = queuedWhen;
                Timeout = processingTimeout;
                TimeToLive = lifeExpectancy;
                Name = name;
                Method = method;
                LockObject = lockObject;
                SequenceId = id;
            }

            public string FormatStatus(TimeSpan now)
            {
                // Waiting is time until start, or until now if not started. Processing is the run
                // time, or the time since start while the item is still running.
                var message = string.Format(CultureInfo.InvariantCulture,
                    @"{0}: ID={6}:
	Queued:{5}
	Waiting:{1}
	Processing:{2}
	Timeout:{3}
	LifeExpted:{4}.",
                        Name,
                        StartedAt.HasValue ?
                            StartedAt.Value - EnqueuedAt :
                            now - EnqueuedAt,
                        StartedAt.HasValue ?
                            string.Format(CultureInfo.InvariantCulture, "{0}", CompletedAt.HasValue ?
                                CompletedAt.Value - StartedAt.Value :
                                now - StartedAt.Value) :
                            "Waiting to temporarily lock lockObject",
                        Timeout,
                        TimeToLive,
                        now - EnqueuedAt,
                        SequenceId);

                return message;
            }
        }

        /// <summary>
        /// Every call adds exactly one item and one ProcessNextWorkItem. Items therefore run in
        /// FIFO order, with each run handling the head of the queue.
        /// </summary>
        public void Enqueue(object lockObject, Action method, string name, TimeSpan timeout, TimeSpan timeToLive)
        {
            lock (_lockObject)
            {
                // The modulo keeps _nextId below ulong.MaxValue so the increment cannot overflow.
                // The sequence wraps to 1 after ulong.MaxValue - 1.
                _nextId = _nextId % ulong.MaxValue;
                _nextId += 1;

                var item = new WorkItem(_timer.Elapsed, timeout, timeToLive, name, method, lockObject, _nextId);
                _queuedWork.Enqueue(item);

                ReScheduleQueueMonitoring();
            }
            // Posted outside _lockObject, so the work queue never waits on this lock while holding
            // its own.
            _workQueue.Enqueue(ProcessNextWorkItem);
        }

        private void ReScheduleQueueMonitoring()
        {
            if (_qmTimer != null && _queuedWork.Any())
            {
                var earliestItem = _queuedWork.Min(i => i.StartedAt.HasValue ? i.StartedAt.Value + i.Timeout : i.EnqueuedAt + i.TimeToLive);
                var delay = earliestItem - _timer.Elapsed;
                // A delay of zero passed as the period makes it a one-shot timer. Each call
                // replaces any earlier schedule.
                if (delay > TimeSpan.Zero && !_qmTimer.Change(delay, TimeSpan.Zero))
                    Log.Instance<SupervisedWorkQueue>(this).ErrorFormat("Could not re-schedule queue monitoring with delay {0}", delay);
            }
        }

        private void ProcessNextWorkItem()
        {
            WorkItem workItem;
            Stopwatch timer;
            IWorkQueue workQueue;

            // Try to get the next requested work item without disturbing the
            // queue in case the require lock is not avaialble at the moment
            lock (_lockObject)
            {
                // Peek, not Dequeue. The item leaves the queue only after it has run, so the
                // monitor still sees it while it is running.
                timer = _timer;
                workQueue = _workQueue;
                if (timer == null || workQueue == null)
                    return;
                workItem = _queuedWork.Peek();
            }
            var processingStartedAt = timer.Elapsed;

            // A busy lock reposts this method instead of blocking the worker. The same head item
            // is retried later, so later items wait behind it.
            if (!Monitor.TryEnter(workItem.LockObject)) // try to lock interested object
            {
                // reschedule ProcessNextWorkItem on WorkQueue, item will be dequeued later
                workQueue.Enqueue(ProcessNextWorkItem);

                // Get out of here as quickly as possible so work can be done
                return;
            }

            // For cleanliness
            var logger = Log.Instance<SupervisedWorkQueue>(this);

            // Shows progress, useful for non-trivial queue items
            if (logger.IsTraceEnabled)
                logger.TraceFormat("Processing '{0}'...", workItem.FormatStatus(processingStartedAt));

            workItem.StartedAt = processingStartedAt;

            // Shows progress, useful when there's a lock with a queue item
            if (logger.IsTraceEnabled)
                logger.TraceFormat("Starting work on '{0}'", workItem.FormatStatus(timer.Elapsed));

            try
            {
                workItem.Method.Invoke();
            }
            catch (Exception ex)
            {
                workItem.Exception = ex;
                workItem.CompletedAt = timer.Elapsed;

                lock (_lockObject)
                {
                    // Put the exception bearing work on the failed queue so it can be dealt with
                    _failedWork.Add(workItem);

                    // Take the work off the current queue
                    _queuedWork.Dequeue();
                }

                logger.Error(string.Format(CultureInfo.InvariantCulture, "Queued work item '{0}' thew an exception.", workItem), ex);

                // Rethrown onto the work queue's thread after the lock is released in finally. How
                // that is handled depends on IWorkQueue.
                throw;
            }
            finally
            {
                // Exit the previously locked object
                Monitor.Exit(workItem.LockObject);
            }

            workItem.CompletedAt = timer.Elapsed;

            lock (_lockObject)
            {
                // Shows progress is OK
                if (logger.IsTraceEnabled)
                    logger.TraceFormat("Completed '{0}'", workItem.FormatStatus(timer.Elapsed));

                // Take the work off the queue
                _queuedWork.Dequeue();

                ReScheduleQueueMonitoring();
            }
        }

        // The actual execution queue
        IWorkQueue _workQueue;

        // The queued work items
        Queue<WorkItem> _queuedWork;

        // Work items that have thrown an exception when carried out
        List<WorkItem> _failedWork;

        // Used as a Token for the object's lock
        object _lockObject;

        // Timer used to track age of queued items
        Stopwatch _timer;

        // Monitors the queue of pending queued work items
        System.Threading.Timer _qmTimer;

        // The unique ID used to identify each piece of queued work
        // This value is always incrementing, the queue is not assumed
        // to ever become empty.
        // Should a comparison be made based on rollover, human lifetimes
        // would have long exceed debugging lifetimes - either zero exists
        // or we should be dead.
        ulong _nextId;

        #region IDisposable Implementation

        /// <summary>
        /// Frees up any resources used by the class.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Frees up any resources used by the class.
        /// </summary>
        /// <param name="isDisposing">True indicates we are Disposing, False
        /// indicates finalizing.</param>
        protected virtual void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                // The queued work and failed lists are left as they are. Fields are cleared under
                // _lockObject, and callbacks that find them cleared return without work.
                lock (_lockObject)
                {
                    if (_qmTimer != null) { _qmTimer.Dispose(); _qmTimer = null; }
                    _workQueue = null;
                    if (_timer != null) { _timer.Stop(); _timer = null; }
                }
            }
        }

    #endregion
    }
}
