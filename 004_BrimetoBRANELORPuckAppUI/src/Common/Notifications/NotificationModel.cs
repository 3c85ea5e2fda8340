using System;
using MvvmCross.ViewModels;

using Brimeto.BRANELOR.PuckApp.UI.Common.ViewModels;

namespace Brimeto.BRANELOR.PuckApp.UI.Common.Notifications
{
    /// <summary>
    /// Notification model base class
    /// </summary>
    public abstract class NotificationModel
    {
        /// <summary>
        /// Notification title
        /// </summary>
        public abstract string Title { get; }

        /// <summary>
        /// Notification description
        /// </summary>
        public abstract string Description { get; }

        /// <summary>
        /// Tapping opens the home screen unless a subclass assigns another request, as the
        /// connection failure and lost connection models do in their constructors. The setter also
        /// lets callers retarget a notification after construction.
        /// </summary>
        private MvxViewModelRequest _actionViewModel = MvxViewModelRequest<HomeViewModel>.GetDefaultRequest();

        /// <summary>
        /// ViewModel to show when the user taps the notification
        /// </summary>
        public virtual MvxViewModelRequest ActionViewModel
        {
            get => _actionViewModel;
            set => _actionViewModel = value;
        }

        /// <summary>
        /// Sound and visual treatment for a notification
        /// </summary>
        public virtual NotificationPriority Priority => NotificationPriority.High;

        /// <summary>
        /// Unique id used to create Android notification channel
        /// </summary>
        public virtual string NotificationChannelID => String.Empty;
    }
}
