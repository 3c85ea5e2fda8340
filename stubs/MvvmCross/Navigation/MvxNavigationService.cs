// Small replacement for MvvmCross's navigation service (MvvmCross is not served by any registry),
// written from this program's calls: Navigate<TViewModel>() shows the view model through the
// presenter the app registers.
using MvvmCross.Presenters;
using MvvmCross.ViewModels;

namespace MvvmCross.Navigation
{
    /// <summary>
    /// Hands each navigation to the presenter as a request for the view model's type, on the
    /// calling thread.
    /// </summary>
    public class MvxNavigationService : IMvxNavigationService
    {
        private readonly IMvxViewPresenter _presenter;

        public MvxNavigationService(IMvxViewPresenter presenter)
        {
            _presenter = presenter;
        }

        public void Navigate<TViewModel>() where TViewModel : IMvxViewModel
        {
            _presenter.Show(MvxViewModelRequest<TViewModel>.GetDefaultRequest());
        }
    }
}
