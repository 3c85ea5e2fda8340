/*
 * Binds LocalBuilder to BatteryStateChangeModel, so these notifications are posted by the
 * inherited Build unchanged.
 */
namespace Brimeto.BRANELOR.PuckApp.UI.WinDesk.Notifications.Builders
{
  using System.Windows;
  using Brimeto.BRANELOR.PuckApp.UI.Common.Notifications.Models;

  public class BatteryStateChangeBuilder : LocalBuilder<BatteryStateChangeModel>
  {
    public BatteryStateChangeBuilder(MvxWpfViewEx wpfView)
    {
    }
  }
}
