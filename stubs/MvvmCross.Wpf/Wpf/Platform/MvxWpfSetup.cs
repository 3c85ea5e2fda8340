// Small replacement for MvvmCross's WPF set-up (MvvmCross is not served by any registry), written
// from this program's calls: 004's WinDesk Setup derives from it with (dispatcher, presenter),
// overrides CreateIocProvider, CreateApp, InitializeViewModelTypeFinder and InitializeLastChance,
// reads GetViewModelAssemblies, and the app calls Initialize() before it resolves IMvxAppStart.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Threading;
using MvvmCross.Core.Views;
using MvvmCross.IoC;
using MvvmCross.Navigation;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;
using MvvmCross.Wpf.Views;
using MvvmCross.Wpf.Views.Presenters;

namespace MvvmCross.Wpf.Platform
{
    /// <summary>
    /// Sets MvvmCross up for a WPF app: the IoC provider, the presenter, navigation, the view
    /// dispatcher, the app object, the view model type finder and the view loader.
    /// </summary>
    public abstract class MvxWpfSetup
    {
        private readonly Dispatcher _uiThreadDispatcher;
        private readonly IMvxWpfViewPresenter _presenter;
        private IMvxApplication _app;

        protected MvxWpfSetup(Dispatcher uiThreadDispatcher, IMvxWpfViewPresenter presenter)
        {
            _uiThreadDispatcher = uiThreadDispatcher;
            _presenter = presenter;
        }

        /// <summary>
        /// Creates the IoC provider (it becomes the one Mvx hands on to), registers the presenter,
        /// the navigation service and the view dispatcher, creates and initializes the app, lets
        /// the set-up register its view model type finder, registers the view loader for the views
        /// of this set-up's assembly, and ends with InitializeLastChance.
        /// </summary>
        public void Initialize()
        {
            CreateIocProvider();

            Mvx.RegisterSingleton<IMvxViewPresenter>(_presenter);
            Mvx.RegisterSingleton<IMvxNavigationService>(new MvxNavigationService(_presenter));
            Mvx.RegisterSingleton<IMvxViewDispatcher>(new MvxWpfViewDispatcher(_uiThreadDispatcher, _presenter));

            _app = CreateApp();
            _app.Initialize();

            InitializeViewModelTypeFinder();
            Mvx.RegisterSingleton<IMvxWpfViewLoader>(new MvxSimpleWpfViewLoader(FindViewTypes(Mvx.Resolve<IMvxViewModelTypeFinder>())));

            InitializeLastChance();
        }

        /// <summary>
        /// The provider must derive from MvxSingleton&lt;IMvxIoCProvider&gt;: creating it makes it
        /// the instance Mvx uses.
        /// </summary>
        protected abstract IMvxIoCProvider CreateIocProvider();

        protected abstract IMvxApplication CreateApp();

        /// <summary>
        /// Registers the IMvxViewModelTypeFinder that names the view model each view type shows.
        /// </summary>
        protected abstract void InitializeViewModelTypeFinder();

        /// <summary>
        /// Runs last in Initialize; the base does nothing.
        /// </summary>
        protected virtual void InitializeLastChance()
        {
        }

        /// <summary>
        /// The assembly of the app object, where the view models are.
        /// </summary>
        protected virtual IEnumerable<Assembly> GetViewModelAssemblies()
        {
            if (_app == null)
                throw new InvalidOperationException("The app has not been created yet.");
            return new[] { _app.GetType().Assembly };
        }

        /// <summary>
        /// Maps each view model type to the view that shows it, over the views (non-abstract
        /// MvxWpfView types) of the derived set-up's assembly.
        /// </summary>
        private IDictionary<Type, Type> FindViewTypes(IMvxViewModelTypeFinder typeFinder)
        {
            var viewTypes = new Dictionary<Type, Type>();
            foreach (Type candidate in GetType().Assembly.GetTypes())
            {
                if (candidate.IsAbstract || !typeof(MvxWpfView).IsAssignableFrom(candidate))
                    continue;

                Type viewModelType = typeFinder.FindTypeOrNull(candidate);
                if (viewModelType != null)
                    viewTypes[viewModelType] = candidate;
            }
            return viewTypes;
        }
    }
}
