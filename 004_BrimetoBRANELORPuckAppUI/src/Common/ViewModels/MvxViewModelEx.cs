using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System.Linq.Expressions;
using Brimeto.BRANELOR.PuckApp.UI.Common.Abstractions;
using Brimeto.BRANELOR.PuckApp.UI.Common.ViewModels;

namespace Brimeto.BRANELOR.PuckApp.UI.Common.ViewModels
{
    /// <summary>
    /// ViewModel specialization with Title support for the DrawerBehavior
    /// </summary>
    public class MvxViewModelEx : MvxViewModel
    {
        private readonly IMvxNavigationService _navigationService;
        /// <summary>
        /// Exposes the service injected by the constructor, so subclasses can navigate without
        /// resolving it again.
        /// </summary>
        protected IMvxNavigationService NavigationService { get { return _navigationService; } }
        public MvxViewModelEx(IMvxNavigationService navigationService) {
            _navigationService = navigationService;
        }

        private long id;
        public long Id {
            get { return id; }
            // Raises PropertyChanged on every write, even when the value is unchanged.
            set {
                id = value;
                RaisePropertyChanged(() => Id);
            }
        }

        /// <summary>
        /// Starts empty rather than null, so a bound title never reads null before a subclass
        /// assigns one.
        /// </summary>
        private string title = string.Empty;
        public string Title
        {
            get { return title; }
            set
            {
                title = value;
                RaisePropertyChanged(() => Title);
            }
        }

        /// <summary>
        /// this method should return true if da drawer page activation should be confirmed/cancelled by the user
        /// </summary>
        /// <returns>true if the request was deferred until the user confirms or cancels</returns>
        public virtual bool ShowNavigationAlert(IPuckMenuItem destination)
        {
            // Defaults to false, so the drawer switches pages at once unless a subclass defers the
            // change and asks the user.
            return false;
        }

        /// <summary>
        /// <c>true</c> if the user is editing an existing record and the drawer shouldn't route back
        /// </summary>
        public virtual bool IsEditingMode {
            get { return false; }
        }

        /// <summary>
        /// Returns <c>true</c> if the view model can be refreshed without showing a loader
        /// </summary>
        public virtual bool Refreshable {
            get { return false; }
        }

        public virtual bool IsTopLevel {
            get { return true; }
        }

        /// <summary>
        /// Refresh the Views
        /// </summary>
        public virtual void DoRefresh() { }

        /// <summary>
        /// Both services are resolved from the MvvmCross container on every read rather than
        /// cached, so they must be registered before first access.
        /// </summary>
        public IUIInvoker UIInvoker {
            get {return MvvmCross.Mvx.Resolve<IUIInvoker>(); }
        }

        public IAlertService AlertService {
            get { return MvvmCross.Mvx.Resolve<IAlertService>(); }
        }
    }
}
