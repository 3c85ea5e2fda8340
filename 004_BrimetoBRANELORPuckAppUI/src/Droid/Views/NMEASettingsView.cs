/*
 * Shows the NMEA settings screen as a retained fragment bound to NMEASettingsViewModel, with Save
 * and Cancel as options-menu items. If no view model was attached before the view is created, one
 * is loaded through the MvvmCross view model loader, and then the layout is inflated with
 * bindings. The menu is inflated, titled from the view model and kept in _menu. Its two items are
 * shown or hidden to mirror SaveEnabled and CancelEnabled, once when the menu is first built and
 * again whenever either property changes. Selecting an item runs the matching view model command.
 */
using System.ComponentModel;
using Android.OS;
using Android.Views;
using MvvmCross;
using MvvmCross.Droid.Support.V7.AppCompat;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.ViewModels;
using Brimeto.Logging;
using Brimeto.BRANELOR.PuckApp.UI.Common.ViewModels;
using Brimeto.BRANELOR.PuckApp.UI.Droid.MvxDroidAdaptation;

namespace Brimeto.BRANELOR.PuckApp.UI.Droid.Views
{
    [MvxViewFor(typeof(NMEASettingsViewModel))]
    [MvxActivityPresentation]
    public class NMEASettingsView : PuckFragment
    {
        IMenu _menu;

        public NMEASettingsView()
        {
            // Asks Android to keep this fragment instance when the activity is re-created, so the
            // loaded view model survives a configuration change.
            RetainInstance = true;
        }
        public override View OnCreateView(LayoutInflater inflater, ViewGroup viewGroup, Bundle savedInstanceState)
        {
            // Covers a fragment created without a view model attached; the request carries no
            // parameters and no saved state.
            if (ViewModel == null)
            {
                var _ = Log.Instance(this);
                _.Debug("ViewModel is NULL, creating new one");
                var viewModelLoader = Mvx.Resolve<IMvxViewModelLoader>();
                ViewModel = viewModelLoader.LoadViewModel(new MvxViewModelRequest(typeof(NMEASettingsViewModel), null, null), null, null) as NMEASettingsViewModel;
            }

            // The view model is in place before the base call and before BindingInflate binds the
            // layout to it.
            base.OnCreateView(inflater, viewGroup, savedInstanceState);

            return this.BindingInflate(Resource.Layout.view_nmeasettings, null);
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            base.OnCreateOptionsMenu(menu, inflater);

            inflater.Inflate(Resource.Menu.SettingsScreenMenu, menu);
            menu.FindItem(Resource.Id.saveMenuButton).SetTitle(Model.TitleSaveButton);
            menu.FindItem(Resource.Id.cancelMenuButton).SetTitle(Model.TitleCancelButton);

            // Stored so later property changes can update the items; UpdateMenu returns early
            // until this is set.
            _menu = menu;
            UpdateMenu();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.cancelMenuButton:
                    Model.Cancel.Execute();
                    return true;
                case Resource.Id.saveMenuButton:
                    Model.Save.Execute();
                    return true;
                default:
                    return base.OnOptionsItemSelected(item);
            }
        }

        NMEASettingsViewModel Model => ViewModel as NMEASettingsViewModel;

        public override void OnResume()
        {
            base.OnResume();

            // From here on, SaveEnabled and CancelEnabled changes reach the menu through
            // OnModelPropertyChanged.
            Model.PropertyChanged += OnModelPropertyChanged;
        }

        void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "SaveEnabled":
                case "CancelEnabled":
                    UpdateMenu();
                    break;

                default:
                    // Do nothing
                    break;
            }
        }

        void UpdateMenu()
        {
            if (_menu == null)
            {
                return;
            }

            // Items are hidden, not disabled, when the view model reports the action unavailable.
            _menu.FindItem(Resource.Id.saveMenuButton).SetVisible(Model.SaveEnabled);
            _menu.FindItem(Resource.Id.cancelMenuButton).SetVisible(Model.CancelEnabled);
        }
    }
}
