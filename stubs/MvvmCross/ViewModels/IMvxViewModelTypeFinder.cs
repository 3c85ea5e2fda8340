// Small replacement for MvvmCross's IMvxViewModelTypeFinder (MvvmCross is not served by any
// registry), written from this program's calls: 004's AttributedViewFinder implements it.
using System;

namespace MvvmCross.ViewModels
{
    /// <summary>
    /// Finds the view model type a view type shows, or null when it shows none.
    /// </summary>
    public interface IMvxViewModelTypeFinder
    {
        Type FindTypeOrNull(Type candidateType);
    }
}
