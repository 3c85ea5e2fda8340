/*
 * A translucent, non-exported activity, started through the version-check intent action, asks the
 * user whether to install or update a required service package from the Google Play Store. The
 * "installedServiceVersionCode" extra selects the message, with -1 meaning not installed. "No"
 * finishes with Canceled. "Yes" opens the store listing and finishes at once without setting a
 * result, so the caller receives the default canceled result and must check the installed package
 * itself.
 */
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Vernacular;

namespace Brimeto.BRANELOR.PuckApp.UI.Droid.Views
{
    [Activity(Theme = "@android:style/Theme.Translucent.NoTitleBar", Icon = "@drawable/ic_icon", Exported = false)]
    [IntentFilter(new[] {"com.brimeto.gnssstatus.gnssdirectversioncheck" }, Categories = new[] { "android.intent.category.DEFAULT" })]
    public class GNSSDirectVersionCheckActivity : Activity
    {
        private const int INSTALL_GNSS_DIRECT_SERVICE = 989;
        private const int EXTERNAL_STORAGE_PERMISSION_REQUEST = 678;
        private const string _gnssDirectPackageName = "com.brimeto.gnssdirect";

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // A missing extra also yields -1 and shows the install wording.
            int installedVersion = this.Intent.GetIntExtra("installedServiceVersionCode", -1);

            var alert = new Android.App.AlertDialog.Builder(this, Android.Resource.Style.ThemeDeviceDefaultLightDialog);
            alert.SetTitle(Catalog.GetString("Required Component"));
            alert.SetPositiveButton(Catalog.GetString("Yes"), OnAllowButtonClicked);
            alert.SetNegativeButton(Catalog.GetString("No"), OnDenyButtonClicked);
            
            if (installedVersion == -1)
            {
                alert.SetMessage(Catalog.GetString("GNSS Direct is required to connect to receivers. " + 
                                                     "Would you like to install this from the Google Play Store now?"));

            }
            else
            {
                alert.SetMessage(Catalog.GetString("The installed version of GNSS Direct is out of date and must be updated. " + 
                                                     "Would you like to update this from the Google Play Store now?"));
            }

            var dialog = alert.Create();
            // Taps outside the dialog don't dismiss it, so a result is normally set through one of
            // the two buttons.
            dialog.SetCanceledOnTouchOutside(false);
            dialog.Show();
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Android.Content.Intent data)
        {
            if (requestCode == INSTALL_GNSS_DIRECT_SERVICE)
            {
                SignalResult(resultCode);
            }
        }

        private void OnDenyButtonClicked(object sender, System.EventArgs args)
        {
            // The caller treats Canceled by checking the installed version again, not by
            // abandoning at once.
            SignalResult(Result.Canceled); // signify alert no has been clicked
        }

        private void OnAllowButtonClicked(object sender, System.EventArgs args)
        {
            InstallGNSSDirectFromPlayStore();
        }

        private void InstallGNSSDirectFromPlayStore()
        {

            StartActivity(new Android.Content.Intent(Android.Content.Intent.ActionView, Android.Net.Uri.Parse($"market://details?id={_gnssDirectPackageName}")));
            Finish();
        }

        private void SignalResult(Result result)
        {
            SetResult(result);
            Finish();
        }
    }
}
