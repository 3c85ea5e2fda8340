// Small replacement for MvvmCross's MvxApplication, IMvxApplication and IMvxAppStart (MvvmCross
// is not served by any registry), written from this program's calls: 004's App overrides
// Initialize and calls RegisterAppStart<HomeViewModel>(); the desktop start-up calls
// Mvx.Resolve<IMvxAppStart>().Start(null).
using MvvmCross.Navigation;

namespace MvvmCross.ViewModels
{
    /// <summary>
    /// The app object the set-up creates and initializes.
    /// </summary>
    public interface IMvxApplication
    {
        void Initialize();
    }

    /// <summary>
    /// Shows the first view model.
    /// </summary>
    public interface IMvxAppStart
    {
        void Start(object hint);
    }

    public class MvxApplication : IMvxApplication
    {
        public virtual void Initialize()
        {
        }

        /// <summary>
        /// Registers the IMvxAppStart that navigates to <typeparamref name="TViewModel"/>.
        /// </summary>
        protected void RegisterAppStart<TViewModel>() where TViewModel : IMvxViewModel
        {
            Mvx.RegisterSingleton<IMvxAppStart>(new AppStart<TViewModel>());
        }

        private sealed class AppStart<TViewModel> : IMvxAppStart where TViewModel : IMvxViewModel
        {
            /// <summary>
            /// The hint is not used: the start always shows the registered view model.
            /// </summary>
            public void Start(object hint)
            {
                Mvx.Resolve<IMvxNavigationService>().Navigate<TViewModel>();
            }
        }
    }
}
