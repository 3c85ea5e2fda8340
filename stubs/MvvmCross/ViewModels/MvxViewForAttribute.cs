// Small replacement for MvvmCross's MvxViewForAttribute (MvvmCross is not served by any
// registry), written from this program's calls: [MvxViewFor(typeof(...))] on views, read by 004's
// AttributedViewFinder through ViewModel.
using System;

namespace MvvmCross.ViewModels
{
    /// <summary>
    /// Names the view model type a view shows.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class MvxViewForAttribute : Attribute
    {
        public MvxViewForAttribute(Type viewModel)
        {
            ViewModel = viewModel;
        }

        public Type ViewModel { get; private set; }
    }
}
