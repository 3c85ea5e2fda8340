// Small replacement for MvvmCross's IMvxNavigationService (MvvmCross is not served by any
// registry), written from this program's calls: the 004 view models take it in their
// constructors and call Navigate<TViewModel>().
using MvvmCross.ViewModels;

namespace MvvmCross.Navigation
{
    public interface IMvxNavigationService
    {
        /// <summary>
        /// Shows <typeparamref name="TViewModel"/>.
        /// </summary>
        void Navigate<TViewModel>() where TViewModel : IMvxViewModel;
    }
}
