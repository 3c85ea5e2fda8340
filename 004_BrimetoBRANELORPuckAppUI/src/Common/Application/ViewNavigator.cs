using MvvmCross.Core.ViewModels;
using MvvmCross.ViewModels;
using Brimeto.BRANELOR.PuckApp.UI.Common.ViewModels;

namespace Brimeto.BRANELOR.PuckApp.UI.Common.Application
{
    /// <summary>
    /// Static façade over a single private instance, so callers can navigate without holding a
    /// navigator; the constructor is private to keep that instance the only one.
    /// </summary>
    public class ViewNavigator : MvxNavigatingObject
    {
        private ViewNavigator()
        { }

        /// <summary>
        /// Closes a view model.
        /// </summary>
        public static void CloseView(IMvxViewModel viewModel) 
        {
            _instance.Close(viewModel);
        }
        /// <summary>
        /// Shows the status view.
        /// </summary>
        public static void ShowStatus()
        {
            _instance.ShowViewModel<HomeViewModel>();
        }

        /// <summary>
        /// Shows the about view.
        /// </summary>
        public static void ShowAbout()
        {
            _instance.ShowViewModel<AboutViewModel>();
        }

        /// <summary>
        /// Created during type initialization, so it exists before any of the static methods run.
        /// </summary>
        static ViewNavigator _instance = new ViewNavigator();
    }
}
