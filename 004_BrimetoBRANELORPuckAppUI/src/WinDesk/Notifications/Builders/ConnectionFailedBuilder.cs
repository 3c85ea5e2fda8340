/*
 * Binds LocalBuilder to ConnectionFailedModel; posting is done entirely by the inherited Build
 * method.
 */
namespace Brimeto.BRANELOR.PuckApp.UI.WinDesk.Notifications.Builders
{
  using System.Windows;
  using Brimeto.BRANELOR.PuckApp.UI.Common.Notifications.Models;

  public class ConnectionFailedBuilder : LocalBuilder<ConnectionFailedModel>
  {
    public ConnectionFailedBuilder(MvxWpfViewEx wpfView)
    {
    }
  }
}
