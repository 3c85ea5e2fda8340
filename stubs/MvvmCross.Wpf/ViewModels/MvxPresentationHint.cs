// Small replacement for MvvmCross's MvxPresentationHint (MvvmCross is not served by any registry),
// written from this program's calls: 004's CustomPresenter names it in its hint methods.
namespace MvvmCross.ViewModels
{
    /// <summary>
    /// The base of hints a presenter may be given.
    /// </summary>
    public abstract class MvxPresentationHint
    {
    }
}
