/*
 * Binds LocalBuilder to AntennaStateChangeModel, so these notifications go through the inherited
 * Build as tray notifications.
 */
namespace Brimeto.BRANELOR.PuckApp.UI.WinDesk.Notifications.Builders
{
  using System.Windows;
  using Brimeto.BRANELOR.PuckApp.UI.Common.Notifications.Models;

  public class AntennaStateChangeBuilder : LocalBuilder<AntennaStateChangeModel>
  {
    public AntennaStateChangeBuilder(MvxWpfViewEx wpfView)
    {
    }
  }
}
