/*
 * Wraps a named operating-system event so separate code can signal and wait on it by name; when
 * creation leaves the handle zero, Set and Reset do nothing and Wait returns false.
 */
using System;

namespace Brimeto.GNSSDirect.Internal.Activation
    
{
    internal class NamedEvent
    {
        /// <summary>
        /// Defaults to auto-reset, so each successful wait clears the signal again.
        /// </summary>
        public NamedEvent(string eventName) : this(eventName, false)
        {

        }

        IntPtr _handle = IntPtr.Zero;
        IntPtr _attributes = IntPtr.Zero;

        public NamedEvent(string eventName, bool manualReset)
        {
            // The event is created unsignaled.
            _handle = Native.CreateEvent(_attributes, manualReset, false, eventName);
        }

        public bool Wait(uint timeoutInSecs)
        {
            if (_handle == IntPtr.Zero){
                return false;
            }

            // Seconds become milliseconds (5 gives 5000); a timeout or failure returns false.
            if (Native.WaitForSingleObject(_handle, (int)timeoutInSecs * 1000) != Native.WAIT_OBJECT_0)
            {
                return false;
            }
            return true;
        }

        public void Set()
        {
            if (_handle == IntPtr.Zero)
            {
                return;
            }

            Native.SetEvent(_handle);
        }

        public void Reset()
        {
            if (_handle == System.IntPtr.Zero)
            {
                return;
            }

            Native.ResetEvent(_handle);
        }
    }
}
