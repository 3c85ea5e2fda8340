// Small replacement for MvvmCross's MvxViewModel (MvvmCross is not served by any registry),
// written from this program's calls: the base of 004's view models.
namespace MvvmCross.ViewModels
{
    public abstract class MvxViewModel : MvxNotifyPropertyChanged, IMvxViewModel
    {
    }
}
