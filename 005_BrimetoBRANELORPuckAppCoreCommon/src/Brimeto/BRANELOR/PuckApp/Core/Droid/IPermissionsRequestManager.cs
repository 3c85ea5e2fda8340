/*
 * Issues runtime permission requests under a caller-chosen request code and exposes
 * RequestCompleted, which carries the request, the permission names and their grant results, so
 * each subscriber can filter by code.
 */
using Android.Content.PM;
using Brimeto.PacificBay.Core;

namespace Brimeto.BRANELOR.PuckApp.Core.Droid
{
    public interface IPermissionsRequestManager
    {
        // **********************************************************************
        // Events
        
        event PacificBay.Core.ProtectedEventHandler<IPermissionsRequest, string[], Permission[]> RequestCompleted;

        // **********************************************************************
        // Methods

        IPermissionsRequest RequestPermissions(string[] permissions, int requestCode, string rationale);

        /// <summary>
        /// Takes the same three values Android hands to an activity's permission result callback.
        /// </summary>
        void OnRequestPermissionsResults(int requestCode, string[] permissions, Permission[] grantResults);
    }
}
