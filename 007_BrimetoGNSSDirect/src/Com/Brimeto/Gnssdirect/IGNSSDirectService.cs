/*
 * Binder contract for a remote service that reports its endpoint URI and handles files by folder
 * and by handle.
 */
using System;

using Android.Runtime;

namespace Com.Brimeto.Gnssdirect
{
    public interface IGNSSDirectService : global::Android.OS.IInterface, global::Android.Runtime.IJavaObject, IDisposable
    {
        string GetServiceUri();

        /// <summary>
        /// The locator calls this first and falls back to GetServiceUri when it returns null or
        /// empty.
        /// </summary>
        string GetServiceUriV6();

        int GetFileCount(string folder);

        global::Android.Runtime.JavaList GetFiles(string folder);

        int OpenFile(string folder, string name);

        byte[] ReadFile(int handle, int count);

        void CloseFile(int handle);

        bool DeleteFile(string folder, string name);
    }
}
