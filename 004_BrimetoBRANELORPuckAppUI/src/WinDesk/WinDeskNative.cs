/*
 * Declares kernel32 imports for event objects, waits and closing handles, plus constants used with
 * their results.
 */
namespace Brimeto.BRANELOR.PuckApp.UI.WinDesk
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The windows native interfaces.
    /// </summary>
    public static class WinDeskNative
    {
        /// <summary>
        /// Passed as the wait time, it makes WaitForSingleObject wait with no time limit.
        /// </summary>
        public const UInt32 INFINITE = 0xFFFFFFFF;

        public const UInt32 ERROR_SUCCESS = 0;

        /// <summary>
        /// The Win32 code GetLastError reports when CreateEvent opened an event of that name that
        /// already existed.
        /// </summary>
        public const UInt32 ERROR_ALREADY_EXISTS = 183;

        [DllImport("kernel32.dll", SetLastError = false)]
        public static extern IntPtr CreateEvent(IntPtr lpEventAttributes, bool bManualReset, bool bInitialState, string lpName);

        [DllImport("kernel32.dll", SetLastError=false)]
        public static extern bool SetEvent(IntPtr hEvent);

        [DllImport("kernel32.dll", SetLastError = false)]
        public static extern bool ResetEvent(IntPtr hEvent);

        /// <summary>
        /// Returns zero when the object is signalled before the wait time runs out.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = false)]
        public static extern UInt32 WaitForSingleObject(IntPtr hHandle, UInt32 wait);

        /// <summary>
        /// Private, so only this class can call it; count gives how many entries of handles are
        /// used.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern int WaitForMultipleObjects(UInt32 count, IntPtr[] handles, bool waitAll, uint milliseconds);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern int CloseHandle(IntPtr hObject);

        [DllImport("kernel32.dll", SetLastError = false)]
        public static extern UInt32 GetLastError();
    }
}
