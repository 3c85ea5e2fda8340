// Small replacement for MvvmCross's WPF view dispatcher (MvvmCross is not served by any registry),
// written from this program's calls: MvxWpfSetup registers it as the IMvxViewDispatcher that 004's
// notification builders and tray command resolve.
using System.Windows.Threading;
using MvvmCross.Core.Views;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;

namespace MvvmCross.Wpf.Views
{
    /// <summary>
    /// Hands each request to the presenter on the UI thread.
    /// </summary>
    internal sealed class MvxWpfViewDispatcher : IMvxViewDispatcher
    {
        private readonly Dispatcher _dispatcher;
        private readonly IMvxViewPresenter _presenter;

        public MvxWpfViewDispatcher(Dispatcher dispatcher, IMvxViewPresenter presenter)
        {
            _dispatcher = dispatcher;
            _presenter = presenter;
        }

        public void ShowViewModel(MvxViewModelRequest request)
        {
            _dispatcher.Invoke(() => _presenter.Show(request));
        }
    }
}
