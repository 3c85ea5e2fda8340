/*
 * Menu item that wraps a label and an action. It always reports itself as selected, uses the close
 * icon and has no menu type. The action is exposed through a minimal command whose executability
 * is fixed at construction.
 */
using System;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Brimeto.BRANELOR.PuckApp.UI.Common.Navigation;

namespace Brimeto.BRANELOR.PuckApp.UI.Common.ViewModels
{
    public class GenericMenuViewModel : IPuckMenuItem
    {
        public GenericMenuViewModel(string label, Action action)
        {
            Label = label;
            Command = new GenericMenuCommand(action);
        }



        public string Label { get; set; }

        public IMvxCommand Command { get; private set; }

        public bool IsSelected
        {
            get { return true; }
        }

        public MenuIcon Icon
        {
            get { return MenuIcon.close; }
        }

        public Type MenuType
        {
            get { return null; }
        }

        private class GenericMenuCommand : IMvxCommand
        {
            /// <summary>
            /// Set only in the constructor, so CanExecute never changes afterwards.
            /// </summary>
            private Action _action;

            public GenericMenuCommand(Action action)
            {
                _action = action;
            }

            /// <summary>
            /// True only when an action was supplied.
            /// </summary>
            public bool CanExecute() => _action != null;

            /// <summary>
            /// Invokes the action directly; with a null action this throws NullReferenceException.
            /// </summary>
            public void Execute() => _action();

            public void RaiseCanExecuteChanged()
            {
            }

            public bool CanExecute(object parameter) => CanExecute();

            /// <summary>
            /// Subscribers are ignored, since the executability never changes.
            /// </summary>
            public event EventHandler CanExecuteChanged
            {
                add { }
                remove { }
            }

            /// <summary>
            /// The parameter is ignored, as in the CanExecute overload.
            /// </summary>
            public void Execute(object parameter) => Execute();
        }
    }
}
