// Small replacement for MvvmCross's IMvxViewDispatcher (MvvmCross is not served by any registry),
// written from this program's calls: 004's notification builders and ShowWindowCommand resolve it
// and call ShowViewModel(request).
using MvvmCross.ViewModels;

namespace MvvmCross.Core.Views
{
    public interface IMvxViewDispatcher
    {
        /// <summary>
        /// Shows the requested view model on the UI thread.
        /// </summary>
        void ShowViewModel(MvxViewModelRequest request);
    }
}
