/*
 * Represents one entry of the frame's menu, tied to the view model type T that it opens. It
 * listens to the frame's PropertyChanged event and re-raises IsSelected whenever the frame's
 * CurrentViewModel changes, so the list can highlight the entry for the page on screen. Its
 * command asks the navigation service to open T.
 */
using System;
using System.ComponentModel;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Brimeto.BRANELOR.PuckApp.UI.Common.Navigation;

namespace Brimeto.BRANELOR.PuckApp.UI.Common.ViewModels
{
    /// <summary>
    /// A single entry of the menu presented by the frame
    /// </summary>
    public class MenuViewModel<T> : MvxViewModelEx, IPuckMenuItem where T : IMvxViewModel
    {
        private readonly FrameViewModel _frame;

        public MenuViewModel(IMvxNavigationService navigationService, FrameViewModel frame, string label, MenuIcon icon) : base(navigationService)
        {
            _frame = frame;
            _frame.PropertyChanged += OnFramePropertyChanged;
            Label = label;
            MenuType = typeof(T);
            Icon = icon;
            Command = new MvxCommand(() => NavigationService.Navigate<T>());
            // Runs the handler once at construction so IsSelected is reported for whatever page
            // the frame already shows.
            OnFramePropertyChanged(this, new PropertyChangedEventArgs(nameof(FrameViewModel.CurrentViewModel)));
        }

        private void OnFramePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(FrameViewModel.CurrentViewModel))
            {
                RaisePropertyChanged(() => IsSelected);
            }
        }

        public string Label { get; private set; }

        public Type MenuType { get; private set; }

        public bool IsSelected
        {
            get
            {
                // This is a type test, so a current page whose type derives from T also selects
                // this entry.
                return _frame != null && _frame.CurrentViewModel != null && _frame.CurrentViewModel is T;
            }
        }

        public IMvxCommand Command { get; private set; }

        public MenuIcon Icon { get; private set; }
    }
}
