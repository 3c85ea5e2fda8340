// Small replacement for MvvmCross's MvxCommand and MvxCommand<T> (MvvmCross is not served by any
// registry), written from this program's calls: new MvxCommand(action),
// new MvxCommand<T>(action), Execute() and ICommand.Execute(parameter).
using System;

namespace MvvmCross.Commands
{
    /// <summary>
    /// Runs an action; it can always execute.
    /// </summary>
    public class MvxCommand : IMvxCommand
    {
        private readonly Action _execute;

        public MvxCommand(Action execute)
        {
            _execute = execute;
        }

        /// <summary>
        /// CanExecute never changes, so no handler is kept.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute()
        {
            _execute();
        }

        /// <summary>
        /// The parameter is not used.
        /// </summary>
        public void Execute(object parameter)
        {
            Execute();
        }
    }

    /// <summary>
    /// Runs an action with the command parameter; it can always execute.
    /// </summary>
    public class MvxCommand<T> : IMvxCommand
    {
        private readonly Action<T> _execute;

        public MvxCommand(Action<T> execute)
        {
            _execute = execute;
        }

        /// <summary>
        /// CanExecute never changes, so no handler is kept.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Runs the action with the default value of <typeparamref name="T"/>.
        /// </summary>
        public void Execute()
        {
            _execute(default(T));
        }

        /// <summary>
        /// A null parameter runs the action with the default value of <typeparamref name="T"/>.
        /// </summary>
        public void Execute(object parameter)
        {
            _execute(parameter == null ? default(T) : (T)parameter);
        }
    }
}
