/*
 * Holds the app's settings graph (transient settings, app settings, and user settings with their
 * preferences and the receiver configuration's receiver and realtime settings), fills it from the
 * base class's key-value store at construction, and writes it back when an object in it raises
 * PropertyChanged. Each change handler publishes the matching event, copies the affected values
 * into the store under SettingKeys, and restarts a one-shot timer. When the timer fires it posts
 * SaveCache to a work queue, and SaveCache then empties that queue. Replacing any part of the user
 * settings goes through a Validate method, and only realtime settings can actually be altered
 * there, which may also raise the changed and failed-validation events. The constructor must
 * register defaults, then load, then attach handlers, and the handlersAttached flag keeps the
 * setters from moving handlers before that last step.
 */
namespace Brimeto.BRANELOR.PuckApp.Core.Common.Settings
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel; // PropertyChangedEventArgs
    using System.Globalization;
    using System.Linq;
    using System.Threading;

    using Brimeto.GNSSDirect;
    using Brimeto.Logging;
    using Brimeto.PacificBay.Connections.Core;
    using Brimeto.PacificBay.Core;

    using Brimeto.BRANELOR.PuckApp.Core.Common.RealtimeConfig;
    using Brimeto.BRANELOR.PuckApp.Core.Common.RealtimeConfig.Data;

    /// <summary>
    /// Central Settings Manager.
    /// </summary>
    public class LegacySettingsManager : SettingsManagerBase, IAppSettingsManager, IDisposable
    {
        private readonly IApplicationPaths appPaths;
        /// <summary>
        /// Queue to which the timer callback posts SaveCache, so the callback only hands the save
        /// off instead of running it; SaveCache empties the queue afterwards.
        /// </summary>
        private readonly WorkQueue saveCacheQueue;
        /// <summary>
        /// One-shot timer for the delayed cache save; it is non-null only while a save is still
        /// waiting to be queued, which is how Dispose tells whether to save at once.
        /// </summary>
        private Timer saveCacheTimer;
        /// <summary>
        /// Backing field for UserSettings; it is null only until the constructor's first assignment
        /// returns, so during that first validation the derived getters such as RealtimeSettings
        /// return null.
        /// </summary>
        private UserSettings _userSettings;
        /// <summary>
        /// Stays false while the constructor assigns defaults and loads cached values, so the
        /// setters neither detach handlers from objects that may be null nor attach them early; it
        /// becomes true only after every handler is attached.
        /// </summary>
        private bool handlersAttached;

        /// <summary>
        /// Occurs when the transient settings have changed.
        /// </summary>
        /// <remarks>
        /// Settings must be valid before publishing these events.
        /// </remarks>
        public event ProtectedEventHandler<TransientSettings> TransientSettingsChanged;

        /// <summary>
        /// Occurs when the app settings has changed.
        /// </summary>
        /// <remarks>
        /// Settings must be valid before publishing these events.
        /// </remarks>
        public event ProtectedEventHandler<AppSettings> AppSettingsChanged;

        /// <summary>
        /// Occurs when the user settings have changed.
        /// </summary>
        /// <remarks>
        /// Settings must be valid before publishing these events.
        /// </remarks>
        public event ProtectedEventHandler<UserSettings> UserSettingsChanged;

        /// <summary>
        /// Occurs when the user preferences have changed.
        /// </summary>
        /// <remarks>
        /// Settings must be valid before publishing these events.
        /// </remarks>
        public event ProtectedEventHandler<UserPreferences> UserPreferencesChanged;

        /// <summary>
        /// Occurs when the receiver configuration have changed.
        /// </summary>
        /// <remarks>
        /// Settings must be valid before publishing these events.
        /// </remarks>
        public event ProtectedEventHandler<ReceiverConfiguration> ReceiverConfigurationChanged;

        /// <summary>
        /// Occurs when the receiver settings have changed.
        /// </summary>
        /// <remarks>
        /// Settings must be valid before publishing these events.
        /// </remarks>
        public event ProtectedEventHandler<ReceiverSettings> ReceiverSettingsChanged;

        /// <summary>
        /// Occurs when the realtime settings have changed.
        /// </summary>
        /// <remarks>
        /// Settings must be valid before publishing these events.
        /// </remarks>
        public event ProtectedEventHandler<RealtimeSettings> RealtimeSettingsChanged;

        /// <summary>
        /// Occurs when setting failed validation.
        /// </summary>
        /// <remarks>
        /// The first <see cref="RealtimeSettings"/> contains the current values.
        /// The second <see cref="RealtimeSettings"/> contains fixed values.
        /// </remarks>
        public event ProtectedEventHandler<RealtimeSettings, RealtimeSettings> RealtimeSettingsFailedValidation;

        /// <summary>
        /// Occurs when the user settings have been loaded.
        /// </summary>
        /// <remarks>The user name used to load the setting is passed.</remarks>
        public event ProtectedEventHandler<string> UserSettingsLoaded
        {
            // Adding or removing a handler does nothing and no code here raises this event, so
            // subscribers are never called.
            add { }
            remove { }
        }

        /// <summary>
        /// Gets the transient settings.
        /// </summary>
        /// <remarks>
        /// Transient settings are not persisted across app sessions.
        /// </remarks>
        public TransientSettings TransientSettings { get; private set; }

        /// <summary>
        /// Gets the app settings.
        /// </summary>
        /// <remarks>
        /// Application settings are global to the user's installation.
        /// </remarks>
        public AppSettings AppSettings { get; private set; }

        /// <summary>
        /// Gets or sets the user settings.
        /// </summary>
        public UserSettings UserSettings
        {
            get
            {
                return _userSettings;
            }

            set
            {
                // The old object is kept so its handlers can be removed; once handlersAttached is
                // true it is non-null, because the constructor assigns before setting the flag.
                var oldSettings = _userSettings;
                // ValidateUserSettings edits the passed object in place and returns that same
                // reference, though its realtime settings may be swapped for the validator's fixed
                // copy.
                _userSettings = this.ValidateUserSettings(value);
                if (this.handlersAttached)
                {
                    // Only the user settings graph is rewired, not TransientSettings or
                    // AppSettings; removing before adding means assigning the same object again
                    // still leaves one handler on each object.
                    oldSettings.PropertyChanged -= this.OnUserSettingsPropertyChanged;
                    oldSettings.UserPreferences.PropertyChanged -= this.OnUserPreferencesPropertyChanged;
                    _userSettings.PropertyChanged += this.OnUserSettingsPropertyChanged;
                    _userSettings.UserPreferences.PropertyChanged += this.OnUserPreferencesPropertyChanged;
                    this.RewireReceiverConfiguration(oldSettings.ReceiverConfiguration, _userSettings.ReceiverConfiguration);
                    // Swapping the whole object raises no PropertyChanged by itself, so the
                    // handler is called directly to publish UserSettingsChanged and write both
                    // user and receiver keys for the new graph.
                    this.OnUserSettingsPropertyChanged(this, new PropertyChangedEventArgs("UserSettings"));
                }
            }
        }

        /// <summary>
        /// Gets or sets the user preferences.
        /// </summary>
        public UserPreferences UserPreferences
        {
            get
            {
                // The getter tolerates a null UserSettings, but the setter below dereferences it
                // and so needs it to be set.
                return this.UserSettings != null ? this.UserSettings.UserPreferences : null;
            }

            set
            {
                // ValidateUserPreferences returns its argument unchanged, so the given object is
                // stored as is; only the preferences handler moves from the old object to the new
                // one.
                var oldPreferences = this.UserSettings.UserPreferences;
                this.UserSettings.UserPreferences = this.ValidateUserPreferences(value);
                if (this.handlersAttached)
                {
                    oldPreferences.PropertyChanged -= this.OnUserPreferencesPropertyChanged;
                    this.UserSettings.UserPreferences.PropertyChanged += this.OnUserPreferencesPropertyChanged;
                }
            }
        }

        /// <summary>
        /// Gets or sets the receiver configuration.
        /// </summary>
        public ReceiverConfiguration ReceiverConfiguration
        {
            get
            {
                // Returns null while UserSettings is null, which happens only during the
                // constructor's first validation.
                return this.UserSettings != null ? this.UserSettings.ReceiverConfiguration : null;
            }

            set
            {
                var oldConfiguration = this.UserSettings.ReceiverConfiguration;
                // Validation may replace the realtime settings inside the new configuration before
                // it is stored.
                this.UserSettings.ReceiverConfiguration = this.ValidateReceiverConfiguration(value);
                if (this.handlersAttached)
                {
                    // Moves the configuration, receiver settings and realtime settings handlers;
                    // both configurations and their two children must be non-null here.
                    this.RewireReceiverConfiguration(oldConfiguration, this.UserSettings.ReceiverConfiguration);
                }
            }
        }

        /// <summary>
        /// Gets or sets the receiver settings.
        /// </summary>
        public ReceiverSettings ReceiverSettings
        {
            get
            {
                // Returns null if either UserSettings or its ReceiverConfiguration is null.
                return this.UserSettings != null && this.UserSettings.ReceiverConfiguration != null ?
                    this.UserSettings.ReceiverConfiguration.ReceiverSettings : null;
            }

            set
            {
                // Requires UserSettings and its ReceiverConfiguration; ValidateReceiverSettings
                // passes the value through, so the caller's object itself receives the handler.
                var oldReceiverSettings = this.UserSettings.ReceiverConfiguration.ReceiverSettings;
                this.UserSettings.ReceiverConfiguration.ReceiverSettings = this.ValidateReceiverSettings(value);
                if (this.handlersAttached)
                {
                    oldReceiverSettings.PropertyChanged -= this.OnReceiverSettingsPropertyChanged;
                    this.UserSettings.ReceiverConfiguration.ReceiverSettings.PropertyChanged += this.OnReceiverSettingsPropertyChanged;
                }
            }
        }

        /// <summary>
        /// Gets or sets the realtime settings.
        /// </summary>
        public RealtimeSettings RealtimeSettings
        {
            get
            {
                return this.UserSettings != null &&
                    this.UserSettings.ReceiverConfiguration != null ?
                    this.UserSettings.ReceiverConfiguration.RealtimeSettings : null;
            }

            set
            {
                var oldRealtimeSettings = this.UserSettings.ReceiverConfiguration.RealtimeSettings;
                // The assignment happens only after validation returns, so
                // ValidateRealtimeSettings compares against the old object; a value Equals treats
                // as equal passes through untouched, and any other is replaced by the validator's
                // fixed copy and announced.
                this.UserSettings.ReceiverConfiguration.RealtimeSettings = this.ValidateRealtimeSettings(value);
                if (this.handlersAttached)
                {
                    // The handler goes onto whatever object validation returned, which may be the
                    // fixed copy rather than the value the caller passed.
                    oldRealtimeSettings.PropertyChanged -= this.OnRealtimeSettingsPropertyChanged;
                    this.UserSettings.ReceiverConfiguration.RealtimeSettings.PropertyChanged += this.OnRealtimeSettingsPropertyChanged;
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LegacySettingsManager"/> class.
        /// </summary>
        /// <param name="appPaths">The application paths.</param>
        /// <param name="store">The setting store.</param>
        public LegacySettingsManager(IApplicationPaths appPaths, ISettingsStore store)
            : base(store)
        {
            this.appPaths = appPaths;
            // Created before anything can start the save timer, because the timer callback posts
            // to this queue.
            this.saveCacheQueue = new WorkQueue("Settings Manager Save Cache Queue");

            // Initialize settings with defaults
            this.TransientSettings = new TransientSettings();
            this.AppSettings = new AppSettings();
            UserSettings userSettings = new UserSettings();
            // Goes through the setter while handlersAttached is false, so only validation runs;
            // _userSettings is still null at that point, so a non-null default realtime object
            // counts as a change, gets published, and may be replaced by the validator's fixed
            // copy. The same object ends up in _userSettings, so the local keeps pointing at the
            // live settings.
            this.UserSettings = userSettings;

            // Several defaults are read from the realtime settings that the first validation
            // produced, so this has to run after the first assignment and before loading reads the
            // store.
            this.InitializeSettingStoreDefaults(store);
            // Loading replaces preferences, receiver settings and realtime settings through the
            // setters while no change handlers are attached, so loaded values run none of the
            // property-changed handlers and start no save.
            this.LoadSettingsFromCache();

            // Setup settings change events
            this.TransientSettings.PropertyChanged += this.OnTransientSettingsPropertyChanged;
            this.AppSettings.PropertyChanged += this.OnAppSettingsPropertyChanged;

            // These are read only after loading, because loading swaps in new preference, receiver
            // settings and realtime settings objects; reading them earlier would attach handlers
            // to the discarded defaults.
            var userPreferences = userSettings.UserPreferences;
            var receiverConfiguration = userSettings.ReceiverConfiguration;
            var receiverSettings = receiverConfiguration.ReceiverSettings;
            var realtimeSettings = receiverConfiguration.RealtimeSettings;

            userSettings.PropertyChanged += this.OnUserSettingsPropertyChanged;
            userPreferences.PropertyChanged += this.OnUserPreferencesPropertyChanged;
            receiverConfiguration.PropertyChanged += this.OnReceiverConfigurationPropertyChanged;
            receiverSettings.PropertyChanged += this.OnReceiverSettingsPropertyChanged;
            realtimeSettings.PropertyChanged += this.OnRealtimeSettingsPropertyChanged;
            // From here on every setter moves handlers from the replaced object to its successor.
            this.handlersAttached = true;
        }

        /// <summary>
        /// Sanitizes incoming realtime settings.
        /// </summary>
        /// <returns>Fully sanitized settings that are safe to send directly to a receiver.</returns>
        public RealtimeSettings SanitizedRealtimeSettings()
        {
            // The result goes back to the caller only; it is not stored in the settings graph or
            // written to the store.
            return CorrectionSettingsFilter.SanitizeRealtimeSettings(this.RealtimeSettings);
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // A save still waiting on the timer is cancelled and written at once instead. A save
            // already on the work queue still runs.
            var pendingSave = this.saveCacheTimer != null;
            this.StopSaveCacheTimer();
            if (pendingSave)
            {
                this.SaveCache();
            }
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Executed when transient setting property changes.
        /// Publishes the transient settings changed event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">Change event args.</param>
        protected void OnTransientSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Publishes the whole TransientSettings object for any property; nothing is written to
            // the store or queued for saving.
            this.TransientSettingsChanged.Publish(this.TransientSettings);
        }

        /// <summary>
        /// Executed when app setting property changes.
        /// Publishes the app setting changed event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">Change event args.</param>
        protected void OnAppSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Subscribers are notified before the store is written; SaveAppXml rewrites every app
            // key whichever property changed, and the cache save delay then restarts.
            this.AppSettingsChanged.Publish(this.AppSettings);
            this.SaveAppXml();
            this.QueueForCacheSave();
        }

        /// <summary>
        /// Executed when user preferences property changes.
        /// Publishes the user preferences changed event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">Change event args.</param>
        protected void OnUserPreferencesPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Writes only the user preference keys; receiver keys are left alone.
            this.UserPreferencesChanged.Publish(this.UserPreferences);
            this.SaveUserXml();
            this.QueueForCacheSave();
        }

        /// <summary>
        /// Executed when receiver configuration property changes.
        /// Publishes the receiver configuration changed event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">Change event args.</param>
        protected void OnReceiverConfigurationPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Any change on the configuration object itself rewrites all receiver and realtime
            // keys.
            this.ReceiverConfigurationChanged.Publish(this.ReceiverConfiguration);
            this.SaveReceiverConfigurationXml();
            this.QueueForCacheSave();
        }

        /// <summary>
        /// Executed when receiver settings property changes.
        /// Publishes the receiver settings changed event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">Change event args.</param>
        protected void OnReceiverSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Receiver settings share SaveReceiverConfigurationXml with realtime and configuration
            // changes, so changing one elevation mask also rewrites the realtime keys.
            this.ReceiverSettingsChanged.Publish(this.ReceiverSettings);
            this.SaveReceiverConfigurationXml();
            this.QueueForCacheSave();
        }

        /// <summary>
        /// Executed when realtime settings property changes.
        /// Publishes the realtime settings changed event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">Change event args.</param>
        protected void OnRealtimeSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Fires for property changes on the current realtime object; replacing the object
            // through the setter publishes RealtimeSettingsChanged from ValidateRealtimeSettings
            // instead.
            this.RealtimeSettingsChanged.Publish(this.RealtimeSettings);
            this.SaveReceiverConfigurationXml();
            this.QueueForCacheSave();
        }

        /// <summary>
        /// Saves all cached settings and clears the pending save queue.
        /// </summary>
        protected override void SaveCache()
        {
            // Runs the base save first, then empties the queue, since any save still waiting there
            // would only write the same store state again.
            base.SaveCache();
            this.ClearWorkQueue();
        }

        private void QueueForCacheSave()
        {
            // Each change restarts the delay instead of adding another save, so a burst of changes
            // spaced closer than Constants.CacheSaveDelayMs leads to a single save after the last
            // one.
            this.ResetSaveCacheTimer();
        }

        private void OnUserSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Writes both user and receiver keys because the UserSettings object holds both the
            // preferences and the receiver configuration.
            this.UserSettingsChanged.Publish(this.UserSettings);
            this.SaveUserXml();
            this.SaveReceiverConfigurationXml();
            this.QueueForCacheSave();
        }

        private void RewireReceiverConfiguration(ReceiverConfiguration oldConfiguration, ReceiverConfiguration newConfiguration)
        {
            // All three old objects must be non-null, and the children are read at call time, so
            // handlers follow whatever child objects the configurations hold at the moment of the
            // call.
            oldConfiguration.PropertyChanged -= this.OnReceiverConfigurationPropertyChanged;
            oldConfiguration.ReceiverSettings.PropertyChanged -= this.OnReceiverSettingsPropertyChanged;
            oldConfiguration.RealtimeSettings.PropertyChanged -= this.OnRealtimeSettingsPropertyChanged;
            newConfiguration.PropertyChanged += this.OnReceiverConfigurationPropertyChanged;
            newConfiguration.ReceiverSettings.PropertyChanged += this.OnReceiverSettingsPropertyChanged;
            newConfiguration.RealtimeSettings.PropertyChanged += this.OnRealtimeSettingsPropertyChanged;
        }

        private void InitializeSettingStoreDefaults(ISettingsStore store)
        {
            // Called once from the constructor; the realtime-derived defaults come from the
            // settings the first validation produced, the others are fixed values or enum
            // defaults.
            this.Defaults.Add(SettingKeys.RTCSource, this.RealtimeSettings.RTCSettings.Source);
            this.Defaults.Add(SettingKeys.RTCBackupSource, this.RealtimeSettings.RTCSettings.BackupSource);
            this.Defaults.Add(SettingKeys.ServerType, this.RealtimeSettings.InternetSettings.Server);
            this.Defaults.Add(SettingKeys.UnitSystem, default(UserSettingsValues.UnitSystemType));
            this.Defaults.Add(SettingKeys.StartupConnection, default(UserSettingsValues.StartUpConnectionType));
            this.Defaults.Add(SettingKeys.SourceBase, this.RealtimeSettings.InternetSettings.SourceBase);
            this.Defaults.Add(SettingKeys.RTXServiceType, this.RealtimeSettings.OmniSTARSettings.Service);
            this.Defaults.Add(SettingKeys.PositionDisplayFormat, default(UserSettingsValues.PositionDisplayFormatType));
            // A fresh store therefore reports a first run until FirstRun is saved as false.
            this.Defaults.Add(SettingKeys.FirstRun, true);
            this.Defaults.Add(SettingKeys.SatelliteSelectionMethod, UserSettingsValues.SatelliteSelectionMethodType.Auto);
            this.Defaults.Add(SettingKeys.RTXSatelliteSVID, this.RealtimeSettings.OmniSTARSettings.Satellite);
            // The data rate default is turned into text, matching LoadUserSettings, which reads
            // this key back with GetStringValue.
            this.Defaults.Add(SettingKeys.RTXSatelliteCustomDataRate, string.Format("{0}", this.RealtimeSettings.OmniSTARSettings.DataRate));
            this.Defaults.Add(SettingKeys.AllowSBASTestMode, false);
            // Stored as an int; LoadUserSettings reads it with GetIntValue and casts to byte.
            this.Defaults.Add(SettingKeys.ElevationMask, 10);
            this.Defaults.Add(SettingKeys.EnableGLONASS, true);
            this.Defaults.Add(SettingKeys.EnableGalileo, true);
            this.Defaults.Add(SettingKeys.EnableBeiDou, true);
            this.Defaults.Add(SettingKeys.EnableQZSS, true);

            // The collected defaults are handed to the store only after every key has been added.
            store.SetDefaults(this.Defaults);
        }

        private void LoadSettingsFromCache()
        {
            // The two loads read different keys and neither depends on the other's result.
            this.LoadAppSettings();
            this.LoadUserSettings();
        }

        private void LoadAppSettings()
        {
            // Same object as AppSettings, edited in place; its handler is not attached yet, so
            // these edits never reach OnAppSettingsPropertyChanged.
            AppSettings params_appSettings = this.AppSettings;

            params_appSettings.FirstRun = this.GetBoolValue(SettingKeys.FirstRun);

            Dictionary<string, string> knownBluetoothDevices = new Dictionary<string, string>();

            List<string> knownBluetoothDevicesAppSettings = this.GetStringArray(SettingKeys.KnownBluetoothDevices);

            foreach (string knownBluetoothDevice in knownBluetoothDevicesAppSettings)
            {
                // Each entry is expected in address=name form. An entry without a '=' throws
                // IndexOutOfRangeException, and a repeated address makes Add throw, which stops
                // construction.
                string[] device = knownBluetoothDevice.Split('=');

                // An entry with more than one '=' keeps only the first two parts: "A=B=C" yields
                // key "A" and name "B".
                knownBluetoothDevices.Add(device[0], device[1]);
            }

            params_appSettings.KnownBluetoothDevices = knownBluetoothDevices;

            // The capacity only sizes the list; it does not cap how many stored entries are
            // loaded.
            List<ConnectionInfo> connectionHistory = new List<ConnectionInfo>(Constants.MaxConnectionHistoryEntries);

            List<string> recentConnectionsAppSettings = this.GetStringArray(SettingKeys.RecentConnections);
            foreach (string recentConnection in recentConnectionsAppSettings)
            {
                // SaveAppXml stores each connection's ToString, and this constructor turns such a
                // string back into a ConnectionInfo.
                connectionHistory.Add(new ConnectionInfo(recentConnection));
            }

            params_appSettings.RecentConnections = connectionHistory;

            // Assigns the same reference back, so no object is replaced.
            this.AppSettings = params_appSettings;
        }

        private void LoadUserSettings()
        {
            // UserPreferences
            UserPreferences userPreferences = new UserPreferences(this.UserSettings.UserPreferences);

            // Names are parsed case-sensitively (ignoreCase is false); a stored name that is not
            // an NMEAOutputType member makes Enum.Parse throw, which stops construction.
            List<NMEAOutputSettingsItem.NMEAOutputType> nmeaOutputMessages =
                this.GetStringArray(SettingKeys.NmeaOutputMessages)
                .Select((input) => (NMEAOutputSettingsItem.NMEAOutputType)Enum.Parse(
                    typeof(NMEAOutputSettingsItem.NMEAOutputType), input, false)).ToList();

            userPreferences.NMEAOutputMessages = nmeaOutputMessages;
            userPreferences.StartupConnection = (UserSettingsValues.StartUpConnectionType)this.GetEnumValue(
                    SettingKeys.StartupConnection, typeof(UserSettingsValues.StartUpConnectionType));
            userPreferences.UnitSystem =
                (UserSettingsValues.UnitSystemType)this.GetEnumValue(
                    SettingKeys.UnitSystem, typeof(UserSettingsValues.UnitSystemType));

            // Satellite selection, SVID and the custom strings are preference values; the
            // receiver's own satellite is read later from a different key.
            userPreferences.RTXSatelliteSettings.SelectionMethod =
                (UserSettingsValues.SatelliteSelectionMethodType)this.GetEnumValue(
                    SettingKeys.SatelliteSelectionMethod,
                    typeof(UserSettingsValues.SatelliteSelectionMethodType));
            userPreferences.RTXSatelliteSettings.SVID =
                (OmniSTARSatelliteType)this.GetEnumValue(SettingKeys.RTXSatelliteSVID, typeof(OmniSTARSatelliteType));
            userPreferences.RTXSatelliteSettings.CustomFrequency
                = this.GetStringValue(SettingKeys.RTXSatelliteCustomFrequency);
            userPreferences.RTXSatelliteSettings.CustomDataRate
                = this.GetStringValue(SettingKeys.RTXSatelliteCustomDataRate);

            userPreferences.SelectedPositionSource =
                (ConnectionType)this.GetEnumValue(SettingKeys.SelectedPositionSource, typeof(ConnectionType));

            userPreferences.PositionDisplayFormat = (UserSettingsValues.PositionDisplayFormatType)this.GetEnumValue(
                SettingKeys.PositionDisplayFormat, typeof(UserSettingsValues.PositionDisplayFormatType));

            // Assigned through the setter, which only validates because handlers are not attached
            // yet; the receiver part below starts from these preferences.
            this.UserPreferences = userPreferences;

            // ReceiverConfiguration
            UserSettings userSettings = this.UserSettings;
            // A second preferences object is built from the one just assigned, because the custom
            // satellite check below may clear its custom values; it is assigned back at the end.
            UserPreferences userSettingsPreferences = new UserPreferences(userSettings.UserPreferences);
            ReceiverSettings receiverSettings = new ReceiverSettings(userSettings.ReceiverConfiguration.ReceiverSettings);
            RealtimeSettings realtimeSettings = new RealtimeSettings(userSettings.ReceiverConfiguration.RealtimeSettings);

            // ReceiverSettings collection
            receiverSettings.ElevationMask = (byte)this.GetIntValue(SettingKeys.ElevationMask);
            receiverSettings.EnableGLONASS = this.GetBoolValue(SettingKeys.EnableGLONASS);
            receiverSettings.EnableGalileo = this.GetBoolValue(SettingKeys.EnableGalileo);
            receiverSettings.EnableBeiDou = this.GetBoolValue(SettingKeys.EnableBeiDou);
            receiverSettings.EnableQZSS = this.GetBoolValue(SettingKeys.EnableQZSS);

            // RealtimeSettings collection
            realtimeSettings.RTCSettings.Source = (RTCSourceType)this.GetEnumValue(SettingKeys.RTCSource, typeof(RTCSourceType));
            realtimeSettings.RTCSettings.BackupSource = (RTCBackupSourceType)this.GetEnumValue(SettingKeys.RTCBackupSource, typeof(RTCBackupSourceType));

            // A new OmniSTAR object replaces the copied one, so any OmniSTAR field not set below
            // keeps the new object's own default.
            realtimeSettings.OmniSTARSettings = new RTCSettingsOmniSTAR();
            realtimeSettings.OmniSTARSettings.Service = (OmniSTARServiceType)this.GetEnumValue(SettingKeys.RTXServiceType, typeof(OmniSTARServiceType));
            // The receiver's satellite comes from RTCSatelliteType, the key
            // SaveReceiverConfigurationXml writes, not from the RTXSatelliteSVID preference key.
            realtimeSettings.OmniSTARSettings.Satellite = (OmniSTARSatelliteType)this.GetEnumValue(SettingKeys.RTCSatelliteType, typeof(OmniSTARSatelliteType));

            // For a custom satellite the frequency and data rate come from the user's custom
            // strings, not from the stored integer keys, which SaveReceiverConfigurationXml leaves
            // unchanged while the satellite is custom.
            if (realtimeSettings.OmniSTARSettings.Satellite == OmniSTARSatelliteType.Custom)
            {
                // If either custom string fails its validator, the custom choice is reset to
                // automatic in both the realtime settings and the preferences, with empty custom
                // strings and zero frequency and rate.
                if (!DataValidator.IsCustomSatelliteFrequencyValid(userSettingsPreferences.RTXSatelliteSettings.CustomFrequency)
                    || !DataValidator.IsCustomSatelliteDataRateValid(userSettingsPreferences.RTXSatelliteSettings.CustomDataRate))
                {
                    // Custom satellite is enabled but no valid data was provided, set defaults
                    // and save it to receiver and user settings
                    realtimeSettings.OmniSTARSettings.Satellite = OmniSTARSatelliteType.AutoSelect;
                    userSettingsPreferences.RTXSatelliteSettings.SelectionMethod = UserSettingsValues.SatelliteSelectionMethodType.Auto;
                    userSettingsPreferences.RTXSatelliteSettings.CustomFrequency = string.Empty;
                    userSettingsPreferences.RTXSatelliteSettings.CustomDataRate = string.Empty;
                    realtimeSettings.OmniSTARSettings.Satellite = OmniSTARSatelliteType.AutoSelect;
                    realtimeSettings.OmniSTARSettings.FrequencyHz = 0; // Autoselect
                    realtimeSettings.OmniSTARSettings.DataRate = 0;   // Autoselect
                }
                else
                {
                    // An empty frequency leaves FrequencyHz at the new OmniSTAR object's default.
                    if (!string.IsNullOrEmpty(userSettingsPreferences.RTXSatelliteSettings.CustomFrequency))
                    {
                        decimal frequencyKHz;

                        // Parsed as kilohertz in the current culture; for example "1545.5" gives
                        // 1545.5 * 1000 = 1545500 Hz, and Convert.ToInt64 rounds any fraction left
                        // after the multiply to a whole hertz.
                        if (decimal.TryParse(userSettingsPreferences.RTXSatelliteSettings.CustomFrequency, out frequencyKHz))
                        {
                            // Convert KHz to Hz
                            realtimeSettings.OmniSTARSettings.FrequencyHz
                                = Convert.ToInt64(frequencyKHz * 1000);
                        }
                        else
                        {
                            realtimeSettings.OmniSTARSettings.FrequencyHz = 0; // Autoselect
                        }
                    }

                    // Convert.ToInt32 uses the current culture and throws on text that is not a
                    // whole number; this branch runs only after IsCustomSatelliteDataRateValid
                    // accepted the string.
                    realtimeSettings.OmniSTARSettings.DataRate
                        = Convert.ToInt32(userSettingsPreferences.RTXSatelliteSettings.CustomDataRate);
                }
            }
            else
            {
                // GetIntValue yields an int that is widened into FrequencyHz;
                // SaveReceiverConfigurationXml narrows it back with an int cast.
                realtimeSettings.OmniSTARSettings.FrequencyHz = this.GetIntValue(SettingKeys.RTCSatelliteFrequencyHz);
                realtimeSettings.OmniSTARSettings.DataRate = this.GetIntValue(SettingKeys.RTCSatelliteDataRate);
            }

            // RTC Settings - Internet (Server-Client)
            realtimeSettings.InternetSettings = new RTCSettingsInternet();
            realtimeSettings.InternetSettings.SourceBase = (SourceBaseType)this.GetEnumValue(SettingKeys.SourceBase, typeof(SourceBaseType));
            realtimeSettings.InternetSettings.Server = (InternetServerType)this.GetEnumValue(SettingKeys.ServerType, typeof(InternetServerType));

            // Host and port are stored separately and rebuilt here with
            // Constants.Uri.DefaultScheme, so a different scheme is not kept across sessions.
            string serverAddressUrl = this.GetStringValue(SettingKeys.ServerAddressUrl);
            string serverAddressPort = this.GetStringValue(SettingKeys.ServerAddressPort);
            // With no stored host, Uri keeps the new RTCSettingsInternet object's default.
            if (!string.IsNullOrEmpty(serverAddressUrl))
            {
                UriBuilder uriBuilder = new UriBuilder();
                uriBuilder.Scheme = Constants.Uri.DefaultScheme;
                uriBuilder.Host = serverAddressUrl;

                if (!string.IsNullOrEmpty(serverAddressPort))
                {
                    // int.Parse sits outside the try below, so a non-numeric stored port throws
                    // out of the constructor instead of being logged.
                    uriBuilder.Port = int.Parse(serverAddressPort);
                }

                // A host or port that UriBuilder cannot turn into a Uri is logged and leaves Uri
                // null.
                try
                {
                    realtimeSettings.InternetSettings.Uri = uriBuilder.Uri;
                }
                catch (Exception ex)
                {
                    Log.Instance(this).Error(ex.Message, ex);
                    realtimeSettings.InternetSettings.Uri = null;
                }
            }

            // RTC Settings - Internet (NTRIP)
            string ntripSourceDetails = this.GetStringValue(SettingKeys.InternetSourceDetails);
            string ntripUser = this.GetStringValue(SettingKeys.InternetUser);
            string ntripPassword = this.GetStringValue(SettingKeys.InternetPassword);

            // Missing source details become an empty string, while an empty user name or password
            // becomes null, matching SaveReceiverConfigurationXml, which writes empty values as
            // null.
            string ntripSrcDetails = ntripSourceDetails ?? string.Empty;
            realtimeSettings.InternetSettings.NTRIPSettings = new SettingsNTRIP(ntripSrcDetails, string.IsNullOrEmpty(ntripUser) ? null : ntripUser, string.IsNullOrEmpty(ntripPassword) ? null : ntripPassword);

            // SBAS Settings collection
            realtimeSettings.SBASSettings = new RTCSettingsSBAS() { AllowTestMode = true };

            // Update ReceiverConfiguration settings
            this.UserPreferences = userSettingsPreferences;
            // Receiver settings go in after preferences and realtime settings last; SBAS test mode
            // is true here because it is set above, not read from AllowSBASTestMode.
            this.ReceiverSettings = receiverSettings;
            // ValidateRealtimeSettings compares this new object with the current one; unless
            // Equals treats them as equal, the fixed copy from RealtimeSettingsValidator is what
            // gets stored and published.
            this.RealtimeSettings = realtimeSettings;
        }

        private void SaveAppXml()
        {
            AppSettings params_appSettings = this.AppSettings;

            this.SetBoolValue(SettingKeys.FirstRun, params_appSettings.FirstRun);
            List<string> knownBluetoothDevices = new List<string>();
            foreach (KeyValuePair<string, string> device in params_appSettings.KnownBluetoothDevices)
            {
                // Each device is written with SettingsManager.AddressNamePairFormat;
                // LoadAppSettings splits these entries on '=' and takes the first two parts.
                knownBluetoothDevices.Add(string.Format(CultureInfo.InvariantCulture, SettingsManager.AddressNamePairFormat, device.Key, device.Value));
            }

            this.SetStringArray(SettingKeys.KnownBluetoothDevices, knownBluetoothDevices);

            // As on load, the capacity does not limit how many connections are written.
            List<string> connections = new List<string>(Constants.MaxConnectionHistoryEntries);
            foreach (ConnectionInfo connection in params_appSettings.RecentConnections)
            {
                // Only file based or internet-based connections are supported right now
                if (connection.ConnectionType == ConnectionType.Bluetooth)
                {
                    // Bluetooth entries are skipped on save, so they never return from the store,
                    // though the in-memory RecentConnections list still holds them.
                    continue;
                }

                connections.Add(connection.ToString());
            }

            this.SetStringArray(SettingKeys.RecentConnections, connections);
        }

        private void SaveUserXml()
        {
            // Reads the live preferences object; every preference key is rewritten on any change.
            UserPreferences userPreferences = this.UserSettings.UserPreferences;

            // User Settings
            this.SetStringArray(SettingKeys.NmeaOutputMessages, userPreferences.NMEAOutputMessages.Select((input) => input.ToString()).ToList());
            this.SetEnumValue(SettingKeys.StartupConnection, userPreferences.StartupConnection);
            this.SetEnumValue(SettingKeys.UnitSystem, userPreferences.UnitSystem);

            this.SetEnumValue(SettingKeys.SatelliteSelectionMethod, userPreferences.RTXSatelliteSettings.SelectionMethod);
            this.SetEnumValue(SettingKeys.RTXSatelliteSVID, userPreferences.RTXSatelliteSettings.SVID);
            // Custom frequency and data rate are stored as text; LoadUserSettings converts them
            // again on the next start.
            this.SetStringValue(SettingKeys.RTXSatelliteCustomFrequency, userPreferences.RTXSatelliteSettings.CustomFrequency);
            this.SetStringValue(SettingKeys.RTXSatelliteCustomDataRate, userPreferences.RTXSatelliteSettings.CustomDataRate);

            // Position Source Settings
            this.SetEnumValue(SettingKeys.SelectedPositionSource, userPreferences.SelectedPositionSource);
            this.SetEnumValue(SettingKeys.PositionDisplayFormat, userPreferences.PositionDisplayFormat);
        }

        /// <summary>
        /// Writes receiver settings, then realtime settings, from the live configuration; when
        /// OmniSTARSettings or InternetSettings is null, their keys keep the values stored earlier.
        /// </summary>
        private void SaveReceiverConfigurationXml()
        {
            // ReceiverSettings Collection
            var receiverSettings = this.UserSettings.ReceiverConfiguration.ReceiverSettings;

            // Written as an int and read back with a byte cast.
            this.SetIntValue(SettingKeys.ElevationMask, receiverSettings.ElevationMask);
            this.SetBoolValue(SettingKeys.EnableGLONASS, receiverSettings.EnableGLONASS);
            this.SetBoolValue(SettingKeys.EnableGalileo, receiverSettings.EnableGalileo);
            this.SetBoolValue(SettingKeys.EnableBeiDou, receiverSettings.EnableBeiDou);
            this.SetBoolValue(SettingKeys.EnableQZSS, receiverSettings.EnableQZSS);

            // RealtimeSettings Collection
            var realtimeSettings = this.UserSettings.ReceiverConfiguration.RealtimeSettings;

            this.SetEnumValue(SettingKeys.RTCSource, realtimeSettings.RTCSettings.Source);
            this.SetEnumValue(SettingKeys.RTCBackupSource, realtimeSettings.RTCSettings.BackupSource);

            if (realtimeSettings.OmniSTARSettings != null)
            {
                this.SetEnumValue(SettingKeys.RTXServiceType, realtimeSettings.OmniSTARSettings.Service);
                this.SetEnumValue(SettingKeys.RTCSatelliteType, realtimeSettings.OmniSTARSettings.Satellite);

                // For a custom satellite the integer keys stay untouched, because the custom
                // values live in the user preference keys.
                if (realtimeSettings.OmniSTARSettings.Satellite != OmniSTARSatelliteType.Custom)
                {
                    this.SetIntValue(SettingKeys.RTCSatelliteFrequencyHz, (int)realtimeSettings.OmniSTARSettings.FrequencyHz);
                    this.SetIntValue(SettingKeys.RTCSatelliteDataRate, realtimeSettings.OmniSTARSettings.DataRate);
                }
            }

            // RTC Settings - Internet (Server-Client)
            if (realtimeSettings.InternetSettings != null)
            {
                this.SetEnumValue(SettingKeys.ServerType, realtimeSettings.InternetSettings.Server);
                this.SetEnumValue(SettingKeys.SourceBase, realtimeSettings.InternetSettings.SourceBase);

                // With no Uri, the host and port already in the store stay as they are.
                if (realtimeSettings.InternetSettings.Uri != null)
                {
                    // Only Host and Port are kept; scheme and path are dropped.
                    this.SetStringValue(SettingKeys.ServerAddressUrl, realtimeSettings.InternetSettings.Uri.Host);
                    this.SetStringValue(SettingKeys.ServerAddressPort, realtimeSettings.InternetSettings.Uri.Port.ToString());
                }

                // RTC Settings - Internet (NTRIP)
                if (realtimeSettings.InternetSettings.NTRIPSettings != null)
                {
                    string ntripUser = null;
                    // The user name is trimmed, and an empty one is stored as null.
                    if (!string.IsNullOrEmpty(realtimeSettings.InternetSettings.NTRIPSettings.Username))
                    {
                        ntripUser = realtimeSettings.InternetSettings.NTRIPSettings.Username.Trim();
                    }

                    this.SetStringValue(SettingKeys.InternetUser, ntripUser);

                    string ntripPassword = null;
                    if (!string.IsNullOrEmpty(realtimeSettings.InternetSettings.NTRIPSettings.Password))
                    {
                        // The password is stored as given, without trimming.
                        ntripPassword = realtimeSettings.InternetSettings.NTRIPSettings.Password;
                    }

                    this.SetStringValue(SettingKeys.InternetPassword, ntripPassword);
                    this.SetStringValue(SettingKeys.InternetSourceDetails, realtimeSettings.InternetSettings.NTRIPSettings.SourceDetails);
                }
            }
        }

        /// <summary>
        /// Fills in validated children on the object passed in and returns that same reference.
        /// </summary>
        private UserSettings ValidateUserSettings(UserSettings value)
        {
            UserSettings settings = value;

            settings.UserPreferences = this.ValidateUserPreferences(value.UserPreferences);
            settings.ReceiverConfiguration = this.ValidateReceiverConfiguration(value.ReceiverConfiguration);
            return value;
        }

        private SatelliteSettings ValidateSatelliteSettings(SatelliteSettings value)
        {
            return value;
        }

        private UserPreferences ValidateUserPreferences(UserPreferences value)
        {
            return value;
        }

        /// <summary>
        /// Validates children in place, so the realtime settings inside the passed configuration
        /// may be replaced by the validator's fixed copy.
        /// </summary>
        private ReceiverConfiguration ValidateReceiverConfiguration(ReceiverConfiguration value)
        {
            ReceiverConfiguration settings = value;
            settings.ReceiverSettings = this.ValidateReceiverSettings(value.ReceiverSettings);
            settings.RealtimeSettings = this.ValidateRealtimeSettings(value.RealtimeSettings);
            return value;
        }

        private ReceiverSettings ValidateReceiverSettings(ReceiverSettings value)
        {
            return value;
        }

        private RealtimeSettings ValidateRealtimeSettings(RealtimeSettings value)
        {
            // The validator runs first, even when its result is then discarded by the equality
            // check below.
            bool isValid = false;

            RealtimeSettings fixedSettings = RealtimeSettingsValidator.ValidateSettings(value, out isValid);
            // Compared with the settings about to be replaced: an Equals match returns the value
            // as given without events. During the constructor's first assignment the current value
            // is null, so a non-null default always counts as a change.
            if (Equals(value, this.RealtimeSettings))
            {
                return value;
            }

            if (!isValid)
            {
                // On failure, subscribers receive the current settings and the fixed copy, in that
                // order, before the changed event.
                this.RealtimeSettingsFailedValidation.Publish(this.RealtimeSettings, fixedSettings);
            }

            // The changed event carries the fixed copy whether or not validation passed, and is
            // raised before the caller stores it, so a subscriber reading this.RealtimeSettings
            // now still sees the old object.
            this.RealtimeSettingsChanged.Publish(fixedSettings);

            return fixedSettings;
        }

        private void ResetSaveCacheTimer()
        {
            this.StopSaveCacheTimer();
            // A period of -1 makes the timer one-shot: it fires once after
            // Constants.CacheSaveDelayMs and never repeats.
            this.saveCacheTimer = new Timer(this.OnSaveCacheCallback, null, Constants.CacheSaveDelayMs, -1);
        }

        private void StopSaveCacheTimer()
        {
            // Works with no timer pending; clearing the field records that no save is waiting.
            this.saveCacheTimer?.Dispose();
            this.saveCacheTimer = null;
        }

        /// <summary>
        /// Removes any saves still waiting in the queue.
        /// </summary>
        private void ClearWorkQueue()
        {
            ((IWorkQueue)this.saveCacheQueue).Empty();
        }

        private void OnSaveCacheCallback(object state)
        {
            // Posts the save instead of running it in the timer callback, then disposes the timer
            // so the field reads null once the save is handed off.
            this.saveCacheQueue.Enqueue(this.SaveCache);
            this.StopSaveCacheTimer();
        }
    }
}
