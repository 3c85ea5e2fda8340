/*
 * Loads the app settings and then the user settings file that the app settings name, and
 * subscribes to PropertyChanged on each settings object down to the receiver and realtime
 * settings. Every change republishes a typed event and calls SetCache(true), which pushes the
 * objects into their stores and restarts a 2-second one-shot timer. When that timer fires it
 * queues SaveCache on the work queue, so a burst of edits ends in a single write. A change to
 * UserSettingsName instead queues ChangeUserSettingsFile, which saves at once, switches the store,
 * moves the handlers to the newly loaded objects and announces the switch. Dispose flushes a save
 * that is still waiting.
 */
using System;
using System.ComponentModel;
using System.Threading;

using Brimeto.GNSSDirect;
using Brimeto.BRANELOR.PuckApp.Core.Common.RealtimeConfig.Data;
using Brimeto.PacificBay.Core;

namespace Brimeto.BRANELOR.PuckApp.Core.Common.Settings
{
    public class AppSettingsManager : IAppSettingsManager, IDisposable
    {
        #region Private Member Variables

        private IApplicationPaths _appPaths;

        private WorkQueue _workQueue;
        private Timer _saveCacheTimer;
        private object _cacheSync = new object();

        #endregion Private Member Variables

        #region Public Events

        public event ProtectedEventHandler<TransientSettings> TransientSettingsChanged;
        public event ProtectedEventHandler<AppSettings> AppSettingsChanged;
        public event ProtectedEventHandler<UserSettings> UserSettingsChanged;
        public event ProtectedEventHandler<UserPreferences> UserPreferencesChanged;
        public event ProtectedEventHandler<ReceiverConfiguration> ReceiverConfigurationChanged;
        public event ProtectedEventHandler<ReceiverSettings> ReceiverSettingsChanged;
        public event ProtectedEventHandler<RealtimeSettings> RealtimeSettingsChanged;
        /// <summary>
        /// Carries the settings installed before the change first, then the corrected result that
        /// replaces the rejected values.
        /// </summary>
        public event ProtectedEventHandler<RealtimeSettings, RealtimeSettings> RealtimeSettingsFailedValidation;
        public event ProtectedEventHandler<string> UserSettingsLoaded;

        #endregion Public Events

        #region Public Properties

        public TransientSettings TransientSettings { get; private set; }
        public AppSettings AppSettings { get; private set; }
        public UserSettings UserSettings { get; private set; }
        public UserPreferences UserPreferences
        {
            get { return UserSettings == null ? null : UserSettings.UserPreferences; }
            // Requires UserSettings to be loaded. The handler is removed from the old object
            // before the new one gets it, so no object stays subscribed twice and a replaced
            // object no longer triggers saves.
            set
            {
                var userPreferences = ValidateUserPreferences(value);
                if (UserSettings.UserPreferences != null) { UserSettings.UserPreferences.PropertyChanged -= OnUserPreferencesPropertyChanged; }
                UserSettings.UserPreferences = userPreferences;
                if (userPreferences != null) { userPreferences.PropertyChanged += OnUserPreferencesPropertyChanged; }
            }
        }
        public ReceiverConfiguration ReceiverConfiguration
        {
            get { return UserSettings == null ? null : UserSettings.ReceiverConfiguration; }
            set
            {
                // Detaching first stops the old configuration and its two children from triggering
                // saves. Validation also runs before attaching, so the child assignments it makes
                // on the new configuration happen before any handler is wired up.
                DetachReceiverConfiguration(UserSettings.ReceiverConfiguration);
                UserSettings.ReceiverConfiguration = ValidateReceiverConfiguration(value);
                AttachReceiverConfiguration(UserSettings.ReceiverConfiguration);
            }
        }

        public ReceiverSettings ReceiverSettings
        {
            get { return UserSettings == null ? null : UserSettings.ReceiverConfiguration == null ? null : UserSettings.ReceiverConfiguration.ReceiverSettings; }
            // Requires UserSettings and its ReceiverConfiguration to be loaded; the handler moves
            // from the old object to the new one as in the UserPreferences setter.
            set
            {
                var receiverSettings = ValidateReceiverSettings(value);
                if (UserSettings.ReceiverConfiguration.ReceiverSettings != null) { UserSettings.ReceiverConfiguration.ReceiverSettings.PropertyChanged -= OnReceiverSettingsPropertyChanged; }
                UserSettings.ReceiverConfiguration.ReceiverSettings = receiverSettings;
                if (receiverSettings != null) { receiverSettings.PropertyChanged += OnReceiverSettingsPropertyChanged; }
            }
        }

        public RealtimeSettings RealtimeSettings
        {
            get { return UserSettings == null ? null : UserSettings.ReceiverConfiguration == null ? null : UserSettings.ReceiverConfiguration.RealtimeSettings; }
            set
            {
                // Validation may return corrected values instead of value; the handler is attached
                // to whatever is actually stored.
                var realtimeSettings = ValidateRealtimeSettings(value);
                if (UserSettings.ReceiverConfiguration.RealtimeSettings != null) { UserSettings.ReceiverConfiguration.RealtimeSettings.PropertyChanged -= OnRealtimeSettingsPropertyChanged; }
                UserSettings.ReceiverConfiguration.RealtimeSettings = realtimeSettings;
                if (realtimeSettings != null) { realtimeSettings.PropertyChanged += OnRealtimeSettingsPropertyChanged; }
            }
        }

        private AppSettingsStore AppSettingsStore { get; set; }

        private UserSettingsStore UserSettingsStore { get; set; }

        #endregion Public Properties

        #region Constructor

        public AppSettingsManager(IApplicationPaths appPaths)
        {
            _appPaths = appPaths;
            // The app settings have to be read first, because they name the user settings file
            // that UserSettingsStore opens.
            this.AppSettingsStore = new AppSettingsStore(appPaths.AppSettingsFilePath);
            _workQueue = new WorkQueue("AppSettingsManagerWorkQueue");

            var transientSettings = new TransientSettings();
            transientSettings.PropertyChanged += OnTransientSettingsPropertyChanged;
            this.TransientSettings = transientSettings;

            var appSettings = this.AppSettingsStore.GetSettings();
            this.AppSettings = appSettings;

            var userSettingsName = this.AppSettingsStore.GetSettings().UserSettingsName;
            this.UserSettingsStore = new UserSettingsStore(appPaths.UserSettingsPath, userSettingsName, ApplicationDefaults.UserSettingsExtension);

            var userSettings = this.UserSettingsStore.GetSettings();
            this.UserSettings = userSettings;
            var userPreferences = userSettings.UserPreferences;
            var receiverConfiguration = userSettings.ReceiverConfiguration;
            var receiverSettings = receiverConfiguration.ReceiverSettings;
            var realtimeSettings = receiverConfiguration.RealtimeSettings;

            // add event handlers to the settings and their components
            appSettings.PropertyChanged += OnAppSettingsPropertyChanged;
            userSettings.PropertyChanged += OnUserSettingsPropertyChanged;
            userPreferences.PropertyChanged += OnUserPreferencesPropertyChanged;
            receiverConfiguration.PropertyChanged += OnReceiverConfigurationPropertyChanged;
            receiverSettings.PropertyChanged += OnReceiverSettingsPropertyChanged;
            realtimeSettings.PropertyChanged += OnRealtimeSettingsPropertyChanged;

            // Raised once here for the file opened at startup; ChangeUserSettingsFile raises it
            // again for each later switch.
            UserSettingsLoaded.Publish(this, userSettingsName);
        }

        #endregion Constructor

        #region Public Methods

        public RealtimeSettings SanitizedRealtimeSettings() => CorrectionSettingsFilter.SanitizeRealtimeSettings(RealtimeSettings);

        public void Dispose()
        {
            // A deferred save still waiting is cancelled and written to disk at once instead.
            var pendingSave = _saveCacheTimer != null;
            // The pending flag has to be read before this call, because DestroyCacheTimer sets
            // _saveCacheTimer to null.
            DestroyCacheTimer();
            if (pendingSave) { SaveCache(); }
            GC.SuppressFinalize(this);
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Does nothing for null; otherwise subscribes the configuration and whichever of its two
        /// children exist. DetachReceiverConfiguration mirrors this exactly.
        /// </summary>
        private void AttachReceiverConfiguration(ReceiverConfiguration receiverConfiguration)
        {
            if (receiverConfiguration == null) { return; }
            receiverConfiguration.PropertyChanged += OnReceiverConfigurationPropertyChanged;
            if (receiverConfiguration.ReceiverSettings != null) { receiverConfiguration.ReceiverSettings.PropertyChanged += OnReceiverSettingsPropertyChanged; }
            if (receiverConfiguration.RealtimeSettings != null) { receiverConfiguration.RealtimeSettings.PropertyChanged += OnRealtimeSettingsPropertyChanged; }
        }

        private void DetachReceiverConfiguration(ReceiverConfiguration receiverConfiguration)
        {
            if (receiverConfiguration == null) { return; }
            receiverConfiguration.PropertyChanged -= OnReceiverConfigurationPropertyChanged;
            if (receiverConfiguration.ReceiverSettings != null) { receiverConfiguration.ReceiverSettings.PropertyChanged -= OnReceiverSettingsPropertyChanged; }
            if (receiverConfiguration.RealtimeSettings != null) { receiverConfiguration.RealtimeSettings.PropertyChanged -= OnRealtimeSettingsPropertyChanged; }
        }

        protected void OnTransientSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            TransientSettingsChanged.Publish(this, this.TransientSettings);
        }

        protected void OnAppSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            AppSettingsChanged.Publish(this, this.AppSettings);
            // The name comparison ignores case. A file switch goes to the work queue instead of
            // SetCache, because ChangeUserSettingsFile itself saves, which also stores the
            // AppSettings holding the new name.
            if (string.Compare(args.PropertyName, "UserSettingsName", true) == 0)
            {
                _workQueue.Enqueue(new Action(ChangeUserSettingsFile));
            }
            else
            {
                SetCache(true);
            }

        }

        protected void OnUserSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            UserSettingsChanged.Publish(this, this.UserSettings);
            SetCache(true);
        }

        protected void OnUserPreferencesPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            UserPreferencesChanged.Publish(this, this.UserPreferences);
            SetCache(true);
        }

        protected void OnReceiverConfigurationPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            ReceiverConfigurationChanged.Publish(this, ReceiverConfiguration);
            SetCache(true);
        }

        protected void OnReceiverSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            ReceiverSettingsChanged.Publish(this, ReceiverSettings);
            SetCache(true);
        }

        protected void OnRealtimeSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            RealtimeSettingsChanged.Publish(this, RealtimeSettings);
            SetCache(true);
        }

        /// <summary>
        /// Stores the settings and either starts a timer that defers writing them to disk
        /// or writes them immediately.
        /// </summary>
        private void SetCache(bool deferSave)
        {
            // Both stores are updated under the same lock as SaveCache and the file switch, so a
            // save never writes one store's new values alongside the other's old ones.
            lock (_cacheSync)
            {
                this.AppSettingsStore.SetSettings(this.AppSettings);
                this.UserSettingsStore.SetSettings(this.UserSettings);

                if (deferSave) { CreateCacheTimer(); }
                else { SaveCache(); }
            }
        }

        /// <summary>
        /// Writes the settings to disk.
        /// </summary>
        private void SaveCache()
        {
            // The lock can be taken again by the same thread, so the nested call from
            // SetCache(false), which already holds _cacheSync, does not block.
            lock (_cacheSync)
            {
                this.AppSettingsStore.SaveCache();
                this.UserSettingsStore.SaveCache();
            }
        }

        #endregion Private Methods

        #region Settings Validation

        private UserPreferences ValidateUserPreferences(UserPreferences userPreferences)
        {
            return userPreferences;
        }

        private ReceiverConfiguration ValidateReceiverConfiguration(ReceiverConfiguration receiverConfiguration)
        {
            receiverConfiguration.ReceiverSettings = ValidateReceiverSettings(receiverConfiguration.ReceiverSettings);
            receiverConfiguration.RealtimeSettings = ValidateRealtimeSettings(receiverConfiguration.RealtimeSettings);
            return receiverConfiguration;
        }

        private ReceiverSettings ValidateReceiverSettings(ReceiverSettings receiverSettings)
        {
            return receiverSettings;
        }

        /// <summary>
        /// Checks the validity of the values in <paramref name="realtimeSettings"/> and loads the
        /// cached values for these properties if the new values are invalid.
        /// </summary>
        /// <param name="realtimeSettings">The new values.</param>
        /// <returns>The new values, or the appropriate cached values if the new values are invalid.</returns>
        private RealtimeSettings ValidateRealtimeSettings(RealtimeSettings realtimeSettings)
        {
            bool validated;

            // The validator runs before the equality check, but its result is used only when the
            // incoming settings differ from those now installed.
            var result = RealtimeSettingsValidator.ValidateSettings(realtimeSettings, out validated);

            // Compares against the currently installed settings. When called from
            // ValidateReceiverConfiguration, these are still the old configuration's settings,
            // because the new configuration has not been assigned yet.
            if (object.Equals(realtimeSettings, this.RealtimeSettings))
            {
                // the original values are the same as the current settings, so there is no need to take any action
                return realtimeSettings;
            }

            if (!validated)
            {
                // Only failed values raise this event; the changed event below fires either way,
                // carrying the corrected result.
                RealtimeSettingsFailedValidation.Publish(this, RealtimeSettings, result);
            }
            RealtimeSettingsChanged.Publish(this, result);
            return result;
        }

        #endregion

        #region UserSettings

        /// <summary>
        /// Runs on the work queue. It holds _cacheSync throughout, so no deferred save can
        /// interleave with the switch.
        /// </summary>
        private void ChangeUserSettingsFile()
        {
            lock (_cacheSync)
            {
                var appSettings = this.AppSettings;
                var userSettings = this.UserSettings;
                var userPreferences = userSettings.UserPreferences;
                var receiverConfiguration = userSettings.ReceiverConfiguration;
                var receiverSettings = receiverConfiguration.ReceiverSettings;
                var realtimeSettings = receiverConfiguration.RealtimeSettings;

                // By this point the new name is already in AppSettings. The SetCache(false) below
                // writes the current user settings to the file that is still selected, before
                // ChangeStore moves the store to the new name.
                var userSettingsName = appSettings.UserSettingsName;

                // Save the current values
                this.SetCache(false);

                // switch to the new file
                this.UserSettingsStore.ChangeStore(userSettingsName);

                // remove event handlers from receiver configuration and components
                realtimeSettings.PropertyChanged -= OnRealtimeSettingsPropertyChanged;
                receiverSettings.PropertyChanged -= OnReceiverSettingsPropertyChanged;
                receiverConfiguration.PropertyChanged -= OnReceiverConfigurationPropertyChanged;
                userPreferences.PropertyChanged -= OnUserPreferencesPropertyChanged;
                userSettings.PropertyChanged -= OnUserSettingsPropertyChanged;

                // read the new values from the newly selected file
                userSettings = this.UserSettingsStore.GetSettings();
                userPreferences = userSettings.UserPreferences;
                receiverConfiguration = userSettings.ReceiverConfiguration;
                receiverSettings = receiverConfiguration.ReceiverSettings;
                realtimeSettings = receiverConfiguration.RealtimeSettings;
                // The handlers come off the old objects before they are replaced here, so edits to
                // the discarded objects no longer cause saves.
                this.UserSettings = userSettings;

                // add event handlers to receiver configuration and components
                userSettings.PropertyChanged += OnUserSettingsPropertyChanged;
                userPreferences.PropertyChanged += OnUserPreferencesPropertyChanged;
                receiverConfiguration.PropertyChanged += OnReceiverConfigurationPropertyChanged;
                receiverSettings.PropertyChanged += OnReceiverSettingsPropertyChanged;
                realtimeSettings.PropertyChanged += OnRealtimeSettingsPropertyChanged;

                // Subscribers receive the new UserSettings object and then the name of the file it
                // came from.
                UserSettingsChanged.Publish(this, this.UserSettings);
                UserSettingsLoaded.Publish(this, userSettingsName);
            }
        }

        #endregion UserSettings

        #region Caching

        /// <summary>
        /// Disposing any running timer first restarts the countdown on each change. Changes at 0 s,
        /// 1.5 s and 3 s therefore lead to one save at about 5 s.
        /// </summary>
        private void CreateCacheTimer()
        {
            DestroyCacheTimer();
            // The timer fires once after 2000 ms (period Infinite), hands SaveCache to the work
            // queue and then removes itself.
            _saveCacheTimer = new Timer(state =>
            {
                _workQueue.Enqueue(new Action(SaveCache));
                DestroyCacheTimer();
            }, null, 2000, Timeout.Infinite);
        }

        private void DestroyCacheTimer()
        {
            // The field is set to null before the timer is disposed, so a later check of
            // _saveCacheTimer sees no pending save.
            var timer = _saveCacheTimer;
            _saveCacheTimer = null;

            if (timer != null)
            {
                timer.Dispose();
                timer = null;
            }
        }

        private void EmptyWorkQueue()
        {
            ((IWorkQueue)_workQueue).Empty();
        }

        #endregion Caching
    }
}
