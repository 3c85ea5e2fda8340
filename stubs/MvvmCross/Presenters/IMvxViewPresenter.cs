// Small replacement for MvvmCross's view presenter interface (MvvmCross is not served by any
// registry), written from this program's calls: the desktop app's CustomPresenter shows a view
// for a request and closes a view model; navigation hands its requests to it.
using MvvmCross.ViewModels;

namespace MvvmCross.Presenters
{
    /// <summary>
    /// Shows the view of a requested view model. The app registers its presenter, and
    /// <see cref="Navigation.MvxNavigationService"/> hands every navigation to it.
    /// </summary>
    public interface IMvxViewPresenter
    {
        void Show(MvxViewModelRequest request);

        void Close(IMvxViewModel viewModel);
    }
}
