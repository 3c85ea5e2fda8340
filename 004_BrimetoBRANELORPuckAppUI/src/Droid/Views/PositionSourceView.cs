/*
 * Presents the position source screen as a fragment bound to PositionSourceViewModel, listing
 * recent connections and discovered devices inside a scroll container. OnCreateView loads a view
 * model if none was attached, inflates the bound layout, shades the title's parent and sizes the
 * recent-connection list to fit its items. Between OnResume and OnPause the fragment listens to
 * the view model. A change to IsDiscovering spins the refresh button and scrolls to the device
 * list, each device found re-sizes the device list, and InitializedPositionSources checks the row
 * of the selected source. On resume the spinner is first synced with the current IsDiscovering
 * value, because changes made while paused are not observed.
 */
using System;
using System.ComponentModel;
using Android.Animation;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using MvvmCross;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.ViewModels;
using Brimeto.Logging;
using Brimeto.BRANELOR.PuckApp.UI.Common.ViewModels;
using Brimeto.BRANELOR.PuckApp.UI.Droid;
using Brimeto.BRANELOR.PuckApp.UI.Droid.MvxDroidAdaptation;
using Brimeto.PacificBay.Core;

namespace Brimeto.BRANELOR.PuckApp.UI.Droid.Views
{
    [MvxViewFor(typeof(PositionSourceViewModel))]
    [MvxActivityPresentation]
    public class PositionSourceView : PuckFragment
    {
        ScrollView _contentContainer;
        ListView _recentConnectionList;
        ListView _availableDeviceList;
        ImageButton _refreshDeviceListButton;
        Animation _refreshAnimation;
        PositionSourceViewModel Model => (PositionSourceViewModel)ViewModel;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Covers a fragment created without a view model attached; the request carries no
            // parameters and no saved state.
            if (ViewModel == null)
            {
                var _ = Log.Instance(this);
                _.Debug("ViewModel is NULL, creating new one");
                var viewModelLoader = Mvx.Resolve<IMvxViewModelLoader>();
                ViewModel = viewModelLoader.LoadViewModel(new MvxViewModelRequest(typeof(PositionSourceViewModel), null, null), null, null) as PositionSourceViewModel;
            }

            base.OnCreateView(inflater, container, savedInstanceState);

            var view = this.BindingInflate(Resource.Layout.view_positionsource, null);

            // Android.Resource.Id.Title is the platform title view id; if the layout contains it,
            // its parent container gets a dark grey background of RGB 40, 40, 40.
            var actionBarView = view.FindViewById(Android.Resource.Id.Title);
            if (actionBarView != null)
            {
                var parent = actionBarView.Parent;
                if (parent != null && parent is View)
                {
                    ((View)parent).SetBackgroundColor(Color.Rgb(40, 40, 40));
                }
            }
            _contentContainer = view.FindViewById<ScrollView>(Resource.Id.contentcontainer);
            _refreshDeviceListButton = view.FindViewById<ImageButton>(Resource.Id.refreshDeviceListButton);

            _recentConnectionList = view.FindViewById<ListView>(Resource.Id.recentconnectionlist);
            _availableDeviceList = view.FindViewById<ListView>(Resource.Id.availabledevicelist);

            // Only the recent-connection list is sized here; the device list is re-sized each time
            // a device is found.
            SetListViewHeightBasedOnItems(_recentConnectionList);

            return view;
        }

        void OnModelInitializedPositionSources()
        {
            var _ = Log.Instance(this);
            _.Trace("OnModelInitializedPositionSources list called");
            if (Model.SelectedPositionSource != null)
            {
                // Marks the selected source as the checked row, using its position in
                // PositionSources as the row index, so this requires the list rows to follow
                // PositionSources order.
                var availableDevicesListView = this.View.FindViewById<MvxListView>(Resource.Id.availabledevicelist);
                int index = Model.PositionSources.IndexOf(Model.SelectedPositionSource);
                availableDevicesListView.SetItemChecked(index, true);
            }
        }

        public override void OnPause()
        {
            var _ = Log.Instance(this);
            _.Trace("base.OnPause called");
            base.OnPause();

            // Handlers are removed here and added again in OnResume, so each is attached once per
            // resume and none fires while the fragment is paused.
            Model.AvailableDeviceFound -= OnAvailableDeviceFound;

            Model.PropertyChanged -= OnViewModelPropertyChanged;

            Model.InitializedPositionSources -= OnModelInitializedPositionSources;
            _.Trace("OnPause called");
        }

        public override void OnResume()
        {
            var _ = Log.Instance(this);
            _.Trace("base.OnResume called");
            base.OnResume();
            // Syncs the spinner before subscribing, because IsDiscovering may have changed while
            // the handlers were detached.
            ToggleRefreshAnimation(Model.IsDiscovering);
            Model.PropertyChanged += OnViewModelPropertyChanged;

            Model.InitializedPositionSources += OnModelInitializedPositionSources;

            Model.AvailableDeviceFound += OnAvailableDeviceFound;
            _.Trace("OnResume called");
        }

        void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var _ = Log.Instance(this);
            _.Trace("OnViewModelPropertyChanged");
            if (e.PropertyName == "IsDiscovering")
            {
                var isDiscovering = Model.IsDiscovering;
                _.DebugFormat("Model.IsDiscovering is {0}", isDiscovering);

                ToggleRefreshAnimation(isDiscovering);

                // Scrolling is left to AdjustScrollPosition, which acts only when discovery
                // starts.
                AdjustScrollPosition(isDiscovering);
            }
        }

        void ToggleRefreshAnimation(bool animate)
        {
            if (_refreshAnimation == null)
            {
                // The rotate animation is loaded on first use and reused for every later start.
                _refreshAnimation = AnimationUtils.LoadAnimation(this.Activity, Resource.Animation.rotate);
            }

            if (animate)
            {
                _refreshDeviceListButton.StartAnimation(_refreshAnimation);
            }
            else
            {
                _refreshDeviceListButton.ClearAnimation();
            }
        }

        void AdjustScrollPosition(bool discovering)
        {
            // Only the start of discovery scrolls; when discovery stops, the scroll position is
            // left as it is.
            if (!discovering)
                return;

            // Animates the ScrollView's scrollY property from its current value to the top edge of
            // the available-device list over 1000 ms, bringing that list into view.
            var _scrollObjectAnimator = ObjectAnimator.OfInt(_contentContainer, "scrollY", _availableDeviceList.Top);
            _scrollObjectAnimator.SetDuration(1000).Start();
        }

        void OnAvailableDeviceFound()
        {
            SetListViewHeightBasedOnItems(_availableDeviceList);
        }

        void SetListViewHeightBasedOnItems(ListView listView)
        {
            // Gives the list a fixed height equal to all its rows plus dividers, so every item is
            // laid out at once inside the scroll container; a null list or adapter leaves the list
            // unchanged.
            if (listView == null)
                return;

            IListAdapter listAdapter = listView.Adapter;
            if (listAdapter == null)
                return;

            int numberOfItems = listAdapter.Count;

            int totalItemsHeight = 0;
            for (int itemPos = 0; itemPos < numberOfItems; itemPos++)
            {
                // Each row is built fresh from the adapter, with no recycled view, and measured
                // with unspecified constraints to get its natural height.
                var item = listAdapter.GetView(itemPos, null, listView);
                item.Measure(0, 0);
                totalItemsHeight += item.MeasuredHeight;
            }

            // Dividers sit only between rows: 3 rows of 48 px with a 2 px divider give 144 + 2 * 2
            // = 148 px, and an empty adapter gives a height of 0.
            int totalDividersHeight = listView.DividerHeight * Math.Max(0, numberOfItems - 1);

            var layoutParams = listView.LayoutParameters;
            layoutParams.Height = totalItemsHeight + totalDividersHeight;
            listView.LayoutParameters = layoutParams;
            // The new height takes effect on the next layout pass.
            listView.RequestLayout();
        }
    }
}
