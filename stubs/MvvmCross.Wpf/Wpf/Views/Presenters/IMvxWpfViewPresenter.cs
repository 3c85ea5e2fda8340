// Small replacement for MvvmCross's IMvxWpfViewPresenter (MvvmCross is not served by any registry),
// written from this program's calls: 004's CustomPresenter implements it and MvxWpfSetup takes it.
using MvvmCross.Presenters;

namespace MvvmCross.Wpf.Views.Presenters
{
    /// <summary>
    /// A presenter of WPF views; showing and closing come from IMvxViewPresenter.
    /// </summary>
    public interface IMvxWpfViewPresenter : IMvxViewPresenter
    {
    }
}
