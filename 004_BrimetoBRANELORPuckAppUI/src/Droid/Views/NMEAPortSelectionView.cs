/*
 * Hosts the NMEA port selection screen as an Android activity bound to NMEAPortSelectionViewModel,
 * with the NMEA settings screen as its up-navigation target. OnCreate inflates the layout and
 * installs the toolbar, and OnPostCreate copies the view model title into the action bar. OnStart
 * and OnStop attach and detach a PropertyChanged handler, so the activity reacts only while
 * started. On success the activity closes and shows the success message; on denial it stays open
 * and shows the denial message. In both cases the NMEAConfigurator resolved from the MvvmCross
 * container has its apply state reset.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Widget;
using MvvmCross;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.ViewModels;
using System.ComponentModel;
using Brimeto.Logging;
using Brimeto.BRANELOR.PuckApp.Core.Common.NMEA;
using Brimeto.BRANELOR.PuckApp.UI.Common.ViewModels;
using Brimeto.BRANELOR.PuckApp.UI.Droid.MvxDroidAdaptation;

namespace Brimeto.BRANELOR.PuckApp.UI.Droid.Views
{
    [MvxViewFor(typeof(NMEAPortSelectionViewModel))]
    [Activity]
    public class NMEAPortSelectionView : PuckActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.view_nmea_port_selection);

            Toolbar toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);

            if (toolbar != null)
            {
                SetSupportActionBar(toolbar);
            }
            // Checked apart from the toolbar test, so the up arrow is enabled whenever an action
            // bar exists, whether or not it came from this toolbar.
            if (SupportActionBar != null)
            {
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            }
        }

        protected override void OnPostCreate(Bundle savedInstanceState)
        {
            base.OnPostCreate(savedInstanceState);
            if (SupportActionBar != null)
            {
                // Done after creation has completed; the cast requires the bound view model to
                // derive from MvxViewModelEx.
                SupportActionBar.Title = ((MvxViewModelEx)ViewModel).Title;
            }
        }

        protected override void OnStart()
        {
            base.OnStart();

            Model.PropertyChanged += OnModelPropertyChanged;
        }

        protected override void OnStop()
        {
            base.OnStop();

            Model.PropertyChanged -= OnModelPropertyChanged;
        }

        void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "ShowSuccess":
                    // Only a change to true acts; a change back to false falls through to the
                    // break.
                    if (Model.ShowSuccess)
                    {
                        Finish();
                        Toast.MakeText(this, Model.SuccessMessage, ToastLength.Long).Show();
                        Mvx.Resolve<NMEAConfigurator>().ResetApplyState();
                    }
                    break;

                case "ShowDenied":
                    // Unlike success, a denial leaves the activity open so the user can pick
                    // again.
                    if (Model.ShowDenied)
                    {
                        Toast.MakeText(this, Model.DeniedMessage, ToastLength.Long).Show();
                        Mvx.Resolve<NMEAConfigurator>().ResetApplyState();
                    }
                    break;

                default:
                    break;
            }
        }

        NMEAPortSelectionViewModel Model => (NMEAPortSelectionViewModel)ViewModel;

        protected override MvxViewModelRequest UpTarget => new MvxViewModelRequest<NMEASettingsViewModel>();
    }
}
