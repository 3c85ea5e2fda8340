/*
 * A fragment for LicensingViewModel that keeps its instance across activity re-creation. It loads
 * its own model if none was assigned and binds its layout with MvvmCross. Before the view is torn
 * down it hides the soft keyboard attached to the license key field.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.ViewModels;
using Brimeto.BRANELOR.PuckApp.UI.Common.ViewModels;
using Brimeto.BRANELOR.PuckApp.UI.Droid.MvxDroidAdaptation;
using Brimeto.Logging;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross;

namespace Brimeto.BRANELOR.PuckApp.UI.Droid.Views
{
    [MvxActivityPresentation]
    public class LicensingView : PuckFragment
    {
        public LicensingView() : base()
        {
            // RetainInstance keeps this fragment object, and with it its model, when the hosting
            // activity is re-created.
            RetainInstance = true;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
            Bundle savedInstanceState)
        {
            // Fallback for when no model was assigned before inflation; the bound layout below
            // needs one.
            if (ViewModel == null)
            {
                Log.Instance(this).Debug("ViewModel is NULL, creating new one");
                var loader = Mvx.Resolve<IMvxViewModelLoader>();
                ViewModel = loader.LoadViewModel(new MvxViewModelRequest(typeof(LicensingViewModel)), null) as LicensingViewModel;
            }

            base.OnCreateView(inflater, container, savedInstanceState);
            View view = this.BindingInflate(Brimeto.BRANELOR.PuckApp.UI.Droid.Resource.Layout.LicensingView, null);
            return view;
        }

        public override void OnDestroyView()
        {
            // The layout must contain license_key_text, whose window token HideKeyboard uses. This
            // has to run before base.OnDestroyView, while the view still exists.
            View focus_View = View.FindViewById(Resource.Id.license_key_text);
            HideKeyboard(focus_View.WindowToken);
            base.OnDestroyView();
        }
    }
}
