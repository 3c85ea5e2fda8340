/*
 * Command that shows its parameter's text in a message box and can always execute.
 */
namespace Brimeto.BRANELOR.PuckApp.UI.WinDesk.Notifications.Commands
{
  using System;
  using System.Windows;
  using System.Windows.Input;

  public class ShowMessageCommand : ICommand
  {
    public void Execute(object parameter)
    {
      // A null parameter throws NullReferenceException at ToString.
      MessageBox.Show(parameter.ToString());
    }

    public bool CanExecute(object parameter)
    {
      return true;
    }

    public event EventHandler CanExecuteChanged
    {
      add { }
      remove { }
    }
  }
}
