/*
 * Android activity for DeveloperModeViewModel. It inflates its layout, installs the toolbar as the
 * action bar with an up arrow, and takes the title from the view model. It also listens to
 * view-model property changes between OnStart and OnStop, and its up navigation targets
 * AboutViewModel.
 */
using Android.OS;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using System.ComponentModel;
using Brimeto.BRANELOR.PuckApp.UI.Common.ViewModels;
using Brimeto.BRANELOR.PuckApp.UI.Droid.MvxDroidAdaptation;
using Android.Support.V4.App;
using MvvmCross.ViewModels;
using Android.Support.V7.App;
using Android.Support.V7.Widget;

namespace Brimeto.BRANELOR.PuckApp.UI.Droid.Views
{
    [MvxViewFor(typeof(DeveloperModeViewModel))]
    [Android.App.Activity]
    public class DeveloperModeView : PuckActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.developer_mode_layout);
            var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.developer_mode_toolbar);
            // A missing toolbar in the layout is tolerated; the action bar then comes from the
            // theme, if it has one.
            if (toolbar != null)
            {
                SetSupportActionBar(toolbar);
            }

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
                // This is done in OnPostCreate, after the base setup. The cast requires the view
                // model to derive from MvxViewModelEx.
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
            // The handler is unhooked in OnStop to pair with OnStart, so the view model holds no
            // handler on this activity while it is stopped.
            Model.PropertyChanged -= OnModelPropertyChanged;
        }

        private void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                default:
                    break;
            }
        }

        private DeveloperModeViewModel Model
        {
            get { return (DeveloperModeViewModel)ViewModel; }
        }

        protected override MvxViewModelRequest UpTarget
        {
            get { return new MvxViewModelRequest<AboutViewModel>(); }
        }
    }
}
