using System;
using System.Collections.Generic;
using System.Threading;
using Brimeto.PacificBay.Core;

namespace Brimeto.BRANELOR.PuckApp.Core.Droid
{
    /// <summary>
    /// Androids version of a permission request
    /// </summary>
    public class PermissionsRequest : IPermissionsRequest, IDisposable
    {
        /// <summary>
        /// List of all the permission that will be asking for
        /// </summary>
        public string[] Permissions { get; private set; }
        /// <summary>
        /// The unique request code that will be used to reference when the permission are needed
        /// </summary>
        public int RequestCode { get; private set; }
        /// <summary>
        /// The optional rational to why these permission are being requested
        /// </summary>
        public string Rationale { get; private set; }
        /// <summary>
        /// Event used to let the calling thread know that the permission were accepted. It will only be signaled when
        /// all the required permissions are granted.
        /// </summary>
        private EventWaitHandle WaitEvent { get; set; }

        public PermissionsRequest(string[] permissions, int requestCode, string rationale)
        {
            Permissions = permissions;
            RequestCode = requestCode;
            Rationale = rationale;
            // Manual reset so that, once set, every current and later waiter is released, not just
            // one.
            WaitEvent = new ManualResetEvent(false);
        }

        public void Complete()
        {
            // Does nothing after Dispose has cleared the handle.
            WaitEvent?.Set();
        }

        public bool Wait()
        {
            // Blocks with no time limit until Complete is called; after Dispose it returns true at
            // once.
            return WaitEvent?.WaitOne() ?? true;
        }

        public bool Wait(int timeoutMS)
        {
            return WaitEvent?.WaitOne(timeoutMS) ?? true;
        }

        #region IDispose Support
        public void Dispose()
        {
            // Clears the handle so later calls to Complete and Wait become no-ops.
            WaitEvent = Helpers.Dispose(WaitEvent);
        }
        #endregion
    }
}
