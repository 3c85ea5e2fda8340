/*
 * Keeps application, transient and user settings in memory, writes them through two stores and
 * republishes each change as a typed event. The constructor reads the app settings first because
 * they carry the user settings name, which picks the user settings store. It then hooks
 * PropertyChanged on each nested settings object. Each handler publishes its event, writes both
 * stores and restarts a one-shot 10 ms timer whose callback queues a cache save. Changing
 * UserSettingsName instead queues a switch to another user store, which saves under the old name,
 * rewires the handlers and reloads. One lock serialises store writes, cache saves and that switch.
 */
#region Using Directive(s)
using System;
using System.ComponentModel;
using System.Threading;
using Brimeto.GNSSDirect;
using Brimeto.BRANELOR.PuckApp.Core.Common.RealtimeConfig.Data;
using Brimeto.PacificBay.Core;
#endregion

namespace Brimeto.BRANELOR.PuckApp.Core.Common.Settings
{
    /// <summary>
    /// The AppSettingsManager class provides access to store and retrieve:
    /// <list type="bullet">
    ///   <item> Application settings
    ///   <item> Transient settings
    ///   <item> User Settings
    ///       <list type="bullet">
    ///       <item> User preferences
    ///       <item> Receiver configuration
    ///       <item> Receiver settings
    ///       <item> Realtime settings
    ///       </list>
    /// </list>
    /// </summary>
    public class AppSettingsManager : IAppSettingsManager, IDisposable
    {

        #region IAppSettingsManager Members

        public event ProtectedEventHandler<TransientSettings> TransientSettingsChanged;
        public event ProtectedEventHandler<AppSettings> AppSettingsChanged;
        public event ProtectedEventHandler<UserSettings> UserSettingsChanged;
        public event ProtectedEventHandler<UserPreferences> UserPreferencesChanged;
        public event ProtectedEventHandler<ReceiverConfiguration> ReceiverConfigurationChanged;
        public event ProtectedEventHandler<ReceiverSettings> ReceiverSettingsChanged;
        public event ProtectedEventHandler<RealtimeSettings> RealtimeSettingsChanged;
        /// <summary>
        /// Carries the settings that were current and the validated replacement that was accepted
        /// in place of the rejected input.
        /// </summary>
        public event ProtectedEventHandler<RealtimeSettings, RealtimeSettings> RealtimeSettingsFailedValidation;
        /// <summary>
        /// Carries the name of the user settings store that was just loaded, both at construction
        /// and after a store switch.
        /// </summary>
        public event ProtectedEventHandler<string> UserSettingsLoaded;

        #endregion

        #region Public Properties

        /// <summary>
        /// Changes here only raise TransientSettingsChanged; their handler never calls
        /// SaveSettings, so these values are not written to either store.
        /// </summary>
        public TransientSettings TransientSettings { get; private set; }
        public AppSettings AppSettings { get; private set; }
        public UserSettings UserSettings { get; private set; }

        public UserPreferences UserPreferences
        {
            get
            {
                return
                    UserSettings == null
                    ? null
                    : UserSettings.UserPreferences;
            }
            // The handler moves from the old preferences object to the new one, so only the object
            // now held raises UserPreferencesChanged and triggers saves.
            set
            {
                var oldPreferences = UserSettings.UserPreferences;
                var checkedPreferences = CheckUserPreferences(value);
                if (oldPreferences != null)
                    oldPreferences.PropertyChanged -= OnUserPreferencesPropertyChanged;
                UserSettings.UserPreferences = checkedPreferences;
                if (checkedPreferences != null)
                    checkedPreferences.PropertyChanged += OnUserPreferencesPropertyChanged;
            }
        }

        public ReceiverConfiguration ReceiverConfiguration
        {
            get
            {
                return
                    UserSettings == null
                    ? null
                    : UserSettings.ReceiverConfiguration;
            }
            // The old configuration and both of its children lose their handlers before the swap,
            // so edits to a detached object no longer publish events or save.
            // CheckReceiverConfiguration runs before the swap and may itself publish realtime
            // events.
            set
            {
                var oldConfiguration = UserSettings.ReceiverConfiguration;
                var checkedConfiguration = CheckReceiverConfiguration(value);
                // Receiver and realtime settings are unhooked here as well, because their own
                // setters are not used on this path.
                if (oldConfiguration != null)
                {
                    oldConfiguration.PropertyChanged -= OnReceiverConfigurationPropertyChanged;
                    if (oldConfiguration.ReceiverSettings != null)
                        oldConfiguration.ReceiverSettings.PropertyChanged -= OnReceiverSettingsPropertyChanged;
                    if (oldConfiguration.RealtimeSettings != null)
                        oldConfiguration.RealtimeSettings.PropertyChanged -= OnRealtimeSettingsPropertyChanged;
                }
                UserSettings.ReceiverConfiguration = checkedConfiguration;
                checkedConfiguration.PropertyChanged += OnReceiverConfigurationPropertyChanged;
                if (checkedConfiguration.ReceiverSettings != null)
                    checkedConfiguration.ReceiverSettings.PropertyChanged += OnReceiverSettingsPropertyChanged;
                if (checkedConfiguration.RealtimeSettings != null)
                    checkedConfiguration.RealtimeSettings.PropertyChanged += OnRealtimeSettingsPropertyChanged;
            }
        }

        public ReceiverSettings ReceiverSettings
        {
            get
            {
                return
                    UserSettings == null
                    || UserSettings.ReceiverConfiguration == null
                    ? null
                    : UserSettings.ReceiverConfiguration.ReceiverSettings;
            }
            // Validation comes before the old object is read, but the store is only touched after
            // the old object's handler is removed.
            set
            {
                var checkedReceiverSettings = CheckReceiverSettings(value);
                var oldReceiverSettings = UserSettings.ReceiverConfiguration.ReceiverSettings;
                if (oldReceiverSettings != null)
                    oldReceiverSettings.PropertyChanged -= OnReceiverSettingsPropertyChanged;
                UserSettings.ReceiverConfiguration.ReceiverSettings = checkedReceiverSettings;
                if (checkedReceiverSettings != null)
                    checkedReceiverSettings.PropertyChanged += OnReceiverSettingsPropertyChanged;
            }
        }

        public RealtimeSettings RealtimeSettings
        {
            get
            {
                return
                    UserSettings == null
                    || UserSettings.ReceiverConfiguration == null
                    ? null
                    : UserSettings.ReceiverConfiguration.RealtimeSettings;
            }
            set
            {
                // The value stored is the one CheckRealtimeSettings returns, which can be a
                // validated replacement rather than the object passed in.
                var checkedRealtimeSettings = CheckRealtimeSettings(value);
                var oldRealtimeSettings = UserSettings.ReceiverConfiguration.RealtimeSettings;
                if (oldRealtimeSettings != null)
                    oldRealtimeSettings.PropertyChanged -= OnRealtimeSettingsPropertyChanged;
                UserSettings.ReceiverConfiguration.RealtimeSettings = checkedRealtimeSettings;
                if (checkedRealtimeSettings != null)
                    checkedRealtimeSettings.PropertyChanged += OnRealtimeSettingsPropertyChanged;
            }
        }

        #endregion

        #region Private Properties

        /// <summary>
        /// AppSettingsStore holds the single app settings file; UserSettingsStore can be pointed at
        /// another name by ChangeStoreToNewName.
        /// </summary>
        private AppSettingsStore AppSettingsStore { get; set; }
        private UserSettingsStore UserSettingsStore { get; set; }

        #endregion

        #region Private data

        /// <summary>
        /// Guards store writes, cache saves and the store switch. SaveSettings takes it again
        /// inside ChangeStoreToNewName, which works because C# lock is reentrant on the same
        /// thread.
        /// </summary>
        private object Lock = new object();
        readonly IApplicationPaths _appPaths;
        /// <summary>
        /// Runs the store switch and the timer-driven cache saves as queued work rather than on the
        /// thread that raised the change.
        /// </summary>
        readonly WorkQueue _workQueue;
        /// <summary>
        /// Null when no cache save is pending; Dispose uses that to decide whether to save before
        /// shutting down.
        /// </summary>
        Timer SaveCacheTimer;


        #endregion


        #region Constructor(s)

        public AppSettingsManager(IApplicationPaths appPaths)
        {
            _appPaths = appPaths;
            // The app store must exist first because its settings name the user settings store
            // built below.
            AppSettingsStore = new AppSettingsStore(appPaths.AppSettingsFilePath);
            _workQueue = new WorkQueue("AppSettingsManager");

            this.TransientSettings = new TransientSettings();
            this.TransientSettings.PropertyChanged += OnTransientSettingsPropertyChanged;

            this.AppSettings = AppSettingsStore.GetSettings();
            string settingsName = AppSettingsStore.GetSettings().UserSettingsName;

            UserSettingsStore = new UserSettingsStore(appPaths.UserSettingsPath, settingsName, ApplicationDefaults.UserSettingsExtension);

            // Handlers are attached only after everything is loaded, so reading the stored
            // settings does not trigger saves.
            this.UserSettings = UserSettingsStore.GetSettings();
            var userPreferences = this.UserSettings.UserPreferences;
            var receiverConfiguration = this.UserSettings.ReceiverConfiguration;
            var receiverSettings = receiverConfiguration.ReceiverSettings;
            var realtimeSettings = receiverConfiguration.RealtimeSettings;

            // AppSettings is hooked once here and never rewired, since a store switch replaces
            // only the user settings graph.
            this.AppSettings.PropertyChanged += OnAppSettingsPropertyChanged;
            this.UserSettings.PropertyChanged += OnUserSettingsPropertyChanged;
            userPreferences.PropertyChanged += OnUserPreferencesPropertyChanged;
            receiverConfiguration.PropertyChanged += OnReceiverConfigurationPropertyChanged;
            receiverSettings.PropertyChanged += OnReceiverSettingsPropertyChanged;
            realtimeSettings.PropertyChanged += OnRealtimeSettingsPropertyChanged;

            ProtectedEventHandlerExtensions.Publish(UserSettingsLoaded, settingsName);
        }
        #endregion

        /// <summary>
        /// Sanitized realtime settings will return the cached realtime settings with our default filters ignoring any tunings.
        /// </summary>
        public RealtimeSettings SanitizedRealtimeSettings()
        {
            var cachedRealtimeSettings = this.RealtimeSettings;
            // Only the result is filtered; the cached realtime settings object itself is passed to
            // the filter as the input.
            var sanitizedRealtimeSettings = CorrectionSettingsFilter.SanitizeRealtimeSettings(cachedRealtimeSettings);
            return sanitizedRealtimeSettings;
        }

        #region IDisposable Members

        public void Dispose()
        {
            // A save still waiting on the timer is cancelled and written at once instead.
            var pendingSave = SaveCacheTimer != null;
            DisposeSaveCacheTimer();
            if (pendingSave)
                SaveCache();
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Protected Members

        /// <summary>
        /// Call this if you wish to override the behaviour of
        /// the TransientSettingsChanged event.
        /// </summary>
        protected void OnTransientSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            ProtectedEventHandlerExtensions.Publish(TransientSettingsChanged, this.TransientSettings);
        }

        /// <summary>
        /// Call this if you wish to override the behaviour of
        /// the AppSettingsChanged event.
        /// </summary>
        protected void OnAppSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            ProtectedEventHandlerExtensions.Publish(AppSettingsChanged, this.AppSettings);
            // The name match ignores case. A new user settings name is not saved directly; the
            // switch is queued so it happens under the lock and saves under the old name first.
            if (string.Compare(args.PropertyName, nameof(AppSettings.UserSettingsName), true) == 0)
                _workQueue.Enqueue(ChangeStoreToNewName);
            else
                SaveSettings(true);
        }

        /// <summary>
        /// Call this if you wish to override the behaviour of
        /// the UserSettingsChanged event.
        /// </summary>
        protected void OnUserSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            ProtectedEventHandlerExtensions.Publish(UserSettingsChanged, this.UserSettings);
            SaveSettings(true);
        }

        /// <summary>
        /// Call this if you wish to override the behaviour of
        /// the UserPreferencesChanged event.
        /// </summary>
        protected void OnUserPreferencesPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            ProtectedEventHandlerExtensions.Publish(UserPreferencesChanged, this.UserPreferences);
            SaveSettings(true);
        }

        /// <summary>
        /// Call this if you wish to override the behaviour of
        /// the ReceiverConfigurationChanged event.
        /// </summary>
        protected void OnReceiverConfigurationPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            ProtectedEventHandlerExtensions.Publish(ReceiverConfigurationChanged, this.ReceiverConfiguration);
            SaveSettings(true);
        }

        /// <summary>
        /// Call this if you wish to override the behaviour of
        /// the ReceiverSettingsChanged event.
        /// </summary>
        protected void OnReceiverSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            ProtectedEventHandlerExtensions.Publish(ReceiverSettingsChanged, this.ReceiverSettings);
            SaveSettings(true);
        }

        /// <summary>
        /// Call this if you wish to override the behaviour of
        /// the RealtimeSettingsChanged event.
        /// </summary>
        protected void OnRealtimeSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            ProtectedEventHandlerExtensions.Publish(RealtimeSettingsChanged, this.RealtimeSettings);
            SaveSettings(true);
        }

        #endregion

        #region Private Members

        /// <summary>
        /// Pushes the current objects into both stores on every call. With true the cache save is
        /// deferred through the timer; with false it runs at once while the lock is still held.
        /// </summary>
        private void SaveSettings(bool scheduleCacheSave)
        {
            lock (Lock)
            {
                AppSettingsStore.SetSettings(this.AppSettings);
                UserSettingsStore.SetSettings(this.UserSettings);
                if (scheduleCacheSave)
                    ScheduleSaveCache();
                else
                    SaveCache();
            }
        }

        /// <summary>
        /// Both stores save their cache under the same lock, so a store switch cannot happen
        /// between the two saves.
        /// </summary>
        private void SaveCache()
        {
            lock (Lock)
            {
                AppSettingsStore.SaveCache();
                UserSettingsStore.SaveCache();
            }
        }

        private UserPreferences CheckUserPreferences(UserPreferences userPreferences)
        {
            return userPreferences;
        }

        /// <summary>
        /// Mutates the given configuration in place, replacing its children with their checked
        /// versions before returning the same object.
        /// </summary>
        private ReceiverConfiguration CheckReceiverConfiguration(ReceiverConfiguration receiverConfiguration)
        {
            receiverConfiguration.ReceiverSettings = CheckReceiverSettings(receiverConfiguration.ReceiverSettings);
            receiverConfiguration.RealtimeSettings = CheckRealtimeSettings(receiverConfiguration.RealtimeSettings);
            return receiverConfiguration;
        }

        private ReceiverSettings CheckReceiverSettings(ReceiverSettings receiverSettings)
        {
            return receiverSettings;
        }

        /// <summary>
        /// Validation always runs. If the input equals the current settings it is returned
        /// unchanged and no event is raised. Otherwise a failed check raises
        /// RealtimeSettingsFailedValidation with the current and validated settings, and
        /// RealtimeSettingsChanged is raised with the validated object, which becomes the return
        /// value.
        /// </summary>
        private RealtimeSettings CheckRealtimeSettings(RealtimeSettings realtimeSettings)
        {
            bool validated = false;
            var validatedSettings = RealtimeSettingsValidator.ValidateSettings(realtimeSettings, out validated);
            if (Equals(realtimeSettings, RealtimeSettings))
                return realtimeSettings;

            if (!validated)
            {
                ProtectedEventHandlerExtensions.Publish(RealtimeSettingsFailedValidation, RealtimeSettings, validatedSettings);
            }

            ProtectedEventHandlerExtensions.Publish(RealtimeSettingsChanged, validatedSettings);

            return validatedSettings;
        }

        /// <summary>
        /// The order matters. Pending edits are written and flushed to the old store, the store is
        /// renamed, every handler is removed from the old graph, and the new graph is loaded and
        /// hooked. Unhooking first keeps edits on the discarded objects from saving into the newly
        /// selected store.
        /// </summary>
        private void ChangeStoreToNewName()
        {
            lock (Lock)
            {
                var appSettings = this.AppSettings;
                var userSettings = this.UserSettings;
                var userPreferences = userSettings.UserPreferences;
                var receiverConfiguration = userSettings.ReceiverConfiguration;
                var receiverSettings = receiverConfiguration.ReceiverSettings;
                var realtimeSettings = receiverConfiguration.RealtimeSettings;
                var newStoreName = appSettings.UserSettingsName;

                // Ensure the current user settings stay saved under their previous name
                SaveSettings(false);

                // The stored settings read after this point come from the store selected by the
                // new name.
                UserSettingsStore.ChangeStore(newStoreName);

                realtimeSettings.PropertyChanged -= OnRealtimeSettingsPropertyChanged;
                receiverSettings.PropertyChanged -= OnReceiverSettingsPropertyChanged;
                receiverConfiguration.PropertyChanged -= OnReceiverConfigurationPropertyChanged;
                userPreferences.PropertyChanged -= OnUserPreferencesPropertyChanged;
                userSettings.PropertyChanged -= OnUserSettingsPropertyChanged;

                userSettings = UserSettingsStore.GetSettings();
                userPreferences = userSettings.UserPreferences;
                receiverConfiguration = userSettings.ReceiverConfiguration;
                receiverSettings = receiverConfiguration.ReceiverSettings;
                realtimeSettings = receiverConfiguration.RealtimeSettings;

                this.UserSettings = userSettings;
                userSettings.PropertyChanged += OnUserSettingsPropertyChanged;
                userPreferences.PropertyChanged += OnUserPreferencesPropertyChanged;
                receiverConfiguration.PropertyChanged += OnReceiverConfigurationPropertyChanged;
                receiverSettings.PropertyChanged += OnReceiverSettingsPropertyChanged;
                realtimeSettings.PropertyChanged += OnRealtimeSettingsPropertyChanged;

                // Subscribers hear about the new object graph before UserSettingsLoaded names the
                // store it came from.
                ProtectedEventHandlerExtensions.Publish(UserSettingsChanged, this.UserSettings);

                ProtectedEventHandlerExtensions.Publish(UserSettingsLoaded, newStoreName);
            }
        }

        /// <summary>
        /// Each call replaces any waiting timer, so changes arriving within 10 ms of each other
        /// push the save back. For example, with edits at 0 ms and 4 ms, the first timer is dropped
        /// and a single save is queued at about 14 ms.
        /// </summary>
        private void ScheduleSaveCache()
        {
            DisposeSaveCacheTimer();
            // A due time of 10 ms with a period of -1 makes the timer fire once and never repeat.
            SaveCacheTimer = new Timer(DisposeSaveCacheTimerCB, null, 10, -1);
        }

        private void DisposeSaveCacheTimer()
        {
            // The field is cleared before Dispose is called, so it never points at a disposed
            // timer and a null field reliably means nothing is pending.
            var localCopy = SaveCacheTimer;
            SaveCacheTimer = null;
            localCopy?.Dispose();
        }

        private void EmptyWorkQueue()
        {
            _workQueue.Empty();
        }

        /// <summary>
        /// Runs on a timer thread. The save is handed to the work queue so it is queued with store
        /// switches, and the field is cleared so Dispose will not save a second time.
        /// </summary>
        private void DisposeSaveCacheTimerCB(object o)
        {
            _workQueue.Enqueue(SaveCache);
            DisposeSaveCacheTimer();
        }

        #endregion
    }
}
