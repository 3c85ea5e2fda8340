// Small replacement for MvvmCross's WPF view loader (MvvmCross is not served by any registry),
// written from this program's calls: MvxWpfSetup registers it as the IMvxWpfViewLoader that 004's
// CustomPresenter uses.
using System;
using System.Collections.Generic;
using System.Windows;
using MvvmCross.ViewModels;

namespace MvvmCross.Wpf.Views
{
    /// <summary>
    /// Creates the view registered for a view model type and gives it a view model loaded for the
    /// request (MvxViewModelLoader: built by the IoC provider, then handed its Init parameters).
    /// </summary>
    internal sealed class MvxSimpleWpfViewLoader : IMvxWpfViewLoader
    {
        private readonly IDictionary<Type, Type> _viewTypes;

        /// <param name="viewTypes">View type by the view model type it shows.</param>
        public MvxSimpleWpfViewLoader(IDictionary<Type, Type> viewTypes)
        {
            _viewTypes = viewTypes;
        }

        public FrameworkElement CreateView(MvxViewModelRequest request)
        {
            Type viewType;
            if (!_viewTypes.TryGetValue(request.ViewModelType, out viewType))
                throw new KeyNotFoundException(string.Format("No view shows {0}.", request.ViewModelType));

            var viewModel = new MvxViewModelLoader().LoadViewModel(request);
            var view = (MvxWpfView)Activator.CreateInstance(viewType);
            view.ViewModel = viewModel;
            return view;
        }
    }
}
