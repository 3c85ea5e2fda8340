// Small replacement for MvvmCross's IMvxCommand (MvvmCross is not served by any registry),
// written from this program's calls: a bindable command that can also run without a parameter
// (menu items call Command.Execute()).
using System.Windows.Input;

namespace MvvmCross.Commands
{
    public interface IMvxCommand : ICommand
    {
        void Execute();
    }
}
