using System;
using System.Threading;

namespace Brimeto.PacificBay.Core
{
	/// <summary>
	/// Serialises Set, Reset, Close and WaitOne's handle lookup on one lock and swallows every exception, so a
	/// closed or disposed handle never throws to callers.
	/// </summary>
	public class LockedWaitHandle : IDisposable
	{
		private EventWaitHandle _eventHandle;
		private object _eventLock = new object();

		public LockedWaitHandle(EventWaitHandle eventHandle)
		{
			_eventHandle = eventHandle;
		}

		public void Set()
		{
			try
			{
				lock(_eventLock)
				{
					if(_eventHandle != null)
						_eventHandle.Set();
				}
			}
			catch(Exception)
			{
			}
		}

		public void Reset()
		{
			try
			{
				lock(_eventLock)
				{
					if(_eventHandle != null)
						_eventHandle.Reset();
				}
			}
			catch(Exception)
			{
			}
		}

		public bool WaitOne()
		{
			return WaitOne(-1, false);
		}
		
		public bool WaitOne(int milliseconds)
		{
			return WaitOne(milliseconds, false);
		}

		public bool WaitOne(TimeSpan timespan)
		{
			// Casting to int truncates fractions; a span over about 24.8 days overflows the int
			// range.
			return WaitOne((int)timespan.TotalMilliseconds, false);
		}

		public bool WaitOne(TimeSpan timespan, bool exitContext)
		{
			return WaitOne((int)timespan.TotalMilliseconds, exitContext);
		}
		
		public bool WaitOne(int milliseconds, bool exitContext)
		{
			try
			{
				// The handle is read inside the lock and the wait runs outside it, so Set from
				// another thread can release a waiter on this wrapper.
				EventWaitHandle eventHandle;
				lock(_eventLock)
				{
					eventHandle = _eventHandle;
				}
				if(eventHandle != null)
					return eventHandle.WaitOne(milliseconds, exitContext);
			}
			catch(Exception)
			{
			}
			// Reached after Close or an exception, reporting true as if signalled, so callers
			// cannot tell a closed handle from a real signal.
			return true;
		}

		public void Close()
		{
			try
			{
				lock(_eventLock)
				{
					EventWaitHandle eventHandle = _eventHandle;
					_eventHandle = null;
			
					if(eventHandle != null)
					{
						eventHandle.Close();
						eventHandle = null;
					}
				}
			}
			catch(Exception)
			{
			}
		}

		public void Dispose()
		{
			// Dispose of the managed and unmanaged resources
			Dispose(true);
			
			// Tell the garbage collector that we have done the cleanup and 
			//   there is no need for the finalizer to run
			GC.SuppressFinalize(this);
		}
		
		private void Dispose(bool disposing)
		{
			// If disposing comes in as false, we are in the finalizer and 
			//   the managed resources have already been destroyed.
			if(disposing)
			{
				try
				{
					lock(_eventLock)
					{
						EventWaitHandle eventHandle = _eventHandle;
						_eventHandle = null;
						
						if(eventHandle != null)
						{
							eventHandle.Close();
							eventHandle = null;
						}
					}
				}
				catch(Exception)
				{
				}
			}
		}
	}
}
