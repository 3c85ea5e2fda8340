/*
 * Binds LocalBuilder to PositionNotificationModel, so these notifications are posted by the
 * inherited Build unchanged.
 */
using Brimeto.BRANELOR.PuckApp.UI.Common.Notifications.Models;
using System.Windows;

namespace Brimeto.BRANELOR.PuckApp.UI.WinDesk.Notifications.Builders
{
  public class PositionNotificationBuilder : LocalBuilder<PositionNotificationModel>
  {
    public PositionNotificationBuilder(MvxWpfViewEx wpfView)
    {
    }
  }
}
