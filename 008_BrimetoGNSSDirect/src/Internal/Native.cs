using System;
using System.Text;
using System.Runtime.InteropServices;

namespace Brimeto.GNSSDirect.Internal
{
    /// <summary>
    /// Interop calls to Windows exposed Native objects.
    /// </summary>
    internal static class Native
    {
        // DLLImport = When you package your DllImports, you need to ensure that the name is the same case as the DLL file.
        [DllImport("kernel32.dll", EntryPoint = "CreateEvent")]
        public static extern IntPtr CreateEvent(IntPtr lpEventAttributes, bool bManualReset, bool bInitialState, string lpName);

        [DllImport("kernel32.dll", EntryPoint = "SetEvent")]
        public static extern bool SetEvent(IntPtr hEvent);

        [DllImport("kernel32.dll", EntryPoint = "ResetEvent")]
        public static extern bool ResetEvent(IntPtr hEvent);

        [DllImport("kernel32.dll", EntryPoint = "WaitForSingleObject")]
        public static extern UInt32 WaitForSingleObject(IntPtr hHandle, Int32 wait);

        // WaitForSingleObject result when the object is signaled.
        public const UInt32 WAIT_OBJECT_0 = 0x00000000;

        // https://docs.microsoft.com/en-us/windows/win32/api/synchapi/nf-synchapi-createmutexa
        [DllImport("kernel32.dll", EntryPoint = "CreateMutex", SetLastError = true)]
        public static extern IntPtr CreateMutex(IntPtr lpMutexAttributes, bool InitialOwner, string MutexName);

        [DllImport("kernel32.dll", EntryPoint = "ReleaseMutex", SetLastError = true)]
        public static extern bool ReleaseMutex(IntPtr hMutex);

        [DllImport("Shell32.dll", EntryPoint = "SHGetSpecialFolderPath")]
        public static extern int SHGetSpecialFolderPath(IntPtr hwndOwner, StringBuilder lpszPath, int nFolder, bool fCreate);

        [DllImport("kernel32.dll", SetLastError = true)]
        static internal extern int CloseHandle(IntPtr hObject);

        #region Supporting Constants
        internal static class NativeConstants
        {
            // Windows System Error Codes
            public const long ERROR_ALREADY_EXISTS = 183L;
        }
        #endregion

        /// <summary>
        /// Gets a named mutex handle that can be used to see if already created.
        /// </summary>
        /// <param name="initiallyOwned">True to show is already owned, false otherwise.</param>
        /// <param name="name">UUID named for the mutex.</param>
        /// <param name="createdNew">True if this is a new mutex that caller can use or false if should not use.</param>
        /// <returns>IntPtr to the mutex object.</returns>
        public static IntPtr GetNamedMutex(bool initiallyOwned, string name, out bool createdNew)
        {
            // https://msdn.microsoft.com/en-us/library/windows/desktop/ms682411(v=vs.85).aspx
            IntPtr hMutex = CreateMutex(IntPtr.Zero, initiallyOwned, name);
            // Must be read right after CreateMutex, because another interop call could overwrite
            // the last error.
            Int64 lastError = Marshal.GetLastWin32Error();

            //On Windows Vista and later, 
            //  The client can wait on a named mutex object by specifying a handle with the SYNCHRONIZE access right. 
            // https://msdn.microsoft.com/en-us/library/windows/desktop/ms682411(v=vs.85).aspx
            createdNew = (lastError != NativeConstants.ERROR_ALREADY_EXISTS);

            return hMutex;
        }

        /// <summary>
        /// Releases the named mutex.
        /// </summary>
        /// <param name="mutexHandle">Known mutex that was aquired by the caller.</param>
        public static void ReleaseNamedMutex(IntPtr mutexHandle)
        {
            // A zero handle is ignored, so a failed CreateMutex result can be passed here
            // directly.
            if (mutexHandle == IntPtr.Zero) { return; }
            ReleaseMutex(mutexHandle);
            // The handle is closed after release and must not be used again.
            CloseHandle(mutexHandle);
        }
    }
}
