/*
 * Binds LocalBuilder to InvalidRealtimeSettingsModel, so notifications of this model are posted as
 * tray notifications by the inherited Build method.
 */
namespace Brimeto.BRANELOR.PuckApp.UI.WinDesk.Notifications.Builders
{
  using MvvmCross.Core.Views;
  using MvvmCross.Wpf.Views;
  using System.Windows;
  using Brimeto.BRANELOR.PuckApp.UI.Common.Notifications.Models;

  public class InvalidRealtimeSettingsBuilder : LocalBuilder<InvalidRealtimeSettingsModel>
  {
    public InvalidRealtimeSettingsBuilder(MvxWpfViewEx wpfView)
    {
    }
  }
}
