/*
 * View model for the Developer Mode screen: it sets a localized title and offers a back command
 * that navigates to the About screen.
 */
using MvvmCross.Commands;

namespace Brimeto.BRANELOR.PuckApp.UI.Common.ViewModels
{
    public class DeveloperModeViewModel : MvxViewModelEx
    {
        /// <summary>
        /// Expression-bodied, so each read of the property builds a new command.
        /// </summary>
        public MvxCommand GoBackCommand => new MvxCommand(() => { NavigationService.Navigate<AboutViewModel>(); });

        public DeveloperModeViewModel(MvvmCross.Navigation.IMvxNavigationService navigationService) : base(navigationService)
        {
            Title = Vernacular.Catalog.GetString("Developer Mode");
        }
    }
}
