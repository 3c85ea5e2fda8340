/*
 * Keeps the app's transient, app and user settings in memory and mirrors the persistent ones into
 * a key-value settings store through the base class's typed Get/Set helpers. The constructor
 * registers defaults and loads app settings, then user preferences, then receiver configuration
 * from the store. Only after that does it subscribe to PropertyChanged on each settings object, so
 * loading triggers no write-back. From then on a property change publishes the matching event,
 * rewrites the affected group of keys and restarts a two-second one-shot timer whose callback
 * queues SaveCache on a work queue. Replacing a settings object through a setter validates it,
 * moves the handlers from the old object to the new one and, for realtime settings, may store a
 * sanitized copy instead.
 */
namespace Brimeto.BRANELOR.PuckApp.Core.Common.Settings
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Globalization;
    using System.Threading;

    using Brimeto.GNSSDirect;
    using Brimeto.BRANELOR.PuckApp.Core.Common.RealtimeConfig;
    using Brimeto.BRANELOR.PuckApp.Core.Common.RealtimeConfig.Data;
    using Brimeto.PacificBay.Connections.Core;
    using Brimeto.PacificBay.Core;
    using Brimeto.Logging;

    public class LegacySettingsManager : SettingsManagerBase, IAppSettingsManager, IDisposable
    {
        public LegacySettingsManager(IApplicationPaths appPaths, ISettingsStore store)
            : base(store)
        {
            _appPaths = appPaths;
            // Delayed saves run on this queue rather than on the timer's thread-pool callback.
            _workQueue = new WorkQueue("LegacySettingsManagerWorkQueue");
            TransientSettings = new TransientSettings();
            AppSettings = new AppSettings();
            var userSettings = new UserSettings();
            // Assigned through the setter while _handlersAttached is still false, so no rewiring
            // touches the null previous value. Validation still runs, and because _userSettings is
            // null at that moment the RealtimeSettings getter returns null, so
            // ValidateRealtimeSettings cannot take its equal-settings shortcut for a non-null
            // input and returns the sanitized copy.
            UserSettings = userSettings;

            // Defaults are read from the freshly built and validated settings objects, so changing
            // a settings class's initial values also changes what the store reports for a key
            // never written. RTXSatelliteCustomDataRate is a string key, which is why its default
            // is formatted.
            Defaults.Add("PrimaryCorrectionType", RealtimeSettings.RTCSettings.Source);
            Defaults.Add("SecondaryCorrectionType", RealtimeSettings.RTCSettings.BackupSource);
            Defaults.Add("PrimaryInternetSourceType", RealtimeSettings.InternetSettings.Server);
            Defaults.Add("UnitSystem", UserSettingsValues.UnitSystemType.Metric);
            Defaults.Add("StartUpConnection", UserSettingsValues.StartUpConnectionType.LastUsed);
            Defaults.Add("InternetSourceBase", RealtimeSettings.InternetSettings.SourceBase);
            Defaults.Add("OmniSTARServiceType", RealtimeSettings.OmniSTARSettings.Service);
            Defaults.Add("PositionDisplayFormat", UserSettingsValues.PositionDisplayFormatType.Degrees);
            Defaults.Add("FirstRun", true);
            Defaults.Add("SatelliteSelectionType", UserSettingsValues.SatelliteSelectionMethodType.Auto);
            Defaults.Add("RTXSatelliteID", RealtimeSettings.OmniSTARSettings.Satellite);
            Defaults.Add("RTXSatelliteCustomDataRate", string.Format("{0}", RealtimeSettings.OmniSTARSettings.DataRate));
            Defaults.Add("RecordGNSSReplayFile", false);
            Defaults.Add("ElevationMask", 5);
            Defaults.Add("EnableGLONASS", true);
            Defaults.Add("EnableGalileo", true);
            Defaults.Add("EnableBeiDou", true);
            Defaults.Add("EnableQZSS", true);

            // Registered before GetCacheSettings reads any key.
            store.SetDefaults(Defaults);

            // Order matters: GetCacheReceiverConfiguration checks the custom satellite frequency
            // and data rate held in the user preferences, so GetCacheUserPreferences must have run
            // first.
            GetCacheSettings();

            // Event listeners
            TransientSettings.PropertyChanged += OnTransientSettingsPropertyChanged;
            // Subscribing only after loading means the in-place writes in GetCacheAppSettings and
            // the setter calls in the other loaders raise no handler and schedule no save.
            AppSettings.PropertyChanged += OnAppSettingsPropertyChanged;

            // Read after loading, so these are the objects the loaders installed on the same
            // UserSettings instance, not the ones that existed when it was created.
            var userPreferences = userSettings.UserPreferences;
            var receiverConfiguration = userSettings.ReceiverConfiguration;
            var receiverSettings = receiverConfiguration.ReceiverSettings;
            var realtimeSettings = receiverConfiguration.RealtimeSettings;

            userSettings.PropertyChanged += OnUserSettingsPropertyChanged;
            userPreferences.PropertyChanged += OnUserPreferencesPropertyChanged;
            receiverConfiguration.PropertyChanged += OnReceiverConfigurationPropertyChanged;
            receiverSettings.PropertyChanged += OnReceiverSettingsPropertyChanged;
            realtimeSettings.PropertyChanged += OnRealtimeSettingsPropertyChanged;
            // From here on every setter moves handlers to the new object, and the UserSettings
            // setter also raises a change.
            _handlersAttached = true;
        }

        /// <summary>
        /// Event fired when transient settings are changed
        /// </summary>
        public event ProtectedEventHandler<TransientSettings> TransientSettingsChanged;

        /// <summary>
        /// Event fired when app settings are changed
        /// </summary>
        public event ProtectedEventHandler<AppSettings> AppSettingsChanged;

        /// <summary>
        /// Event fired when user settings are changed
        /// </summary>
        public event ProtectedEventHandler<UserSettings> UserSettingsChanged;

        /// <summary>
        /// Event fired when user preferences are changed
        /// </summary>
        public event ProtectedEventHandler<UserPreferences> UserPreferencesChanged;

        /// <summary>
        /// Event fired when receiver configuration is changed
        /// </summary>
        public event ProtectedEventHandler<ReceiverConfiguration> ReceiverConfigurationChanged;

        /// <summary>
        /// Event fired when receiver settings are changed
        /// </summary>
        public event ProtectedEventHandler<ReceiverSettings> ReceiverSettingsChanged;

        /// <summary>
        /// Event fired when realtime settings are changed
        /// </summary>
        public event ProtectedEventHandler<RealtimeSettings> RealtimeSettingsChanged;

        /// <summary>
        /// Event fired when realtime settings are changed but do not pass realtime settings validation
        /// The first RealtimeSettings parameter is the invalid settings provided
        /// The second RealtimeSettings parameter is the sanitized replacement that *will* be valid and get stored internally
        /// </summary>
        public event ProtectedEventHandler<RealtimeSettings, RealtimeSettings> RealtimeSettingsFailedValidation;

        public event ProtectedEventHandler<string> UserSettingsLoaded
        {
            add { }
            remove { }
        }

        /// <summary>
        /// Runs the correction settings filter over the current realtime settings and returns the
        /// result without storing it or raising any event.
        /// </summary>
        public RealtimeSettings SanitizedRealtimeSettings()
        {
            return CorrectionSettingsFilter.SanitizeRealtimeSettings(RealtimeSettings);
        }

        /// <summary>
        /// Global transient settings object
        /// </summary>
        public TransientSettings TransientSettings { get; private set; }

        /// <summary>
        /// Global application settings object
        /// </summary>
        public AppSettings AppSettings { get; private set; }

        private object _storageLockObject = new object();

        /// <summary>
        /// Gets or sets the global user settings object
        /// </summary>
        public UserSettings UserSettings
        {
            get
            {
                return _userSettings;
            }

            set
            {
                var oldSettings = _userSettings;
                // Validation runs before the field changes, so during it the RealtimeSettings
                // getter still returns the old realtime settings used by the equality check in
                // ValidateRealtimeSettings. The value must not be null, because validation reads
                // its members.
                _userSettings = ValidateUserSettings(value);
                // False only inside the constructor, where the old value is null and handlers are
                // attached separately afterwards.
                if (_handlersAttached)
                {
                    oldSettings.PropertyChanged -= OnUserSettingsPropertyChanged;
                    oldSettings.UserPreferences.PropertyChanged -= OnUserPreferencesPropertyChanged;
                    _userSettings.PropertyChanged += OnUserSettingsPropertyChanged;
                    _userSettings.UserPreferences.PropertyChanged += OnUserPreferencesPropertyChanged;
                    RewireReceiverConfiguration(oldSettings.ReceiverConfiguration, _userSettings.ReceiverConfiguration);
                    // Raised by hand because swapping the whole object fires no PropertyChanged on
                    // either object. It publishes UserSettingsChanged, rewrites both key groups
                    // and schedules a save.
                    OnUserSettingsPropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("UserSettings"));
                }
            }
        }

        /// <summary>
        /// Gets or sets the global user preferences
        /// </summary>
        public UserPreferences UserPreferences
        {
            get
            {
                return UserSettings == null ? null : UserSettings.UserPreferences;
            }

            set
            {
                var oldPreferences = UserSettings.UserPreferences;
                // This setter itself publishes no event and schedules no save; the handler
                // attached below reacts only to later changes inside the new preferences.
                UserSettings.UserPreferences = ValidateUserPreferences(value);
                if (_handlersAttached)
                {
                    oldPreferences.PropertyChanged -= OnUserPreferencesPropertyChanged;
                    UserSettings.UserPreferences.PropertyChanged += OnUserPreferencesPropertyChanged;
                }
            }
        }

        /// <summary>
        /// Gets or sets the uploads receiver settings from the GnssDirect API.
        /// </summary>
        public ReceiverConfiguration ReceiverConfiguration
        {
            get
            {
                return UserSettings == null ? null : UserSettings.ReceiverConfiguration;
            }

            set
            {
                var oldConfiguration = UserSettings.ReceiverConfiguration;
                // ValidateReceiverConfiguration replaces the nested receiver and realtime settings
                // inside value before it is stored, so the rewiring below attaches to those
                // replacements.
                UserSettings.ReceiverConfiguration = ValidateReceiverConfiguration(value);
                if (_handlersAttached)
                    RewireReceiverConfiguration(oldConfiguration, UserSettings.ReceiverConfiguration);
            }
        }

        /// <summary>
        /// Gets or sets the uploads receiver settings from the GnssDirect API.
        /// </summary>
        public ReceiverSettings ReceiverSettings
        {
            get
            {
                return UserSettings == null ? null : (UserSettings.ReceiverConfiguration == null ? null : UserSettings.ReceiverConfiguration.ReceiverSettings);
            }

            set
            {
                // The getters tolerate a null UserSettings or ReceiverConfiguration, but this
                // setter and the ones around it require both to be present.
                var oldReceiverSettings = UserSettings.ReceiverConfiguration.ReceiverSettings;
                UserSettings.ReceiverConfiguration.ReceiverSettings = ValidateReceiverSettings(value);
                if (_handlersAttached)
                {
                    oldReceiverSettings.PropertyChanged -= OnReceiverSettingsPropertyChanged;
                    UserSettings.ReceiverConfiguration.ReceiverSettings.PropertyChanged += OnReceiverSettingsPropertyChanged;
                }
            }
        }

        /// <summary>
        /// Gets or sets the uploads receiver settings from the GnssDirect API.
        /// </summary>
        public RealtimeSettings RealtimeSettings
        {
            get
            {
                return UserSettings == null ? null : (UserSettings.ReceiverConfiguration == null ? null : UserSettings.ReceiverConfiguration.RealtimeSettings);
            }

            set
            {
                var oldRealtimeSettings = UserSettings.ReceiverConfiguration.RealtimeSettings;
                // Validation may return a sanitized copy rather than value, so the handler is
                // attached to what was actually stored, read back from UserSettings.
                UserSettings.ReceiverConfiguration.RealtimeSettings = ValidateRealtimeSettings(value);
                if (_handlersAttached)
                {
                    oldRealtimeSettings.PropertyChanged -= OnRealtimeSettingsPropertyChanged;
                    UserSettings.ReceiverConfiguration.RealtimeSettings.PropertyChanged += OnRealtimeSettingsPropertyChanged;
                }
            }
        }

        /// <summary>
        /// A save still waiting its two seconds is cancelled and written at once instead, so
        /// changes made just before disposal are kept.
        /// </summary>
        public void Dispose()
        {
            var pendingSave = _saveCacheTimer != null;
            DestroyCacheTimer();
            if (pendingSave)
                SaveCache();
            GC.SuppressFinalize(this);
        }

        protected void OnTransientSettingsPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            // Transient settings are only published: no key is written and no save is scheduled
            // for them.
            TransientSettingsChanged.Publish(this.TransientSettings);
        }

        protected void OnAppSettingsPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            AppSettingsChanged.Publish(this.AppSettings);
            // Keys are written now, but the store is saved only when the delay timer fires or on
            // Dispose.
            SetCacheAppSettings();
            SaveCacheLater();
        }

        protected void OnUserPreferencesPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            UserPreferencesChanged.Publish(this.UserPreferences);
            SetCacheUserPreferences();
            SaveCacheLater();
        }

        protected void OnReceiverConfigurationPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            ReceiverConfigurationChanged.Publish(ReceiverConfiguration);
            // Receiver configuration, receiver settings and realtime settings changes all rewrite
            // the same key group, which covers both receiver and realtime values.
            SetCacheRealtimeSettings();
            SaveCacheLater();
        }

        protected void OnReceiverSettingsPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            ReceiverSettingsChanged.Publish(ReceiverSettings);
            SetCacheRealtimeSettings();
            SaveCacheLater();
        }

        protected void OnRealtimeSettingsPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            RealtimeSettingsChanged.Publish(RealtimeSettings);
            SetCacheRealtimeSettings();
            SaveCacheLater();
        }

        /// <summary>
        /// Saves application settings cache
        /// </summary>
        protected override void SaveCache()
        {
            // Both the delayed path (timer, then work queue) and Dispose end here; after the base
            // class saves, Empty is called on the queue the timer callback feeds.
            base.SaveCache();
            EmptyWorkQueue();
        }

        private void SaveCacheLater()
        {
            // Each call restarts the countdown. Changes at 0 s, 1.5 s and 3 s start three timers;
            // the first two are disposed before firing, and a single save is queued at about 5 s.
            CreateCacheTimer();
        }

        /// <summary>
        /// A change at the UserSettings level rewrites both the preference keys and the receiver
        /// configuration keys.
        /// </summary>
        private void OnUserSettingsPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            UserSettingsChanged.Publish(this.UserSettings);
            SetCacheUserPreferences();
            SetCacheRealtimeSettings();
            SaveCacheLater();
        }

        /// <summary>
        /// Reads all settings from the application-settings cache
        /// </summary>
        private void GetCacheSettings()
        {
            GetCacheAppSettings();
            GetCacheUserPreferences();
            GetCacheReceiverConfiguration();
        }

        /// <summary>
        /// Reads app settings from the application-settings cache
        /// </summary>
        private void GetCacheAppSettings()
        {
            var appSettings = this.AppSettings;

            appSettings.FirstRun = GetBoolValue("FirstRun");

            // Read known bluetooth device mappings from cache
            var deviceCache = new Dictionary<string, string>();
            var deviceValues = GetStringArray("KnownDeviceCache");
            string[] deviceParts = null;
            foreach (var deviceString in deviceValues)
            {
                // Each entry is key=value as written by SetCacheAppSettings, so "dev1=Rx" maps key
                // "dev1" to value "Rx". With more than one '=' only the first two parts are kept.
                // An entry with no '=' makes deviceParts[1] throw IndexOutOfRangeException, and a
                // repeated key makes Dictionary.Add throw ArgumentException.
                deviceParts = deviceString.Split(new char[] { '=' });
                deviceCache.Add(deviceParts[0], deviceParts[1]);
            }
            appSettings.KnownBluetoothDevices = deviceCache;

            // Get the recent connections list
            var recentConnections = new List<ConnectionInfo>(5);
            var connectionStrings = GetStringArray("RecentConnections");
            foreach (var connString in connectionStrings)
            {
                // Each string is what ConnectionInfo.ToString produced in SetCacheAppSettings;
                // replay-file connections were left out on write, so none come back here.
                recentConnections.Add(new ConnectionInfo(connString));
            }
            appSettings.RecentConnections = recentConnections;

            // Assigns the same object it modified in place; when this runs from the constructor no
            // AppSettings handler is attached yet.
            this.AppSettings = appSettings;
        }

        private void GetCacheUserPreferences()
        {
            // Works on a new UserPreferences built from the current one and installs it through
            // the UserPreferences setter at the end.
            var userPreferences = new UserPreferences(this.UserSettings.UserPreferences);

            // Names are parsed case-sensitively, matching the ToString output written by
            // SetCacheUserPreferences; a name that is not an NMEAOutputType member makes
            // Enum.Parse throw ArgumentException.
            userPreferences.NMEAOutputMessages = GetStringArray("ConfiguredNMEASentences").Select(s => (NMEAOutputSettingsItem.NMEAOutputType)Enum.Parse(typeof(NMEAOutputSettingsItem.NMEAOutputType), s, false)).ToList();

            userPreferences.StartupConnection = (UserSettingsValues.StartUpConnectionType)GetEnumValue("StartUpConnection", typeof(UserSettingsValues.StartUpConnectionType));
            userPreferences.UnitSystem = (UserSettingsValues.UnitSystemType)GetEnumValue("UnitSystem", typeof(UserSettingsValues.UnitSystemType));
            userPreferences.RTXSatelliteSettings.SelectionMethod = (UserSettingsValues.SatelliteSelectionMethodType)GetEnumValue("SatelliteSelectionType", typeof(UserSettingsValues.SatelliteSelectionMethodType));
            userPreferences.RTXSatelliteSettings.SVID = (OmniSTARSatelliteType)GetEnumValue("RTXSatelliteID", typeof(OmniSTARSatelliteType));
            userPreferences.RTXSatelliteSettings.CustomFrequency = GetStringValue("RTXSatelliteCustomFrequency");
            userPreferences.RTXSatelliteSettings.CustomDataRate = GetStringValue("RTXSatelliteCustomDataRate");
            userPreferences.SelectedPositionSource = (ConnectionType)GetEnumValue("PositionSourceType", typeof(ConnectionType));
            userPreferences.PositionDisplayFormat = (UserSettingsValues.PositionDisplayFormatType)GetEnumValue("PositionDisplayFormat", typeof(UserSettingsValues.PositionDisplayFormatType));

            this.UserPreferences = userPreferences;
        }

        private void GetCacheReceiverConfiguration()
        {
            var settings = UserSettings;
            // Built from the preferences GetCacheUserPreferences just installed; the custom
            // satellite check below reads from it, may reset its RTX fields, and it is installed
            // again at the end.
            var userPreferences = new UserPreferences(settings.UserPreferences);

            var receiverSettings = new ReceiverSettings(settings.ReceiverConfiguration.ReceiverSettings);
            var realtimeSettings = new RealtimeSettings(settings.ReceiverConfiguration.RealtimeSettings);

            // Stored as an int but held as a byte, so the cached mask has to lie in 0..255 to
            // survive the cast unchanged.
            receiverSettings.ElevationMask = (byte)GetIntValue("ElevationMask");
            receiverSettings.EnableGLONASS = GetBoolValue("EnableGLONASS");
            receiverSettings.EnableGalileo = GetBoolValue("EnableGalileo");
            receiverSettings.EnableBeiDou = GetBoolValue("EnableBeiDou");
            receiverSettings.EnableQZSS = GetBoolValue("EnableQZSS");

            realtimeSettings.RTCSettings.Source = (RTCSourceType)GetEnumValue("PrimaryCorrectionType", typeof(RTCSourceType));
            realtimeSettings.RTCSettings.BackupSource = (RTCBackupSourceType)GetEnumValue("SecondaryCorrectionType", typeof(RTCBackupSourceType));

            // Fresh objects replace the copied OmniSTAR and Internet settings, so any field not
            // read from the store below takes the new object's initial value rather than the
            // previous one.
            realtimeSettings.OmniSTARSettings = new RTCSettingsOmniSTAR();
            realtimeSettings.OmniSTARSettings.Service = (OmniSTARServiceType)GetEnumValue("OmniSTARServiceType", typeof(OmniSTARServiceType));
            // The satellite comes from SelectedRTXSatelliteSource, which SetCacheRealtimeSettings
            // writes; the RTXSatelliteID key feeds the preferences' SVID instead.
            realtimeSettings.OmniSTARSettings.Satellite =  (OmniSTARSatelliteType)GetEnumValue("SelectedRTXSatelliteSource", typeof(OmniSTARSatelliteType));

            // For Custom, frequency and data rate come from the preference strings, because
            // SetCacheRealtimeSettings does not write SelectedRTXFrequency or SelectedRTXDataRate
            // while the satellite is Custom.
            if (realtimeSettings.OmniSTARSettings.Satellite == OmniSTARSatelliteType.Custom)
            {
                if (!DataValidator.IsCustomSatelliteFrequencyValid(userPreferences.RTXSatelliteSettings.CustomFrequency) ||
                    !DataValidator.IsCustomSatelliteDataRateValid(userPreferences.RTXSatelliteSettings.CustomDataRate))
                {
                    //we have invalid parameters so set correct Satellite so the user can make the change n the UI
                    realtimeSettings.OmniSTARSettings.Satellite = OmniSTARSatelliteType.Auto;
                    // If either custom value fails DataValidator, both the preferences and the
                    // realtime settings fall back to Auto, with frequency and data rate cleared.
                    userPreferences.RTXSatelliteSettings.SelectionMethod = UserSettingsValues.SatelliteSelectionMethodType.Auto;
                    userPreferences.RTXSatelliteSettings.CustomFrequency = "";
                    userPreferences.RTXSatelliteSettings.CustomDataRate = "";
                    realtimeSettings.OmniSTARSettings.Satellite = OmniSTARSatelliteType.Auto;
                    realtimeSettings.OmniSTARSettings.FrequencyHz = 0;
                    realtimeSettings.OmniSTARSettings.DataRate = 0;
                }
                else
                {
                    if (!string.IsNullOrEmpty(userPreferences.RTXSatelliteSettings.CustomFrequency))
                    {
                        decimal parsedCustomFrequency;
                        // The string is in MHz and is parsed with the current culture, so "12.25"
                        // becomes 12.25 × 1,000,000 = 12,250,000 Hz, with Convert.ToInt64 rounding
                        // any fraction of a hertz. An unparsable string gives 0, and an empty one
                        // leaves FrequencyHz at the new object's initial value.
                        if (decimal.TryParse(userPreferences.RTXSatelliteSettings.CustomFrequency, out parsedCustomFrequency))
                            realtimeSettings.OmniSTARSettings.FrequencyHz = Convert.ToInt64(parsedCustomFrequency * 1000000);
                        else
                            realtimeSettings.OmniSTARSettings.FrequencyHz = 0;
                    }

                    // Convert.ToInt32 on a string returns 0 for null and throws FormatException
                    // for non-numeric text; DataValidator has accepted this value by this point.
                    realtimeSettings.OmniSTARSettings.DataRate = Convert.ToInt32(userPreferences.RTXSatelliteSettings.CustomDataRate);
                }

            }
            else
            {
                // Read as an int and written by SetCacheRealtimeSettings as (int)FrequencyHz, so
                // the round trip holds only for frequencies up to int.MaxValue, 2,147,483,647 Hz.
                realtimeSettings.OmniSTARSettings.FrequencyHz = GetIntValue("SelectedRTXFrequency");
                realtimeSettings.OmniSTARSettings.DataRate = GetIntValue("SelectedRTXDataRate");
            }

            realtimeSettings.InternetSettings = new RTCSettingsInternet();
            realtimeSettings.InternetSettings.SourceBase = (SourceBaseType)GetEnumValue("InternetSourceBase", typeof(SourceBaseType));
            realtimeSettings.InternetSettings.Server = (InternetServerType)GetEnumValue("PrimaryInternetSourceType", typeof(InternetServerType));

            // The store keeps only host and port. The scheme is always rebuilt as http, and no Uri
            // is set when the stored host is empty.
            string url = GetStringValue("PrimaryCorrectionSourceUrl");
            string port = GetStringValue("PrimaryCorrectionSourcePort");
            if (!string.IsNullOrEmpty(url))
            {
                var uriBuilder = new UriBuilder();
                uriBuilder.Scheme = "http";
                uriBuilder.Host = url;
                // With no port the builder keeps its default of -1, so the Uri uses http's default
                // port 80, which SetCacheRealtimeSettings later writes back as "80".
                if (!string.IsNullOrEmpty(port))
                {
                    // int.Parse and the Port setter run outside the try below, so a non-numeric or
                    // out-of-range port throws from here instead of being logged.
                    uriBuilder.Port = int.Parse(port);
                }

                // Only building the Uri is guarded: a host that UriBuilder cannot turn into a Uri
                // is logged and leaves Uri null instead of ending the load.
                try
                {
                    realtimeSettings.InternetSettings.Uri = uriBuilder.Uri;
                }
                catch (Exception ex)
                {
                    Log.Instance<LegacySettingsManager>(this).Error(ex.Message, ex);
                    // this is to protect the app from bad data.
                    realtimeSettings.InternetSettings.Uri = null;
                }
            }

            string sourceTable = GetStringValue("SelectedServerTable");
            string sourceUsername = GetStringValue("PrimaryCorrectionSourceUsername");
            string sourcePassword = GetStringValue("PrimaryCorrectionSourcePassword");

            // A missing table becomes an empty string, while empty username and password become
            // null. The writer trims the username and also stores null for empty values.
            string sourceDetails = sourceTable == null ? String.Empty : sourceTable;
            realtimeSettings.InternetSettings.NTRIPSettings = new SettingsNTRIP(sourceDetails, (string.IsNullOrEmpty(sourceUsername) ? null : sourceUsername), (string.IsNullOrEmpty(sourcePassword) ? null : sourcePassword));

            realtimeSettings.SBASSettings = new RTCSettingsSBAS();
            // SBAS settings are not read from the store; every load sets a new object with
            // AllowTestMode true.
            realtimeSettings.SBASSettings.AllowTestMode = true;

            // Installed through the setters. The RealtimeSettings setter may store a sanitized
            // copy instead of realtimeSettings and raise RealtimeSettingsChanged, plus
            // RealtimeSettingsFailedValidation when the input is invalid.
            UserPreferences = userPreferences;
            ReceiverSettings = receiverSettings;
            RealtimeSettings = realtimeSettings;
        }

        /// <summary>
        /// Writes app settings to the application-settings cache
        /// </summary>
        private void SetCacheAppSettings()
        {
            var appSettings = AppSettings;

            SetBoolValue("FirstRun", appSettings.FirstRun);

            // Record the BT devices we connect to
            var deviceMapping = new List<string>();
            foreach (var mapping in appSettings.KnownBluetoothDevices)
            {
                // Invariant culture keeps the key=value text independent of locale, matching the
                // '=' split in GetCacheAppSettings.
                deviceMapping.Add(string.Format(CultureInfo.InvariantCulture, "{0}={1}", mapping.Key, mapping.Value));
            }
            SetStringArray("KnownDeviceCache", deviceMapping);

            var connections = new List<string>(5);
            foreach (var connection in appSettings.RecentConnections)
            {
                // Replay-file connections stay in memory only and are left out of the cached list.
                if (connection.ConnectionType != ConnectionType.GnssReplayFile)
                    connections.Add(connection.ToString());
            }

            SetStringArray("RecentConnections", connections);
        }

        private void SetCacheUserPreferences()
        {
            var settings = UserSettings;
            var userPreferences = settings.UserPreferences;

            // Enum names are written with ToString so the readers can parse them back with
            // Enum.Parse.
            SetStringArray("ConfiguredNMEASentences", userPreferences.NMEAOutputMessages.Select(e => e.ToString()).ToList());
            SetEnumValue("StartUpConnection", userPreferences.StartupConnection);
            SetEnumValue("UnitSystem", userPreferences.UnitSystem);
            SetEnumValue("SatelliteSelectionType", userPreferences.RTXSatelliteSettings.SelectionMethod);
            SetEnumValue("RTXSatelliteID", userPreferences.RTXSatelliteSettings.SVID);
            SetStringValue("RTXSatelliteCustomFrequency", userPreferences.RTXSatelliteSettings.CustomFrequency);
            SetStringValue("RTXSatelliteCustomDataRate", userPreferences.RTXSatelliteSettings.CustomDataRate);
            SetEnumValue("PositionSourceType", userPreferences.SelectedPositionSource);
            SetEnumValue("PositionDisplayFormat", userPreferences.PositionDisplayFormat);
        }

        /// <summary>
        /// Writes receiver and realtime keys together. The OmniSTAR and Internet groups are skipped
        /// when those objects are null, and nothing else here writes those keys.
        /// </summary>
        private void SetCacheRealtimeSettings()
        {
            var settings = UserSettings;
            var receiverConfiguration = settings.ReceiverConfiguration;
            var receiverSettings = receiverConfiguration.ReceiverSettings;
            var realtimeSettings = receiverConfiguration.RealtimeSettings;

            SetIntValue("ElevationMask", receiverSettings.ElevationMask);
            SetBoolValue("EnableGLONASS", receiverSettings.EnableGLONASS);
            SetBoolValue("EnableGalileo", receiverSettings.EnableGalileo);
            SetBoolValue("EnableBeiDou", receiverSettings.EnableBeiDou);
            SetBoolValue("EnableQZSS", receiverSettings.EnableQZSS);

            SetEnumValue("PrimaryCorrectionType", realtimeSettings.RTCSettings.Source);
            SetEnumValue("SecondaryCorrectionType", realtimeSettings.RTCSettings.BackupSource);

            if (realtimeSettings.OmniSTARSettings != null)
            {
                SetEnumValue("OmniSTARServiceType", realtimeSettings.OmniSTARSettings.Service);
                SetEnumValue("SelectedRTXSatelliteSource", realtimeSettings.OmniSTARSettings.Satellite);
                // For Custom the numbers live in the RTXSatelliteCustom* preference strings, so
                // these two keys keep their last non-custom values.
                if (realtimeSettings.OmniSTARSettings.Satellite != OmniSTARSatelliteType.Custom)
                {
                    SetIntValue("SelectedRTXFrequency", (int)realtimeSettings.OmniSTARSettings.FrequencyHz);
                    SetIntValue("SelectedRTXDataRate", realtimeSettings.OmniSTARSettings.DataRate);
                }
            }

            if (realtimeSettings.InternetSettings != null)
            {
                SetEnumValue("PrimaryInternetSourceType", realtimeSettings.InternetSettings.Server);
                SetEnumValue("InternetSourceBase", realtimeSettings.InternetSettings.SourceBase);
                // A null Uri writes neither key, so the stored host and port stay as they were.
                if (realtimeSettings.InternetSettings.Uri != null)
                {
                    SetStringValue("PrimaryCorrectionSourceUrl", realtimeSettings.InternetSettings.Uri.Host);
                    SetStringValue("PrimaryCorrectionSourcePort", realtimeSettings.InternetSettings.Uri.Port.ToString());
                }

                if (realtimeSettings.InternetSettings.NTRIPSettings != null)
                {
                    string username = null;
                    if (!string.IsNullOrEmpty(realtimeSettings.InternetSettings.NTRIPSettings.Username))
                    {
                        // The username is trimmed before storing; the password is stored exactly
                        // as entered.
                        username = realtimeSettings.InternetSettings.NTRIPSettings.Username.Trim();
                    }
                    SetStringValue("PrimaryCorrectionSourceUsername", username);

                    string password = null;
                    if (!string.IsNullOrEmpty(realtimeSettings.InternetSettings.NTRIPSettings.Password))
                    {
                        password = realtimeSettings.InternetSettings.NTRIPSettings.Password;
                    }
                    SetStringValue("PrimaryCorrectionSourcePassword", password);

                    SetStringValue("SelectedServerTable", realtimeSettings.InternetSettings.NTRIPSettings.SourceDetails);
                }
            }
        }

        /// <summary>
        /// Mutates the given object in place and returns it, replacing its preferences and receiver
        /// configuration with their validated versions. The argument must not be null.
        /// </summary>
        private UserSettings ValidateUserSettings(UserSettings appSettings)
        {
            appSettings.UserPreferences = ValidateUserPreferences(appSettings.UserPreferences);
            appSettings.ReceiverConfiguration = ValidateReceiverConfiguration(appSettings.ReceiverConfiguration);

            return appSettings;
        }

        private SatelliteSettings ValidateRTXSatelliteSettings(SatelliteSettings rtxSatelliteSettings)
        {
            return rtxSatelliteSettings;
        }

        /// <summary>
        /// Returns its argument unchanged, as the receiver-settings and RTX-satellite validators
        /// do; in this class only realtime settings are altered by validation.
        /// </summary>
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
        /// Sanitizes through RealtimeSettingsValidator, then compares the input with the currently
        /// stored realtime settings using object.Equals. If they are equal, the input is returned
        /// as is and nothing is published, even when the validator reported it invalid. Otherwise
        /// an invalid input raises RealtimeSettingsFailedValidation with both versions, and
        /// RealtimeSettingsChanged is raised with the sanitized copy, which is what the caller then
        /// stores.
        /// </summary>
        private RealtimeSettings ValidateRealtimeSettings(RealtimeSettings realtimeSettings)
        {
            bool valid = false;
            var sanitizedRealtimeSettings = RealtimeSettingsValidator.ValidateSettings(realtimeSettings, out valid);
            if (Equals(realtimeSettings, RealtimeSettings))
            {
                return realtimeSettings;
            }

            if (!valid)
            {
                // failed realtime validation so we store the safe, non-broken settings
                RealtimeSettingsFailedValidation.Publish(realtimeSettings, sanitizedRealtimeSettings);
            }
            RealtimeSettingsChanged.Publish(sanitizedRealtimeSettings);
            return sanitizedRealtimeSettings;
        }

        private IApplicationPaths _appPaths;
        private WorkQueue _workQueue;
        /// <summary>
        /// Non-null while a delayed save is pending; Dispose uses this to decide whether to save at
        /// once.
        /// </summary>
        private Timer _saveCacheTimer;
        private UserSettings _userSettings;
        private bool _handlersAttached;

        /// <summary>
        /// The old configuration may be null, but the new one and its ReceiverSettings and
        /// RealtimeSettings must not be, or subscribing throws NullReferenceException.
        /// </summary>
        private void RewireReceiverConfiguration(ReceiverConfiguration oldConfiguration, ReceiverConfiguration newConfiguration)
        {
            if (oldConfiguration != null)
            {
                oldConfiguration.PropertyChanged -= OnReceiverConfigurationPropertyChanged;
                oldConfiguration.ReceiverSettings.PropertyChanged -= OnReceiverSettingsPropertyChanged;
                oldConfiguration.RealtimeSettings.PropertyChanged -= OnRealtimeSettingsPropertyChanged;
            }
            newConfiguration.PropertyChanged += OnReceiverConfigurationPropertyChanged;
            newConfiguration.ReceiverSettings.PropertyChanged += OnReceiverSettingsPropertyChanged;
            newConfiguration.RealtimeSettings.PropertyChanged += OnRealtimeSettingsPropertyChanged;
        }

        private void CreateCacheTimer()
        {
            DestroyCacheTimer();
            // One-shot timer: due after 2000 ms, with Timeout.Infinite as the period. The callback
            // runs on a thread-pool thread, hands SaveCache to the work queue and clears the
            // field, so a later change starts a fresh timer and Dispose sees no pending save.
            _saveCacheTimer = new Timer((object state) =>
                {
                    _workQueue.Enqueue(SaveCache);
                    DestroyCacheTimer();
                }, null, 2000, Timeout.Infinite);
            return;
        }

        private void DestroyCacheTimer()
        {
            // The field is cleared before disposing, so no caller finds an already disposed timer
            // in it; with no timer this does nothing.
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
    }
}
