/*
 * Shows, updates and cancels Android notifications, giving each notification model type its own
 * stable integer id. A later Show of the same type therefore replaces the existing notification,
 * and Dismiss can cancel it. Builders must be registered per model type through AddBuilder before
 * Show looks them up and posts the built Notification.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Android.App;
using Android.Content.Res;

using System.Threading;
using Android.Support.V4.App;
using Brimeto.Logging;
using Brimeto.BRANELOR.PuckApp.UI.Common.Notifications;

namespace Brimeto.BRANELOR.PuckApp.UI.Droid.Notifications
{
    public class DroidNotificationView : INotificationView
    {
        private Dictionary<Type, object> _modelsToBuilders;
        /// <summary>
        /// Ids are keyed by the model's runtime type and are never removed, so a dismissed type
        /// reuses its id next time.
        /// </summary>
        private ConcurrentDictionary<Type, int> _ids;
        private int _nextId;

        public DroidNotificationView()
        {
            _modelsToBuilders = new Dictionary<Type, object>();
            _ids = new ConcurrentDictionary<Type, int>();
            // Ids come from Interlocked.Increment, so the first type gets 18, the second 19, and
            // so on.
            _nextId = 17;
        }

        public void AddBuilder(Type notificationModel, object builder)
        {
            // Dictionary.Add throws ArgumentException if a builder for that type is already
            // registered.
            _modelsToBuilders.Add(notificationModel, builder);
        }

        public void Show<T>(T notificationModel) where T : NotificationModel
        {
            var id = FindOrAdd(notificationModel);
            // This throws KeyNotFoundException if no builder was added for typeof(T).
            var builder = (IDroidNotificationBuilder<T>)_modelsToBuilders[typeof(T)];
            var notification = builder.Build(notificationModel);

            // Get a reference to a NotificationManager to control how our notification appears in the status bar
            NotificationManager notificationManager = NotificationManager.FromContext(Android.App.Application.Context);

            notificationManager.Notify(id, notification);
        }

        public void Update<T>(T notificationModel) where T : NotificationModel
        {
            Show(notificationModel);
        }

        public void Dismiss<T>(T notificationModel) where T : NotificationModel
        {
            var id = FindId(notificationModel);

            // An id of -1 means this type was never shown; only in that case is a warning logged
            // instead of cancelling.
            if (id != -1)
            {
                NotificationManager notificationManager = NotificationManager.FromContext(Android.App.Application.Context);
                notificationManager.Cancel(id);
            }
            else
            {
                Log.Instance<DroidNotificationView>(this).WarnFormat("Tried to dismiss notification which we don't know about: {0}", notificationModel);
            }
        }

        private int FindId(NotificationModel model)
        {
            int id = -1;
            if (!_ids.TryGetValue(model.GetType(), out id))
            {
                id = -1;
            }

            return id;
        }

        private int FindOrAdd(NotificationModel model)
        {
            int id = 0;
            var modelType = model.GetType();
            // If another thread adds the type between TryGetValue and TryAdd, TryAdd fails. The
            // loop then retries and reads the winner's id, leaving the incremented value unused.
            while (!_ids.TryGetValue(modelType, out id))
            {
                id = Interlocked.Increment(ref _nextId);
                if (_ids.TryAdd(modelType, id))
                {
                    break;
                }
            }

            return id;
        }
    }
}
