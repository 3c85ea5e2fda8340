/*
 * State that requests coarse and fine location permissions, blocks until the request completes,
 * then moves to the GNSS Direct service check when _permissionsGranted is set, or straight to
 * initializing when it is not. The completion handler filters by request code, unsubscribes
 * itself, raises the permission-checked callback and releases the wait.
 */
using Android;
using Android.Content.PM;
using TinyIoC;
using Brimeto.BRANELOR.PuckApp.Core.Common.Settings;
using Brimeto.BRANELOR.PuckApp.Core.Droid;
using Brimeto.Logging;
using Vernacular;

namespace Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity.State
{
    public class LocationServicesPermissionsCheckState : ReceiverWorkflowManagerStateBase, IStateEnterable
    {
        #region ---------- Private Class Variables ----------

        /// <summary>
        /// Request code that lets OnRequestCompleted pick out this state's completion among other
        /// permission requests.
        /// </summary>
        private const int LOCATION_SERVICES_PERMISSION_REQUEST = 679;
        private readonly System.Action _raisePermissionChecked;
        private IAppSettingsManager _settingsManager;

        /// <summary>
        /// Kept across entries of this instance, so the first-run branch applies at most once per
        /// instance.
        /// </summary>
        private bool _alreadyPerformedFirstRun;
        private bool _permissionsGranted;

        #endregion

        #region ---------- Constructors ----------

        public LocationServicesPermissionsCheckState(System.Action raisePermissionChecked, IAppSettingsManager settingsManager)
        {
            _raisePermissionChecked = raisePermissionChecked;
            _settingsManager = settingsManager;
        }

        #endregion

        /// <summary>
        /// The handler is subscribed before the request is issued, and the state then blocks until
        /// the handler calls CompleteOperation.
        /// </summary>
        public void Entered()
        {
            var rationale = Catalog.GetString("[product_name] requires access to your location.", "Message shown to user to justify location permission request.");
            // Reset on each entry; only the first-run branch in OnRequestCompleted sets it.
            _permissionsGranted = false;

            var permissionRequestManager = TinyIoCContainer.Current.Resolve<IPermissionsRequestManager>();
            permissionRequestManager.RequestCompleted += OnRequestCompleted;
            permissionRequestManager.RequestPermissions(
                new[] { Manifest.Permission.AccessCoarseLocation, Manifest.Permission.AccessFineLocation }, LOCATION_SERVICES_PERMISSION_REQUEST, rationale);


            Context.WaitForOperationCompletion();
            if (_permissionsGranted)
            {
                Context.ChangeTo<GNSSDirectServiceCheckState>();
            }
            else
            {
                Context.ChangeTo<InitializingManagerState>();
            }
        }

        /// <summary>
        /// Completions with another request code return early and leave the subscription in place.
        /// </summary>
        private void OnRequestCompleted(IPermissionsRequest request, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
            if (!request.RequestCode.Equals(LOCATION_SERVICES_PERMISSION_REQUEST))
            {
                return;
            }

            // Unsubscribes so that the next entry, which subscribes again, does not end up with
            // two handlers.
            TinyIoCContainer.Current.Resolve<IPermissionsRequestManager>().RequestCompleted -= OnRequestCompleted;

            _raisePermissionChecked();

            // ALM #81445 - Initiate new permissions related hack --> Assume that Location Services permissions are granted on first run application
            if (_settingsManager.AppSettings.FirstRun && !_alreadyPerformedFirstRun)
            {
                _alreadyPerformedFirstRun = true;
                _permissionsGranted = true;
            }

            // Releases the wait in Entered, which then reads _permissionsGranted.
            Context.CompleteOperation();
        }
    }
}
