/*
 * Displays an NTRIP server table in an activity with pull-to-refresh, bound to
 * NTRIPServerTableViewModel. OnCreate finds the list and the swipe-refresh layout and wires the
 * refresh gesture to the view model's RefreshServerTableData command. While the activity is
 * started, a scroll handler keeps the gesture enabled only when the list is at its top. A
 * PropertyChanged handler mirrors RequestUnderway onto the refresh spinner and returns to the
 * configuration screen when the view model asks. Pressing back calls GoBackToConfig, and
 * navigating up goes to the CorrectionsViewModel screen.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using MvvmCross.Droid.Support.V7.AppCompat;
using MvvmCross.ViewModels;
using System.ComponentModel;
using Brimeto.Logging;
using Brimeto.BRANELOR.PuckApp.UI.Common.ViewModels;
using Brimeto.BRANELOR.PuckApp.UI.Droid.MvxDroidAdaptation;

namespace Brimeto.BRANELOR.PuckApp.UI.Droid.Views
{
    [MvxViewFor(typeof(NTRIPServerTableViewModel))]
    [Activity(Exported = false)]
    public class NTRIPTableView : PuckActivity
    {
        BrimetoSwipeRefreshLayout _refreshLayout;
        ListView _ntripTableEntries;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.view_ntripTable);

            Toolbar toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);

            if (toolbar != null)
            {
                SetSupportActionBar(toolbar);
            }

            if (SupportActionBar != null)
            {
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            }

            _ntripTableEntries = FindViewById<ListView>(Resource.Id.ntripTableEntries);

            _refreshLayout = FindViewById<BrimetoSwipeRefreshLayout>(Resource.Id.refresh);
            // The spinner cycles through these four colors while refreshing.
            _refreshLayout.SetColorSchemeResources(Resource.Color.orange,
                                                   Resource.Color.blue,
                                                   Resource.Color.green,
                                                   Resource.Color.greyish);

            _refreshLayout.Refresh += (sender, eventArgs) => 
            {
                // A refresh is requested only while the list is visible; otherwise the gesture
                // starts no request.
                if (_ntripTableEntries != null && _ntripTableEntries.Visibility == ViewStates.Visible)
                {
                    Model.RefreshServerTableData.Execute();
                }
            };
        }

        protected override void OnPostCreate(Bundle savedInstanceState)
        {
            base.OnPostCreate(savedInstanceState);
            if (SupportActionBar != null)
            {
                SupportActionBar.Title = ((MvxViewModelEx)ViewModel).Title;
            }
        }

        void OnNtripListScrolled(object sender, AbsListView.ScrollEventArgs e)
        {
            // The first child's Top is 0 when the list is scrolled fully up and negative when its
            // top row is partly scrolled off; an empty or missing list counts as 0.
            int topRowVerticalPosition =
            (_ntripTableEntries == null || _ntripTableEntries.ChildCount == 0) ?
                    0 : _ntripTableEntries.GetChildAt(0).Top;

            // Example: FirstVisibleItem 0 with Top -12 disables refresh, so a downward swipe
            // scrolls the list back up instead; FirstVisibleItem 0 with Top 0 enables it.
            _refreshLayout.Enabled = (e.FirstVisibleItem == 0) && (topRowVerticalPosition >= 0);
        }

        protected override void OnStart()
        {
            Model.PropertyChanged += OnViewModelPropertyChanged;
            // This scroll handler is what limits pull-to-refresh to the top of the list. It is
            // subscribed on every start because OnStop removes it.
            _ntripTableEntries.Scroll += OnNtripListScrolled;
            base.OnStart();
        }

        protected override void OnStop()
        {
            base.OnStop();

            // Guarded because the list lookup in OnCreate can return null.
            if (_ntripTableEntries != null)
            {
                _ntripTableEntries.Scroll -= OnNtripListScrolled;
            }

            Model.PropertyChanged -= OnViewModelPropertyChanged;
        }

        void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "RequestUnderway")
            {
                var _ = Log.Instance(this);
                _.DebugFormat("Model.RequestUnderway is {0}", Model.RequestUnderway);
                // Keeps the spinner in step with the request, so it stops once the view model
                // reports the request finished.
                _refreshLayout.Refreshing = Model.RequestUnderway;
            }

            // Acts only when the flag has turned true, not when it is cleared.
            if (e.PropertyName == "MustReturnToPreviousScreen" && Model.MustReturnToPreviousScreen)
            {
                Model.GoBackToConfig();
            }
        }

        protected override MvxViewModelRequest UpTarget => new MvxViewModelRequest<CorrectionsViewModel>();

        public override void OnBackPressed()
        {
            base.OnBackPressed();
            // Back both runs the default back handling and tells the view model to return to
            // configuration.
            Model.GoBackToConfig();
        }

        NTRIPServerTableViewModel Model => (NTRIPServerTableViewModel)ViewModel;
    }
}
