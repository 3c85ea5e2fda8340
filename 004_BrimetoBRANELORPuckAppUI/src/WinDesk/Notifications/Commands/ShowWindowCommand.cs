/*
 * Restores the main window from the tray. When given a SystemTrayIcon that carries a
 * TargetViewModel, it then shows that view model through the MvvmCross view dispatcher.
 */
namespace Brimeto.BRANELOR.PuckApp.UI.WinDesk.Notifications.Commands
{
  using MvvmCross;
  using System.Windows;
  using System.Windows.Input;
  using Brimeto.BRANELOR.PuckApp.UI.WinDesk;
  using UIFramework.WinDesk.UserControls;

  public class ShowWindowCommand : CommandBase<ShowWindowCommand>
  {
    public override void Execute(object parameter)
    {
      // Throws InvalidCastException if the main window is not a ResizingWindowBase.
      ResizingWindowBase window = (ResizingWindowBase)Application.Current.MainWindow;
      window.RestoreFromSystemTray();

      if (parameter != null)
      {
        // A plain tray-icon click passes null and a balloon click passes the icon itself, so only
        // balloon clicks can navigate.
        var systemTray = parameter as SystemTrayIcon;
        if (systemTray?.TargetViewModel != null)
        {
          MvvmCross.Core.Views.IMvxViewDispatcher
            mvxViewDispatcher = MvvmCross.Mvx.Resolve
            <MvvmCross.Core.Views.IMvxViewDispatcher>();
          mvxViewDispatcher.ShowViewModel(systemTray.TargetViewModel);
        }
      }

      // Prompts WPF to re-query CanExecute on its commands.
      CommandManager.InvalidateRequerySuggested();
    }

    public override bool CanExecute(object parameter)
    {
      return true;
    }
  }

}
