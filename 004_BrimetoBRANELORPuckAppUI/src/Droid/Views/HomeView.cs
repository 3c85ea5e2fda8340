/*
 * A fragment for HomeViewModel that shows a spinning image while the workflow status is
 * RequestingConnect or BufferingFirmware, and a button that runs the model's
 * BluetoothDevicesCommand. If the host didn't assign a model before inflation, it loads one
 * itself. The button and property-change handlers are attached in OnResume and removed in OnPause,
 * so they exist only while the fragment is resumed, and OnResume re-raises LastStatus so the
 * spinner matches the current status straight away.
 */
using System;
using System.ComponentModel;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Views.Animations;
using MvvmCross;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Navigation.EventArguments;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.ViewModels;
using Brimeto.Logging;
using Brimeto.BRANELOR.PuckApp.UI.Droid.MvxDroidAdaptation;
using Brimeto.BRANELOR.PuckApp.UI.Common.ViewModels;

namespace Brimeto.BRANELOR.PuckApp.UI.Droid.Views
{

    [MvxViewFor(typeof(HomeViewModel))]
    [Android.Runtime.Register("brimeto.branelor.puckapp.ui.droid.views.homeview")]
    [MvxActivityPresentation]
    public class HomeView : PuckFragment
    {
        public HomeView() : base()
        {
            // The static counter is shared by all instances and increases by one with each
            // construction; each instance keeps its own number, which appears only in the debug
            // logs written at construction and destruction.
            _viewCount = _instantiationCount++;
            Log.Instance(this).DebugFormat("TEST StatusView", $"Instantiating with viewCount: {_viewCount}");
        }

        private static int    _instantiationCount = 0;
        private              int     _viewCount;

        HomeViewModel Model => (HomeViewModel)ViewModel;

        private const int _developerOptionsRequestId = 0;

        private Animation _loadingAnimation;
        private ImageView _loadingImageView;
        private Button    _positionSourceButton;

        [Obsolete]
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
            Bundle savedInstanceState)
        {
            // This fallback runs only when no model was assigned before inflation; FrameView
            // normally assigns one first.
            if (ViewModel == null)
            {
                Log.Instance(this).Debug("ViewModel is NULL, creating new one");
                var loader = Mvx.Resolve<IMvxViewModelLoader>();
                ViewModel = loader.LoadViewModel(new MvxViewModelRequest(typeof(HomeViewModel)), null) as HomeViewModel;
            }

            base.OnCreateView(inflater, container, savedInstanceState);
            // BindingInflate binds the layout against ViewModel, so the model has to be set above
            // before this call.
            View view = this.BindingInflate(Brimeto.BRANELOR.PuckApp.UI.Droid.Resource.Layout.HomeView, null);

            _loadingImageView = view.FindViewById<ImageView>(Brimeto.BRANELOR.PuckApp.UI.Droid.Resource.Id.LoadingImageView);
            _positionSourceButton = view.FindViewById<Button>(Brimeto.BRANELOR.PuckApp.UI.Droid.Resource.Id.PositionSourceSelectionButton);

            // The image starts empty; ToggleAnimation sets the spinner drawable the first time a
            // status arrives.
            _loadingImageView.SetImageDrawable(null);

            return view;
        }

        public override void OnPause()
        {
            base.OnPause();

            Model.PropertyChanged -= OnViewModelPropertyChanged;

            if (_positionSourceButton != null)
            {
                _positionSourceButton.Click -= ShowPositionSources;
            }
        }

        public override void OnResume()
        {
            base.OnResume();

            if (_positionSourceButton != null)
            {
                _positionSourceButton.Click += ShowPositionSources;
            }

            Model.PropertyChanged += OnViewModelPropertyChanged;

            // Raising LastStatus after subscribing sends the current status through
            // OnViewModelPropertyChanged, so the spinner state is correct on every resume and not
            // only after the next change.
            Model.RaisePropertyChanged(nameof(Model.LastStatus));
        }

        public override void OnDestroy()
        {
            
            Log.Instance(this).DebugFormat("TEST StatusView", $"Destroying with viewCount: {_viewCount}");

            base.OnDestroy();
        }

        [Obsolete]
        public override void OnAttach(Android.App.Activity activity)
        {
            base.OnAttach(activity);
        }

        public override void OnDetach()
        {
            base.OnDetach();
        }

        public void ShowPositionSources(object sender, System.EventArgs e)
        {
            // The null-conditional makes a click a no-op when there is no model.
            Model?.BluetoothDevicesCommand.Execute();
        }

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if ( e.PropertyName == nameof(Model.LastStatus) )
            {
                PuckApp.Core.Common.Connectivity.WorkflowStatus currentStatus = Model.LastStatus;

                // Both listed statuses start the spinner; every other status stops it.
                ToggleAnimation(   currentStatus == PuckApp.Core.Common.Connectivity.WorkflowStatus.RequestingConnect
                                || currentStatus == PuckApp.Core.Common.Connectivity.WorkflowStatus.BufferingFirmware);
            }
        }

        private void ToggleAnimation(bool animate)
        {
            // The drawable and animation are loaded once, on the first call, and reused after
            // that; from then on the image stays visible even when stopped, because ClearAnimation
            // only halts the motion.
            if (_loadingAnimation == null)
            {
                _loadingImageView.SetImageResource(Brimeto.BRANELOR.PuckApp.UI.Droid.Resource.Drawable.ic_refresh_white);

                _loadingAnimation = AnimationUtils.LoadAnimation(Activity, Brimeto.BRANELOR.PuckApp.UI.Droid.Resource.Animation.anim_spinner);
            }

            if (animate)
            {
                _loadingImageView.StartAnimation(_loadingAnimation);
            }
            else
            {
                _loadingImageView.ClearAnimation();
            }
        }
    }
}
