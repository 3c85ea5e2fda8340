/*
 * Launcher activity that shows the splash layout while MvvmCross starts up; NoHistory keeps it off
 * the back stack once it is left.
 */
using Android.App;
using Android.Content.PM;

using MvvmCross.Platforms.Android.Views;
using Brimeto.BRANELOR.PuckApp.UI.Droid;

namespace Brimeto.BRANELOR.PuckApp.UI.Droid.Views
{
    [Activity(Label = "GNSS Status", MainLauncher = true, Icon = "@drawable/ic_icon", Theme = "@style/Theme.Splash", NoHistory = true)]
    public class SplashScreen : MvxSplashScreenActivity
    {
        public SplashScreen()
            : base(Resource.Layout.splash)
        { }
    }
}
