using System.Collections.ObjectModel;
using MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Brimeto.BRANELOR.PuckApp.Core.Common.Settings;
using Brimeto.BRANELOR.PuckApp.UI.Common.Abstractions;
using Brimeto.BRANELOR.PuckApp.UI.Common.Navigation;
using Vernacular;

namespace Brimeto.BRANELOR.PuckApp.UI.Common.ViewModels
{
    /// <summary>
    /// ViewModel for the primary frame of the UI that is normally 
    /// presented as NavigationDrawer
    /// </summary>
    public class FrameViewModel : MvxViewModelEx
    {
        private IUIInvoker _invoker;
        private bool _isAppLandscape;
        private MvxViewModelEx _current;
        private string _pageHeading = string.Empty;

		/// <summary>
		/// The menu is built here so MenuItems exists before any view binds to it. Each item
		/// subscribes to this frame's PropertyChanged during construction.
		/// </summary>
		public FrameViewModel(IUIInvoker invoker, IMvxNavigationService navigationService) : base(navigationService)
        {
			Title = "Frame View Model [product_name]";
			_invoker = invoker;
            PrepareMenuItems();
        }

        public string PageHeading
        {
            get { return _pageHeading;  }
            set
            {
                _pageHeading = value;
                RaisePropertyChanged(nameof(PageHeading));
            }
        }


        /// <summary>
        /// Gets the items for the left hand list of menu options
        /// </summary>
        public ObservableCollection<IPuckMenuItem> MenuItems { get; private set; }

        /// <summary>
        /// Gets or sets whether the app has navigated
        /// </summary>
        public bool HasNavigated { get; set; }

        /// <summary>
        /// Gets or sets the last visible view model we navigated to
        /// </summary>
        public IMvxViewModel LastViewModel
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets the page that should be presented
        /// </summary>
        public MvxViewModelEx CurrentViewModel
        {
            get { return _current; }
		    set
            {
                // A null page leaves PageHeading at its previous value. Otherwise the heading
                // takes the new page's Title before CurrentViewModel change is raised.
                _current = value;

                if (_current != null)
                {
                    PageHeading = _current.Title;
                }
                
                RaisePropertyChanged(nameof(CurrentViewModel));
			}
        }

		public bool IsAppLandscape
		{
			get
			{
				return _isAppLandscape;
			}
			set
			{
				_isAppLandscape = value;
				RaisePropertyChanged(() => IsAppLandscape);
			}
		}

        /// <summary>
        /// Prepares the menu items in the left menu panel
        /// </summary>
		private void PrepareMenuItems()
        {
            // Entries appear in the drawer in this order. "NMEA" is passed as a literal, so it is
            // never translated. Each item takes NavigationService from this frame and tracks its
            // CurrentViewModel.
            MenuItems = new ObservableCollection<IPuckMenuItem>()
            {
                new MenuViewModel<HomeViewModel>(NavigationService, this, Catalog.GetString("Home", "The app's home view"), MenuIcon.status),
                new MenuViewModel<PositionSourceViewModel>(NavigationService, this, Catalog.GetString("Source", "The position source choice view"), MenuIcon.position_source),
                new MenuViewModel<StatusViewModel>(NavigationService, this, Catalog.GetString("Status"), MenuIcon.detailed_status),
                new MenuViewModel<PreferencesViewModel>(NavigationService, this, Catalog.GetString("Preferences"), MenuIcon.app_settings),
                new MenuViewModel<GNSSSettingsViewModel>(NavigationService, this, Catalog.GetString("GNSS"), MenuIcon.gnss_settings),
                new MenuViewModel<LicensingViewModel>(NavigationService, this, Catalog.GetString("Licensing"), MenuIcon.RTX),
                new MenuViewModel<CorrectionsViewModel>(NavigationService, this, Catalog.GetString("Corrections"), MenuIcon.real_time),
                new MenuViewModel<NMEASettingsViewModel>(NavigationService, this, "NMEA", MenuIcon.nmea_settings),
                new MenuViewModel<AboutViewModel>(NavigationService, this, Catalog.GetString("About"), MenuIcon.about), 
            };
        }
    }
}
