/*
 * Runs queued callbacks one at a time, in enqueue order, on one thread-pool worker. Every Enqueue
 * overload adds a pair of item and optional wait handle under _itemSync, then calls StartQueue.
 * StartQueue schedules ProcessQueue only when the queue is enabled, holds items and CanStartQueue
 * is still true. ProcessQueue drains the queue, signals each item's handle after the item runs,
 * and restores CanStartQueue once the queue is empty, so the next Enqueue starts a new worker.
 * RemoveItems and Enqueue(items) let pending items be taken out and put back, and Count tracks the
 * queue length under the same lock.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Brimeto.Logging;

namespace Brimeto.PacificBay.Core
{
	public sealed partial class WorkQueue : IWorkQueue
    {
		/// <summary>
		/// Set by ProcessQueue to its running thread and cleared when it finds the queue empty;
		/// IsOnWorkQueueThread compares against it.
		/// </summary>
		private Thread _queueThread;
		private bool _enabled;
		private readonly object _itemSync = new object();
		
		public bool Enabled
		{
			get
			{
				return _enabled;
			}
			// Clearing this stops new workers from being scheduled but does not stop a
			// ProcessQueue loop that is already running; setting it true starts one at once if
			// items are waiting.
			set
			{
				_enabled = value;
				if(value == true)
					StartQueue();
			}
		}

		public bool IsEmpty
		{
			get
			{
				if(Count != 0)
					return false;
				return true;
			}
		}
		
		public int Count
		{
			get;
			private set;
		}
		
		public bool IsOnWorkQueueThread 
		{
			get 
			{
				return (_queueThread == Thread.CurrentThread);
			}
		}
		
		private string Name
		{
			get;
			set;
		}

		/// <summary>
		/// True while no worker is scheduled or running; StartQueue clears it and ProcessQueue
		/// restores it, both under _itemSync, so at most one ProcessQueue loop runs per queue.
		/// </summary>
		private bool CanStartQueue
		{
			get;
			set;
		}

		public WorkQueue() : this("WorkQueue") 
		{
		}

		public WorkQueue(string name)
		{
			Name = name;
			_enabled = true;
			CanStartQueue = true;
		}

        public void Enqueue(Action invoker)
        {
			lock(_itemSync) 
			{
				if (Items == null)
					Items = new Queue<Pair<IWorkQueueItem, EventWaitHandle>>();
				
				Items.Enqueue(new Pair<IWorkQueueItem, EventWaitHandle>(new WorkQueueItem(invoker), null));
				Count++;
				
				StartQueue();
			}
        }

        public void Enqueue(Action invoker, EventWaitHandle waitEvent)
        {
			lock(_itemSync) 
			{
				if (Items == null)
					Items = new Queue<Pair<IWorkQueueItem, EventWaitHandle>>();
				
				// Reset before the item is queued so a caller waiting on this handle blocks until
				// ProcessQueue sets it after the invoker runs; a null handle throws here.
				waitEvent.Reset();
				Items.Enqueue(new Pair<IWorkQueueItem, EventWaitHandle>(new WorkQueueItem(invoker), waitEvent));
				Count++;

				StartQueue();
			}
        }

        public void Enqueue<ParamType>(ProtectedEventHandler<ParamType> invoker, ParamType param)
        {
			lock(_itemSync)
			{
				if (Items == null)
					Items = new Queue<Pair<IWorkQueueItem, EventWaitHandle>>();
				
				Items.Enqueue(new Pair<IWorkQueueItem, EventWaitHandle>(new WorkQueueItem<ParamType>(invoker, param), null));
				Count++;

				StartQueue();
			}
        }
		
		public void Enqueue<Param1Type, Param2Type>(ProtectedEventHandler<Param1Type, Param2Type> invoker, Param1Type param1, Param2Type param2)
        {
			lock(_itemSync) 
			{
				if (Items == null)
					Items = new Queue<Pair<IWorkQueueItem, EventWaitHandle>>();
				
				Items.Enqueue(new Pair<IWorkQueueItem, EventWaitHandle>(new WorkQueueItem<Param1Type, Param2Type>(invoker, param1, param2), null));
				Count++;

				StartQueue();
			}
        }

		/// <summary>
		/// Items are appended as they are, wait handles included, so a batch taken by RemoveItems
		/// can be replayed here in its order; a null batch only triggers StartQueue.
		/// </summary>
		public void Enqueue(IReadOnlyCollection<Pair<IWorkQueueItem, EventWaitHandle>> items)
        {
			lock(_itemSync) 
			{
				if (Items == null)
					Items = new Queue<Pair<IWorkQueueItem, EventWaitHandle>>();

				if (items != null)
				{
					foreach(Pair<IWorkQueueItem, EventWaitHandle> item in items)
					{
						Items.Enqueue(item);
						Count++;
					}
				}
				StartQueue();
			}
        }

		/// <summary>
		/// Swaps in a fresh queue, resets Count to zero and may return null if nothing was
		/// ever enqueued.
		/// </summary>
		public IReadOnlyCollection<Pair<IWorkQueueItem, EventWaitHandle>> RemoveItems()
        {
			IReadOnlyCollection<Pair<IWorkQueueItem, EventWaitHandle>> queuedItems = null;

			lock(_itemSync)
			{
				queuedItems = Items;
				Items = new Queue<Pair<IWorkQueueItem, EventWaitHandle>>();
				Count = 0;
			}
			
			return queuedItems;
        }

		/// <summary>
		/// Drops the pending items without running them, but first sets their wait handles so
		/// threads waiting on them are released.
		/// </summary>
		public void Empty()
		{
			lock(_itemSync)
			{
				if (Items != null)
				{
					foreach(Pair<IWorkQueueItem, EventWaitHandle> pending in Items)
					{
						if (pending.Second != null)
							pending.Second.Set();
					}
					Items.Clear();
					Count = 0;
				}
			}
		}

		/// <summary>
		/// Count drops when an item is dequeued, not when it finishes, so this can return while the
		/// last item is still running. Called from a queued item while others are pending, it spins
		/// until another thread calls RemoveItems or Empty.
		/// </summary>
		public void WaitUntilEmpty()
		{
			while (!IsEmpty)
				Thread.Sleep(0);
		}
		
		private Queue<Pair<IWorkQueueItem, EventWaitHandle>> Items
		{
			get;
			set;
		}

        private bool StartQueue()
        {
			// Enabled is read outside the lock, while CanStartQueue and Count are checked under
			// it, so two racing callers cannot both schedule a worker.
			if(!Enabled)
				return false;

			bool result = false;
			lock(_itemSync)
			{
				if(!CanStartQueue)
					return false;

				if(Count == 0)
					return false;

				CanStartQueue = false;
				result = ThreadPool.QueueUserWorkItem(new WaitCallback((state) =>
				{
					ProcessQueue();
				}));

				// If the pool refuses the work item, the flag is restored so a later Enqueue can
				// try again.
				if(!result)
					CanStartQueue = true;
			}
			return result;
        }
		
		private void ProcessQueue()
		{
			_queueThread = Thread.CurrentThread;
			
			Pair<IWorkQueueItem, EventWaitHandle> item = null;
			bool finished = false;
			
			while (!finished)
			{
				try
				{
					lock (_itemSync)
					{
						// The item is taken under the lock but invoked outside it, so a callback
						// can enqueue more work without blocking on _itemSync.
						if (Items.Count > 0)
						{
							item = Items.Dequeue();
							Count--;
						}
					}
					
					if (item != null)
					{
						try
						{
							item.First.Invoke();
						}
						finally
						{
							// This runs even when the invoker throws, so a waiter is still
							// released; the exception then reaches the outer catch, is logged, and
							// the loop moves on to the next item.
							if (item.Second != null)
								item.Second.Set();
							
							item = null;
						}
					}
					
					lock(_itemSync)
					{
						// The emptiness check and the restore of CanStartQueue share one lock, so
						// an item enqueued before this point is drained by this loop, and one
						// enqueued after it starts a new worker.
						finished = (Items.Count == 0);
						if (finished)
						{
							_queueThread = null;
							CanStartQueue = true;
						}
					}
				}
				catch (Exception ex)
				{
					Log.Instance<WorkQueue>(this).Error(ex.Message, ex);

					// A requested thread abort ends the loop; any other exception leaves it
					// draining.
					if(Thread.CurrentThread.ThreadState == ThreadState.AbortRequested)
						finished = true;
				}
			}
		}

		internal sealed class WorkQueueItem : IWorkQueueItem
		{
			public WorkQueueItem(Action handler)
			{
				Handler = handler;
			}

            public void Invoke()
			{
				Handler();
            }

            private Action Handler
			{
				get;
				set;
			}
		}
		
        /// <summary>
        /// Stores the argument with the handler so it is passed when the worker invokes the item,
        /// not when the item is enqueued.
        /// </summary>
        internal sealed class WorkQueueItem<paramType> : IWorkQueueItem<paramType>, IWorkQueueItem
        {
			public WorkQueueItem(ProtectedEventHandler<paramType> handler, paramType param)
			{
				Handler = handler;
				Param = param;
			}

            public void Invoke()
			{
				Handler(Param);
            }

            private ProtectedEventHandler<paramType> Handler
			{
				get;
				set;
			}
			
			private paramType Param
			{
				get;
				set;
			}
        }


        internal sealed class WorkQueueItem<param1Type, param2Type> : IWorkQueueItem<param1Type, param2Type>, IWorkQueueItem
        {
			public WorkQueueItem(ProtectedEventHandler<param1Type, param2Type> handler, param1Type param1, param2Type param2)
			{
				Handler = handler;
				Param1 = param1;
				Param2 = param2;
			}

			public void Invoke()
			{
				Handler(Param1, Param2);
            }

			private ProtectedEventHandler<param1Type, param2Type> Handler
			{
				get;
				set;
			}

			private param1Type Param1
			{
				get;
				set;
			}

			private param2Type Param2
			{
				get;
				set;
			}
			
			
        }

		public interface IWorkQueueItem
        {
            void Invoke();
        }
    }
}
