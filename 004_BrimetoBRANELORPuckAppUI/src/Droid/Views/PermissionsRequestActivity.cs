/*
 * Runs an Android runtime permission request for other code, as a transparent, non-exported
 * activity started through the declared intent action. The request code, the permission names and
 * a rationale text key arrive as intent extras. When every permission is already granted, the
 * result is forwarded at once. Otherwise the system dialog is shown, preceded by an indefinite
 * snackbar with the translated rationale when Android says a rationale should be shown. Results go
 * to the IPermissionsRequestManager resolved from TinyIoC, and every finish sets Result.Ok, so
 * callers learn the outcome from the manager rather than from the activity result.
 */
using System;
using System.Collections.Generic;
using Android;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Brimeto.Logging;
using Brimeto.BRANELOR.PuckApp.UI.Droid;

namespace Brimeto.BRANELOR.PuckApp.UI.Droid.Views
{
    [Activity(
        Icon = "@drawable/ic_icon",
        Theme = "@style/Theme.Transparent",
        Exported = false)]
    [IntentFilter(
        new[] { "com.brimeto.gnssstatus.permissionsrequest" },
        Categories = new[] { "android.intent.category.DEFAULT" })]
    public class PermissionsRequestActivity : Activity
    {
        int RequestCode { get; set; }

        string[] Permissions { get; set; }

        string Rationale { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.view_permissionsrequest);

            try
            {
                // -1 is the fallback when the extra is absent.
                RequestCode = Intent.GetIntExtra("requestcode", -1);
                Permissions = Intent.GetStringArrayExtra("permissions");
                Rationale = Intent.GetStringExtra("rationale");
            }
            catch (Exception exception)
            {
                Log.Instance(this).Error(exception.Message, exception);
                // A failure to read the extras closes the activity without requesting anything and
                // without informing the manager.
                SetResult(Result.Ok);
                Finish();

                return;
            }

            // A missing or empty permission list ends the same way, with nothing forwarded to the
            // manager.
            if (Permissions == null || Permissions.Length == 0)
            {
                Log.Instance(this).Error("No Permissions found.");
                SetResult(Result.Ok);
                Finish();

                return;
            }

            List<string> permissionsToRequest = null;
            bool showRationale = false;
            List<Permission> grantedPermissions = null;
            // Splits the permissions into granted ones, recorded only as Permission.Granted
            // entries, and ones still to request; the rationale flag becomes true if any ungranted
            // permission needs one, and is not checked again after that.
            foreach (string permission in Permissions)
            {
                if (CheckSelfPermission(permission) == Permission.Granted)
                {
                    if (grantedPermissions == null)
                    {
                        grantedPermissions = new List<Permission>();
                    }
                    grantedPermissions.Add(Permission.Granted);
                    continue;
                }

                if (permissionsToRequest == null)
                {
                    permissionsToRequest = new List<string>();
                }

                permissionsToRequest.Add(permission);

                if (!showRationale)
                {
                    showRationale = ShouldShowRequestPermissionRationale(permission);
                }
            }

            if (permissionsToRequest == null || permissionsToRequest.Count == 0)
            {
                // Every permission is granted here and the array is non-empty, so
                // grantedPermissions holds one Granted entry for each permission, in Permissions
                // order.
                OnRequestPermissionsResult(RequestCode, Permissions, grantedPermissions.ToArray());
                return;
            }

            if (!showRationale)
            {
                // The system answers through OnRequestPermissionsResult with the same RequestCode.
                RequestPermissions(Permissions, RequestCode);
                return;
            }

            // The rationale extra is a catalog key translated through Vernacular; the snackbar
            // stays until OK is tapped, and OK starts the system request.
            Snackbar snackbar = Snackbar.Make(FindViewById(Resource.Id.layout_main), Vernacular.Catalog.GetString(Rationale), Snackbar.LengthIndefinite);
            snackbar.SetAction(
                "OK",
                _ => RequestPermissions(Permissions, RequestCode));
            snackbar.Show();
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // Forwards the code, names and results unchanged; the manager matches them to the
            // waiting caller by request code.
            TinyIoC.TinyIoCContainer.Current.Resolve<Core.Droid.IPermissionsRequestManager>().OnRequestPermissionsResults(requestCode, permissions, grantResults);
            SetResult(Result.Ok);
            Finish();
        }

        public override void OnBackPressed()
        {
            // Back does not close the activity; it asks for the permissions again, so backing out
            // does not skip the request.
            RequestPermissions(Permissions, RequestCode);
        }
    }
}
