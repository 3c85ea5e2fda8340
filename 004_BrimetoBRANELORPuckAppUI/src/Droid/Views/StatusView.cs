/*
 * Fragment for StatusViewModel that loads its own view model when none was supplied. It inflates
 * the status layout through the binding context so its bindings attach.
 */
using Android.OS;
using Android.Views;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.ViewModels;
using Brimeto.Logging;
using Brimeto.BRANELOR.PuckApp.UI.Common.ViewModels;
using Brimeto.BRANELOR.PuckApp.UI.Droid.MvxDroidAdaptation;

using AView = Android.Views.View;
using Debug = System.Diagnostics.Debug;

namespace Brimeto.BRANELOR.PuckApp.UI.Droid.Views
{
    [MvxViewFor(typeof(StatusViewModel))]
    [MvxActivityPresentation]
    public class StatusView : PuckFragment
    {
        public StatusView()
        {
            // The fragment is retained across configuration changes, so its view model survives
            // while the view is recreated.
            RetainInstance = true;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Managed Extensibility Framework Rules", "MEF012:Do not override GetHashCode", Justification = "Not meaningful to clients")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Managed Extensibility Framework Rules", "MEF004:Do not hide base class methods",
            Justification = "Eclipsed action is from the Fragment class, in the MvvmCross namespace")]
        public override AView OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
                // If the presenter gave no view model, one is loaded through IMvxViewModelLoader
                // with no parameters or saved state.
                if (ViewModel == null)
            {
                Log.Instance<StatusView>(this).Debug("ViewModel is NULL, creating new one");
                var viewModelLoader = MvvmCross.Mvx.Resolve<IMvxViewModelLoader>();
                ViewModel = viewModelLoader.LoadViewModel(
                    new MvxViewModelRequest(typeof(StatusViewModel), null, null), null, null)
                    as StatusViewModel;
            }

            // The base result is ignored; only the layout inflated below is returned.
            base.OnCreateView(inflater, container, savedInstanceState);
            // The parent is null, so the view is not attached to the container here; the fragment
            // host adds the returned view.
            var view = this.BindingInflate(Resource.Layout.status_layout, null);

            return view;
        }
    }
}
