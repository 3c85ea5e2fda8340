namespace Brimeto.BRANELOR.PuckApp.UI.Common.Notifications
{
    /// <summary>
    /// Sound and visual treatment of a notification.
    /// </summary>
    public enum NotificationPriority
    {
        High
    }
}
