// Small replacement for MvvmCross's MvxNavigatingObject (MvvmCross is not served by any
// registry), written from this program's calls: 004's ViewNavigator derives from it and calls
// ShowViewModel<T>() and Close(viewModel).
using MvvmCross.Presenters;
using MvvmCross.ViewModels;

namespace MvvmCross.Core.ViewModels
{
    /// <summary>
    /// Shows and closes view models through the presenter the app registered.
    /// </summary>
    public abstract class MvxNavigatingObject
    {
        protected void ShowViewModel<TViewModel>() where TViewModel : IMvxViewModel
        {
            Mvx.Resolve<IMvxViewPresenter>().Show(MvxViewModelRequest<TViewModel>.GetDefaultRequest());
        }

        protected void Close(IMvxViewModel viewModel)
        {
            Mvx.Resolve<IMvxViewPresenter>().Close(viewModel);
        }
    }
}
