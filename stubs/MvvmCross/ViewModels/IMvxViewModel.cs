// Small replacement for MvvmCross's IMvxViewModel (MvvmCross is not served by any registry),
// written from this program's calls: the type navigation, presenters and menu items take.
namespace MvvmCross.ViewModels
{
    public interface IMvxViewModel
    {
    }
}
