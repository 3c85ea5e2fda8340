namespace Brimeto.BRANELOR.PuckApp.UI.WinDesk.Notifications
{
  using System;
  using System.Collections.Concurrent;
  using System.Collections.Generic;
  using System.Threading;
  using System.Windows;
  using Brimeto.Logging;
  using Brimeto.BRANELOR.PuckApp.UI.Common.Notifications;
  using Brimeto.BRANELOR.PuckApp.UI.WinDesk.Notifications.Builders;

  /// <summary>
  /// Implementation of <see cref="INotificationView"/>.
  /// </summary>
  public class NotificationView : INotificationView
  {
    #region Fields

    /// <summary>
    /// Dictionary that provides notification builder objects for given notification models.
    /// </summary>
    private readonly Dictionary<Type, object> m_builders;

    /// <summary>
    /// The toast ids for notification models
    /// </summary>
    private readonly ConcurrentDictionary<Type, int> m_toastIds;

    /// <summary>
    /// The last notification id handed out
    /// </summary>
    private int m_currentSystemTrayIcon;

    /// <summary>
    /// The tray icon for the notification model to show
    /// </summary>
    private UIFramework.WinDesk.SystemTray.SystemTrayIcon m_systemTrayicon;

    #endregion

    /// <summary>
    /// Initializes a new instance of the <see cref="NotificationView"/> class.
    /// </summary>
    public NotificationView()
    {
      // Keys are notification model types; each maps to an ILocalNotificationBuilder for that same
      // type.
      this.m_builders = new Dictionary<Type, object>();
      this.m_toastIds = new ConcurrentDictionary<Type, int>();
      // Ids begin above 30; because Interlocked.Increment runs before use, the first id handed out
      // is 31.
      this.m_currentSystemTrayIcon = 30;
    }

    /// <summary>
    /// Adds the specified builder for specified notification model.
    /// </summary>
    /// <param name="notificationModel">The notification model.</param>
    /// <param name="builder">The builder.</param>
    public void AddBuilder(Type notificationModel, object builder)
    {
      // Dictionary.Add throws when a builder is already registered for the type.
      this.m_builders.Add(notificationModel, builder);
    }

    /// <summary>
    /// Shows the specified notification.
    /// </summary>
    /// <param name="notificationModel">The notification model.</param>
    public void Show<T>(T notificationModel) where T : NotificationModel
    {
      // Called only to allocate an id for the model type; the returned value is not used.
      this.GetNotificationId(notificationModel);

      Application.Current.Dispatcher.Invoke(() =>
      {
        // The lookup is by the static type T, so a model passed as a base type finds no builder
        // and throws KeyNotFoundException.
        ILocalNotificationBuilder<T> builder =
          (ILocalNotificationBuilder<T>)this.m_builders[typeof(T)];

        // show the notification
        this.m_systemTrayicon = builder.Build(notificationModel);
      });
    }

    /// <summary>
    /// Updates the specified notification.
    /// </summary>
    /// <param name="notificationModel">The notification model.</param>
    public void Update<T>(T notificationModel) where T : NotificationModel
    {
      // Update shows the notification again rather than altering the one already displayed.
      this.Show<T>(notificationModel);
    }

    /// <summary>
    /// Dismisses the specified notification.
    /// </summary>
    /// <param name="notificationModel">The notification model.</param>
    public void Dismiss<T>(T notificationModel) where T : NotificationModel
    {
      // Returns -1 for a type that never had an id allocated by Show.
      if (this.TryGetSystemTrayIcon(notificationModel) != -1)
      {
        Application.Current.Dispatcher.Invoke(() => { });
      }
      else
      {
        Log.Instance<NotificationView>(this).WarnFormat("SystemTrayIcon not found for {0}", notificationModel);
      }
    }

    /// <summary>
    /// Tries the get notification identifier.
    /// </summary>
    /// <param name="notification">The notification.</param>
    /// <returns>Notification id if found</returns>
    private int TryGetSystemTrayIcon(NotificationModel notification)
    {
      int id = -1;

      if (!this.m_toastIds.TryGetValue(notification.GetType(), out id))
      {
        id = -1;
      }

      return id;
    }

    /// <summary>
    /// Gets the notification identifier.
    /// </summary>
    /// <param name="notification">The notification.</param>
    /// <returns>returns notification id by creating one if it does not exist.</returns>
    private int GetNotificationId(NotificationModel notification)
    {
      int id = 0;
      Type notificationType = notification.GetType();

      // The loop covers a race: if another thread adds the type first, TryAdd fails and the next
      // TryGetValue returns that thread's id, so each type keeps a single id (a spent increment is
      // simply skipped).
      while (!this.m_toastIds.TryGetValue(notificationType, out id))
      {
        id = Interlocked.Increment(ref this.m_currentSystemTrayIcon);

        if (this.m_toastIds.TryAdd(notificationType, id))
        {
          break;
        }
      }

      return id;
    }
  }
}
