/*
 * Binds LocalBuilder to RTXSubscriptionExpiryModel, so these notifications are posted by the
 * inherited Build unchanged.
 */
namespace Brimeto.BRANELOR.PuckApp.UI.WinDesk.Notifications.Builders
{
  using System.Windows;
  using Brimeto.BRANELOR.PuckApp.UI.Common.Notifications.Models;

  public class RTXSubscriptionExpiryBuilder : LocalBuilder<RTXSubscriptionExpiryModel>
  {
    public RTXSubscriptionExpiryBuilder(MvxWpfViewEx wpfView)
    {
    }
  }
}
