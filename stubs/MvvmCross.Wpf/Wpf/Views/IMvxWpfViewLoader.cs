// Small replacement for MvvmCross's IMvxWpfViewLoader (MvvmCross is not served by any registry),
// written from this program's calls: 004's CustomPresenter resolves it and calls
// CreateView(request).
using System.Windows;
using MvvmCross.ViewModels;

namespace MvvmCross.Wpf.Views
{
    public interface IMvxWpfViewLoader
    {
        /// <summary>
        /// Creates the view for the requested view model type with a new view model in it.
        /// </summary>
        FrameworkElement CreateView(MvxViewModelRequest request);
    }
}
